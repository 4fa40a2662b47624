/*
 * Holds localized interface text as properties of the nested WordText class, covering names from
 * Registered through ZipDownloadNotSupported, plus methods that fill bracketed placeholder tokens
 * in template text. Every setter is private, so only code inside WordText can assign these values,
 * and callers read them after that code has filled them. Each template sits in a property ending
 * in Raw. A companion method without that suffix swaps its token for a caller-supplied value using
 * string.Replace and returns a new string, so the Raw text stays reusable for later calls. A null
 * argument skips the swap and leaves the token visible in the result.
 */
using System;

namespace MelviTec
{
    public partial class LanguageManager
    {
        public partial class LanguageLocalization
        {
            public partial class WordText
            {
                //Language Words
                public string Registered { get; private set; }
                /// <summary>
                /// Plain properties like this one hold finished text, and nothing in this class
                /// scans them for tokens, so a bracketed token in one would be shown as is.
                /// </summary>
                public string RemindMeLater { get; private set; }
                public string RequestAnswerReset { get; private set; }
                public string RequestNotSent { get; private set; }
                public string RequestRejected { get; private set; }
                public string RequestSubmitted { get; private set; }
                public string RequestSuccessful { get; private set; }
                public string RequiredInfo { get; private set; }

                /// <summary>
                /// Template expected to contain the literal token [REQUIRED_TIME]; it is read by
                /// RequiredTime rather than shown directly.
                /// </summary>
                public string RequiredTimeRaw { get; private set; }
                /// <summary>
                /// Returns RequiredTimeRaw with every [REQUIRED_TIME] replaced by requiredTime. For
                /// example, the template "Finish within [REQUIRED_TIME]." with "30 minutes" gives
                /// "Finish within 30 minutes.". The match is ordinal and case-sensitive, so
                /// "[required_time]" would stay untouched, and a template without the token comes
                /// back unchanged.
                /// </summary>
                public string RequiredTime(string requiredTime)// [REQUIRED_TIME]
                {
                    // Strings are immutable, so working on this local reference never alters the
                    // stored template.
                    string value = RequiredTimeRaw;
                    // Without this check a null would reach Replace, which treats a null
                    // replacement as empty and deletes the token. With it, the token stays in the
                    // output. If RequiredTimeRaw is null and an argument is given, Replace throws
                    // NullReferenceException.
                    if (requiredTime != null)
                        value = value.Replace("[REQUIRED_TIME]", requiredTime);

                    // When the argument is null this is the Raw value itself, which may be null if
                    // it was never assigned.
                    return value;
                }

                public string Reset { get; private set; }
                public string ResetAnswers { get; private set; }
                public string ResetApp { get; private set; }
                public string ResetFailed { get; private set; }
                public string ResetIncorrectAnswers { get; private set; }
                public string ResetSuccessful { get; private set; }
                public string ResettingExam { get; private set; }
                public string ResponseSuccessfullyRecorded { get; private set; }
                public string Retake { get; private set; }

                /// <summary>
                /// Template carrying [CUSTOM_QUIZ_NAME], consumed only through RetakeQuizName.
                /// </summary>
                public string RetakeQuizNameRaw { get; private set; }
                /// <summary>
                /// Inserts the quiz name text exactly as passed. An empty string removes the token
                /// and leaves any surrounding spaces or punctuation in place.
                /// </summary>
                public string RetakeQuizName(string customQuizName)// [CUSTOM_QUIZ_NAME]
                {
                    string value = RetakeQuizNameRaw;
                    if (customQuizName != null)
                        value = value.Replace("[CUSTOM_QUIZ_NAME]", customQuizName);

                    return value;
                }

                public string RetrievingCreditInformation { get; private set; }
                public string RetrievingLatestCatalog { get; private set; }
                public string RetrievingLatestData { get; private set; }
                public string RetrievingProgressSynchronization { get; private set; }
                public string RetrievingSetupData { get; private set; }
                public string Retry { get; private set; }
                public string Review { get; private set; }
                public string ReviewAndGenerate { get; private set; }
                public string ReviewApp { get; private set; }
                public string RightAnswers { get; private set; }
                public string Score { get; private set; }
                public string ScoreRequirement { get; private set; }
                public string Search { get; private set; }
                public string SearchAsset { get; private set; }
                public string SecuringCommunicationChannel { get; private set; }

                /// <summary>
                /// Template carrying [SELECTED_QUESTION_COUNT], read by SelectedCategoryQuestion.
                /// </summary>
                public string SelectedCategoryQuestionRaw { get; private set; }
                /// <summary>
                /// The count arrives already as text, so the method does no number formatting.
                /// Passing "10" produces the template with "10" wherever the token appeared.
                /// </summary>
                public string SelectedCategoryQuestion(string selectedQuestionCount)// [SELECTED_QUESTION_COUNT]
                {
                    string value = SelectedCategoryQuestionRaw;
                    if (selectedQuestionCount != null)
                        value = value.Replace("[SELECTED_QUESTION_COUNT]", selectedQuestionCount);

                    return value;
                }

