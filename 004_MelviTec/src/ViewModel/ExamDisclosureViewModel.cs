/*
 * Holds a fixed Disclosure title, an Agree button label and whether that button is shown; the
 * selected exam and user exam properties are left null by the constructor.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamDisclosureViewModel
    {
        public string Title { get; private set; }
        public bool ShowAcceptButton { get; private set; }
        public UserExam SelectedUserExam { get; private set; }
        public BusinessModel.Exam SelectedExam { get; private set; }
        public string BtnAgreeTitle { get { return "Agree"; } }

        public ExamDisclosureViewModel(bool aShowAcceptButton)
        {
            Title = "Disclosure";
            ShowAcceptButton = aShowAcceptButton;
        }
    }
}
