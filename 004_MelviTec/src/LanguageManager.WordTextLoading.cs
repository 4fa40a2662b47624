/*
 * Copies localized interface strings from a flat key-to-text dictionary into the members of the
 * nested WordText object, with one indexer lookup per member. Each key is the member's name with
 * "Word_" in front, except that members ending in Raw read the key without that suffix. The 480
 * lookups run in a fixed sequence and none is guarded, so a missing key stops the load with a
 * KeyNotFoundException after the earlier members have already been overwritten. Keys in the map
 * that no line asks for are ignored.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using Plugin.Connectivity;
using System.Threading;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace MelviTec
{
    public partial class LanguageManager
    {
        public partial class LanguageLocalization
        {
            public partial class WordText
            {
                /// <summary>
                /// Overwrites every WordText member from the map, so calling it again with another
                /// language's map replaces all of them. The map must not be null, or the first
                /// lookup throws a NullReferenceException before anything is assigned. Every one of
                /// the 480 keys read below must be present, because the indexer throws
                /// KeyNotFoundException instead of returning a default. An empty map fails on the
                /// first key, "Word_About", and leaves every member unchanged.
                /// </summary>
                public void LoadFromLocalizationMap(Dictionary<string, string> localizationMap)
                {
                    // Nothing checks for null values: if the map holds null under "Word_About",
                    // About becomes null and loading goes on. Keys are matched with whatever
                    // comparer the caller built the dictionary with, so a map created
                    // case-insensitively would also accept "word_about" here.
                    About = localizationMap["Word_About"]; 
                    AcceptAndContinue = localizationMap["Word_AcceptAndContinue"]; 
                    AccessLocked = localizationMap["Word_AccessLocked"]; 
                    AccessMeeting = localizationMap["Word_AccessMeeting"]; 
                    AccessRestricted = localizationMap["Word_AccessRestricted"]; 
                    Activity = localizationMap["Word_Activity"]; 
                    ActivityCompleted = localizationMap["Word_ActivityCompleted"]; 
                    ActivityData = localizationMap["Word_ActivityData"]; 
                    ActivityStarted = localizationMap["Word_ActivityStarted"]; 
                    // The first member ending in Raw reads its text from
                    // "Word_ActivityStatisticAssignments", without the suffix. If that key is
                    // missing, the nine members above already hold the new language and the rest
                    // keep their previous text.
                    ActivityStatisticAssignmentsRaw = localizationMap["Word_ActivityStatisticAssignments"]; 
                    ActivityStatisticModulesRaw = localizationMap["Word_ActivityStatisticModules"]; 
                    ActivityStatisticQuestionRaw = localizationMap["Word_ActivityStatisticQuestion"]; 
                    Agree = localizationMap["Word_Agree"]; 
                    AlaCarte = localizationMap["Word_AlaCarte"]; 
                    Alert = localizationMap["Word_Alert"]; 
                    All = localizationMap["Word_All"]; 
                    AllCategorySelected = localizationMap["Word_AllCategorySelected"]; 
                    AllCourses = localizationMap["Word_AllCourses"]; 
                    AllQuestion = localizationMap["Word_AllQuestion"]; 
                    AllQuestions = localizationMap["Word_AllQuestions"]; 
                    AllQuestionsAnswered = localizationMap["Word_AllQuestionsAnswered"]; 
                    AlreadySubmitted = localizationMap["Word_AlreadySubmitted"]; 
                    Answered = localizationMap["Word_Answered"]; 
                    AnsweredQuestion = localizationMap["Word_AnsweredQuestion"]; 
                    Approved = localizationMap["Word_Approved"]; 
                    Assessment = localizationMap["Word_Assessment"]; 
                    AssessmentCompleted = localizationMap["Word_AssessmentCompleted"]; 
                    AssessmentExam = localizationMap["Word_AssessmentExam"]; 
                    // Key naming traced: the member AssetCountContentTypeRaw drops "Raw" and adds
                    // the prefix, so the lookup is "Word_AssetCountContentType". A map entry named
                    // "Word_AssetCountContentTypeRaw" would never be read.
                    AssetCountContentTypeRaw = localizationMap["Word_AssetCountContentType"]; 
                    Assignment = localizationMap["Word_Assignment"]; 
                    AssignmentAudio = localizationMap["Word_AssignmentAudio"]; 
                    AssignmentCompleted = localizationMap["Word_AssignmentCompleted"]; 
                    AssignmentFailedScoreRaw = localizationMap["Word_AssignmentFailedScore"]; 
                    AssignmentPassScoreRaw = localizationMap["Word_AssignmentPassScore"]; 
                    AssignmentRedoRequested = localizationMap["Word_AssignmentRedoRequested"]; 
                    Attended = localizationMap["Word_Attended"]; 
                    Authenticating = localizationMap["Word_Authenticating"]; 
                    // The key is spelled exactly as the member name: "Word_AvaiabilityReason".
                    // With the default case-sensitive comparer, any other spelling in the map
                    // raises KeyNotFoundException here, after 37 members have been updated.
                    AvaiabilityReasonRaw = localizationMap["Word_AvaiabilityReason"]; 
                    AvailabilityDateRaw = localizationMap["Word_AvailabilityDate"]; 
                    Back = localizationMap["Word_Back"]; 
                    BonusContent = localizationMap["Word_BonusContent"]; 
                    BonusContentCompleted = localizationMap["Word_BonusContentCompleted"]; 
                    Bookmark = localizationMap["Word_Bookmark"]; 
                    BookmarkAdded = localizationMap["Word_BookmarkAdded"]; 
                    Bookmarked = localizationMap["Word_Bookmarked"]; 
                    BookmarkedQuestion = localizationMap["Word_BookmarkedQuestion"]; 
                    BookmarkRemoved = localizationMap["Word_BookmarkRemoved"]; 
                    Bookmarks = localizationMap["Word_Bookmarks"]; 
                    Browse = localizationMap["Word_Browse"]; 
                    Calculating = localizationMap["Word_Calculating"]; 
                    CalculatingTimeRemaining = localizationMap["Word_CalculatingTimeRemaining"]; 
                    Cancelled = localizationMap["Word_Cancelled"]; 
                    CancelPurchase = localizationMap["Word_CancelPurchase"]; 
                    // A failure on this key leaves 53 members holding the new language while every
                    // member from here to the end still holds its earlier text. Callers that catch
                    // the exception must expect WordText to mix two languages.
                    CannotContactServerToDownloadExamRaw = localizationMap["Word_CannotContactServerToDownloadExam"]; 
                    CannotFindVideo = localizationMap["Word_CannotFindVideo"]; 
                    CannotOpenFile = localizationMap["Word_CannotOpenFile"]; 
                    CannotRetrieveClassData = localizationMap["Word_CannotRetrieveClassData"]; 
                    CannotRetrieveCredit = localizationMap["Word_CannotRetrieveCredit"]; 
                    CannotRetriveDataFromServer = localizationMap["Word_CannotRetriveDataFromServer"]; 
                    CannotRetriveDataFromServerTryAgain = localizationMap["Word_CannotRetriveDataFromServerTryAgain"]; 
                    CannotSubmitExam = localizationMap["Word_CannotSubmitExam"]; 
                    Categories = localizationMap["Word_Categories"]; 
                    // Lookups go by name only. Entries appear in mostly alphabetical order, but
                    // nothing depends on that order except which members are already set when a
                    // later key turns out to be missing.
                    CategorySelectedCountRaw = localizationMap["Word_CategorySelectedCount"]; 
                    ChangeLanguage = localizationMap["Word_ChangeLanguage"]; 
                    CheckAnswer = localizationMap["Word_CheckAnswer"]; 
                    ChooseQuizModeRaw = localizationMap["Word_ChooseQuizMode"]; 
                    Claim = localizationMap["Word_Claim"]; 
                    ClaimCredit = localizationMap["Word_ClaimCredit"]; 
                    Claimed = localizationMap["Word_Claimed"]; 
                    ClassAverage = localizationMap["Word_ClassAverage"]; 
                    ClassScore = localizationMap["Word_ClassScore"]; 
                    Close = localizationMap["Word_Close"]; 
                    Completed = localizationMap["Word_Completed"]; 
                    Completing = localizationMap["Word_Completing"]; 
                    CompletionAllOf = localizationMap["Word_CompletionAllOf"]; 
                    CompletionOneOf = localizationMap["Word_CompletionOneOf"]; 
                    ConfirmDownload = localizationMap["Word_ConfirmDownload"]; 
                    ConfirmReset = localizationMap["Word_ConfirmReset"]; 
                    ConfirmStream = localizationMap["Word_ConfirmStream"]; 
                    ConnectionRequired = localizationMap["Word_ConnectionRequired"]; 
                    ContactRegistration = localizationMap["Word_ContactRegistration"]; 
                    ContactUs = localizationMap["Word_ContactUs"]; 
                    Content = localizationMap["Word_Content"]; 
                    Continue = localizationMap["Word_Continue"]; 
                    Correct = localizationMap["Word_Correct"]; 
                    CorrectAnswers = localizationMap["Word_CorrectAnswers"]; 
                    CorrectAnswerWrong = localizationMap["Word_CorrectAnswerWrong"]; 
                    CorrectlyAnswerQuestion = localizationMap["Word_CorrectlyAnswerQuestion"]; 
                    // The text is stored as it is and nothing in this method inserts values into
                    // it. "Word_CountMins" and "Word_Mins" are separate keys and both are
                    // required.
                    CountMinsRaw = localizationMap["Word_CountMins"]; 
                    Course = localizationMap["Word_Course"]; 
                    CourseAlreadyExpired = localizationMap["Word_CourseAlreadyExpired"]; 
                    // Both "Word_CourseAlreadyExpired" and "Word_CourseAlreadyExpiredOn" must be
                    // present, because each fills its own member. Supplying only one of them still
                    // throws on the other.
                    CourseAlreadyExpiredOnRaw = localizationMap["Word_CourseAlreadyExpiredOn"]; 
                    CourseCompleted = localizationMap["Word_CourseCompleted"]; 
                    CourseLocked = localizationMap["Word_CourseLocked"]; 
                    CourseModules = localizationMap["Word_CourseModules"]; 
                    Courses = localizationMap["Word_Courses"]; 
                    CoursesNotCompatible = localizationMap["Word_CoursesNotCompatible"]; 
                    Create = localizationMap["Word_Create"]; 
                    CreateAccount = localizationMap["Word_CreateAccount"]; 
                    CreateNewQuiz = localizationMap["Word_CreateNewQuiz"]; 
                    // The map is only read. No entry is removed or changed, so the caller's
                    // dictionary keeps every key after loading and can be passed again.
                    CreateQuizNameRaw = localizationMap["Word_CreateQuizName"]; 
                    CredentialRequired = localizationMap["Word_CredentialRequired"]; 
                    Credit = localizationMap["Word_Credit"]; 
                    CreditInfo = localizationMap["Word_CreditInfo"]; 
                    CreditRetrievalFailed = localizationMap["Word_CreditRetrievalFailed"]; 
                    CreditSubmissionFailed = localizationMap["Word_CreditSubmissionFailed"]; 
                    CreditSubmitted = localizationMap["Word_CreditSubmitted"]; 
                    Day = localizationMap["Word_Day"]; 
                    Delete = localizationMap["Word_Delete"]; 
                    DeleteConfirmation = localizationMap["Word_DeleteConfirmation"]; 
                    DeleteSuccessful = localizationMap["Word_DeleteSuccessful"]; 
                    Description = localizationMap["Word_Description"]; 
                    Details = localizationMap["Word_Details"]; 
                    // The key keeps the member's capital "ID": "Word_DeviceID". Under the default
                    // comparer, a map that uses "Word_DeviceId" fails here after 113 members have
                    // been updated.
                    DeviceID = localizationMap["Word_DeviceID"]; 
                    DiscardQuiz = localizationMap["Word_DiscardQuiz"]; 
                    DiscardQuizNameRaw = localizationMap["Word_DiscardQuizName"]; 
                    Disclosure = localizationMap["Word_Disclosure"]; 
                    Done = localizationMap["Word_Done"]; 
                    DontRemindMe = localizationMap["Word_DontRemindMe"]; 
                    Download = localizationMap["Word_Download"]; 
                    DownloadCourse = localizationMap["Word_DownloadCourse"]; 
                    DownloadExam = localizationMap["Word_DownloadExam"]; 
                    // The lookup is "Word_DownloadExamInput". The Raw suffix never appears in any
                    // key read by this method.
                    DownloadExamInputRaw = localizationMap["Word_DownloadExamInput"]; 
                    DownloadFailed = localizationMap["Word_DownloadFailed"]; 
                    Downloading = localizationMap["Word_Downloading"]; 
                    DownloadingContent = localizationMap["Word_DownloadingContent"]; 
                    DownloadingExam = localizationMap["Word_DownloadingExam"]; 
                    DownloadingProcessRaw = localizationMap["Word_DownloadingProcess"]; 
                    DownloadOption = localizationMap["Word_DownloadOption"]; 
                    DownloadQueued = localizationMap["Word_DownloadQueued"]; 
                    // "Word_DownloadSizeInGB" and "Word_DownloadSizeInMB" are separate required
                    // keys. This method does not choose between them; it loads both
                    // unconditionally.
                    DownloadSizeInGBRaw = localizationMap["Word_DownloadSizeInGB"]; 
                    DownloadSizeInMBRaw = localizationMap["Word_DownloadSizeInMB"]; 
                    Easiest = localizationMap["Word_Easiest"]; 
                    EncryptingPersonalInformation = localizationMap["Word_EncryptingPersonalInformation"]; 
                    EncryptingUserData = localizationMap["Word_EncryptingUserData"]; 
                    EnterDataFieldNameRaw = localizationMap["Word_EnterDataFieldName"]; 
                    EnterFeedback = localizationMap["Word_EnterFeedback"]; 
                    EstablishingSynchronizationPoints = localizationMap["Word_EstablishingSynchronizationPoints"]; 
                    Evaluation = localizationMap["Word_Evaluation"]; 
                    EvaluationCompleted = localizationMap["Word_EvaluationCompleted"]; 
                    EvaluationSubmitted = localizationMap["Word_EvaluationSubmitted"]; 
                    Event = localizationMap["Word_Event"]; 
                    Exam = localizationMap["Word_Exam"]; 
                    ExamAvailableNow = localizationMap["Word_ExamAvailableNow"]; 
                    ExamCompleted = localizationMap["Word_ExamCompleted"]; 
                    ExamDescription = localizationMap["Word_ExamDescription"]; 
                    // Two near-identical keys, "Word_ExamEndDate" and
                    // "Word_ExamEndDateInLocalTime", load into separate members. A typo in either
                    // one throws and stops all loading below this point.
                    ExamEndDateRaw = localizationMap["Word_ExamEndDate"]; 
                    ExamEndDateInLocalTimeRaw = localizationMap["Word_ExamEndDateInLocalTime"]; 
                    ExamExpired = localizationMap["Word_ExamExpired"]; 
                    ExamFailed = localizationMap["Word_ExamFailed"]; 
                    Examination = localizationMap["Word_Examination"]; 
                    ExaminationMode = localizationMap["Word_ExaminationMode"]; 
                    ExamMode = localizationMap["Word_ExamMode"]; 
                    ExamSubmission = localizationMap["Word_ExamSubmission"]; 
                    ExamSubmissionFailed = localizationMap["Word_ExamSubmissionFailed"]; 
                    ExamSubmissionSuccessful = localizationMap["Word_ExamSubmissionSuccessful"]; 
                    ExamTimedOut = localizationMap["Word_ExamTimedOut"]; 
                    ExamUnavailable = localizationMap["Word_ExamUnavailable"]; 
                    Expired = localizationMap["Word_Expired"]; 
                    ExtractZip = localizationMap["Word_ExtractZip"]; 
                    Failed = localizationMap["Word_Failed"]; 
                    FailedToRetrieveData = localizationMap["Word_FailedToRetrieveData"]; 
                    Favorites = localizationMap["Word_Favorites"]; 
                    Featured = localizationMap["Word_Featured"]; 
                    Feedback = localizationMap["Word_Feedback"]; 
                    FeedbackRequired = localizationMap["Word_FeedbackRequired"]; 
                    FeedbackSent = localizationMap["Word_FeedbackSent"]; 
                    FetchingPopulationData = localizationMap["Word_FetchingPopulationData"]; 
                    FieldRequired = localizationMap["Word_FieldRequired"]; 
                    // The shortest Raw member traced: FigureRaw reads "Word_Figure". A failure
                    // here leaves 169 members updated and the remaining 311 unchanged.
                    FigureRaw = localizationMap["Word_Figure"]; 
                    Filter = localizationMap["Word_Filter"]; 
                    // "Word_FilterAllCourseCount" and "Word_FilterCourseCount" are both required.
                    // Because the indexer never falls back to another key, one cannot stand in for
                    // the other.
                    FilterAllCourseCountRaw = localizationMap["Word_FilterAllCourseCount"]; 
                    FilterCourseCountRaw = localizationMap["Word_FilterCourseCount"]; 
                    FinalizingUserExperience = localizationMap["Word_FinalizingUserExperience"]; 
                    Finished = localizationMap["Word_Finished"]; 
                    FinishedMinutesRaw = localizationMap["Word_FinishedMinutes"]; 
                    ForgotPassword = localizationMap["Word_ForgotPassword"]; 
                    Free = localizationMap["Word_Free"]; 
                    Generate = localizationMap["Word_Generate"]; 
                    GetStarted = localizationMap["Word_GetStarted"]; 
                    GoodToGo = localizationMap["Word_GoodToGo"]; 
                    GotIt = localizationMap["Word_GotIt"]; 
                    GrantingAccess = localizationMap["Word_GrantingAccess"]; 
                    Hardest = localizationMap["Word_Hardest"]; 
                    Home = localizationMap["Word_Home"]; 
                    Hour = localizationMap["Word_Hour"]; 
                    IncompatibleFileDetected = localizationMap["Word_IncompatibleFileDetected"]; 
                    IncompleteEvaluation = localizationMap["Word_IncompleteEvaluation"]; 
                    InCorrectlyAnswerQuestion = localizationMap["Word_InCorrectlyAnswerQuestion"]; 
                    Information = localizationMap["Word_Information"]; 
                    InProgress = localizationMap["Word_InProgress"]; 
                    InsufficientFreeSpace = localizationMap["Word_InsufficientFreeSpace"]; 
                    InsufficientStorage = localizationMap["Word_InsufficientStorage"]; 
                    IntroductionVideo = localizationMap["Word_IntroductionVideo"]; 
                    InvalidInput = localizationMap["Word_InvalidInput"]; 
                    InWaitlist = localizationMap["Word_InWaitlist"]; 
                    // The value goes in unchanged. Whitespace or placeholders inside the text pass
                    // straight through to ItemCountRemainingRaw.
                    ItemCountRemainingRaw = localizationMap["Word_ItemCountRemaining"]; 
                    KeepMeLoggedIn = localizationMap["Word_KeepMeLoggedIn"]; 
                    Larger = localizationMap["Word_Larger"]; 
                    Largest = localizationMap["Word_Largest"]; 
                    LastVisitedFirst = localizationMap["Word_LastVisitedFirst"]; 
                    Later = localizationMap["Word_Later"]; 
                    Learning = localizationMap["Word_Learning"]; 
                    // The three learning-activity size keys that follow (GB, MB and less than one
                    // MB) are independent lookups, and all three must exist even if a language
                    // only uses one of them.
                    LearningActivitySizeInGBRaw = localizationMap["Word_LearningActivitySizeInGB"]; 
                    LearningActivitySizeInMBRaw = localizationMap["Word_LearningActivitySizeInMB"]; 
                    // Unlike the two entries above it, this member has no Raw suffix, so its key
                    // is the plain name with the prefix: "Word_LearningActivitySizeLessThanOneMB".
                    LearningActivitySizeLessThanOneMB = localizationMap["Word_LearningActivitySizeLessThanOneMB"]; 
                    LearningCompleted = localizationMap["Word_LearningCompleted"]; 
                    LearningContentCompleted = localizationMap["Word_LearningContentCompleted"]; 
                    LearningMode = localizationMap["Word_LearningMode"]; 
                    LeaveTheApp = localizationMap["Word_LeaveTheApp"]; 
                    LegalInfo = localizationMap["Word_LegalInfo"]; 
                    Listened = localizationMap["Word_Listened"]; 
                    ListenedCompleted = localizationMap["Word_ListenedCompleted"]; 
                    ListenedProgressRaw = localizationMap["Word_ListenedProgress"]; 
                    Loading = localizationMap["Word_Loading"]; 
                    LoadingContent = localizationMap["Word_LoadingContent"]; 
                    LoadingCourse = localizationMap["Word_LoadingCourse"]; 
                    LoadingData = localizationMap["Word_LoadingData"]; 
                    LoadingExam = localizationMap["Word_LoadingExam"]; 
                    Locked = localizationMap["Word_Locked"]; 
                    Login = localizationMap["Word_Login"]; 
                    LoginFailed = localizationMap["Word_LoginFailed"]; 
                    LoginName = localizationMap["Word_LoginName"]; 
                    LogOff = localizationMap["Word_LogOff"]; 
                    ManageDownloads = localizationMap["Word_ManageDownloads"]; 
                    MarkAsCompleted = localizationMap["Word_MarkAsCompleted"]; 
                    // The map is indexed once per member, so if two members read the same key they
                    // would get the same string. Here every member reads a different key.
                    MaxCreditInputRaw = localizationMap["Word_MaxCreditInput"]; 
                    MaxPracticeLimit = localizationMap["Word_MaxPracticeLimit"]; 
                    MessageCenter = localizationMap["Word_MessageCenter"]; 
                    MessageRequired = localizationMap["Word_MessageRequired"]; 
                    MessageSent = localizationMap["Word_MessageSent"]; 
                    Mins = localizationMap["Word_Mins"]; 
                    Minute = localizationMap["Word_Minute"]; 
                    // "Word_Mins", "Word_Minute" and "Word_MinutesRemaining" are distinct keys.
                    // Each must be present even though they look alike.
                    MinutesRemainingRaw = localizationMap["Word_MinutesRemaining"]; 
                    More = localizationMap["Word_More"]; 
                    MyCourses = localizationMap["Word_MyCourses"]; 
                    MyExams = localizationMap["Word_MyExams"]; 
                    Name = localizationMap["Word_Name"]; 
                    NameAlreadyUsed = localizationMap["Word_NameAlreadyUsed"]; 
                    NavigateError = localizationMap["Word_NavigateError"]; 
                    NeedMoreSpace = localizationMap["Word_NeedMoreSpace"]; 
                    NewestFirst = localizationMap["Word_NewestFirst"]; 
                    NewExam = localizationMap["Word_NewExam"]; 
                    NewMessage = localizationMap["Word_NewMessage"]; 
                    NoAssetFound = localizationMap["Word_NoAssetFound"]; 
                    NoBookmark = localizationMap["Word_NoBookmark"]; 
                    NoCaption = localizationMap["Word_NoCaption"]; 
                    NoCommentaryAvailable = localizationMap["Word_NoCommentaryAvailable"]; 
                    NoConnection = localizationMap["Word_NoConnection"]; 
                    NoContent = localizationMap["Word_NoContent"]; 
                    NoCourseFound = localizationMap["Word_NoCourseFound"]; 
                    NoCredit = localizationMap["Word_NoCredit"]; 
                    NoCredits = localizationMap["Word_NoCredits"]; 
                    NoMainSystemID = localizationMap["Word_NoMainSystemID"]; 
                    NoMessageFound = localizationMap["Word_NoMessageFound"]; 
                    NoMicrophoneAccess = localizationMap["Word_NoMicrophoneAccess"]; 
                    NoName = localizationMap["Word_NoName"]; 
                    NoQuestion = localizationMap["Word_NoQuestion"]; 
                    NoQuestions = localizationMap["Word_NoQuestions"]; 
                    NoReferencesAvailable = localizationMap["Word_NoReferencesAvailable"]; 
                    // The key must match the member's own spelling: "Word_NoRemediatonAvailable".
                    // With a case-sensitive dictionary, even a one-letter difference throws
                    // KeyNotFoundException here.
                    NoRemediatonAvailableRaw = localizationMap["Word_NoRemediatonAvailable"]; 
                    NoResponse = localizationMap["Word_NoResponse"]; 
                    Normal = localizationMap["Word_Normal"]; 
                    NotAvailable = localizationMap["Word_NotAvailable"]; 
                    NotCompleted = localizationMap["Word_NotCompleted"]; 
                    NotDownloaded = localizationMap["Word_NotDownloaded"]; 
                    Note = localizationMap["Word_Note"]; 
                    NotEligible = localizationMap["Word_NotEligible"]; 
                    Notification = localizationMap["Word_Notification"]; 
                    NoTimeLimit = localizationMap["Word_NoTimeLimit"]; 
                    NotPaid = localizationMap["Word_NotPaid"]; 
                    NotRegistered = localizationMap["Word_NotRegistered"]; 
                    NotReleased = localizationMap["Word_NotReleased"]; 
                    NotScored = localizationMap["Word_NotScored"]; 
                    NotStarted = localizationMap["Word_NotStarted"]; 
                    NumberOfQuestion = localizationMap["Word_NumberOfQuestion"]; 
                    OlderFirst = localizationMap["Word_OlderFirst"]; 
                    OneQuestion = localizationMap["Word_OneQuestion"]; 
                    OneQuestionRemaining = localizationMap["Word_OneQuestionRemaining"]; 
                    OnlineMeeting = localizationMap["Word_OnlineMeeting"]; 
                    // If the map supplies an empty string for this key, Oops becomes empty and
                    // loading continues, because only a missing key stops the method.
                    Oops = localizationMap["Word_Oops"];
                    OpenBrowser = localizationMap["Word_OpenBrowser"]; 
                    Optional = localizationMap["Word_Optional"]; 
                    // OptionLetterRaw reads "Word_OptionLetter". The stored text is not checked or
                    // parsed, so any placeholder it contains stays as written.
                    OptionLetterRaw = localizationMap["Word_OptionLetter"]; 
                    // The key is "Word_OR" in capitals. A map created with the default comparer
                    // will not match "Word_Or" or "Word_or" and throws here, after 284 members
                    // have been updated.
                    OR = localizationMap["Word_OR"]; 
                    Other = localizationMap["Word_Other"]; 
                    Others = localizationMap["Word_Others"]; 
                    OthersFeedbackRaw = localizationMap["Word_OthersFeedback"]; 
                    Overall = localizationMap["Word_Overall"]; 
                    Overview = localizationMap["Word_Overview"]; 
                    ParticipantScore = localizationMap["Word_ParticipantScore"]; 
                    // The key follows the member spelling, "Word_ParticipatStatistic", with the
                    // Raw suffix removed. No other key is tried if this one is absent.
                    ParticipatStatisticRaw = localizationMap["Word_ParticipatStatistic"]; 
                    Password = localizationMap["Word_Password"]; 
                    PendingAssignmentReview = localizationMap["Word_PendingAssignmentReview"]; 
                    PendingReview = localizationMap["Word_PendingReview"]; 
                    PinchToChangeTextSize = localizationMap["Word_PinchToChangeTextSize"]; 
                    Playing = localizationMap["Word_Playing"]; 
                    PleaseConnectToInternet = localizationMap["Word_PleaseConnectToInternet"]; 
                    PleaseConnectToInternetToDownload = localizationMap["Word_PleaseConnectToInternetToDownload"]; 
                    PleaseWait = localizationMap["Word_PleaseWait"]; 
                    PostExamCompleted = localizationMap["Word_PostExamCompleted"]; 
                    PostTest = localizationMap["Word_PostTest"]; 
                    PreExamCompleted = localizationMap["Word_PreExamCompleted"]; 
                    PreparingContent = localizationMap["Word_PreparingContent"]; 
                    Prerequisite = localizationMap["Word_Prerequisite"]; 
                    PreTest = localizationMap["Word_PreTest"]; 
                    PrivacyPolicy = localizationMap["Word_PrivacyPolicy"]; 
                    Proceed = localizationMap["Word_Proceed"]; 
                    ProgressReset = localizationMap["Word_ProgressReset"]; 
                    PullToSync = localizationMap["Word_PullToSync"]; 
                    Purchase = localizationMap["Word_Purchase"]; 
                    PurchaseCourse = localizationMap["Word_PurchaseCourse"]; 
                    PurchaseFailed = localizationMap["Word_PurchaseFailed"]; 
                    PurchaseFromQUANOVAN = localizationMap["Word_PurchaseFromQUANOVAN"]; 
                    // Each purchase-related string below is a separate required lookup. A
                    // translation that leaves any of them out makes the whole call throw partway
                    // through.
                    PurchaseFromProvider = localizationMap["Word_PurchaseFromProvider"]; 
                    PurchaseRequired = localizationMap["Word_PurchaseRequired"]; 
                    PurchaseSuccessful = localizationMap["Word_PurchaseSuccessful"]; 
                    PushingLogs = localizationMap["Word_PushingLogs"]; 
                    QuestionAnswered = localizationMap["Word_QuestionAnswered"]; 
                    // Every Raw member in the question-count block that starts here reads its key
                    // without the suffix, for example QuestionAnsweredCountRaw from
                    // "Word_QuestionAnsweredCount".
                    QuestionAnsweredCountRaw = localizationMap["Word_QuestionAnsweredCount"]; 
                    QuestionAvailableRaw = localizationMap["Word_QuestionAvailable"]; 
                    QuestionCorrectCountRaw = localizationMap["Word_QuestionCorrectCount"]; 
                    QuestionCount = localizationMap["Word_QuestionCount"]; 
                    QuestionCountInputRaw = localizationMap["Word_QuestionCountInput"]; 
                    // "Word_QuestionCountNewLinesInput" and "Word_QuestionCountInput" are separate
                    // keys. Both must exist even when their translations are the same text.
                    QuestionCountNewLinesInputRaw = localizationMap["Word_QuestionCountNewLinesInput"]; 
                    QuestionDifficulities = localizationMap["Word_QuestionDifficulities"]; 
                    QuestionHasDuplicatedAnswerOption = localizationMap["Word_QuestionHasDuplicatedAnswerOption"]; 
                    QuestionHasMissingImage = localizationMap["Word_QuestionHasMissingImage"]; 
                    QuestionIsConfusing = localizationMap["Word_QuestionIsConfusing"]; 
                    QuestionIssue = localizationMap["Word_QuestionIssue"]; 
                    Questions = localizationMap["Word_Questions"]; 
                    // "Word_QuestionsCount" and "Word_QuestionCount" differ by one letter and feed
                    // different members. Swapping them in the map gives no error, only the wrong
                    // text in each member.
                    QuestionsCountRaw = localizationMap["Word_QuestionsCount"]; 
                    QuestionsCountNewLinesRaw = localizationMap["Word_QuestionsCountNewLines"]; 
                    QuestionSeriesCountRaw = localizationMap["Word_QuestionSeriesCount"]; 
                    QuestionsRemainingRaw = localizationMap["Word_QuestionsRemaining"]; 
                    QuestionType = localizationMap["Word_QuestionType"]; 
                    QuestionWithNotes = localizationMap["Word_QuestionWithNotes"]; 
                    QuizCompleteRaw = localizationMap["Word_QuizComplete"]; 
                    QuizMode = localizationMap["Word_QuizMode"]; 
                    QuizModeInputRaw = localizationMap["Word_QuizModeInput"]; 
                    QuizNameRaw = localizationMap["Word_QuizName"]; 
                    // The hours and minutes variants of the quiz time are both loaded
                    // unconditionally. Which one is shown is decided outside this method.
                    QuizTimeInHoursRaw = localizationMap["Word_QuizTimeInHours"]; 
                    QuizTimeInMinutesRaw = localizationMap["Word_QuizTimeInMinutes"]; 
                    Random = localizationMap["Word_Random"]; 
                    ReadyForPurchase = localizationMap["Word_ReadyForPurchase"]; 
                    ReadyToRecord = localizationMap["Word_ReadyToRecord"]; 
                    ReadyToSubmit = localizationMap["Word_ReadyToSubmit"]; 
                    Recent = localizationMap["Word_Recent"]; 
                    Recommended = localizationMap["Word_Recommended"]; 
                    // A failure here leaves 349 members updated. Because nothing is rolled back, a
                    // retry with a corrected map is the only way to get consistent text.
                    RecordedWithMinutesSecondRaw = localizationMap["Word_RecordedWithMinutesSecond"]; 
                    Recording = localizationMap["Word_Recording"]; 
                    RecoverPassword = localizationMap["Word_RecoverPassword"]; 
                    // The member and its key share the same spelling, "Word_Refrence", so the map
                    // must use that exact key for the lookup to succeed.
                    Refrence = localizationMap["Word_Refrence"]; 
                    Refresh = localizationMap["Word_Refresh"]; 
                    Registered = localizationMap["Word_Registered"]; 
                    RemindMeLater = localizationMap["Word_RemindMeLater"]; 
                    RequestAnswerReset = localizationMap["Word_RequestAnswerReset"]; 
                    RequestNotSent = localizationMap["Word_RequestNotSent"]; 
                    RequestRejected = localizationMap["Word_RequestRejected"]; 
                    RequestSubmitted = localizationMap["Word_RequestSubmitted"]; 
                    RequestSuccessful = localizationMap["Word_RequestSuccessful"]; 
                    RequiredInfo = localizationMap["Word_RequiredInfo"]; 
                    // RequiredTimeRaw reads "Word_RequiredTime". Placeholders in the text are kept
                    // as they are for whatever formats it later.
                    RequiredTimeRaw = localizationMap["Word_RequiredTime"]; 
                    Reset = localizationMap["Word_Reset"]; 
                    ResetAnswers = localizationMap["Word_ResetAnswers"]; 
                    ResetApp = localizationMap["Word_ResetApp"]; 
                    ResetFailed = localizationMap["Word_ResetFailed"]; 
                    ResetIncorrectAnswers = localizationMap["Word_ResetIncorrectAnswers"]; 
                    ResetSuccessful = localizationMap["Word_ResetSuccessful"]; 
                    ResettingExam = localizationMap["Word_ResettingExam"]; 
                    ResponseSuccessfullyRecorded = localizationMap["Word_ResponseSuccessfullyRecorded"]; 
                    Retake = localizationMap["Word_Retake"]; 
                    // RetakeQuizNameRaw, like DiscardQuizNameRaw and CreateQuizNameRaw above, is
                    // loaded as plain text. Nothing here checks that the three texts share the
                    // same placeholders.
                    RetakeQuizNameRaw = localizationMap["Word_RetakeQuizName"]; 
                    RetrievingCreditInformation = localizationMap["Word_RetrievingCreditInformation"]; 
                    RetrievingLatestCatalog = localizationMap["Word_RetrievingLatestCatalog"]; 
                    RetrievingLatestData = localizationMap["Word_RetrievingLatestData"]; 
                    RetrievingProgressSynchronization = localizationMap["Word_RetrievingProgressSynchronization"]; 
                    RetrievingSetupData = localizationMap["Word_RetrievingSetupData"]; 
                    Retry = localizationMap["Word_Retry"]; 
                    Review = localizationMap["Word_Review"]; 
                    ReviewAndGenerate = localizationMap["Word_ReviewAndGenerate"]; 
                    ReviewApp = localizationMap["Word_ReviewApp"]; 
                    RightAnswers = localizationMap["Word_RightAnswers"]; 
                    Score = localizationMap["Word_Score"]; 
                    ScoreRequirement = localizationMap["Word_ScoreRequirement"]; 
                    Search = localizationMap["Word_Search"]; 
                    SearchAsset = localizationMap["Word_SearchAsset"]; 
                    SecuringCommunicationChannel = localizationMap["Word_SecuringCommunicationChannel"]; 
                    // In the selection block that starts here, each Raw member reads its
                    // suffix-free key. A missing "Word_SelectedCategoryQuestion" throws after 388
                    // members have been updated.
                    SelectedCategoryQuestionRaw = localizationMap["Word_SelectedCategoryQuestion"]; 
                    SelectedQuestionAndRankTypeRaw = localizationMap["Word_SelectedQuestionAndRankType"]; 
                    // The singular "Word_SelectedQuizTimeInMinute" and the plural
                    // "Word_SelectedQuizTimeInMinutes" are two required keys. Loading both is
                    // unconditional, whatever the number that is later shown.
                    SelectedQuizTimeInMinuteRaw = localizationMap["Word_SelectedQuizTimeInMinute"]; 
                    SelectedQuizTimeInMinutesRaw = localizationMap["Word_SelectedQuizTimeInMinutes"]; 
                    SelectionRequired = localizationMap["Word_SelectionRequired"]; 
                    SelectLanguage = localizationMap["Word_SelectLanguage"]; 
                    SendingFailed = localizationMap["Word_SendingFailed"]; 
                    SendingFeedback = localizationMap["Word_SendingFeedback"]; 
                    SendingRequest = localizationMap["Word_SendingRequest"]; 
                    // The key mirrors the member name exactly: "Word_ServiceUnavaiable". A map
                    // keyed with any other spelling fails at this point.
                    ServiceUnavaiable = localizationMap["Word_ServiceUnavaiable"]; 
                    SetTimeLimit = localizationMap["Word_SetTimeLimit"]; 
                    SetTimerOption = localizationMap["Word_SetTimerOption"]; 
                    Settings = localizationMap["Word_Settings"]; 
                    SettingView = localizationMap["Word_SettingView"]; 
                    Sort = localizationMap["Word_Sort"]; 
                    SortBy = localizationMap["Word_SortBy"]; 
                    SpecifyQuestion = localizationMap["Word_SpecifyQuestion"]; 
                    SpecifyQuestionNumber = localizationMap["Word_SpecifyQuestionNumber"]; 
                    SpecifyQuestionType = localizationMap["Word_SpecifyQuestionType"]; 
                    SpendTimeInAllOf = localizationMap["Word_SpendTimeInAllOf"]; 
                    SpendTimeInOneOf = localizationMap["Word_SpendTimeInOneOf"]; 
                    Spent = localizationMap["Word_Spent"]; 
                    Start = localizationMap["Word_Start"]; 
                    Started = localizationMap["Word_Started"]; 
                    // "Word_StartedExamInDate" and "Word_StartedExamInLocalTimezone" load into
                    // separate Raw members. Both must be present in every language map.
                    StartedExamInDateRaw = localizationMap["Word_StartedExamInDate"]; 
                    StartedExamInLocalTimezoneRaw = localizationMap["Word_StartedExamInLocalTimezone"]; 
                    StartExaminationMode = localizationMap["Word_StartExaminationMode"]; 
                    Starting = localizationMap["Word_Starting"]; 
                    StartingExam = localizationMap["Word_StartingExam"]; 
                    StartLearningMode = localizationMap["Word_StartLearningMode"]; 
                    StatusAvailableAfterExamStarted = localizationMap["Word_StatusAvailableAfterExamStarted"]; 
                    StatusAvailableAfterPurchase = localizationMap["Word_StatusAvailableAfterPurchase"]; 
                    Stream = localizationMap["Word_Stream"]; 
                    StreamFailed = localizationMap["Word_StreamFailed"]; 
                    StudyMode = localizationMap["Word_StudyMode"]; 
                    Submission = localizationMap["Word_Submission"]; 
                    SubmissionFailed = localizationMap["Word_SubmissionFailed"]; 
                    SubmissionFailure = localizationMap["Word_SubmissionFailure"]; 
                    Submit = localizationMap["Word_Submit"]; 
                    SubmitExam = localizationMap["Word_SubmitExam"]; 
                    // SubmitExamTypeRaw reads "Word_SubmitExamType". After this lookup, only 51
                    // members remain to be loaded.
                    SubmitExamTypeRaw = localizationMap["Word_SubmitExamType"]; 
                    Submitted = localizationMap["Word_Submitted"]; 
                    SubmittingCredits = localizationMap["Word_SubmittingCredits"]; 
                    SubmittingEvaluation = localizationMap["Word_SubmittingEvaluation"]; 
                    SubmittingExam = localizationMap["Word_SubmittingExam"]; 
                    Success = localizationMap["Word_Success"]; 
                    Support = localizationMap["Word_Support"]; 
                    SwipeToNavigate = localizationMap["Word_SwipeToNavigate"]; 
                    SyncData = localizationMap["Word_SyncData"]; 
                    SyncFailed = localizationMap["Word_SyncFailed"]; 
                    Syncing = localizationMap["Word_Syncing"]; 
                    SyncingAccount = localizationMap["Word_SyncingAccount"]; 
                    SyncSuccessful = localizationMap["Word_SyncSuccessful"]; 
                    TextSize = localizationMap["Word_TextSize"]; 
                    TimeOut = localizationMap["Word_TimeOut"]; 
                    // "Word_TimeOut" and "Word_TimeOutMinutes" are distinct keys. Only the second
                    // goes into a Raw member, because only that member has the suffix.
                    TimeOutMinutesRaw = localizationMap["Word_TimeOutMinutes"]; 
                    Timer = localizationMap["Word_Timer"]; 
                    TimeRemaining = localizationMap["Word_TimeRemaining"]; 
                    TimerQuiz = localizationMap["Word_TimerQuiz"]; 
                    TimeUp = localizationMap["Word_TimeUp"]; 
                    ToggleTextSize = localizationMap["Word_ToggleTextSize"]; 
                    Tools = localizationMap["Word_Tools"]; 
                    Topics = localizationMap["Word_Topics"]; 
                    TryAgain = localizationMap["Word_TryAgain"]; 
                    UnableOpenDocument = localizationMap["Word_UnableOpenDocument"]; 
                    Unanswered = localizationMap["Word_Unanswered"]; 
                    // The key copies the member spelling, "Word_UnasweredQuestion", which is
                    // separate from "Word_AnsweredQuestion" and "Word_Unanswered" read elsewhere.
                    UnasweredQuestion = localizationMap["Word_UnasweredQuestion"]; 
                    Unavailable = localizationMap["Word_Unavailable"]; 
                    UnsupportedVersion = localizationMap["Word_UnsupportedVersion"]; 
                    UpdateYourInfo = localizationMap["Word_UpdateYourInfo"]; 
                    Upgrade = localizationMap["Word_Upgrade"]; 
                    UpgradeAvailable = localizationMap["Word_UpgradeAvailable"]; 
                    UpgradeNow = localizationMap["Word_UpgradeNow"]; 
                    Uploaded = localizationMap["Word_Uploaded"]; 
                    UploadFailed = localizationMap["Word_UploadFailed"]; 
                    UploadLogs = localizationMap["Word_UploadLogs"]; 
                    Username = localizationMap["Word_Username"]; 
                    Version = localizationMap["Word_Version"]; 
                    View = localizationMap["Word_View"]; 
                    Viewed = localizationMap["Word_Viewed"]; 
                    WaitingToSubmission = localizationMap["Word_WaitingToSubmission"]; 
                    Waive = localizationMap["Word_Waive"]; 
                    WaiveCredit = localizationMap["Word_WaiveCredit"]; 
                    Waived = localizationMap["Word_Waived"]; 
                    WaivingCredits = localizationMap["Word_WaivingCredits"]; 
                    WatchedComplete = localizationMap["Word_WatchedComplete"]; 
                    // WatchedProgressRaw reads "Word_WatchedProgress", matching
                    // ListenedProgressRaw above. Each reads its own key and neither falls back to
                    // the other.
                    WatchedProgressRaw = localizationMap["Word_WatchedProgress"]; 
                    WifiConnectionRequired = localizationMap["Word_WifiConnectionRequired"]; 
                    WrongAnswers = localizationMap["Word_WrongAnswers"]; 
                    YourResult = localizationMap["Word_YourResult"]; 
                    YourScore = localizationMap["Word_YourScore"]; 
                    // This is the last lookup. Only when it succeeds have all 480 members come
                    // from the same map. If it throws, every other member is already updated and
                    // only this one keeps its previous text.
                    ZipDownloadNotSupported = localizationMap["Word_ZipDownloadNotSupported"]; 
                }
            }

        }
    }

}
