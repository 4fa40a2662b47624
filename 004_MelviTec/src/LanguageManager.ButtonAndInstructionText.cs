/*
 * Holds the app's localized button captions and instruction messages, and fills caller values into
 * message templates. ButtonText takes seven captions from a string-to-string map in one call to
 * LoadFromLocalizationMap. InstructionText keeps each message as a property. Most properties
 * ending in Raw are templates that a same-named method without the suffix copies before swapping
 * bracketed upper-case tokens for the caller's strings with string.Replace. A null argument leaves
 * its token visible. The templates must be filled before the formatting methods run, because a
 * null template with a non-null argument throws.
 */
using System.Collections.Generic;

namespace MelviTec
{
    public partial class LanguageManager
    {

        public partial class LanguageLocalization
        {
            public partial class KeyConstants
            {
            }

            /// <summary>
            /// Button captions. The setters are private, so outside code can only fill them through
            /// LoadFromLocalizationMap. Until that runs, every caption is null.
            /// </summary>
            public class ButtonText
            {
                /// <summary>
                /// Each caption reads back exactly the value that LoadFromLocalizationMap stored,
                /// with no fallback text. If it is read before loading, it returns null rather than
                /// an empty string.
                /// </summary>
                public string Cancel { get; private set; }
                public string ClaimNow { get; private set; }
                public string Login { get; private set; }
                public string No { get; private set; }
                public string OK { get; private set; }
                public string Proceed { get; private set; }
                public string Yes { get; private set; }

                /// <summary>
                /// Each property is read from the key made of "Button_" plus the property name,
                /// such as "Button_Cancel" for Cancel. A missing key makes the Dictionary indexer
                /// throw KeyNotFoundException, and a null map throws NullReferenceException on the
                /// first lookup. Extra keys in the map are ignored. Calling the method again
                /// overwrites all seven captions with the new map's values.
                /// </summary>
                public void LoadFromLocalizationMap(Dictionary<string, string> localizationMap)
                {
                    // The assignments run in order and nothing is rolled back. If "Button_No" were
                    // missing, Cancel, ClaimNow and Login would already hold the new values while
                    // No, OK, Proceed and Yes kept their old ones when the exception escapes.
                    Cancel = localizationMap["Button_Cancel"];
                    ClaimNow = localizationMap["Button_ClaimNow"];
                    Login = localizationMap["Button_Login"];
                    No = localizationMap["Button_No"];
                    OK = localizationMap["Button_OK"];
                    Proceed = localizationMap["Button_Proceed"];
                    // A key that is present but maps to null stores null here without complaint.
                    // Such a caption later shows as null, not as missing.
                    Yes = localizationMap["Button_Yes"];
                }

            }

            public partial class InstructionText
            {
                /// <summary>
                /// Raw properties hold message templates whose bracketed tokens are filled by the
                /// formatting methods below. Because the setters are private, only code inside
                /// InstructionText can assign them. Formatting never changes a Raw value, so the
                /// same template serves every call.
                /// </summary>
                public string ActivityAccessRevokedRaw { get; private set; }
                public string ActivityPartAssessmentProgressRaw { get; private set; }
                public string ActivityPartAssessmentProgressGradeRaw { get; private set; }
                public string ActivityPartProgressRaw { get; private set; }