                /// <summary>
                /// Template holding two tokens, [SELECTED_QUESTION_COUNT] and [RANK_TYPE], in
                /// whatever order the translation places them.
                /// </summary>
                public string SelectedQuestionAndRankTypeRaw { get; private set; }
                /// <summary>
                /// Substitutes the count first, then the rank type, each under its own null check,
                /// so one null argument leaves only its own token. Because of this order, a count
                /// value that itself contains "[RANK_TYPE]" would be rewritten by the second
                /// Replace.
                /// </summary>
                public string SelectedQuestionAndRankType(string selectedQuestionCount, string rankType)// [SELECTED_QUESTION_COUNT] [RANK_TYPE]
                {
                    string value = SelectedQuestionAndRankTypeRaw;
                    if (selectedQuestionCount != null)
                        value = value.Replace("[SELECTED_QUESTION_COUNT]", selectedQuestionCount);
                    if (rankType != null)
                        value = value.Replace("[RANK_TYPE]", rankType);

                    return value;
                }

                /// <summary>
                /// Singular-form template with the token [SELECTED_QUIZ_TIME_IN_MINUTE], separate
                /// from the plural template below.
                /// </summary>
                public string SelectedQuizTimeInMinuteRaw { get; private set; }
                /// <summary>
                /// Uses only the singular template and its token. The method does not choose
                /// between singular and plural, so the caller must pick this method or
                /// SelectedQuizTimeInMinutes.
                /// </summary>
                public string SelectedQuizTimeInMinute(string selectedQuizTimeInMinute)// [SELECTED_QUIZ_TIME_IN_MINUTE]
                {
                    string value = SelectedQuizTimeInMinuteRaw;
                    if (selectedQuizTimeInMinute != null)
                        value = value.Replace("[SELECTED_QUIZ_TIME_IN_MINUTE]", selectedQuizTimeInMinute);

                    return value;
                }

                /// <summary>
                /// Plural-form template. Its token [SELECTED_QUIZ_TIME_IN_MINUTES] differs from the
                /// singular token by the trailing S, so each method matches only its own token.
                /// </summary>
                public string SelectedQuizTimeInMinutesRaw { get; private set; }
                /// <summary>
                /// Replace looks for the whole bracketed token, so the singular token inside a
                /// plural template would not match here.
                /// </summary>
                public string SelectedQuizTimeInMinutes(string selectedQuizTimeInMinutes)// [SELECTED_QUIZ_TIME_IN_MINUTES]
                {
                    string value = SelectedQuizTimeInMinutesRaw;
                    if (selectedQuizTimeInMinutes != null)
                        value = value.Replace("[SELECTED_QUIZ_TIME_IN_MINUTES]", selectedQuizTimeInMinutes);

                    return value;
                }

                public string SelectionRequired { get; private set; }
                public string SelectLanguage { get; private set; }
                public string SendingFailed { get; private set; }
                public string SendingFeedback { get; private set; }
                public string SendingRequest { get; private set; }
                public string ServiceUnavaiable { get; private set; }
                public string SetTimeLimit { get; private set; }
                public string SetTimerOption { get; private set; }
                public string Settings { get; private set; }
                public string SettingView { get; private set; }
                public string Sort { get; private set; }
                public string SortBy { get; private set; }
                public string SpecifyQuestion { get; private set; }
                public string SpecifyQuestionNumber { get; private set; }
                public string SpecifyQuestionType { get; private set; }
                public string SpendTimeInAllOf { get; private set; }
                public string SpendTimeInOneOf { get; private set; }
                public string Spent { get; private set; }
                public string Start { get; private set; }
                public string Started { get; private set; }

                /// <summary>
                /// Template with [EXAM_START_DATE], used by StartedExamInDate.
                /// </summary>
                public string StartedExamInDateRaw { get; private set; }
                /// <summary>
                /// Takes the date as preformatted text. Any culture or format choice happens before
                /// the call, since this method only inserts the characters it receives.
                /// </summary>
                public string StartedExamInDate(string examStartDate)// [EXAM_START_DATE]
                {
                    string value = StartedExamInDateRaw;
                    if (examStartDate != null)
                        value = value.Replace("[EXAM_START_DATE]", examStartDate);

                    return value;
                }

                /// <summary>
                /// Template combining [EXAM_START_DATE_IN_LOCAL_TIME] and [TIMEZONE].
                /// </summary>
                public string StartedExamInLocalTimezoneRaw { get; private set; }
                /// <summary>
                /// Fills the local start time first and the time zone second. For example, "2:00
                /// PM" and "UTC+1" turn "Started at [EXAM_START_DATE_IN_LOCAL_TIME] ([TIMEZONE])"
                /// into "Started at 2:00 PM (UTC+1)". If either argument is null, that token stays
                /// in the output.
                /// </summary>
                public string StartedExamInLocalTimezone(string examStartDateInLocalTime, string timezone)// [EXAM_START_DATE_IN_LOCAL_TIME] [TIMEZONE]
                {
                    string value = StartedExamInLocalTimezoneRaw;
                    if (examStartDateInLocalTime != null)
                        value = value.Replace("[EXAM_START_DATE_IN_LOCAL_TIME]", examStartDateInLocalTime);
                    if (timezone != null)
                        value = value.Replace("[TIMEZONE]", timezone);

                    return value;
                }

