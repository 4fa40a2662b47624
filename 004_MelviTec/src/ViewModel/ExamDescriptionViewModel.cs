/*
 * Carries one exam, a flag telling the view whether to show a Done button, and the localized
 * Description title and Done button text, all fixed at construction.
 */
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamDescriptionViewModel
    {
        public BusinessModel.Exam Exam { get; private set; }
        public bool ShowDoneButton { get; private set; } 
        public string Title { get; private set; }
        public string BtnDoneTitle { get { return LanguageManager.LocalizedWord.Done; } }

        public ExamDescriptionViewModel(BusinessModel.Exam aExam, bool aShowDoneButton)
        {
            Title = LanguageManager.LocalizedWord.Description;
            Exam = aExam;
            ShowDoneButton = aShowDoneButton;
        }
    }
}
