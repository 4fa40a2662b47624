/*
 * Defines public string constants reached as
 * LanguageManager.LanguageLocalization.KeyConstants.Name, split into three prefix groups: Button_,
 * Instruction_ and Word_. Each constant's value is its own identifier spelled out, so the prefix
 * is part of the value. Because of that, the same suffix in two groups still gives two different
 * strings. As const members, the values are compile-time constants. They can appear in switch case
 * labels and attribute arguments, and they are copied into every assembly that references them. A
 * changed value therefore reaches that assembly only after it is rebuilt.
 */
namespace MelviTec
{
    public partial class LanguageManager
    {
        public partial class LanguageLocalization
        {
            public partial class KeyConstants
            {
                /// <summary>
                /// Button_ group, seven constants. Here, as in the rest of the class, the value
                /// equals the identifier: Button_OK holds "Button_OK", which is also what
                /// nameof(Button_OK) returns. Keep the two identical when adding or renaming an
                /// entry so that both forms stay interchangeable.
                /// </summary>
                public const string Button_Cancel = "Button_Cancel";
                public const string Button_ClaimNow = "Button_ClaimNow";
                public const string Button_Login = "Button_Login";
                public const string Button_No = "Button_No";
                public const string Button_OK = "Button_OK";
                public const string Button_Proceed = "Button_Proceed";
                public const string Button_Yes = "Button_Yes";