                public string StartExaminationMode { get; private set; }
                public string Starting { get; private set; }
                public string StartingExam { get; private set; }
                public string StartLearningMode { get; private set; }
                public string StatusAvailableAfterExamStarted { get; private set; }
                public string StatusAvailableAfterPurchase { get; private set; }
                public string Stream { get; private set; }
                public string StreamFailed { get; private set; }
                public string StudyMode { get; private set; }
                public string Submission { get; private set; }
                public string SubmissionFailed { get; private set; }
                public string SubmissionFailure { get; private set; }
                public string Submit { get; private set; }
                public string SubmitExam { get; private set; }

                /// <summary>
                /// Template with [EXAM_TYPE], read through SubmitExamType, kept apart from the
                /// plain SubmitExam text above.
                /// </summary>
                public string SubmitExamTypeRaw { get; private set; }
                /// <summary>
                /// Inserts the exam type text verbatim. Every occurrence of the token is replaced,
                /// so a template naming the type twice gets both filled.
                /// </summary>
                public string SubmitExamType(string examType)// [EXAM_TYPE]
                {
                    string value = SubmitExamTypeRaw;
                    if (examType != null)
                        value = value.Replace("[EXAM_TYPE]", examType);

                    return value;
                }

                public string Submitted { get; private set; }
                public string SubmittingCredits { get; private set; }
                public string SubmittingEvaluation { get; private set; }
                public string SubmittingExam { get; private set; }
                public string Success { get; private set; }
                public string Support { get; private set; }
                public string SwipeToNavigate { get; private set; }
                public string SyncData { get; private set; }
                public string SyncFailed { get; private set; }
                public string Syncing { get; private set; }
                public string SyncingAccount { get; private set; }
                public string SyncSuccessful { get; private set; }
                public string TextSize { get; private set; }
                public string TimeOut { get; private set; }

                /// <summary>
                /// Template with [TOTAL_MINUTES], used by TimeOutMinutes, alongside the plain
                /// TimeOut text.
                /// </summary>
                public string TimeOutMinutesRaw { get; private set; }
                /// <summary>
                /// The minutes value is a string, so passing "45" gives the template with "45" in
                /// place of the token. No unit or plural handling is added here.
                /// </summary>
                public string TimeOutMinutes(string totalMinutes)// [TOTAL_MINUTES]
                {
                    string value = TimeOutMinutesRaw;
                    if (totalMinutes != null)
                        value = value.Replace("[TOTAL_MINUTES]", totalMinutes);

                    return value;
                }

                public string Timer { get; private set; }
                public string TimeRemaining { get; private set; }
                public string TimerQuiz { get; private set; }
                public string TimeUp { get; private set; }
                public string ToggleTextSize { get; private set; }
                public string Tools { get; private set; }
                public string Topics { get; private set; }
                public string TryAgain { get; private set; }
                public string UnableOpenDocument { get; private set; }
                public string Unanswered { get; private set; }
                public string UnasweredQuestion { get; private set; }
                public string Unavailable { get; private set; }
                public string UnsupportedVersion { get; private set; }
                public string UpdateYourInfo { get; private set; }
                public string Upgrade { get; private set; }
                public string UpgradeAvailable { get; private set; }
                public string UpgradeNow { get; private set; }
                public string Uploaded { get; private set; }
                public string UploadFailed { get; private set; }
                public string UploadLogs { get; private set; }
                public string Username { get; private set; }
                public string Version { get; private set; }
                public string View { get; private set; }
                public string Viewed { get; private set; }
                public string WaitingToSubmission { get; private set; }
                public string Waive { get; private set; }
                public string WaiveCredit { get; private set; }
                public string Waived { get; private set; }
                public string WaivingCredits { get; private set; }
                public string WatchedComplete { get; private set; }

                /// <summary>
                /// Template with [WATCHED_PROGRESS], used by WatchedProgress, next to the fixed
                /// WatchedComplete text.
                /// </summary>
                public string WatchedProgressRaw { get; private set; }
                /// <summary>
                /// Inserts the progress text as given. If the template has no percent sign, the
                /// caller must include it in the value, for example "75%".
                /// </summary>
                public string WatchedProgress(string watchedProgress)// [WATCHED_PROGRESS]
                {
                    string value = WatchedProgressRaw;
                    if (watchedProgress != null)
                        value = value.Replace("[WATCHED_PROGRESS]", watchedProgress);

                    return value;
                }

                /// <summary>
                /// Assigned only from within WordText, like every property here. Until then it
                /// holds null, and that null is what a reader gets back.
                /// </summary>
                public string WifiConnectionRequired { get; private set; }
                public string WrongAnswers { get; private set; }
                public string YourResult { get; private set; }
                public string YourScore { get; private set; }
                public string ZipDownloadNotSupported { get; private set; }
            }
        }
    }
}
