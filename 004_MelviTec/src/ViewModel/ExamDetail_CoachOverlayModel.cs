/*
 * Supplies colors and localized text for a coach-mark overlay and, when the overlay is dismissed,
 * records that the logged-in user has seen the current tutorial. HandleDismissClicked maps
 * CurrentTutorialMode to a tutorial code and looks up the tutorial and the user's record of it. It
 * saves a new UserTutorial link only when none exists. CurrentTutorialMode starts as NoTutorial,
 * so it must be set before dismissal for anything to be saved.
 */
using System;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamDetail_CoachOverlayModel
    {
        public enum TutorialMode
        {
            ExamSubmission = 0, ExamReport
        }
        private const string c_coachmarkBGColor = "#ABF2F2F2";
        private const string c_RedColor = "#EA0000";
        private const string c_BlueColor = "#0080FF";

        public string CoachmarkBGColor { get { return c_coachmarkBGColor; } }
        public string RedColor { get { return c_RedColor; } }
        public string BlueColor { get { return c_BlueColor; } }

        public string DeleteLocalAssetDescriptionHeader { get { return LanguageManager.LocalizedWord.NeedMoreSpace; } }
        public string DeleteLocalAssetDescription { get { return LanguageManager.LocalizedInstruction.DeleteAssetExam; } }
        public string SubmitExamWhenDoneReviewing { get { return LanguageManager.LocalizedInstruction.SubmitExamWhenDoneReviewing; } }
        public string SeeYourPerformanceHere { get { return LanguageManager.LocalizedInstruction.SeeYourPerformance; } }
        
        public string DismissButtonText { get { return LanguageManager.LocalizedWord.GotIt; } }

        /// <summary>
        /// Settable from outside; the caller chooses which tutorial the dismissal will record.
        /// </summary>
        public ActivityAssessmentDetailViewModel.TutorialDisplayState CurrentTutorialMode { get; set; }

        public ExamDetail_CoachOverlayModel()
        {
            CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.NoTutorial;
        }

        /// <summary>
        /// Requires a logged-in user in AppSession for the three tutorial modes; NoTutorial returns
        /// before any lookup.
        /// </summary>
        public void HandleDismissClicked()
        {
            Tutorial tutorial = null;
            UserTutorial userTutorial = null;

            // Each recognized mode follows the same two steps with a different tutorial code:
            // fetch the tutorial, then the user's link to it by TutorialID.
            if (CurrentTutorialMode == ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamSubmissionTutorial)
            {
                tutorial = Tutorial.GetTutorialByTutorialCode((int)Constant.TutorialCode.ExamSubmissionTutorial);
                userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialID(AppSession.LoggedInUser.UserID, tutorial.TutorialID);
            }
            else if (CurrentTutorialMode == ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamReportTutorial)
            {
                tutorial = Tutorial.GetTutorialByTutorialCode((int)Constant.TutorialCode.ExamReportTutorial);
                userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialID(AppSession.LoggedInUser.UserID, tutorial.TutorialID);
            }
            else if(CurrentTutorialMode == ActivityAssessmentDetailViewModel.TutorialDisplayState.DeleteLocalAssetsTutorial)
            {
                tutorial = Tutorial.GetTutorialByTutorialCode((int)Constant.TutorialCode.LocalAssetDeleteTutorial);
                userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialID(AppSession.LoggedInUser.UserID, tutorial.TutorialID);
            }
            else if (CurrentTutorialMode == ActivityAssessmentDetailViewModel.TutorialDisplayState.NoTutorial)
            {
                return;
            }
            else
            {
                // Any display state other than the four handled here is rejected with an exception
                // instead of being ignored.
                throw new Exception("Unrecognized tutorial mode");
            }

            // Saving only when no link exists keeps repeated dismissals of the same tutorial from
            // adding duplicate rows.
            if (userTutorial == null)
            {
                UserTutorial newUserTutorial = new UserTutorial();
                newUserTutorial.UserID = AppSession.LoggedInUser.UserID;
                newUserTutorial.TutorialID = tutorial.TutorialID;
                newUserTutorial.Save();
            }
        }
    }
}
