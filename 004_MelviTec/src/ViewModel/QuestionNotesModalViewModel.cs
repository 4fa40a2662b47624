/*
 * Backs a modal for viewing and editing the note attached to one UserQuestion. The constructor
 * copies two color constants into properties, and the labels come from LanguageManager on each
 * read. UpdateDisplayedUserQuestion switches which question the modal targets.
 * UpdateUserQuestionNote writes the note to that question, saves it and marks it for sync.
 */
using System;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class QuestionNotesModalViewModel
    {
        const string c_overlayBackgroundColor = "#4B666666";
        public string OverlayBackgroundColor { get; private set; }

        public UserQuestion SelectedUserQuestion { get; private set; }

        const string c_ModalTitleBarColor = "#E6E6E6";
        public string ModalTitleBarColor { get; private set; }

        public string ModalTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Note;
            }
        }

        public string CloseButtonTitle
        {
            get
            {
                return LanguageManager.LocalizedWord.Done;
            }
        }
        public string QuestionNotePrompt
        {
            get
            {
                // ToUpper uses the current culture's casing rules.
                return LanguageManager.LocalizedWord.Note.ToUpper();
            }
        }

        public QuestionNotesModalViewModel(UserQuestion aSelectedUserQuestion)
        {
            OverlayBackgroundColor = c_overlayBackgroundColor;
            ModalTitleBarColor = c_ModalTitleBarColor;
            SelectedUserQuestion = aSelectedUserQuestion;
        }

        public void UpdateDisplayedUserQuestion(UserQuestion aDisplayedUserQuestion)
        {
            SelectedUserQuestion = aDisplayedUserQuestion;
        }

        /// <summary>
        /// DoSync is set before Save so the saved record carries the flag, and the ID is then
        /// registered with ThreadSafeSyncMarker. A null SelectedUserQuestion makes the first line
        /// throw NullReferenceException.
        /// </summary>
        public void UpdateUserQuestionNote(string aUserQuestionNote)
        {
            SelectedUserQuestion.DoSync = true;
            SelectedUserQuestion.UserNotes = aUserQuestionNote;

            SelectedUserQuestion.Save();
            ThreadSafeSyncMarker.UserQuestion.SetRequireSync(SelectedUserQuestion.UserQuestionID);
        }
    }
}
