/*
 * Holds what an exam privacy policy view needs: whether to show an accept button, fixed at
 * construction, and the agree button's localized title, read again on each get.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamPrivacyPolicyViewModel
    {
        public UserExam SelectedUserExam { get; private set; }
        public Exam SelectedExam { get; private set; }

        public bool ShowAcceptButton { get; private set; }
        public string BtnAgreeTitle {
            get {
                return LanguageManager.LocalizedWord.Agree;
            }
        }

        public ExamPrivacyPolicyViewModel(bool aShowAcceptButton)
        {
            ShowAcceptButton = aShowAcceptButton;
        }
    }
}
