/*
 * Builds the data for a phone screen that lists a user's learning activities and, for each one,
 * the parts the user works through: a pre exam, a course module of assets, a post exam and an
 * evaluation. The constructor records the user and an optional event. GetActivityListData picks
 * one of three SQL queries by application mode, loads the user's exams, the activities' assets,
 * the viewed asset IDs and the evaluation questions in bulk, and matches them to each activity row
 * in memory. Each part's state, status text, progress and button text come from the row's start
 * and completion times, and later parts stay locked until earlier ones finish. Parts keep a link
 * back to their row, and through it to this view model, so AccessPart and RetakePart can find the
 * user and the event when the user acts on a part.
 */
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Linq;
using static MelviTec.ViewModel.CourseListViewModel;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// Course list view model used to display a list of course (Learning Activities) in a smart phone
    /// </summary>
    public class CourseListViewModel
    {
        /// <summary>
        /// When eventID is null, CoverImageFilePath, Title and Event stay null. The kiosk queries
        /// in GetActivityListData read EventID.Value, which throws on null, so a kiosk-mode caller
        /// must pass an event.
        /// </summary>
        public CourseListViewModel(int userID, int? eventID)
        {
            UserID = userID;
            EventID = eventID;

            if (EventID.HasValue)
            {
                // The event is loaded once, here. AccessPart later reads Event.ProgramEventID when
                // it has to create a new user activity record; without an event the record has none.
                var eventObject = ProgramEvent.GetProgramEventByProgramEventID(EventID.Value);
                CoverImageFilePath = eventObject.CoverImageFilePath;
                Title = eventObject.EventName;

                this.Event = eventObject;
            }
        }

        public String CoverImageFilePath { get; private set; }
        public String Title { get; private set; }

        public ProgramEvent Event { get; private set; }
        public int UserID { get; private set; }
        public int? EventID { get; private set; }

        /// <summary>
        /// One row per learning activity for the user. The SELECT lists in GetActivityListData
        /// alias their columns to match these property names. LearningActivityParts is filled
        /// afterwards in memory.
        /// </summary>
        public class ActivityListData
        {
            public Int32 LearningActivityID { get; set; }
            public Int32? PreExamID { get; set; }
            public Int32? PostExamID { get; set; }
            public string ActivityName { get; set; }
            public DateTime ReleaseDate { get; set; }
            public DateTime? ExpirationDate { get; set; }
            /// <summary>
            /// Read only when a completed post exam is built; together with IsSubmitted it decides
            /// whether a Retake button appears.
            /// </summary>
            public Boolean AllowPostTestRetake { get; set; }
            /// <summary>
            /// The kiosk queries fix this at 1. The access-table query turns a NULL access flag
            /// into 0.
            /// </summary>
            public bool HasAccess { get; set; }

            /// <summary>
            /// The timing fields come from a LEFT JOIN on the user's activity record, so they are
            /// all null when the user has no record yet. A null start time means not started and a
            /// null completion time means not finished.
            /// </summary>
            public DateTime? ActivityStartTime { get; set; }
            public DateTime? ActivityCompletionTime { get; set; }

            public DateTime? LearningStartTime { get; set; }
            public DateTime? LearningCompletionTime { get; set; }

            public DateTime? PreExamStartTime { get; set; }
            public DateTime? PreExamCompletionTime { get; set; }
            public DateTime? PostExamStartTime { get; set; }
            public DateTime? PostExamCompletionTime { get; set; }

            public String CoverImageFilePath { get; set; }
            /// <summary>
            /// Comes from the user's activity record. Parts are built for a row only when this is
            /// true or the app is in event kiosk mode.
            /// </summary>
            public Boolean IsDownloaded { get; set; }

            /// <summary>
            /// Filled in the order pre exam, course module, post exam, evaluation, skipping any
            /// part the activity does not have. It stays empty when GetActivityListData skips the
            /// row.
            /// </summary>
            public List<ActivityPartData> LearningActivityParts { get; set; }
            /// <summary>
            /// Back reference that ActivityPartData uses to reach UserID and Event;
            /// GetActivityListData sets it on every row it returns.
            /// </summary>
            public CourseListViewModel CourseListModel { get; set; }

            /// <summary>
            /// Starts with an empty part list so parts can be added without a null check;
            /// CourseListModel stays null until it is assigned.
            /// </summary>
            public ActivityListData()
            {
                LearningActivityParts = new List<ActivityPartData>();
            }

            public ActivityListData(CourseListViewModel parent)
            {
                LearningActivityParts = new List<ActivityPartData>();
                this.CourseListModel = parent;
            }
        }

        /// <summary>
        /// Runs one query for the activity rows, then four bulk lookups, and builds each row's
        /// parts from them in memory, so the number of database calls does not grow with the number
        /// of activities.
        /// </summary>
        public List<ActivityListData> GetActivityListData()
        {
            string query;
            // In kiosk mode the activities are the ones linked to the event, and the user's record
            // is LEFT JOINed on the user ID, so activities the user never opened still appear with
            // null times. Event kiosk mode also keeps only activities flagged as downloaded.
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
            {
                if (AppSettings.IsEventKioskMode)
                {
                    query = String.Format(
                        @"SELECT tblLearningActivity.pkLearningActivityID AS LearningActivityID, tblLearningActivity.Title AS ActivityName, tblLearningActivity.fkPreExamID AS PreExamID, tblLearningActivity.fkPostExamID AS PostExamID, tblLearningActivity.CoverImageFilePath, tblLearningActivity.ReleaseDate, tblLearningActivity.ExpirationDate, tblLearningActivity.AllowPostTestRetake, 1 As HasAccess, tblUserLearningActivity.ActivityStartTime, tblUserLearningActivity.ActivityCompletionTime, tblUserLearningActivity.LearningStartTime, tblUserLearningActivity.LearningCompletionTime, tblUserLearningActivity.PreExamStartTime, tblUserLearningActivity.PreExamCompletionTime, tblUserLearningActivity.PostExamStartTime, tblUserLearningActivity.PostExamCompletionTime, tblUserLearningActivity.IsDownloaded FROM tblLearningActivity INNER JOIN tblProgramEventLearningActivity ON tblLearningActivity.pkLearningActivityID = tblProgramEventLearningActivity.fkLearningActivityID LEFT JOIN tblUserLearningActivity  ON tblLearningActivity.pkLearningActivityID = tblUserLearningActivity.fkLearningActivityID AND tblUserLearningActivity.fkUserID={0} WHERE tblLearningActivity.IsDownloaded=1 AND tblProgramEventLearningActivity.fkProgramEventID={1} ORDER BY tblLearningActivity.Sequence",
                        UserID,
                        EventID.Value);
                }
                else
                {
                    query = String.Format(
                        @"SELECT tblLearningActivity.pkLearningActivityID AS LearningActivityID, tblLearningActivity.Title AS ActivityName, tblLearningActivity.fkPreExamID AS PreExamID, tblLearningActivity.fkPostExamID AS PostExamID, tblLearningActivity.CoverImageFilePath, tblLearningActivity.ReleaseDate, tblLearningActivity.ExpirationDate, tblLearningActivity.AllowPostTestRetake, 1 As HasAccess, tblUserLearningActivity.ActivityStartTime, tblUserLearningActivity.ActivityCompletionTime, tblUserLearningActivity.LearningStartTime, tblUserLearningActivity.LearningCompletionTime, tblUserLearningActivity.PreExamStartTime, tblUserLearningActivity.PreExamCompletionTime, tblUserLearningActivity.PostExamStartTime, tblUserLearningActivity.PostExamCompletionTime, tblUserLearningActivity.IsDownloaded FROM tblLearningActivity INNER JOIN tblProgramEventLearningActivity ON tblLearningActivity.pkLearningActivityID = tblProgramEventLearningActivity.fkLearningActivityID LEFT JOIN tblUserLearningActivity  ON tblLearningActivity.pkLearningActivityID = tblUserLearningActivity.fkLearningActivityID AND tblUserLearningActivity.fkUserID={0} WHERE tblProgramEventLearningActivity.fkProgramEventID={1} ORDER BY tblLearningActivity.Sequence",
                        UserID,
                        EventID.Value);
                }
            }
            else
            {
                // Outside kiosk mode the rows come from the user's access entries, and the user's
                // activity record is joined on both the activity and the same user.
                query = String.Format(
                         @"SELECT tblLearningActivity.pkLearningActivityID AS LearningActivityID, tblLearningActivity.Title AS ActivityName, tblLearningActivity.fkPreExamID AS PreExamID, tblLearningActivity.fkPostExamID AS PostExamID, tblLearningActivity.CoverImageFilePath, tblLearningActivity.ReleaseDate, tblLearningActivity.ExpirationDate, tblLearningActivity.AllowPostTestRetake, (CASE WHEN tblLearningActivityAccess.HasAccess IS NULL THEN 0 ELSE tblLearningActivityAccess.HasAccess END) As HasAccess, tblUserLearningActivity.ActivityStartTime, tblUserLearningActivity.ActivityCompletionTime, tblUserLearningActivity.LearningStartTime, tblUserLearningActivity.LearningCompletionTime, tblUserLearningActivity.PreExamStartTime, tblUserLearningActivity.PreExamCompletionTime, tblUserLearningActivity.PostExamStartTime, tblUserLearningActivity.PostExamCompletionTime, tblUserLearningActivity.IsDownloaded FROM tblLearningActivity INNER JOIN tblLearningActivityAccess ON tblLearningActivity.pkLearningActivityID = tblLearningActivityAccess.fkLearningActivityID LEFT JOIN tblUserLearningActivity  ON tblLearningActivityAccess.fkLearningActivityID = tblUserLearningActivity.fkLearningActivityID AND tblLearningActivityAccess.fkUserID = tblUserLearningActivity.fkUserID WHERE (tblLearningActivityAccess.pkLearningActivityAccessID IS NOT NULL OR tblUserLearningActivity.pkUserLearningActivityID IS NOT NULL) AND tblLearningActivityAccess.fkUserID={0} ORDER BY tblLearningActivity.Sequence",
                        UserID);
            }

            // Rows keep the activity Sequence order set by the query, which is the order the list
            // shows.
            List<ActivityListData> activityData = Repository.Instance.Query<ActivityListData>(query);
            // The IDs feed the IN lists of the asset and evaluation-question lookups, which are
            // then matched back to rows by LearningActivityID.
            List<int> learningActivityIDList = activityData.Select(x => x.LearningActivityID).ToList();

            // All of the user's exams are loaded once and searched per row by exam ID instead of
            // being queried per activity.
            List<UserExam> userExams = UserExam.GetUserExamsByUserID(UserID);
            List<LearningActivityAsset> assets = LearningActivityAsset.GetLearningActivityAssetsBySQL(
                String.Format("SELECT * FROM tblLearningActivityAsset WHERE fkLearningActivityID IN ({0})",
                String.Join(",", learningActivityIDList)));
            // Assets the user has viewed in any of their activity records, counted only when
            // LastViewedTime is set. DISTINCT makes an asset viewed several times count once.
            List<int> viewedAssetIDList = SQL.ExecuteIntList(
                String.Format(
                "SELECT DISTINCT tblLearningActivityAssetViewHistory.fkLearningActivityAssetID FROM tblLearningActivityAssetViewHistory INNER JOIN tblUserLearningActivity\n ON tblLearningActivityAssetViewHistory.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID\n WHERE tblUserLearningActivity.fkUserID={0} AND LastViewedTime IS NOT NULL", UserID));
            List<EvaluationQuestion> evaluationQuestions = EvaluationQuestion.GetEvaluationQuestionsBySQL(
                String.Format("SELECT * FROM tblEvaluationQuestion WHERE fkLearningActivityID IN ({0})",
                String.Join(",", learningActivityIDList)));

            foreach (var _dataRow in activityData)
            {
                // Set here because the rows are created by the query, not through the constructor
                // that takes the parent.
                _dataRow.CourseListModel = this;

                // Rows that fail this test are returned with an empty part list.
                if(_dataRow.IsDownloaded || AppSettings.IsEventKioskMode)
                {
                    if (_dataRow.PreExamID != null)
                    {
                        ActivityPartData preExamData = new ActivityPartData(ActivityPartData.ActivityPartType.PreExam, _dataRow);
                        // Takes the first of the user's exams with the pre exam's ID.
                        UserExam userExam = userExams.Where(x => x.ExamID == _dataRow.PreExamID.Value).FirstOrDefault();
                        // The completion time is tested before the start time, so a finished exam
                        // shows as Completed whatever its answer counts are.
                        if (_dataRow.PreExamCompletionTime != null)
                        {
                            preExamData.PartState = ActivityPartData.ActivityPartState.Completed;
                            preExamData.DoPromptExamSubmission = false;
                            preExamData.PartStatusMessage = "Completed";
                            preExamData.PartProgress = 1;
                            preExamData.AccessButtonText = "";
                            // Stored as a fraction, which ExamScoreText turns into a whole-number
                            // percentage.
                            preExamData.ExamScore = (double)userExam.CalculateUserExamScore();
                        }
                        else if (_dataRow.PreExamStartTime != null)
                        {
                            preExamData.PartState = ActivityPartData.ActivityPartState.Available;
                            // Asks for submission when the exam record reports completed but the
                            // activity has no pre exam completion time yet.
                            preExamData.DoPromptExamSubmission = userExam.IsCompleted;
                            preExamData.PartStatusMessage = String.Format("{0} of {1} questions answered", userExam.AnsweredQuestionCount, userExam.TotalQuestionCount);
                            // Example: 3 answered of 12 gives 0.25, shown as "3 of 12 questions
                            // answered".
                            preExamData.PartProgress = (double)userExam.AnsweredQuestionCount / (double)userExam.TotalQuestionCount;
                            preExamData.AccessButtonText = "Continue";
                        }
                        else
                        {
                            // PartProgress keeps its default of 0.
                            preExamData.PartState = ActivityPartData.ActivityPartState.Available;
                            preExamData.DoPromptExamSubmission = false;
                            preExamData.PartStatusMessage = "Not Started";
                            preExamData.AccessButtonText = "Start";
                        }

                        _dataRow.LearningActivityParts.Add(preExamData);
                    }

                    // A course module part exists only when the activity has at least one asset.
                    List<LearningActivityAsset> learningAssets = assets.Where(x => x.LearningActivityID == _dataRow.LearningActivityID).ToList();
                    if (learningAssets.Count() > 0)
                    {
                        List<int> learningAssetIDList = learningAssets.Select(x => x.LearningActivityAssetID).ToList();
                        // Example: an activity with 5 assets, 2 of them in the viewed list, gives
                        // "2 of 5 viewed" and a progress of 0.4 on the started branch.
                        int learningAssetsViewedCount = learningAssets.Where(x => viewedAssetIDList.Contains(x.LearningActivityAssetID)).Count();
                        ActivityPartData learningData = new ActivityPartData(ActivityPartData.ActivityPartType.CourseModule, _dataRow);
                        // The started test comes before the pre exam lock, so a module already
                        // started stays Available even when the pre exam is unfinished.
                        if (_dataRow.LearningCompletionTime != null)
                        {
                            learningData.PartState = ActivityPartData.ActivityPartState.Completed;
                            learningData.PartStatusMessage = "Completed";
                            learningData.PartProgress = 1;
                            learningData.AccessButtonText = "Review";
                        }
                        else if (_dataRow.LearningStartTime != null)
                        {
                            learningData.PartState = ActivityPartData.ActivityPartState.Available;
                            learningData.PartStatusMessage = String.Format("{0} of {1} viewed", learningAssetsViewedCount, learningAssetIDList.Count());
                            learningData.PartProgress = (double)learningAssetsViewedCount / (double)learningAssetIDList.Count();
                            learningData.AccessButtonText = "Continue";
                        }
                        else if (_dataRow.PreExamID != null && _dataRow.PreExamCompletionTime == null)
                        {
                            learningData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            learningData.PartStatusMessage = "Not Started";
                            learningData.PartProgress = 0;
                            learningData.AccessButtonText = "Pre Exam Incomplete";
                            learningData.AccessButtonEnabled = false;
                        }
                        else
                        {
                            learningData.PartState = ActivityPartData.ActivityPartState.Available;
                            learningData.PartStatusMessage = "Not Started";
                            learningData.PartProgress = 0;
                            learningData.AccessButtonText = "Start";
                        }

                        _dataRow.LearningActivityParts.Add(learningData);
                    }

                    if (_dataRow.PostExamID != null)
                    {
                        ActivityPartData postExamData = new ActivityPartData(ActivityPartData.ActivityPartType.PostExam, _dataRow);
                        // Takes the first of the user's exams with the post exam's ID.
                        UserExam userExam = userExams.Where(x => x.ExamID == _dataRow.PostExamID.Value).FirstOrDefault();
                        // Completed needs both the completion time and the exam record's
                        // IsCompleted. With only the time set, the part falls through to the
                        // started branch.
                        if (_dataRow.PostExamCompletionTime != null && userExam.IsCompleted)
                        {
                            postExamData.PartState = ActivityPartData.ActivityPartState.Completed;
                            postExamData.DoPromptExamSubmission = false;
                            postExamData.PartStatusMessage = "Completed";
                            postExamData.PartProgress = 1;
                            postExamData.AccessButtonText = "Review";
                            // RetakeButtonText is set only here, so RetakeButtonVisible is true
                            // only for a submitted post exam whose activity allows retakes.
                            if (userExam.IsSubmitted && _dataRow.AllowPostTestRetake)
                            {
                                postExamData.RetakeButtonText = "Retake";
                            }
                            postExamData.ExamScore = (double)userExam.CalculateUserExamScore();
                        }
                        else if (_dataRow.PostExamStartTime != null)
                        {
                            postExamData.PartState = ActivityPartData.ActivityPartState.Available;
                            postExamData.DoPromptExamSubmission = userExam.IsCompleted;
                            postExamData.PartStatusMessage = String.Format("{0} of {1} questions answered", userExam.AnsweredQuestionCount, userExam.TotalQuestionCount);
                            postExamData.PartProgress = (double)userExam.AnsweredQuestionCount / (double)userExam.TotalQuestionCount;
                            postExamData.AccessButtonText = "Continue";
                        }
                        else if (learningAssets.Count() > 0 && _dataRow.LearningCompletionTime == null)
                        {
                            postExamData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            postExamData.DoPromptExamSubmission = false;
                            postExamData.PartStatusMessage = "Not Started";
                            postExamData.PartProgress = 0;
                            postExamData.AccessButtonText = "Course Module Incomplete";
                            postExamData.AccessButtonEnabled = false;
                        }
                        else if (_dataRow.PreExamID != null && _dataRow.PreExamCompletionTime == null)
                        {
                            postExamData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            postExamData.DoPromptExamSubmission = false;
                            postExamData.PartStatusMessage = "Not Started";
                            postExamData.PartProgress = 0;
                            postExamData.AccessButtonText = "Pre Exam Incomplete";
                            postExamData.AccessButtonEnabled = false;
                        }
                        else
                        {
                            // DoPromptExamSubmission keeps its default of false.
                            postExamData.PartState = ActivityPartData.ActivityPartState.Available;
                            postExamData.PartStatusMessage = "Not Started";
                            postExamData.PartProgress = 0;
                            postExamData.AccessButtonText = "Start";
                        }

                        _dataRow.LearningActivityParts.Add(postExamData);
                    }

                    // An evaluation part exists only when the activity has evaluation questions.
                    List<EvaluationQuestion> learningActivityQuestions = evaluationQuestions.Where(x => x.LearningActivityID == _dataRow.LearningActivityID).ToList();
                    if (learningActivityQuestions.Count() > 0)
                    {
                        ActivityPartData evaluationData = new ActivityPartData(ActivityPartData.ActivityPartType.Evaluation, _dataRow);
                        // Completion is taken from the whole activity's completion time, since the
                        // record holds no evaluation-specific time.
                        if (_dataRow.ActivityCompletionTime != null)
                        {
                            evaluationData.PartState = ActivityPartData.ActivityPartState.Completed;
                            evaluationData.PartStatusMessage = "Completed";
                            evaluationData.PartProgress = 1;
                            // The empty text hides the access button through AccessButtonVisible.
                            evaluationData.AccessButtonText = "";
                        }
                        else if (_dataRow.PostExamID != null && _dataRow.PostExamCompletionTime == null)
                        {
                            evaluationData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            evaluationData.PartStatusMessage = "Not Started";
                            evaluationData.PartProgress = 0;
                            evaluationData.AccessButtonText = "Post Exam Incomplete";
                            evaluationData.AccessButtonEnabled = false;
                        }
                        else if (learningAssets.Count() > 0 && _dataRow.LearningCompletionTime == null)
                        {
                            evaluationData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            evaluationData.PartStatusMessage = "Not Started";
                            evaluationData.PartProgress = 0;
                            evaluationData.AccessButtonText = "Course Module Incomplete";
                            evaluationData.AccessButtonEnabled = false;
                        }
                        else if (_dataRow.PreExamID != null && _dataRow.PreExamCompletionTime == null)
                        {
                            evaluationData.PartState = ActivityPartData.ActivityPartState.NotAvailable;
                            evaluationData.PartStatusMessage = "Not Started";
                            evaluationData.PartProgress = 0;
                            evaluationData.AccessButtonText = "Pre Exam Incomplete";
                            evaluationData.AccessButtonEnabled = false;
                        }
                        else
                        {
                            evaluationData.PartState = ActivityPartData.ActivityPartState.Available;
                            evaluationData.PartStatusMessage = "Not Started";
                            evaluationData.PartProgress = 0;
                            evaluationData.AccessButtonText = "Start";
                        }

                        _dataRow.LearningActivityParts.Add(evaluationData);
                    }
                }
            }

            // Includes rows that got no parts, in the query's order.
            return activityData;
        }

        /// <summary>
        /// Display state and actions for one part of an activity row. GetActivityListData fills the
        /// state; AccessPart and RetakePart act on it when the user taps a button.
        /// </summary>
        public class ActivityPartData
        {
            public enum ActivityPartState
            {
                Available,
                Completed,
                NotAvailable,
            };

            public enum ActivityPartType
            {
                PreExam,
                CourseModule,
                PostExam,
                Evaluation,
            };

            /// <summary>
            /// Display name for the part; it throws for any value outside the four enum members,
            /// such as an integer cast to the enum.
            /// </summary>
            public string PartName
            {
                get
                {
                    switch (PartType)
                    {
                        case ActivityPartType.PreExam:
                            return "Pre Exam";
                        case ActivityPartType.CourseModule:
                            return "Course Module";
                        case ActivityPartType.PostExam:
                            return "Post Exam";
                        case ActivityPartType.Evaluation:
                            return "Evaluation";
                    }

                    throw new Exception("Unrecognized Activity Part Type");
                }
            }

            public ActivityPartType PartType { get; set; }
            public ActivityPartState PartState { get; set; }
            public string PartStatusMessage { get; set; }

            public string AccessButtonText { get; set; }
            public Boolean AccessButtonEnabled { get; set; }
            /// <summary>
            /// Hidden when the text is null or empty, as for a completed pre exam or evaluation.
            /// </summary>
            public Boolean AccessButtonVisible
            {
                get
                {
                    if (String.IsNullOrEmpty(AccessButtonText))
                        return false;
                    return true;
                }
            }

            public string RetakeButtonText { get; set; }
            public Boolean RetakeButtonEnabled { get; set; }
            /// <summary>
            /// Only the post exam branch sets RetakeButtonText, so for every other part this is
            /// false.
            /// </summary>
            public Boolean RetakeButtonVisible
            {
                get
                {
                    if (String.IsNullOrEmpty(RetakeButtonText))
                        return false;
                    return true;
                }
            }

            /// <summary>
            /// A fraction from 0 to 1. It is 1 when completed, a computed ratio when started, and 0
            /// otherwise.
            /// </summary>
            public double PartProgress { get; set; }
            public Boolean IsCompleted
            {
                get
                {
                    if (PartState == ActivityPartState.Completed)
                        return true;
                    return false;
                }
            }

            public double? ExamScore { get; set; }
            /// <summary>
            /// "P0" formats the fraction as a percentage with no decimals, so 0.857 becomes 86
            /// percent, with the sign placed by the current culture; no score gives an empty
            /// string.
            /// </summary>
            public String ExamScoreText
            {
                get
                {
                    if (this.ExamScore != null)
                        return this.ExamScore.Value.ToString("P0");
                    return "";
                }
            }

            /// <summary>
            /// True only when a started exam's record reports completed without the activity
            /// completion time, which prompts the user to submit.
            /// </summary>
            public bool DoPromptExamSubmission { get; set; }

            /// <summary>
            /// Back link to the activity row, used to reach the activity and exam IDs and, through
            /// CourseListModel, the user and event.
            /// </summary>
            public ActivityListData UserActivityData { get; private set; }

            /// <summary>
            /// Both buttons start enabled; the locked branches in GetActivityListData turn the
            /// access button off.
            /// </summary>
            public ActivityPartData(ActivityPartType partType, ActivityListData parent)
            {
                PartType = partType;
                AccessButtonEnabled = true;
                RetakeButtonEnabled = true;
                UserActivityData = parent;
            }

            /// <summary>
            /// Start part for specified user.
            /// </summary>
            public void AccessPart()
            {
                // Looks up the user's activity record on each call, so a record created by an
                // earlier call is reused rather than created again.
                UserLearningActivity userLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(UserActivityData.CourseListModel.UserID, UserActivityData.LearningActivityID);

                if (userLearningActivity == null)
                {
                    var learningActivity = LearningActivity.GetLearningActivityByLearningActivityID(UserActivityData.LearningActivityID);
                    // A new record gets the view model's event ID when an event was loaded,
                    // otherwise null, and the logged-in session user's ID.
                    userLearningActivity = UserLearningActivity.GenerateNewUserLearningActivity(learningActivity, UserActivityData.CourseListModel.Event?.ProgramEventID, AppSession.LoggedInUser.UserID, true);
                }

                // Each exam or module branch stamps its start time in UTC only if it is still null
                // and saves only then. Reopening a part keeps the first start time, which
                // GetActivityListData reads as started.
                if (PartType == ActivityPartType.PreExam)
                {
                    if (userLearningActivity.PreExamStartTime == null)
                    {
                        userLearningActivity.PreExamStartTime = DateTime.UtcNow;
                        userLearningActivity.Save();
                    }
                }
                else if (PartType == ActivityPartType.CourseModule)
                {
                    if (userLearningActivity.LearningStartTime == null)
                    {
                        userLearningActivity.LearningStartTime = DateTime.UtcNow;
                        userLearningActivity.Save();
                    }
                }
                else if (PartType == ActivityPartType.PostExam)
                {
                    if (userLearningActivity.PostExamStartTime == null)
                    {
                        userLearningActivity.PostExamStartTime = DateTime.UtcNow;
                        userLearningActivity.Save();
                    }
                }
                else if (PartType == ActivityPartType.Evaluation)
                {
                }
                else
                {
                    // Reached only for a value outside the four enum members; the evaluation part
                    // changes nothing on access.
                    throw new Exception("Unrecognized part type to access");
                }
            }

            /// <summary>
            /// Only the post exam can be retaken; every other part type throws.
            /// </summary>
            public void RetakePart()
            {
                if (PartType == ActivityPartType.PreExam)
                {
                    throw new Exception("Retake not supported in pre exam");
                }
                else if (PartType == ActivityPartType.CourseModule)
                {
                    throw new Exception("Retake not supported in course module");
                }
                else if (PartType == ActivityPartType.PostExam)
                {
                    // Finds the user's exam for the row's post exam and clears its answers. The
                    // activity record's post exam start and completion times are not changed here.
                    UserExam userExam = UserExam.GetFirstUserExamByUserIDAndExamID(UserActivityData.CourseListModel.UserID, UserActivityData.PostExamID.Value);
                    userExam.ResetUserAnswers();
                }
                else if (PartType == ActivityPartType.Evaluation)
                {
                    throw new Exception("Retake not supported in evaluation");
                }
                else
                {
                    throw new Exception("Unrecognized part type to retake");
                }
            }
        }
    }
}
