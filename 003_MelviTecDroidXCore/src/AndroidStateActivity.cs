/*
 * Holds one process-wide set of values that an activity fills in before starting another activity,
 * which then reads them; MinimumScoreWarningView does this with UserExam and Exam in its
 * CreateViewModel. Every value lives on the single object reached through Instance. Anything left
 * set therefore stays visible to each later activity until someone clears it. Nullable IDs and
 * flags use null to mean "nothing passed", while plain bools can only say false.
 * CheckNonNullVariable writes each value that is set to the console. OasisAppCompatActivityBase
 * calls it in OnStart and OnResume, which gives a log of leftover state on every screen change.
 */
using System;
using System.Collections.Generic;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel;

namespace MelviTec.DroidXCore
{
    /**
     * We can use androidState to pass data between activity.
     * But remember any non-null value should be set to null before backing to previous activity to prevent error due to reuse of state data in the activity calling it.
    */

    public class AndroidStateActivity
    {
        /// <summary>
        /// The static initializer creates this when the class is first used, so every caller shares
        /// this one object and no lazy creation or locking is needed.
        /// </summary>
        private static AndroidStateActivity _instance = new AndroidStateActivity();

        /// <summary>
        /// Only a getter is exposed, so the shared object itself cannot be replaced; callers change
        /// state by setting its properties.
        /// </summary>
        public static AndroidStateActivity Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// In these nullable IDs, null means the caller passed nothing, which keeps a real value of
        /// 0 apart from "not set".
        /// </summary>
        public int? DisplayIndex { get; set; }
        public int? UserID { get; set; }
        public int? LearningActivityID { get; set; }
        public int? LearningActivityModuleID { get; set; }
        public int? SearchCriteria { get; set; }
        public int? SearchCriteriaOptionID { get; set; }
        public int? TargetModuleID { get; set; }
        public int? TargetModuleSectionID { get; set; }
        public int? UserExamID { get; set; }
        public int? ExamID { get; set; }
        public int? SelectedUserQuestionMainSystemID { get; set; }
        public int? UserExamMainSystemID { get; set; }
        /// <summary>
        /// Plain bools default to false and cannot tell "not set" from "set to false", so whoever
        /// sets one to true must reset it if later screens should not see true.
        /// </summary>
        public bool IsModuleSection { get; set; }
        public bool AfterLogin { get; set; }
        public bool? DoStreamAssets { get; set; }
        public bool? OpenDownloadScreen { get; set; }
        public string InterceptUpdateUserDataURL { get; set; }
        /// <summary>
        /// OasisAppCompatActivityBase.OnCreate sets this to false at its start and to true when
        /// CreateViewModel throws there. MinimumScoreWarningView checks it to skip building its
        /// layout when no view model exists.
        /// </summary>
        public bool IsCrashEncounter { get; set; }
        public bool? NavigateToLoginPage { get; set; }
        public bool IsFromNotification { get; set; }
        public bool? DisplayAllUnreadMessage { get; set; }
        public bool? GenerateMissingExamOnly { get; set; }

        public int NotificationHandlerActivityStackIndex { get; set; }
        public List<UserLearningActivity> NotificationHandlerParentUserActivityDetailStack { get; set; }


        /// <summary>
        /// These business objects are handed to the next screen. The receiving activity keeps its
        /// own reference and sets the property back to null, as MinimumScoreWarningView does with
        /// UserExam and Exam.
        /// </summary>
        public Category Category { get; set; }
        public Exam Exam { get; set; }
        public LearningActivity LearningActivity { get; set; }
        public LearningActivityAsset LearningActivityAsset { get; set; }
        public ProgramEvent ProgramEvent { get; set; }
        public SCORMModule SCORMModule { get; set; }
        public User User { get; set; }
        public UserExam UserExam { get; set; }
        public UserLearningActivity UserLearningActivity { get; set; }
        public LearningActivityModule LearningActivityModule { get; set; }
        public MobileAppMessage SelectedMobileAppMessage { get; set; }

