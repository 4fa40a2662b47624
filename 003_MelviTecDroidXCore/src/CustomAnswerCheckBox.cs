/*
 * Renders a vertical list of check boxes, one per evaluation answer option, plus one shared text
 * field that appears while any checked option requires a typed response. Setting AnswerList or
 * UserAnswerList rebuilds every child view through ConstructSegments. AnswerList should be set
 * first, because the IDs of text-requiring options it derives are what UserAnswerList uses to find
 * the stored text. Check changes, and the text field losing focus, update the selected-ID list and
 * the cached response text, then raise EvalCheckboxResponseChanged with the cell position and
 * question ID the host assigned. ClearClassView strips the views and resets the state so the
 * control can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;
using Orientation = Android.Widget.Orientation;
using Android.Views;
using Java.Util;
using Android.Util;
using Android.App;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
	public class CustomAnswerCheckBox : LinearLayout
    {
        /// <summary>
        /// Holds the check boxes in the same order as m_answerOptionList; the handlers map a box
        /// back to its option by its index here.
        /// </summary>
        List<CheckBox> m_answerButtonList = null;
        /// <summary>
        /// One text field shared by all text-requiring options; a new instance is created on every
        /// rebuild, so a reference taken from UserTextResponse no longer points at the shown field
        /// after any rebuilding setter runs.
        /// </summary>
        OasisEditText m_userTextResponse = null;
        Context m_context = null;

        /// <summary>
        /// Number of boxes ConstructSegments builds; it equals the option count once AnswerList is
        /// set and is zero before that and after ClearClassView.
        /// </summary>
        int m_viewCount = 0;

        const string c_TextColor = "#000000";
        const string c_BackgroundColor = "#FFFFFF";
        const string c_SelectedColor = "#D7E6F5";

        Color m_textColor;
        Color m_backgroundColor;
        Color m_selectedBackColor;

        /// <summary>
        /// IDs of the options whose DoRequireUserTextResponse is true, derived in the AnswerList
        /// setter.
        /// </summary>
        List<int> m_textResponseAnswerOptionIDList = null;
        List<EvaluationAnswerOption> m_answerOptionList = null;
        /// <summary>
        /// Cached text for the shared field; kept only while a selected option requires text,
        /// otherwise reset to empty.
        /// </summary>
        string _responseText;

        /// <summary>
        /// Host-assigned values that are only echoed back in the event args; -1 means unset.
        /// </summary>
        int m_positionHolder = -1;
        int m_evalQuestionID = -1;
        /// <summary>
        /// Working selection that check-change handling edits and the event reports; seeded from
        /// UserAnswerList.
        /// </summary>
        List<int> m_userSelectedAnswerIDList = null;
        List<EvaluationResponse> m_userAnswerList = null;

        public List<CheckBox> AnswerButtonList
        {
            get { return m_answerButtonList; }
        }

        public int PositionHolder
        {
            get { return m_positionHolder; }
            set { m_positionHolder = value; }
        }

        public int EvalQuestionID
        {
            get { return m_evalQuestionID; }
            set { m_evalQuestionID = value; }
        }

        public List<EvaluationAnswerOption> AnswerList
        {
            get { return m_answerOptionList; }
            set
            {
                m_answerOptionList = value;
                // For options with IDs 5 (requires text) and 7, this yields the text ID list [5]
                // and a view count of 2, so two check boxes are built.
                m_textResponseAnswerOptionIDList = m_answerOptionList.Where(x => x.DoRequireUserTextResponse).Select(x => x.EvaluationAnswerOptionID).ToList();
                    m_viewCount = m_answerOptionList.Count;
                    ConstructSegments();
            }
        }

        public List<EvaluationResponse> UserAnswerList
        {
            get { return m_userAnswerList; }
            set
            {
                    m_userAnswerList = value;
                    _responseText = "";

                    if (m_userAnswerList != null && m_userAnswerList.Count() > 0)
                    {
                        // Takes .Value of each response's option ID, so every response passed here
                        // must carry one.
                        m_userSelectedAnswerIDList = m_userAnswerList.Select(x => x.EvaluationAnswerOptionID.Value).ToList();

                        // Only the first response tied to a text-requiring option supplies the
                        // text; if AnswerList has not been set yet, the ID list is empty and the
                        // text stays empty.
                        EvaluationResponse textResponse = m_userAnswerList.Where(x => m_textResponseAnswerOptionIDList.Contains(x.EvaluationAnswerOptionID.Value)).FirstOrDefault();
                        _responseText = textResponse != null ? textResponse.UserTextResponse : "";
                    }

                    ConstructSegments();
            }
        }

        public OasisEditText UserTextResponse
        {
            get { return m_userTextResponse; }
        }

        

        public Color TextColor
        {
            get { return m_textColor; }
            set
            {
                m_textColor = value;
                ConstructSegments();
            }
        }

        public Color BackColor
        {
            get { return m_backgroundColor; }
            set
            {
                m_backgroundColor = value;
                ConstructSegments();
            }
        }

        public Color SelectedBackColor
        {
            get { return m_selectedBackColor; }
            set
            {
                m_selectedBackColor = value;
                ConstructSegments();
            }
        }

        public CustomAnswerCheckBox(Context context) : base(context)
        {
            m_context = context;

            m_textResponseAnswerOptionIDList = new List<int>();
            m_answerOptionList = new List<EvaluationAnswerOption>();
            _responseText = "";
            m_positionHolder = -1;
            m_answerButtonList = new List<CheckBox>();
            m_userAnswerList = new List<EvaluationResponse>();
            m_userSelectedAnswerIDList = new List<int>();
            m_viewCount = 0;

            ConstructSegments();
        }

        public CustomAnswerCheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;

            m_textResponseAnswerOptionIDList = new List<int>();
            m_answerOptionList = new List<EvaluationAnswerOption>();
            _responseText = "";
            m_positionHolder = -1;
            m_answerButtonList = new List<CheckBox>();
            m_userAnswerList = new List<EvaluationResponse>();
            m_userSelectedAnswerIDList = new List<int>();
            m_viewCount = 0;

            ConstructSegments();
        }

        /// <summary>
        /// Rebuilds all children from the current state: it removes the old boxes and text field,
        /// creates one box per option (checked when its ID is in the selection), then appends a
        /// fresh text field that is shown only if a checked option needs text.
        /// </summary>
        private void ConstructSegments()
        {
            //remove old segs
            foreach (CheckBox chk in m_answerButtonList)
            {
                RemoveView(chk);
            }

            m_answerButtonList.Clear();

            RemoveView(m_userTextResponse);

            //create new segs

            m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
            // The three color fields are reset to the constant values on every rebuild.
            m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);

            
            this.Orientation = Orientation.Vertical;
            this.ClipToOutline = true;
            this.SetPadding(AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2));

            for (int i = 0; i < m_viewCount; i++)
            {
                CheckBox newAnswerButton = new CheckBox(m_context);
                newAnswerButton.SetBackgroundColor(Color.White);
                newAnswerButton.SetText(m_answerOptionList[i].AnswerOptionText, TextView.BufferType.Normal);
                // Removing the handler before adding it keeps a single subscription.
                newAnswerButton.CheckedChange -= _newAnswerButton_CheckedChange;
                newAnswerButton.CheckedChange += _newAnswerButton_CheckedChange;
                LinearLayout.LayoutParams lp = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                lp.Weight = 1;
                lp.Gravity = GravityFlags.Left;
                newAnswerButton.LayoutParameters = lp;

                if (m_userSelectedAnswerIDList.Contains(m_answerOptionList[i].EvaluationAnswerOptionID))
                {
                    // The handler is already attached, but the box is not yet in
                    // m_answerButtonList, so IndexOf returns -1 and the handler ignores this
                    // programmatic check instead of raising an event.
                    newAnswerButton.Checked = true;
                }

                AddView(newAnswerButton);
                m_answerButtonList.Add(newAnswerButton);
            }

            // Starts hidden; BackKeyPressed clears focus, which triggers the focus-change handler
            // that commits the text.
            m_userTextResponse = new OasisEditText(m_context);
            m_userTextResponse.Visibility = ViewStates.Gone;
            m_userTextResponse.BackKeyPressed -= EdittextAnswerOnCheckBox_BackPressed;
            m_userTextResponse.BackKeyPressed += EdittextAnswerOnCheckBox_BackPressed;
            m_userTextResponse.FocusChange -= EdittextAnswerOnCheckBox_FocusChange;
            m_userTextResponse.FocusChange += EdittextAnswerOnCheckBox_FocusChange;

            for (int i = 0; i < m_viewCount; i++)
            {
                // With options 5 (text) and 7 and a selection of [5], box 0 is checked and
                // requires text, so the field shows the cached text; with a selection of [7] it
                // stays hidden.
                if (m_answerOptionList[i].DoRequireUserTextResponse && m_answerButtonList[i].Checked)
                {
                    m_userTextResponse.SetText(_responseText, TextView.BufferType.Normal);
                    m_userTextResponse.Visibility = ViewStates.Visible;
                }
            }

            var textLP = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            m_userTextResponse.LayoutParameters = textLP;
            AddView(m_userTextResponse);
        }

        /// <summary>
        /// Runs on every check change of a listed box: it toggles the text field, adds or removes
        /// the option ID from the selection without duplicating it, refreshes the cached text and
        /// raises the event.
        /// </summary>
        void _newAnswerButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            var chk = sender as CheckBox;
            // -1 for boxes not in the list, such as those being checked during a rebuild; the
            // guard below then skips everything.
            int pos = m_answerButtonList.IndexOf(chk);

            System.Console.WriteLine(pos.ToString() + " : CheckBox: " + chk.Checked.ToString());
            //click select

            if (pos >= 0)
            {
                // Unchecking a text-requiring option hides the shared field only when no other
                // checked option still needs text.
                if (m_answerOptionList[pos].DoRequireUserTextResponse)
                {
                    if (chk.Checked)
                    {
                        m_userTextResponse.SetText(_responseText, TextView.BufferType.Normal);
                        m_userTextResponse.Visibility = ViewStates.Visible;
                    }
                    else if (!m_answerButtonList.Where((b, i) => b.Checked && m_answerOptionList[i].DoRequireUserTextResponse).Any())
                    {
                        m_userTextResponse.Visibility = ViewStates.Gone;
                    }
                }

                EvaluationAnswerOption option = m_answerOptionList[pos];

                if (chk.Checked)
                {
                    if(!m_userSelectedAnswerIDList.Contains(option.EvaluationAnswerOptionID))
                    {
                        m_userSelectedAnswerIDList.Add(option.EvaluationAnswerOptionID);
                    }
                }
                else
                {
                    if(m_userSelectedAnswerIDList.Contains(option.EvaluationAnswerOptionID))
                    {
                        m_userSelectedAnswerIDList.Remove(option.EvaluationAnswerOptionID);
                    }
                }

                // If any selected option still needs text, the current field text is captured; for
                // example, a selection of [5,7] with text IDs [5] keeps the text, while [7] clears
                // it.
                if(m_userSelectedAnswerIDList.Where(x => m_textResponseAnswerOptionIDList.Contains(x)).ToList().Count > 0)
                    _responseText = m_userTextResponse.Text;
                else
                    _responseText = "";

                RaiseResponseChangedEvent();
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed. The text and the text-option IDs are filled
        /// only when a selected option requires text. SelectedAnswerOptionIDList is the control's
        /// own list, so later check changes alter what the handler received.
        /// </summary>
        void RaiseResponseChangedEvent()
        {
            if(EvalCheckboxResponseChanged != null)
            {
                string textOption = "";
                List<int> textOptionIDList = new List<int>();

                if (m_textResponseAnswerOptionIDList.Count > 0)
                {
                    List<int> filteredSelected = m_userSelectedAnswerIDList.Where(x => m_textResponseAnswerOptionIDList.Contains(x)).ToList();

                    if (filteredSelected.Count > 0)
                    {
                        textOption = _responseText;
                        textOptionIDList = filteredSelected;
                    }
                }

                var e = new EvalCheckboxResponseChangedEventArgs
                {
                    CellPosition = m_positionHolder,
                    EvalQuestionID = m_evalQuestionID,
                    SelectedAnswerOptionIDList = m_userSelectedAnswerIDList,
                    TextResponse = textOption,
                    TextResponseAnswerOptionIDList = textOptionIDList
                };

                EvalCheckboxResponseChanged(this, e);
            }
        }

        public event EventHandler<EvalCheckboxResponseChangedEventArgs> EvalCheckboxResponseChanged;

        /// <summary>
        /// Commits typed text only when the field loses focus and the text has changed, giving one
        /// event per edit rather than one per keystroke.
        /// </summary>
        void EdittextAnswerOnCheckBox_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if(e.HasFocus == false)
            {
                OasisEditText view = sender as OasisEditText;

                if(_responseText != view.Text)
                {
                    _responseText = view.Text;

                    RaiseResponseChangedEvent();
                }
            }
        }

        void EdittextAnswerOnCheckBox_BackPressed(object sender, EventArgs e)
        {
            (sender as OasisEditText).ClearFocus();
        }

        /// <summary>
        /// Removes the children and resets all state to the constructor defaults without
        /// rebuilding; the next AnswerList assignment builds new boxes.
        /// </summary>
        public void ClearClassView()
        {
            foreach (CheckBox chk in m_answerButtonList)
            {
                RemoveView(chk);
            }

            m_answerButtonList.Clear();

            RemoveView(m_userTextResponse);

            this.m_positionHolder = -1;
            this.m_evalQuestionID = -1;
            this.m_viewCount = 0;
            this.m_textResponseAnswerOptionIDList = new List<int>();
            this.m_answerOptionList = new List<EvaluationAnswerOption>();
            this._responseText = "";
            this.m_userSelectedAnswerIDList = new List<int>();
            this.m_userAnswerList = new List<EvaluationResponse>();
        }

        /// <summary>
        /// TextResponse and TextResponseAnswerOptionIDList are empty unless a selected option
        /// requires text.
        /// </summary>
        public class EvalCheckboxResponseChangedEventArgs : EventArgs
        {
            public int CellPosition { get; set; }
            public int EvalQuestionID { get; set; }
            public List<int> SelectedAnswerOptionIDList { get; set; }
            public string TextResponse { get; set; }
            public List<int> TextResponseAnswerOptionIDList { get; set; }
        }
    }
}
