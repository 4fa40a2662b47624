/*
 * Supplies the localized title and message for the screen shown when navigating to a screen fails,
 * turning literal "\n" sequences in the message into line breaks.
 */
using System;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class NavigateErrorViewModel
    {
        public string Title { get; private set; }
        public string ErrorMessage { get; private set; }

        public NavigateErrorViewModel()
        {
            Title = LanguageManager.LocalizedWord.NavigateError;
            ErrorMessage = LanguageManager.LocalizedInstruction.ErrorAccessingScreen.Replace("\\n", "\n");
        }
    }
}
