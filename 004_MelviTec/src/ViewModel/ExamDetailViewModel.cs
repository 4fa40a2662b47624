/*
 * Backs an exam detail screen: the constructor loads the exam, the logged-in user's first user
 * exam for it and the linked learning activity, and exposes fixed colors and localized labels.
 * Callers supply the current question list and selection through the setters. SyncExamAsync runs a
 * scheduled data sync off the calling thread and reports success as a bool.
 * resetExamAlertView_Dismissed pushes pending data, asks the web service to reset the user exam's
 * answers and syncs again. It then reloads the question list it was given and reselects the same
 * question before alerting the user on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamDetailViewModel
    {
        private const string c_BackgroundGrayColor = "#FAFAFA";
        private const string c_ExamProgressCenterIslandGrayColor = "#616161";
        private const string c_ExamProgressCenterIslandGreenColor = "#5DA909";
        private const string c_ExamProgressCenterIslandLightGrayColor = "#E6E6E6";
        private const string c_CurrentExamPublishStatusTextColor = "#0D9900";
        private const string c_DownloadProgressBarProgressColor = "#0080FF";

        public int ExamID { get; private set; }

        public BusinessModel.Exam ExamToDisplay { get; private set; }
        public UserExam UserExamToDisplay { get; private set; }

        public User CurrentUser { get; private set; }

        public UserLearningActivity CurrentUserLearningActivity { get; private set; }

        public LearningActivity CurrentLearningActivity { get; private set; }

        public bool DoPromptDownloadOnLoad { get; private set; }

        public List<UserQuestion> UserQuestionToDisplayList { get; private set; }
        public UserQuestion SelectedUserQuestion { get; private set; }
        public List<ExamQuestion> SelectedExamQuestionList { get; private set; }

        public string Title { get; private set; }
        public string BackgroundGrayColor { get; private set; }
        public string ExamProgressCenterIslandGrayColor { get; private set; }
        public string ExamProgressCenterIslandGreenColor { get; private set; }
        public string ExamProgressCenterIslandLightGrayColor { get; private set; }
        public string CurrentExamPublishStatusTextColor { get; private set; }
        public string DownloadProgressBarProgressColor { get; private set; }



        public string CurrentExamPublishStatus { get { return LanguageManager.LocalizedWord.Expired; } }
        public string BtnPurchaseTitle { get { return LanguageManager.LocalizedWord.Purchase; } }
        public string BtnExamNotAvailableTitle { get { return LanguageManager.LocalizedWord.Unavailable; } }
        public string BtnDownloadTitle { get { return LanguageManager.LocalizedWord.Download.ToUpper(); } }
        /// <summary>
        /// Localized text stores line breaks as a backslash followed by n; this turns each into a
        /// real newline.
        /// </summary>
        public string DownloadProgressProgressTextLabel{ get { return LanguageManager.LocalizedWord.DownloadQueued.Replace("\\n", "\n"); } }
        public string DownloadEstimatedTimeTextLabel { get { return LanguageManager.LocalizedWord.CalculatingTimeRemaining; } }
        public string BackgroundDownloadUserTipTextLabel { get { return LanguageManager.LocalizedInstruction.CanUseOtherAppWhileDownloadExam.Replace("\\n", "\n"); } }

        /// <summary>
        /// Positions of the exam control buttons, from Start at 0 to SubmitOrCreditRequest at 3.
        /// </summary>
        public enum ExamControlButtonIndex
        {
            Start = 0,
            Report,
            Reset,
            SubmitOrCreditRequest,
        }

        public ExamDetailViewModel(int SelectedExamID, bool aDoShowDownloadPrompt = false)
        {
            Title = LanguageManager.LocalizedWord.Description;
            ExamID = SelectedExamID;
            DoPromptDownloadOnLoad = aDoShowDownloadPrompt;

            // A logged-in user must be present; its UserID is used in the lookups below.
            CurrentUser = AppSession.LoggedInUser;

            ExamToDisplay = BusinessModel.Exam.GetExamByExamID(ExamID);
            UserExamToDisplay = UserExam.GetFirstUserExamByUserIDAndExamID(CurrentUser.UserID, ExamID);
            CurrentUserLearningActivity = UserLearningActivity.GetUserLearningActivityByExamAndUserID(ExamToDisplay, CurrentUser.UserID);
            // Order matters: the user learning activity is found through ExamToDisplay, and its
            // LearningActivityID then selects CurrentLearningActivity.
            CurrentLearningActivity = LearningActivity.GetLearningActivityByLearningActivityID(CurrentUserLearningActivity.LearningActivityID);

            BackgroundGrayColor = c_BackgroundGrayColor;
            ExamProgressCenterIslandGrayColor = c_ExamProgressCenterIslandGrayColor;
            ExamProgressCenterIslandGreenColor = c_ExamProgressCenterIslandGreenColor;
            ExamProgressCenterIslandLightGrayColor = c_ExamProgressCenterIslandLightGrayColor;
            CurrentExamPublishStatusTextColor = c_CurrentExamPublishStatusTextColor;
            DownloadProgressBarProgressColor = c_DownloadProgressBarProgressColor;
        }

        public void SetDoPromptDownloadOnLoad(bool aDoPromptDownloadOnLoad)
        {
            DoPromptDownloadOnLoad = aDoPromptDownloadOnLoad;
        }

        public void SetUserExamToDisplay(UserExam aUserExamToDisplay)
        {
            UserExamToDisplay = aUserExamToDisplay;
        }

        public void SetSelectedUserQuestion(UserQuestion aSelectedUserQuestion)
        {
            SelectedUserQuestion = aSelectedUserQuestion;
        }

        public void SetUserQuestionToDisplayList(List<UserQuestion> aUserQuestionToDisplayList)
        {
            UserQuestionToDisplayList = aUserQuestionToDisplayList;
        }

        public void SetSelectedExamQuestionList(List<ExamQuestion> aSelectedExamQuestionList)
        {
            SelectedExamQuestionList = aSelectedExamQuestionList;
        }


        /// <summary>
        /// The sync runs on a thread pool thread via Task.Run; any exception is logged as a warning
        /// and turned into false, so the returned task does not fault from the sync call.
        /// </summary>
        public Task<bool> SyncExamAsync()
        {
            return Task.Run(async () =>
            {
                bool returnValue = false;
                try
                {
                    returnValue = await SyncManager.PerformScheduledDataSync(CurrentUser, true);
                }
                catch (Exception ex)
                {
                    AppLogger.Warn(ex.ToString());
                    returnValue = false;
                }

                return returnValue;
            });
        }

        /// <summary>
        /// Must be called on a thread with a synchronization context, such as the UI thread,
        /// because the final continuation is scheduled there to show the result alert and close the
        /// progress dialog.
        /// </summary>
        public void resetExamAlertView_Dismissed()
        {
            // Captured by both lambdas: set on the background task and read only in the
            // continuation, which starts after that task has finished.
            bool _isResetSuccessful = false;
            DialogUtility.ShowProgressDialog("", LanguageManager.LocalizedWord.ResettingExam);
            // StartNew with an async lambda yields a task of a task; Unwrap makes the continuation
            // wait for the whole async body, not just its first await.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    bool syncsucess = await SyncManager.PushAllDoSyncData();

                    // If pushing pending data fails, nothing is reset, the flag stays false and
                    // the failure alert is shown.
                    if (syncsucess)
                    {
                        // Tell webservice to reset all the answers for the userexam - will be deleted on server ONLY
                        await WebserviceHelper.ResetAllUserExamAnswers(UserExamToDisplay.MainSystemID.Value);

                        //Perform Post User Exam Reset sync
                        bool isPostResetSyncSuccess = await SyncManager.PerformPostUserExamResetSync(CurrentUser);
                        if (isPostResetSyncSuccess)
                        {
                            //Update UserExamProgress in DB
                            if (UserExamToDisplay != null)
                            {
                                UserExamToDisplay.UpdateUserExamProgress(true);
                            }
                            else
                            {
                                UserExamToDisplay.UpdateUserExamProgress(true);
                            }

                            // Reloads the same questions by their IDs so the list reflects the
                            // database after the post-reset sync; for IDs 5 and 9 the query ends
                            // in IN(5,9).
                            if (UserQuestionToDisplayList != null && UserQuestionToDisplayList.Count > 0)
                            {
                                List<int> userQuestionIDList = UserQuestionToDisplayList.Select((x) => { return x.UserQuestionID; }).ToList();
                                SetUserQuestionToDisplayList(UserQuestion.GetUserQuestionsBySQL(string.Format("SELECT * FROM tblUserQuestion WHERE pkUserQuestionID IN({0})", string.Join(",", userQuestionIDList))));

                                if (SelectedUserQuestion != null)
                                {
                                    // The selection is matched by UserQuestionID in the reloaded
                                    // list; FirstOrDefault leaves it null if that ID is no longer
                                    // returned.
                                    SetSelectedUserQuestion(UserQuestionToDisplayList.Where(x => x.UserQuestionID == SelectedUserQuestion.UserQuestionID).FirstOrDefault());
                                }

                            }
                            else
                            {
                                // With no question list to reload, the selection is cleared.
                                SetSelectedUserQuestion(null);
                            }

                            _isResetSuccessful = true;

                            AppLogger.Info("ExamDetailViewModel, exam reset successful");
                        }
                        else
                        {
                            AppLogger.Info("ExamDetailViewModel, exam reset failed");
                        }

                    }

                }
                catch (Exception ex)
                {
                    // Exceptions from any step are logged and swallowed, so the continuation still
                    // runs and shows the failure alert.
                    AppLogger.Warn(ex.ToString());
                }

            }).Unwrap().ContinueWith((task1) =>
            {
                // Runs on the captured UI context after the background work ends, whatever its
                // outcome.
                if (_isResetSuccessful)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetSuccessful, LanguageManager.LocalizedInstruction.ExamHasBeenReset, LanguageManager.LocalizedButton.OK);
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ResetFailed, LanguageManager.LocalizedInstruction.UnableProcessReset, LanguageManager.LocalizedButton.OK);
                }

                DialogUtility.DismissProgressDialog();
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }
    }
}
