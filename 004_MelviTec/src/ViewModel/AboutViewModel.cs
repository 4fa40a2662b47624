/*
 * Supplies an about screen with a localized title, fixed hex color strings and a contact-us click
 * handler that sends the user to the contact view.
 */
using System;

namespace MelviTec.ViewModel
{
    public class AboutViewModel
    {
        private const string c_BackgroundColor = "#EDEDED";
        private const string c_SeparatorLineBackgroundColor = "#E6E6E6";
        private const string  c_BtnContactUsBorderColor = "#006EEA";

        public string Title { get; private set; }
        public string BackgroundColor { get; private set; }
        public string SeparatorLineBackgroundColor { get; private set; }
        public string BtnContactUsBorderColor { get; private set; }
        /// <summary>
        /// Unlike Title, which is read once in the constructor, this and VersionText look up the
        /// localized word on every get, so they follow the current language.
        /// </summary>
        public string BtnContactUsTitle { get {
                return LanguageManager.LocalizedWord.ContactUs;
            } }
        public string VersionText { get {
                // The trailing space lets a version number be appended directly.
                return LanguageManager.LocalizedWord.Version + " ";
            } }

        public AboutViewModel()
        {
            Title = LanguageManager.LocalizedWord.About;
            BackgroundColor = c_BackgroundColor;
            SeparatorLineBackgroundColor = c_SeparatorLineBackgroundColor;
            BtnContactUsBorderColor = c_BtnContactUsBorderColor;
        }

        public void BtnContactUsClicked(object sender, EventArgs e)
        {
            NavigationUtility.NavigateToContactUsView(false);
        }
    }
}
