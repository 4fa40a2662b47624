/*
 * Holds the exam, activity and user records that a download console needs for a time-released
 * exam. The constructor fills them from the exam and user exam passed in, looking up the activity
 * by the exam's assessment ID, and records in HasRetrievedUserDataInfo whether all three were
 * found. SyncUserDataByExamMainSystemID instead fetches record IDs from the server and loads each
 * local record. On failure it offers Retry, which calls the method again, or Cancel, which closes
 * the screen. CoverImageIsDownloaded reports whether the cover file is present and starts its
 * download when it is not.
 */
using System.IO;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using MelviTec.BusinessModel;
using static MelviTec.InterfaceModel.ActivitySectionAndListData;
using System;

namespace MelviTec.ViewModel
{
    public class TimeReleaseExamDownloadViewModel
    {
        public LearningActivity CurrentLearningActivity;
        public string DownloadNotificationText;
        public Exam CurrentExam;
        public UserExam CurrentUserExam;
        public UserLearningActivity CurrentUserLearningActivity;
        public ActivityData CurrentActivityData;
        public User CurrentUser;
        /// <summary>
        /// True only when the constructor found the exam, its activity and the user exam, and built
        /// the activity data from them.
        /// </summary>
        public bool HasRetrievedUserDataInfo;

        /// <summary>
        /// This controls the title label in the download console
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// The server-side ID used to request the exam and activity data in
        /// SyncUserDataByExamMainSystemID.
        /// </summary>
        public int UserExamMainSystemID;
        public int SelectedUserQuestionMainSystemID;

        #region Static Properties

        public static event EventHandler<UsedDataSyncEventArgs> UsedDataSync;
        public static event EventHandler<EventArgs> RefreshView;

        #endregion

        #region Constructors and Overriders

        public TimeReleaseExamDownloadViewModel(int aUserExamMainSystemID,
                                                int aSelectedUserQuestionMainSystemID,
                                                Exam aExam = null,
                                                UserExam aUserExam = null)
        {
            Title = LanguageManager.LocalizedWord.DownloadCourse;
            DownloadNotificationText = LanguageManager.LocalizedInstruction.DownloadNotification;

            CurrentUser = AppSession.LoggedInUser;

            UserExamMainSystemID = aUserExamMainSystemID;
            SelectedUserQuestionMainSystemID = aSelectedUserQuestionMainSystemID;
            CurrentExam = aExam;

            if (CurrentExam != null)
            {
                CurrentLearningActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(CurrentExam.ExamID);
            }

            CurrentUserExam = aUserExam;

            // If any piece is missing, the flag stays false and the user-activity and
            // activity-data lookups are skipped, since they need the activity's ID.
            if (CurrentExam == null || CurrentLearningActivity == null || CurrentUserExam == null)
            {
                HasRetrievedUserDataInfo = false;
                return;
            }

            CurrentUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(CurrentUser.UserID, CurrentLearningActivity.LearningActivityID);
            CurrentActivityData = new ActivityData(CurrentLearningActivity, CurrentUser.UserID, CurrentUserLearningActivity, UserLearningActivityCatalog.GetFirstUserLearningActivityCatalogByUserIDAndLearningActivityID(CurrentUser.UserID, CurrentLearningActivity.LearningActivityID));

            HasRetrievedUserDataInfo = true;
        }

        public async Task<bool> SyncUserDataByExamMainSystemID()
        {
            AppLogger.Debug("Start Sync User Data By Exam MainSystemID");
            try
            {
                var _result = await SyncManager.GetUserExamAndActivityInfoData(UserExamMainSystemID);
                if (_result.IsSuccessful)
                {
                    // The return value is JSON holding the ExamID, LearningActivityID, UserExamID
                    // and UserLearningActivityID used to load each record. A missing or
                    // non-integer field throws inside the try and leads to the retry alert.
                    var lObject = JObject.Parse(_result.ReturnValue);

                    CurrentExam = Exam.GetExamByExamID((int)lObject["ExamID"]);
                    CurrentLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID((int)lObject["LearningActivityID"]);
                    CurrentUserExam = UserExam.GetUserExamByUserExamID((int)lObject["UserExamID"]);
                    CurrentUserLearningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID((int)lObject["UserLearningActivityID"]);
                    CurrentActivityData = new ActivityData(CurrentLearningActivity, CurrentUser.UserID, CurrentUserLearningActivity, UserLearningActivityCatalog.GetFirstUserLearningActivityCatalogByUserIDAndLearningActivityID(CurrentUser.UserID, CurrentLearningActivity.LearningActivityID));

                    return true;
                }
            }
            catch (Exception ex)
            {
                AppLogger.Error(string.Format("Failure in retrieving user data info for UserExam MainSystemID {0} with error: {1}",
                                              UserExamMainSystemID,
                                              ex.ToString()));
            }

            // Reached when the server call reports failure or any step throws. The method returns
            // false at once, while the dialog stays up for the user's choice.
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.SyncFailed,
                                          LanguageManager.LocalizedWord.CannotRetriveDataFromServer,
                                          LanguageManager.LocalizedWord.Retry,
                                          LanguageManager.LocalizedButton.Cancel,
                                          () => {
                                                      // Retry starts a new attempt without awaiting it, so
                                                      // each failure shows its own alert until one
                                                      // succeeds or the user cancels.
                                                      SyncUserDataByExamMainSystemID().Forget();
                },

                                          () => {
                                                      NavigationUtility.DismissCurrentController(aAnimated: false);
                                                  });
            return false;
        }

        public bool CoverImageIsDownloaded()
        {
            // No cover path counts as downloaded. A path whose file is missing starts the cover
            // download and returns false, so callers get true only once the file exists or when no
            // cover is set.
            if (!string.IsNullOrEmpty(CurrentLearningActivity.CoverImageFilePath))
            {
                var filePath = FileUtility.GetAbsoluteFilePath(CurrentLearningActivity.CoverImageFilePath);
                if (File.Exists(filePath))
                {
                    return true;
                }
                else
                {
                    ActivityAssetDownloadManager.StartCoverDownload(CurrentLearningActivity, true);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Events

        public class UsedDataSyncEventArgs : EventArgs
        {
            public bool IsSuccess { get; set; }

            public UsedDataSyncEventArgs(bool isSuccess)
            {
                IsSuccess = isSuccess;
            }
        }

        #endregion
    }
}
