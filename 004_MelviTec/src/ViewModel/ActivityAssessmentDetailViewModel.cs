/*
 * Builds and refreshes everything a detail screen shows for one user's assessment activity, and
 * carries out the screen's actions. LoadViewModelData reads the user, activity, catalog entry,
 * exam and user exam from local storage. From these it derives the progress ring, the action
 * buttons, the detail info rows, the info-type segments with bookmark and topic lists, the table
 * sections and the tutorial to show. The constructor and RefreshData both call it, and it clears
 * its lists first, so each call rebuilds state rather than appending to it. The handler methods
 * run navigation, reset, submit and asset deletion; after a change they reload and raise
 * ActivityDetailUpdated. A static one-second timer rewrites the time-remaining row in place and
 * raises ExamDetailInfoUpdated until time runs out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;

namespace MelviTec.ViewModel
{
    /// <summary>
    /// View model for one UserLearningActivity whose activity has an assessment exam. All of its
    /// public state is rebuilt together by LoadViewModelData.
    /// </summary>
    public class ActivityAssessmentDetailViewModel
    {
        /// <summary>
        /// Look of the completion message banner.
        /// </summary>
        public enum BannerStyle
        {
            Successful,
            Failure
        } // BannerStyle

        /// <summary>
        /// What the centre of the progress ring shows: a passed mark, a failed mark, or the
        /// percentage text in ActivityProgressText.
        /// </summary>
        public enum ActivityProgressDisplayType
        {
            Passed,
            Failed,
            Text
        } // ActivityProgressDisplayType

        /// <summary>
        /// Table sections of the screen. ActivityDetailTableViewSectionList holds the ones that
        /// apply, in display order.
        /// </summary>
        public enum ActivityDetailTableViewSection
        {
            MessageBanner,
            CoverImage,
            ActivityInfo
        }

        /// <summary>
        /// Commands a button in AssessmentExamActionButtonSegmentList can carry.
        /// HandleDetailActionSegment switches on these values and throws for any value it has no
        /// case for.
        /// </summary>
        public enum AssessmentExamAction
        {
            Start,
            Continue,
            Review,
            Report,
            Reset,
            Submit,
            Evaluation,
            RequestCredit
        } // AssessmentExamAction

        /// <summary>
        /// Kinds of content the info-type segmented control can switch between.
        /// </summary>
        public enum AssessmentExamInfoType
        {
            Details,
            Bookmarks,
            Topics,
            OverviewInfo
        } // AssessmentExamInfoType

        /// <summary>
        /// Whether an info segment's content may be shown. Restricted is used once the exam is
        /// submitted and review after submission is not allowed.
        /// </summary>
        public enum AssessmentExamInfoState
        {
            Restricted,
            Empty,
            HasContent
        } // AssessmentExamInfoState

        /// <summary>
        /// The tutorial the screen should show. At most one is chosen per load.
        /// </summary>
        public enum TutorialDisplayState
        {
            NoTutorial,
            ExamSubmissionTutorial,
            ExamReportTutorial,
            DeleteLocalAssetsTutorial
        } // TutorialDisplayState

        /// <summary>
        /// Answered and total question counts for one root category, shown as a row in the topics
        /// list.
        /// </summary>
        public class ExamCategoryProgress
        {
            public int CategoryID { get; set; }
            public string CategoryName { get; set; }
            public int AnsweredQuestionCount { get; set; }
            public int TotalQuestionCount { get; set; }

            public ExamCategoryProgress()
            {
            } // ExamCategoryProgress

            /// <summary>
            /// Used with an empty name and zero counts when a root category is first seen. The
            /// counts are then incremented per question, and the name is filled in afterwards.
            /// </summary>
            public ExamCategoryProgress(int aCategoryID, string aCategoryName, int aAnsweredQuestionCount, int aTotalQuestionCount)
            {
                CategoryID = aCategoryID;
                CategoryName = aCategoryName;
                AnsweredQuestionCount = aAnsweredQuestionCount;
                TotalQuestionCount = aTotalQuestionCount;
            } // ExamCategoryProgress
        } // ExamCategoryProgress

        /// <summary>
        /// One name and value row in the exam detail table. The value is settable so the
        /// time-remaining row can be rewritten in place by the timer.
        /// </summary>
        public class ExamDetailInfoRow
        {
            public string QuestionDetailInfoName { get; set; }
            public string QuestionDetailInfoValue { get; set; }

            public ExamDetailInfoRow(string aQuestionDetailInfoName, string aQuestionDetailInfoValue)
            {
                QuestionDetailInfoName = aQuestionDetailInfoName;
                QuestionDetailInfoValue = aQuestionDetailInfoValue;
            } // ExamDetailInfoRow
        } // ExamDetailInfoRow

        /// <summary>
        /// One action button. IsEnabled decides whether it can be tapped; the action is acted on by
        /// HandleDetailActionSegment.
        /// </summary>
        public class AssessmentExamActionButtonSegment
        {
            public AssessmentExamAction ButtonAction { get; set; }
            public bool IsEnabled { get; set; }

            public AssessmentExamActionButtonSegment(AssessmentExamAction aButtonAction, bool aIsEnabled = true)
            {
                ButtonAction = aButtonAction;
                this.IsEnabled = aIsEnabled;
            }
        } // AssessmentExamActionButtonSegment

        /// <summary>
        /// One info-type segment. InfoState is set after construction, and only for Bookmarks and
        /// Topics; for other types it stays at the enum default.
        /// </summary>
        public class AssessmentExamInfoTypeButtonSegment
        {
            public AssessmentExamInfoType ButtonInfoType { get; set; }
            public AssessmentExamInfoState InfoState { get; set; }
            public string ButtonTitle { get; set; }

            public AssessmentExamInfoTypeButtonSegment(AssessmentExamInfoType aButtonInfoType, string aButtonTitle)
            {
                ButtonInfoType = aButtonInfoType;
                ButtonTitle = aButtonTitle;
            } // AssessmentExamInfoTypeButtonSegment
        } // AssessmentExamInfoTypeButtonSegment

        // Events
        public event EventHandler<EventArgs> ActivityDetailUpdated;
        /// <summary>
        /// Raised on the main thread on each timer tick while exam time remains, after the
        /// time-remaining row value has been updated. ActivityDetailUpdated, by contrast, is raised
        /// after a full reload.
        /// </summary>
        public event EventHandler<EventArgs> ExamDetailInfoUpdated;

        // Attributes
        public User CurrentUser { get; private set; }
        /// <summary>
        /// The record properties below are all reassigned on every LoadViewModelData call, and the
        /// derived properties that follow are computed from them.
        /// </summary>
        public LearningActivity CurrentActivity { get; private set; }
        public UserLearningActivity CurrentUserLearningActivity { get; private set; }
        public Exam CurrentAssessmentExam { get; private set; }
        public UserExam CurrentAssessmentUserExam { get; private set; }
        public UserLearningActivityCatalog CurrentUserLearningActivityCatalog { get; private set; }

        public string ActivityBannerMessageHtml { get; private set; }
        public BannerStyle ActivityBannerStyle { get; private set; }
        public string ActivityInformationCombinedHtml { get; private set; }
        public List<AssessmentExamActionButtonSegment> AssessmentExamActionButtonSegmentList { get; private set; }
        public List<AssessmentExamInfoTypeButtonSegment> AssessmentExamInfoTypeButtonSegmentList { get; private set; }
        public List<ExamDetailInfoRow> AssessmentExamDetailInfoRowList { get; private set; }
        public List<UserQuestion> BookmarkedUserQuestionList { get; private set; }
        public List<ExamCategoryProgress> ExamCategoryProgressList { get; private set; }

        public ActivityProgressDisplayType ActivityProgressCenterDisplay { get; private set; }
        public string ActivityProgressCenterDisplayBackgroundColor { get; private set; }
        public string ActivityProgressBarColor { get; private set; }
        public float ActivityProgress { get; private set; }
        public string ActivityProgressText { get; private set; }

        /// <summary>
        /// Needs CurrentActivity to be set, so it is only valid after LoadViewModelData has run.
        /// </summary>
        public string CourseTitle // From Activity Module
        {
            get
            {
                return this.CurrentActivity.Title;
            }
        }

        public string ActivityCoverImageRelativeFilePath { get; private set; }

        /// <summary>
        /// Precedence: the user activity's credit status whenever that record exists, even if its
        /// value is empty. Otherwise the catalog's credit label if it is non-empty, and otherwise
        /// the localized no-credits word. The detail row later splits this on commas and puts each
        /// trimmed part on its own line.
        /// </summary>
        public string Credit
        {
            get
            {
                if (this.CurrentUserLearningActivity != null)
                {
                    return this.CurrentUserLearningActivity.CreditStatus;
                }

                if (this.CurrentUserLearningActivityCatalog != null &&
                    !String.IsNullOrEmpty(this.CurrentUserLearningActivityCatalog.CreditLabel))
                {
                    return this.CurrentUserLearningActivityCatalog.CreditLabel;
                }

                return LanguageManager.LocalizedWord.NoCredits;
            }
        } // Credit

        /// <summary>
        /// The favorite icon is tied to the catalog entry, so it is hidden when the user has no
        /// catalog record for this activity.
        /// </summary>
        public bool DoShowFavoriteIcon
        {
            get
            {
                return this.CurrentUserLearningActivityCatalog != null;
            }
        } // DoShowFavoriteIcon

        public bool IsFavorite
        {
            get
            {
                if (this.CurrentUserLearningActivityCatalog == null)
                {
                    return false;
                }

                return this.CurrentUserLearningActivityCatalog.IsFavorite;
            }
        } // IsFavorite

        /// <summary>
        /// Index into AssessmentExamInfoTypeButtonSegmentList. It decides which list
        /// HandleDetailInfoTypeRowSelection indexes into, so it must match the segment the screen
        /// shows as selected.
        /// </summary>
        public int AssessmentExamInfoTypeButtonSegmentSelectedIndex { get; set; }

        public List<ActivityDetailTableViewSection> ActivityDetailTableViewSectionList { get; private set; }

        public TutorialDisplayState TutorialState { get; private set; }

        /// <summary>
        /// Static, so one timer is shared by every instance. StartExamTimeTracking will not create
        /// a second one while it is set, and StopExamTimeTracking clears it so a later start can
        /// create a new one.
        /// </summary>
        private static System.Timers.Timer m_timedExamTimer;
        /// <summary>
        /// Kept so the timer can change this row's value without rebuilding the detail list. It is
        /// set only when the user exam has a remaining time.
        /// </summary>
        private ExamDetailInfoRow m_timedExamTimeRemainingInfoRow;

        // Constructor
        public ActivityAssessmentDetailViewModel(UserLearningActivity aUserLearningActivity)
        {
            // Must be set before LoadViewModelData, which reads CurrentUserLearningActivity for
            // the banner, the status colors and the button rules.
            this.CurrentUserLearningActivity = aUserLearningActivity;
            this.AssessmentExamActionButtonSegmentList = new List<AssessmentExamActionButtonSegment>();
            this.AssessmentExamInfoTypeButtonSegmentList = new List<AssessmentExamInfoTypeButtonSegment>();
            this.AssessmentExamDetailInfoRowList = new List<ExamDetailInfoRow>();
            this.BookmarkedUserQuestionList = new List<UserQuestion>();
            this.ExamCategoryProgressList = new List<ExamCategoryProgress>();
            this.ActivityDetailTableViewSectionList = new List<ActivityDetailTableViewSection>();

            // Reset to zero here, but LoadViewModelData replaces it with the computed selection.
            this.AssessmentExamInfoTypeButtonSegmentSelectedIndex = 0;

            LoadViewModelData(this.CurrentUserLearningActivity); // populates other properties
        } // ActivityAssessmentDetailViewModel

        /// <summary>
        /// Precondition: the activity must have an assessment exam ID, because .Value on an empty
        /// nullable throws InvalidOperationException. A user exam for this user and exam must also
        /// exist, since its members are read without null checks.
        /// </summary>
        public void LoadViewModelData(UserLearningActivity aUserLearningActivity)
        {
            this.CurrentUser = User.GetUserByUserID(aUserLearningActivity.UserID); // LocalStorage
            this.CurrentActivity = LearningActivity.GetLearningActivityByLearningActivityID(aUserLearningActivity.LearningActivityID); // LocalStorage
            this.CurrentUserLearningActivityCatalog = UserLearningActivityCatalog.GetFirstUserLearningActivityCatalogByUserIDAndLearningActivityID(CurrentUser.UserID, this.CurrentActivity.LearningActivityID);

            this.CurrentAssessmentExam = Exam.GetExamByExamID(CurrentActivity.AssessmentExamID.Value); // LocalStorage
            this.CurrentAssessmentUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(CurrentUser.UserID, CurrentAssessmentExam.ExamID); // LocalStorage

            // Sorted by Sequence, so the bookmark list and the per-topic counting below follow
            // question order.
            List<UserQuestion> allUserQuestions = UserQuestion.GetUserQuestionsByUserExamID(this.CurrentAssessmentUserExam.UserExamID);
            allUserQuestions = (from x in allUserQuestions orderby x.Sequence select x).ToList();

            // Clears up
            this.AssessmentExamActionButtonSegmentList.Clear();
            this.AssessmentExamInfoTypeButtonSegmentList.Clear();
            this.AssessmentExamDetailInfoRowList.Clear();
            this.BookmarkedUserQuestionList.Clear();
            this.ExamCategoryProgressList.Clear();
            this.ActivityDetailTableViewSectionList.Clear();

            this.ActivityBannerMessageHtml = null;
            // The banner appears only when the activity defines a completion message and the user
            // activity record says to display it.
            if (!String.IsNullOrEmpty(this.CurrentActivity.CustomCompletionMessage) && this.CurrentUserLearningActivity.DoDisplayCompletionMessage) // customized for this user activity record; this message will be static from the point the user first achieved this current passed result
            {
                this.ActivityBannerMessageHtml = this.CurrentActivity.CustomCompletionMessage;
            }

            // Walks up the parent chain until it reaches a non-empty cover path whose file exists,
            // or an activity with no parent. It can therefore end on the topmost ancestor's path
            // even when that file is missing or the path is empty.
            LearningActivity activity = this.CurrentActivity;
            this.ActivityCoverImageRelativeFilePath = activity.CoverImageFilePath;
            while ((String.IsNullOrEmpty(this.ActivityCoverImageRelativeFilePath) || !File.Exists(FileUtility.GetAbsoluteFilePath(this.ActivityCoverImageRelativeFilePath))) &&
                activity.ParentID.HasValue)
            {
                activity = LearningActivity.GetLearningActivityByLearningActivityID(activity.ParentID.Value);
                this.ActivityCoverImageRelativeFilePath = activity.CoverImageFilePath;
            }

            // Progress Bar
            int answeredQuestionCount = (from x in allUserQuestions where x.HasAnswered select x).Count();
            int totalQuestionCount = allUserQuestions.Count();
            // Fraction of answered questions, in the range 0 to 1. For example, 2 answered out of
            // 3 gives 0.667.
            this.ActivityProgress = (float)answeredQuestionCount / (float)totalQuestionCount;
            // The record is written back only when the computed value differs, so an unchanged
            // load does not save again.
            if (aUserLearningActivity.Progress != this.ActivityProgress)
            {
                aUserLearningActivity.Progress = this.ActivityProgress; // back-end calculated progress; result may defer from UserExam.CurrentProgress
                aUserLearningActivity.Save(); // LocalStorage
            }

            // Shown as a whole percentage: 0.667 times 100 is 66.7, which formats as "67%".
            this.ActivityProgressText = String.Format("{0:0}%", this.ActivityProgress * 100.0f);

            // Passed and credit-completed statuses share one look, and failed has another; in
            // both, the ring centre and the bar use the same color. Any other status shows the
            // percentage text, with a different centre color while the bar keeps the passed color.
            switch (this.CurrentUserLearningActivity.UserLearningActivityStatusID)
            {
                case UserLearningActivity.UserLearningActivityStatus.CompletedPassed:
                case UserLearningActivity.UserLearningActivityStatus.CreditCompleted:
                    this.ActivityProgressCenterDisplay = ActivityProgressDisplayType.Passed;
                    this.ActivityProgressCenterDisplayBackgroundColor = "#5DA909";
                    this.ActivityProgressBarColor = "#5DA909";
                    break;
                case UserLearningActivity.UserLearningActivityStatus.CompletedFailed:
                    this.ActivityProgressCenterDisplay = ActivityProgressDisplayType.Failed;
                    this.ActivityProgressCenterDisplayBackgroundColor = "#D10000";
                    this.ActivityProgressBarColor = "#D10000";
                    break;
                default:
                    this.ActivityProgressCenterDisplay = ActivityProgressDisplayType.Text;
                    this.ActivityProgressCenterDisplayBackgroundColor = "#616161";
                    this.ActivityProgressBarColor = "#5DA909";
                    break;
            }

            // Peri-assessment section
            // Exam Action Button
            AssessmentExamActionButtonSegment detailActionSegment = null;
            // The primary button: once the exam is submitted and either completed or timed out it
            // becomes Review, enabled only if the exam allows review after submission. An
            // unsubmitted but completed exam always allows Review. Otherwise it is Continue when
            // any answer exists and Start when none does.
            if (this.CurrentAssessmentUserExam.IsSubmitted &&
                (this.CurrentAssessmentUserExam.IsCompleted || this.CurrentAssessmentUserExam.IsTimedOut))
            {
                detailActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Review, this.CurrentAssessmentExam.AllowReviewPostSubmission);
                AppLogger.Info(this.CurrentActivity.Title + ": Review");
            }
            else
            {
                if (this.CurrentAssessmentUserExam.IsCompleted)
                {
                    detailActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Review);
                    AppLogger.Info(this.CurrentActivity.Title + ": Review Not Submitted");
                }
                else
                {
                    if (this.CurrentAssessmentUserExam.AnsweredQuestionCount > 0)
                    {
                        detailActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Continue);
                        AppLogger.Info(this.CurrentActivity.Title + ": Continue");
                    }
                    else
                    {
                        detailActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Start);
                        AppLogger.Info(this.CurrentActivity.Title + ": Start");
                    }
                }
            }
            // Button order matters: the primary action, then Report, then Reset, then an optional
            // final action. HandleDetailActionSegment receives an index into this list.
            this.AssessmentExamActionButtonSegmentList.Add(detailActionSegment);

            // Report Button
            AssessmentExamActionButtonSegment reportActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Report);
            // A report needs a finished submission, either completed or timed out.
            reportActionSegment.IsEnabled = this.CurrentAssessmentUserExam.IsSubmitted && (this.CurrentAssessmentUserExam.IsCompleted || this.CurrentAssessmentUserExam.IsTimedOut);
            this.AssessmentExamActionButtonSegmentList.Add(reportActionSegment);

            // Reset Button
            AssessmentExamActionButtonSegment resetActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Reset);
            // Reset needs all of the following: a finished submission, an exam that allows reset,
            // a user exam in the Resettable status, and either no evaluation questions or a
            // completed evaluation. It must also have no credits awaiting a manual request.
            resetActionSegment.IsEnabled = (this.CurrentAssessmentUserExam.IsSubmitted && 
                (this.CurrentAssessmentUserExam.IsCompleted || this.CurrentAssessmentUserExam.IsTimedOut) &&
                (
                    this.CurrentAssessmentExam.AllowResetPostSubmission && this.CurrentAssessmentUserExam.UserExamStatusID == (int)UserExam.UserExamStatus.Resettable
                ) && 
                (
                    this.CurrentActivity.EvaluationQuestionCount == 0 || 
                    (this.CurrentActivity.EvaluationQuestionCount > 0 && this.CurrentUserLearningActivity.IsEvaluationCompleted)
                ) &&
                !this.CurrentUserLearningActivity.HasCreditsForManualRequest); // disallow reset once a credit is awarded 
            this.AssessmentExamActionButtonSegmentList.Add(resetActionSegment);

            // Post-assessment section
            AssessmentExamActionButtonSegment finalActionSegment = null;
            // After submission the last button is Evaluation when that part is accessible. Failing
            // that, it is RequestCredit when the activity passed and has credits for manual
            // request, and otherwise there is no last button. Before submission it is Submit,
            // enabled only once the exam is completed or timed out.
            if (this.CurrentAssessmentUserExam.IsSubmitted)
            {
                List<ActivityPartDetailListData> activityPartDataList =
                    ActivityPartDetailListData.GetPartDetailDataList(this.CurrentActivity, this.CurrentUserLearningActivity);

                ActivityPartDetailListData evaluationPartData = (from x in activityPartDataList
                                                                 where x.PartType == LearningActivity.ActivityPart.Evaluation
                                                                 select x).FirstOrDefault();
                if (evaluationPartData != null && evaluationPartData.IsAccessible)
                {
                    finalActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Evaluation);
                }
                else
                {
                    if (this.CurrentUserLearningActivity.UserLearningActivityStatusID == UserLearningActivity.UserLearningActivityStatus.CompletedPassed && 
                        this.CurrentUserLearningActivity.HasCreditsForManualRequest)
                    {
                        finalActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.RequestCredit);
                    }
                }
            }
            else
            {
                finalActionSegment = new AssessmentExamActionButtonSegment(AssessmentExamAction.Submit, this.CurrentAssessmentUserExam.IsCompleted || this.CurrentAssessmentUserExam.IsTimedOut);
            }

            if (finalActionSegment != null)
            {
                this.AssessmentExamActionButtonSegmentList.Add(finalActionSegment);
            }

            // Info
            // Exam Detail Info Table Rows
            if (this.CurrentAssessmentUserExam.IsSubmitted && this.CurrentAssessmentUserExam.IsCompleted)
            {
                int correctlyAnsweredCount = (from x in allUserQuestions where x.HasAnsweredCorrectly select x).Count();
                this.AssessmentExamDetailInfoRowList.Add(new ExamDetailInfoRow(LanguageManager.LocalizedWord.YourResult,
                    LanguageManager.LocalizedWord.QuestionCorrectCount(correctlyAnsweredCount.ToString(), totalQuestionCount.ToString())));
            }
            else
            {
                this.AssessmentExamDetailInfoRowList.Add(new ExamDetailInfoRow(LanguageManager.LocalizedWord.QuestionAnswered, 
                    LanguageManager.LocalizedWord.QuestionAnsweredCount(answeredQuestionCount.ToString(), totalQuestionCount.ToString())));
            }

            this.AssessmentExamDetailInfoRowList.Add(new ExamDetailInfoRow(LanguageManager.LocalizedWord.ExamMode, this.CurrentAssessmentUserExam.SelectedExamMode));
            
            if (AppConfig.DoDisplayCredit)
            {
                // Splits a comma-separated credit value into trimmed lines; for example "A, B"
                // becomes "A" and "B" on separate lines.
                List<string> creditList = (from x in Credit.Split(",".ToCharArray()) select x.Trim()).ToList();
                this.AssessmentExamDetailInfoRowList.Add(new ExamDetailInfoRow(LanguageManager.LocalizedWord.Credit, String.Join("\n", creditList)));
            }

            // Display time limit
            if (this.CurrentAssessmentUserExam.MaxTimeLimitInMinutes.HasValue)
            {
                // The configured limit, formatted once. The time-remaining row below is what
                // changes as time passes.
                string timeLimitInDisplayFormat = StringUtility.GetLongTimeString(TimeSpan.FromMinutes(this.CurrentAssessmentUserExam.MaxTimeLimitInMinutes.Value));
                this.AssessmentExamDetailInfoRowList.Add(new ExamDetailInfoRow("Time Limit", timeLimitInDisplayFormat));
            }

            // We can handle timer here since address exam is always the current exam opened for this current login session 
            if (this.CurrentAssessmentUserExam.RemainingExamTime.HasValue)
            {
                // Created with an empty value and filled at once by
                // UpdateExamTimeRemainingInfoRow, which only writes once this field is set.
                m_timedExamTimeRemainingInfoRow = new ExamDetailInfoRow(LanguageManager.LocalizedWord.TimeRemaining, "");
                this.UpdateExamTimeRemainingInfoRow(this.CurrentAssessmentUserExam.RemainingExamTime.Value);
                this.AssessmentExamDetailInfoRowList.Add(m_timedExamTimeRemainingInfoRow);
            }

            // Info Type selection segments
            AssessmentExamInfoTypeButtonSegment segment = null;

            // Learning Activity Information
            List<LearningActivityInformation> informations =
                LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(this.CurrentActivity.LearningActivityID);
            // Concatenates all information sections in DisplayOrder into one HTML string. The
            // first item is preceded by a viewport meta tag and each later item by a spacer div.
            // Titles and descriptions are inserted without change.
            if (informations.Count > 0)
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                informations = (from x in informations orderby x.DisplayOrder select x).ToList();
                for (int i = 0; i < informations.Count; i++)
                {
                    LearningActivityInformation item = informations[i];
                    if (i == 0)
                    {
                        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1.0\" />");
                    }
                    else
                    {
                        sb.AppendLine("<div><br /><br /></div>");
                    }

                    sb.AppendLine("<div style=\"font-size:1.3em;font-weight:bold;\">" + item.SectionTitle + "</div>");
                    sb.AppendLine("<div>" + item.SectionDescription + "</div>");
                }
                this.ActivityInformationCombinedHtml = sb.ToString();

                // Added before any other info segment, so when it exists Overview is always at
                // index 0.
                segment = new AssessmentExamInfoTypeButtonSegment(AssessmentExamInfoType.OverviewInfo, "Overview");
                this.AssessmentExamInfoTypeButtonSegmentList.Add(segment);
            }

            // Details, Bookmarks and Topics
            if (Utility.GetUserInterfaceIdiomIsPhone()) // only for iPhone; we add a section in iPad
            {
                segment = new AssessmentExamInfoTypeButtonSegment(AssessmentExamInfoType.Details, LanguageManager.LocalizedWord.Details);
                this.AssessmentExamInfoTypeButtonSegmentList.Add(segment);
            }

            // Replaced with a new list rather than cleared and refilled, so callers holding the
            // old list reference will not see the change.
            this.BookmarkedUserQuestionList = (from x in allUserQuestions where x.IsBookmarked select x).ToList();
            segment = new AssessmentExamInfoTypeButtonSegment(AssessmentExamInfoType.Bookmarks, LanguageManager.LocalizedWord.Bookmarks);
            // Restricted takes precedence over Empty, so a submitted exam without post-submission
            // review never reveals whether bookmarks exist.
            if (!this.CurrentAssessmentExam.AllowReviewPostSubmission && this.CurrentAssessmentUserExam.IsSubmitted)
            {
                segment.InfoState = AssessmentExamInfoState.Restricted;
            }
            else if (this.BookmarkedUserQuestionList.Count == 0)
            {
                segment.InfoState = AssessmentExamInfoState.Empty;
            }
            else
            {
                segment.InfoState = AssessmentExamInfoState.HasContent;
            }
            this.AssessmentExamInfoTypeButtonSegmentList.Add(segment);
            
            Dictionary<int, int> userQuestionIDToCategoryIDMap = UserQuestion.GetUserQuestionIDToCategoryIDMapByUserExamMapID(this.CurrentAssessmentUserExam.UserExamID); // all UserQuestions associated to this UserExam
            // Counts distinct category IDs across the exam's questions; the Topics segment and the
            // topic progress list appear only when there is at least one.
            int categoryCount = (from x in userQuestionIDToCategoryIDMap select x.Value).Distinct().Count();
            if (categoryCount > 0)
            {
                segment = new AssessmentExamInfoTypeButtonSegment(AssessmentExamInfoType.Topics, LanguageManager.LocalizedWord.Topics);
                if (!this.CurrentAssessmentExam.AllowReviewPostSubmission && this.CurrentAssessmentUserExam.IsSubmitted)
                {
                    segment.InfoState = AssessmentExamInfoState.Restricted;
                }
                else
                {
                    segment.InfoState = AssessmentExamInfoState.HasContent;
                }
                this.AssessmentExamInfoTypeButtonSegmentList.Add(segment);

                Dictionary<int, int> categoryIDToRootCategoryIDMap = Category.GetCategoryToRootCategoryIDMap();
                Dictionary<int, ExamCategoryProgress> rootCategoryIDToProgressMap = new Dictionary<int, ExamCategoryProgress>();
                // Every question must appear in the question-to-category map, and every category
                // in the root map; otherwise the dictionary indexer throws KeyNotFoundException.
                // Questions are tallied under their root category, for example two questions in
                // subcategories of one root give that root a total of 2.
                foreach (UserQuestion userQuestion in allUserQuestions)
                {
                    int userQuestionCategoryID = userQuestionIDToCategoryIDMap[userQuestion.UserQuestionID];
                    int rootCategoryID = categoryIDToRootCategoryIDMap[userQuestionCategoryID];
                    ExamCategoryProgress progress = null;
                    if (rootCategoryIDToProgressMap.ContainsKey(rootCategoryID))
                    {
                        progress = rootCategoryIDToProgressMap[rootCategoryID];
                    }
                    else
                    {
                        progress = new ExamCategoryProgress(rootCategoryID, "", 0, 0);
                        rootCategoryIDToProgressMap.Add(rootCategoryID, progress);
                    }
                    progress.TotalQuestionCount += 1;
                    if (userQuestion.HasAnswered)
                    {
                        progress.AnsweredQuestionCount += 1;
                    }
                }

                List<int> categoryIDs = (from x in rootCategoryIDToProgressMap select x.Key).ToList();
                List<Category> categories = Category.GetCategorysByCategoryIDs(categoryIDs);
                Dictionary<int, Category> _categoryIDToObjMap = categories.ToDictionary(
                    x => x.CategoryID,
                    x => x);
                // Orders roots by their category DisplayOrder, then fills in each name. Every root
                // ID must be returned by GetCategorysByCategoryIDs, or the lookup throws.
                this.ExamCategoryProgressList = (from x in rootCategoryIDToProgressMap
                                                 orderby _categoryIDToObjMap[x.Key].DisplayOrder
                                                 select x.Value).ToList();
                foreach (ExamCategoryProgress progress in this.ExamCategoryProgressList)
                {
                    progress.CategoryName = _categoryIDToObjMap[progress.CategoryID].CategoryName;
                }
            }

            // Default selection: Overview when the exam has never been started. When Overview
            // exists but the exam has started, index 1 is used, which is the segment right after
            // Overview (Details on phone, otherwise Bookmarks). Without Overview, index 0 is used.
            int overviewIndex = this.AssessmentExamInfoTypeButtonSegmentList.FindIndex(x => x.ButtonInfoType == AssessmentExamInfoType.OverviewInfo);
            if (this.CurrentAssessmentUserExam.ExamStartTime == null &&
                overviewIndex >= 0)
            {
                this.AssessmentExamInfoTypeButtonSegmentSelectedIndex = overviewIndex;
            }
            else
                if (overviewIndex >= 0)
            {
                this.AssessmentExamInfoTypeButtonSegmentSelectedIndex = 1;
            }
            else
            {
                this.AssessmentExamInfoTypeButtonSegmentSelectedIndex = 0;
            }

            // Table View Sections - depending on the platform
            if (!String.IsNullOrEmpty(this.ActivityBannerMessageHtml))
            {
                this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.MessageBanner);
            }
            if (Utility.GetUserInterfaceIdiomIsPhone()) // only for iPhone; we add a section in iPad
            {
                this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.CoverImage);
            }
            this.ActivityDetailTableViewSectionList.Add(ActivityDetailTableViewSection.ActivityInfo);

            // Handling Tutorial
            TutorialState = TutorialDisplayState.NoTutorial;

            UserTutorial userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, (int)Constant.TutorialCode.LocalAssetDeleteTutorial);
            if (userTutorial == null)
            {
                TutorialState = TutorialDisplayState.DeleteLocalAssetsTutorial;
            }
            else
            {
                if (this.CurrentAssessmentUserExam.IsCompleted && !this.CurrentAssessmentUserExam.IsSubmitted)
                {
                    userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, (int)Constant.TutorialCode.ExamSubmissionTutorial);
                    if (userTutorial == null)
                    {
                        TutorialState = TutorialDisplayState.ExamSubmissionTutorial;
                    }
                }
                else if (this.CurrentAssessmentUserExam.IsCompleted && this.CurrentAssessmentUserExam.IsSubmitted && this.CurrentAssessmentExam.AllowReviewPostSubmission)
                {
                    userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialCode(AppSession.LoggedInUser.UserID, (int)Constant.TutorialCode.ExamReportTutorial);
                    if (userTutorial == null)
                    {
                        TutorialState = TutorialDisplayState.ExamReportTutorial;
                    }
                }
            }
        } // LoadViewModelData

        /// <summary>
        /// Reloads from the same user activity record; it is called after reset, submit and
        /// timeout.
        /// </summary>
        public void RefreshData()
        {
            LoadViewModelData(this.CurrentUserLearningActivity);
        } // RefreshData

        /// <summary>
        /// Does nothing until LoadViewModelData has created the time-remaining row.
        /// </summary>
        private void UpdateExamTimeRemainingInfoRow(TimeSpan remainingExamTime)
        {
            if (m_timedExamTimeRemainingInfoRow != null)
            {
                m_timedExamTimeRemainingInfoRow.QuestionDetailInfoValue = this.GetRemainingExamTimeDisplay(remainingExamTime);
            }
        } // UpdateExamTimeRemainingInfoRow

        /// <summary>
        /// Starts the shared one-second timer only when none is running and the user exam has a
        /// positive remaining time. Because the timer is static, it keeps firing until
        /// StopExamTimeTracking is called.
        /// </summary>
        public void StartExamTimeTracking()
        {
            TimeSpan? remainingExamTime = this.CurrentAssessmentUserExam.RemainingExamTime;
            if (ActivityAssessmentDetailViewModel.m_timedExamTimer == null &&
                remainingExamTime.HasValue)
            {
                if (remainingExamTime.Value.TotalSeconds > 0)
                {
                    ActivityAssessmentDetailViewModel.m_timedExamTimer = new System.Timers.Timer(1000); // one-second interval
                    ActivityAssessmentDetailViewModel.m_timedExamTimer.AutoReset = true;
                    ActivityAssessmentDetailViewModel.m_timedExamTimer.Start();
                    ActivityAssessmentDetailViewModel.m_timedExamTimer.Elapsed += this.HandleExamTimeTrackingTimerElapsed;
                }
            }
        } // StartExamTimeTracking

        /// <summary>
        /// Runs on a timer thread, so the event is raised through InvokeOnMainThread. It reads
        /// RemainingExamTime.Value without a check, so the user exam must still have a remaining
        /// time on every tick.
        /// </summary>
        private void HandleExamTimeTrackingTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TimeSpan remainingExamTime = this.CurrentAssessmentUserExam.RemainingExamTime.Value;
            if (remainingExamTime.TotalSeconds > 0)
            {
                this.UpdateExamTimeRemainingInfoRow(remainingExamTime);
                Utility.InvokeOnMainThread(() => {
                    if (this.ExamDetailInfoUpdated != null)
                    {
                        this.ExamDetailInfoUpdated(this, EventArgs.Empty);
                    }
                });
            }
            else
            {
                // On timeout the timer is stopped first, so no further ticks run while the alert
                // is open. The in-memory user exam is marked submitted, and the screen reloads and
                // raises ActivityDetailUpdated only after the alert is dismissed.
                this.StopExamTimeTracking();
                this.CurrentAssessmentUserExam.IsSubmitted = true;

                // to update segmented action button and info type button badging on *next* screen load
                DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamTimedOut, LanguageManager.LocalizedInstruction.ExamTimedOut, LanguageManager.LocalizedButton.OK, () => {
                    this.RefreshData();
                    this.ActivityDetailUpdated?.Invoke(this, EventArgs.Empty);
                });
            }
        } // HandleExamTimeTrackingTimerElapsed

        /// <summary>
        /// Setting the field to null lets a later StartExamTimeTracking create a new timer.
        /// </summary>
        public void StopExamTimeTracking()
        {
            if (ActivityAssessmentDetailViewModel.m_timedExamTimer != null)
            {
                ActivityAssessmentDetailViewModel.m_timedExamTimer.Stop();
                ActivityAssessmentDetailViewModel.m_timedExamTimer = null;
            }
        } // StopExamTimeTracking

        // Methods
        public void HandleDetailInfoTypeRowSelection(int aRowIndex)
        {
            // The row index refers to the list of the selected segment: bookmarked questions for
            // Bookmarks, topic progress for Topics. Any other segment, or a segment not in the
            // HasContent state, ignores the tap.
            AssessmentExamInfoTypeButtonSegment infoTypeSegment = this.AssessmentExamInfoTypeButtonSegmentList[this.AssessmentExamInfoTypeButtonSegmentSelectedIndex];
            if (infoTypeSegment.ButtonInfoType == AssessmentExamInfoType.Bookmarks &&
                infoTypeSegment.InfoState == AssessmentExamInfoState.HasContent)
            {
                UserQuestion userQuestion = this.BookmarkedUserQuestionList[aRowIndex];
                // Opens the question screen focused on the bookmarked question's ID.
                NavigationUtility.NavigateToExamQuestionScreen(this.CurrentAssessmentUserExam,
                    null,
                    null,
                    userQuestion.UserQuestionID,
                    false,
                    false);
            }
            else if (infoTypeSegment.ButtonInfoType == AssessmentExamInfoType.Topics &&
                infoTypeSegment.InfoState == AssessmentExamInfoState.HasContent)
            {
                ExamCategoryProgress progress = this.ExamCategoryProgressList[aRowIndex];
                // Reloads the root category by its ID and opens the question screen filtered to
                // it.
                Category category = Category.GetCategoryByCategoryID(progress.CategoryID);
                NavigationUtility.NavigateToExamQuestionScreen(this.CurrentAssessmentUserExam,
                    null,
                    category,
                    null,
                    false,
                    false);
            }
        } // HandleDetailInfoTypeRowSelection

        /// <summary>
        /// async void, so exceptions from awaited calls are not returned to the caller. The segment
        /// index refers to AssessmentExamActionButtonSegmentList as built by LoadViewModelData.
        /// </summary>
        public async void HandleDetailActionSegment(int aSegmentIndex)
        {
            AssessmentExamActionButtonSegment segment = this.AssessmentExamActionButtonSegmentList[aSegmentIndex];
            switch (segment.ButtonAction)
            {
                case AssessmentExamAction.Start:
                case AssessmentExamAction.Continue:
                case AssessmentExamAction.Review:
                    // A time-limited exam with no access cutoff first asks the user to confirm,
                    // showing the limit, and navigates only on Proceed.
                    if (this.CurrentAssessmentUserExam.MaxTimeLimitInMinutes != null && !this.CurrentAssessmentUserExam.AccessCutoffDateTime.HasValue)
                    {
                        // only pop up when we are talking about a time-limited exam 
                        int maxTimeLimitInMinutes = this.CurrentAssessmentUserExam.MaxTimeLimitInMinutes.Value;
                        string maxTimeLimitInDisplayFormat = StringUtility.GetLongTimeString(TimeSpan.FromMinutes(maxTimeLimitInMinutes));
                        DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.StartingExam,
                            LanguageManager.LocalizedInstruction.StartingTimedExam(maxTimeLimitInDisplayFormat),
                            LanguageManager.LocalizedButton.Proceed, 
                            LanguageManager.LocalizedButton.Cancel, () => {
                                NavigationUtility.NavigateToExamQuestionScreen(this.CurrentAssessmentUserExam, null, null, null, true, false);
                            }, null);
                    }
                    else if (this.CurrentAssessmentUserExam.RemainingExamTime.HasValue && this.CurrentAssessmentUserExam.RemainingExamTime.Value.TotalSeconds < 5)
                    {
                        // less than 5 seconds remaining, never open since it behaves strangely (popping up and down, between activity detail and question detail screen
                        // only ok on the second alert popup
                        if (this.CurrentAssessmentUserExam.RemainingExamTime.Value.Seconds == 0)
                        {
                            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ExamTimedOut, LanguageManager.LocalizedInstruction.ExamTimedOut, "Ok");
                        }
                    }
                    else
                    {
                        NavigationUtility.NavigateToExamQuestionScreen(this.CurrentAssessmentUserExam, null, null, null, true, false);
                    }
                    break;

                case AssessmentExamAction.Reset:
                    // On success the whole screen state is rebuilt and listeners are told to
                    // redraw. On failure nothing changes.
                    bool wasSucessful = await ActivityHelper.ResetAllUserExamQuestion(
                        this.CurrentAssessmentUserExam,
                        this.CurrentUser,
                        false);
                    if (wasSucessful)
                    {
                        this.RefreshData();
                        this.ActivityDetailUpdated?.Invoke(this, EventArgs.Empty);
                    }
                    break;

                case AssessmentExamAction.Report:
                    NavigationUtility.NavigateToReportView(this.CurrentAssessmentUserExam);
                    break;

                case AssessmentExamAction.Submit:
                    // The progress dialog is shown before the awaited submit and dismissed after
                    // it whether or not submission succeeded.
                    DialogUtility.ShowProgressDialog(this.CourseTitle, LanguageManager.LocalizedWord.SubmitExam);
                    bool wasSubmittedSuccessfully = await ActivityHelper.SubmitActivityUserExam(
                        this.CurrentUserLearningActivity,
                        this.CurrentAssessmentUserExam,
                        this.CurrentAssessmentExam,
                        false);

                    if (wasSubmittedSuccessfully)
                    {
                        this.RefreshData();
                        this.ActivityDetailUpdated?.Invoke(this, EventArgs.Empty);
                    }

                    DialogUtility.DismissProgressDialog();
                    break;

                case AssessmentExamAction.Evaluation:
                    NavigationUtility.NavigateToEvaluationIntroScreen(this.CurrentUserLearningActivity, true, false, null);
                    break;

                case AssessmentExamAction.RequestCredit:
                    NavigationUtility.NavigateToCreditRequestView(this.CurrentUserLearningActivity);
                    break;

                default:
                    throw new Exception("Unrecognized segment action type");
            }
        } // HandleDetailActionSegment

        public void DeleteLocalAssetsConfirmation()
        {
            string filesizeDisplayStringForm;
            // Converts the computed size by dividing by 1024 squared. The label picks a unit:
            // above 1024 MB it uses GB with one decimal (2048 gives "2.0"), below 1 MB a fixed
            // phrase, below 10 MB one decimal (5.4 gives "5.4"), and otherwise a whole number
            // (123.6 gives "124").
            double downloadedLocalAssetFilesizeInMB = this.CurrentActivity.CalculateDownloadedLocalAssetSize(true) / Math.Pow(1024, 2);
            if (downloadedLocalAssetFilesizeInMB > 1024)
            {
                filesizeDisplayStringForm = LanguageManager.LocalizedWord.LearningActivitySizeInGB(String.Format("{0:0.0}", downloadedLocalAssetFilesizeInMB / 1024));
            }
            else
                if (downloadedLocalAssetFilesizeInMB < 1)
            {
                filesizeDisplayStringForm = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
            }
            else
                if (downloadedLocalAssetFilesizeInMB < 10)
            {
                filesizeDisplayStringForm = LanguageManager.LocalizedWord.LearningActivitySizeInMB(String.Format("{0:0.0}", downloadedLocalAssetFilesizeInMB));
            }
            else
            {
                filesizeDisplayStringForm = LanguageManager.LocalizedWord.LearningActivitySizeInMB(String.Format("{0:0}", downloadedLocalAssetFilesizeInMB));
            }
            DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.DeleteConfirmation,
                LanguageManager.LocalizedInstruction.DeleteCourse(filesizeDisplayStringForm).Replace("\\n", "\n"),
                LanguageManager.LocalizedWord.Delete,
                LanguageManager.LocalizedButton.Cancel,
                () => {
                    this.DeleteLocalAssets();
                },
                () => {
                });
        } // DeleteLocalAssetsConfirmation

        public void DeleteLocalAssets()
        {
            // After deleting, the current screen is dismissed and a success alert names the
            // course.
            this.CurrentActivity.DeleteLocalAsset(true, false, true);
            Utility.ClearAllDownloadManagerCache(); // to allow for re-download later

            NavigationUtility.DismissCurrentController(true, null);
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.DeleteSuccessful,
                LanguageManager.LocalizedInstruction.DeleteSuccessful(this.CourseTitle),
                LanguageManager.LocalizedButton.OK);
        } // DeleteLocalAssets

        // Utilities
        public string GetRemainingExamTimeDisplay(TimeSpan aRemainingExamTime)
        {
            // From one hour up, the format is hours, minutes and seconds; for example 1 h 5 min 9
            // s gives "1:05:09". TotalHours is cast to int, so 25 hours shows as "25:00:00". Below
            // one hour it shows minutes and seconds; for example 4 min 7 s gives "04:07".
            if (aRemainingExamTime.TotalHours >= 1)
            {
                return String.Format("{0:0}:{1:00}:{2:00}", (int)aRemainingExamTime.TotalHours, aRemainingExamTime.Minutes, aRemainingExamTime.Seconds);
            }
            return String.Format("{0:00}:{1:00}", aRemainingExamTime.Minutes, aRemainingExamTime.Seconds);
        } // GetRemainingExamTimeDisplay
    } // ActivityAssessmentDetailViewModel
} // MelviTec.ViewModel
