using System;

namespace MelviTec
{
    /// <summary>
    /// LanguageManager
    /// </summary>
    public partial class LanguageManager
    {
        /// <summary>
        /// Language localization entry
        /// </summary>
        public partial class LanguageLocalization
        {
            /// <summary>
            /// Word text localization entry
            /// </summary>
            public partial class WordText
            {
                /// <summary>
                /// Bookmark Added
                /// </summary>
                public string BookmarkAdded { get; private set; }
                /// <summary>
                /// Bookmarked
                /// </summary>
                public string Bookmarked { get; private set; }
                /// <summary>
                /// Bookmarked?
                /// </summary>
                public string BookmarkedQuestion { get; private set; }
                /// <summary>
                /// Bookmark Removed
                /// </summary>
                public string BookmarkRemoved { get; private set; }
                /// <summary>
                /// Bookmarks
                /// </summary>
                public string Bookmarks { get; private set; }
                /// <summary>
                /// Browse
                /// </summary>
                public string Browse { get; private set; }
                /// <summary>
                /// Calculating
                /// </summary>
                public string Calculating { get; private set; }
                /// <summary>
                /// Calculating Time Remaining
                /// </summary>
                public string CalculatingTimeRemaining { get; private set; }
                /// <summary>
                /// Cancelled
                /// </summary>
                public string Cancelled { get; private set; }
                /// <summary>
                /// Cancel Purchase
                /// </summary>
                public string CancelPurchase { get; private set; }
                /// <summary>
                /// Cannot Contact Server To Download Exam.
                /// </summary>
                public string CannotContactServerToDownloadExamRaw { get; private set; }
                /// <summary>
                /// Fills the exam name into CannotContactServerToDownloadExamRaw. String.Replace
                /// swaps every "[EXAM_NAME]" in the template, not just the first. A null name
                /// returns the template with the token still in it, and an empty name removes the
                /// token. If the template itself is null and a name is given, Replace is called on
                /// null and throws NullReferenceException.
                /// </summary>
                public string CannotContactServerToDownloadExam(string examName)
                {
                    // Strings are immutable, so each Replace returns a new string and the stored
                    // template is never altered. That lets the same template be filled many times.
                    var result = CannotContactServerToDownloadExamRaw;
                    // The null check only guards the argument, because String.Replace rejects a
                    // null replacement value. It does not guard the template.
                    if (examName != null)
                    {
                        result = result.Replace("[EXAM_NAME]", examName);
                    }
                    return result;
                }
                /// <summary>
                /// Cannot Find Video
                /// </summary>
                public string CannotFindVideo { get; private set; }
                /// <summary>
                /// Cannot Open File
                /// </summary>
                public string CannotOpenFile { get; private set; }
                /// <summary>
                /// Cannot Retrieve Class Data
                /// </summary>
                public string CannotRetrieveClassData { get; private set; }
                /// <summary>
                /// Cannot Retrieve Credit
                /// </summary>
                public string CannotRetrieveCredit { get; private set; }
                /// <summary>
                /// Cannot Retrive Data From Server
                /// </summary>
                public string CannotRetriveDataFromServer { get; private set; }
                /// <summary>
                /// Cannot Retrive Data From Server. Try Again.
                /// </summary>
                public string CannotRetriveDataFromServerTryAgain { get; private set; }
                /// <summary>
                /// Cannot Submit Exam
                /// </summary>
                public string CannotSubmitExam { get; private set; }
                /// <summary>
                /// Categories
                /// </summary>
                public string Categories { get; private set; }
                /// <summary>
                /// [CATEGORIES_SELECTED_COUNT] Selected
                /// </summary>
                public string CategorySelectedCountRaw { get; private set; }
                /// <summary>
                /// Fills the count into "[CATEGORIES_SELECTED_COUNT] Selected", so "4" gives "4
                /// Selected". The count is passed as text, so number formatting and wording for
                /// zero or one are up to the caller.
                /// </summary>
                public string CategorySelectedCount(string categoriesSelectedCount)
                {
                    var result = CategorySelectedCountRaw;
                    if (categoriesSelectedCount != null)
                    {
                        result = result.Replace("[CATEGORIES_SELECTED_COUNT]", categoriesSelectedCount);
                    }
                    return result;
                }
                /// <summary>
                /// Change Language
                /// </summary>
                public string ChangeLanguage { get; private set; }
                /// <summary>
                /// Check Answer
                /// </summary>
                public string CheckAnswer { get; private set; }
                /// <summary>
                /// Choose [CUSTOM_QUIZ_NAME] Mode
                /// </summary>
                public string ChooseQuizModeRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "Choose [CUSTOM_QUIZ_NAME] Mode", so "Daily" gives
                /// "Choose Daily Mode".
                /// </summary>
                public string ChooseQuizMode(string customQuizName)
                {
                    var result = ChooseQuizModeRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// Claim
                /// </summary>
                public string Claim { get; private set; }
                /// <summary>
                /// Claim Credit
                /// </summary>
                public string ClaimCredit { get; private set; }
                /// <summary>
                /// Claimed
                /// </summary>
                public string Claimed { get; private set; }
                /// <summary>
                /// Class Average
                /// </summary>
                public string ClassAverage { get; private set; }
                /// <summary>
                /// Class Score
                /// </summary>
                public string ClassScore { get; private set; }
                /// <summary>
                /// Close
                /// </summary>
                public string Close { get; private set; }
                /// <summary>
                /// Completed
                /// </summary>
                public string Completed { get; private set; }
                /// <summary>
                /// Completing
                /// </summary>
                public string Completing { get; private set; }
                /// <summary>
                /// Has no summary. It is a fixed string with no placeholder, paired with
                /// CompletionOneOf below.
                /// </summary>
                public string CompletionAllOf { get; private set; }
                /// <summary>
                /// Completion Is One of The Following
                /// </summary>
                public string CompletionOneOf { get; private set; }
                /// <summary>
                /// Confirm Download
                /// </summary>
                public string ConfirmDownload { get; private set; }
                /// <summary>
                /// Confirm Reset
                /// </summary>
                public string ConfirmReset { get; private set; }
                /// <summary>
                /// Confirm Stream
                /// </summary>
                public string ConfirmStream { get; private set; }
                /// <summary>
                /// Connection Required
                /// </summary>
                public string ConnectionRequired { get; private set; }
                /// <summary>
                /// Contact Registration
                /// </summary>
                public string ContactRegistration { get; private set; }
                /// <summary>
                /// Contact Us
                /// </summary>
                public string ContactUs { get; private set; }
                /// <summary>
                /// Content
                /// </summary>
                public string Content { get; private set; }
                /// <summary>
                /// Continue
                /// </summary>
                public string Continue { get; private set; }
                /// <summary>
                /// Correct
                /// </summary>
                public string Correct { get; private set; }
                /// <summary>
                /// Correct Answers
                /// </summary>
                public string CorrectAnswers { get; private set; }
                /// <summary>
                /// Correct Answer Wrong
                /// </summary>
                public string CorrectAnswerWrong { get; private set; }
                /// <summary>
                /// Correctly Answer
                /// </summary>
                public string CorrectlyAnswerQuestion { get; private set; }
                /// <summary>
                /// [LIMIT_IN_MINUTES] Mins
                /// </summary>
                public string CountMinsRaw { get; private set; }
                /// <summary>
                /// Fills minutes into "[LIMIT_IN_MINUTES] Mins", so "30" gives "30 Mins". The value
                /// is pasted in as given, with no conversion or rounding.
                /// </summary>
                public string CountMins(string limitInMinutes)
                {
                    var result = CountMinsRaw;
                    if (limitInMinutes != null)
                    {
                        result = result.Replace("[LIMIT_IN_MINUTES]", limitInMinutes);
                    }
                    return result;
                }
                /// <summary>
                /// Course
                /// </summary>
                public string Course { get; private set; }
                /// <summary>
                /// You have already used this course before required course period
                /// </summary>
                public string CourseAlreadyExpired { get; private set; }
                /// <summary>
                /// This course expired on [EXPIRATION_DATE]
                /// </summary>
                public string CourseAlreadyExpiredOnRaw { get; private set; }
                /// <summary>
                /// Fills a date into "This course expired on [EXPIRATION_DATE]". The date must
                /// already be formatted as text, because this method applies no culture or time
                /// zone.
                /// </summary>
                public string CourseAlreadyExpiredOn(string expirationDate)
                {
                    var result = CourseAlreadyExpiredOnRaw;
                    if (expirationDate != null)
                    {
                        result = result.Replace("[EXPIRATION_DATE]", expirationDate);
                    }
                    return result;
                }
                /// <summary>
                /// Completed
                /// </summary>
                public string CourseCompleted { get; private set; }
                /// <summary>
                /// Locked
                /// </summary>
                public string CourseLocked { get; private set; }
                /// <summary>
                /// Course Modules
                /// </summary>
                public string CourseModules { get; private set; }
                /// <summary>
                /// Courses
                /// </summary>
                public string Courses { get; private set; }
                /// <summary>
                /// Some selected courses are not compatible with this version
                /// </summary>
                public string CoursesNotCompatible { get; private set; }
                /// <summary>
                /// Create
                /// </summary>
                public string Create { get; private set; }
                /// <summary>
                /// Create Account
                /// </summary>
                public string CreateAccount { get; private set; }
                /// <summary>
                /// Create New Quiz
                /// </summary>
                public string CreateNewQuiz { get; private set; }
                /// <summary>
                /// Create [CUSTOM_QUIZ_NAME] Name
                /// </summary>
                public string CreateQuizNameRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "Create [CUSTOM_QUIZ_NAME] Name". This uses the same
                /// token as ChooseQuizMode, QuizComplete, QuizModeInput and QuizName, so one name
                /// value fits all of them.
                /// </summary>
                public string CreateQuizName(string customQuizName)
                {
                    var result = CreateQuizNameRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// Credential Required
                /// </summary>
                public string CredentialRequired { get; private set; }
                /// <summary>
                /// Credit
                /// </summary>
                public string Credit { get; private set; }
                /// <summary>
                /// Credit Info
                /// </summary>
                public string CreditInfo { get; private set; }
                /// <summary>
                /// Credit Retrieval Failed
                /// </summary>
                public string CreditRetrievalFailed { get; private set; }
                /// <summary>
                /// Credit Submission Failed
                /// </summary>
                public string CreditSubmissionFailed { get; private set; }
                /// <summary>
                /// Credit Submitted
                /// </summary>
                public string CreditSubmitted { get; private set; }
                /// <summary>
                /// Day
                /// </summary>
                public string Day { get; private set; }
                /// <summary>
                /// Delete
                /// </summary>
                public string Delete { get; private set; }
                /// <summary>
                /// Are you sure want to Delete?
                /// </summary>
                public string DeleteConfirmation { get; private set; }
                /// <summary>
                /// Successfully Deleted
                /// </summary>
                public string DeleteSuccessful { get; private set; }
                /// <summary>
                /// Description
                /// </summary>
                public string Description { get; private set; }
                /// <summary>
                /// Details
                /// </summary>
                public string Details { get; private set; }
                /// <summary>
                /// Device ID
                /// </summary>
                public string DeviceID { get; private set; }
                /// <summary>
                /// Discard Quiz
                /// </summary>
                public string DiscardQuiz { get; private set; }
                /// <summary>
                /// Discard [CUSTOM_QUIZ_NAME] Name
                /// </summary>
                public string DiscardQuizNameRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "Discard [CUSTOM_QUIZ_NAME] Name". A null name leaves
                /// the bracketed token visible.
                /// </summary>
                public string DiscardQuizName(string customQuizName)
                {
                    var result = DiscardQuizNameRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// Privacy notice: We are collecting some personal information including but not limited to your location information to fulfill regulatory requirement. By continuing, you are fully authorizing us to collect such information.
                /// </summary>
                public string Disclosure { get; private set; }
                /// <summary>
                /// Done
                /// </summary>
                public string Done { get; private set; }
                /// <summary>
                /// Don't Remind Me
                /// </summary>
                public string DontRemindMe { get; private set; }
                /// <summary>
                /// Download
                /// </summary>
                public string Download { get; private set; }
                /// <summary>
                /// Download Course
                /// </summary>
                public string DownloadCourse { get; private set; }
                /// <summary>
                /// Download Exam
                /// </summary>
                public string DownloadExam { get; private set; }
                /// <summary>
                /// [DOWNLOAD_PROGRESS_EXAM], you cannot take the exam while downloading.
                /// </summary>
                public string DownloadExamInputRaw { get; private set; }
                /// <summary>
                /// Fills progress text into "[DOWNLOAD_PROGRESS_EXAM], you cannot take the exam
                /// while downloading." The text is inserted as given, so the caller supplies any
                /// percent sign or label.
                /// </summary>
                public string DownloadExamInput(string downloadProgressExam)
                {
                    var result = DownloadExamInputRaw;
                    if (downloadProgressExam != null)
                    {
                        result = result.Replace("[DOWNLOAD_PROGRESS_EXAM]", downloadProgressExam);
                    }
                    return result;
                }
                /// <summary>
                /// Download Failed
                /// </summary>
                public string DownloadFailed { get; private set; }
                /// <summary>
                /// Downloading
                /// </summary>
                public string Downloading { get; private set; }
                /// <summary>
                /// Downloading Content
                /// </summary>
                public string DownloadingContent { get; private set; }
                /// <summary>
                /// Downloading Exam
                /// </summary>
                public string DownloadingExam { get; private set; }
                /// <summary>
                /// [DOWNLOADING_PROCESS]%
                /// </summary>
                public string DownloadingProcessRaw { get; private set; }
                /// <summary>
                /// Fills the number into "[DOWNLOADING_PROCESS]%". The template already holds the
                /// percent sign, so passing "45" gives "45%", while passing "45%" would give
                /// "45%%".
                /// </summary>
                public string DownloadingProcess(string downloadingProcess)
                {
                    var result = DownloadingProcessRaw;
                    if (downloadingProcess != null)
                    {
                        result = result.Replace("[DOWNLOADING_PROCESS]", downloadingProcess);
                    }
                    return result;
                }
                /// <summary>
                /// Download Option
                /// </summary>
                public string DownloadOption { get; private set; }
                /// <summary>
                /// Download Queued
                /// </summary>
                public string DownloadQueued { get; private set; }
                /// <summary>
                /// [DOWNLOAD_SIZE_IN_GB]GB
                /// </summary>
                public string DownloadSizeInGBRaw { get; private set; }
                /// <summary>
                /// Fills the size into "[DOWNLOAD_SIZE_IN_GB]GB", so "1.2" gives "1.2GB". Choosing
                /// between this and the MB form, and rounding, is up to the caller.
                /// </summary>
                public string DownloadSizeInGB(string downloadSizeInGb)
                {
                    var result = DownloadSizeInGBRaw;
                    if (downloadSizeInGb != null)
                    {
                        result = result.Replace("[DOWNLOAD_SIZE_IN_GB]", downloadSizeInGb);
                    }
                    return result;
                }
                /// <summary>
                /// [DOWNLOAD_SIZE_IN_MB]MB
                /// </summary>
                public string DownloadSizeInMBRaw { get; private set; }
                /// <summary>
                /// Fills the size into "[DOWNLOAD_SIZE_IN_MB]MB", so "350" gives "350MB". The
                /// caller should pass only the number, because the unit is already in the template.
                /// </summary>
                public string DownloadSizeInMB(string downloadSizeInMb)
                {
                    var result = DownloadSizeInMBRaw;
                    if (downloadSizeInMb != null)
                    {
                        result = result.Replace("[DOWNLOAD_SIZE_IN_MB]", downloadSizeInMb);
                    }
                    return result;
                }
                /// <summary>
                /// Easiest
                /// </summary>
                public string Easiest { get; private set; }
                /// <summary>
                /// Encrypting Personal Information
                /// </summary>
                public string EncryptingPersonalInformation { get; private set; }
                /// <summary>
                /// Encrypting User Data
                /// </summary>
                public string EncryptingUserData { get; private set; }
                /// <summary>
                /// Enter [FIELD_NAME]
                /// </summary>
                public string EnterDataFieldNameRaw { get; private set; }
                /// <summary>
                /// Fills a field label into "Enter [FIELD_NAME]", so "Password" gives "Enter
                /// Password".
                /// </summary>
                public string EnterDataFieldName(string fieldName)
                {
                    var result = EnterDataFieldNameRaw;
                    if (fieldName != null)
                    {
                        result = result.Replace("[FIELD_NAME]", fieldName);
                    }
                    return result;
                }
                /// <summary>
                /// Leaving us a feedback will help us improve our service.
                /// </summary>
                public string EnterFeedback { get; private set; }
                /// <summary>
                /// Establishing Synchronization Points
                /// </summary>
                public string EstablishingSynchronizationPoints { get; private set; }
                /// <summary>
                /// Evaluation
                /// </summary>
                public string Evaluation { get; private set; }
                /// <summary>
                /// Evaluation Completed
                /// </summary>
                public string EvaluationCompleted { get; private set; }
                /// <summary>
                /// Evaluation Submitted
                /// </summary>
                public string EvaluationSubmitted { get; private set; }
                /// <summary>
                /// Event
                /// </summary>
                public string Event { get; private set; }
                /// <summary>
                /// Exam
                /// </summary>
                public string Exam { get; private set; }
                /// <summary>
                /// Exam Available Now
                /// </summary>
                public string ExamAvailableNow { get; private set; }
                /// <summary>
                /// Exam Completed
                /// </summary>
                public string ExamCompleted { get; private set; }
                /// <summary>
                /// Exam Description
                /// </summary>
                public string ExamDescription { get; private set; }
                /// <summary>
                /// [EXAM_END_DATE]
                /// </summary>
                public string ExamEndDateRaw { get; private set; }
                /// <summary>
                /// The summary shows a template made only of the token. The result is whatever text
                /// the caller passes, or the raw token when the caller passes null.
                /// </summary>
                public string ExamEndDate(string examEndDate)
                {
                    var result = ExamEndDateRaw;
                    if (examEndDate != null)
                    {
                        result = result.Replace("[EXAM_END_DATE]", examEndDate);
                    }
                    return result;
                }
                /// <summary>
                /// [EXAM_END_DATE](in [TIMEZONE])
                /// </summary>
                public string ExamEndDateInLocalTimeRaw { get; private set; }
                /// <summary>
                /// Does two replacements in a row: date first, then time zone. With "5 May" and
                /// "UTC" this gives "5 May(in UTC)". Because the date text is inserted first, any
                /// "[TIMEZONE]" inside it would also be replaced by the second step. Either
                /// argument may be null on its own, and that token is then left in place.
                /// </summary>
                public string ExamEndDateInLocalTime(string examEndDate, string timezone)
                {
                    var result = ExamEndDateInLocalTimeRaw;
                    if (examEndDate != null)
                    {
                        result = result.Replace("[EXAM_END_DATE]", examEndDate);
                    }
                    if (timezone != null)
                    {
                        result = result.Replace("[TIMEZONE]", timezone);
                    }
                    return result;
                }
                /// <summary>
                /// Exam Expired
                /// </summary>
                public string ExamExpired { get; private set; }
                /// <summary>
                /// Exam Failed
                /// </summary>
                public string ExamFailed { get; private set; }
                /// <summary>
                /// Examination
                /// </summary>
                public string Examination { get; private set; }
                /// <summary>
                /// Examination Mode
                /// </summary>
                public string ExaminationMode { get; private set; }
                /// <summary>
                /// Exam Mode
                /// </summary>
                public string ExamMode { get; private set; }
                /// <summary>
                /// Exam Submission
                /// </summary>
                public string ExamSubmission { get; private set; }
                /// <summary>
                /// Failed to submit the exam. Please try again after some time.
                /// </summary>
                public string ExamSubmissionFailed { get; private set; }
                /// <summary>
                /// Exam submitted successfully
                /// </summary>
                public string ExamSubmissionSuccessful { get; private set; }
                /// <summary>
                /// Exam Timed out
                /// </summary>
                public string ExamTimedOut { get; private set; }
                /// <summary>
                /// Exam Unavailable
                /// </summary>
                public string ExamUnavailable { get; private set; }
                /// <summary>
                /// Expired
                /// </summary>
                public string Expired { get; private set; }
                /// <summary>
                /// Extract Zip
                /// </summary>
                public string ExtractZip { get; private set; }
                /// <summary>
                /// Failed
                /// </summary>
                public string Failed { get; private set; }
                /// <summary>
                /// Failed to Retrieve Data
                /// </summary>
                public string FailedToRetrieveData { get; private set; }
                /// <summary>
                /// Favorites
                /// </summary>
                public string Favorites { get; private set; }
                /// <summary>
                /// Featured
                /// </summary>
                public string Featured { get; private set; }
                /// <summary>
                /// Feedback
                /// </summary>
                public string Feedback { get; private set; }
                /// <summary>
                /// Feedback Required
                /// </summary>
                public string FeedbackRequired { get; private set; }
                /// <summary>
                /// Feedback Sent
                /// </summary>
                public string FeedbackSent { get; private set; }
                /// <summary>
                /// Fetching Population Data
                /// </summary>
                public string FetchingPopulationData { get; private set; }
                /// <summary>
                /// is required
                /// </summary>
                public string FieldRequired { get; private set; }
                /// <summary>
                /// Figure: [IMAGE_TITLE]
                /// </summary>
                public string FigureRaw { get; private set; }
                /// <summary>
                /// Fills the image title into "Figure: [IMAGE_TITLE]".
                /// </summary>
                public string Figure(string imageTitle)
                {
                    var result = FigureRaw;
                    if (imageTitle != null)
                    {
                        result = result.Replace("[IMAGE_TITLE]", imageTitle);
                    }
                    return result;
                }
                /// <summary>
                /// Filter
                /// </summary>
                public string Filter { get; private set; }
                /// <summary>
                /// Courses of [ALL_COURSES_COUNT]
                /// </summary>
                public string FilterAllCourseCountRaw { get; private set; }
                /// <summary>
                /// Fills the total into "Courses of [ALL_COURSES_COUNT]", so "12" gives "Courses of
                /// 12".
                /// </summary>
                public string FilterAllCourseCount(string allCoursesCount)
                {
                    var result = FilterAllCourseCountRaw;
                    if (allCoursesCount != null)
                    {
                        result = result.Replace("[ALL_COURSES_COUNT]", allCoursesCount);
                    }
                    return result;
                }
                /// <summary>
                /// [FILTER_COURSES_COUNT] of [ALL_COURSES_COUNT] Courses
                /// </summary>
                public string FilterCourseCountRaw { get; private set; }
                /// <summary>
                /// Fills the filtered count and then the total into "[FILTER_COURSES_COUNT] of
                /// [ALL_COURSES_COUNT] Courses". With "3" and "12" this gives "3 of 12 Courses".
                /// The filtered value goes in first, so if it contained "[ALL_COURSES_COUNT]", the
                /// next step would replace that too.
                /// </summary>
                public string FilterCourseCount(string filterCoursesCount, string allCoursesCount)
                {
                    var result = FilterCourseCountRaw;
                    if (filterCoursesCount != null)
                    {
                        result = result.Replace("[FILTER_COURSES_COUNT]", filterCoursesCount);
                    }
                    if (allCoursesCount != null)
                    {
                        result = result.Replace("[ALL_COURSES_COUNT]", allCoursesCount);
                    }
                    return result;
                }
                /// <summary>
                /// Finalizing User Experience
                /// </summary>
                public string FinalizingUserExperience { get; private set; }
                /// <summary>
                /// Finished
                /// </summary>
                public string Finished { get; private set; }
                /// <summary>
                /// Finished
                /// [TOTAL_MINUTES]Mins
                /// </summary>
                public string FinishedMinutesRaw { get; private set; }
                /// <summary>
                /// The summary template spans two lines ("Finished", then "[TOTAL_MINUTES]Mins").
                /// Only the minutes are filled in, and any line break in the template is kept as
                /// is.
                /// </summary>
                public string FinishedMinutes(string totalMinutes)
                {
                    var result = FinishedMinutesRaw;
                    if (totalMinutes != null)
                    {
                        result = result.Replace("[TOTAL_MINUTES]", totalMinutes);
                    }
                    return result;
                }
                /// <summary>
                /// Forgot Password
                /// </summary>
                public string ForgotPassword { get; private set; }
                /// <summary>
                /// Free
                /// </summary>
                public string Free { get; private set; }
                /// <summary>
                /// Generate
                /// </summary>
                public string Generate { get; private set; }
                /// <summary>
                /// Get Started
                /// </summary>
                public string GetStarted { get; private set; }
                /// <summary>
                /// Good to go
                /// </summary>
                public string GoodToGo { get; private set; }
                /// <summary>
                /// Got It
                /// </summary>
                public string GotIt { get; private set; }
                /// <summary>
                /// Granting Access
                /// </summary>
                public string GrantingAccess { get; private set; }
                /// <summary>
                /// Hardest
                /// </summary>
                public string Hardest { get; private set; }
                /// <summary>
                /// Home
                /// </summary>
                public string Home { get; private set; }
                /// <summary>
                /// Hour
                /// </summary>
                public string Hour { get; private set; }
                /// <summary>
                /// Incompatible File Detected
                /// </summary>
                public string IncompatibleFileDetected { get; private set; }
                /// <summary>
                /// Incomplete Evaluation
                /// </summary>
                public string IncompleteEvaluation { get; private set; }
                /// <summary>
                /// Incorrectly Answer
                /// </summary>
                public string InCorrectlyAnswerQuestion { get; private set; }
                /// <summary>
                /// Information
                /// </summary>
                public string Information { get; private set; }
                /// <summary>
                /// In Progress
                /// </summary>
                public string InProgress { get; private set; }
                /// <summary>
                /// Insufficient Free Space
                /// </summary>
                public string InsufficientFreeSpace { get; private set; }
                /// <summary>
                /// Insufficient Storage
                /// </summary>
                public string InsufficientStorage { get; private set; }
                /// <summary>
                /// Introduction Video
                /// </summary>
                public string IntroductionVideo { get; private set; }
                /// <summary>
                /// Invalid Input
                /// </summary>
                public string InvalidInput { get; private set; }
                /// <summary>
                /// In Waitlist
                /// </summary>
                public string InWaitlist { get; private set; }
                /// <summary>
                /// [INCOMPLETE_ITEM_COUNT] Remaining
                /// </summary>
                public string ItemCountRemainingRaw { get; private set; }
                /// <summary>
                /// Fills the count into "[INCOMPLETE_ITEM_COUNT] Remaining", so "2" gives "2
                /// Remaining".
                /// </summary>
                public string ItemCountRemaining(string incompleteItemCount)
                {
                    var result = ItemCountRemainingRaw;
                    if (incompleteItemCount != null)
                    {
                        result = result.Replace("[INCOMPLETE_ITEM_COUNT]", incompleteItemCount);
                    }
                    return result;
                }
                /// <summary>
                /// Keep Me Logged In
                /// </summary>
                public string KeepMeLoggedIn { get; private set; }
                /// <summary>
                /// Larger
                /// </summary>
                public string Larger { get; private set; }
                /// <summary>
                /// Largest
                /// </summary>
                public string Largest { get; private set; }
                /// <summary>
                /// Last Visited First
                /// </summary>
                public string LastVisitedFirst { get; private set; }
                /// <summary>
                /// Later
                /// </summary>
                public string Later { get; private set; }
                /// <summary>
                /// Learning
                /// </summary>
                public string Learning { get; private set; }
                /// <summary>
                /// [LEARNING_ACTIVITY_SIZE_IN_GB]GB
                /// </summary>
                public string LearningActivitySizeInGBRaw { get; private set; }
                /// <summary>
                /// Fills the size into "[LEARNING_ACTIVITY_SIZE_IN_GB]GB". Sizes under 1 MB have
                /// their own fixed string, LearningActivitySizeLessThanOneMB.
                /// </summary>
                public string LearningActivitySizeInGB(string learningActivitySizeInGb)
                {
                    var result = LearningActivitySizeInGBRaw;
                    if (learningActivitySizeInGb != null)
                    {
                        result = result.Replace("[LEARNING_ACTIVITY_SIZE_IN_GB]", learningActivitySizeInGb);
                    }
                    return result;
                }
                /// <summary>
                /// [LEARNING_ACTIVITY_SIZE_IN_MB]MB
                /// </summary>
                public string LearningActivitySizeInMBRaw { get; private set; }
                /// <summary>
                /// Fills the size into "[LEARNING_ACTIVITY_SIZE_IN_MB]MB", so "12" gives "12MB".
                /// </summary>
                public string LearningActivitySizeInMB(string learningActivitySizeInMb)
                {
                    var result = LearningActivitySizeInMBRaw;
                    if (learningActivitySizeInMb != null)
                    {
                        result = result.Replace("[LEARNING_ACTIVITY_SIZE_IN_MB]", learningActivitySizeInMb);
                    }
                    return result;
                }
                /// <summary>
                /// &lt;1MB
                /// </summary>
                public string LearningActivitySizeLessThanOneMB { get; private set; }
                /// <summary>
                /// Completed
                /// </summary>
                public string LearningCompleted { get; private set; }
                /// <summary>
                /// Learning Content Completed
                /// </summary>
                public string LearningContentCompleted { get; private set; }
                /// <summary>
                /// Learning Mode
                /// </summary>
                public string LearningMode { get; private set; }
                /// <summary>
                /// Leave The App
                /// </summary>
                public string LeaveTheApp { get; private set; }
                /// <summary>
                /// Legal Info
                /// </summary>
                public string LegalInfo { get; private set; }
                /// <summary>
                /// Listened
                /// </summary>
                public string Listened { get; private set; }
                /// <summary>
                /// 100%
                /// </summary>
                public string ListenedCompleted { get; private set; }
                /// <summary>
                /// [LISTENED_PROGRESS]%
                /// </summary>
                public string ListenedProgressRaw { get; private set; }
                /// <summary>
                /// Fills the number into "[LISTENED_PROGRESS]%". Full completion has its own fixed
                /// string, ListenedCompleted.
                /// </summary>
                public string ListenedProgress(string listenedProgress)
                {
                    var result = ListenedProgressRaw;
                    if (listenedProgress != null)
                    {
                        result = result.Replace("[LISTENED_PROGRESS]", listenedProgress);
                    }
                    return result;
                }
                /// <summary>
                /// Loading
                /// </summary>
                public string Loading { get; private set; }
                /// <summary>
                /// Loading Content
                /// </summary>
                public string LoadingContent { get; private set; }
                /// <summary>
                /// Loading Course
                /// </summary>
                public string LoadingCourse { get; private set; }
                /// <summary>
                /// Loading Data
                /// </summary>
                public string LoadingData { get; private set; }
                /// <summary>
                /// Loading Exam
                /// </summary>
                public string LoadingExam { get; private set; }
                /// <summary>
                /// Locked
                /// </summary>
                public string Locked { get; private set; }
                /// <summary>
                /// Login
                /// </summary>
                public string Login { get; private set; }
                /// <summary>
                /// Login Failed
                /// </summary>
                public string LoginFailed { get; private set; }
                /// <summary>
                /// Login name
                /// </summary>
                public string LoginName { get; private set; }
                /// <summary>
                /// LogOff
                /// </summary>
                public string LogOff { get; private set; }
                /// <summary>
                /// Manage Downloads
                /// </summary>
                public string ManageDownloads { get; private set; }
                /// <summary>
                /// Mark as Completed
                /// </summary>
                public string MarkAsCompleted { get; private set; }
                /// <summary>
                /// Template for MaxCreditInput. The only token it fills is "[MAX_CREDIT]".
                /// </summary>
                public string MaxCreditInputRaw { get; private set; }
                /// <summary>
                /// Replaces every "[MAX_CREDIT]" with the given text. A null value leaves the token
                /// shown.
                /// </summary>
                public string MaxCreditInput(string maxCredit)
                {
                    var result = MaxCreditInputRaw;
                    if (maxCredit != null)
                    {
                        result = result.Replace("[MAX_CREDIT]", maxCredit);
                    }
                    return result;
                }
                /// <summary>
                /// Maximum number of questions is [QUESTION_COUNT].
                /// </summary>
                public string MaxPracticeLimit { get; private set; }
                /// <summary>
                /// Message Center
                /// </summary>
                public string MessageCenter { get; private set; }
                /// <summary>
                /// Message Required
                /// </summary>
                public string MessageRequired { get; private set; }
                /// <summary>
                /// Message Sent
                /// </summary>
                public string MessageSent { get; private set; }
                /// <summary>
                /// Mins
                /// </summary>
                public string Mins { get; private set; }
                /// <summary>
                /// Minute
                /// </summary>
                public string Minute { get; private set; }
                /// <summary>
                /// [LIMIT_IN_MINUTES]Mins Remaining
                /// </summary>
                public string MinutesRemainingRaw { get; private set; }
                /// <summary>
                /// Fills minutes into "[LIMIT_IN_MINUTES]Mins Remaining", so "5" gives "5Mins
                /// Remaining". There is no space before "Mins" unless the template has one. This
                /// uses the same token as CountMins.
                /// </summary>
                public string MinutesRemaining(string limitInMinutes)
                {
                    var result = MinutesRemainingRaw;
                    if (limitInMinutes != null)
                    {
                        result = result.Replace("[LIMIT_IN_MINUTES]", limitInMinutes);
                    }
                    return result;
                }
                /// <summary>
                /// More
                /// </summary>
                public string More { get; private set; }
                /// <summary>
                /// My Courses
                /// </summary>
                public string MyCourses { get; private set; }
                /// <summary>
                /// My Exams
                /// </summary>
                public string MyExams { get; private set; }
                /// <summary>
                /// Name
                /// </summary>
                public string Name { get; private set; }
                /// <summary>
                /// Name is already used. Please use another name.
                /// </summary>
                public string NameAlreadyUsed { get; private set; }
                /// <summary>
                /// Navigate Error
                /// </summary>
                public string NavigateError { get; private set; }
                /// <summary>
                /// Need More Space
                /// </summary>
                public string NeedMoreSpace { get; private set; }
                /// <summary>
                /// Newest First
                /// </summary>
                public string NewestFirst { get; private set; }
                /// <summary>
                /// New Exam
                /// </summary>
                public string NewExam { get; private set; }
                /// <summary>
                /// New Message
                /// </summary>
                public string NewMessage { get; private set; }
                /// <summary>
                /// No Asset Found
                /// </summary>
                public string NoAssetFound { get; private set; }
                /// <summary>
                /// Bookmark
                /// </summary>
                public string NoBookmark { get; private set; }
                /// <summary>
                /// No Caption
                /// </summary>
                public string NoCaption { get; private set; }
                /// <summary>
                /// No Commentary Available
                /// </summary>
                public string NoCommentaryAvailable { get; private set; }
                /// <summary>
                /// No Connection
                /// </summary>
                public string NoConnection { get; private set; }
                /// <summary>
                /// No Content
                /// </summary>
                public string NoContent { get; private set; }
                /// <summary>
                /// No Course Found
                /// </summary>
                public string NoCourseFound { get; private set; }
                /// <summary>
                /// No Credit
                /// </summary>
                public string NoCredit { get; private set; }
                /// <summary>
                /// No Credits
                /// </summary>
                public string NoCredits { get; private set; }
                /// <summary>
                /// No MainSystemID
                /// </summary>
                public string NoMainSystemID { get; private set; }
                /// <summary>
                /// No Message Found
                /// </summary>
                public string NoMessageFound { get; private set; }
                /// <summary>
                /// QUANOVAN Mobile does not have permission to access the Microphone. Please grant access to Microphone to start recording.
                /// </summary>
                public string NoMicrophoneAccess { get; private set; }
                /// <summary>
                /// No Name
                /// </summary>
                public string NoName { get; private set; }
                /// <summary>
                /// No Question
                /// </summary>
                public string NoQuestion { get; private set; }
                /// <summary>
                /// No Questions
                /// </summary>
                public string NoQuestions { get; private set; }
                /// <summary>
                /// No References Available
                /// </summary>
                public string NoReferencesAvailable { get; private set; }
                /// <summary>
                /// No [REMEDIATON_ALIAS] Available
                /// </summary>
                public string NoRemediatonAvailableRaw { get; private set; }
                /// <summary>
                /// Fills the alias into "No [REMEDIATON_ALIAS] Available". The token's spelling
                /// must match the template exactly, because the match is ordinal and
                /// case-sensitive.
                /// </summary>
                public string NoRemediatonAvailable(string remediatonAlias)
                {
                    var result = NoRemediatonAvailableRaw;
                    if (remediatonAlias != null)
                    {
                        result = result.Replace("[REMEDIATON_ALIAS]", remediatonAlias);
                    }
                    return result;
                }
                /// <summary>
                /// No Response
                /// </summary>
                public string NoResponse { get; private set; }
                /// <summary>
                /// Normal
                /// </summary>
                public string Normal { get; private set; }
                /// <summary>
                /// Not Available
                /// </summary>
                public string NotAvailable { get; private set; }
                /// <summary>
                /// Not Completed
                /// </summary>
                public string NotCompleted { get; private set; }
                /// <summary>
                /// Not Downloaded
                /// </summary>
                public string NotDownloaded { get; private set; }
                /// <summary>
                /// Note
                /// </summary>
                public string Note { get; private set; }
                /// <summary>
                /// Not Eligible
                /// </summary>
                public string NotEligible { get; private set; }
                /// <summary>
                /// Notification
                /// </summary>
                public string Notification { get; private set; }
                /// <summary>
                /// No Time Limit
                /// </summary>
                public string NoTimeLimit { get; private set; }
                /// <summary>
                /// Not Paid
                /// </summary>
                public string NotPaid { get; private set; }
                /// <summary>
                /// Not Registered
                /// </summary>
                public string NotRegistered { get; private set; }
                /// <summary>
                /// Not Released
                /// </summary>
                public string NotReleased { get; private set; }
                /// <summary>
                /// Not Scored
                /// </summary>
                public string NotScored { get; private set; }
                /// <summary>
                /// Not Started
                /// </summary>
                public string NotStarted { get; private set; }
                /// <summary>
                /// Number of Question
                /// </summary>
                public string NumberOfQuestion { get; private set; }
                /// <summary>
                /// Older First
                /// </summary>
                public string OlderFirst { get; private set; }
                /// <summary>
                /// 1 Question
                /// </summary>
                public string OneQuestion { get; private set; }
                /// <summary>
                /// 1 Question Remaining
                /// </summary>
                public string OneQuestionRemaining { get; private set; }
                /// <summary>
                /// Online Meeting
                /// </summary>
                public string OnlineMeeting { get; private set; }
                /// <summary>
                /// Uh-oh
                /// </summary>
                public string Oops { get; private set; }
                /// <summary>
                /// Open Browser
                /// </summary>
                public string OpenBrowser { get; private set; }
                /// <summary>
                /// Optional
                /// </summary>
                public string Optional { get; private set; }
                /// <summary>
                /// [ANSWER_OPTION_LETTER].
                /// </summary>
                public string OptionLetterRaw { get; private set; }
                /// <summary>
                /// Fills the letter into "[ANSWER_OPTION_LETTER].", so "B" gives "B.".
                /// </summary>
                public string OptionLetter(string answerOptionLetter)
                {
                    var result = OptionLetterRaw;
                    if (answerOptionLetter != null)
                    {
                        result = result.Replace("[ANSWER_OPTION_LETTER]", answerOptionLetter);
                    }
                    return result;
                }
                /// <summary>
                /// OR
                /// </summary>
                public string OR { get; private set; }
                /// <summary>
                /// Other
                /// </summary>
                public string Other { get; private set; }
                /// <summary>
                /// Others
                /// </summary>
                public string Others { get; private set; }
                /// <summary>
                /// Others (Feedback)
                /// </summary>
                public string OthersFeedbackRaw { get; private set; }
                /// <summary>
                /// Replaces "[CUSTOM_FEEDBACK]" with the caller's feedback text. The input goes in
                /// verbatim, so brackets or tokens inside it are not processed further.
                /// </summary>
                public string OthersFeedback(string customFeedback)
                {
                    var result = OthersFeedbackRaw;
                    if (customFeedback != null)
                    {
                        result = result.Replace("[CUSTOM_FEEDBACK]", customFeedback);
                    }
                    return result;
                }
                /// <summary>
                /// Overall
                /// </summary>
                public string Overall { get; private set; }
                /// <summary>
                /// Overview
                /// </summary>
                public string Overview { get; private set; }
                /// <summary>
                /// My Score
                /// </summary>
                public string ParticipantScore { get; private set; }
                /// <summary>
                /// You got [OVERALL_PARTICIPANT_CORRECT_COUNT] of [OVERALL_PARTICIPANT_ANSWER_COUNT] questions correct and your score is [OVERALL_PARTICIPANT_SCORE]% out of 100%
                /// </summary>
                public string ParticipatStatisticRaw { get; private set; }
                /// <summary>
                /// Fills three values in order: correct count, answer count, score. With "8", "10"
                /// and "80" this gives "You got 8 of 10 questions correct and your score is 80% out
                /// of 100%". The percent sign is in the template, so the score should be passed
                /// without one. Each argument is checked for null on its own.
                /// </summary>
                public string ParticipatStatistic(string overallParticipantCorrectCount, string overallParticipantAnswerCount, string overallParticipantScore)
                {
                    var result = ParticipatStatisticRaw;
                    if (overallParticipantCorrectCount != null)
                    {
                        result = result.Replace("[OVERALL_PARTICIPANT_CORRECT_COUNT]", overallParticipantCorrectCount);
                    }
                    if (overallParticipantAnswerCount != null)
                    {
                        result = result.Replace("[OVERALL_PARTICIPANT_ANSWER_COUNT]", overallParticipantAnswerCount);
                    }
                    if (overallParticipantScore != null)
                    {
                        result = result.Replace("[OVERALL_PARTICIPANT_SCORE]", overallParticipantScore);
                    }
                    return result;
                }
                /// <summary>
                /// Password
                /// </summary>
                public string Password { get; private set; }
                /// <summary>
                /// Assignment Pending Review
                /// </summary>
                public string PendingAssignmentReview { get; private set; }
                /// <summary>
                /// Pending Review
                /// </summary>
                public string PendingReview { get; private set; }
                /// <summary>
                /// Pinch to Change Text Size
                /// </summary>
                public string PinchToChangeTextSize { get; private set; }
                /// <summary>
                /// Playing
                /// </summary>
                public string Playing { get; private set; }
                /// <summary>
                /// Please Connect to The Internet
                /// </summary>
                public string PleaseConnectToInternet { get; private set; }
                /// <summary>
                /// Please Connect to the Internet to Download
                /// </summary>
                public string PleaseConnectToInternetToDownload { get; private set; }
                /// <summary>
                /// Please Wait
                /// </summary>
                public string PleaseWait { get; private set; }
                /// <summary>
                /// Post Exam Completed
                /// </summary>
                public string PostExamCompleted { get; private set; }
                /// <summary>
                /// Post Test
                /// </summary>
                public string PostTest { get; private set; }
                /// <summary>
                /// Pre-Exam Completed
                /// </summary>
                public string PreExamCompleted { get; private set; }
                /// <summary>
                /// Preparing Content
                /// </summary>
                public string PreparingContent { get; private set; }
                /// <summary>
                /// Prerequisite
                /// </summary>
                public string Prerequisite { get; private set; }
                /// <summary>
                /// Pre-Test
                /// </summary>
                public string PreTest { get; private set; }
                /// <summary>
                /// Privacy Policy
                /// </summary>
                public string PrivacyPolicy { get; private set; }
                /// <summary>
                /// Proceed
                /// </summary>
                public string Proceed { get; private set; }
                /// <summary>
                /// Progress Reset
                /// </summary>
                public string ProgressReset { get; private set; }
                /// <summary>
                /// Pull to Sync
                /// </summary>
                public string PullToSync { get; private set; }
                /// <summary>
                /// Purchase
                /// </summary>
                public string Purchase { get; private set; }
                /// <summary>
                /// Purchase Course
                /// </summary>
                public string PurchaseCourse { get; private set; }
                /// <summary>
                /// Purchase Failed
                /// </summary>
                public string PurchaseFailed { get; private set; }
                /// <summary>
                /// Purchase From QUANOVAN Learn
                /// </summary>
                public string PurchaseFromQUANOVAN { get; private set; }
                /// <summary>
                /// Purchase From Provider
                /// </summary>
                public string PurchaseFromProvider { get; private set; }
                /// <summary>
                /// Purchase Required
                /// </summary>
                public string PurchaseRequired { get; private set; }
                /// <summary>
                /// Purchase Successful
                /// </summary>
                public string PurchaseSuccessful { get; private set; }
                /// <summary>
                /// Pushing Logs
                /// </summary>
                public string PushingLogs { get; private set; }
                /// <summary>
                /// Answered
                /// </summary>
                public string QuestionAnswered { get; private set; }
                /// <summary>
                /// Answered [ANSWER_QUESTION_COUNT] of [TOTAL_QUESTION] Question.
                /// </summary>
                public string QuestionAnsweredCountRaw { get; private set; }
                /// <summary>
                /// Fills answered and total into "Answered [ANSWER_QUESTION_COUNT] of
                /// [TOTAL_QUESTION] Question.", so "4" and "10" give "Answered 4 of 10 Question.".
                /// The wording does not change with the count.
                /// </summary>
                public string QuestionAnsweredCount(string answerQuestionCount, string totalQuestion)
                {
                    var result = QuestionAnsweredCountRaw;
                    if (answerQuestionCount != null)
                    {
                        result = result.Replace("[ANSWER_QUESTION_COUNT]", answerQuestionCount);
                    }
                    if (totalQuestion != null)
                    {
                        result = result.Replace("[TOTAL_QUESTION]", totalQuestion);
                    }
                    return result;
                }
                /// <summary>
                /// [QUESTION_COUNT] Question Available
                /// </summary>
                public string QuestionAvailableRaw { get; private set; }
                /// <summary>
                /// Fills the count into "[QUESTION_COUNT] Question Available".
                /// </summary>
                public string QuestionAvailable(string questionCount)
                {
                    var result = QuestionAvailableRaw;
                    if (questionCount != null)
                    {
                        result = result.Replace("[QUESTION_COUNT]", questionCount);
                    }
                    return result;
                }
                /// <summary>
                /// Answered Correctly [ANSWERED_CORRECTLY_QUESTION_COUNT] of [TOTAL_QUESTION] Question.
                /// </summary>
                public string QuestionCorrectCountRaw { get; private set; }
                /// <summary>
                /// Fills the correct count and the total into the "Answered Correctly ... of ...
                /// Question." template. Shares "[TOTAL_QUESTION]" with QuestionAnsweredCount.
                /// </summary>
                public string QuestionCorrectCount(string answeredCorrectlyQuestionCount, string totalQuestion)
                {
                    var result = QuestionCorrectCountRaw;
                    if (answeredCorrectlyQuestionCount != null)
                    {
                        result = result.Replace("[ANSWERED_CORRECTLY_QUESTION_COUNT]", answeredCorrectlyQuestionCount);
                    }
                    if (totalQuestion != null)
                    {
                        result = result.Replace("[TOTAL_QUESTION]", totalQuestion);
                    }
                    return result;
                }
                /// <summary>
                /// Count [QUESTION_COUNT]
                /// </summary>
                public string QuestionCount { get; private set; }
                /// <summary>
                /// [QUESTION_COUNT] Question
                /// </summary>
                public string QuestionCountInputRaw { get; private set; }
                /// <summary>
                /// Fills the count into the "[QUESTION_COUNT] Question" template.
                /// </summary>
                public string QuestionCountInput(string questionCount)
                {
                    var result = QuestionCountInputRaw;
                    if (questionCount != null)
                    {
                        result = result.Replace("[QUESTION_COUNT]", questionCount);
                    }
                    return result;
                }
                /// <summary>
                /// [QUESTION_COUNT] Question
                /// </summary>
                public string QuestionCountNewLinesInputRaw { get; private set; }
                /// <summary>
                /// Same token as QuestionCountInput, but reads a separate template. The two can
                /// differ, for example in line breaks.
                /// </summary>
                public string QuestionCountNewLinesInput(string questionCount)
                {
                    var result = QuestionCountNewLinesInputRaw;
                    if (questionCount != null)
                    {
                        result = result.Replace("[QUESTION_COUNT]", questionCount);
                    }
                    return result;
                }
                /// <summary>
                /// Question Difficulties
                /// </summary>
                public string QuestionDifficulities { get; private set; }
                /// <summary>
                /// This question has the same answer for two options.
                /// </summary>
                public string QuestionHasDuplicatedAnswerOption { get; private set; }
                /// <summary>
                /// This question has a missing image.
                /// </summary>
                public string QuestionHasMissingImage { get; private set; }
                /// <summary>
                /// This question is confusing
                /// </summary>
                public string QuestionIsConfusing { get; private set; }
                /// <summary>
                /// Question Issue
                /// </summary>
                public string QuestionIssue { get; private set; }
                /// <summary>
                /// Question
                /// </summary>
                public string Questions { get; private set; }
                /// <summary>
                /// Question Count
                /// </summary>
                public string QuestionsCountRaw { get; private set; }
                /// <summary>
                /// Replaces "[QUESTIONS_COUNT]", which is plural. This is a different token from
                /// the "[QUESTION_COUNT]" used by the methods above.
                /// </summary>
                public string QuestionsCount(string questionsCount)
                {
                    var result = QuestionsCountRaw;
                    if (questionsCount != null)
                    {
                        result = result.Replace("[QUESTIONS_COUNT]", questionsCount);
                    }
                    return result;
                }
                /// <summary>
                /// Question Count
                /// </summary>
                public string QuestionsCountNewLinesRaw { get; private set; }
                /// <summary>
                /// Same token as QuestionsCount, but reads a separate template, for example one
                /// with line breaks.
                /// </summary>
                public string QuestionsCountNewLines(string questionsCount)
                {
                    var result = QuestionsCountNewLinesRaw;
                    if (questionsCount != null)
                    {
                        result = result.Replace("[QUESTIONS_COUNT]", questionsCount);
                    }
                    return result;
                }
                /// <summary>
                /// Question 1 of [TOTAL_QUESTION_COUNT]
                /// </summary>
                public string QuestionSeriesCountRaw { get; private set; }
                /// <summary>
                /// Fills only the total into "Question 1 of [TOTAL_QUESTION_COUNT]". The leading
                /// number is part of the template, so "25" gives "Question 1 of 25".
                /// </summary>
                public string QuestionSeriesCount(string totalQuestionCount)
                {
                    var result = QuestionSeriesCountRaw;
                    if (totalQuestionCount != null)
                    {
                        result = result.Replace("[TOTAL_QUESTION_COUNT]", totalQuestionCount);
                    }
                    return result;
                }
                /// <summary>
                /// [COUNT_QUESTIONS] Questions Remaining
                /// </summary>
                public string QuestionsRemainingRaw { get; private set; }
                /// <summary>
                /// Fills the count into "[COUNT_QUESTIONS] Questions Remaining". A single remaining
                /// question has its own fixed string, OneQuestionRemaining.
                /// </summary>
                public string QuestionsRemaining(string countQuestions)
                {
                    var result = QuestionsRemainingRaw;
                    if (countQuestions != null)
                    {
                        result = result.Replace("[COUNT_QUESTIONS]", countQuestions);
                    }
                    return result;
                }
                /// <summary>
                /// Question Type
                /// </summary>
                public string QuestionType { get; private set; }
                /// <summary>
                /// This question contains personal note.
                /// </summary>
                public string QuestionWithNotes { get; private set; }
                /// <summary>
                /// [CUSTOM_QUIZ_NAME] Complete!
                /// </summary>
                public string QuizCompleteRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "[CUSTOM_QUIZ_NAME] Complete!".
                /// </summary>
                public string QuizComplete(string customQuizName)
                {
                    var result = QuizCompleteRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// Quiz Mode
                /// </summary>
                public string QuizMode { get; private set; }
                /// <summary>
                /// How Many [CUSTOM_QUIZ_NAME] Questions Would You Like?
                /// </summary>
                public string QuizModeInputRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "How Many [CUSTOM_QUIZ_NAME] Questions Would You
                /// Like?".
                /// </summary>
                public string QuizModeInput(string customQuizName)
                {
                    var result = QuizModeInputRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// [CUSTOM_QUIZ_NAME] Name
                /// </summary>
                public string QuizNameRaw { get; private set; }
                /// <summary>
                /// Fills the quiz name into "[CUSTOM_QUIZ_NAME] Name".
                /// </summary>
                public string QuizName(string customQuizName)
                {
                    var result = QuizNameRaw;
                    if (customQuizName != null)
                    {
                        result = result.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);
                    }
                    return result;
                }
                /// <summary>
                /// Quiz Time In [QUIZ_TIME_IN_HOURS]Hrs
                /// </summary>
                public string QuizTimeInHoursRaw { get; private set; }
                /// <summary>
                /// Fills hours into "Quiz Time In [QUIZ_TIME_IN_HOURS]Hrs", so "2" gives "Quiz Time
                /// In 2Hrs". Converting minutes to hours is up to the caller.
                /// </summary>
                public string QuizTimeInHours(string quizTimeInHours)
                {
                    var result = QuizTimeInHoursRaw;
                    if (quizTimeInHours != null)
                    {
                        result = result.Replace("[QUIZ_TIME_IN_HOURS]", quizTimeInHours);
                    }
                    return result;
                }
                /// <summary>
                /// Quiz Time In [QUIZ_TIME_IN_MINUTES]Mins
                /// </summary>
                public string QuizTimeInMinutesRaw { get; private set; }
                /// <summary>
                /// Fills minutes into "Quiz Time In [QUIZ_TIME_IN_MINUTES]Mins", so "45" gives
                /// "Quiz Time In 45Mins".
                /// </summary>
                public string QuizTimeInMinutes(string quizTimeInMinutes)
                {
                    var result = QuizTimeInMinutesRaw;
                    if (quizTimeInMinutes != null)
                    {
                        result = result.Replace("[QUIZ_TIME_IN_MINUTES]", quizTimeInMinutes);
                    }
                    return result;
                }
                /// <summary>
                /// Random
                /// </summary>
                public string Random { get; private set; }
                /// <summary>
                /// Ready for Purchase
                /// </summary>
                public string ReadyForPurchase { get; private set; }
                /// <summary>
                /// Ready to Record
                /// </summary>
                public string ReadyToRecord { get; private set; }
                /// <summary>
                /// Ready to Submit
                /// </summary>
                public string ReadyToSubmit { get; private set; }
                /// <summary>
                /// Recent
                /// </summary>
                public string Recent { get; private set; }
                /// <summary>
                /// Recommended
                /// </summary>
                public string Recommended { get; private set; }
                /// <summary>
                /// Recorded with [TOTAL_MINUTES]Mins [TOTAL_SECONDS]Sec
                /// </summary>
                public string RecordedWithMinutesSecondRaw { get; private set; }
                /// <summary>
                /// Fills minutes, then seconds, into "Recorded with [TOTAL_MINUTES]Mins
                /// [TOTAL_SECONDS]Sec". With "2" and "5" this gives "Recorded with 2Mins 5Sec".
                /// Zero-padding the seconds is up to the caller.
                /// </summary>
                public string RecordedWithMinutesSecond(string totalMinutes, string totalSeconds)
                {
                    var result = RecordedWithMinutesSecondRaw;
                    if (totalMinutes != null)
                    {
                        result = result.Replace("[TOTAL_MINUTES]", totalMinutes);
                    }
                    if (totalSeconds != null)
                    {
                        result = result.Replace("[TOTAL_SECONDS]", totalSeconds);
                    }
                    return result;
                }
                /// <summary>
                /// Recording
                /// </summary>
                public string Recording { get; private set; }
                /// <summary>
                /// Recover Password
                /// </summary>
                public string RecoverPassword { get; private set; }
                /// <summary>
                /// Refrence
                /// </summary>
                public string Refrence { get; private set; }
                /// <summary>
                /// Refresh
                /// </summary>
                public string Refresh { get; private set; }
            }
        }
    }
}
