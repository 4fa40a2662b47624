/*
 * Prepares what the download screen for one learning activity shows: the activity, the logged-in
 * user and that user's progress record, the stream-or-download choice, fixed color strings and
 * localized labels. Optional constructor arguments carry a selected question ID and a user exam
 * through unchanged. The constructor also resolves a cover image, falling back up the activity's
 * parent chain when the activity's own image is unset or missing on disk. SetUserLearningActivity
 * can later replace the progress record.
 */
using MelviTec.BusinessModel;
using System.IO;

namespace MelviTec.ViewModel
{
    public class ActivityDownloadViewModel
    {
        private const string c_BackgroundColor = "#CCCCCC";
        private const string c_OverlayViewBackgroundColor = "#59000000";
        private const string c_ContainerViewBackgroundColor = "#EDEDED";
        private const string c_DownloadMessageBackgroundColor = "#5DA909";
        private const string c_DownloadProgressBarProgressColor = "#0080FF";

        public LearningActivity LearningActivity { get; private set; }
        public User CurrentUser { get; private set; }
        public UserLearningActivity UserLearningActivity { get; private set; }

        /// <summary>
        /// Overwrites the record looked up in the constructor; no other member here is recomputed
        /// from it.
        /// </summary>
        public void SetUserLearningActivity(UserLearningActivity aUserLearningActivity)
        {
            UserLearningActivity = aUserLearningActivity;
        }

        /// <summary>
        /// No stream = if false then it will be downloading the necessary files it needs, if true then will not be downloading all files
        /// upfront and instead will be streaming the data over time, on an as needed basis
        /// </summary>
        public bool DoStreamAssets { get; private set; }
        public bool HasStreamableAssets { get; private set; }
        public string BackgroundColor { get; private set; }
        public string OverlayViewBackgroundColor { get; private set; }
        public string ContainerViewBackgroundColor { get; private set; }
        public string DownloadMessageBackgroundColor { get; private set; }
        public string DownloadProgressBarProgressColor { get; private set; }

        public string DownloadingContentText { get { return LanguageManager.LocalizedWord.DownloadingContent; } }
        public string LoadingContentText { get { return LanguageManager.LocalizedWord.LoadingContent; } }
        public string DownloadingExamText { get { return LanguageManager.LocalizedWord.DownloadingExam; } }
        public string LoadingExamText { get { return LanguageManager.LocalizedWord.LoadingExam; } }
        public string BackText { get { return LanguageManager.LocalizedWord.Back; } }
		public string CancelText { get { return LanguageManager.LocalizedButton.Cancel; } }

        public string ActivityCoverImageRelativeFilePath { get; private set; }

        public int? SelectedUserQuestionMainSystemID { get; private set; }

        public UserExam UserExam { get; private set; }

        public ActivityDownloadViewModel(LearningActivity aLearningActivity, bool aDoStreamAssets, int? aSelectedUserQuestionMainSystemID = null, UserExam aUserExam = null)
        {
            LearningActivity = aLearningActivity;
            // Reads the session user here, so AppSession.LoggedInUser must be set before this view
            // model is built; its UserID drives the progress-record lookup below.
            CurrentUser = AppSession.LoggedInUser;
            UserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(CurrentUser.UserID, LearningActivity.LearningActivityID);
            DoStreamAssets = aDoStreamAssets;
            SelectedUserQuestionMainSystemID = aSelectedUserQuestionMainSystemID;
            UserExam = aUserExam;

            OverlayViewBackgroundColor = c_OverlayViewBackgroundColor;
            BackgroundColor = c_BackgroundColor;
            ContainerViewBackgroundColor = c_ContainerViewBackgroundColor;
            DownloadMessageBackgroundColor = c_DownloadMessageBackgroundColor;
            DownloadProgressBarProgressColor = c_DownloadProgressBarProgressColor;

            // Try to get the cover image.
            LearningActivity lTargetLearningActivity = LearningActivity;
            // Starts with the activity's own cover path; the loop below replaces it only while the
            // current candidate is empty or names a file that does not exist.
            ActivityCoverImageRelativeFilePath = lTargetLearningActivity.CoverImageFilePath;

            // Walks up to the parent activity until a usable image is found or an activity with no
            // ParentID is reached. For example, a lesson with no image under a module whose image
            // file exists ends with the module's path; if no ancestor has one, the last ancestor's
            // path is kept even if it is empty or missing.
            while ((string.IsNullOrEmpty(ActivityCoverImageRelativeFilePath) || !File.Exists(FileUtility.GetAbsoluteFilePath(ActivityCoverImageRelativeFilePath)))
                &&  lTargetLearningActivity.ParentID != null)
            {
                lTargetLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(lTargetLearningActivity.ParentID.Value);
                ActivityCoverImageRelativeFilePath = lTargetLearningActivity.CoverImageFilePath;
            }
        }
    }
}
