/*
 * Supplies text and colors for a screen that introduces an evaluation tied either to a user exam
 * or to a user learning activity. Each constructor sets one target and nulls the other, and that
 * choice drives both the prompt text and where the button navigates.
 */
using System;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class EvaluationIntroViewModel
    {
        #region Color Constant

        private const string c_BtnBlueColor = "#0080FF";
        /// <summary>
        /// Eight-digit values carry an alpha channel, unlike the six-digit blue.
        /// </summary>
        private const string c_ClearColor = "#00000000";
        private const string c_WhiteColor = "#FFFFFFFF";

        #endregion

        public string Title { get; private set; }

        public string EvaluationPrompt { get; private set; }

        public UserExam TargetUserExam { get; private set; }

        public UserLearningActivity TargetUserLearningActivity { get; private set; }

        public string BtnGoToEvaluationTitle
        {
            get 
            { 
                // Read from LanguageManager on every get, so it follows the current language.
                return LanguageManager.LocalizedWord.GetStarted;
            }
        }

        public string BtnBlueColor { get; private set; }
        public string ClearColor { get; private set; }
        public string WhiteColor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MelviTec.ViewModel.EvaluationIntroViewModel"/> class.
        /// this constructor is to navigate to EvaluationView
        /// </summary>
        /// <param name="aUserExam">A user exam.</param>
        public EvaluationIntroViewModel(UserExam aUserExam)
        {
            TargetUserExam = aUserExam;
            TargetUserLearningActivity = null;
            // Must run after both targets are assigned, since the prompt is chosen by which one is
            // non-null.
            SetEvaluationPrompt();
            BtnBlueColor = c_BtnBlueColor;
            ClearColor = c_ClearColor;
            WhiteColor = c_WhiteColor;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MelviTec.ViewModel.EvaluationIntroViewModel"/> class.
        /// this constructor is to navigate to EvaluationView
        /// </summary>
        /// <param name="aUserLearningActivity">A user learning activity.</param>
        public EvaluationIntroViewModel(UserLearningActivity aUserLearningActivity)
        {
            TargetUserExam = null;
            TargetUserLearningActivity = aUserLearningActivity;
            SetEvaluationPrompt();
            BtnBlueColor = c_BtnBlueColor;
            ClearColor = c_ClearColor;
            WhiteColor = c_WhiteColor;
        }

        private void SetEvaluationPrompt()
        {
            if (TargetUserExam != null)
            {
                // Turns the two-character escape backslash-r in the localized text into a real
                // carriage return so it displays as a line break.
                EvaluationPrompt = LanguageManager.LocalizedInstruction.EvaluationPrompt.Replace("\\r", "\r");
            }
            else if (TargetUserLearningActivity != null)
            {
                // Looks up the activity only to put its Title into the prompt.
                LearningActivity learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(TargetUserLearningActivity.LearningActivityID);
                EvaluationPrompt = LanguageManager.LocalizedInstruction.EvaluationPromptWithActivityName(learningActivity.Title).Replace("\\r", "\r");
            }
        }

        public void BtnGoToEvaluationClicked(object sender, EventArgs e)
        {
            // The exam target is checked first; otherwise the learning activity overload is called
            // with whatever TargetUserLearningActivity holds.
            if (TargetUserExam != null)
            {
                NavigationUtility.NavigateToEvaluationScreen(TargetUserExam, true);
            }
            else
            {
                NavigationUtility.NavigateToEvaluationScreen(TargetUserLearningActivity, true);
            }
        }
    }
}