                /// <summary>
                /// Instruction_ group. The prefix is part of every value, so a suffix reused in the
                /// Word_ group gives a different string. For example, ContactRegistration becomes
                /// "Instruction_ContactRegistration" here and "Word_ContactRegistration" there, so
                /// a caller must pick the constant from the group it wants.
                /// </summary>
                public const string Instruction_ActivityAccessRevoked = "Instruction_ActivityAccessRevoked";
                public const string Instruction_ActivityPartAssessmentProgress = "Instruction_ActivityPartAssessmentProgress";
                public const string Instruction_ActivityPartAssessmentProgressGrade = "Instruction_ActivityPartAssessmentProgressGrade";
                public const string Instruction_ActivityPartProgress = "Instruction_ActivityPartProgress";
                public const string Instruction_AnswerAllQuestionBeforeSubmitEvaluation = "Instruction_AnswerAllQuestionBeforeSubmitEvaluation";
                public const string Instruction_AnswerAndCritiqueShownBeforeCompleteExam = "Instruction_AnswerAndCritiqueShownBeforeCompleteExam";
                public const string Instruction_AnswerAndCritiqueShownBeforeNextAnswer = "Instruction_AnswerAndCritiqueShownBeforeNextAnswer";
                public const string Instruction_AnswersSubmitContinueToEvaluation = "Instruction_AnswersSubmitContinueToEvaluation";
                public const string Instruction_BookmarkQuestionAssessmentDetail = "Instruction_BookmarkQuestionAssessmentDetail";
                public const string Instruction_CannotCheckCreditSubmission = "Instruction_CannotCheckCreditSubmission";
                public const string Instruction_CannotContactServerToPurchaseExam = "Instruction_CannotContactServerToPurchaseExam";
                public const string Instruction_CannotRetrieveCredit = "Instruction_CannotRetrieveCredit";
                public const string Instruction_CannotRetriveDataFromServer = "Instruction_CannotRetriveDataFromServer";
                public const string Instruction_CannotSendFeedback = "Instruction_CannotSendFeedback";
                public const string Instruction_CannotSendTheMessage = "Instruction_CannotSendTheMessage";
                public const string Instruction_CannotSubmitEvaluation = "Instruction_CannotSubmitEvaluation";
                public const string Instruction_CanReviewOrGenerateQuiz = "Instruction_CanReviewOrGenerateQuiz";
                public const string Instruction_CanReviewQuestion = "Instruction_CanReviewQuestion";
                public const string Instruction_CanUseOtherAppWhileDownloadExam = "Instruction_CanUseOtherAppWhileDownloadExam";
                public const string Instruction_CompleteBeforeAccesingCourse = "Instruction_CompleteBeforeAccesingCourse";
                public const string Instruction_ConfirmResetExam = "Instruction_ConfirmResetExam";
                public const string Instruction_CongratulationYouCompletedActivity = "Instruction_CongratulationYouCompletedActivity";
                public const string Instruction_ConnectInternetToDownloadExam = "Instruction_ConnectInternetToDownloadExam";
                public const string Instruction_ConnectInternetToPurchaseExam = "Instruction_ConnectInternetToPurchaseExam";
                public const string Instruction_ConnectInternetToSubmitIncorrectAnswerResetRequest = "Instruction_ConnectInternetToSubmitIncorrectAnswerResetRequest";
                /// <summary>
                /// Shares its suffix with Word_ContactRegistration. The values differ only in the
                /// prefix, and C# string equality is ordinal and case-sensitive by default, so the
                /// two never compare equal.
                /// </summary>
                public const string Instruction_ContactRegistration = "Instruction_ContactRegistration";
                public const string Instruction_ContinueToFillEvaluation = "Instruction_ContinueToFillEvaluation";
                public const string Instruction_ContinueToViewLearningMaterials = "Instruction_ContinueToViewLearningMaterials";
                public const string Instruction_CouldNotGenerateExam = "Instruction_CouldNotGenerateExam";
                public const string Instruction_CouldNotGenereateActivity = "Instruction_CouldNotGenereateActivity";
                public const string Instruction_CouldNotSubmitCredit = "Instruction_CouldNotSubmitCredit";
                public const string Instruction_CouldNotSubmitExam = "Instruction_CouldNotSubmitExam";
                public const string Instruction_CouldNotVerifyCredential = "Instruction_CouldNotVerifyCredential";
                public const string Instruction_CourseHasNoContent = "Instruction_CourseHasNoContent";
                public const string Instruction_CoursesLocked = "Instruction_CoursesLocked";
                public const string Instruction_CoursesNoLongerBeAccessed = "Instruction_CoursesNoLongerBeAccessed";
                public const string Instruction_CoursesNotCompatible = "Instruction_CoursesNotCompatible";
                public const string Instruction_CoursesRequiresRegistrationOnExternalSite = "Instruction_CoursesRequiresRegistrationOnExternalSite";
                public const string Instruction_CreateNewQuiz = "Instruction_CreateNewQuiz";
                public const string Instruction_CreditAlreadySubmitted = "Instruction_CreditAlreadySubmitted";
                public const string Instruction_CreditRequestCannotSubmitted = "Instruction_CreditRequestCannotSubmitted";
                public const string Instruction_CreditRequestSubmitted = "Instruction_CreditRequestSubmitted";
                public const string Instruction_CreditWaiverSubmitted = "Instruction_CreditWaiverSubmitted";
                public const string Instruction_CycleThroughHints = "Instruction_CycleThroughHints";
                public const string Instruction_DeleteAssetExam = "Instruction_DeleteAssetExam";
                public const string Instruction_DeleteCourse = "Instruction_DeleteCourse";
                /// <summary>
                /// Pairs by suffix with Word_DeleteSuccessful. These are two separate values, and
                /// swapping one constant for the other still compiles but yields a different
                /// string.
                /// </summary>
                public const string Instruction_DeleteSuccessful = "Instruction_DeleteSuccessful";
                public const string Instruction_DidNotAnsweQuestionWithinTimeLimit = "Instruction_DidNotAnsweQuestionWithinTimeLimit";
                public const string Instruction_DidNotMeetExamSubmissionRequirement = "Instruction_DidNotMeetExamSubmissionRequirement";
                public const string Instruction_DiscardQuiz = "Instruction_DiscardQuiz";
                public const string Instruction_DiscardQuizName = "Instruction_DiscardQuizName";
                public const string Instruction_DocumentCannotBeOpened = "Instruction_DocumentCannotBeOpened";
                public const string Instruction_DontHaveAccessToAnyCourse = "Instruction_DontHaveAccessToAnyCourse";
                public const string Instruction_DownloadAndStreamMessage = "Instruction_DownloadAndStreamMessage";
                public const string Instruction_DownloadedAssetInformationText = "Instruction_DownloadedAssetInformationText";
                public const string Instruction_DownloadedExamCanTakenWithoutInternet = "Instruction_DownloadedExamCanTakenWithoutInternet";
                public const string Instruction_DownloadExamToContinue = "Instruction_DownloadExamToContinue";
                public const string Instruction_DownloadNotification = "Instruction_DownloadNotification";
                public const string Instruction_DownloadTimeLessThan = "Instruction_DownloadTimeLessThan";
                public const string Instruction_DownloadTimeRemainingInput = "Instruction_DownloadTimeRemainingInput";
                public const string Instruction_EnjoyThisApp = "Instruction_EnjoyThisApp";
                public const string Instruction_EnterValidNumber = "Instruction_EnterValidNumber";
                public const string Instruction_ErrorAccessingScreen = "Instruction_ErrorAccessingScreen";
                public const string Instruction_EvaluationPrompt = "Instruction_EvaluationPrompt";
                public const string Instruction_EvaluationPromptWithActivityName = "Instruction_EvaluationPromptWithActivityName";
                public const string Instruction_EvaluationRecordedClaimCreditNow = "Instruction_EvaluationRecordedClaimCreditNow";
                public const string Instruction_EvaluationRecordedClaimCreditNowOrLater = "Instruction_EvaluationRecordedClaimCreditNowOrLater";
                public const string Instruction_ExamAlreadyExpired = "Instruction_ExamAlreadyExpired";
                public const string Instruction_ExamAvailableNow = "Instruction_ExamAvailableNow";
                public const string Instruction_ExamAvailableOnLocalTime = "Instruction_ExamAvailableOnLocalTime";
                public const string Instruction_ExamCannotPurchaseAtThisMoment = "Instruction_ExamCannotPurchaseAtThisMoment";
                public const string Instruction_ExamHasBeenReset = "Instruction_ExamHasBeenReset";
                public const string Instruction_ExamHasBeenSuccessfullyReset = "Instruction_ExamHasBeenSuccessfullyReset";
                public const string Instruction_ExamModeConfirmation = "Instruction_ExamModeConfirmation";
                public const string Instruction_ExamModeExplanation = "Instruction_ExamModeExplanation";
                public const string Instruction_ExamNotYetAvailable = "Instruction_ExamNotYetAvailable";
                public const string Instruction_ExamPurchasePartOfRegistration = "Instruction_ExamPurchasePartOfRegistration";
                public const string Instruction_ExamTimedOut = "Instruction_ExamTimedOut";
                public const string Instruction_ExamToLargeToDownloadViaCellularConnection = "Instruction_ExamToLargeToDownloadViaCellularConnection";
                public const string Instruction_FailedThisExam = "Instruction_FailedThisExam";
                public const string Instruction_FailedToDownloadAsset = "Instruction_FailedToDownloadAsset";
                public const string Instruction_FailedToRetrieveDataResetApp = "Instruction_FailedToRetrieveDataResetApp";
                public const string Instruction_FailureInAuthenticating = "Instruction_FailureInAuthenticating";
                /// <summary>
                /// Pairs by suffix with Word_FeedbackSent, another case where only the group prefix
                /// tells the two values apart.
                /// </summary>
                public const string Instruction_FeedbackSent = "Instruction_FeedbackSent";
                public const string Instruction_FIleCannotOpenDueTechnicalIssue = "Instruction_FIleCannotOpenDueTechnicalIssue";
                public const string Instruction_FillQuizName = "Instruction_FillQuizName";
                public const string Instruction_FilterQuestionByTapFilterIcon = "Instruction_FilterQuestionByTapFilterIcon";
                public const string Instruction_FinishActivityViewOtherActivityFromHome = "Instruction_FinishActivityViewOtherActivityFromHome";
                public const string Instruction_FinishAnsweringAllQuestion = "Instruction_FinishAnsweringAllQuestion";
                public const string Instruction_FinishAnsweringAllQuestionReviewExam = "Instruction_FinishAnsweringAllQuestionReviewExam";
                public const string Instruction_FinishAnsweringAllQuestionSubmitExam = "Instruction_FinishAnsweringAllQuestionSubmitExam";
                public const string Instruction_IncompatibleFileDetected = "Instruction_IncompatibleFileDetected";
                /// <summary>
                /// The InGB and InMB constants are two unrelated values with nothing linking them
                /// here. Whichever one a caller passes is the only string it gets; the class does
                /// no unit selection.
                /// </summary>
                public const string Instruction_InsufficientStorageInGB = "Instruction_InsufficientStorageInGB";
                public const string Instruction_InsufficientStorageInMB = "Instruction_InsufficientStorageInMB";
                public const string Instruction_InternetConnectionIsRequired = "Instruction_InternetConnectionIsRequired";
                public const string Instruction_InternetConnectionIsRequiredForExamSubmission = "Instruction_InternetConnectionIsRequiredForExamSubmission";
                public const string Instruction_IsntAnyCourseMatchingTheFilter = "Instruction_IsntAnyCourseMatchingTheFilter";
                public const string Instruction_LearningModeConfirmation = "Instruction_LearningModeConfirmation";
                public const string Instruction_LearningModeExplanation = "Instruction_LearningModeExplanation";
                public const string Instruction_LocalNotificationActivityDownloaded = "Instruction_LocalNotificationActivityDownloaded";
                public const string Instruction_MaxQuizCount = "Instruction_MaxQuizCount";
                public const string Instruction_MaxQuizOpenCount = "Instruction_MaxQuizOpenCount";
                public const string Instruction_MeetingAccessibleBeforeStarts = "Instruction_MeetingAccessibleBeforeStarts";
                /// <summary>
                /// Two more GB/MB pairs follow, the MessageConfirmDownload pair and then the
                /// NeedMoreSpaceMessage pair. Each of the four has its own value.
                /// </summary>
                public const string Instruction_MessageConfirmDownloadInGB = "Instruction_MessageConfirmDownloadInGB";
                public const string Instruction_MessageConfirmDownloadInMB = "Instruction_MessageConfirmDownloadInMB";
                public const string Instruction_NeedMoreSpaceMessageInGB = "Instruction_NeedMoreSpaceMessageInGB";
                public const string Instruction_NeedMoreSpaceMessageInMB = "Instruction_NeedMoreSpaceMessageInMB";
                public const string Instruction_NewQuizCreated = "Instruction_NewQuizCreated";
                public const string Instruction_NoDownloadedItems = "Instruction_NoDownloadedItems";
                public const string Instruction_NoQuizAlert = "Instruction_NoQuizAlert";
                public const string Instruction_NotCompletedPurchase = "Instruction_NotCompletedPurchase";
                public const string Instruction_NotEligibleToReceiveCredit = "Instruction_NotEligibleToReceiveCredit";
                public const string Instruction_NotEnoughFreeSpace = "Instruction_NotEnoughFreeSpace";
                public const string Instruction_NotRegistered = "Instruction_NotRegistered";
                public const string Instruction_PleaseCompleteBeforeAccessingCourse = "Instruction_PleaseCompleteBeforeAccessingCourse";
                public const string Instruction_PleaseCompleteOneOrMoreBeforeAccessingCourse = "Instruction_PleaseCompleteOneOrMoreBeforeAccessingCourse";
                public const string Instruction_PleaseConnectInternetToLogin = "Instruction_PleaseConnectInternetToLogin";
                public const string Instruction_PleaseConnectInternetToReset = "Instruction_PleaseConnectInternetToReset";
                public const string Instruction_PleaseConnectInternetToStream = "Instruction_PleaseConnectInternetToStream";
                public const string Instruction_PleaseConnectInternetToSubmitEvaluation = "Instruction_PleaseConnectInternetToSubmitEvaluation";
                public const string Instruction_PleaseConnectInternetToSubmitExam = "Instruction_PleaseConnectInternetToSubmitExam";
                public const string Instruction_PleaseEnterAllRequiredInformation = "Instruction_PleaseEnterAllRequiredInformation";
                public const string Instruction_PleaseEnterFeedbackBeforeSubmitting = "Instruction_PleaseEnterFeedbackBeforeSubmitting";
                public const string Instruction_PleaseEnterYourCredential = "Instruction_PleaseEnterYourCredential";
                public const string Instruction_PleaseEnterYourMessage = "Instruction_PleaseEnterYourMessage";
                public const string Instruction_PleaseProceedToFillActivityEvaluation = "Instruction_PleaseProceedToFillActivityEvaluation";
                public const string Instruction_PleaseProceedToWorkOnYourPostExam = "Instruction_PleaseProceedToWorkOnYourPostExam";
                public const string Instruction_PleaseSelectQuestionIssueBeforeSubmitting = "Instruction_PleaseSelectQuestionIssueBeforeSubmitting";
                public const string Instruction_PleaseSelectQuizMode = "Instruction_PleaseSelectQuizMode";
                public const string Instruction_PopulationDataNotAvailable = "Instruction_PopulationDataNotAvailable";
                public const string Instruction_ProblemAccessingScreen = "Instruction_ProblemAccessingScreen";
                public const string Instruction_ProblemOnDownloading = "Instruction_ProblemOnDownloading";
                public const string Instruction_ProblemWhenDownloadingOnlineCourse = "Instruction_ProblemWhenDownloadingOnlineCourse";
                public const string Instruction_ProceedToNextPart = "Instruction_ProceedToNextPart";
                public const string Instruction_ProceedToNextSection = "Instruction_ProceedToNextSection";
                public const string Instruction_ProgressHasBeenReset = "Instruction_ProgressHasBeenReset";
                public const string Instruction_PurchaseNotSuccessful = "Instruction_PurchaseNotSuccessful";
                public const string Instruction_PurchaseRequired = "Instruction_PurchaseRequired";
                public const string Instruction_PurchaseSuccessful = "Instruction_PurchaseSuccessful";
                public const string Instruction_QuestionAvailableOn = "Instruction_QuestionAvailableOn";
                public const string Instruction_QuestionFeedbackDisplayAfterSubmitExam = "Instruction_QuestionFeedbackDisplayAfterSubmitExam";
                public const string Instruction_QuestionRemoved = "Instruction_QuestionRemoved";
                public const string Instruction_QuestionResponsesAndBookmarkSyncWithWeb = "Instruction_QuestionResponsesAndBookmarkSyncWithWeb";
                /// <summary>
                /// Four QuizTimeRemaining constants with four distinct values. Picking among days,
                /// hours, minutes or minutes-and-seconds is up to the caller.
                /// </summary>
                public const string Instruction_QuizTimeRemainingInDays = "Instruction_QuizTimeRemainingInDays";
                public const string Instruction_QuizTimeRemainingInHours = "Instruction_QuizTimeRemainingInHours";
                public const string Instruction_QuizTimeRemainingInMinutes = "Instruction_QuizTimeRemainingInMinutes";
                public const string Instruction_QuizTimeRemainingInMinutesAndSeconds = "Instruction_QuizTimeRemainingInMinutesAndSeconds";
                public const string Instruction_QuizTimerExpired = "Instruction_QuizTimerExpired";
                public const string Instruction_QuizTitle = "Instruction_QuizTitle";
                public const string Instruction_RedirectExternalURLPurchaseMessage = "Instruction_RedirectExternalURLPurchaseMessage";
                public const string Instruction_RequestReset = "Instruction_RequestReset";
                public const string Instruction_ResetAnswer = "Instruction_ResetAnswer";
                public const string Instruction_ResetIncorrectAnswer = "Instruction_ResetIncorrectAnswer";
                public const string Instruction_ResetIncorrectAnswerRequestNotSent = "Instruction_ResetIncorrectAnswerRequestNotSent";
                public const string Instruction_ResetRequestSubmitted = "Instruction_ResetRequestSubmitted";
                public const string Instruction_ResponseSuccessfullyRecorded = "Instruction_ResponseSuccessfullyRecorded";
                public const string Instruction_RetakeQuizName = "Instruction_RetakeQuizName";
                public const string Instruction_ReviewOurApp = "Instruction_ReviewOurApp";
                /// <summary>
                /// Same suffix as Word_Search; the values are "Instruction_Search" and
                /// "Word_Search", which never match each other.
                /// </summary>
                public const string Instruction_Search = "Instruction_Search";
                public const string Instruction_SeeYourPerformance = "Instruction_SeeYourPerformance";
                public const string Instruction_SelectAnswerBeforeContinue = "Instruction_SelectAnswerBeforeContinue";
                public const string Instruction_SelectQuizCategory = "Instruction_SelectQuizCategory";
                public const string Instruction_SelectQuizMode = "Instruction_SelectQuizMode";
                public const string Instruction_SelectQuizTime = "Instruction_SelectQuizTime";
                public const string Instruction_SelectQuizTimeInput = "Instruction_SelectQuizTimeInput";
                public const string Instruction_SelectTimeLimit = "Instruction_SelectTimeLimit";
                public const string Instruction_SpecifyCategory = "Instruction_SpecifyCategory";
                public const string Instruction_StartingTimedExam = "Instruction_StartingTimedExam";
                /// <summary>
                /// Another GB/MB pair; each constant yields only its own string.
                /// </summary>
                public const string Instruction_StreamMessageInGB = "Instruction_StreamMessageInGB";
                public const string Instruction_StreamMessageInMB = "Instruction_StreamMessageInMB";
                public const string Instruction_SubmissionInstruction = "Instruction_SubmissionInstruction";
                public const string Instruction_SubmitExamWhenDoneReviewing = "Instruction_SubmitExamWhenDoneReviewing";
                public const string Instruction_TapOnImageQuestionToInteractWithIt = "Instruction_TapOnImageQuestionToInteractWithIt";
                public const string Instruction_TheCorrectAnswerWrong = "Instruction_TheCorrectAnswerWrong";
                public const string Instruction_TheMeetingHasEnded = "Instruction_TheMeetingHasEnded";
                public const string Instruction_TheQuestionConfusing = "Instruction_TheQuestionConfusing";
                public const string Instruction_TheQuestionDuplicateAnswerOption = "Instruction_TheQuestionDuplicateAnswerOption";
                public const string Instruction_TheQuestionHasMissingImage = "Instruction_TheQuestionHasMissingImage";
                public const string Instruction_ThereNoActivityThatSupportThisFile = "Instruction_ThereNoActivityThatSupportThisFile";
                public const string Instruction_TheSyncProcessCannotBeCompleted = "Instruction_TheSyncProcessCannotBeCompleted";
                public const string Instruction_TheUploadCannotBeCompleted = "Instruction_TheUploadCannotBeCompleted";
                public const string Instruction_ThisExamCannotBeReviewed = "Instruction_ThisExamCannotBeReviewed";
                public const string Instruction_TopicProgress = "Instruction_TopicProgress";
                public const string Instruction_UnableProcessReset = "Instruction_UnableProcessReset";
                public const string Instruction_UnableToRetrieve = "Instruction_UnableToRetrieve";
                public const string Instruction_UnableToRetrievePopulationData = "Instruction_UnableToRetrievePopulationData";
                public const string Instruction_UpgradeApp = "Instruction_UpgradeApp";
                public const string Instruction_UserExamNotHaveMainSystem = "Instruction_UserExamNotHaveMainSystem";
                public const string Instruction_VersionNotSupported = "Instruction_VersionNotSupported";
                public const string Instruction_WaiveCredit = "Instruction_WaiveCredit";
                public const string Instruction_WeWelcomeYourComments = "Instruction_WeWelcomeYourComments";
                public const string Instruction_YouDontHaveEnoughFreeSpace = "Instruction_YouDontHaveEnoughFreeSpace";
                public const string Instruction_YourMessageHasBeenSent = "Instruction_YourMessageHasBeenSent";
                public const string Instruction_ZipCannotDownloadedOnMobileDevice = "Instruction_ZipCannotDownloadedOnMobileDevice";