        public List<ActivitySectionAndListData> ListActivitySectionAndListData { get; set; }
        public List<KeyValuePair<string, string>> ImageRelativePathAndTitlePairList { get; set; }

        public CourseCatalogFilterType CourseCatalogFilterType { get; set; }
        public ActivitySectionAndListData.ActivityData ActivityData { get; set; }
        public ActivityCourseCatalogViewModel.CourseCatalogType CourseCatalogType { get; set; }

        public ActivityDocumentListViewModel ActivityDocumentListViewModel { get; set; }
        public ActivityDocumentListViewModel.ContentType ContentType { get; set; }

        public ExamQuestionDetailViewModel ExamQuestionDetailViewModel { get; set; }
        public ExamQuestionListViewModel ExamQuestionListViewModel { get; set; }
        public ImageModalViewModel ImageModalViewModel { get; set; }
        public VideoQuestionModalViewModel VideoQuestionModalViewModel { get; set; }

        public DeveloperToolsViewModel DeveloperToolsViewModel { get; set; }
        public DebugLogFileViewModel DebugLogFileViewModel { get; set; }

        public UnsupportedVersionViewModel UnsupportedVersionViewModel { get; set; }
        public MessageAppModalViewModel MessageAppModalViewModel { get; set; }

        /// <summary>
        /// Writes one console line per value that is set, in the form "Name: value", and changes no
        /// state. Null nullable values, false plain bools and blank strings are left out.
        /// </summary>
        public void CheckNonNullVariable()
        {
            if (DisplayIndex != null)
            {
                // ToString on an int? that has a value gives the plain number; for example, a
                // UserID of 42 prints "UserID: 42".
                Console.WriteLine("DisplayIndex: " + DisplayIndex.ToString());
            }
            if (UserID != null)
            {
                Console.WriteLine("UserID: " + UserID.ToString());
            }
            if(LearningActivityID != null)
            {
                Console.WriteLine("LearningActivityID: " + LearningActivityID.ToString());
            }
            if (LearningActivityModuleID != null)
            {
                Console.WriteLine("LearningActivityModuleID: " + LearningActivityModuleID.ToString());
            }
            if (SearchCriteria != null)
            {
                Console.WriteLine("SearchCriteria: " + SearchCriteria.ToString());
            }
            if (SearchCriteriaOptionID != null)
            {
                Console.WriteLine("SearchCriteriaOptionID: " + SearchCriteriaOptionID.ToString());
            }
            if (TargetModuleID != null)
            {
                Console.WriteLine("TargetModuleID: " + TargetModuleID.ToString());
            }
            if (TargetModuleSectionID != null)
            {
                Console.WriteLine("TargetModuleSectionID: " + TargetModuleSectionID.ToString());
            }
            if (UserExamID != null)
            {
                Console.WriteLine("UserExamID: " + UserExamID.ToString());
            }
            if (ExamID != null)
            {
                Console.WriteLine("ExamID: " + ExamID.ToString());
            }
            if (ExamID != null)
            {
                Console.WriteLine("ExamID: " + ExamID.ToString());
            }
            if (DoStreamAssets != null)
            {
                // A bool? prints as "True" or "False", so unlike the plain bools below, an
                // explicit false still shows up here.
                Console.WriteLine("DoStreamAssets: " + DoStreamAssets.ToString());
            }
            if (OpenDownloadScreen != null)
            {
                Console.WriteLine("OpenDownloadScreen: " + OpenDownloadScreen.ToString());
            }
            // Plain bools are printed only when true, so a false value and an untouched one look
            // the same in the log.
            if (IsModuleSection)
            {
                Console.WriteLine("IsModuleSection: " + IsModuleSection.ToString());
            }
            if (AfterLogin)
            {
                Console.WriteLine("AfterLogin: " + AfterLogin.ToString());
            }
            // The value is printed only if it has at least one non-whitespace character; null, ""
            // and "   " are all skipped.
            if (!string.IsNullOrEmpty(InterceptUpdateUserDataURL) && !string.IsNullOrWhiteSpace(InterceptUpdateUserDataURL))
            {
                Console.WriteLine("InterceptUpdateUserDataURL: " + InterceptUpdateUserDataURL);
            }

            if (Category != null)
            {
                // The printed text is whatever the object's ToString returns, which is its full
                // type name unless the type overrides it.
                Console.WriteLine("Category: " + Category?.ToString());
            }

            if (Exam != null)
            {
                Console.WriteLine("Exam: " + Exam?.ToString());
            }

            if (LearningActivity != null)
            {
                Console.WriteLine("LearningActivity: " + LearningActivity?.ToString());
            }

            if (LearningActivityAsset != null)
            {
                Console.WriteLine("LearningActivityAsset: " + LearningActivityAsset?.ToString());
            }

            if (ProgramEvent != null)
            {
                Console.WriteLine("ProgramEvent: " + ProgramEvent?.ToString());
            }

            if (SCORMModule != null)
            {
                Console.WriteLine("SCORMModule: " + SCORMModule?.ToString());
            }

            if (User != null)
            {
                Console.WriteLine("User: " + User?.ToString());
            }

            if (UserExam != null)
            {
                Console.WriteLine("UserExam: " + UserExam?.ToString());
            }

            if (UserLearningActivity != null)
            {
                Console.WriteLine("UserLearningActivity: " + UserLearningActivity?.ToString());
            }

            if (LearningActivityModule != null)
            {
                Console.WriteLine("LearningActivityModule: " + LearningActivityModule?.ToString());
            }

            // List<T>.ToString does not list the items, so this line only shows that the list is
            // set, not what it holds.
            if(ListActivitySectionAndListData != null)
            {
                Console.WriteLine("ListActivitySectionAndListData: " + ListActivitySectionAndListData?.ToString());
            }

            if (ImageRelativePathAndTitlePairList != null)
            {
                Console.WriteLine("ImageRelativePathAndTitlePairList: " + ImageRelativePathAndTitlePairList?.ToString());
            }

            // This is printed with no condition, so the line appears on every call whatever its
            // value.
            Console.WriteLine("CourseCatalogFilterType: " + CourseCatalogFilterType.ToString());

            if (ActivityData != null)
            {
                Console.WriteLine("ActivityData: " + ActivityData?.ToString());
            }

            // This is also printed with no condition, so it appears on every call.
            Console.WriteLine("CourseCatalogType: " + CourseCatalogType.ToString());

            if(ActivityDocumentListViewModel != null)
            {
                Console.WriteLine("ActivityDocumentListViewModel: " + ActivityDocumentListViewModel?.ToString());
            }

            if (ExamQuestionDetailViewModel != null)
            {
                Console.WriteLine("ExamQuestionDetailViewModel: " + ExamQuestionDetailViewModel?.ToString());
            }

            if (ExamQuestionListViewModel != null)
            {
                Console.WriteLine("ExamQuestionListViewModel: " + ExamQuestionListViewModel?.ToString());
            }

            if(ImageModalViewModel != null)
            {
                Console.WriteLine("ImageModalViewModel: " + ImageModalViewModel?.ToString());
            }

            if(VideoQuestionModalViewModel != null)
            {
                Console.WriteLine("VideoQuestionModalViewModel: " + VideoQuestionModalViewModel?.ToString());
            }

            if(DeveloperToolsViewModel != null)
            {
                Console.WriteLine("DeveloperToolsViewModel: " + DeveloperToolsViewModel?.ToString());
            }

            if (DebugLogFileViewModel != null)
            {
                Console.WriteLine("DebugLogFileViewModel: " + DebugLogFileViewModel?.ToString());
            }

            if(UnsupportedVersionViewModel != null)
            {
                Console.WriteLine("UnsupportedVersionViewModel: " + UnsupportedVersionViewModel?.ToString());
            }
        }
    }
}
