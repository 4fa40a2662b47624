/*
 * Turns a non-focusable EditText into a date answer field. A tap opens a DatePickerDialog on
 * today's date, and the picked date replaces the text. The change is then reported through
 * EvalFreeTextResponseChanged together with the host-assigned PositionHolder and EvalQuestionID.
 * The text, type and colour setters all rerun ConstructSegments, which reapplies the text, layout,
 * padding and click wiring, so they can be set in any order after construction.
 */
using System;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.App;
using Android.Runtime;
using Android.Views;

namespace MelviTec.DroidXCore
{
    public class CustomAnswerDateText : EditText, DatePickerDialog.IOnDateSetListener, View.IOnClickListener
    {
        #region Additional Event Data

        /// <summary>
        /// Filled by RaiseResponseChangedEvent with the cell position, the question id and the text
        /// currently shown.
        /// </summary>
        public class EvalFreeTextResponseChangedEventArgs : EventArgs
        {
            public int CellPosition { get; set; }
            public int EvalQuestionID { get; set; }
            public string TextResponse { get; set; }
        }

        #endregion

        #region Variables
        private Context m_context;

        private const string c_TextColor = "#000000";
        private const string c_BackgroundColor = "#FFFFFF";
        private const string c_SelectedColor = "#D7E6F5";

        private Color m_textColor;
        private Color m_backgroundColor;
        private Color m_selectedBackColor;
        /// <summary>
        /// -1 means no cell is assigned; RaiseResponseChangedEvent stays silent while it is
        /// negative, and ClearClassView puts it back to -1.
        /// </summary>
        private int m_positionHolder = -1;

        private ResponseType m_responseType;
        private string m_responseText;
        private int m_evalQuestionID = -1;

        public int PositionHolder
        {
            get { return m_positionHolder; }
            set { m_positionHolder = value; }
        }

        public ResponseType UserResponseType
        {
            get { return m_responseType; }
            set
            {
                m_responseType = value;
                ConstructSegments();
            }
        }

        public int EvalQuestionID
        {
            get { return m_evalQuestionID; }
            set { m_evalQuestionID = value; }
        }

        public string UserResponseText
        {
            get { return m_responseText; }
            set
            {
                m_responseText = value;
                ConstructSegments();
            }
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

        #endregion

        public enum ResponseType
        {
            FreeText,
            Integer,
            Date
        }

        #region Object Lifetime and Events

        public CustomAnswerDateText(Context context)
            : base(context)
        {
            m_context = context;
            m_responseText = "";
            ConstructSegments();
        }

        public CustomAnswerDateText(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            m_context = context;
            m_responseText = "";
            ConstructSegments();
        }

        /// <summary>
        /// Reapplied in full on each call. The stored text is shown, and focus is disabled so a tap
        /// raises a click instead of opening the keyboard. The view gets a 150 dp wide,
        /// content-high LinearLayout slot, top-aligned, with 10 dp margins and 5 dp padding.
        /// </summary>
        private void ConstructSegments()
        {
            this.SetText(m_responseText, TextView.BufferType.Normal);
            Focusable = false;
            m_textColor = AndroidUtility.ParseHexStringToColor(c_TextColor);
            m_backgroundColor = AndroidUtility.ParseHexStringToColor(c_BackgroundColor);
            m_selectedBackColor = AndroidUtility.ParseHexStringToColor(c_SelectedColor);
            SetPadding(AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5), AndroidUtility.ConvertDpToPixels(this, 5));
            LinearLayout.LayoutParams localLayoutParams = new LinearLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(this, 150), LinearLayout.LayoutParams.WrapContent);
            localLayoutParams.Gravity = GravityFlags.Top;
            localLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10), AndroidUtility.ConvertDpToPixels(this, 10));
            LayoutParameters = localLayoutParams;

            // Removing before adding keeps exactly one Click subscription however often the
            // setters rerun this method.
            Click -= DateEval_Click;
            Click += DateEval_Click;

            SetLines(1);
            Gravity = Android.Views.GravityFlags.Top;

            SetOnClickListener(this);
        }

        /// <summary>
        /// Back is seen here before the input method consumes it, so focus is cleared and the key
        /// still goes on to the base handling.
        /// </summary>
        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (e.KeyCode == Keycode.Back)
            {
                ClearFocus();
            }

            return base.OnKeyPreIme(keyCode, e);
        }

        /// <summary>
        /// Needs both a subscriber and a non-negative position, and reports the displayed Text
        /// rather than m_responseText.
        /// </summary>
        private void RaiseResponseChangedEvent()
        {
            if (EvalFreeTextResponseChanged != null && m_positionHolder >= 0)
            {
                EvalFreeTextResponseChangedEventArgs localEvalFreeTextResponseChangedEventArgs = new EvalFreeTextResponseChangedEventArgs();
                localEvalFreeTextResponseChangedEventArgs.CellPosition = m_positionHolder;
                localEvalFreeTextResponseChangedEventArgs.EvalQuestionID = m_evalQuestionID;
                localEvalFreeTextResponseChangedEventArgs.TextResponse = this.Text;
                EvalFreeTextResponseChanged(this, localEvalFreeTextResponseChangedEventArgs);
            }
        }

        public event EventHandler<EvalFreeTextResponseChangedEventArgs> EvalFreeTextResponseChanged;

        /// <summary>
        /// Resets the stored answer and ids without touching the displayed text or raising an
        /// event, so the view stays silent until a new PositionHolder is set.
        /// </summary>
        public void ClearClassView()
        {
            m_responseText = "";
            m_evalQuestionID = -1;
            m_positionHolder = -1;
        }

        public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth)
        {
            // DatePicker months run 0 to 11, hence the +1: month 2 and day 5 give a March date,
            // printed as 3/5 followed by the year, with no leading zeros. The / becomes the
            // current culture's date separator.
            m_responseText = new DateTime(year, month + 1, dayOfMonth).ToString("M/d/yyyy");
            Text = m_responseText;
            RaiseResponseChangedEvent();
        }

        /// <summary>
        /// The dialog takes a 0-based month, so today's 1-based Month is lowered by one; it always
        /// opens on today, not on the current answer.
        /// </summary>
        void DateEval_Click(object sender, System.EventArgs e)
        {
            DateTime localDateTime = DateTime.Now;
            DatePickerDialog datePickerDialog = new DatePickerDialog(Context, this, localDateTime.Year, localDateTime.Month - 1, localDateTime.Day);
            datePickerDialog.Show();
        }

        public void OnClick(View v)
        {
            DateTime localDateTime = DateTime.Now;
            DatePickerDialog datePickerDialog = new DatePickerDialog(Context, this, localDateTime.Year, localDateTime.Month - 1, localDateTime.Day);
            datePickerDialog.Show();
        }
        #endregion
    }
}
