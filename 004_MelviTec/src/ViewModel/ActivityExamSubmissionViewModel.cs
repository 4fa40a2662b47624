/*
 * Backs the screen where a user submits a finished exam, either through ActivityHelper or, in
 * event kiosk mode, locally on the device. The constructor loads the exam, the user, the learning
 * activity the exam belongs to and the user's progress record for that activity, and builds the
 * title and instruction text from the exam type. Local submission either hands off to the
 * evaluation screen or marks the exam submitted, scores it, updates the progress record according
 * to exam type, saves and flags the records for sync, shows a result dialog and closes the screen.
 */
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System;

namespace MelviTec.ViewModel
{
    public class ActivityExamSubmissionViewModel
    {
        public Exam AssociatedExam { get; private set; }
        public UserExam AssociatedUserExam { get; private set; }
        public User AssociatedUser { get; private set; }
        public LearningActivity AssociatedLearningActivity { get; private set; }
        public UserLearningActivity AssociatedUserLearningActivity { get; private set; }

        public string Title { get; private set; }
        public string SubmitTitle { get; private set; }

        public string ExamType { get; private set; }
        public string SubmissionInstruction { get; private set; }
        public ActivityExamSubmissionViewModel(UserExam aUserExam)
        {
            Title = LanguageManager.LocalizedWord.Submission;

            AssociatedExam = Exam.GetExamByExamID(aUserExam.ExamID);
            AssociatedUserExam = aUserExam;
            AssociatedUser = User.GetUserByUserID(aUserExam.UserID);

            // Check if the exam is a pre-test, post-test or assessment and retrieve its associated LearningActivity.
            if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.PreTest)
            {
                AssociatedLearningActivity = LearningActivity.GetFirstLearningActivityByPreExamID(AssociatedExam.ExamID);
                ExamType = "Pre-Test";
            }
            else if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.PostTest)
            {
                AssociatedLearningActivity = LearningActivity.GetFirstLearningActivityByPostExamID(AssociatedExam.ExamID);
                ExamType = "Post-Test";
            }
            else if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.Assessment)
            {
                AssociatedLearningActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(AssociatedExam.ExamID);
                ExamType = LanguageManager.LocalizedWord.Assessment;
            }
            else
            {
                throw new Exception("Unexpected Exam Type encountered on the Activity Exam Submission View for exam with MainSystemID " + AssociatedExam.MainSystemID);
            }

            // Needs AssociatedLearningActivity from the branch above, so it must stay after it.
            AssociatedUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(AssociatedUser.UserID, AssociatedLearningActivity.LearningActivityID);

            // Submission instruction
            SubmitTitle = LanguageManager.LocalizedWord.SubmitExamType(ExamType);
            SubmissionInstruction = LanguageManager.LocalizedInstruction.SubmissionInstruction(ExamType, AssociatedLearningActivity.Title);
        }

        /// <summary>
        /// Reopens the question screen for the same user exam so answers can be reviewed before
        /// submitting.
        /// </summary>
        public void HandleReviewExamClick(object sender, EventArgs e)
        {
            NavigationUtility.NavigateToExamQuestionScreen(AssociatedUserExam, null, null, null, false, false);
        }

        public void HandleSubmitExamClick(object sender, EventArgs e)
        {
            // Submission is local only when both the kiosk application mode and the event kiosk
            // setting hold; every other combination goes through SubmitExamOnline.
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk && AppSettings.IsEventKioskMode)
            {
                SubmitExamOffline();
            }
            else
            {
                SubmitExamOnline();
            }
        }

        /// <summary>
        /// Declared async void, so the caller is not made to wait and no exception from the
        /// submission is returned to HandleSubmitExamClick.
        /// </summary>
        public async void SubmitExamOnline()
        {
            // Submit the selected user exam.
            await ActivityHelper.SubmitActivityUserExam(AssociatedUserLearningActivity, AssociatedUserExam, AssociatedExam, false);
        }

        public void SubmitExamOffline()
        {
            int lEvaluationQusetionsCount = EvaluationQuestion.GetExamEvaluationQuestionCount(AssociatedUserExam.ExamID);

            // When the exam has evaluation questions, submission is left to the evaluation flow
            // opened here and nothing below runs, including the dismiss at the end.
            if (lEvaluationQusetionsCount > 0)
            {
                NavigationUtility.NavigateToEvaluationIntroScreen(AssociatedUserExam, true, false, null);
            }
            else
            {
                // Marks the exam as submitted now, in UTC, and flags it for sync.
                AssociatedUserExam.IsSubmitted = true;
                AssociatedUserExam.SubmissionDate = DateTime.UtcNow;
                AssociatedUserExam.DoSync = true;

                // Save all user scores.
                float exam_score = AssociatedUserExam.CalculateUserExamScore();
                // OriginalScore is written only on the first submission and HighestScore keeps the
                // maximum; for example, scores of 60 then 80 leave OriginalScore at 60 and
                // HighestScore at 80, while 80 then 60 leaves both at 80.
                if (AssociatedUserExam.OriginalScore == null)
                {
                    AssociatedUserExam.OriginalScore = exam_score;
                }

                //Save the highest score.
                if (AssociatedUserExam.HighestScore == null || exam_score > AssociatedUserExam.HighestScore)
                {
                    AssociatedUserExam.HighestScore = exam_score;
                }

                AssociatedUserExam.Save();
                // Marks the just-saved exam record as needing sync by its ID.
                ThreadSafeSyncMarker.UserExam.SetRequireSync(AssociatedUserExam.UserExamID);

                // Depending on the type of the exam submitted, we update some flags in UserLearningActivity.
                if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.PreTest)
                {
                    // A pre-test only records its completion time; it does not check whether the
                    // activity can be completed.
                    UserLearningActivity lPreExamUserLearningActivity = AssociatedUserLearningActivity;
                    lPreExamUserLearningActivity.PreExamCompletionTime = DateTime.UtcNow;
                    lPreExamUserLearningActivity.DoSync = true;
                    lPreExamUserLearningActivity.Save();
                    ThreadSafeSyncMarker.UserActivity.SetRequireSync(lPreExamUserLearningActivity.UserLearningActivityID);

                    DialogUtility.ShowAlertDialog(
                        LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                        LanguageManager.LocalizedInstruction.ContinueToViewLearningMaterials,
                        LanguageManager.LocalizedButton.OK);
                }
                else if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.PostTest)
                {
                    UserLearningActivity lPostExamUserLearningActivity = AssociatedUserLearningActivity;
                    lPostExamUserLearningActivity.PostExamCompletionTime = DateTime.UtcNow;
                    lPostExamUserLearningActivity.DoSync = true;
                    // The eligibility check runs after the completion time is set, and Save
                    // follows CompleteActivity, so a single save stores both the time and any
                    // completion.
                    bool lEligibleToCompleteActivity = lPostExamUserLearningActivity.CheckActivityCompletionEligibility();
                    if (lEligibleToCompleteActivity)
                    {
                        lPostExamUserLearningActivity.CompleteActivity();
                    }

                    lPostExamUserLearningActivity.Save();
                    ThreadSafeSyncMarker.UserActivity.SetRequireSync(lPostExamUserLearningActivity.UserLearningActivityID);

                    // The dialog text depends on whether the activity has evaluation questions
                    // still to fill.
                    if (AssociatedLearningActivity.EvaluationQuestionCount > 0)
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                            LanguageManager.LocalizedInstruction.PleaseProceedToFillActivityEvaluation,
                            LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                            LanguageManager.LocalizedInstruction.FinishActivityViewOtherActivityFromHome,
                            LanguageManager.LocalizedButton.OK);
                    }
                }
                else if (AssociatedExam.ExamTypeID == MelviTec.BusinessModel.ExamType.Assessment)
                {
                    UserLearningActivity lUserLearningActivity = AssociatedUserLearningActivity;
                    // Same steps as the post-test branch, with the assessment flag in place of a
                    // completion time.
                    lUserLearningActivity.IsAssessmentExamCompleted = true;
                    lUserLearningActivity.DoSync = true;
                    bool lEligibleToCompleteActivity = lUserLearningActivity.CheckActivityCompletionEligibility();
                    if (lEligibleToCompleteActivity)
                    {
                        lUserLearningActivity.CompleteActivity();
                    }

                    lUserLearningActivity.Save();
                    ThreadSafeSyncMarker.UserActivity.SetRequireSync(lUserLearningActivity.UserLearningActivityID);

                    if (AssociatedLearningActivity.EvaluationQuestionCount > 0)
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                            LanguageManager.LocalizedInstruction.PleaseProceedToFillActivityEvaluation,
                            LanguageManager.LocalizedButton.OK);
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.ExamSubmissionSuccessful,
                            LanguageManager.LocalizedInstruction.FinishActivityViewOtherActivityFromHome,
                            LanguageManager.LocalizedButton.OK);
                    }
                }

                // Dismiss self once successfully submitted.
                NavigationUtility.DismissCurrentController(true, null);
            }
        }
    }
}
