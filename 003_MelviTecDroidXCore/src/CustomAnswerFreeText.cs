/*
 * Provides an EditText that holds one exam answer, either multi-line free text or a whole number,
 * and reports the typed text when the field loses focus. Each property setter calls
 * ConstructSegments, which rebuilds the text, input type and layout parameters. Pressing Back
 * while the keyboard is up clears focus. Losing focus raises EvalFreeTextResponseChanged with the
 * cell position, question ID and current text, but only once PositionHolder has been set to zero
 * or more.
 */
namespace MelviTec.DroidXCore
{
    using System;

    using Android.Content;
    using Android.Graphics;
    using Android.Runtime;
    using Android.Util;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;

    public class CustomAnswerFreeText : EditText, View.IOnFocusChangeListener
    {
        public enum ResponseType
        {
            FreeText,
            Integer
        }
        /// <summary>
        /// Stored from the constructor and not read anywhere else in this class.
        /// </summary>
        private Context m_context;
        private const string c_TextColor = "#000000";
        private const string c_BackgroundColor = "#FFFFFF";
        private const string c_SelectedColor = "#D7E6F5";

        Color m_textColor;
        Color m_backgroundColor;
        Color m_selectedBackColor;

        /// <summary>
        /// Minus one means the view is not bound to a cell, and that suppresses the changed event.
        /// </summary>
        private int m_positionHolder = -1;
        private int m_evalQuestionID = -1;
        private ResponseType m_responseType;
        private string m_responseText;
        public int PositionHolder { get { return m_positionHolder; } set { m_positionHolder = value; } }
        /// <summary>
        /// Changing the type reruns ConstructSegments, so the input type and layout switch at once.
        /// </summary>
        public ResponseType UserResponseType { get { return m_responseType; } set { m_responseType = value; ConstructSegments(); } }
        public int EvalQuestionID { get { return m_evalQuestionID; } set { m_evalQuestionID = value; } }
        /// <summary>
        /// The setter pushes the value into the visible text through ConstructSegments.
        /// </summary>
        public string UserResponseText { get { return m_responseText; } set { m_responseText = value; ConstructSegments(); } }
        public Color TextColor { get { return m_textColor; } set { m_textColor = value; ConstructSegments(); } }
        public Color BackColor { get { return m_backgroundColor; } set { m_backgroundColor = value; ConstructSegments(); } }
        public Color SelectedBackColor { get { return m_selectedBackColor; } set { m_selectedBackColor = value; ConstructSegments(); } }

        public CustomAnswerFreeText(Context context) : base(context)
        {
            m_context = context;
            m_responseText = "";
            ConstructSegments();
        }

        public CustomAnswerFreeText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            m_context = context;
            m_responseText = "";
            ConstructSegments();
        }

        /// <summary>
        /// Reapplies the stored response text, focus listener, colours, padding, input mode and
        /// layout, so it can run on every property change. The colour fields are reset from the hex
        /// constants on each call. The padding is 5dp on every side.
        /// </summary>
        private void ConstructSegments()
        {
            SetText(m_responseText, BufferType.Normal);

            OnFocusChangeListener = this;

            // Initialize Colors
            m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
            m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);

            SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));

            // Integer answers use a numeric keyboard with a Done action and a fixed width of
            // 150dp. Free text fills the parent width.
            if (m_responseType == ResponseType.Integer)
            {
                InputType = Android.Text.InputTypes.ClassNumber;
                ImeOptions = ImeAction.Done;

                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 150), LinearLayout.LayoutParams.WrapContent);
                param.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                
                LayoutParameters = param;
            }
            else
            {
                // The multi-line flag and the next three calls let long text wrap and scroll
                // vertically instead of scrolling sideways.
                InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagMultiLine;
                
                SetSingleLine(false);
                VerticalScrollBarEnabled = true;
                SetHorizontallyScrolling(false);
                
                LinearLayout.LayoutParams param = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                param.Gravity = GravityFlags.Top;
                param.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
                LayoutParameters = param;
            }
            // Both response types end up with a fixed height of three lines, and text starts at
            // the top.
            SetLines(3);
            SetMaxLines(3);
            Gravity = GravityFlags.Top;
        }

        /// <summary>
        /// Runs before the input method consumes the key.
        /// </summary>
        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            // Clearing focus triggers OnFocusChange with hasFocus false, which raises the changed
            // event.
            if (e.KeyCode == Keycode.Back)
            {
                this.ClearFocus();
            }
            
            // Passing the key on to the base lets the default Back handling still run.
            return base.OnKeyPreIme(keyCode, e);
        }
        
        private void RaiseResponseChangedEvent()
        {
            // Without a subscriber or a bound position (less than zero) nothing is sent.
            if (EvalFreeTextResponseChanged != null && m_positionHolder >= 0)
            {
                EvalFreeTextResponseChangedEventArgs e = new EvalFreeTextResponseChangedEventArgs();
                e.CellPosition = m_positionHolder;
                e.EvalQuestionID = m_evalQuestionID;
                // Sends the live widget text, not m_responseText, so the listener gets what the
                // user typed.
                e.TextResponse = this.Text;
                EvalFreeTextResponseChanged(this, e);
            }
        }

        public class EvalFreeTextResponseChangedEventArgs : EventArgs
        {
            public int CellPosition { get; set; }
            public int EvalQuestionID { get; set; }
            public string TextResponse { get; set; }
        }

        public event EventHandler<EvalFreeTextResponseChangedEventArgs> EvalFreeTextResponseChanged;
        
        public void OnFocusChange(View v, bool hasFocus)
        {
            if (!hasFocus)
            {
                RaiseResponseChangedEvent();
            }
        }

        /// <summary>
        /// Resets only the fields and does not call ConstructSegments, so the text on screen stays
        /// until UserResponseText is set.
        /// </summary>
        public void ClearClassView()
        {
            m_responseText = "";
            m_evalQuestionID = -1;
            m_positionHolder = -1;
        }
    }
}
