/*
 * Holds what the credit request screen binds to: the exam, the credit data returned by the web
 * service helper, fixed English labels and the screen's colours. Everything is set once in the
 * constructor, and the properties have private setters.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamRequestCreditViewModel
    {
        /// <summary>
        /// Hex colour values with an alpha prefix; the constructor copies each constant into its
        /// public property.
        /// </summary>
        private const string c_InputDatePickerBackgroundColor = "#CCE6E6E6";
        public string InputDatePickerBackgroundColor { get; private set; }

        private const string c_BtnLaterBackgroundColor = "#0080FF";
        public string BtnLaterBackgroundColor { get; private set; }

        private const string c_BackgroundColor = "#FFE6E6E6";
        public string BackgroundColor { get; private set; }

        public UserExam UserExam { get; private set; }
        public WebserviceHelper.CreditRequestReturnObj CreditRequestData { get; private set; }
        public string CreditInfo { get { return "Credit Info"; } }
        public string RequiredInfo { get { return "Required Info"; } }
        public string LaterText { get { return "Later"; } }
        public string SubmitText { get { return "Submit"; } }
        public string Title { get; private set; }

        /// <summary>
        /// The constructor stores both arguments unchanged and does not check either for null.
        /// </summary>
        public ExamRequestCreditViewModel(UserExam aUserExam, WebserviceHelper.CreditRequestReturnObj aDataReturnObj)
        {
            Title = "Request Credit";
            UserExam = aUserExam;
            CreditRequestData = aDataReturnObj;
            InputDatePickerBackgroundColor = c_InputDatePickerBackgroundColor;
            BtnLaterBackgroundColor = c_BtnLaterBackgroundColor;
            BackgroundColor = c_BackgroundColor;
        }
    }
}
