/*
 * Shows one evaluation question's answer options as a vertical group of radio buttons, with a text
 * box below them that appears only when the checked option asks for typed text. Setting
 * AnswerList, UserAnswer or a color property rebuilds every child view through ConstructSegments,
 * which also checks the button matching the saved response. Checking a button, or leaving the text
 * box, updates the shared EvaluationResponse. Either action then raises EvalRadioResponseChanged
 * with the row position, question ID, option ID and text. ClearClassView empties the group and
 * resets that state before the control is filled for another question.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    public class CustomAnswerRadioGroup : RadioGroup
    {
        /// <summary>
        /// Buttons in the same order as m_answerOptionList, so a button's index here is the index
        /// of its option; the CheckedChange handler finds the option by this index.
        /// </summary>
        private List<RadioButton> m_answerButtonList;
        private OasisEditText m_userTextResponse;
        private Context m_context;
        /// <summary>
        /// Number of buttons ConstructSegments builds; kept equal to the option list's count, and 0
        /// until AnswerList is set or after ClearClassView.
        /// </summary>
        private int m_viewCount;

        private const string c_TextColor = "#000000";
        private const string c_BackgroundColor = "#FFFFFF";
        private const string c_SelectedColor = "#D7E6F5";

        private Color m_textColor;
        private Color m_backgroundColor;
        private Color m_selectedBackColor;
        private List<EvaluationAnswerOption> m_answerOptionList;
        /// <summary>
        /// The saved response for this question; ConstructSegments reads it to pre-check a button,
        /// and the handlers write the new choice and text into it.
        /// </summary>
        private EvaluationResponse m_userAnswer;
        private string _responseText;

        /// <summary>
        /// -1 means not yet bound to a row; the adapter sets the list position, which is passed on
        /// as each event's CellPosition.
        /// </summary>
        private int m_positionHolder = -1;
        private int m_evalQuestionID = -1;

        public List<RadioButton> AnswerButtonList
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
            // The value must not be null, since its Count is read at once. Set this before
            // UserAnswer: both rebuild the buttons, and the rebuild matches the saved option ID
            // against the list already set.
            set
            {
                m_answerOptionList = value;
                m_viewCount = m_answerOptionList.Count;
                ConstructSegments();
            }
        }

        public EvaluationResponse UserAnswer
        {
            get { return m_userAnswer; }
            // A null response leaves every button unchecked after the rebuild.
            set
            {
                m_userAnswer = value;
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

        /// <summary>
        /// Starts empty: with no options the rebuild only applies the layout settings and adds the
        /// hidden text box.
        /// </summary>
        public CustomAnswerRadioGroup(Context context)
            : base(context)
        {
            m_context = context;
            m_answerButtonList = new List<RadioButton>();
            m_viewCount = 0;

            ConstructSegments();
        }

        /// <summary>
        /// Used when the group is inflated from a layout file, as in the adapter's cell; starts
        /// empty like the other constructor.
        /// </summary>
        public CustomAnswerRadioGroup(Context context, IAttributeSet attrs)
            :base (context, attrs)
        {
            m_context = context;
            m_answerButtonList = new List<RadioButton>();
            m_viewCount = 0;

            ConstructSegments();
        }

        /// <summary>
        /// Rebuilds all children from the current fields. It removes the old buttons and text box
        /// and adds one button per option, checking the one whose option ID matches the saved
        /// response. It then appends a new hidden text box. Each call also sets the three color
        /// fields back to the c_ constants.
        /// </summary>
        private void ConstructSegments()
        {
            //Clear all of the views if there are any views from the previous use
            foreach (RadioButton currButton in m_answerButtonList)
            {
                this.RemoveView(currButton);
            }
            m_answerButtonList.Clear();
            this.RemoveView(m_userTextResponse);

            m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
            m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);

            this.Orientation = Orientation.Vertical;
            this.ClipToOutline = true;
            // Two dp of padding on every side, converted to pixels for this view's display
            // density.
            SetPadding(AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2), AndroidUtility.ConvertDpToPixels(this, 2));

            for (int i = 0; i < m_viewCount; ++i) {
                RadioButton newAnswerButton = new RadioButton(m_context);

                // Set the stlye and default data
                newAnswerButton.SetBackgroundColor(Android.Graphics.Color.White);
                newAnswerButton.SetText(m_answerOptionList[i].AnswerOptionText, TextView.BufferType.Normal);

                // Setup the OnChange
                newAnswerButton.CheckedChange -= _newAnswerButton_CheckedChange;
                // Removing before adding keeps the handler attached once; on a new button the
                // removal has no effect.
                newAnswerButton.CheckedChange += _newAnswerButton_CheckedChange;

                //LayoutParams
                RadioGroup.LayoutParams layoutParams = new RadioGroup.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutParams.Weight = 1f;
                layoutParams.Gravity = GravityFlags.Left;
                newAnswerButton.LayoutParameters = layoutParams;

                //Add the view and store so we can update it later
                this.AddView(newAnswerButton);
                m_answerButtonList.Add(newAnswerButton);

                //Check the button if the user has an existing answer matching this button
                if (m_userAnswer != null)
                {
                    if (m_userAnswer.EvaluationAnswerOptionID == m_answerOptionList[i].EvaluationAnswerOptionID)
                    {
                        // The handler is already attached, so this check runs
                        // _newAnswerButton_CheckedChange and can raise EvalRadioResponseChanged
                        // during the rebuild.
                        this.Check(newAnswerButton.Id);
                    }
                }
            }

            m_userTextResponse = new OasisEditText(m_context);
            m_userTextResponse.Visibility = ViewStates.Gone;
            m_userTextResponse.BackKeyPressed -= EdittextAnswerOnRadioGroup_BackPressed;
            m_userTextResponse.BackKeyPressed += EdittextAnswerOnRadioGroup_BackPressed;
            m_userTextResponse.FocusChange -= EdittextAnswerOnRadioGroup_FocusChange;
            m_userTextResponse.FocusChange += EdittextAnswerOnRadioGroup_FocusChange;
            // The text box is created only after the buttons were checked, so its saved text and
            // visibility are set here from the checked button. Example: options A and B, B needs
            // text and the saved response points at B; the box gets the saved text and becomes
            // visible.
            for (int j = 0; j < m_viewCount; ++j)
            {
                if (m_answerOptionList[j].DoRequireUserTextResponse && m_answerButtonList[j].Checked)
                {
                    //Restore the user's saved text response
                    m_userTextResponse.SetText(m_userAnswer.UserTextResponse, TextView.BufferType.Normal);
                    m_userTextResponse.Visibility = ViewStates.Visible;
                }
            }
            LinearLayout.LayoutParams editTextLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            m_userTextResponse.LayoutParameters = editTextLayoutParams;
            this.AddView(m_userTextResponse);
        }

        /// <summary>
        /// Fires for the button losing its check as well as the one gaining it; only the newly
        /// checked button is handled. Example: moving from option A to option C runs this for A,
        /// which is ignored, and for C, which copies C's option ID into the response.
        /// </summary>
        private void _newAnswerButton_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            RadioButton currRadioButton = sender as RadioButton;
            int index = m_answerButtonList.IndexOf(currRadioButton);

            if (index >= 0 && currRadioButton.Checked)
            {
                EvaluationAnswerOption currentAnswerOption = m_answerOptionList[index];

                // A saved answer with no option id, for example the empty response
                // ClearClassView leaves behind, counts as a different option.
                if (m_userAnswer == null || m_userAnswer.EvaluationAnswerOptionID != currentAnswerOption.EvaluationAnswerOptionID)
                {
                    if (m_userAnswer == null)
                    {
                        m_userAnswer = new EvaluationResponse();
                    }

                    m_userAnswer.EvaluationAnswerOptionID = currentAnswerOption.EvaluationAnswerOptionID;
                    if (currentAnswerOption.DoRequireUserTextResponse)
                    {
                        // Keeps whatever is already typed in the box when switching to an option
                        // that needs text.
                        m_userAnswer.UserTextResponse = m_userTextResponse.Text;
                    }
                    else
                    {
                        // Options without a text field store empty text, so no earlier text stays
                        // with the new choice.
                        m_userAnswer.UserTextResponse = "";
                    }
                }

                if (currentAnswerOption.DoRequireUserTextResponse)
                {
                    // The box is filled from the stored text response.
                    m_userTextResponse.SetText(m_userAnswer.UserTextResponse, TextView.BufferType.Normal);
                    m_userTextResponse.Visibility = ViewStates.Visible;
                }
                else
                {
                    m_userTextResponse.Visibility = ViewStates.Gone;
                }

                // Fire the event off to notify other widgets
                RaiseResponseChangedEvent();
            }
        }

        /// <summary>
        /// Builds the event data from the current response, so m_userAnswer must be set before this
        /// runs. Nothing is sent when no handler is subscribed.
        /// </summary>
        private void RaiseResponseChangedEvent()
        {
            if (EvalRadioResponseChanged != null)
            {
                EvalRadioResponseChangedEventArgs args = new EvalRadioResponseChangedEventArgs();
                args.CellPosition = m_positionHolder;
                args.EvalQuestionID = m_evalQuestionID;
                args.SelectedAnswerOptionID = (int)m_userAnswer.EvaluationAnswerOptionID;
                args.TextResponse = m_userAnswer.UserTextResponse;

                EvalRadioResponseChanged(this, args);
            }
        }

        public event EventHandler<EvalRadioResponseChangedEventArgs> EvalRadioResponseChanged;

        public class EvalRadioResponseChangedEventArgs : EventArgs
        {
            public int CellPosition { get; set; }

            public int EvalQuestionID { get; set; }

            public int SelectedAnswerOptionID { get; set; }

            public string TextResponse { get; set; }
        }

        /// <summary>
        /// Commits the typed text only when the box loses focus. The event is raised only if the
        /// text differs from the stored one, so leaving an unchanged box sends nothing.
        /// </summary>
        private void EdittextAnswerOnRadioGroup_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus == false)
            {
                OasisEditText editText = sender as OasisEditText;
                if (m_userAnswer.UserTextResponse != editText.Text)
                {
                    // Fire the event off to notify other widgets
                    m_userAnswer.UserTextResponse = editText.Text;
                    RaiseResponseChangedEvent();
                }
            }
        }

        /// <summary>
        /// Clearing focus on the back key makes the box lose focus, which runs the focus handler
        /// above and saves the text.
        /// </summary>
        private void EdittextAnswerOnRadioGroup_BackPressed(object sender, EventArgs e)
        {
            OasisEditText editText = sender as OasisEditText;
            editText.ClearFocus();
        }

        /// <summary>
        /// Resets the group for reuse by another row. It removes all children without rebuilding,
        /// so the group shows nothing until AnswerList is set again. Subscribers of
        /// EvalRadioResponseChanged stay attached; the adapter detaches them itself.
        /// </summary>
        public void ClearClassView()
        {
            //Clear all of the views if there are any views from the previous use
            foreach (RadioButton currButton in m_answerButtonList)
            {
                this.RemoveView(currButton);
            }
            m_answerButtonList.Clear();
            this.RemoveView(m_userTextResponse);

            m_viewCount = 0;
            m_positionHolder = -1;
            m_evalQuestionID = -1;

            // Default Data
            m_answerOptionList = new List<EvaluationAnswerOption>();
            // A blank response rather than null, so code that reads or writes m_userAnswer has an
            // object before UserAnswer is set.
            m_userAnswer = new EvaluationResponse();
            _responseText = "";
        }
    }
}
