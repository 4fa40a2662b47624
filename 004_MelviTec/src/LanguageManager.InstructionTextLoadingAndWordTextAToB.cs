/*
 * Stores localized instruction and label strings and fills bracketed tokens in some of them when
 * asked. LoadFromLocalizationMap copies each value out of a string dictionary into a property with
 * a private setter. Its keys are "Instruction_" plus the property name, without any Raw suffix.
 * Properties ending in Raw keep a template that still holds tokens such as [CUSTOM_QUIZ_NAME].
 * Each matching method starts from that template and swaps in its non-null arguments with
 * string.Replace, one token at a time, returning a new string. The stored template is left as it
 * was, so InstructionText's load must run before its properties are read or its formatting methods
 * are called.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace MelviTec
{
    public partial class LanguageManager
    {
        public partial class LanguageLocalization
        {
            public partial class InstructionText
            {
                /// <summary>
                /// Returns RetakeQuizNameRaw with every occurrence of [CUSTOM_QUIZ_NAME] replaced
                /// by customQuizName. For a template such as "Retake [CUSTOM_QUIZ_NAME]" and the
                /// argument "Week 3", the result is "Retake Week 3". A null argument skips the
                /// replacement, so the bracketed token stays visible in the returned text. An empty
                /// string removes the token and leaves the text around it.
                /// </summary>
                public string RetakeQuizName(string customQuizName)
                {
                    // Strings are immutable, so Replace below builds a new string and
                    // RetakeQuizNameRaw keeps its token for the next call. If the template was
                    // never loaded it is null. In that case the Replace call throws
                    // NullReferenceException, unless customQuizName is also null, when null is
                    // returned unchanged.
                    var result = RetakeQuizNameRaw;

                    // string.Replace matches ordinally and case-sensitively, so the template must
                    // spell the token exactly as written here, brackets and upper case included. A
                    // differently cased token is left untouched.
                    if (customQuizName != null)
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);

                    return result;
                }

                /// <summary>
                /// Plain properties like this one hold finished text with no tokens.
                /// LoadFromLocalizationMap sets them, and they are returned exactly as stored, with
                /// no formatting step.
                /// </summary>
                public string ReviewOurApp { get; private set; }
                public string Search { get; private set; }
                public string SeeYourPerformance { get; private set; }
                public string SelectAnswerBeforeContinue { get; private set; }
                /// <summary>
                /// Template read by SelectQuizCategory, still holding [CUSTOM_QUIZ_NAME]. It is
                /// public, so reading it directly gives the unfilled text with the token in place.
                /// </summary>
                public string SelectQuizCategoryRaw { get; private set; }

                /// <summary>
                /// Works the same way as RetakeQuizName, from its own template and with the same
                /// token. Null leaves [CUSTOM_QUIZ_NAME] in the result. Repeated occurrences of the
                /// token are all replaced by the one name.
                /// </summary>
                public string SelectQuizCategory(string customQuizName)
                {
                    var result = SelectQuizCategoryRaw;

                    if (customQuizName != null)
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);

                    return result;
                }

                public string SelectQuizMode { get; private set; }
                public string SelectQuizTime { get; private set; }
                /// <summary>
                /// Template for SelectQuizTimeInput, holding [CUSTOM_QUIZ_NAME]. It is assigned
                /// only by LoadFromLocalizationMap, under the key
                /// "Instruction_SelectQuizTimeInput".
                /// </summary>
                public string SelectQuizTimeInputRaw { get; private set; }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] in SelectQuizTimeInputRaw with customQuizName, or
                /// returns the template unchanged when the argument is null.
                /// </summary>
                public string SelectQuizTimeInput(string customQuizName)
                {
                    var result = SelectQuizTimeInputRaw;

                    if (customQuizName != null)
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);

                    return result;
                }

                public string SelectTimeLimit { get; private set; }
                public string SpecifyCategory { get; private set; }
                /// <summary>
                /// Template for StartingTimedExam, holding the [EXAM_TIME_LIMIT] token instead of a
                /// quiz name.
                /// </summary>
                public string StartingTimedExamRaw { get; private set; }

                /// <summary>
                /// The time limit arrives as a string, so the caller formats it, for example as "30
                /// minutes", before the call. No number or duration formatting happens here. A
                /// template such as "Starting a [EXAM_TIME_LIMIT] exam" with "30 minutes" gives
                /// "Starting a 30 minutes exam".
                /// </summary>
                public string StartingTimedExam(string examTimeLimit)
                {
                    var result = StartingTimedExamRaw;

                    // Only [EXAM_TIME_LIMIT] is handled. Any other bracketed token in this
                    // template passes through to the caller untouched.
                    if (examTimeLimit != null)
                        result = result.Replace("[EXAM_TIME_LIMIT]", examTimeLimit);

                    return result;
                }

                /// <summary>
                /// Template for StreamMessageInGB, holding up to three tokens:
                /// [LEARNING_ACTIVITY_NAME], [LEARNING_ACTIVITY_SIZE_IN_GB] and
                /// [MORE_SIZE_REQUIRED].
                /// </summary>
                public string StreamMessageInGBRaw { get; private set; }

                /// <summary>
                /// Replaces the three tokens one after another on the same result string: name
                /// first, then size, then [MORE_SIZE_REQUIRED]. Each null argument leaves its own
                /// token and does not affect the others. For "[LEARNING_ACTIVITY_NAME] needs
                /// [LEARNING_ACTIVITY_SIZE_IN_GB] GB, free [MORE_SIZE_REQUIRED]" with "Cardiology",
                /// "2.5" and "1.2 GB", the result is "Cardiology needs 2.5 GB, free 1.2 GB".
                /// </summary>
                public string StreamMessageInGB(string learningActivityName, string learningActivitySizeInGb,
                    string moreSizeRequired)
                {
                    var result = StreamMessageInGBRaw;

                    // The later replacements search the text produced by this one. If
                    // learningActivityName itself contains one of the later tokens, that copy is
                    // replaced too.
                    if (learningActivityName != null)
                        result = result.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);

                    if (learningActivitySizeInGb != null)
                        result = result.Replace("[LEARNING_ACTIVITY_SIZE_IN_GB]", learningActivitySizeInGb);

                    if (moreSizeRequired != null)
                        result = result.Replace("[MORE_SIZE_REQUIRED]", moreSizeRequired);

                    return result;
                }

                /// <summary>
                /// Template for StreamMessageInMB. It matches the GB template except for its size
                /// token, [LEARNING_ACTIVITY_SIZE_IN_MB].
                /// </summary>
                public string StreamMessageInMBRaw { get; private set; }

                /// <summary>
                /// Works like StreamMessageInGB but fills [LEARNING_ACTIVITY_SIZE_IN_MB]. The
                /// caller picks the unit by picking the method. Each method knows only its own size
                /// token, so a template that uses the other unit's token comes back with that token
                /// still in it.
                /// </summary>
                public string StreamMessageInMB(string learningActivityName, string learningActivitySizeInMb,
                    string moreSizeRequired)
                {
                    var result = StreamMessageInMBRaw;

                    if (learningActivityName != null)
                        result = result.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);

                    // The only step that differs from StreamMessageInGB. The name and
                    // [MORE_SIZE_REQUIRED] steps around it are the same, and they run in the same
                    // order.
                    if (learningActivitySizeInMb != null)
                        result = result.Replace("[LEARNING_ACTIVITY_SIZE_IN_MB]", learningActivitySizeInMb);

                    if (moreSizeRequired != null)
                        result = result.Replace("[MORE_SIZE_REQUIRED]", moreSizeRequired);

                    return result;
                }

                /// <summary>
                /// Template for SubmissionInstruction, holding [EXAM_TYPE] and
                /// [LEARNING_ACTIVITY_NAME].
                /// </summary>
                public string SubmissionInstructionRaw { get; private set; }

                /// <summary>
                /// Fills [EXAM_TYPE] and then [LEARNING_ACTIVITY_NAME]. Each replacement is
                /// independent, so passing null for one still fills the other. For "Submit your
                /// [EXAM_TYPE] for [LEARNING_ACTIVITY_NAME]" with "post-test" and "Module 2", the
                /// result is "Submit your post-test for Module 2".
                /// </summary>
                public string SubmissionInstruction(string examType, string learningActivityName)
                {
                    var result = SubmissionInstructionRaw;

                    if (examType != null)
                        result = result.Replace("[EXAM_TYPE]", examType);

                    if (learningActivityName != null)
                        result = result.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);

                    return result;
                }

                public string SubmitExamWhenDoneReviewing { get; private set; }
                public string TapOnImageQuestionToInteractWithIt { get; private set; }
                public string TheCorrectAnswerWrong { get; private set; }
                public string TheMeetingHasEnded { get; private set; }
                public string TheQuestionConfusing { get; private set; }
                public string TheQuestionDuplicateAnswerOption { get; private set; }
                public string TheQuestionHasMissingImage { get; private set; }
                public string ThereNoActivityThatSupportThisFile { get; private set; }
                public string TheSyncProcessCannotBeCompleted { get; private set; }
                public string TheUploadCannotBeCompleted { get; private set; }
                public string ThisExamCannotBeReviewed { get; private set; }
                /// <summary>
                /// Template for TopicProgress, holding [ANSWERED_QUESTION_COUNT] and
                /// [TOTAL_QUESTION_COUNT].
                /// </summary>
                public string TopicProgressRaw { get; private set; }

                /// <summary>
                /// Counts are passed as strings, so the caller converts and culture-formats the
                /// numbers. This method only substitutes them. For "[ANSWERED_QUESTION_COUNT] of
                /// [TOTAL_QUESTION_COUNT]" with "7" and "20", the result is "7 of 20". If only the
                /// answered count is given, the output still shows [TOTAL_QUESTION_COUNT].
                /// </summary>
                public string TopicProgress(string answeredQuestionCount, string totalQuestionCount)
                {
                    var result = TopicProgressRaw;

                    if (answeredQuestionCount != null)
                        result = result.Replace("[ANSWERED_QUESTION_COUNT]", answeredQuestionCount);

                    if (totalQuestionCount != null)
                        result = result.Replace("[TOTAL_QUESTION_COUNT]", totalQuestionCount);

                    return result;
                }

                public string UnableProcessReset { get; private set; }
                public string UnableToRetrieve { get; private set; }
                public string UnableToRetrievePopulationData { get; private set; }
                public string UpgradeApp { get; private set; }
                public string UserExamNotHaveMainSystem { get; private set; }
                public string VersionNotSupported { get; private set; }
                public string WaiveCredit { get; private set; }
                public string WeWelcomeYourComments { get; private set; }
                /// <summary>
                /// Template for YouDontHaveEnoughFreeSpace, holding [LEARNING_ACTIVITY_NAME].
                /// NotEnoughFreeSpace is a separate fixed text with no token.
                /// </summary>
                public string YouDontHaveEnoughFreeSpaceRaw { get; private set; }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] with the given name, or returns the template as
                /// stored when the name is null.
                /// </summary>
                public string YouDontHaveEnoughFreeSpace(string learningActivityName)
                {
                    var result = YouDontHaveEnoughFreeSpaceRaw;

                    if (learningActivityName != null)
                        result = result.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);

                    return result;
                }

                public string YourMessageHasBeenSent { get; private set; }
                public string ZipCannotDownloadedOnMobileDevice { get; private set; }

                /// <summary>
                /// Reads every key with the dictionary indexer, so a missing key throws
                /// KeyNotFoundException, and a null map throws NullReferenceException at the first
                /// read. Assignments run top to bottom with no rollback. After a throw, properties
                /// assigned before the missing key hold the new text and later ones keep their
                /// earlier values. Calling again overwrites every property from the new map. Values
                /// are stored as given, so a null value later makes the matching formatting method
                /// throw for a non-null argument.
                /// </summary>
                public void LoadFromLocalizationMap(Dictionary<string, string> localizationMap)
                {
                    // Raw properties receive their template with the tokens intact. Filling
                    // happens later, on each call to the matching method, so one load serves any
                    // number of different arguments.
                    ActivityAccessRevokedRaw = localizationMap["Instruction_ActivityAccessRevoked"];
                    ActivityPartAssessmentProgressRaw = localizationMap["Instruction_ActivityPartAssessmentProgress"];
                    ActivityPartAssessmentProgressGradeRaw =
                        localizationMap["Instruction_ActivityPartAssessmentProgressGrade"];
                    ActivityPartProgressRaw = localizationMap["Instruction_ActivityPartProgress"];
                    AnswerAllQuestionBeforeSubmitEvaluation =
                        localizationMap["Instruction_AnswerAllQuestionBeforeSubmitEvaluation"];
                    AnswerAndCritiqueShownBeforeCompleteExam =
                        localizationMap["Instruction_AnswerAndCritiqueShownBeforeCompleteExam"];
                    AnswerAndCritiqueShownBeforeNextAnswer =
                        localizationMap["Instruction_AnswerAndCritiqueShownBeforeNextAnswer"];
                    AnswersSubmitContinueToEvaluation = localizationMap["Instruction_AnswersSubmitContinueToEvaluation"];
                    BookmarkQuestionAssessmentDetailRaw = localizationMap["Instruction_BookmarkQuestionAssessmentDetail"];
                    CannotCheckCreditSubmission = localizationMap["Instruction_CannotCheckCreditSubmission"];
                    CannotContactServerToPurchaseExam = localizationMap["Instruction_CannotContactServerToPurchaseExam"];
                    CannotRetrieveCredit = localizationMap["Instruction_CannotRetrieveCredit"];
                    CannotRetriveDataFromServer = localizationMap["Instruction_CannotRetriveDataFromServer"];
                    CannotSendFeedback = localizationMap["Instruction_CannotSendFeedback"];
                    CannotSendTheMessage = localizationMap["Instruction_CannotSendTheMessage"];
                    CannotSubmitEvaluation = localizationMap["Instruction_CannotSubmitEvaluation"];
                    CanReviewOrGenerateQuizRaw = localizationMap["Instruction_CanReviewOrGenerateQuiz"];
                    CanReviewQuestion = localizationMap["Instruction_CanReviewQuestion"];
                    CanUseOtherAppWhileDownloadExam = localizationMap["Instruction_CanUseOtherAppWhileDownloadExam"];
                    CompleteBeforeAccesingCourseRaw = localizationMap["Instruction_CompleteBeforeAccesingCourse"];
                    ConfirmResetExam = localizationMap["Instruction_ConfirmResetExam"];
                    CongratulationYouCompletedActivity = localizationMap["Instruction_CongratulationYouCompletedActivity"];
                    ConnectInternetToDownloadExam = localizationMap["Instruction_ConnectInternetToDownloadExam"];
                    ConnectInternetToPurchaseExam = localizationMap["Instruction_ConnectInternetToPurchaseExam"];
                    ConnectInternetToSubmitIncorrectAnswerResetRequest =
                        localizationMap["Instruction_ConnectInternetToSubmitIncorrectAnswerResetRequest"];
                    ContactRegistration = localizationMap["Instruction_ContactRegistration"];
                    ContinueToFillEvaluation = localizationMap["Instruction_ContinueToFillEvaluation"];
                    ContinueToViewLearningMaterials = localizationMap["Instruction_ContinueToViewLearningMaterials"];
                    CouldNotGenerateExam = localizationMap["Instruction_CouldNotGenerateExam"];
                    CouldNotGenereateActivity = localizationMap["Instruction_CouldNotGenereateActivity"];
                    CouldNotSubmitCredit = localizationMap["Instruction_CouldNotSubmitCredit"];
                    CouldNotSubmitExam = localizationMap["Instruction_CouldNotSubmitExam"];
                    CouldNotVerifyCredential = localizationMap["Instruction_CouldNotVerifyCredential"];
                    CourseHasNoContent = localizationMap["Instruction_CourseHasNoContent"];
                    CoursesLockedRaw = localizationMap["Instruction_CoursesLocked"];
                    CoursesNoLongerBeAccessedRaw = localizationMap["Instruction_CoursesNoLongerBeAccessed"];
                    CoursesNotCompatibleRaw = localizationMap["Instruction_CoursesNotCompatible"];
                    CoursesRequiresRegistrationOnExternalSite =
                        localizationMap["Instruction_CoursesRequiresRegistrationOnExternalSite"];
                    CreateNewQuizRaw = localizationMap["Instruction_CreateNewQuiz"];
                    CreditAlreadySubmitted = localizationMap["Instruction_CreditAlreadySubmitted"];
                    CreditRequestCannotSubmitted = localizationMap["Instruction_CreditRequestCannotSubmitted"];
                    CreditRequestSubmitted = localizationMap["Instruction_CreditRequestSubmitted"];
                    CreditWaiverSubmitted = localizationMap["Instruction_CreditWaiverSubmitted"];
                    CycleThroughHints = localizationMap["Instruction_CycleThroughHints"];
                    DeleteAssetExam = localizationMap["Instruction_DeleteAssetExam"];
                    DeleteCourseRaw = localizationMap["Instruction_DeleteCourse"];
                    DeleteSuccessfulRaw = localizationMap["Instruction_DeleteSuccessful"];
                    DidNotAnsweQuestionWithinTimeLimit = localizationMap["Instruction_DidNotAnsweQuestionWithinTimeLimit"];
                    DidNotMeetExamSubmissionRequirement =
                        localizationMap["Instruction_DidNotMeetExamSubmissionRequirement"];
                    DiscardQuiz = localizationMap["Instruction_DiscardQuiz"];
                    DiscardQuizNameRaw = localizationMap["Instruction_DiscardQuizName"];
                    DocumentCannotBeOpened = localizationMap["Instruction_DocumentCannotBeOpened"];
                    DontHaveAccessToAnyCourse = localizationMap["Instruction_DontHaveAccessToAnyCourse"];
                    DownloadAndStreamMessageRaw = localizationMap["Instruction_DownloadAndStreamMessage"];
                    DownloadedAssetInformationText = localizationMap["Instruction_DownloadedAssetInformationText"];
                    DownloadedExamCanTakenWithoutInternet = localizationMap["Instruction_DownloadedExamCanTakenWithoutInternet"];
                    DownloadExamToContinueRaw = localizationMap["Instruction_DownloadExamToContinue"];
                    DownloadNotification = localizationMap["Instruction_DownloadNotification"];
                    DownloadTimeLessThan = localizationMap["Instruction_DownloadTimeLessThan"];
                    DownloadTimeRemainingInputRaw = localizationMap["Instruction_DownloadTimeRemainingInput"];
                    EnjoyThisApp = localizationMap["Instruction_EnjoyThisApp"];
                    EnterValidNumber = localizationMap["Instruction_EnterValidNumber"];
                    ErrorAccessingScreen = localizationMap["Instruction_ErrorAccessingScreen"];
                    EvaluationPrompt = localizationMap["Instruction_EvaluationPrompt"];
                    EvaluationPromptWithActivityNameRaw = localizationMap["Instruction_EvaluationPromptWithActivityName"];
                    EvaluationRecordedClaimCreditNow = localizationMap["Instruction_EvaluationRecordedClaimCreditNow"];
                    EvaluationRecordedClaimCreditNowOrLater = localizationMap["Instruction_EvaluationRecordedClaimCreditNowOrLater"];
                    ExamAlreadyExpiredRaw = localizationMap["Instruction_ExamAlreadyExpired"];
                    ExamAvailableNow = localizationMap["Instruction_ExamAvailableNow"];
                    ExamAvailableOnLocalTimeRaw = localizationMap["Instruction_ExamAvailableOnLocalTime"];
                    ExamCannotPurchaseAtThisMoment = localizationMap["Instruction_ExamCannotPurchaseAtThisMoment"];
                    ExamHasBeenReset = localizationMap["Instruction_ExamHasBeenReset"];
                    ExamHasBeenSuccessfullyReset = localizationMap["Instruction_ExamHasBeenSuccessfullyReset"];
                    ExamModeConfirmation = localizationMap["Instruction_ExamModeConfirmation"];
                    ExamModeExplanation = localizationMap["Instruction_ExamModeExplanation"];
                    ExamNotYetAvailableRaw = localizationMap["Instruction_ExamNotYetAvailable"];
                    ExamPurchasePartOfRegistration = localizationMap["Instruction_ExamPurchasePartOfRegistration"];
                    ExamTimedOut = localizationMap["Instruction_ExamTimedOut"];
                    ExamToLargeToDownloadViaCellularConnection =
                        localizationMap["Instruction_ExamToLargeToDownloadViaCellularConnection"];
                    FailedThisExam = localizationMap["Instruction_FailedThisExam"];
                    FailedToDownloadAssetRaw = localizationMap["Instruction_FailedToDownloadAsset"];
                    FailedToRetrieveDataResetApp = localizationMap["Instruction_FailedToRetrieveDataResetApp"];
                    FailureInAuthenticating = localizationMap["Instruction_FailureInAuthenticating"];
                    FeedbackSent = localizationMap["Instruction_FeedbackSent"];
                    FIleCannotOpenDueTechnicalIssueRaw = localizationMap["Instruction_FIleCannotOpenDueTechnicalIssue"];
                    FillQuizNameRaw = localizationMap["Instruction_FillQuizName"];
                    FilterQuestionByTapFilterIcon = localizationMap["Instruction_FilterQuestionByTapFilterIcon"];
                    FinishActivityViewOtherActivityFromHome = localizationMap["Instruction_FinishActivityViewOtherActivityFromHome"];
                    FinishAnsweringAllQuestion = localizationMap["Instruction_FinishAnsweringAllQuestion"];
                    FinishAnsweringAllQuestionReviewExam = localizationMap["Instruction_FinishAnsweringAllQuestionReviewExam"];
                    FinishAnsweringAllQuestionSubmitExam = localizationMap["Instruction_FinishAnsweringAllQuestionSubmitExam"];
                    IncompatibleFileDetected = localizationMap["Instruction_IncompatibleFileDetected"];
                    InsufficientStorageInGBRaw = localizationMap["Instruction_InsufficientStorageInGB"];
                    InsufficientStorageInMBRaw = localizationMap["Instruction_InsufficientStorageInMB"];
                    InternetConnectionIsRequired = localizationMap["Instruction_InternetConnectionIsRequired"];
                    InternetConnectionIsRequiredForExamSubmission =
                        localizationMap["Instruction_InternetConnectionIsRequiredForExamSubmission"];
                    IsntAnyCourseMatchingTheFilter = localizationMap["Instruction_IsntAnyCourseMatchingTheFilter"];
                    LearningModeConfirmation = localizationMap["Instruction_LearningModeConfirmation"];
                    LearningModeExplanation = localizationMap["Instruction_LearningModeExplanation"];
                    LocalNotificationActivityDownloaded = localizationMap["Instruction_LocalNotificationActivityDownloaded"];
                    MaxQuizCountRaw = localizationMap["Instruction_MaxQuizCount"];
                    MaxQuizOpenCountRaw = localizationMap["Instruction_MaxQuizOpenCount"];
                    MeetingAccessibleBeforeStartsRaw = localizationMap["Instruction_MeetingAccessibleBeforeStarts"];
                    MessageConfirmDownloadInGBRaw = localizationMap["Instruction_MessageConfirmDownloadInGB"];
                    MessageConfirmDownloadInMBRaw = localizationMap["Instruction_MessageConfirmDownloadInMB"];
                    NeedMoreSpaceMessageInGBRaw = localizationMap["Instruction_NeedMoreSpaceMessageInGB"];
                    NeedMoreSpaceMessageInMBRaw = localizationMap["Instruction_NeedMoreSpaceMessageInMB"];
                    NewQuizCreatedRaw = localizationMap["Instruction_NewQuizCreated"];
                    NoDownloadedItems = localizationMap["Instruction_NoDownloadedItems"];
                    NoQuizAlertRaw = localizationMap["Instruction_NoQuizAlert"];
                    NotCompletedPurchase = localizationMap["Instruction_NotCompletedPurchase"];
                    NotEligibleToReceiveCredit = localizationMap["Instruction_NotEligibleToReceiveCredit"];
                    NotEnoughFreeSpace = localizationMap["Instruction_NotEnoughFreeSpace"];
                    NotRegistered = localizationMap["Instruction_NotRegistered"];
                    PleaseCompleteBeforeAccessingCourseRaw = localizationMap["Instruction_PleaseCompleteBeforeAccessingCourse"];
                    PleaseCompleteOneOrMoreBeforeAccessingCourseRaw =
                        localizationMap["Instruction_PleaseCompleteOneOrMoreBeforeAccessingCourse"];
                    PleaseConnectInternetToLogin = localizationMap["Instruction_PleaseConnectInternetToLogin"];
                    PleaseConnectInternetToReset = localizationMap["Instruction_PleaseConnectInternetToReset"];
                    PleaseConnectInternetToStream = localizationMap["Instruction_PleaseConnectInternetToStream"];
                    PleaseConnectInternetToSubmitEvaluation =
                        localizationMap["Instruction_PleaseConnectInternetToSubmitEvaluation"];
                    PleaseConnectInternetToSubmitExam = localizationMap["Instruction_PleaseConnectInternetToSubmitExam"];
                    PleaseEnterAllRequiredInformation = localizationMap["Instruction_PleaseEnterAllRequiredInformation"];
                    PleaseEnterFeedbackBeforeSubmitting = localizationMap["Instruction_PleaseEnterFeedbackBeforeSubmitting"];
                    PleaseEnterYourCredential = localizationMap["Instruction_PleaseEnterYourCredential"];
                    PleaseEnterYourMessage = localizationMap["Instruction_PleaseEnterYourMessage"];
                    PleaseProceedToFillActivityEvaluation =
                        localizationMap["Instruction_PleaseProceedToFillActivityEvaluation"];
                    PleaseProceedToWorkOnYourPostExamRaw = localizationMap["Instruction_PleaseProceedToWorkOnYourPostExam"];
                    PleaseSelectQuestionIssueBeforeSubmitting =
                        localizationMap["Instruction_PleaseSelectQuestionIssueBeforeSubmitting"];
                    PleaseSelectQuizModeRaw = localizationMap["Instruction_PleaseSelectQuizMode"];
                    PopulationDataNotAvailable = localizationMap["Instruction_PopulationDataNotAvailable"];
                    ProblemAccessingScreen = localizationMap["Instruction_ProblemAccessingScreen"];
                    ProblemOnDownloading = localizationMap["Instruction_ProblemOnDownloading"];
                    ProblemWhenDownloadingOnlineCourseRaw = localizationMap["Instruction_ProblemWhenDownloadingOnlineCourse"];
                    ProceedToNextPart = localizationMap["Instruction_ProceedToNextPart"];
                    ProceedToNextSectionRaw = localizationMap["Instruction_ProceedToNextSection"];
                    ProgressHasBeenReset = localizationMap["Instruction_ProgressHasBeenReset"];
                    PurchaseNotSuccessful = localizationMap["Instruction_PurchaseNotSuccessful"];
                    PurchaseRequired = localizationMap["Instruction_PurchaseRequired"];
                    PurchaseSuccessful = localizationMap["Instruction_PurchaseSuccessful"];
                    QuestionAvailableOnRaw = localizationMap["Instruction_QuestionAvailableOn"];
                    QuestionFeedbackDisplayAfterSubmitExam =
                        localizationMap["Instruction_QuestionFeedbackDisplayAfterSubmitExam"];
                    QuestionRemoved = localizationMap["Instruction_QuestionRemoved"];
                    QuestionResponsesAndBookmarkSyncWithWeb =
                        localizationMap["Instruction_QuestionResponsesAndBookmarkSyncWithWeb"];
                    QuizTimeRemainingInDaysRaw = localizationMap["Instruction_QuizTimeRemainingInDays"];
                    QuizTimeRemainingInHoursRaw = localizationMap["Instruction_QuizTimeRemainingInHours"];
                    QuizTimeRemainingInMinutesRaw = localizationMap["Instruction_QuizTimeRemainingInMinutes"];
                    QuizTimeRemainingInMinutesAndSecondsRaw =
                        localizationMap["Instruction_QuizTimeRemainingInMinutesAndSeconds"];
                    QuizTimerExpired = localizationMap["Instruction_QuizTimerExpired"];
                    QuizTitleRaw = localizationMap["Instruction_QuizTitle"];
                    RedirectExternalURLPurchaseMessage = localizationMap["Instruction_RedirectExternalURLPurchaseMessage"];
                    RequestResetRaw = localizationMap["Instruction_RequestReset"];
                    ResetAnswerRaw = localizationMap["Instruction_ResetAnswer"];
                    ResetIncorrectAnswerRaw = localizationMap["Instruction_ResetIncorrectAnswer"];
                    ResetIncorrectAnswerRequestNotSent = localizationMap["Instruction_ResetIncorrectAnswerRequestNotSent"];
                    ResetRequestSubmitted = localizationMap["Instruction_ResetRequestSubmitted"];
                    ResponseSuccessfullyRecorded = localizationMap["Instruction_ResponseSuccessfullyRecorded"];
                    // The key drops the Raw suffix of the property. Both the key and the token
                    // inside its value must exist for RetakeQuizName to produce filled text.
                    RetakeQuizNameRaw = localizationMap["Instruction_RetakeQuizName"];
                    ReviewOurApp = localizationMap["Instruction_ReviewOurApp"];
                    Search = localizationMap["Instruction_Search"];
                    SeeYourPerformance = localizationMap["Instruction_SeeYourPerformance"];
                    SelectAnswerBeforeContinue = localizationMap["Instruction_SelectAnswerBeforeContinue"];
                    SelectQuizCategoryRaw = localizationMap["Instruction_SelectQuizCategory"];
                    SelectQuizMode = localizationMap["Instruction_SelectQuizMode"];
                    SelectQuizTime = localizationMap["Instruction_SelectQuizTime"];
                    SelectQuizTimeInputRaw = localizationMap["Instruction_SelectQuizTimeInput"];
                    SelectTimeLimit = localizationMap["Instruction_SelectTimeLimit"];
                    SpecifyCategory = localizationMap["Instruction_SpecifyCategory"];
                    StartingTimedExamRaw = localizationMap["Instruction_StartingTimedExam"];
                    StreamMessageInGBRaw = localizationMap["Instruction_StreamMessageInGB"];
                    StreamMessageInMBRaw = localizationMap["Instruction_StreamMessageInMB"];
                    SubmissionInstructionRaw = localizationMap["Instruction_SubmissionInstruction"];
                    SubmitExamWhenDoneReviewing = localizationMap["Instruction_SubmitExamWhenDoneReviewing"];
                    TapOnImageQuestionToInteractWithIt = localizationMap["Instruction_TapOnImageQuestionToInteractWithIt"];
                    TheCorrectAnswerWrong = localizationMap["Instruction_TheCorrectAnswerWrong"];
                    TheMeetingHasEnded = localizationMap["Instruction_TheMeetingHasEnded"];
                    TheQuestionConfusing = localizationMap["Instruction_TheQuestionConfusing"];
                    TheQuestionDuplicateAnswerOption = localizationMap["Instruction_TheQuestionDuplicateAnswerOption"];
                    TheQuestionHasMissingImage = localizationMap["Instruction_TheQuestionHasMissingImage"];
                    ThereNoActivityThatSupportThisFile = localizationMap["Instruction_ThereNoActivityThatSupportThisFile"];
                    TheSyncProcessCannotBeCompleted = localizationMap["Instruction_TheSyncProcessCannotBeCompleted"];
                    TheUploadCannotBeCompleted = localizationMap["Instruction_TheUploadCannotBeCompleted"];
                    ThisExamCannotBeReviewed = localizationMap["Instruction_ThisExamCannotBeReviewed"];
                    TopicProgressRaw = localizationMap["Instruction_TopicProgress"];
                    UnableProcessReset = localizationMap["Instruction_UnableProcessReset"];
                    UnableToRetrieve = localizationMap["Instruction_UnableToRetrieve"];
                    UnableToRetrievePopulationData = localizationMap["Instruction_UnableToRetrievePopulationData"];
                    UpgradeApp = localizationMap["Instruction_UpgradeApp"];
                    UserExamNotHaveMainSystem = localizationMap["Instruction_UserExamNotHaveMainSystem"];
                    VersionNotSupported = localizationMap["Instruction_VersionNotSupported"];
                    WaiveCredit = localizationMap["Instruction_WaiveCredit"];
                    WeWelcomeYourComments = localizationMap["Instruction_WeWelcomeYourComments"];
                    YouDontHaveEnoughFreeSpaceRaw = localizationMap["Instruction_YouDontHaveEnoughFreeSpace"];
                    YourMessageHasBeenSent = localizationMap["Instruction_YourMessageHasBeenSent"];
                    // Nothing is checked after the last assignment. Empty strings are accepted,
                    // and nothing verifies that a Raw template really contains its tokens. A
                    // template without its token makes the matching method return it unchanged
                    // whatever the argument.
                    ZipCannotDownloadedOnMobileDevice = localizationMap["Instruction_ZipCannotDownloadedOnMobileDevice"];
                }
            }

            public partial class WordText
            {
                /// <summary>
                /// Fixed label text, returned as stored. Like every property here, its setter is
                /// private, so only code inside WordText can assign it.
                /// </summary>
                public string About { get; private set; }
                public string AcceptAndContinue { get; private set; }
                public string AccessLocked { get; private set; }
                public string AccessMeeting { get; private set; }
                public string AccessRestricted { get; private set; }
                public string Activity { get; private set; }
                public string ActivityCompleted { get; private set; }
                public string ActivityData { get; private set; }
                public string ActivityStarted { get; private set; }
                /// <summary>
                /// Template for ActivityStatisticAssignments, holding [TOTAL_ASSIGNMENT_COUNT].
                /// </summary>
                public string ActivityStatisticAssignmentsRaw { get; private set; }

                /// <summary>
                /// Fills [TOTAL_ASSIGNMENT_COUNT] with the count string. For
                /// "[TOTAL_ASSIGNMENT_COUNT] assignments" with "4", the result is "4 assignments".
                /// Null leaves the token, and an unloaded template with a non-null count throws
                /// NullReferenceException.
                /// </summary>
                public string ActivityStatisticAssignments(string totalAssignmentCount)
                {
                    var result = ActivityStatisticAssignmentsRaw;

                    if (totalAssignmentCount != null)
                        result = result.Replace("[TOTAL_ASSIGNMENT_COUNT]", totalAssignmentCount);

                    return result;
                }

                /// <summary>
                /// Template for ActivityStatisticModules, holding [TOTAL_MODULES_COUNT].
                /// </summary>
                public string ActivityStatisticModulesRaw { get; private set; }

                /// <summary>
                /// Same single-token fill as ActivityStatisticAssignments, using
                /// [TOTAL_MODULES_COUNT]. The token names differ, so one template cannot stand in
                /// for the other.
                /// </summary>
                public string ActivityStatisticModules(string totalModulesCount)
                {
                    var result = ActivityStatisticModulesRaw;

                    if (totalModulesCount != null)
                        result = result.Replace("[TOTAL_MODULES_COUNT]", totalModulesCount);

                    return result;
                }

                /// <summary>
                /// Template for ActivityStatisticQuestion, holding [TOTAL_QUESTION_COUNT], the same
                /// token text that TopicProgress uses in its own template.
                /// </summary>
                public string ActivityStatisticQuestionRaw { get; private set; }

                /// <summary>
                /// Fills only [TOTAL_QUESTION_COUNT]. An [ANSWERED_QUESTION_COUNT] placed in this
                /// template would stay unfilled, because only TopicProgress replaces that token.
                /// </summary>
                public string ActivityStatisticQuestion(string totalQuestionCount)
                {
                    var result = ActivityStatisticQuestionRaw;

                    if (totalQuestionCount != null)
                        result = result.Replace("[TOTAL_QUESTION_COUNT]", totalQuestionCount);

                    return result;
                }

                public string Agree { get; private set; }
                public string AlaCarte { get; private set; }
                public string Alert { get; private set; }
                public string All { get; private set; }
                public string AllCategorySelected { get; private set; }
                public string AllCourses { get; private set; }
                public string AllQuestion { get; private set; }
                public string AllQuestions { get; private set; }
                public string AllQuestionsAnswered { get; private set; }
                public string AlreadySubmitted { get; private set; }
                public string Answered { get; private set; }
                public string AnsweredQuestion { get; private set; }
                public string Approved { get; private set; }
                public string Assessment { get; private set; }
                public string AssessmentCompleted { get; private set; }
                public string AssessmentExam { get; private set; }
                /// <summary>
                /// Template for AssetCountContentType, holding [ASSET_COUNT] and [ASSET_TYPE].
                /// </summary>
                public string AssetCountContentTypeRaw { get; private set; }

                /// <summary>
                /// Fills the count, then the type, each only when its argument is non-null. For
                /// "[ASSET_COUNT] [ASSET_TYPE]" with "3" and "videos", the result is "3 videos". No
                /// plural handling happens here, so the caller supplies a type word that fits the
                /// count.
                /// </summary>
                public string AssetCountContentType(string assetCount, string assetType)
                {
                    var result = AssetCountContentTypeRaw;

                    if (assetCount != null)
                        result = result.Replace("[ASSET_COUNT]", assetCount);

                    if (assetType != null)
                        result = result.Replace("[ASSET_TYPE]", assetType);

                    return result;
                }

                public string Assignment { get; private set; }
                public string AssignmentAudio { get; private set; }
                public string AssignmentCompleted { get; private set; }
                /// <summary>
                /// Template for AssignmentFailedScore, holding [USER_ASSIGNMENT_SCORE].
                /// </summary>
                public string AssignmentFailedScoreRaw { get; private set; }

                /// <summary>
                /// Fills [USER_ASSIGNMENT_SCORE] with the score string as given. Rounding and any
                /// percent sign are up to the caller or the template text.
                /// </summary>
                public string AssignmentFailedScore(string userAssignmentScore)
                {
                    var result = AssignmentFailedScoreRaw;

                    if (userAssignmentScore != null)
                        result = result.Replace("[USER_ASSIGNMENT_SCORE]", userAssignmentScore);

                    return result;
                }

                /// <summary>
                /// Template for AssignmentPassScore, holding [ASSIGNMENT_SCORE], a different token
                /// name from the failed-score template.
                /// </summary>
                public string AssignmentPassScoreRaw { get; private set; }

                /// <summary>
                /// Fills [ASSIGNMENT_SCORE] only. Because the token names differ, this method
                /// leaves [USER_ASSIGNMENT_SCORE] untouched even if it appears in this template.
                /// </summary>
                public string AssignmentPassScore(string assignmentScore)
                {
                    var result = AssignmentPassScoreRaw;

                    if (assignmentScore != null)
                        result = result.Replace("[ASSIGNMENT_SCORE]", assignmentScore);

                    return result;
                }

                public string AssignmentRedoRequested { get; private set; }
                public string Attended { get; private set; }
                public string Authenticating { get; private set; }
                /// <summary>
                /// Template for AvaiabilityReason, holding [OFFSET_IN_DAYS], [ACTION_NAME] and
                /// [LEARNING_ACTIVITY_NAME].
                /// </summary>
                public string AvaiabilityReasonRaw { get; private set; }

                /// <summary>
                /// Replaces the three tokens in order: offset, action, then activity name. Each
                /// null argument keeps its token. For "Available [OFFSET_IN_DAYS] days after
                /// [ACTION_NAME] [LEARNING_ACTIVITY_NAME]" with "3", "completing" and "Module 1",
                /// the result is "Available 3 days after completing Module 1".
                /// </summary>
                public string AvaiabilityReason(string offsetInDays, string actionName, string learningActivityName)
                {
                    var result = AvaiabilityReasonRaw;

                    // The offset is a string, so a value like "0" or "-1" is inserted as written.
                    // No range check or wording change for zero days happens here.
                    if (offsetInDays != null)
                        result = result.Replace("[OFFSET_IN_DAYS]", offsetInDays);

                    if (actionName != null)
                        result = result.Replace("[ACTION_NAME]", actionName);

                    if (learningActivityName != null)
                        result = result.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);

                    return result;
                }

                /// <summary>
                /// Template for AvailabilityDate, holding [AVAILABILITY_DATE].
                /// </summary>
                public string AvailabilityDateRaw { get; private set; }

                /// <summary>
                /// The date arrives already formatted as a string, so date format and time zone are
                /// decided by the caller. This method only inserts the text, or returns the
                /// template unchanged when the argument is null.
                /// </summary>
                public string AvailabilityDate(string availabilityDate)
                {
                    var result = AvailabilityDateRaw;

                    if (availabilityDate != null)
                        result = result.Replace("[AVAILABILITY_DATE]", availabilityDate);

                    return result;
                }

                /// <summary>
                /// Fixed label with no tokens, read directly like the other plain WordText
                /// properties.
                /// </summary>
                public string Back { get; private set; }
                public string BonusContent { get; private set; }
                public string BonusContentCompleted { get; private set; }
                public string Bookmark { get; private set; }

            }

        }

    }

}