                /// <summary>
                /// Properties without the Raw suffix are complete messages that callers read
                /// directly; no method in this class substitutes anything into them. The private
                /// setters again limit assignment to InstructionText itself.
                /// </summary>
                public string AnswerAllQuestionBeforeSubmitEvaluation { get; private set; }
                public string AnswerAndCritiqueShownBeforeCompleteExam { get; private set; }
                public string AnswerAndCritiqueShownBeforeNextAnswer { get; private set; }
                public string AnswersSubmitContinueToEvaluation { get; private set; }
                public string BookmarkQuestionAssessmentDetailRaw { get; private set; }
                public string CannotCheckCreditSubmission { get; private set; }
                public string CannotContactServerToPurchaseExam { get; private set; }
                public string CannotRetrieveCredit { get; private set; }
                public string CannotRetriveDataFromServer { get; private set; }
                public string CannotSendFeedback { get; private set; }
                public string CannotSendTheMessage { get; private set; }
                public string CannotSubmitEvaluation { get; private set; }
                public string CanReviewOrGenerateQuizRaw { get; private set; }
                public string CanReviewQuestion { get; private set; }
                public string CanUseOtherAppWhileDownloadExam { get; private set; }
                public string CompleteBeforeAccesingCourseRaw { get; private set; }
                public string ConfirmResetExam { get; private set; }
                public string CongratulationYouCompletedActivity { get; private set; }
                public string ConnectInternetToDownloadExam { get; private set; }
                public string ConnectInternetToPurchaseExam { get; private set; }
                public string ConnectInternetToSubmitIncorrectAnswerResetRequest { get; private set; }
                public string ContactRegistration { get; private set; }
                public string ContinueToFillEvaluation { get; private set; }
                public string ContinueToViewLearningMaterials { get; private set; }
                public string CouldNotGenerateExam { get; private set; }
                public string CouldNotGenereateActivity { get; private set; }
                public string CouldNotSubmitCredit { get; private set; }
                public string CouldNotSubmitExam { get; private set; }
                public string CouldNotVerifyCredential { get; private set; }
                public string CourseHasNoContent { get; private set; }
                public string CoursesLockedRaw { get; private set; }
                public string CoursesNoLongerBeAccessedRaw { get; private set; }
                public string CoursesNotCompatibleRaw { get; private set; }
                public string CoursesRequiresRegistrationOnExternalSite { get; private set; }
                public string CreateNewQuizRaw { get; private set; }
                public string CreditAlreadySubmitted { get; private set; }
                public string CreditRequestCannotSubmitted { get; private set; }
                public string CreditRequestSubmitted { get; private set; }
                public string CreditWaiverSubmitted { get; private set; }
                public string CycleThroughHints { get; private set; }
                public string DeleteAssetExam { get; private set; }
                public string DeleteCourseRaw { get; private set; }
                public string DeleteSuccessfulRaw { get; private set; }
                public string DidNotAnsweQuestionWithinTimeLimit { get; private set; }
                public string DidNotMeetExamSubmissionRequirement { get; private set; }
                public string DiscardQuiz { get; private set; }
                public string DiscardQuizNameRaw { get; private set; }
                public string DocumentCannotBeOpened { get; private set; }
                public string DontHaveAccessToAnyCourse { get; private set; }
                public string DownloadAndStreamMessageRaw { get; private set; }
                public string DownloadedAssetInformationText { get; private set; }
                public string DownloadedExamCanTakenWithoutInternet { get; private set; }
                public string DownloadExamToContinueRaw { get; private set; }
                public string DownloadNotification { get; private set; }
                public string DownloadTimeLessThan { get; private set; }
                public string DownloadTimeRemainingInputRaw { get; private set; }
                public string EnjoyThisApp { get; private set; }
                public string EnterValidNumber { get; private set; }
                public string ErrorAccessingScreen { get; private set; }
                public string EvaluationPrompt { get; private set; }
                public string EvaluationPromptWithActivityNameRaw { get; private set; }
                public string EvaluationRecordedClaimCreditNow { get; private set; }
                public string EvaluationRecordedClaimCreditNowOrLater { get; private set; }
                public string ExamAlreadyExpiredRaw { get; private set; }
                public string ExamAvailableNow { get; private set; }
                public string ExamAvailableOnLocalTimeRaw { get; private set; }
                public string ExamCannotPurchaseAtThisMoment { get; private set; }
                public string ExamHasBeenReset { get; private set; }
                public string ExamHasBeenSuccessfullyReset { get; private set; }
                public string ExamModeConfirmation { get; private set; }
                public string ExamModeExplanation { get; private set; }
                public string ExamNotYetAvailableRaw { get; private set; }
                public string ExamPurchasePartOfRegistration { get; private set; }
                public string ExamTimedOut { get; private set; }
                public string ExamToLargeToDownloadViaCellularConnection { get; private set; }
                public string FailedThisExam { get; private set; }
                public string FailedToDownloadAssetRaw { get; private set; }
                public string FailedToRetrieveDataResetApp { get; private set; }
                public string FailureInAuthenticating { get; private set; }
                public string FeedbackSent { get; private set; }
                public string FIleCannotOpenDueTechnicalIssueRaw { get; private set; }
                public string FillQuizNameRaw { get; private set; }
                public string FilterQuestionByTapFilterIcon { get; private set; }
                public string FinishActivityViewOtherActivityFromHome { get; private set; }
                public string FinishAnsweringAllQuestion { get; private set; }
                public string FinishAnsweringAllQuestionReviewExam { get; private set; }
                public string FinishAnsweringAllQuestionSubmitExam { get; private set; }
                public string IncompatibleFileDetected { get; private set; }
                public string InsufficientStorageInGBRaw { get; private set; }
                public string InsufficientStorageInMBRaw { get; private set; }
                public string InternetConnectionIsRequired { get; private set; }
                public string InternetConnectionIsRequiredForExamSubmission { get; private set; }
                public string IsntAnyCourseMatchingTheFilter { get; private set; }
                public string LearningModeConfirmation { get; private set; }
                public string LearningModeExplanation { get; private set; }
                public string LocalNotificationActivityDownloaded { get; private set; }
                public string MaxQuizCountRaw { get; private set; }
                public string MaxQuizOpenCountRaw { get; private set; }
                public string MeetingAccessibleBeforeStartsRaw { get; private set; }
                public string MessageConfirmDownloadInGBRaw { get; private set; }
                public string MessageConfirmDownloadInMBRaw { get; private set; }
                public string NeedMoreSpaceMessageInGBRaw { get; private set; }
                public string NeedMoreSpaceMessageInMBRaw { get; private set; }
                public string NewQuizCreatedRaw { get; private set; }
                public string NoDownloadedItems { get; private set; }
                public string NoQuizAlertRaw { get; private set; }
                public string NotCompletedPurchase { get; private set; }
                public string NotEligibleToReceiveCredit { get; private set; }
                public string NotEnoughFreeSpace { get; private set; }
                public string NotRegistered { get; private set; }
                public string PleaseCompleteBeforeAccessingCourseRaw { get; private set; }
                public string PleaseCompleteOneOrMoreBeforeAccessingCourseRaw { get; private set; }
                public string PleaseConnectInternetToLogin { get; private set; }
                public string PleaseConnectInternetToReset { get; private set; }
                public string PleaseConnectInternetToStream { get; private set; }
                public string PleaseConnectInternetToSubmitEvaluation { get; private set; }
                public string PleaseConnectInternetToSubmitExam { get; private set; }
                public string PleaseEnterAllRequiredInformation { get; private set; }
                public string PleaseEnterFeedbackBeforeSubmitting { get; private set; }
                public string PleaseEnterYourCredential { get; private set; }
                public string PleaseEnterYourMessage { get; private set; }
                public string PleaseProceedToFillActivityEvaluation { get; private set; }
                public string PleaseProceedToWorkOnYourPostExamRaw { get; private set; }
                public string PleaseSelectQuestionIssueBeforeSubmitting { get; private set; }
                public string PleaseSelectQuizModeRaw { get; private set; }
                public string PopulationDataNotAvailable { get; private set; }
                public string ProblemAccessingScreen { get; private set; }
                public string ProblemOnDownloading { get; private set; }
                public string ProblemWhenDownloadingOnlineCourseRaw { get; private set; }
                public string ProceedToNextPart { get; private set; }
                public string ProceedToNextSectionRaw { get; private set; }
                public string ProgressHasBeenReset { get; private set; }
                public string PurchaseNotSuccessful { get; private set; }
                public string PurchaseRequired { get; private set; }
                public string PurchaseSuccessful { get; private set; }
                public string QuestionAvailableOnRaw { get; private set; }
                public string QuestionFeedbackDisplayAfterSubmitExam { get; private set; }
                public string QuestionRemoved { get; private set; }
                public string QuestionResponsesAndBookmarkSyncWithWeb { get; private set; }
                public string QuizTimeRemainingInDaysRaw { get; private set; }
                public string QuizTimeRemainingInHoursRaw { get; private set; }
                public string QuizTimeRemainingInMinutesRaw { get; private set; }
                public string QuizTimeRemainingInMinutesAndSecondsRaw { get; private set; }
                public string QuizTimerExpired { get; private set; }
                public string QuizTitleRaw { get; private set; }
                public string RedirectExternalURLPurchaseMessage { get; private set; }
                public string RequestResetRaw { get; private set; }
                public string ResetAnswerRaw { get; private set; }
                public string ResetIncorrectAnswerRaw { get; private set; }
                public string ResetIncorrectAnswerRequestNotSent { get; private set; }
                public string ResetRequestSubmitted { get; private set; }
                public string ResponseSuccessfullyRecorded { get; private set; }
                public string RetakeQuizNameRaw { get; private set; }

