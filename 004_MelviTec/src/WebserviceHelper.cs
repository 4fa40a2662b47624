/*
 * Sends the app's requests to the remote web service and hands each raw response body back as a
 * string for callers to parse. Most public methods join an endpoint name, and sometimes IDs, onto
 * AppConfig.BaseWebserviceURL, serialize a request object with Json.NET into a UTF-8
 * application/json body, and send it with a shared HttpClient. POST responses go through
 * EnsureSuccessStatusCodeCustom before the body is read. The secure client carries an
 * Authorization header from AuthManager and is rebuilt when that header object changes; token,
 * kiosk, log-upload and NA-prefixed endpoints use an unsecured client instead, and one static
 * Mutex guards creation of all cached clients. Many results have UTF-8 byte order mark characters
 * removed, and the nested classes define the JSON shapes that are posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using System.Net;
using System.IO;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net.Http;
using MelviTec.BusinessModel;
using static MelviTec.WebserviceModel;
using System.Threading;
using static MelviTec.WebserviceModel.Request;
using System.Web;

namespace MelviTec
{
    /// <summary>
    /// Static holder of the cached clients and the mutex that guards them. Every request method
    /// gets its client through one of the Create...Instance factories at the end of the class
    /// rather than building its own, so the timeout and default headers set there apply to all
    /// calls made through them.
    /// </summary>
    public static class WebserviceHelper
    {
        /// <summary>
        /// Cached authorized client. It is null until the first secure call, then created lazily by
        /// CreateSecureJsonHttpClientInstance and replaced whenever the Authorization header it
        /// carries is not the header object AuthManager currently returns.
        /// </summary>
        private static HttpClient m_secureJsonHttpClient = null;
        /// <summary>
        /// Cached client with no Authorization header. It is created on first use by
        /// CreateUnsecuredJsonHttpClientInstance and is never replaced afterwards.
        /// </summary>
        private static HttpClient m_unsecureJsonHttpClient = null;
        /// <summary>
        /// Cached client with only the timeout configured, with no Accept, Accept-Charset or
        /// Authorization defaults. It is created once by CreateGenericHttpClientInstance.
        /// </summary>
        private static HttpClient m_genericHttpClient = null;
        /// <summary>
        /// Single process-wide mutex shared by all three factories, so only one thread at a time
        /// can inspect or replace any cached client. A Mutex is owned by the thread that acquired
        /// it. That works here because each factory waits and releases within one synchronous call,
        /// with no await in between.
        /// </summary>
        private static Mutex m_serviceMutex = new Mutex();

        /// <summary>
        /// Body for SyncModifiedQuestions: a list of per-exam entries. Each entry pairs an exam ID
        /// with a date string and the exam-question-map IDs the caller already holds. The date is
        /// typed as a string, so whatever text the caller puts there is sent verbatim.
        /// </summary>
        public class SyncModifiedQuestionPostData
        {
            public class ExamData
            {
                public int ExamID { get; set; }
                public string LatestQuestionModifiedDate { get; set; }
                /// <summary>
                /// An empty list serializes as [] and an unassigned one as null, which are
                /// different values on the wire.
                /// </summary>
                public List<int> ExamQuestionMapIDs { get; set; }
            }

            public List<ExamData> ExamDataList { get; set; }
        }

        /// <summary>
        /// One row per user/activity pair for PushUserActivityCatalogData; IsFavorite is sent as a
        /// plain JSON boolean.
        /// </summary>
        public class SyncUserCatalogActivityPostData
        {
            public int UserID { get; set; }
            public int ActivityID { get; set; }
            public bool IsFavorite { get; set; }
        }

        /// <summary>
        /// Item type for PushLocalGeneratedUserActivities. The three IDs are public fields rather
        /// than properties; Json.NET serializes public fields as well, so they appear in the JSON
        /// alongside the properties.
        /// </summary>
        public class LocalGeneratedUserActivityPostData
        {
            /// <summary>
            /// Nullable, so it serializes as JSON null when not assigned; the other two IDs are
            /// plain ints and default to 0.
            /// </summary>
            public int? ProgramEventID;
            public int UserID;
            public int LearningActivityID;

            /// <summary>
            /// Typed with the nested SyncUserActivityAndModuleData.UserActivitySyncData, so
            /// activity timing here has exactly the same shape as in
            /// PushUserLearningActivityAndModules.
            /// </summary>
            public SyncUserActivityAndModuleData.UserActivitySyncData MobileGeneratedData { get; set; }
            public List<EvaluationSubmissionPostData.EvaluationResponseData> EvaluationResponseList { get; set; }

            /// <summary>
            /// Only the evaluation list is pre-created, so callers can Add responses directly.
            /// MobileGeneratedData starts null and is sent as null unless assigned.
            /// </summary>
            public LocalGeneratedUserActivityPostData()
            {
                this.EvaluationResponseList = new List<EvaluationSubmissionPostData.EvaluationResponseData>();
            }
        }

        /// <summary>
        /// Bundles one exam record with its question rows, answer-option rows and evaluation
        /// responses. PushLocalGeneratedUserExam posts a list of these in a single request.
        /// </summary>
        public class LocalGeneratedUserExamPostData
        {
            /// <summary>
            /// Exam-level state. The constructor takes every field positionally, so a new property
            /// needs a matching constructor parameter; otherwise it keeps its default value unless
            /// set afterwards.
            /// </summary>
            public class MobileUserExam
            {
                public int MobileUserExamID { get; set; }
                public int UserID { get; set; }
                public int ExamID { get; set; }
                public bool IsSubmitted { get; set; }
                public DateTime? SubmissionDate { get; set; }
                public bool IsLearningMode { get; set; }
                public bool HasReadDisclosure { get; set; }
                public bool HasReadPrivacyPolicy { get; set; }
                public int UnsyncedExamResetCount { get; set; }
                /// <summary>
                /// The scores are nullable doubles here, while
                /// SyncUserExamPostData.UserExamSyncData uses nullable floats for its scores.
                /// </summary>
                public double? OriginalScore { get; set; }
                public double? HighestScore { get; set; }
                public int SecondsSpent { get; set; }

                public MobileUserExam(int aMobileUserExamID, int aUserID, int aExamID, bool aIsSubmitted, DateTime? aSubmissionDate, bool aIsLearningMode, bool aHasReadDisclosure, bool aHasReadPrivacyPolicy, int aUnsyncedExamResetCount, double? aOriginalScore, double? aHighestScore, int aSecondsSpent)
                {
                    this.MobileUserExamID = aMobileUserExamID;
                    this.UserID = aUserID;
                    this.ExamID = aExamID;
                    this.IsSubmitted = aIsSubmitted;
                    this.SubmissionDate = aSubmissionDate;
                    this.IsLearningMode = aIsLearningMode;
                    this.HasReadDisclosure = aHasReadDisclosure;
                    this.HasReadPrivacyPolicy = aHasReadPrivacyPolicy;
                    this.UnsyncedExamResetCount = aUnsyncedExamResetCount;
                    this.SecondsSpent = aSecondsSpent;
                    this.OriginalScore = aOriginalScore;
                    this.HighestScore = aHighestScore;
                }
            }

            /// <summary>
            /// Per-question row keyed by QuestionID. Sequence carries its position as given, and a
            /// null UserNotes serializes as JSON null.
            /// </summary>
            public class MobileUserQuestion
            {
                public int MobileUserQuestionID { get; set; }
                public int QuestionID { get; set; }
                public int Sequence { get; set; }
                public DateTime? AnsweredDateTime { get; set; }
                public int SecondsSpent { get; set; }
                public bool IsBookmarked { get; set; }
                public String UserNotes { get; set; }

                public MobileUserQuestion(int aMobileUserQuestionID, int aQuestionID, int aSequence, DateTime? aAnsweredDateTime, int aSecondsSpent, bool aIsBookmarked, String aUserNotes)
                {
                    this.MobileUserQuestionID = aMobileUserQuestionID;
                    this.QuestionID = aQuestionID;
                    this.Sequence = aSequence;
                    this.AnsweredDateTime = aAnsweredDateTime;
                    this.SecondsSpent = aSecondsSpent;
                    this.IsBookmarked = aIsBookmarked;
                    this.UserNotes = aUserNotes;
                }
            }

            /// <summary>
            /// Per-answer-option row: the AnswerOptionID with its Sequence and whether it is
            /// selected.
            /// </summary>
            public class MobileUserAnswerOption
            {
                public int MobileUserAnswerOptionID { get; set; }
                public int AnswerOptionID { get; set; }
                public int Sequence { get; set; }
                public bool IsSelected { get; set; }

                public MobileUserAnswerOption(int aMobileUserAnswerOptionID, int aAnswerOptionID, int aSequence, bool aIsSelected)
                {
                    this.MobileUserAnswerOptionID = aMobileUserAnswerOptionID;
                    this.AnswerOptionID = aAnswerOptionID;
                    this.Sequence = aSequence;
                    this.IsSelected = aIsSelected;
                }
            }

            /// <summary>
            /// Left null by the constructor, so the JSON carries "UserExam": null unless the caller
            /// assigns it before posting.
            /// </summary>
            public MobileUserExam UserExam { get; set; }
            public List<MobileUserQuestion> UserQuestionList { get; set; }
            public List<MobileUserAnswerOption> UserAnswerOptionList { get; set; }
            public List<EvaluationSubmissionPostData.EvaluationResponseData> EvaluationResponseList { get; set; }

            /// <summary>
            /// Creates all three lists empty so callers can append rows without null checks; a
            /// bundle with no rows still posts empty arrays.
            /// </summary>
            public LocalGeneratedUserExamPostData()
            {
                this.UserQuestionList = new List<MobileUserQuestion>();
                this.UserAnswerOptionList = new List<MobileUserAnswerOption>();
                this.EvaluationResponseList = new List<EvaluationSubmissionPostData.EvaluationResponseData>();
            }
        }

        /// <summary>
        /// Body for SubmitEvaluationResponse. That method assigns only one of UserExamID and
        /// UserLearningActivityID, and the other stays null in the JSON.
        /// </summary>
        public class EvaluationSubmissionPostData
        {
            /// <summary>
            /// One answer to an evaluation question, with its IDs already translated to main-system
            /// numbering by SubmitEvaluationResponse. The answer option and matrix item IDs are
            /// nullable and stay null when the local response has none.
            /// </summary>
            public class EvaluationResponseData
            {
                public int EvaluationQuestionID { get; set; }
                public int? EvaluationAnswerOptionID { get; set; }
                public int? EvalQuestionMatrixItemID { get; set; }
                public String UserTextResponse { get; set; }
                /// <summary>
                /// Non-nullable, so an unassigned value serializes as DateTime.MinValue rather than
                /// null.
                /// </summary>
                public DateTime AnsweredDate { get; set; }
            }

            public int? UserExamID { get; set; }
            public int? UserLearningActivityID { get; set; }
            public List<EvaluationResponseData> ResponseData { get; set; }
        }

        /// <summary>
        /// Private body for GenerateUserExam; the same two IDs go to either the learning-mode or
        /// the examination-mode route.
        /// </summary>
        private class GenerateUserExamRequestData
        {
            public int ExamID { get; set; }
            public int UserID { get; set; }
        }

        /// <summary>
        /// Private body shared by GenerateUserLearningActivity and GenerateFreePurchaseRecord.
        /// GenerateFreePurchaseRecord never sets DoGenerateLearningModeAssessmentExam, so that
        /// field is sent as null there.
        /// </summary>
        private class GenerateUserLearningActivityRequestData
        {
            public int LearningActivityID { get; set; }
            public int UserID { get; set; }
            public bool? DoGenerateLearningModeAssessmentExam { get; set; }
        }

        /// <summary>
        /// Posts the whole list of exam bundles in one request to SyncGeneratedUserExam; an empty
        /// list is still sent, as []. The body is returned exactly as read, without byte order mark
        /// removal.
        /// </summary>
        public async static Task<String> PushLocalGeneratedUserExam(List<LocalGeneratedUserExamPostData> aGeneratedUserExamDataList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncGeneratedUserExam";
            String jsonStringContent = JsonConvert.SerializeObject(aGeneratedUserExamDataList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            // ConfigureAwait(false) means the continuation does not resume on the caller's
            // synchronization context. Most awaits in these methods use it, so code after them
            // runs on a pool thread.
            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Translates local evaluation responses to server IDs and posts them against either a user
        /// exam or a user learning activity. The exam takes precedence when both are given. When
        /// neither is given, the method throws before building any JSON or sending anything.
        /// </summary>
        public async static Task<String> SubmitEvaluationResponse(UserExam aUserExam, UserLearningActivity aUserActivity, List<EvaluationResponse> aEvalResponseList)
        {
            // The three maps are loaded up front and translate local keys to main-system IDs. A
            // response whose ID is missing from its map throws KeyNotFoundException at the
            // indexer, and nothing is posted.
            Dictionary<int, int> questionIDMap = EvaluationQuestion.GetEvaluationQuestionIDToMainSystemIDMap();
            Dictionary<int, int> answerOptionIDMap = EvaluationAnswerOption.GetEvaluationAnswerOptionIDToMainSystemIDMap();
            Dictionary<int, int> matrixItemIDMap = EvalQuestionMatrixItem.GetEvalQuestionMatrixItemIDToMainSystemIDMap();
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitEvaluationResponse";
            EvaluationSubmissionPostData postData = new EvaluationSubmissionPostData();
            if (aUserExam != null)
            {
                postData.UserExamID = aUserExam.MainSystemID;
            }
            else if (aUserActivity != null)
            {
                postData.UserLearningActivityID = aUserActivity.MainSystemID;
            }
            else
            {
                // Plain Exception, so callers cannot tell it apart from other failures by type.
                throw new Exception("Need to specify either exam id or activity id");
            }

            // Each response is copied field by field. For example, a local response for question
            // 3, where the map holds 3 → 105, with no answer option becomes EvaluationQuestionID
            // 105 and EvaluationAnswerOptionID null. An empty list posts an empty ResponseData
            // array, and a null list throws NullReferenceException at the foreach.
            postData.ResponseData = new List<EvaluationSubmissionPostData.EvaluationResponseData>();
            foreach (EvaluationResponse evalResponse in aEvalResponseList)
            {
                EvaluationSubmissionPostData.EvaluationResponseData responseData = new EvaluationSubmissionPostData.EvaluationResponseData();
                responseData.EvaluationQuestionID = questionIDMap[evalResponse.EvaluationQuestionID];
                // The lookup runs only when an ID is present; a null local ID maps straight to
                // null instead of hitting the dictionary.
                responseData.EvaluationAnswerOptionID = evalResponse.EvaluationAnswerOptionID.HasValue ? answerOptionIDMap[evalResponse.EvaluationAnswerOptionID.Value] : (int?)null;
                responseData.EvalQuestionMatrixItemID = evalResponse.EvalQuestionMatrixItemID.HasValue ? matrixItemIDMap[evalResponse.EvalQuestionMatrixItemID.Value] : (int?)null;
                responseData.UserTextResponse = evalResponse.UserTextResponse;
                responseData.AnsweredDate = evalResponse.AnsweredDate;
                postData.ResponseData.Add(responseData);
            }

            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Posts the caller's exam-ID/date pairs as a JSON array to
        /// ModifiedPublishedAndExpiredExams. The reply is returned with any U+FEFF characters
        /// removed.
        /// </summary>
        public async static Task<String> SyncExamData(List<CustomKeyValuePair> aLocalExamIDModifiedDateMap)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ModifiedPublishedAndExpiredExams";
            String jsonStringContent = JsonConvert.SerializeObject(aLocalExamIDModifiedDateMap, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Sends the SyncModifiedQuestionPostData object to ModifiedExamQuestionAndMappings and
        /// returns the reply after byte order mark removal.
        /// </summary>
        public async static Task<String> SyncModifiedQuestions(SyncModifiedQuestionPostData aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ModifiedExamQuestionAndMappings";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// The GET lookups put the ID in the final path segment: exam 42 requests BaseWebserviceURL
        /// + "ExamPurchaseURLByExamID/42". GetStringAsync throws HttpRequestException on a
        /// non-success status, so these GET methods fail without calling
        /// EnsureSuccessStatusCodeCustom.
        /// </summary>
        public async static Task<String> GetExamPurchaseURLByExamID(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ExamPurchaseURLByExamID/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Same request shape as the purchase lookup, against the
        /// QuestionSeriesDocumentPackageUrlByExamID route; the BOM-stripped body is returned.
        /// </summary>
        public async static Task<String> GetQuestionSeriesDocumentPackageURLByExamID(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "QuestionSeriesDocumentPackageUrlByExamID/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Image package lookup; it differs from the neighbouring package lookups only in its route
        /// name.
        /// </summary>
        public async static Task<String> GetImagePackageURLByExamID(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ImagePackageUrlByExamID/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Video package lookup with the same ID-in-path form and BOM trimming.
        /// </summary>
        public async static Task<String> GetVideoPackageURLByExamID(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "VideoPackageUrlByExamID/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Audio package lookup with the same ID-in-path form and BOM trimming.
        /// </summary>
        public async static Task<String> GetAudioPackageURLByExamID(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "AudioPackageUrlByExamID/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Fetches exams and progress for the remote user ID passed in, appended as the last path
        /// segment.
        /// </summary>
        public async static Task<String> GetUserExamAndProgressByUserID(int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserExamsAndProgressByUserID/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Fetches exam access records by remote user ID; the reply is trimmed of U+FEFF before
        /// return.
        /// </summary>
        public async static Task<String> GetUserExamAccessByUserID(int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ExamAccessByUserID/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Unlike the lookups above, this body is returned without byte order mark removal, as are
        /// the user answer option, evaluation, participant report, exam type and shadow exam GETs
        /// that follow.
        /// </summary>
        public async static Task<String> GetRemoteUserQuestionDataByUserExamID(int aRemoteUserExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserQuestionsByUserExamMapID/" + aRemoteUserExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Posts the request object from WebserviceModel.Request to
        /// ModifiedUserQuestionAndAnswerOptions and returns the BOM-stripped reply.
        /// </summary>
        public async static Task<String> SyncModifiedUserQuestionAndAnswerOptionData(ModifiedUserQuestionAndAnswerOptionRequestObj aPostObj)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ModifiedUserQuestionAndAnswerOptions";
            String jsonStringContent = JsonConvert.SerializeObject(aPostObj, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Posts the quiz change request object to ModifiedUserExamQuizAndQuestions; same POST
        /// pattern, with trimming.
        /// </summary>
        public async static Task<String> SyncModifiedUserExamQuizAndQuestionData(UserExamQuizChangeRequestObj aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ModifiedUserExamQuizAndQuestions";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Answer options for a single user question, by remote ID; the body is returned untrimmed.
        /// </summary>
        public async static Task<String> GetRemoteUserAnswerOptionDataByUserQuestionID(int aRemoteUserQuestionID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserAnswerOptionsByUserQuestionID/" + aRemoteUserQuestionID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Answer options for a whole user exam in one request rather than one call per question;
        /// the body is returned untrimmed.
        /// </summary>
        public async static Task<String> GetRemoteUserAnswerOptionDataByUserExamID(int aRemoteUserExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserAnswerOptionsByUserExamID/" + aRemoteUserExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Complete evaluation definition for an exam, requested by remote exam ID.
        /// </summary>
        public async static Task<String> GetCompleteExamEvaluationData(int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetCompleteExamEvaluationData/" + aRemoteExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// The exam ID comes before the user ID in the path, the reverse of the parameter order:
        /// user 7 and exam 12 produce "EvaluationResponsesByExamIDAndUserID/12/7".
        /// </summary>
        public async static Task<String> GetUserExamEvaluationResponse(int aRemoteUserID, int aRemoteExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "EvaluationResponsesByExamIDAndUserID/" + aRemoteExamID.ToString() + "/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Participant report for a user exam, returned raw.
        /// </summary>
        public async static Task<String> GetUserExamParticipantReport(int aRemoteUserExamID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ParticipantReportByUserExamID/" + aRemoteUserExamID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Posts the bare user-exam ID as the JSON body. Json.NET turns 57 into the text 57, not an
        /// object, so the server receives a single number.
        /// </summary>
        public async static Task<String> ResetUserExamIncorrectAnswers(int aRemoteUserExamToResetID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ResetUserExamIncorrectAnswers";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserExamToResetID, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Same single-number body as ResetUserExamIncorrectAnswers, sent to
        /// ResetAllUserExamAnswers.
        /// </summary>
        public async static Task<String> ResetAllUserExamAnswers(int aRemoteUserExamToResetID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ResetAllUserExamAnswers";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserExamToResetID, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Takes no parameters; the route name alone selects the data.
        /// </summary>
        public async static Task<String> GetExamTypes()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ExamTypes";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// The exam ID list becomes a JSON array in the body, for example [4,9]; an empty list
        /// posts [].
        /// </summary>
        public async static Task<String> SyncExamCategoryRequiredQuestionCount(List<int> aRemoteExamIDList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ExamCategoryRequiredQuestionCountByExamIDList";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteExamIDList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Parameterless GET of ClientShadowExams, returned untrimmed.
        /// </summary>
        public async static Task<String> GetShadowExams()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "ClientShadowExams";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Takes the user exam's main-system ID as the path segment, and the reply is trimmed.
        /// </summary>
        public async static Task<String> GetUserExamAndActivityInfoData(int aUserExamMainSystemID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetUserExamAndActivityInfoData/" + aUserExamMainSystemID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Asks the server to generate a missing exam for an existing user learning activity.
        /// MainSystemID.Value throws InvalidOperationException when the activity has no main-system
        /// ID, before any request is sent.
        /// </summary>
        public async static Task<String> GenerateUserLearningActivityMissingExam(UserLearningActivity aUserLearningActivity, bool? DoGenerateLearningModeAssessmentExam = null)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GenerateUserLearningActivityMissingExam";
            GenerateUserLearningActivityMissingExamRequestObj postData = new GenerateUserLearningActivityMissingExamRequestObj();
            postData.UserLearningActivityID = aUserLearningActivity.MainSystemID.Value;
            // A null flag is serialized as JSON null rather than false.
            postData.DoGenerateLearningModeAssessmentExam = DoGenerateLearningModeAssessmentExam;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Posts the caller's request objects as a JSON array. postData is just another reference
        /// to the argument, not a copy.
        /// </summary>
        public async static Task<String> GetLearningActivityContentChanges(List<LearningActivityContentChangeRequestObj> aLearningActivityDownloadDatePairList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetLearningActivityContentChanges";
            List<LearningActivityContentChangeRequestObj> postData = aLearningActivityDownloadDatePairList;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// String.Format gives the same path form as concatenation: ID 31 yields
        /// "GetUserLearningActivityCreditInfo/31".
        /// </summary>
        public async static Task<String> GetUserLearningActivityCreditRequestInfo(int aUserLearningActivityID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + String.Format("GetUserLearningActivityCreditInfo/{0}", aUserLearningActivityID);
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Packs the event ID and an optional version date into one CustomKeyValuePair body. Key
        /// holds the event ID as text; Value holds the date in round-trip "O" format, or null when
        /// no date is given.
        /// </summary>
        public async static Task<String> SyncModifiedEventUserActivity(int aRemoteEventID, DateTime? LastEventSyncVersionDate)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetModifiedEventUserActivity";
            CustomKeyValuePair postData = new CustomKeyValuePair();
            postData.Key = aRemoteEventID.ToString();
            if (LastEventSyncVersionDate.HasValue)
            {
                // The "O" format keeps the full tick precision and the DateTime's Kind marker (a
                // UTC value ends in Z, a local one carries its offset), so no part of the date is
                // lost in the text.
                postData.Value = LastEventSyncVersionDate.Value.ToString("O");
            }
            else
            {
                postData.Value = null;
            }
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Full learning activity list, with no parameters, returned trimmed.
        /// </summary>
        public async static Task<String> GetLearningActivityCompleteListData()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "LearningActivityListData";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Catalog and access data for one remote user, by ID in the path.
        /// </summary>
        public async static Task<String> GetLearningActivityCatalogAndAccessByUserID(int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserLearningActivityAndAccessWithCatalogByUserID/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// User learning activities for one remote user; same GET and trim pattern.
        /// </summary>
        public async static Task<String> GetUserLearningActivityListByUserID(int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserLearningActivitysByUserID/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// The user ID comes before the activity ID, matching the parameter order: user 7 and
        /// activity 3 give "GetUserLearningActivityData/7/3".
        /// </summary>
        public async static Task<String> GetUserLearningActivityByUserIDAndActivityID(int aRemoteUserID, int aActivityID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + String.Format("GetUserLearningActivityData/{0}/{1}", aRemoteUserID, aActivityID);
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// User learning activities for a program event, keyed by the remote event ID.
        /// </summary>
        public async static Task<String> GetUserLearningActivityListByProgramEventID(int aRemoteProgramEventID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserLearningActivitysByProgramEventID/" + aRemoteProgramEventID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Exams and progress for the event's user learning activities; same event-ID-in-path form.
        /// </summary>
        public async static Task<String> GetUserLearningActivityExamListByProgramEventID(int aRemoteProgramEventID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserLearningActivityExamsAndProgressByProgramEventID/" + aRemoteProgramEventID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Access records by remote user ID, trimmed before return.
        /// </summary>
        public async static Task<String> GetUserLearningActivityAccessListByUserID(int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "LearningActivityAccessByUserID/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// The SCORM module IDs are sent as a JSON array in a POST body rather than in the URL, so
        /// the list is not limited by URL length.
        /// </summary>
        public async static Task<String> GetUserSCORMCompleteDataByUserSCORMIDList(List<int> aRemoteUserSCORMModuleIDList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserSCORMCompleteDataByUserSCORMIDList";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserSCORMModuleIDList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Same POST-a-list pattern as the SCORM request, for assignment data by user learning
        /// activity IDs.
        /// </summary>
        public async static Task<String> GetUserAssignmentDataByUserLearningActivityIDList(List<int> aRemoteUserLearningActivityIDList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UserAssignmentCompleteDataByUserLearningActivityIDList";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserLearningActivityIDList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// The flag chooses between two routes that take the same ID suffix: true requests
        /// AssetPackageUrlByLearningActivityID, and false requests
        /// AssetCoverImagePackageUrlByLearningActivityID.
        /// </summary>
        public async static Task<String> GetAssetPackageURLByLearningActivityID(int aRemoteActivityID, bool aDoIncludeStreamableAsset)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = "";
            if (aDoIncludeStreamableAsset)
            {
                targetURL = AppConfig.BaseWebserviceURL + "AssetPackageUrlByLearningActivityID/" + aRemoteActivityID.ToString();
            }
            else
            {
                targetURL = AppConfig.BaseWebserviceURL + "AssetCoverImagePackageUrlByLearningActivityID/" + aRemoteActivityID.ToString();
            }
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts the ID list together with an optional last-synced version date, and returns the
        /// trimmed reply.
        /// </summary>
        public async static Task<String> GetCompleteUserLearningActivityProgressData(List<int> aRemoteUserLearningActivityIDList, DateTime? aLastSyncedDataVersion)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "CompleteUserLearningActivityProgressData";
            // Json.NET names the members after the anonymous type's properties, giving
            // {"UserLearningActivityIDList":[...],"LastSyncedDataVersion":null} when no date is
            // passed. Renaming either property changes the wire format.
            var postData = new { UserLearningActivityIDList = aRemoteUserLearningActivityIDList, LastSyncedDataVersion = aLastSyncedDataVersion };
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// View history for one user learning activity, by remote ID in the path.
        /// </summary>
        public async static Task<String> GetActivityAssetViewHistoryByUserLearningActivityID(int aRemoteUserLearningActivityID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "LearningActivityAssetViewHistoryByUserLearningActivityID/" + aRemoteUserLearningActivityID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Parameterless GET of all activity property records, trimmed.
        /// </summary>
        public async static Task<String> GetActivityPropertyRecords()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "LearningActivityPropertys";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// The activity ID comes before the user ID in the path, the reverse of the parameter
        /// order, as in the exam evaluation lookup.
        /// </summary>
        public async static Task<String> GetUserLearningActivityEvaluationResponse(int aRemoteUserID, int aRemoteLearningActivityID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "EvaluationResponsesByLearningActivityIDAndUserID/" + aRemoteLearningActivityID.ToString() + "/" + aRemoteUserID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts the user IDs as a JSON array and returns the body without trimming.
        /// </summary>
        public async static Task<String> GetLocalDataServerIntegrityRecords(List<int> aUserIDList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetLocalDataServerIntegrityRecords";
            String jsonStringContent = JsonConvert.SerializeObject(aUserIDList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Posts the LocalGeneratedUserActivityPostData list; each item's public fields and
        /// properties are all serialized into the same JSON object.
        /// </summary>
        public async static Task<String> PushLocalGeneratedUserActivities(List<LocalGeneratedUserActivityPostData> aGeneratedUserActivityDataList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncGeneratedUserActivity";
            String jsonStringContent = JsonConvert.SerializeObject(aGeneratedUserActivityDataList, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Published program event activities, with no parameters.
        /// </summary>
        public async static Task<String> GetPublishedProgramEventLearningActivities()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "PublishedProgramEventLearningActivities";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Uses a GET with the user's main-system ID in the path; the reply is trimmed like the
        /// other lookups.
        /// </summary>
        public async static Task<String> ServerUpdateUserPurchaseHistory(int aUserMainSystemID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UpdateUserPurchaseHistory/" + aUserMainSystemID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Streams a document's file from DocumentFile/{main-system ID} to aDownloadFilePath. The
        /// document needs a main-system ID, or MainSystemID.Value throws before anything is created
        /// on disk.
        /// </summary>
        public async static Task DownloadDocumentFile(Document aDocument, String aDownloadFilePath)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();

            String targetURL = AppConfig.BaseWebserviceURL + "DocumentFile/" + aDocument.MainSystemID.Value.ToString();
            // The parent directory is ensured first because FileStream does not create missing
            // folders and would throw DirectoryNotFoundException.
            FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(aDownloadFilePath), true);

            // FileMode.Create replaces any existing file at the path, truncating it to zero length
            // before the request is sent.
            using (FileStream fileToWrite = new FileStream(aDownloadFilePath, FileMode.Create, FileAccess.ReadWrite))
            {
                // GetStreamAsync throws on a non-success status. The network stream is then copied
                // synchronously in 4096-byte chunks, and the nested using blocks close it before
                // the file.
                using (Stream contentStream = await client.GetStreamAsync(targetURL).ConfigureAwait(false))
                {
                    contentStream.CopyTo(fileToWrite, 4096);
                }
            }
        }

        /// <summary>
        /// Uploads a local file's raw bytes as the POST body, with the type, name and file name
        /// carried in the path. HttpUtility.UrlPathEncode escapes spaces as %20, so type 2, name
        /// "My Doc" and file "a.pdf" give "UploadDocumentFile/2/My%20Doc/a.pdf".
        /// </summary>
        public async static Task<String> PushDocumentFile(String aFilePath, int aDocumentTypeID, String aDocumentName, String aDocumentFileName, Double? aDocumentDuration)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = string.Format("{0}UploadDocumentFile/{1}/{2}/{3}", AppConfig.BaseWebserviceURL, aDocumentTypeID, HttpUtility.UrlPathEncode(aDocumentName), HttpUtility.UrlPathEncode(aDocumentFileName));
            //Add the more optional parameters
            List<String> optionalParamList = new List<string>();
            // Optional values become query parameters. A duration of 90 is formatted with two
            // decimals as "?duration=90.00"; with no duration, the URL has no query string at all.
            if (aDocumentDuration.HasValue)
            {
                optionalParamList.Add("duration=" + aDocumentDuration.Value.ToString("0.00"));
            }

            if (optionalParamList.Count > 0)
            {
                targetURL = targetURL + "?" + string.Join("&", optionalParamList);
            }

            // FileShare.Read lets other readers open the file during the upload. The return sits
            // inside the using, so the file stays open until the reply has been read and is closed
            // even when an exception escapes.
            using (FileStream _fileStream = new FileStream(aFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // StreamContent reads from the open file as the request body is sent, instead of
                // this method loading the file into a byte array first.
                HttpContent content = new StreamContent(_fileStream, 4096);
                HttpResponseMessage response = await client.PostAsync(targetURL, content);

                response.EnsureSuccessStatusCodeCustom();
                String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                resultData = TrimUTF8ByteOrderMark(resultData);

                return(resultData);
            }
        }

        /// <summary>
        /// Document record shape that pairs a non-nullable MobileDocumentID with a nullable
        /// ServerDocumentID. FileSize is an int, so it holds sizes only up to int.MaxValue bytes.
        /// </summary>
        public class DocumentPostData
        {
            public int? ServerDocumentID { get; set; }
            public int MobileDocumentID { get; set; }
            public int DocumentTypeID { get; set; }
            public String DocumentName { get; set; }
            public String Tag { get; set; }
            public String RelativeFilePath { get; set; }
            public int FileSize { get; set; }
            public double? DocumentDuration { get; set; }
        }

        /// <summary>
        /// One asset view record for PushActivityAssetViewHistory. The time and duration members
        /// are nullable and serialize as null when unset.
        /// </summary>
        public class SyncActivityAssetViewHistoryPostData
        {
            public int UserLearningActivityID { get; set; }
            public int LearningActivityAssetID { get; set; }
            public DateTime? LastViewedTime { get; set; }
            public int? ElapsedTimeInSeconds { get; set; }
            public int? EngagementTimeInSeconds { get; set; }
        }

        /// <summary>
        /// Posts the view history list as a JSON array and returns the trimmed reply.
        /// </summary>
        public async static Task<String> PushActivityAssetViewHistory(List<SyncActivityAssetViewHistoryPostData> aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncActivityAssetViewHistoryData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");


            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts the quiz and question object from WebserviceModel to
        /// SyncUserExamQuizAndQuestionData.
        /// </summary>
        public async static Task<String> PushUserExamQuizAndQuestionData(UserExamQuizAndQuestionPostObj aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserExamQuizAndQuestionData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// All three values go in one private request object. When
        /// aDoGenerateLearningModeAssessmentExam is omitted, the body carries null for it.
        /// </summary>
        public async static Task<String> GenerateUserLearningActivity(int aRemoteLearningActivityID, int aRemoteUserID, bool? aDoGenerateLearningModeAssessmentExam = null)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GenerateUserLearningActivity";
            GenerateUserLearningActivityRequestData postData = new GenerateUserLearningActivityRequestData { LearningActivityID = aRemoteLearningActivityID, UserID = aRemoteUserID, DoGenerateLearningModeAssessmentExam = aDoGenerateLearningModeAssessmentExam };
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }


        /// <summary>
        /// Body for PushUserExamAndAnswers: exam rows, question/answer rows, and two lists of reset
        /// pairs.
        /// </summary>
        public class SyncUserExamPostData
        {
            /// <summary>
            /// Exam-level sync fields that carry both the local UserExamID and the MainSystemID.
            /// </summary>
            public class UserExamSyncData
            {
                public DateTime? UnsyncedLocalResetDate { get; set; }
                public int UnsyncedResetCount { get; set; }
                public Boolean HasReadDisclosure { get; set; }
                public Boolean HasReadPrivacyPolicy { get; set; }
                public DateTime? ExamStartTime { get; set; }
                public Boolean IsSubmitted { get; set; }
                public DateTime? SubmissionDate { get; set; }
                public DateTime? AccessCutoffDateTime { get; set; }
                public float? OriginalScore { get; set; }
                public float? HighestScore { get; set; }
                public int MainSystemID { get; set; }
                public int UserExamID { get; set; }
            }

            /// <summary>
            /// Per-question answer state. SelectedAnswerOptionMainSystemIDs holds main-system IDs,
            /// and an empty list and a null list serialize differently ([] versus null).
            /// </summary>
            public class UserQuestionAnswerSyncData
            {
                public DateTime? AnsweredDateTime { get; set; }
                public DateTime? AnswerResetDate { get; set; }
                public int SecondsSpent { get; set; }
                public List<int> SelectedAnswerOptionMainSystemIDs { get; set; }
                public int UserQuestionMainSystemID { get; set; }
                public bool UserQuestionIsBookmarked { get; set; }
                public String UserQuestionNotes { get; set; }
                public int UserQuestionID { get; set; }
            }

            public List<UserExamSyncData> UserExamList { get; set; }
            public List<UserQuestionAnswerSyncData> UserQuestionAnswerPairList { get; set; }
            /// <summary>
            /// Reset entries use CustomKeyValuePair, the same pair type that
            /// SyncModifiedEventUserActivity and SyncExamData send.
            /// </summary>
            public List<CustomKeyValuePair> ResetUserQuestionIDSequencePair { get; set; }
            public List<CustomKeyValuePair> ResetUserAnswerOptionIDSequencePair { get; set; }


            /// <summary>
            /// Only the two reset lists are pre-created. UserExamList and
            /// UserQuestionAnswerPairList start null and go out as null unless the caller assigns
            /// them.
            /// </summary>
            public SyncUserExamPostData()
            {
                this.ResetUserQuestionIDSequencePair = new List<CustomKeyValuePair>();
                this.ResetUserAnswerOptionIDSequencePair = new List<CustomKeyValuePair>();
            }
        }

        /// <summary>
        /// Container types for PushUserLearningActivityAndModules. Activity, module and
        /// module-section rows each carry start and completion times.
        /// </summary>
        public class SyncUserActivityAndModuleData
        {
            public class SyncUserActivityAndModulePostData
            {
                public List<UserActivitySyncData> UserActivityList { get; set; }
                public List<UserActivityModuleSyncData> UserActivityModuleList { get; set; }
                public List<UserActivityModuleSectionSyncData> UserActivityModuleSectionList { get; set; }

                /// <summary>
                /// All three lists start empty, so a post with no module changes still sends empty
                /// arrays.
                /// </summary>
                public SyncUserActivityAndModulePostData()
                {
                    this.UserActivityList = new List<UserActivitySyncData>();
                    this.UserActivityModuleList = new List<UserActivityModuleSyncData>();
                    this.UserActivityModuleSectionList = new List<UserActivityModuleSectionSyncData>();
                }
            }

            /// <summary>
            /// ActivityStartTime and ActivityLastVisitedTime are non-nullable, so an unset value
            /// serializes as DateTime.MinValue rather than null. The phase times are nullable. This
            /// type is also embedded in LocalGeneratedUserActivityPostData.
            /// </summary>
            public class UserActivitySyncData
            {
                public int UserLearningActivityID { get; set; }
                public DateTime ActivityStartTime { get; set; }
                public DateTime? ActivityCompletionTime { get; set; }
                public DateTime? LearningStartTime { get; set; }
                public DateTime? LearningCompletionTime { get; set; }
                public DateTime? PreExamStartTime { get; set; }
                public DateTime? PreExamCompletionTime { get; set; }
                public DateTime? PostExamStartTime { get; set; }
                public DateTime? PostExamCompletionTime { get; set; }
                public DateTime ActivityLastVisitedTime { get; set; }

            }

            /// <summary>
            /// Module row: the ID plus nullable start and completion times.
            /// </summary>
            public class UserActivityModuleSyncData
            {
                public int UserLearningActivityModuleID { get; set; }
                public DateTime? StartTime { get; set; }
                public DateTime? CompletionTime { get; set; }
            }

            /// <summary>
            /// Section row with the same nullable time pair as the module row.
            /// </summary>
            public class UserActivityModuleSectionSyncData
            {
                public int UserLearningActivityModuleSectionID { get; set; }
                public DateTime? StartTime { get; set; }
                public DateTime? CompletionTime { get; set; }
            }
        }

        /// <summary>
        /// Types for PushUserAssignments. ReturnContainer describes a list of mobile-to-server
        /// assignment document ID pairs.
        /// </summary>
        public static class SyncUserAssignmentData
        {
            public class PostContainer
            {
                public List<UserAssignmentPostData> UserAssignmentList { get; set; }
                public List<UserAssignmentDocumentPostData> UserAssignmentDocumentList { get; set; }
                /// <summary>
                /// Both lists start empty, so the container can be filled and posted without null
                /// checks.
                /// </summary>
                public PostContainer()
                {
                    this.UserAssignmentList = new List<UserAssignmentPostData>();
                    this.UserAssignmentDocumentList = new List<UserAssignmentDocumentPostData>();
                }

            }

            public class UserAssignmentPostData
            {
                public int UserAssignmentID { get; set; }
                public int UserLearningActivityID { get; set; }
                public int AssignmentID { get; set; }
                public DateTime? SubmissionDate { get; set; }
                public DateTime? PassedDate { get; set; }
                public DateTime? FailedDate { get; set; }
                public DateTime? FeedbackViewedDate { get; set; }
                public double? Score { get; set; }
                public String NotesByUser { get; set; }
                public String NotesForUser { get; set; }
                public Boolean HasAcknowledged { get; set; }
                /// <summary>
                /// Typed as one string, so any IDs it lists travel as a single text value in
                /// whatever form the caller writes them.
                /// </summary>
                public String UserAssignmentDocumentToDeleteIDList { get; set; }
            }

            /// <summary>
            /// Links a document to an assignment. ServerUserAssignmentDocumentID is nullable, while
            /// MobileUserAssignmentDocumentID is a plain int that defaults to 0.
            /// </summary>
            public class UserAssignmentDocumentPostData
            {
                public int? ServerUserAssignmentDocumentID { get; set; }
                public int MobileUserAssignmentDocumentID { get; set; }
                public int UserAssignmentID { get; set; }
                public int DocumentID { get; set; }
                public int FriendlyNameID { get; set; }
                public int Sequence { get; set; }
            }

            public class ReturnContainer
            {
                /// <summary>
                /// Json.NET reads and writes KeyValuePair&lt;int,int&gt; as objects with Key and
                /// Value members, for example {"Key":5,"Value":812}.
                /// </summary>
                public List<KeyValuePair<int, int>> MobileToServerUserAssignmentDocumentIDMap { get; set; }
            }
        }

        /// <summary>
        /// SCORM sync types in parent-to-child order: module, item, item interaction, item
        /// objective, interaction objective. Each child carries its parent's nullable server ID and
        /// non-nullable mobile ID, so a parent is still identifiable when its server ID is null.
        /// </summary>
        public static class SyncUserScormData
        {
            public class SyncUserScormPostData
            {
                public List<UserScormModuleSyncData> UserSCORMModuleList { get; set; }

                public List<UserScormItemSyncData> UserSCORMItemList { get; set; }

                public List<UserScormItemInteractionSyncData> UserScormItemInteractionList { get; set; }

                public List<UserScormItemObjectiveSyncData> UserScormItemObjectiveList { get; set; }

                public List<UserScormItemInteractionObjectiveSyncData> UserScormItemInteractionObjectiveList { get; set; }

                /// <summary>
                /// All five lists start empty, which HasData relies on.
                /// </summary>
                public SyncUserScormPostData()
                {
                    this.UserSCORMModuleList = new List<UserScormModuleSyncData>();
                    this.UserSCORMItemList = new List<UserScormItemSyncData>();
                    this.UserScormItemInteractionList = new List<UserScormItemInteractionSyncData>();
                    this.UserScormItemObjectiveList = new List<UserScormItemObjectiveSyncData>();
                    this.UserScormItemInteractionObjectiveList = new List<UserScormItemInteractionObjectiveSyncData>();
                }

                /// <summary>
                /// True when any of the five lists has at least one row; one interaction row with
                /// every other list empty still returns true. A list set to null by a caller makes
                /// it throw NullReferenceException.
                /// </summary>
                public Boolean HasData()
                {
                    return this.UserSCORMModuleList.Count > 0 || this.UserSCORMItemList.Count > 0 || this.UserScormItemInteractionList.Count > 0 || this.UserScormItemObjectiveList.Count > 0 || this.UserScormItemInteractionObjectiveList.Count > 0;
                }
            }

            /// <summary>
            /// Reply shape: one mobile-to-server ID map for each posted list, plus a success flag
            /// and a message string.
            /// </summary>
            public class SyncUserScormReturnData
            {
                public List<KeyValuePair<int, int>> MobileToServerUserSCORMModuleIDMap { get; set; }
                public List<KeyValuePair<int, int>> MobileToServerUserSCORMItemIDMap { get; set; }
                public List<KeyValuePair<int, int>> MobileToServerUserSCORMInteractionIDMap { get; set; }
                public List<KeyValuePair<int, int>> MobileToServerUserSCORMObjectiveIDMap { get; set; }
                public List<KeyValuePair<int, int>> MobileToServerUserSCORMInteractionObjectiveIDMap { get; set; }
                public Boolean IsSuccessful { get; set; }
                public string SystemMessage { get; set; }
            }

            /// <summary>
            /// Module row. Its scores are nullable raw, min and max values, and
            /// ServerUserLearningActivityID is a required int.
            /// </summary>
            public class UserScormModuleSyncData
            {
                public int? ServerUserScormModuleID { get; set; }
                public int MobileUserScormModuleID { get; set; }
                public int ScormModuleID { get; set; }
                public double? ScoreRaw { get; set; }
                public double? ScoreMin { get; set; }
                public double? ScoreMax { get; set; }
                public DateTime? StartDate { get; set; }
                public DateTime? CompletionDate { get; set; }
                public int ServerUserLearningActivityID { get; set; }
            }

            /// <summary>
            /// Item row that links to its module through both the nullable server ID and the mobile
            /// ID. It carries the runtime strings, such as suspend and launch data, verbatim.
            /// </summary>
            public class UserScormItemSyncData
            {
                public int? ServerUserScormItemID { get; set; }
                public int MobileUserScormItemID { get; set; }
                public int? ServerUserScormModuleID { get; set; }
                public int MobileUserScormModuleID { get; set; }
                public int ScormItemID { get; set; }
                public int SCORMLessonStatusID { get; set; }
                public string LessonLocationData { get; set; }
                public string EntryMode { get; set; }
                public double? ScoreRaw { get; set; }
                public double? ScoreMin { get; set; }
                public double? ScoreMax { get; set; }
                /// <summary>
                /// Non-nullable double, so an unset total is sent as 0.
                /// </summary>
                public double TotalTimeSpentInSeconds { get; set; }
                public string SuspendData { get; set; }
                public string LaunchData { get; set; }
                public string Comments { get; set; }
                public Boolean IsAccessible { get; set; }

            }

            /// <summary>
            /// Interaction row keyed to its parent item. CompletedDate is non-nullable and
            /// serializes as DateTime.MinValue when unset.
            /// </summary>
            public class UserScormItemInteractionSyncData
            {
                public int? ServerUserSCORMItemInteractionID { get; set; }
                public int MobileUserSCORMItemInteractionID { get; set; }
                public int? ServerUserSCORMItemID { get; set; }
                public int MobileUserSCORMItemID { get; set; }
                public string InteractionIdentifier { get; set; }
                public int InteractionIndex { get; set; }
                public DateTime CompletedDate { get; set; }
                public int SCORMInteractionTypeID { get; set; }
                public string ResponsePattern { get; set; }
                public double? Weighting { get; set; }
                public string StudentResponse { get; set; }
                public string Result { get; set; }
                public double? LatencyInSeconds { get; set; }
            }

            /// <summary>
            /// Objective row under an item, with nullable scores and a required lesson status ID.
            /// </summary>
            public class UserScormItemObjectiveSyncData
            {
                public int? ServerUserSCORMItemObjectiveID { get; set; }
                public int MobileUserSCORMItemObjectiveID { get; set; }
                public int? ServerUserSCORMItemID { get; set; }
                public int MobileUserSCORMItemID { get; set; }
                public string ObjectiveIdentifier { get; set; }
                public int ObjectiveIndex { get; set; }
                public double? ScoreRaw { get; set; }
                public double? ScoreMin { get; set; }
                public double? ScoreMax { get; set; }
                public int SCORMLessonStatusID { get; set; }
            }

            /// <summary>
            /// Innermost row, linked to its interaction through server and mobile interaction IDs.
            /// </summary>
            public class UserScormItemInteractionObjectiveSyncData
            {
                public int? ServerUserSCORMItemInteractionObjectiveID { get; set; }
                public int MobileUserSCORMItemInteractionObjectiveID { get; set; }
                public int? ServerUserSCORMItemInteractionID { get; set; }
                public int MobileUserSCORMItemInteractionID { get; set; }
                public string ObjectiveIdentifier { get; set; }
                public int InteractionObjectiveIndex { get; set; }
            }
        }

        /// <summary>
        /// Posts SyncUserExamPostData to SyncUserExamData and returns the body without byte order
        /// mark removal.
        /// </summary>
        public async static Task<String> PushUserExamAndAnswers(SyncUserExamPostData aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserExamData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return (resultData);
        }

        /// <summary>
        /// Posts the activity, module and section lists together in one body; empty lists are sent
        /// as [].
        /// </summary>
        public async static Task<String> PushUserLearningActivityAndModules(SyncUserActivityAndModuleData.SyncUserActivityAndModulePostData aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserLearningActivityAndModuleData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts whatever it is given, including all-empty lists; SyncUserScormPostData.HasData is
        /// available for a check before calling.
        /// </summary>
        public async static Task<String> PushUserSCORMModuleAndItems(SyncUserScormData.SyncUserScormPostData aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserLearningActivityScormData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts the assignment and assignment document lists in one container and returns the
        /// trimmed reply.
        /// </summary>
        public async static Task<String> PushUserAssignments(SyncUserAssignmentData.PostContainer aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserLearningActivityUserAssignments";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Posts the favorite flags as a JSON array of user/activity rows.
        /// </summary>
        public async static Task<String> PushUserActivityCatalogData(List<SyncUserCatalogActivityPostData> aPostData)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SyncUserActivityCatalogData";
            String jsonStringContent = JsonConvert.SerializeObject(aPostData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Same single-number body as the reset calls: ID 57 is sent as the text 57.
        /// </summary>
        public async static Task<String> SubmitUserExam(int aRemoteUserExamToSubmitID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitUserExam";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserExamToSubmitID, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Body for both credit submissions; each method sets only one of the two nullable IDs. The
        /// KeyValuePair member serializes as {"Key":creditTypeID,"Value":amount}.
        /// </summary>
        public class CreditRequestPostData
        {
            public int? UserExamID { get; set; }
            public int? UserLearningActivityID { get; set; }
            public KeyValuePair<int, double> CreditTypeIDRequestedAmountPair { get; set; }
            public List<KeyValuePair<int, String>> CustomFieldIDValuePairList { get; set; }
        }

        /// <summary>
        /// Reply shape for credit info: one CreditInfo per credit type, each with the custom fields
        /// it requires.
        /// </summary>
        public class CreditRequestReturnObj
        {
            public class CustomDataField
            {
                public enum DataFieldType
                {
                    Date, Integer, Decimal, Text
                }
                public int CustomFieldID { get; set; }
                public String FieldName { get; set; }
                public String FieldType { get; set; }
                public String CurrentFieldValue { get; set; }
                /// <summary>
                /// Maps the FieldType text to the enum, ignoring case: "date" and "Date" both give
                /// Date, and any other text, such as "Boolean", falls back to Text. A null
                /// FieldType throws NullReferenceException at ToUpper.
                /// </summary>
                public DataFieldType FieldTypeEnum
                {
                    get
                    {
                        switch (this.FieldType.ToUpper())
                        {
                            case "DATE": return DataFieldType.Date;
                            case "INTEGER": return DataFieldType.Integer;
                            case "DECIMAL": return DataFieldType.Decimal;
                        }
                        return DataFieldType.Text;
                    }
                }
            }
            /// <summary>
            /// RequestedCreditAmount is nullable, unlike MaxCreditAllowed, so it can be absent in
            /// the reply.
            /// </summary>
            public class CreditInfo
            {
                public int CreditTypeID { get; set; }
                public string CreditTypeName { get; set; }
                public double MaxCreditAllowed { get; set; }
                public bool AllowWaiveCredit { get; set; }
                public bool HasRequestedCredit { get; set; }
                public bool HasWaivedCredit { get; set; }
                public double? RequestedCreditAmount { get; set; }
                public List<CustomDataField> RequiredDataFieldList { get; set; }
                public String AdditionalInfoInstruction { get; set; }
            }

            public List<CreditInfo> CreditInfoList { get; set; }
        }

        private class AdditionalInfoForExamSubmissionPostData
        {
            public int UserExamID { get; set; }
            public String CustomFieldOneValue { get; set; }
            public String CustomFieldTwoValue { get; set; }
        }

        /// <summary>
        /// Exam 5 with pair (2, 1.5) and no custom fields posts
        /// {"UserExamID":5,"UserLearningActivityID":null,"CreditTypeIDRequestedAmountPair":{"Key":2,"Value":1.5},"CustomFieldIDValuePairList":[]}.
        /// </summary>
        public async static Task<String> SubmitUserExamCreditRequest(int aRemoteUserExamToSubmitID, KeyValuePair<int, double> aCreditTypeIDAmountRequestedPair, List<KeyValuePair<int, String>> aCustomFieldIDValuePairList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitUserExamCredit";
            CreditRequestPostData postData = new CreditRequestPostData();
            postData.UserExamID = aRemoteUserExamToSubmitID;
            postData.CreditTypeIDRequestedAmountPair = aCreditTypeIDAmountRequestedPair;
            postData.CustomFieldIDValuePairList = aCustomFieldIDValuePairList;
            // A null list is replaced by an empty one, so the body carries an array rather than
            // null.
            if (postData.CustomFieldIDValuePairList == null)
            {
                postData.CustomFieldIDValuePairList = new List<KeyValuePair<int, String>>();
            }

            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Mirrors SubmitUserExamCreditRequest but fills UserLearningActivityID instead, so
        /// UserExamID is sent as null.
        /// </summary>
        public async static Task<String> SubmitUserLearningActivityCreditRequest(int aRemoteUserActivityToSubmitID, KeyValuePair<int, double> aCreditTypeIDAmountRequestedPair, List<KeyValuePair<int, String>> aCustomFieldIDValuePairList)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitUserLearningActivityCredit";
            CreditRequestPostData postData = new CreditRequestPostData();
            postData.UserLearningActivityID = aRemoteUserActivityToSubmitID;
            postData.CreditTypeIDRequestedAmountPair = aCreditTypeIDAmountRequestedPair;
            postData.CustomFieldIDValuePairList = aCustomFieldIDValuePairList;
            if (postData.CustomFieldIDValuePairList == null)
            {
                postData.CustomFieldIDValuePairList = new List<KeyValuePair<int, String>>();
            }

            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Posts the bare user-exam ID, as a single JSON number, to
        /// SubmitPostTestIncorrectAnswerResetRequest.
        /// </summary>
        public async static Task<String> SubmitPostTestExamResetRequest(int aRemoteUserExamToSubmitID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitPostTestIncorrectAnswerResetRequest";
            String jsonStringContent = JsonConvert.SerializeObject(aRemoteUserExamToSubmitID, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        private class QuestionFeedbackPostData
        {
            public String Message { get; set; }
            public int QuestionID { get; set; }
            public int UserID { get; set; }
            public String OriginPlatform { get; set; }
        }

        /// <summary>
        /// Posts a feedback message tied to one question and one user, both by main-system ID.
        /// </summary>
        public async static Task<String> SubmitQuestionFeedback(String aFeedbackMessage, int aQuestionMainSystemID, int aUserMainSystemID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitQuestionFeedback";
            QuestionFeedbackPostData postData = new QuestionFeedbackPostData();
            postData.Message = aFeedbackMessage;
            postData.QuestionID = aQuestionMainSystemID;
            postData.UserID = aUserMainSystemID;

            // Any device that does not report itself as Android is labeled "iOS".
            postData.OriginPlatform = (AppSession.CurrentDeviceInfo.IsAndroidDevice) ? "Android" : "iOS";
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        private class GeneralCommunicationPostData
        {
            public String Message { get; set; }
            public int UserID { get; set; }
        }

        /// <summary>
        /// Posts free-form feedback with the user's main-system ID.
        /// </summary>
        public async static Task<String> SubmitGeneralFeedbackMessage(String aFeedbackMessage, int aUserMainSystemID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "SubmitMobileAppFeedbackMessage";
            GeneralCommunicationPostData postData = new GeneralCommunicationPostData();
            postData.Message = aFeedbackMessage;
            postData.UserID = aUserMainSystemID;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Reuses GenerateUserLearningActivityRequestData with only UserID and LearningActivityID
        /// set, so DoGenerateLearningModeAssessmentExam goes out as null.
        /// </summary>
        public static async Task<String> GenerateFreePurchaseRecord(int aMainSystemUserID, int aMainSystemLearningActivityID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GenerateFreeActivityPurchase";
            GenerateUserLearningActivityRequestData postData = new GenerateUserLearningActivityRequestData();
            postData.UserID = aMainSystemUserID;
            postData.LearningActivityID = aMainSystemLearningActivityID;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        private class UserCredentialPostData
        {
            public String LoginName { get; set; }
            public String Password { get; set; }
        }

        /// <summary>
        /// Sends the login name and password in the JSON body over the secure client, so an
        /// authorization header must already be available or the client factory throws first.
        /// </summary>
        public async static Task<String> GetUserByLoginNameAndPassword(String aLoginName, String aPassword)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "GetUserByLoginNameAndPassword";
            UserCredentialPostData postData = new UserCredentialPostData();
            postData.LoginName = aLoginName;
            postData.Password = aPassword;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        public async static Task<String> GetUserByLoginName(String aLoginName)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            // WebUtility.UrlEncode encodes a space as + and @ as %40, so "a b@c" becomes
            // "UserByLoginName/a+b%40c".
            String targetURL = AppConfig.BaseWebserviceURL + "UserByLoginName/" + WebUtility.UrlEncode(aLoginName);
            String resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);
            return (resultData);
        }

        /// <summary>
        /// Intercept URL lookup by the user's main-system ID, trimmed before return.
        /// </summary>
        public async static Task<String> GetPendingUserInterceptUrl(int aUserMainSystemID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "PendingUserInterceptUrl/" + aUserMainSystemID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);
            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Parameterless GET; the reply is trimmed so callers get text starting with the JSON
        /// itself.
        /// </summary>
        public async static Task<String> GetMobileAppMessages()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "CurrentClientActiveMobileAppMessage";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Parameterless GET of membership levels, trimmed.
        /// </summary>
        public async static Task<String> GetMembershipLevels()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "CurrentClientAllMembershipLevels";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }


        /// <summary>
        /// Users by originating program event ID, over the secure client.
        /// </summary>
        public async static Task<String> GetKioskUserListByProgramEventID(int aRemoteProgramEventID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UsersByOriginationProgramEventID/" + aRemoteProgramEventID.ToString();
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Parameterless GET of all categories, trimmed.
        /// </summary>
        public async static Task<String> GetCategories()
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "AllCategories";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Private body for UploadDeviceStatistic.
        /// </summary>
        private class ApplicationStatePostData
        {
            public String DeviceGuid { get; set; }
            public int UserID { get; set; }
            public DateTime LastLoginDate { get; set; }
            public String AppVersion { get; set; }
            public String PushNotificationToken { get; set; }
            public String DeviceInformation { get; set; }
            public Boolean IsAndroidDevice { get; set; }
            public Boolean IsIOSDevice { get; set; }
        }

        /// <summary>
        /// Reports device and login details to UploadMobileAppStatistic. aUser must have a
        /// MainSystemID, or Value throws before any request is made.
        /// </summary>
        public async static Task<String> UploadDeviceStatistic(ApplicationState aApplicationState, User aUser)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UploadMobileAppStatistic";

            // With model "M1", system name "S" and version "2", this yields "Model: M1; OS
            // Version: S 2;".
            String deviceInfo = String.Format("Model: {0}; OS Version: {1} {2};", AppSession.CurrentDeviceInfo.DeviceModel, AppSession.CurrentDeviceInfo.SystemName, AppSession.CurrentDeviceInfo.SystemVersion);
            ApplicationStatePostData dataToPush = new ApplicationStatePostData();
            dataToPush.AppVersion = aApplicationState.AppVersion;
            dataToPush.DeviceGuid = aApplicationState.DeviceGuid;
            dataToPush.UserID = aUser.MainSystemID.Value;
            dataToPush.LastLoginDate = aUser.LastLoginDate;

            dataToPush.DeviceInformation = deviceInfo;
            dataToPush.IsIOSDevice = AppSession.CurrentDeviceInfo.IsIOSDevice;
            dataToPush.IsAndroidDevice = AppSession.CurrentDeviceInfo.IsAndroidDevice;
            dataToPush.PushNotificationToken = AppSession.CurrentPushNotificationToken;

            String jsonStringContent = JsonConvert.SerializeObject(dataToPush, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// aIsLearningMode picks the route: true posts to GenerateLearningModeExam, false to
        /// GenerateExaminationModeExam, both with the same ExamID/UserID body.
        /// </summary>
        public async static Task<String> GenerateUserExam(Boolean aIsLearningMode, int aRemoteExamID, int aRemoteUserID)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL;
            if (aIsLearningMode == true)
            {
                targetURL = AppConfig.BaseWebserviceURL + "GenerateLearningModeExam";
            }
            else
            {
                targetURL = AppConfig.BaseWebserviceURL + "GenerateExaminationModeExam";
            }

            GenerateUserExamRequestData postData = new GenerateUserExamRequestData { ExamID = aRemoteExamID, UserID = aRemoteUserID };
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        private class KioskUserCreationRequestData
        {
            public int ProgramEventID { get; set; }
            public String BadgeID { get; set; }
        }


        /// <summary>
        /// Uses the unsecured client, so no stored access token is needed. The body carries the
        /// event ID and badge ID.
        /// </summary>
        public async static Task<String> GetOrCreateKioskUser(int aProgramEventID, String aBadgeID)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "NAGetOrCreateKioskUser";
            KioskUserCreationRequestData postData = new KioskUserCreationRequestData();
            postData.ProgramEventID = aProgramEventID;
            postData.BadgeID = aBadgeID;
            String jsonStringContent = JsonConvert.SerializeObject(postData, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Parameterless NA route over the unsecured client, trimmed.
        /// </summary>
        public async static Task<String> GetProgramList()
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "NAPublishedPrograms";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Published program events over the unsecured client; same pattern as the program list.
        /// </summary>
        public async static Task<String> GetPublishedProgramEventList()
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "NAPublishedProgramEvents";
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// The setting name is appended without URL encoding, so it must already be valid as a path
        /// segment.
        /// </summary>
        public async static Task<String> GetSystemSettingBySettingName(String aSettingName)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "NASystemSettingBySettingName/" + aSettingName;
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// The configuration name is appended unencoded, the same way as in the system setting
        /// lookup.
        /// </summary>
        public async static Task<String> GetClientConfigurationByConfigName(String aConfigName)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "NAConfigurationByConfigName/" + aConfigName;
            var resultData = await client.GetStringAsync(targetURL).ConfigureAwait(false);

            resultData = TrimUTF8ByteOrderMark(resultData);

            return (resultData);
        }

        /// <summary>
        /// Private upload container. The device GUID sits once at container level, and each entry's
        /// LogDate is a string in whatever format the building method produces.
        /// </summary>
        private class AppLogPostContainer
        {
            public class AppLogPostData
            {
                public int? UserID { get; set; }
                public String LogDate { get; set; }
                public String LogDescription { get; set; }
                public Boolean IsError { get; set; }
                public Boolean IsDeviceInDebugMode { get; set; }
            }

            public List<AppLogPostData> AppLogList { get; set; }
            public String DeviceGuid { get; set; }
        }

        /// <summary>
        /// Converts stored AppLog rows to post data and uploads them with the device GUID. A null
        /// list still sends a request, with an empty AppLogList.
        /// </summary>
        public async static Task<String> UploadAppLog(List<AppLog> aLogList, String aDeviceGuid)
        {
            List<AppLogPostContainer.AppLogPostData> uploadList = new List<AppLogPostContainer.AppLogPostData>();
            if (aLogList != null)
            {
                // Local user keys are translated to main-system IDs through one query over
                // tblUser. A log whose UserID is not a key in that map throws
                // KeyNotFoundException, and nothing is uploaded.
                Dictionary<int, int> userIDMap = SQL.ExecuteIntIntDictionary("SELECT tblUser.pkUserID, MainSystemID FROM tblUser");
                foreach (AppLog logToUpload in aLogList)
                {
                    AppLogPostContainer.AppLogPostData data = new AppLogPostContainer.AppLogPostData();
                    if (AppConfig.IsProduction == true)
                    {
                        data.IsDeviceInDebugMode = true;
                    }
                    else
                    {
                        data.IsDeviceInDebugMode = false;
                    }

                    // Only an exact, case-sensitive "ERROR" sets IsError; every other type,
                    // including "error", gives false.
                    if (logToUpload.LogType == "ERROR")
                    {
                        data.IsError = true;
                    }
                    else
                    {
                        data.IsError = false;
                    }
                    // DateTime.ToString() with no format uses the current culture's pattern, so
                    // the LogDate text depends on the device locale.
                    data.LogDate = logToUpload.LogDateTime.ToString();
                    // The type is prefixed to the text: type WARN with "disk low" becomes "[WARN]
                    // disk low".
                    data.LogDescription = string.Format("[{0}] {1}", logToUpload.LogType, logToUpload.LogDescription);
                    if (logToUpload.UserID.HasValue == true)
                    {
                        data.UserID = userIDMap[logToUpload.UserID.Value];
                    }
                    else
                    {
                        data.UserID = null;
                    }
                    uploadList.Add(data);
                }
            }

            AppLogPostContainer dataToPush = new AppLogPostContainer();
            dataToPush.DeviceGuid = aDeviceGuid;
            dataToPush.AppLogList = uploadList;

            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UploadAppAuditLogs";
            String jsonStringContent = JsonConvert.SerializeObject(dataToPush, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Wraps plain error strings as error entries, each marked IsError and prefixed with
        /// "[ERROR] ". A null list still posts an empty AppLogList.
        /// </summary>
        public async static Task<String> UploadErrorMessage(List<String> aErrorMsgList, String aDeviceGuid)
        {
            List<AppLogPostContainer.AppLogPostData> uploadList = new List<AppLogPostContainer.AppLogPostData>();
            if (aErrorMsgList != null)
            {
                foreach (String currentMsg in aErrorMsgList)
                {
                    AppLogPostContainer.AppLogPostData data = new AppLogPostContainer.AppLogPostData();
                    if (AppConfig.IsProduction == true)
                    {
                        data.IsDeviceInDebugMode = true;
                    }
                    else
                    {
                        data.IsDeviceInDebugMode = false;
                    }

                    data.IsError = true;

                    // Each entry is stamped with the current UTC time at upload, not a time
                    // carried with the message.
                    data.LogDate = DateTime.UtcNow.ToString();
                    data.LogDescription = string.Format("[ERROR] {0}", currentMsg);
                    if (AppSession.LoggedInUser != null)
                    {
                        // The main-system ID is assigned as is, so a logged-in user without one is
                        // also sent as null.
                        data.UserID = AppSession.LoggedInUser.MainSystemID;
                    }
                    else
                    {
                        data.UserID = null;
                    }
                    uploadList.Add(data);
                }
            }

            AppLogPostContainer dataToPush = new AppLogPostContainer();
            dataToPush.DeviceGuid = aDeviceGuid;
            dataToPush.AppLogList = uploadList;

            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UploadAppAuditLogs";
            String jsonStringContent = JsonConvert.SerializeObject(dataToPush, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");


            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        private class FilePostData
        {
            public String Base64LogFileData { get; set; }
            public String DeviceGuid { get; set; }
            public String FileName { get; set; }
        }

        /// <summary>
        /// Base64 turns every 3 bytes into 4 characters, so a 3000-byte file becomes a
        /// 4000-character field and the JSON body grows by about a third. A null array makes
        /// Convert.ToBase64String throw ArgumentNullException before any request.
        /// </summary>
        public async static Task<String> UploadLogFile(byte[] aFileData, String aDeviceGuid, String aFileName)
        {
            FilePostData dataToPush = new FilePostData();
            dataToPush.FileName = aFileName;
            dataToPush.Base64LogFileData = Convert.ToBase64String(aFileData);
            dataToPush.DeviceGuid = aDeviceGuid;

            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UploadAppLogFiles";
            String jsonStringContent = JsonConvert.SerializeObject(dataToPush, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Same upload shape as UploadLogFile, with the file name fixed to "Database.db3" and the
        /// UploadAppDatabaseFile route.
        /// </summary>
        public async static Task<String> UploadDatabaseFile(byte[] aFileData, String aDeviceGuid)
        {
            FilePostData dataToPush = new FilePostData();
            dataToPush.FileName = "Database.db3";
            dataToPush.Base64LogFileData = Convert.ToBase64String(aFileData);
            dataToPush.DeviceGuid = aDeviceGuid;

            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseWebserviceURL + "UploadAppDatabaseFile";
            String jsonStringContent = JsonConvert.SerializeObject(dataToPush, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Requests a token from oauth/token under BaseAuthenticationURL using the password grant,
        /// over the unsecured client.
        /// </summary>
        public async static Task<String> AuthenticateUser(String aUserName, String aPassword)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseAuthenticationURL + "oauth/token";
            // User name and password are URL-encoded, so user "a b" appears as "username=a+b".
            String payload = String.Format("grant_type=password&username={0}&password={1}&client_id=MelviTec&lang={2}", WebUtility.UrlEncode(aUserName), WebUtility.UrlEncode(aPassword), WebUtility.UrlDecode(LanguageManager.Instance.SelectedLanguage.LanguageCode));
            // JsonConvert serializes the form-style text as a JSON string literal, so the body is
            // that text wrapped in quotes, sent as application/json. The three token methods below
            // build their bodies the same way.
            String jsonStringContent = JsonConvert.SerializeObject(payload, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        public async static Task<String> AuthenticateKioskEventAdmin(int aRemoteEventID, String aAccessCode)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseAuthenticationURL + "oauth/token";
            // The code joins the event ID and the encoded access code with an underscore: event 42
            // and code "AB12" give "code=42_AB12".
            String payload = String.Format("grant_type=authorization_code&code={0}_{1}&client_id=MelviTecKiosk", aRemoteEventID, WebUtility.UrlEncode(aAccessCode));
            String jsonStringContent = JsonConvert.SerializeObject(payload, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        public async static Task<String> RefreshAccessToken(String aRefreshToken)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseAuthenticationURL + "oauth/token";
            // The refresh token is inserted as given, without URL encoding.
            String payload = String.Format("grant_type=refresh_token&refresh_token={0}", aRefreshToken);
            String jsonStringContent = JsonConvert.SerializeObject(payload, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        public async static Task<String> RevokeToken(String aRefreshToken)
        {
            HttpClient client = CreateUnsecuredJsonHttpClientInstance();
            String targetURL = AppConfig.BaseAuthenticationURL + "oauth/revoke";
            // Targets oauth/revoke rather than oauth/token, with the refresh token named through
            // token_type_hint.
            String payload = String.Format("token_type_hint=refresh_token&token={0}", aRefreshToken);
            String jsonStringContent = JsonConvert.SerializeObject(payload, Formatting.None);
            HttpContent content = new StringContent(jsonStringContent, Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(targetURL, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCodeCustom();
            String resultData = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return (resultData);
        }

        /// <summary>
        /// Returns the shared authorized client, building it when none exists or when AuthManager
        /// returns a header object other than the one the client carries. When no header can be
        /// obtained it throws a plain Exception if no access token is stored, and a WebException
        /// otherwise.
        /// </summary>
        public static HttpClient CreateSecureJsonHttpClientInstance()
        {
            try
            {
                // Acquired inside the try, so an exception from the header lookup below still
                // reaches the finally that releases the mutex.
                m_serviceMutex.WaitOne();

                // .Result blocks this thread, while it holds the mutex, until the header task
                // finishes, so concurrent callers queue at WaitOne.
                AuthenticationHeaderValue authorization = AuthManager.GetServiceAuthorizationHeader().Result;
                if (authorization == null)
                {
                    if (String.IsNullOrEmpty(AppSettings.ServiceAccessToken) == true) //No Existing Access Token Was Found. Most likely logged out
                    {
                        throw new Exception("No Access Token to Create Secure Json Http Client Instance ");
                    }
                    else// has an existing token, but expired. App should have tried to refresh. 
                    {
                        throw new WebException("Unable to get a valid authorization header to create secure webclient (Access Token might be expired)");
                    }
                }

                // The != here compares references, because AuthenticationHeaderValue defines no
                // equality operator, so any new header object, even with identical text, triggers
                // a rebuild. Requests that already hold the previous client keep using that
                // instance.
                if (m_secureJsonHttpClient == null || m_secureJsonHttpClient.DefaultRequestHeaders.Authorization != authorization)
                {
                    AppLogger.Info("Creating New Secure Http Client");
                    // Utility.CreateBackgroundCompatibleHttpClient supplies the base client, and
                    // this method then layers the timeout and default headers onto it.
                    m_secureJsonHttpClient = Utility.CreateBackgroundCompatibleHttpClient();
                    // The three-minute limit applies to each request on this client, including
                    // document streaming and file uploads.
                    m_secureJsonHttpClient.Timeout = TimeSpan.FromMinutes(3);
                    // Accept and Accept-Charset defaults go on every request from this client. The
                    // unsecured client gets the same two headers, and the generic client gets
                    // neither.
                    m_secureJsonHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    m_secureJsonHttpClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                    m_secureJsonHttpClient.DefaultRequestHeaders.Authorization = authorization;
                }
                return m_secureJsonHttpClient;
            }
            finally
            {
                m_serviceMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same lazy pattern without authorization: it is created once and never replaced, so no
        /// header check is needed.
        /// </summary>
        public static HttpClient CreateUnsecuredJsonHttpClientInstance()
        {
            try
            {

                // Same mutex as the secure factory, so creating this client cannot overlap with a
                // secure rebuild.
                m_serviceMutex.WaitOne();
                if (m_unsecureJsonHttpClient == null)
                {
                    AppLogger.Info("Creating New Unsecured Http Client");
                    m_unsecureJsonHttpClient = Utility.CreateBackgroundCompatibleHttpClient();
                    m_unsecureJsonHttpClient.Timeout = TimeSpan.FromMinutes(3);
                    m_unsecureJsonHttpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    m_unsecureJsonHttpClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                }
                return m_unsecureJsonHttpClient;
            }
            finally
            {
                m_serviceMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Lazily created client with only the three-minute timeout, for callers that set their own
        /// headers.
        /// </summary>
        public static HttpClient CreateGenericHttpClientInstance()
        {
            try
            {
                m_serviceMutex.WaitOne();
                if (m_genericHttpClient == null)
                {
                    AppLogger.Info("Creating New Generic Http Client");
                    m_genericHttpClient = Utility.CreateBackgroundCompatibleHttpClient();
                    m_genericHttpClient.Timeout = TimeSpan.FromMinutes(3);
                }
                return m_genericHttpClient;
            }
            finally
            {
                m_serviceMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Sends a HEAD request over the secure client to the absolute URL the caller gives, and
        /// returns the whole response without checking its status; the caller owns and disposes it.
        /// </summary>
        public async static Task<HttpResponseMessage> GetJsonResponseHeadersFromUrl(String aTargetURL)
        {
            HttpClient client = CreateSecureJsonHttpClientInstance();
            String targetURL = aTargetURL;

            // HEAD asks for headers only, so the response content is empty.
            var request = new HttpRequestMessage(HttpMethod.Head, targetURL);
            var response = await client.SendAsync(request).ConfigureAwait(false);

            return (response);
        }

        /// <summary>
        /// Removes every U+FEFF character, which is what the UTF-8 preamble bytes decode to,
        /// anywhere in the string rather than only at the start. A null argument throws
        /// NullReferenceException.
        /// </summary>
        private static String TrimUTF8ByteOrderMark(String aStringToCheck)
        {
            var preamble = Encoding.UTF8.GetPreamble();
            // Decoding the three preamble bytes with the same encoding yields the one-character
            // string that Replace searches for.
            String preambleString = Encoding.UTF8.GetString(preamble, 0, preamble.Length);
            string toReturn = aStringToCheck.Replace(preambleString, "");

            return (toReturn);
        }

        /// <summary>
        /// Writes a JSON string to Application Support/PostJson/{aFileName} under the app's
        /// absolute file root, creating the folder first.
        /// </summary>
        private static void WritePostDataToFile(String aFileName, String aJsonString)
        {
            String path = FileUtility.GetAbsoluteFilePath(Path.Combine("Application Support", "PostJson"));
            String filePath = Path.Combine(path, aFileName);

            FileUtility.EnsureDirectoryExist(path, true);

            // The StreamWriter(path) constructor overwrites an existing file of the same name
            // instead of appending to it.
            using (StreamWriter outputFile = new StreamWriter(filePath))
            {
                outputFile.Write(aJsonString);
            }
        }
    }
}
