/*
 * Supplies text and colors for a three-page coach overlay on the question screen. Every label is
 * read from LanguageManager on each access. Two of the labels turn literal backslash-n sequences
 * into real line breaks. The constructor copies three color constants into properties, while the
 * background color is returned straight from its constant.
 */
using System;
namespace MelviTec.ViewModel
{
    public class Question_CoachOverlayModel
    {
        /// <summary>
        /// A fixed count, not derived from any data in this class.
        /// </summary>
        public int PageCount
        {
            get
            {
                return 3;
            }
        }

        const string c_backgroundColor = "#A5F2F2F2";
        /// <summary>
        /// Unlike the other colors, it has no backing property set in the constructor and returns
        /// the constant on every read.
        /// </summary>
        public string BackgroundColor {
            get
            {
                return c_backgroundColor;
            }
        }

        const string c_BlackColorAlpha = "#59545454";
        public string BlackColorAlpha { get; private set; }

        const string c_BlackColor = "#545454";
        public string BlackColor { get; private set; }

        const string c_BlueColor = "#0080FF";
        public string BlueColor{ get; private set; }

        public string FeedbackText
        {
            get
            {
                return LanguageManager.LocalizedWord.Feedback;
            }
        }

        public string TextSizeText
        {
            get
            {
                return LanguageManager.LocalizedWord.TextSize;
            }
        }

        public string NotesText
        {
            get
            {
                return LanguageManager.LocalizedWord.Note;
            }
        }

        public string BookmarkText
        {
            get 
            {
                return LanguageManager.LocalizedWord.Bookmark;    
            }
        }

        public string ToolsText
        {
            get
            {
                return LanguageManager.LocalizedWord.Tools;
            }
        }

        public string SwipeToNavigateText
        {
            get
            {
                // The localized text holds line breaks as the two characters backslash and n.
                // Replace turns each pair into a real newline, so a stored "Swipe" + backslash +
                // "n" + "to navigate" displays on two lines.
                return LanguageManager.LocalizedWord.SwipeToNavigate.Replace("\\n", "\n");
            }
        }

        public string PinchOrDoubleTapToChangeTextSizeText
        {

            get
            {
                // Performs the same backslash-n to newline conversion on the text from
                // PinchToChangeTextSize.
                return LanguageManager.LocalizedWord.PinchToChangeTextSize.Replace("\\n", "\n");
            }
        }

        public string GoodToGoText
        {
            get
            {
                return LanguageManager.LocalizedWord.GoodToGo;
            }
        }

        public string ContinueText
        {
            get
            {
                return LanguageManager.LocalizedWord.Continue;
            }
        }

        /// <summary>
        /// Copies the constants into properties that have private setters, so the colors cannot
        /// change after construction.
        /// </summary>
        public Question_CoachOverlayModel()
        {
            BlackColorAlpha = c_BlackColorAlpha;
            BlackColor = c_BlackColor;
            BlueColor = c_BlueColor;
        }
    }
}