                /// <summary>
                /// Word_ group, the largest of the three. The prefix rule still holds: every value
                /// starts with "Word_" followed by the rest of the identifier exactly as written.
                /// </summary>
                public const string Word_About = "Word_About";
                public const string Word_AcceptAndContinue = "Word_AcceptAndContinue";
                public const string Word_AccessLocked = "Word_AccessLocked";
                public const string Word_AccessMeeting = "Word_AccessMeeting";
                public const string Word_AccessRestricted = "Word_AccessRestricted";
                public const string Word_Activity = "Word_Activity";
                public const string Word_ActivityCompleted = "Word_ActivityCompleted";
                public const string Word_ActivityData = "Word_ActivityData";
                public const string Word_ActivityStarted = "Word_ActivityStarted";
                public const string Word_ActivityStatisticAssignments = "Word_ActivityStatisticAssignments";
                public const string Word_ActivityStatisticModules = "Word_ActivityStatisticModules";
                public const string Word_ActivityStatisticQuestion = "Word_ActivityStatisticQuestion";
                public const string Word_Agree = "Word_Agree";
                public const string Word_AlaCarte = "Word_AlaCarte";
                public const string Word_Alert = "Word_Alert";
                public const string Word_All = "Word_All";
                public const string Word_AllCategorySelected = "Word_AllCategorySelected";
                public const string Word_AllCourses = "Word_AllCourses";
                /// <summary>
                /// Word_AllQuestion and Word_AllQuestions differ only by a trailing "s". Under
                /// default ordinal comparison, "Word_AllQuestion" and "Word_AllQuestions" are
                /// different strings, so the constant a caller chooses decides which one it gets.
                /// </summary>
                public const string Word_AllQuestion = "Word_AllQuestion";
                public const string Word_AllQuestions = "Word_AllQuestions";
                public const string Word_AllQuestionsAnswered = "Word_AllQuestionsAnswered";
                public const string Word_AlreadySubmitted = "Word_AlreadySubmitted";
                public const string Word_Answered = "Word_Answered";
                public const string Word_AnsweredQuestion = "Word_AnsweredQuestion";
                public const string Word_Approved = "Word_Approved";
                public const string Word_Assessment = "Word_Assessment";
                public const string Word_AssessmentCompleted = "Word_AssessmentCompleted";
                public const string Word_AssessmentExam = "Word_AssessmentExam";
                public const string Word_AssetCountContentType = "Word_AssetCountContentType";
                public const string Word_Assignment = "Word_Assignment";
                public const string Word_AssignmentAudio = "Word_AssignmentAudio";
                public const string Word_AssignmentCompleted = "Word_AssignmentCompleted";
                public const string Word_AssignmentFailedScore = "Word_AssignmentFailedScore";
                public const string Word_AssignmentPassScore = "Word_AssignmentPassScore";
                public const string Word_AssignmentRedoRequested = "Word_AssignmentRedoRequested";
                public const string Word_Attended = "Word_Attended";
                public const string Word_Authenticating = "Word_Authenticating";
                public const string Word_AvaiabilityReason = "Word_AvaiabilityReason";
                public const string Word_AvailabilityDate = "Word_AvailabilityDate";
                public const string Word_Back = "Word_Back";
                public const string Word_BonusContent = "Word_BonusContent";
                public const string Word_BonusContentCompleted = "Word_BonusContentCompleted";
                public const string Word_Bookmark = "Word_Bookmark";
                public const string Word_BookmarkAdded = "Word_BookmarkAdded";
                public const string Word_Bookmarked = "Word_Bookmarked";
                public const string Word_BookmarkedQuestion = "Word_BookmarkedQuestion";
                public const string Word_BookmarkRemoved = "Word_BookmarkRemoved";
                public const string Word_Bookmarks = "Word_Bookmarks";
                public const string Word_Browse = "Word_Browse";
                public const string Word_Calculating = "Word_Calculating";
                public const string Word_CalculatingTimeRemaining = "Word_CalculatingTimeRemaining";
                public const string Word_Cancelled = "Word_Cancelled";
                public const string Word_CancelPurchase = "Word_CancelPurchase";
                public const string Word_CannotContactServerToDownloadExam = "Word_CannotContactServerToDownloadExam";
                public const string Word_CannotFindVideo = "Word_CannotFindVideo";
                public const string Word_CannotOpenFile = "Word_CannotOpenFile";
                public const string Word_CannotRetrieveClassData = "Word_CannotRetrieveClassData";
                public const string Word_CannotRetrieveCredit = "Word_CannotRetrieveCredit";
                public const string Word_CannotRetriveDataFromServer = "Word_CannotRetriveDataFromServer";
                public const string Word_CannotRetriveDataFromServerTryAgain = "Word_CannotRetriveDataFromServerTryAgain";
                public const string Word_CannotSubmitExam = "Word_CannotSubmitExam";
                public const string Word_Categories = "Word_Categories";
                public const string Word_CategorySelectedCount = "Word_CategorySelectedCount";
                public const string Word_ChangeLanguage = "Word_ChangeLanguage";
                public const string Word_CheckAnswer = "Word_CheckAnswer";
                public const string Word_ChooseQuizMode = "Word_ChooseQuizMode";
                public const string Word_Claim = "Word_Claim";
                public const string Word_ClaimCredit = "Word_ClaimCredit";
                public const string Word_Claimed = "Word_Claimed";
                public const string Word_ClassAverage = "Word_ClassAverage";
                public const string Word_ClassScore = "Word_ClassScore";
                public const string Word_Close = "Word_Close";
                public const string Word_Completed = "Word_Completed";
                public const string Word_Completing = "Word_Completing";
                public const string Word_CompletionAllOf = "Word_CompletionAllOf";
                public const string Word_CompletionOneOf = "Word_CompletionOneOf";
                public const string Word_ConfirmDownload = "Word_ConfirmDownload";
                public const string Word_ConfirmReset = "Word_ConfirmReset";
                public const string Word_ConfirmStream = "Word_ConfirmStream";
                public const string Word_ConnectionRequired = "Word_ConnectionRequired";
                public const string Word_ContactRegistration = "Word_ContactRegistration";
                public const string Word_ContactUs = "Word_ContactUs";
                public const string Word_Content = "Word_Content";
                public const string Word_Continue = "Word_Continue";
                public const string Word_Correct = "Word_Correct";
                public const string Word_CorrectAnswers = "Word_CorrectAnswers";
                public const string Word_CorrectAnswerWrong = "Word_CorrectAnswerWrong";
                public const string Word_CorrectlyAnswerQuestion = "Word_CorrectlyAnswerQuestion";
                public const string Word_CountMins = "Word_CountMins";
                public const string Word_Course = "Word_Course";
                public const string Word_CourseAlreadyExpired = "Word_CourseAlreadyExpired";
                public const string Word_CourseAlreadyExpiredOn = "Word_CourseAlreadyExpiredOn";
                public const string Word_CourseCompleted = "Word_CourseCompleted";
                public const string Word_CourseLocked = "Word_CourseLocked";
                public const string Word_CourseModules = "Word_CourseModules";
                public const string Word_Courses = "Word_Courses";
                public const string Word_CoursesNotCompatible = "Word_CoursesNotCompatible";
                public const string Word_Create = "Word_Create";
                public const string Word_CreateAccount = "Word_CreateAccount";
                public const string Word_CreateNewQuiz = "Word_CreateNewQuiz";
                public const string Word_CreateQuizName = "Word_CreateQuizName";
                public const string Word_CredentialRequired = "Word_CredentialRequired";
                public const string Word_Credit = "Word_Credit";
                public const string Word_CreditInfo = "Word_CreditInfo";
                public const string Word_CreditRetrievalFailed = "Word_CreditRetrievalFailed";
                public const string Word_CreditSubmissionFailed = "Word_CreditSubmissionFailed";
                public const string Word_CreditSubmitted = "Word_CreditSubmitted";
                public const string Word_Day = "Word_Day";
                public const string Word_Delete = "Word_Delete";
                public const string Word_DeleteConfirmation = "Word_DeleteConfirmation";
                public const string Word_DeleteSuccessful = "Word_DeleteSuccessful";
                public const string Word_Description = "Word_Description";
                public const string Word_Details = "Word_Details";
                public const string Word_DeviceID = "Word_DeviceID";
                public const string Word_DiscardQuiz = "Word_DiscardQuiz";
                public const string Word_DiscardQuizName = "Word_DiscardQuizName";
                public const string Word_Disclosure = "Word_Disclosure";
                public const string Word_Done = "Word_Done";
                public const string Word_DontRemindMe = "Word_DontRemindMe";
                public const string Word_Download = "Word_Download";
                public const string Word_DownloadCourse = "Word_DownloadCourse";
                public const string Word_DownloadExam = "Word_DownloadExam";
                public const string Word_DownloadExamInput = "Word_DownloadExamInput";
                public const string Word_DownloadFailed = "Word_DownloadFailed";
                public const string Word_Downloading = "Word_Downloading";
                public const string Word_DownloadingContent = "Word_DownloadingContent";
                public const string Word_DownloadingExam = "Word_DownloadingExam";
                public const string Word_DownloadingProcess = "Word_DownloadingProcess";
                public const string Word_DownloadOption = "Word_DownloadOption";
                public const string Word_DownloadQueued = "Word_DownloadQueued";
                /// <summary>
                /// DownloadSizeInGB and DownloadSizeInMB are separate values, like the other GB/MB
                /// pairs in this class.
                /// </summary>
                public const string Word_DownloadSizeInGB = "Word_DownloadSizeInGB";
                public const string Word_DownloadSizeInMB = "Word_DownloadSizeInMB";
                public const string Word_Easiest = "Word_Easiest";
                public const string Word_EncryptingPersonalInformation = "Word_EncryptingPersonalInformation";
                public const string Word_EncryptingUserData = "Word_EncryptingUserData";
                public const string Word_EnterDataFieldName = "Word_EnterDataFieldName";
                public const string Word_EnterFeedback = "Word_EnterFeedback";
                public const string Word_EstablishingSynchronizationPoints = "Word_EstablishingSynchronizationPoints";
                public const string Word_Evaluation = "Word_Evaluation";
                public const string Word_EvaluationCompleted = "Word_EvaluationCompleted";
                public const string Word_EvaluationSubmitted = "Word_EvaluationSubmitted";
                public const string Word_Event = "Word_Event";
                public const string Word_Exam = "Word_Exam";
                public const string Word_ExamAvailableNow = "Word_ExamAvailableNow";
                public const string Word_ExamCompleted = "Word_ExamCompleted";
                public const string Word_ExamDescription = "Word_ExamDescription";
                public const string Word_ExamEndDate = "Word_ExamEndDate";
                public const string Word_ExamEndDateInLocalTime = "Word_ExamEndDateInLocalTime";
                public const string Word_ExamExpired = "Word_ExamExpired";
                public const string Word_ExamFailed = "Word_ExamFailed";
                public const string Word_Examination = "Word_Examination";
                public const string Word_ExaminationMode = "Word_ExaminationMode";
                public const string Word_ExamMode = "Word_ExamMode";
                public const string Word_ExamSubmission = "Word_ExamSubmission";
                public const string Word_ExamSubmissionFailed = "Word_ExamSubmissionFailed";
                public const string Word_ExamSubmissionSuccessful = "Word_ExamSubmissionSuccessful";
                public const string Word_ExamTimedOut = "Word_ExamTimedOut";
                public const string Word_ExamUnavailable = "Word_ExamUnavailable";
                public const string Word_Expired = "Word_Expired";
                public const string Word_ExtractZip = "Word_ExtractZip";
                public const string Word_Failed = "Word_Failed";
                public const string Word_FailedToRetrieveData = "Word_FailedToRetrieveData";
                public const string Word_Favorites = "Word_Favorites";
                public const string Word_Featured = "Word_Featured";
                public const string Word_Feedback = "Word_Feedback";
                public const string Word_FeedbackRequired = "Word_FeedbackRequired";
                public const string Word_FeedbackSent = "Word_FeedbackSent";
                public const string Word_FetchingPopulationData = "Word_FetchingPopulationData";
                public const string Word_FieldRequired = "Word_FieldRequired";
                public const string Word_Figure = "Word_Figure";
                public const string Word_Filter = "Word_Filter";
                public const string Word_FilterAllCourseCount = "Word_FilterAllCourseCount";
                public const string Word_FilterCourseCount = "Word_FilterCourseCount";
                public const string Word_FinalizingUserExperience = "Word_FinalizingUserExperience";
                public const string Word_Finished = "Word_Finished";
                public const string Word_FinishedMinutes = "Word_FinishedMinutes";
                public const string Word_ForgotPassword = "Word_ForgotPassword";
                public const string Word_Free = "Word_Free";
                public const string Word_Generate = "Word_Generate";
                public const string Word_GetStarted = "Word_GetStarted";
                public const string Word_GoodToGo = "Word_GoodToGo";
                public const string Word_GotIt = "Word_GotIt";
                public const string Word_GrantingAccess = "Word_GrantingAccess";
                public const string Word_Hardest = "Word_Hardest";
                public const string Word_Home = "Word_Home";
                public const string Word_Hour = "Word_Hour";
                public const string Word_IncompatibleFileDetected = "Word_IncompatibleFileDetected";
                public const string Word_IncompleteEvaluation = "Word_IncompleteEvaluation";
                public const string Word_InCorrectlyAnswerQuestion = "Word_InCorrectlyAnswerQuestion";
                public const string Word_Information = "Word_Information";
                public const string Word_InProgress = "Word_InProgress";
                public const string Word_InsufficientFreeSpace = "Word_InsufficientFreeSpace";
                public const string Word_InsufficientStorage = "Word_InsufficientStorage";
                public const string Word_IntroductionVideo = "Word_IntroductionVideo";
                public const string Word_InvalidInput = "Word_InvalidInput";
                public const string Word_InWaitlist = "Word_InWaitlist";
                public const string Word_ItemCountRemaining = "Word_ItemCountRemaining";
                public const string Word_KeepMeLoggedIn = "Word_KeepMeLoggedIn";
                public const string Word_Larger = "Word_Larger";
                public const string Word_Largest = "Word_Largest";
                public const string Word_LastVisitedFirst = "Word_LastVisitedFirst";
                public const string Word_Later = "Word_Later";
                public const string Word_Learning = "Word_Learning";
                /// <summary>
                /// Three LearningActivitySize constants (InGB, InMB, LessThanOneMB) with three
                /// distinct values. Nothing here chooses among them.
                /// </summary>
                public const string Word_LearningActivitySizeInGB = "Word_LearningActivitySizeInGB";
                public const string Word_LearningActivitySizeInMB = "Word_LearningActivitySizeInMB";
                public const string Word_LearningActivitySizeLessThanOneMB = "Word_LearningActivitySizeLessThanOneMB";
                public const string Word_LearningCompleted = "Word_LearningCompleted";
                public const string Word_LearningContentCompleted = "Word_LearningContentCompleted";
                public const string Word_LearningMode = "Word_LearningMode";
                public const string Word_LeaveTheApp = "Word_LeaveTheApp";
                public const string Word_LegalInfo = "Word_LegalInfo";
                public const string Word_Listened = "Word_Listened";
                public const string Word_ListenedCompleted = "Word_ListenedCompleted";
                public const string Word_ListenedProgress = "Word_ListenedProgress";
                public const string Word_Loading = "Word_Loading";
                public const string Word_LoadingContent = "Word_LoadingContent";
                public const string Word_LoadingCourse = "Word_LoadingCourse";
                public const string Word_LoadingData = "Word_LoadingData";
                public const string Word_LoadingExam = "Word_LoadingExam";
                public const string Word_Locked = "Word_Locked";
                public const string Word_Login = "Word_Login";
                public const string Word_LoginFailed = "Word_LoginFailed";
                public const string Word_LoginName = "Word_LoginName";
                public const string Word_LogOff = "Word_LogOff";
                public const string Word_ManageDownloads = "Word_ManageDownloads";
                public const string Word_MarkAsCompleted = "Word_MarkAsCompleted";
                public const string Word_MaxCreditInput = "Word_MaxCreditInput";
                public const string Word_MaxPracticeLimit = "Word_MaxPracticeLimit";
                public const string Word_MessageCenter = "Word_MessageCenter";
                public const string Word_MessageRequired = "Word_MessageRequired";
                public const string Word_MessageSent = "Word_MessageSent";
                public const string Word_Mins = "Word_Mins";
                public const string Word_Minute = "Word_Minute";
                public const string Word_MinutesRemaining = "Word_MinutesRemaining";
                public const string Word_More = "Word_More";
                public const string Word_MyCourses = "Word_MyCourses";
                public const string Word_MyExams = "Word_MyExams";
                public const string Word_Name = "Word_Name";
                public const string Word_NameAlreadyUsed = "Word_NameAlreadyUsed";
                public const string Word_NavigateError = "Word_NavigateError";
                public const string Word_NeedMoreSpace = "Word_NeedMoreSpace";
                public const string Word_NewestFirst = "Word_NewestFirst";
                public const string Word_NewExam = "Word_NewExam";
                public const string Word_NewMessage = "Word_NewMessage";
                public const string Word_NoAssetFound = "Word_NoAssetFound";
                public const string Word_NoBookmark = "Word_NoBookmark";
                public const string Word_NoCaption = "Word_NoCaption";
                public const string Word_NoCommentaryAvailable = "Word_NoCommentaryAvailable";
                public const string Word_NoConnection = "Word_NoConnection";
                public const string Word_NoContent = "Word_NoContent";
                public const string Word_NoCourseFound = "Word_NoCourseFound";
                /// <summary>
                /// Word_NoCredit and Word_NoCredits differ by one letter, and each holds its own
                /// distinct value.
                /// </summary>
                public const string Word_NoCredit = "Word_NoCredit";
                public const string Word_NoCredits = "Word_NoCredits";
                public const string Word_NoMainSystemID = "Word_NoMainSystemID";
                public const string Word_NoMessageFound = "Word_NoMessageFound";
                public const string Word_NoMicrophoneAccess = "Word_NoMicrophoneAccess";
                public const string Word_NoName = "Word_NoName";
                /// <summary>
                /// Word_NoQuestion and Word_NoQuestions are two values differing only by the final
                /// "s".
                /// </summary>
                public const string Word_NoQuestion = "Word_NoQuestion";
                public const string Word_NoQuestions = "Word_NoQuestions";
                public const string Word_NoReferencesAvailable = "Word_NoReferencesAvailable";
                public const string Word_NoRemediatonAvailable = "Word_NoRemediatonAvailable";
                public const string Word_NoResponse = "Word_NoResponse";
                public const string Word_Normal = "Word_Normal";
                public const string Word_NotAvailable = "Word_NotAvailable";
                public const string Word_NotCompleted = "Word_NotCompleted";
                public const string Word_NotDownloaded = "Word_NotDownloaded";
                public const string Word_Note = "Word_Note";
                public const string Word_NotEligible = "Word_NotEligible";
                public const string Word_Notification = "Word_Notification";
                public const string Word_NoTimeLimit = "Word_NoTimeLimit";
                public const string Word_NotPaid = "Word_NotPaid";
                public const string Word_NotRegistered = "Word_NotRegistered";
                public const string Word_NotReleased = "Word_NotReleased";
                public const string Word_NotScored = "Word_NotScored";
                public const string Word_NotStarted = "Word_NotStarted";
                public const string Word_NumberOfQuestion = "Word_NumberOfQuestion";
                public const string Word_OlderFirst = "Word_OlderFirst";
                public const string Word_OneQuestion = "Word_OneQuestion";
                public const string Word_OneQuestionRemaining = "Word_OneQuestionRemaining";
                public const string Word_OnlineMeeting = "Word_OnlineMeeting";
                public const string Word_Oops = "Word_Oops";
                public const string Word_OpenBrowser = "Word_OpenBrowser";
                public const string Word_Optional = "Word_Optional";
                public const string Word_OptionLetter = "Word_OptionLetter";
                public const string Word_OR = "Word_OR";
                /// <summary>
                /// Word_Other and Word_Others are distinct strings that differ by a trailing "s".
                /// </summary>
                public const string Word_Other = "Word_Other";
                public const string Word_Others = "Word_Others";
                public const string Word_OthersFeedback = "Word_OthersFeedback";
                public const string Word_Overall = "Word_Overall";
                public const string Word_Overview = "Word_Overview";
                public const string Word_ParticipantScore = "Word_ParticipantScore";
                public const string Word_ParticipatStatistic = "Word_ParticipatStatistic";
                public const string Word_Password = "Word_Password";
                public const string Word_PendingAssignmentReview = "Word_PendingAssignmentReview";
                public const string Word_PendingReview = "Word_PendingReview";
                public const string Word_PinchToChangeTextSize = "Word_PinchToChangeTextSize";
                public const string Word_Playing = "Word_Playing";
                public const string Word_PleaseConnectToInternet = "Word_PleaseConnectToInternet";
                public const string Word_PleaseConnectToInternetToDownload = "Word_PleaseConnectToInternetToDownload";
                public const string Word_PleaseWait = "Word_PleaseWait";
                public const string Word_PostExamCompleted = "Word_PostExamCompleted";
                public const string Word_PostTest = "Word_PostTest";
                public const string Word_PreExamCompleted = "Word_PreExamCompleted";
                public const string Word_PreparingContent = "Word_PreparingContent";
                public const string Word_Prerequisite = "Word_Prerequisite";
                public const string Word_PreTest = "Word_PreTest";
                public const string Word_PrivacyPolicy = "Word_PrivacyPolicy";
                public const string Word_Proceed = "Word_Proceed";
                public const string Word_ProgressReset = "Word_ProgressReset";
                public const string Word_PullToSync = "Word_PullToSync";
                public const string Word_Purchase = "Word_Purchase";
                public const string Word_PurchaseCourse = "Word_PurchaseCourse";
                public const string Word_PurchaseFailed = "Word_PurchaseFailed";
                /// <summary>
                /// PurchaseFromQUANOVAN and PurchaseFromProvider are two distinct keys.
                /// </summary>
                public const string Word_PurchaseFromQUANOVAN = "Word_PurchaseFromQUANOVAN";
                public const string Word_PurchaseFromProvider = "Word_PurchaseFromProvider";
                public const string Word_PurchaseRequired = "Word_PurchaseRequired";
                public const string Word_PurchaseSuccessful = "Word_PurchaseSuccessful";
                public const string Word_PushingLogs = "Word_PushingLogs";
                public const string Word_QuestionAnswered = "Word_QuestionAnswered";
                public const string Word_QuestionAnsweredCount = "Word_QuestionAnsweredCount";
                public const string Word_QuestionAvailable = "Word_QuestionAvailable";
                public const string Word_QuestionCorrectCount = "Word_QuestionCorrectCount";
                public const string Word_QuestionCount = "Word_QuestionCount";
                public const string Word_QuestionCountInput = "Word_QuestionCountInput";
                public const string Word_QuestionCountNewLinesInput = "Word_QuestionCountNewLinesInput";
                public const string Word_QuestionDifficulities = "Word_QuestionDifficulities";
                public const string Word_QuestionHasDuplicatedAnswerOption = "Word_QuestionHasDuplicatedAnswerOption";
                public const string Word_QuestionHasMissingImage = "Word_QuestionHasMissingImage";
                public const string Word_QuestionIsConfusing = "Word_QuestionIsConfusing";
                public const string Word_QuestionIssue = "Word_QuestionIssue";
                public const string Word_Questions = "Word_Questions";
                public const string Word_QuestionsCount = "Word_QuestionsCount";
                public const string Word_QuestionsCountNewLines = "Word_QuestionsCountNewLines";
                public const string Word_QuestionSeriesCount = "Word_QuestionSeriesCount";
                public const string Word_QuestionsRemaining = "Word_QuestionsRemaining";
                public const string Word_QuestionType = "Word_QuestionType";
                public const string Word_QuestionWithNotes = "Word_QuestionWithNotes";
                public const string Word_QuizComplete = "Word_QuizComplete";
                public const string Word_QuizMode = "Word_QuizMode";
                public const string Word_QuizModeInput = "Word_QuizModeInput";
                public const string Word_QuizName = "Word_QuizName";
                public const string Word_QuizTimeInHours = "Word_QuizTimeInHours";
                public const string Word_QuizTimeInMinutes = "Word_QuizTimeInMinutes";
                public const string Word_Random = "Word_Random";
                public const string Word_ReadyForPurchase = "Word_ReadyForPurchase";
                public const string Word_ReadyToRecord = "Word_ReadyToRecord";
                public const string Word_ReadyToSubmit = "Word_ReadyToSubmit";
                public const string Word_Recent = "Word_Recent";
                public const string Word_Recommended = "Word_Recommended";
                public const string Word_RecordedWithMinutesSecond = "Word_RecordedWithMinutesSecond";
                public const string Word_Recording = "Word_Recording";
                public const string Word_RecoverPassword = "Word_RecoverPassword";
                public const string Word_Refrence = "Word_Refrence";
                public const string Word_Refresh = "Word_Refresh";
                public const string Word_Registered = "Word_Registered";
                public const string Word_RemindMeLater = "Word_RemindMeLater";
                public const string Word_RequestAnswerReset = "Word_RequestAnswerReset";
                public const string Word_RequestNotSent = "Word_RequestNotSent";
                public const string Word_RequestRejected = "Word_RequestRejected";
                public const string Word_RequestSubmitted = "Word_RequestSubmitted";
                public const string Word_RequestSuccessful = "Word_RequestSuccessful";
                public const string Word_RequiredInfo = "Word_RequiredInfo";
                public const string Word_RequiredTime = "Word_RequiredTime";
                public const string Word_Reset = "Word_Reset";
                public const string Word_ResetAnswers = "Word_ResetAnswers";
                public const string Word_ResetApp = "Word_ResetApp";
                public const string Word_ResetFailed = "Word_ResetFailed";
                public const string Word_ResetIncorrectAnswers = "Word_ResetIncorrectAnswers";
                public const string Word_ResetSuccessful = "Word_ResetSuccessful";
                public const string Word_ResettingExam = "Word_ResettingExam";
                public const string Word_ResponseSuccessfullyRecorded = "Word_ResponseSuccessfullyRecorded";
                public const string Word_Retake = "Word_Retake";
                public const string Word_RetakeQuizName = "Word_RetakeQuizName";
                public const string Word_RetrievingCreditInformation = "Word_RetrievingCreditInformation";
                public const string Word_RetrievingLatestCatalog = "Word_RetrievingLatestCatalog";
                public const string Word_RetrievingLatestData = "Word_RetrievingLatestData";
                public const string Word_RetrievingProgressSynchronization = "Word_RetrievingProgressSynchronization";
                public const string Word_RetrievingSetupData = "Word_RetrievingSetupData";
                public const string Word_Retry = "Word_Retry";
                public const string Word_Review = "Word_Review";
                public const string Word_ReviewAndGenerate = "Word_ReviewAndGenerate";
                public const string Word_ReviewApp = "Word_ReviewApp";
                public const string Word_RightAnswers = "Word_RightAnswers";
                public const string Word_Score = "Word_Score";
                public const string Word_ScoreRequirement = "Word_ScoreRequirement";
                public const string Word_Search = "Word_Search";
                public const string Word_SearchAsset = "Word_SearchAsset";
                public const string Word_SecuringCommunicationChannel = "Word_SecuringCommunicationChannel";
                public const string Word_SelectedCategoryQuestion = "Word_SelectedCategoryQuestion";
                public const string Word_SelectedQuestionAndRankType = "Word_SelectedQuestionAndRankType";
                /// <summary>
                /// Word_SelectedQuizTimeInMinute and Word_SelectedQuizTimeInMinutes differ only by
                /// the final letter, so they are two separate values.
                /// </summary>
                public const string Word_SelectedQuizTimeInMinute = "Word_SelectedQuizTimeInMinute";
                public const string Word_SelectedQuizTimeInMinutes = "Word_SelectedQuizTimeInMinutes";
                public const string Word_SelectionRequired = "Word_SelectionRequired";
                public const string Word_SelectLanguage = "Word_SelectLanguage";
                public const string Word_SendingFailed = "Word_SendingFailed";
                public const string Word_SendingFeedback = "Word_SendingFeedback";
                public const string Word_SendingRequest = "Word_SendingRequest";
                public const string Word_ServiceUnavaiable = "Word_ServiceUnavaiable";
                public const string Word_SetTimeLimit = "Word_SetTimeLimit";
                public const string Word_SetTimerOption = "Word_SetTimerOption";
                public const string Word_Settings = "Word_Settings";
                public const string Word_SettingView = "Word_SettingView";
                public const string Word_Sort = "Word_Sort";
                public const string Word_SortBy = "Word_SortBy";
                public const string Word_SpecifyQuestion = "Word_SpecifyQuestion";
                public const string Word_SpecifyQuestionNumber = "Word_SpecifyQuestionNumber";
                public const string Word_SpecifyQuestionType = "Word_SpecifyQuestionType";
                public const string Word_SpendTimeInAllOf = "Word_SpendTimeInAllOf";
                public const string Word_SpendTimeInOneOf = "Word_SpendTimeInOneOf";
                public const string Word_Spent = "Word_Spent";
                public const string Word_Start = "Word_Start";
                public const string Word_Started = "Word_Started";
                public const string Word_StartedExamInDate = "Word_StartedExamInDate";
                public const string Word_StartedExamInLocalTimezone = "Word_StartedExamInLocalTimezone";
                public const string Word_StartExaminationMode = "Word_StartExaminationMode";
                public const string Word_Starting = "Word_Starting";
                public const string Word_StartingExam = "Word_StartingExam";
                public const string Word_StartLearningMode = "Word_StartLearningMode";
                public const string Word_StatusAvailableAfterExamStarted = "Word_StatusAvailableAfterExamStarted";
                public const string Word_StatusAvailableAfterPurchase = "Word_StatusAvailableAfterPurchase";
                public const string Word_Stream = "Word_Stream";
                public const string Word_StreamFailed = "Word_StreamFailed";
                public const string Word_StudyMode = "Word_StudyMode";
                public const string Word_Submission = "Word_Submission";
                public const string Word_SubmissionFailed = "Word_SubmissionFailed";
                public const string Word_SubmissionFailure = "Word_SubmissionFailure";
                public const string Word_Submit = "Word_Submit";
                public const string Word_SubmitExam = "Word_SubmitExam";
                public const string Word_SubmitExamType = "Word_SubmitExamType";
                public const string Word_Submitted = "Word_Submitted";
                public const string Word_SubmittingCredits = "Word_SubmittingCredits";
                public const string Word_SubmittingEvaluation = "Word_SubmittingEvaluation";
                public const string Word_SubmittingExam = "Word_SubmittingExam";
                public const string Word_Success = "Word_Success";
                public const string Word_Support = "Word_Support";
                public const string Word_SwipeToNavigate = "Word_SwipeToNavigate";
                public const string Word_SyncData = "Word_SyncData";
                public const string Word_SyncFailed = "Word_SyncFailed";
                public const string Word_Syncing = "Word_Syncing";
                public const string Word_SyncingAccount = "Word_SyncingAccount";
                public const string Word_SyncSuccessful = "Word_SyncSuccessful";
                public const string Word_TextSize = "Word_TextSize";
                public const string Word_TimeOut = "Word_TimeOut";
                public const string Word_TimeOutMinutes = "Word_TimeOutMinutes";
                public const string Word_Timer = "Word_Timer";
                public const string Word_TimeRemaining = "Word_TimeRemaining";
                public const string Word_TimerQuiz = "Word_TimerQuiz";
                public const string Word_TimeUp = "Word_TimeUp";
                public const string Word_ToggleTextSize = "Word_ToggleTextSize";
                public const string Word_Tools = "Word_Tools";
                public const string Word_Topics = "Word_Topics";
                public const string Word_TryAgain = "Word_TryAgain";
                public const string Word_UnableOpenDocument = "Word_UnableOpenDocument";
                public const string Word_Unanswered = "Word_Unanswered";
                public const string Word_UnasweredQuestion = "Word_UnasweredQuestion";
                public const string Word_Unavailable = "Word_Unavailable";
                public const string Word_UnsupportedVersion = "Word_UnsupportedVersion";
                public const string Word_UpdateYourInfo = "Word_UpdateYourInfo";
                public const string Word_Upgrade = "Word_Upgrade";
                public const string Word_UpgradeAvailable = "Word_UpgradeAvailable";
                public const string Word_UpgradeNow = "Word_UpgradeNow";
                public const string Word_Uploaded = "Word_Uploaded";
                public const string Word_UploadFailed = "Word_UploadFailed";
                public const string Word_UploadLogs = "Word_UploadLogs";
                public const string Word_Username = "Word_Username";
                public const string Word_Version = "Word_Version";
                public const string Word_View = "Word_View";
                public const string Word_Viewed = "Word_Viewed";
                public const string Word_WaitingToSubmission = "Word_WaitingToSubmission";
                public const string Word_Waive = "Word_Waive";
                public const string Word_WaiveCredit = "Word_WaiveCredit";
                public const string Word_Waived = "Word_Waived";
                public const string Word_WaivingCredits = "Word_WaivingCredits";
                public const string Word_WatchedComplete = "Word_WatchedComplete";
                public const string Word_WatchedProgress = "Word_WatchedProgress";
                public const string Word_WifiConnectionRequired = "Word_WifiConnectionRequired";
                public const string Word_WrongAnswers = "Word_WrongAnswers";
                public const string Word_YourResult = "Word_YourResult";
                public const string Word_YourScore = "Word_YourScore";
                /// <summary>
                /// Last Word_ entry. A second constant with an existing identifier would not
                /// compile, but the compiler does not stop two different identifiers from holding
                /// the same value. Keeping each value equal to its own identifier is what keeps
                /// every value unique.
                /// </summary>
                public const string Word_ZipDownloadNotSupported = "Word_ZipDownloadNotSupported";
            }
        }
    }
}
