/*
 * Supplies the fixed colours and localized texts for the swipe-question coach overlay.
 */
using System;

namespace MelviTec.ViewModel
{
    public class SwipeQuestion_CoachOverlayModel
    {
        const string c_backgroundColor = "#A5F2F2F2";
        const string c_BlackColorAlpha = "#59545454";
        const string c_BlackColor = "#545454";
        const string c_BlueColor = "#0080FF";

        public string BackgroundColor { get { return c_backgroundColor; } }

        public string BlackColorAlpha { get; private set; }
        public string BlackColor { get; private set; }
        public string BlueColor {get; private set;}

        /// <summary>
        /// The localized text contains a literal backslash-n pair. Replacing it with a real newline
        /// turns, for example, Swipe\nto navigate into two lines.
        /// </summary>
        public string SwipeToNavigateText { get { return LanguageManager.LocalizedWord.SwipeToNavigate.Replace("\\n", "\n"); } }
        public string OkText { get { return LanguageManager.LocalizedButton.OK; } }

        public SwipeQuestion_CoachOverlayModel()
        {
            BlackColorAlpha = c_BlackColorAlpha;
            BlackColor = c_BlackColor;
            BlueColor = c_BlueColor;
        }
    }
}