                /// <summary>
                /// Fills [COURSE_TITLE]. With a template such as "Access to [COURSE_TITLE] was
                /// revoked" and "Biology 101", the result is "Access to Biology 101 was revoked".
                /// </summary>
                public string ActivityAccessRevoked(string courseTitle)
                {
                    // Strings are immutable, so Replace builds a new string and
                    // ActivityAccessRevokedRaw keeps its token for the next call.
                    string resultantText = ActivityAccessRevokedRaw;
                    // string.Replace with a null new value would delete the token. This guard
                    // instead leaves "[COURSE_TITLE]" in the text when no title is given, so the
                    // gap stays visible.
                    if (courseTitle != null)
                    {
                        // Replace matches ordinally and case-sensitively and replaces every
                        // occurrence. A token written twice in the template gets the title twice,
                        // while "[course_title]" in lower case would not match at all.
                        resultantText = resultantText.Replace("[COURSE_TITLE]", courseTitle);
                    }
                    // Edge cases follow from the guard. If the template is null and courseTitle is
                    // null, the method returns null. If the template is null and courseTitle is
                    // not, the Replace call above throws NullReferenceException. An empty title
                    // removes the token entirely.
                    return resultantText;
                }

                /// <summary>
                /// Fills [ACTIVITY_PROGRESS] with whatever progress text the caller formatted. For
                /// example, "3 of 4" turns "Progress: [ACTIVITY_PROGRESS]" into "Progress: 3 of 4".
                /// No number formatting happens here.
                /// </summary>
                public string ActivityPartAssessmentProgress(string activityProgress)
                {
                    string resultantText = ActivityPartAssessmentProgressRaw;
                    if (activityProgress != null)
                    {
                        resultantText = resultantText.Replace("[ACTIVITY_PROGRESS]", activityProgress);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Uses the same [ACTIVITY_PROGRESS] token as ActivityPartAssessmentProgress but
                /// reads the grade template. One progress string can therefore feed either message.
                /// </summary>
                public string ActivityPartAssessmentProgressGrade(string activityProgress)
                {
                    string resultantText = ActivityPartAssessmentProgressGradeRaw;
                    if (activityProgress != null)
                    {
                        resultantText = resultantText.Replace("[ACTIVITY_PROGRESS]", activityProgress);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Two tokens are filled one after the other. With completed "2" and total "5",
                /// "Part [COMPLETED_ACTIVITY_PART] of [TOTAL_ACTIVITY_PART]" becomes "Part 2 of
                /// [TOTAL_ACTIVITY_PART]" and then "Part 2 of 5". Each argument is checked
                /// separately, so passing only the total leaves the completed token in place.
                /// </summary>
                public string ActivityPartProgress(string completedActivityPart, string totalActivityPart)
                {
                    string resultantText = ActivityPartProgressRaw;
                    if (completedActivityPart != null)
                    {
                        // This runs before the total is filled. Any "[TOTAL_ACTIVITY_PART]" text
                        // inside the completed value would itself be replaced by the next step.
                        resultantText = resultantText.Replace("[COMPLETED_ACTIVITY_PART]", completedActivityPart);
                    }
                    if (totalActivityPart != null)
                    {
                        resultantText = resultantText.Replace("[TOTAL_ACTIVITY_PART]", totalActivityPart);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [BOOKMARK_USERQUESTION_SEQUENCE] with the caller's string as given.
                /// Passing "12" yields, for example, "Question 12 bookmarked" from a template that
                /// holds the token where the number goes.
                /// </summary>
                public string BookmarkQuestionAssessmentDetail(string bookmarkUserquestionSequence)
                {
                    string resultantText = BookmarkQuestionAssessmentDetailRaw;
                    if (bookmarkUserquestionSequence != null)
                    {
                        resultantText = resultantText.Replace("[BOOKMARK_USERQUESTION_SEQUENCE]", bookmarkUserquestionSequence);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME]. The same token appears in many quiz messages below, so
                /// one quiz name string can be reused across them.
                /// </summary>
                public string CanReviewOrGenerateQuiz(string customQuizName)
                {
                    string resultantText = CanReviewOrGenerateQuizRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] into CompleteBeforeAccesingCourseRaw. It is not
                /// the same template as PleaseCompleteBeforeAccessingCourseRaw, though both take
                /// one activity name.
                /// </summary>
                public string CompleteBeforeAccesingCourse(string learningActivityName)
                {
                    string resultantText = CompleteBeforeAccesingCourseRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] in the locked-course message. Its body is the
                /// same as the two methods that follow, differing only in which template it copies.
                /// </summary>
                public string CoursesLocked(string learningActivityName)
                {
                    string resultantText = CoursesLockedRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Same one-token substitution as CoursesLocked, but starting from
                /// CoursesNoLongerBeAccessedRaw.
                /// </summary>
                public string CoursesNoLongerBeAccessed(string learningActivityName)
                {
                    string resultantText = CoursesNoLongerBeAccessedRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Same one-token substitution again, starting from CoursesNotCompatibleRaw. An
                /// empty name removes the token and leaves the surrounding template text as is.
                /// </summary>
                public string CoursesNotCompatible(string learningActivityName)
                {
                    string resultantText = CoursesNotCompatibleRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the create-quiz template. With "Cardio Review", a
                /// template "Create [CUSTOM_QUIZ_NAME]?" becomes "Create Cardio Review?".
                /// </summary>
                public string CreateNewQuiz(string customQuizName)
                {
                    string resultantText = CreateNewQuizRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// The size arrives as finished text such as "250 MB" and replaces
                /// [ACTIVITY_DOWNLOADED_SIZE] verbatim. Any unit or rounding has to be in the
                /// string the caller passes.
                /// </summary>
                public string DeleteCourse(string activityDownloadedSize)
                {
                    string resultantText = DeleteCourseRaw;
                    if (activityDownloadedSize != null)
                    {
                        resultantText = resultantText.Replace("[ACTIVITY_DOWNLOADED_SIZE]", activityDownloadedSize);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] into the delete-success template. It is
                /// independent of DeleteCourse, which takes a size rather than a name.
                /// </summary>
                public string DeleteSuccessful(string learningActivityName)
                {
                    string resultantText = DeleteSuccessfulRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the discard-quiz template. The plain DiscardQuiz
                /// property holds a separate message with no substitution.
                /// </summary>
                public string DiscardQuizName(string customQuizName)
                {
                    string resultantText = DiscardQuizNameRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] into the download-and-stream template.
                /// </summary>
                public string DownloadAndStreamMessage(string learningActivityName)
                {
                    string resultantText = DownloadAndStreamMessageRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [EXAM_NAME]. RequestReset, ResetAnswer and ResetIncorrectAnswer use the
                /// same token name, so one exam name string serves all of them.
                /// </summary>
                public string DownloadExamToContinue(string examName)
                {
                    string resultantText = DownloadExamToContinueRaw;
                    if (examName != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_NAME]", examName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// The estimated time is inserted as given into [ESTIMATED_TIME_LEFT]. A value such
                /// as "3 min" appears exactly so, and no conversion from seconds happens here.
                /// </summary>
                public string DownloadTimeRemainingInput(string estimatedTimeLeft)
                {
                    string resultantText = DownloadTimeRemainingInputRaw;
                    if (estimatedTimeLeft != null)
                    {
                        resultantText = resultantText.Replace("[ESTIMATED_TIME_LEFT]", estimatedTimeLeft);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Variant of the plain EvaluationPrompt property that names the activity through
                /// [LEARNING_ACTIVITY_NAME]. Passing null returns the template with the token still
                /// showing, not the plain prompt.
                /// </summary>
                public string EvaluationPromptWithActivityName(string learningActivityName)
                {
                    string resultantText = EvaluationPromptWithActivityNameRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [EXAM_EXPIRED_TIME] with a time the caller has already formatted. No date
                /// parsing or time-zone conversion takes place in this method.
                /// </summary>
                public string ExamAlreadyExpired(string examExpiredTime)
                {
                    string resultantText = ExamAlreadyExpiredRaw;
                    if (examExpiredTime != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_EXPIRED_TIME]", examExpiredTime);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [AVAILABLE_LOCAL_DATE]. The date text must already be in the user's local
                /// form, since it is copied unchanged.
                /// </summary>
                public string ExamAvailableOnLocalTime(string availableLocalDate)
                {
                    string resultantText = ExamAvailableOnLocalTimeRaw;
                    if (availableLocalDate != null)
                    {
                        resultantText = resultantText.Replace("[AVAILABLE_LOCAL_DATE]", availableLocalDate);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [EXAM_LOCAL_TIME] into the not-yet-available template. It uses a different
                /// token name from ExamAvailableOnLocalTime, so the two templates cannot share a
                /// placeholder by mistake.
                /// </summary>
                public string ExamNotYetAvailable(string examLocalTime)
                {
                    string resultantText = ExamNotYetAvailableRaw;
                    if (examLocalTime != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_LOCAL_TIME]", examLocalTime);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [ASSET_NAME] into the download-failure template.
                /// </summary>
                public string FailedToDownloadAsset(string assetName)
                {
                    string resultantText = FailedToDownloadAssetRaw;
                    if (assetName != null)
                    {
                        resultantText = resultantText.Replace("[ASSET_NAME]", assetName);
                    }
                    return resultantText;
                }

                public string FIleCannotOpenDueTechnicalIssue(string assetName)
                {
                    string resultantText = FIleCannotOpenDueTechnicalIssueRaw;
                    if (assetName != null)
                    {
                        resultantText = resultantText.Replace("[ASSET_NAME]", assetName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the fill-quiz-name template.
                /// </summary>
                public string FillQuizName(string customQuizName)
                {
                    string resultantText = FillQuizNameRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// This GB form and the MB form below differ only in the size token name. A size
                /// passed to the wrong one leaves its size token unreplaced. For example,
                /// "Pharmacology" and "1.2" fill [LEARNING_ACTIVITY_NAME] and
                /// [LEARNING_ACTIVITY_SIZE_IN_GB] in turn.
                /// </summary>
                public string InsufficientStorageInGB(string learningActivityName, string learningActivitySizeInGb)
                {
                    string resultantText = InsufficientStorageInGBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInGb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_GB]", learningActivitySizeInGb);
                    }
                    return resultantText;
                }

                /// <summary>
                /// MB counterpart of InsufficientStorageInGB. It replaces
                /// [LEARNING_ACTIVITY_SIZE_IN_MB], so "350" lands where that token sits. The unit
                /// label comes from the template text, not from this code.
                /// </summary>
                public string InsufficientStorageInMB(string learningActivityName, string learningActivitySizeInMb)
                {
                    string resultantText = InsufficientStorageInMBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInMb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_MB]", learningActivitySizeInMb);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [MAX_PRACTICE_COUNT] and then [CUSTOM_QUIZ_NAME]. With "5" and "Practice
                /// Set", a template "You can have [MAX_PRACTICE_COUNT] [CUSTOM_QUIZ_NAME]s" reads
                /// "You can have 5 Practice Sets". The count is a string, so any number formatting
                /// happens in the caller.
                /// </summary>
                public string MaxQuizCount(string maxPracticeCount, string customQuizName)
                {
                    string resultantText = MaxQuizCountRaw;
                    if (maxPracticeCount != null)
                    {
                        resultantText = resultantText.Replace("[MAX_PRACTICE_COUNT]", maxPracticeCount);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Same two tokens and order as MaxQuizCount, applied to MaxQuizOpenCountRaw.
                /// </summary>
                public string MaxQuizOpenCount(string maxPracticeCount, string customQuizName)
                {
                    string resultantText = MaxQuizOpenCountRaw;
                    if (maxPracticeCount != null)
                    {
                        resultantText = resultantText.Replace("[MAX_PRACTICE_COUNT]", maxPracticeCount);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills the start time, then the zone code. "9:00 AM" and "EST" give "... starts
                /// at 9:00 AM EST" for a template ending in "[SESSION_TIMEZONE_START_TIME]
                /// [TIMEZONE_CODE]".
                /// </summary>
                public string MeetingAccessibleBeforeStarts(string sessionTimezoneStartTime, string timezoneCode)
                {
                    string resultantText = MeetingAccessibleBeforeStartsRaw;
                    if (sessionTimezoneStartTime != null)
                    {
                        resultantText = resultantText.Replace("[SESSION_TIMEZONE_START_TIME]", sessionTimezoneStartTime);
                    }
                    if (timezoneCode != null)
                    {
                        resultantText = resultantText.Replace("[TIMEZONE_CODE]", timezoneCode);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills the activity name and the gigabyte size into the download-confirmation
                /// template. It uses the same two tokens as InsufficientStorageInGB, so the same
                /// pair of arguments fits both.
                /// </summary>
                public string MessageConfirmDownloadInGB(string learningActivityName, string learningActivitySizeInGb)
                {
                    string resultantText = MessageConfirmDownloadInGBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInGb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_GB]", learningActivitySizeInGb);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Megabyte counterpart of MessageConfirmDownloadInGB, with the same argument
                /// order: name first, then size.
                /// </summary>
                public string MessageConfirmDownloadInMB(string learningActivityName, string learningActivitySizeInMb)
                {
                    string resultantText = MessageConfirmDownloadInMBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInMb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_MB]", learningActivitySizeInMb);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Three tokens are filled in this order: name, activity size and extra space
                /// required. With "Anatomy", "2.5" and "0.8", each value lands at its own token. A
                /// null in any position leaves only that token showing.
                /// </summary>
                public string NeedMoreSpaceMessageInGB(string learningActivityName, string learningActivitySizeInGb, string moreSizeRequired)
                {
                    string resultantText = NeedMoreSpaceMessageInGBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInGb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_GB]", learningActivitySizeInGb);
                    }
                    if (moreSizeRequired != null)
                    {
                        resultantText = resultantText.Replace("[MORE_SIZE_REQUIRED]", moreSizeRequired);
                    }
                    return resultantText;
                }

                /// <summary>
                /// MB form of NeedMoreSpaceMessageInGB. [MORE_SIZE_REQUIRED] has no unit in its
                /// name, so the unit for that value comes from the caller's string or the template.
                /// </summary>
                public string NeedMoreSpaceMessageInMB(string learningActivityName, string learningActivitySizeInMb, string moreSizeRequired)
                {
                    string resultantText = NeedMoreSpaceMessageInMBRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (learningActivitySizeInMb != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_SIZE_IN_MB]", learningActivitySizeInMb);
                    }
                    if (moreSizeRequired != null)
                    {
                        resultantText = resultantText.Replace("[MORE_SIZE_REQUIRED]", moreSizeRequired);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills two different tokens, [CUSTOM_QUIZ_NAME] and then [QUIZ_NAME]. They do not
                /// clash, because "[QUIZ_NAME]" with its opening bracket never occurs inside
                /// "[CUSTOM_QUIZ_NAME]". Filling the custom name first therefore cannot eat part of
                /// the other token.
                /// </summary>
                public string NewQuizCreated(string customQuizName, string quizName)
                {
                    string resultantText = NewQuizCreatedRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    if (quizName != null)
                    {
                        resultantText = resultantText.Replace("[QUIZ_NAME]", quizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the no-quiz alert.
                /// </summary>
                public string NoQuizAlert(string customQuizName)
                {
                    string resultantText = NoQuizAlertRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] into PleaseCompleteBeforeAccessingCourseRaw. It
                /// is separate from CompleteBeforeAccesingCourse, and each reads its own template.
                /// </summary>
                public string PleaseCompleteBeforeAccessingCourse(string learningActivityName)
                {
                    string resultantText = PleaseCompleteBeforeAccessingCourseRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// The outstanding prerequisites come in as one string for
                /// [INCOMPLETED_PREQUISITE_ACTIVITY]. Several activities must be joined by the
                /// caller, for example "Module 1, Module 2". The activity name is substituted
                /// first.
                /// </summary>
                public string PleaseCompleteOneOrMoreBeforeAccessingCourse(string learningActivityName, string incompletedPrequisiteActivity)
                {
                    string resultantText = PleaseCompleteOneOrMoreBeforeAccessingCourseRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    if (incompletedPrequisiteActivity != null)
                    {
                        resultantText = resultantText.Replace("[INCOMPLETED_PREQUISITE_ACTIVITY]", incompletedPrequisiteActivity);
                    }
                    return resultantText;
                }

                /// <summary>
                /// [POSTEXAM_LOCALIZATION] takes text that the caller supplies, inserted without
                /// change.
                /// </summary>
                public string PleaseProceedToWorkOnYourPostExam(string postexamLocalization)
                {
                    string resultantText = PleaseProceedToWorkOnYourPostExamRaw;
                    if (postexamLocalization != null)
                    {
                        resultantText = resultantText.Replace("[POSTEXAM_LOCALIZATION]", postexamLocalization);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the quiz-mode prompt. It is separate from the
                /// plain LearningModeConfirmation and ExamModeConfirmation messages.
                /// </summary>
                public string PleaseSelectQuizMode(string customQuizName)
                {
                    string resultantText = PleaseSelectQuizModeRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [LEARNING_ACTIVITY_NAME] into the online-course download-problem template.
                /// </summary>
                public string ProblemWhenDownloadingOnlineCourse(string learningActivityName)
                {
                    string resultantText = ProblemWhenDownloadingOnlineCourseRaw;
                    if (learningActivityName != null)
                    {
                        resultantText = resultantText.Replace("[LEARNING_ACTIVITY_NAME]", learningActivityName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [NEXT_ACTIVITY_PART_DETAIL_NAME] with the upcoming section's name. The
                /// plain ProceedToNextPart property holds a separate message with no substitution.
                /// </summary>
                public string ProceedToNextSection(string nextActivityPartDetailName)
                {
                    string resultantText = ProceedToNextSectionRaw;
                    if (nextActivityPartDetailName != null)
                    {
                        resultantText = resultantText.Replace("[NEXT_ACTIVITY_PART_DETAIL_NAME]", nextActivityPartDetailName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [USER_QUESTION_START_DATE] with a date string already formatted by the
                /// caller.
                /// </summary>
                public string QuestionAvailableOn(string userQuestionStartDate)
                {
                    string resultantText = QuestionAvailableOnRaw;
                    if (userQuestionStartDate != null)
                    {
                        resultantText = resultantText.Replace("[USER_QUESTION_START_DATE]", userQuestionStartDate);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills the day count, then the quiz name. "3" and "Week 2 Quiz" fill
                /// [TIME_REMAINING_IN_DAYS] and [CUSTOM_QUIZ_NAME] respectively.
                /// </summary>
                public string QuizTimeRemainingInDays(string timeRemainingInDays, string customQuizName)
                {
                    string resultantText = QuizTimeRemainingInDaysRaw;
                    if (timeRemainingInDays != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_DAYS]", timeRemainingInDays);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Hours, minutes and quiz name are replaced in that order. For 1 hour 45 minutes
                /// the caller passes "1" and "45". The caller splits the duration; this method does
                /// no arithmetic.
                /// </summary>
                public string QuizTimeRemainingInHours(string timeRemainingInHours, string timeRemainingInMinutes, string customQuizName)
                {
                    string resultantText = QuizTimeRemainingInHoursRaw;
                    if (timeRemainingInHours != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_HOURS]", timeRemainingInHours);
                    }
                    if (timeRemainingInMinutes != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_MINUTES]", timeRemainingInMinutes);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [TIME_REMAINING_IN_MINUTES] and [CUSTOM_QUIZ_NAME]. The minute token has
                /// the same name as in QuizTimeRemainingInHours, so the same minutes string fits
                /// both.
                /// </summary>
                public string QuizTimeRemainingInMinutes(string timeRemainingInMinutes, string customQuizName)
                {
                    string resultantText = QuizTimeRemainingInMinutesRaw;
                    if (timeRemainingInMinutes != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_MINUTES]", timeRemainingInMinutes);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Minutes and seconds go in exactly as given. For 4 minutes 9 seconds, passing
                /// "04" and "09" keeps two digits, while "4" and "9" do not. No padding happens
                /// here.
                /// </summary>
                public string QuizTimeRemainingInMinutesAndSeconds(string timeRemainingInMinutes, string timeRemainingInSeconds, string customQuizName)
                {
                    string resultantText = QuizTimeRemainingInMinutesAndSecondsRaw;
                    if (timeRemainingInMinutes != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_MINUTES]", timeRemainingInMinutes);
                    }
                    if (timeRemainingInSeconds != null)
                    {
                        resultantText = resultantText.Replace("[TIME_REMAINING_IN_SECONDS]", timeRemainingInSeconds);
                    }
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills [CUSTOM_QUIZ_NAME] into the quiz-title template.
                /// </summary>
                public string QuizTitle(string customQuizName)
                {
                    string resultantText = QuizTitleRaw;
                    if (customQuizName != null)
                    {
                        resultantText = resultantText.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Fills exam name, minimum passing score and the user's score in turn. With
                /// "Final", "70" and "65", the scores appear as passed, with no percent sign or
                /// rounding added by this method.
                /// </summary>
                public string RequestReset(string examName, string minimumPassingScore, string userExamScore)
                {
                    string resultantText = RequestResetRaw;
                    if (examName != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_NAME]", examName);
                    }
                    if (minimumPassingScore != null)
                    {
                        resultantText = resultantText.Replace("[MINIMUM_PASSING_SCORE]", minimumPassingScore);
                    }
                    if (userExamScore != null)
                    {
                        resultantText = resultantText.Replace("[USER_EXAM_SCORE]", userExamScore);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Same three tokens and order as RequestReset, applied to ResetAnswerRaw, so the
                /// same argument triple works for both.
                /// </summary>
                public string ResetAnswer(string examName, string minimumPassingScore, string userExamScore)
                {
                    string resultantText = ResetAnswerRaw;
                    if (examName != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_NAME]", examName);
                    }
                    if (minimumPassingScore != null)
                    {
                        resultantText = resultantText.Replace("[MINIMUM_PASSING_SCORE]", minimumPassingScore);
                    }
                    if (userExamScore != null)
                    {
                        resultantText = resultantText.Replace("[USER_EXAM_SCORE]", userExamScore);
                    }
                    return resultantText;
                }

                /// <summary>
                /// Same three-token fill again, starting from ResetIncorrectAnswerRaw.
                /// ResetIncorrectAnswerRequestNotSent is a separate plain message with no tokens
                /// filled.
                /// </summary>
                public string ResetIncorrectAnswer(string examName, string minimumPassingScore, string userExamScore)
                {
                    string resultantText = ResetIncorrectAnswerRaw;
                    if (examName != null)
                    {
                        resultantText = resultantText.Replace("[EXAM_NAME]", examName);
                    }
                    if (minimumPassingScore != null)
                    {
                        resultantText = resultantText.Replace("[MINIMUM_PASSING_SCORE]", minimumPassingScore);
                    }
                    if (userExamScore != null)
                    {
                        resultantText = resultantText.Replace("[USER_EXAM_SCORE]", userExamScore);
                    }
                    return resultantText;
                }

            }

        }

    }

}
