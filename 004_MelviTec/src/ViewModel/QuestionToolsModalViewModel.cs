/*
 * Supplies colors and localized labels for a tools modal with a feedback button and three
 * text-size buttons. It holds no state beyond two colors, which are copied from constants in the
 * constructor.
 */
namespace MelviTec.ViewModel
{
    public class QuestionToolsModalViewModel
    {
        /// <summary>
        /// Same overlay color value as the one in QuestionNotesModalViewModel.
        /// </summary>
        private const string c_BackgroundColor = "#4B666666";
        public string BackgroundColor { get; private set; }

        private const string c_ModalTitleBarColor = "#E6E6E6";
        public string ModalTitleBarColor { get; private set; }

        public string ModalTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Tools;
            }
        }

        public string BtnCloseTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Done;
            }
        }

        public string BtnQuestionFeedbackTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Feedback;
            }
        }

        public string BtnNormalTextSizeTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Normal;
            }
        }

        public string BtnLargerTextSizeTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Larger;
            }
        }

        public string BtnLargestTextSizeTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Largest;
            }
        }          

        /// <summary>
        /// Only the colors are fixed at construction; every label is read from LanguageManager on
        /// each get, so it follows the language current at that moment.
        /// </summary>
        public QuestionToolsModalViewModel()
        {
            BackgroundColor = c_BackgroundColor;
            ModalTitleBarColor = c_ModalTitleBarColor;
        }
    }
}
