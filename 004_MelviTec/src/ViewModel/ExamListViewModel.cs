/*
 * Holds the state behind a list of a user's exams and decides what happens when a row is picked.
 * Callers fill the selected exam, current user and row data through the setter methods.
 * RowSelected checks access, then start date, then end date, shows an alert and stops at the first
 * check that fails, and otherwise opens the exam detail view. SyncExamAsync runs a scheduled sync
 * for CurrentUser on a worker thread and reports the result as a bool.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class ExamListViewModel
    {
        /// <summary>
        /// One row of the exam table; a null StartDate or EndDate makes RowSelected skip that date
        /// check.
        /// </summary>
        public class ExamListData
        {
            public int ExamID {get;set;}
            public string ExamName { get; set; }
            public DateTime? StartDate { get; set; }
            public DateTime? EndDate { get; set; }
            public bool HasAccess { get; set; }
            public bool HasStarted { get; set; }
            public bool IsSubmitted { get; set; }
            public bool IsDownloaded { get; set; }
            public int? TotalQuestionCount { get; set; }
            public int? AnsweredQuestionCount { get; set; }
            public ExamListData() { }
        }


        public string Title { get; private set; }
        public UserExam SelectedUserExam { get; private set; }
        public Exam SelectedExam { get; private set; }
        public User CurrentUser { get; private set; }
        /// <summary>
        /// The constructor sets this to an empty list, so it is not null until
        /// SetUserExamTableViewData assigns a different list reference.
        /// </summary>
        public List<ExamListData> UserExamTableViewData { get; private set; }

        public ExamListViewModel() {
            Title = LanguageManager.LocalizedWord.MyExams;
            UserExamTableViewData = new List<ExamListData>();
        }

        public void SetSelectedUserExam (UserExam aSelectedUserExam) {
            SelectedUserExam = aSelectedUserExam;
        }

        public void SetSelectedExam(Exam aSelectedExam){
            SelectedExam = aSelectedExam;
        }

        public void SetCurrentUser(User aCurrentUser) {
            CurrentUser = aCurrentUser;
        }

        public void SetUserExamTableViewData(List<ExamListData> aUserExamTableViewData) {
            UserExamTableViewData = aUserExamTableViewData;
        }

        /// <summary>
        /// Any exception from the sync is logged as a warning and turned into false, so callers get
        /// a bool and no exception. CurrentUser is passed as it stands at call time, which is null
        /// until SetCurrentUser runs.
        /// </summary>
        public async Task<bool> SyncExamAsync() {
            bool success = false;
            await Task.Run(async () => {
                try {
                    success = await SyncManager.PerformScheduledDataSync(CurrentUser, true);
                } catch (Exception e) {
                    AppLogger.Warn(e.ToString());
                    success = false;
                }
            });
            return success;
        }

        public void RowSelected(ExamListData _cellExamData) {
            
            AppLogger.Info("User selected exam {0}", _cellExamData.ExamName);

            // check if user has not access to the exam
            if (!_cellExamData.HasAccess && AppConfig.ClientName == "CaltaNix") {
                // This alert is reached only for one configured client name; for any other client,
                // a row without access goes on to the date checks.
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ContactRegistration, 
                                              LanguageManager.LocalizedInstruction.ExamPurchasePartOfRegistration,
                                              LanguageManager.LocalizedButton.OK);
                return;
            }

            // check if the exam is not yet available
            if (!_cellExamData.HasStarted) {
                // Both date checks run only when HasStarted is false, so a started exam opens even
                // after EndDate. Dates are compared with UtcNow; a StartDate one hour after UtcNow
                // shows this alert with that time converted to the device's local zone.
                if (_cellExamData.StartDate != null && _cellExamData.StartDate > DateTime.UtcNow) {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamUnavailable, 
                                                  LanguageManager.LocalizedInstruction.ExamAvailableOnLocalTime(_cellExamData.StartDate.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt")),
                                                  LanguageManager.LocalizedButton.OK);

                    return;
                }
            }

            // check if exam is already expired
            if (!_cellExamData.HasStarted) {
                // An end time already before UtcNow blocks the exam and shows that time in local
                // form.
                if (_cellExamData.EndDate != null && _cellExamData.EndDate < DateTime.UtcNow) {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamExpired, 
                                                  LanguageManager.LocalizedInstruction.ExamAlreadyExpired(_cellExamData.EndDate.Value.ToLocalTime().ToString("MMM d, yyyy h:mm tt")),
                                                  LanguageManager.LocalizedButton.OK);
                    return;
                }
            }

            // if no exceptions then go to exam detail
            NavigationUtility.NavigateToExamDetailView(_cellExamData.ExamID, false);
        }
    }
}
