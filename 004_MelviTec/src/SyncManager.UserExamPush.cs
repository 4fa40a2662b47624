/*
 * Pushes locally changed exam progress to the server in three separate passes, each run through
 * WrapSyncTryCatch and returning a bool. PushUserExamUserQuestionData sends flagged exams and
 * questions the server already knows, meaning they have a MainSystemID.
 * PushUserExamQuizAndQuestionData sends flagged quizzes, quiz deletions and newly created quiz
 * questions, then stores the server IDs it gets back. PushLocalGeneratedUserExamSyncData uploads
 * whole exams that have no MainSystemID yet, and hands each response element to
 * ProcessLocalGeneratedUserExamSyncData. All three share ThreadSafeSyncMarker: an item's marker is
 * removed before the push, and a DoSync flag is cleared afterwards only if CheckRequireSync no
 * longer reports the item, so an item marked again while the request is in flight stays flagged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MelviTec.WebserviceModel.Request;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Builds one SyncUserExamPostData from flagged exams and questions, posts it, then clears
        /// DoSync on rows not marked again during the post. Returns whatever WrapSyncTryCatch
        /// returns for the body.
        /// </summary>
        private async static Task<bool> PushUserExamUserQuestionData()
        {
            var result = await WrapSyncTryCatch(nameof(PushUserExamUserQuestionData), async () =>
            {
                var syncPostData = new WebserviceHelper.SyncUserExamPostData();
                var sql = string.Empty;

                // Only exams with DoSync=1 and a server ID are read here. Exams without a
                // MainSystemID go through PushLocalGeneratedUserExamSyncData instead.
                sql = "SELECT " +
                "tblUserExam.pkUserExamID AS UserExamID, " +
                "tblUserExam.MainSystemID, " +
                "tblUserExam.UnsyncedLocalResetDate, " +
                "tblUserExam.UnsyncedResetCount, " +
                "tblUserExam.HasReadDisclosure, " +
                "tblUserExam.HasReadPrivacyPolicy, " +
                "tblUserExam.ExamStartTime, " +
                "tblUserExam.IsSubmitted, " +
                "tblUserExam.SubmissionDate, " +
                "tblUserExam.AccessCutoffDateTime, " +
                "tblUserExam.OriginalScore, " +
                "tblUserExam.HighestScore " +
                "FROM tblUserExam WHERE DoSync=1 AND MainSystemID IS NOT NULL";

                syncPostData.UserExamList = BusinessModel.Repository.Instance.Query<WebserviceHelper.SyncUserExamPostData.UserExamSyncData>(sql);
                
                // Query can give null, so an empty list stands in. This lets the foreach, the
                // Where below and the Count checks run without null guards.
                if(syncPostData.UserExamList == null)
                {
                    syncPostData.UserExamList = new List<WebserviceHelper.SyncUserExamPostData.UserExamSyncData>();
                }

                // Markers are removed before anything is sent. A CheckRequireSync that returns
                // true after the post then means the exam was marked again during the request, and
                // its DoSync is left set.
                foreach (var userExam in syncPostData.UserExamList)
                {
                    ThreadSafeSyncMarker.UserExam.RemoveRequireSync(userExam.UserExamID);
                }

                // A non-null UnsyncedLocalResetDate marks an exam reset locally since the last
                // push. Only these exams need their question and answer option sequences sent.
                var resetUserExamMainSystemIDList = syncPostData.UserExamList.Where(x => x.UnsyncedLocalResetDate != null).Select(x => x.MainSystemID).ToList();

                if (resetUserExamMainSystemIDList.Count > 0)
                {
                    // The server IDs are joined straight into the IN clause, so [12, 40] becomes
                    // "IN(12,40)". Each Key/Value pair holds a user question's MainSystemID and
                    // its current Sequence, covering every question of each reset exam.
                    sql = $@"SELECT tblUserQuestion.MainSystemID AS Key, tblUserQuestion.Sequence AS Value FROM tblUserQuestion INNER JOIN tblUserExam
ON tblUserQuestion.fkUserExamID = tblUserExam.pkUserExamID
WHERE tblUserExam.MainSystemID IN({ string.Join(",", resetUserExamMainSystemIDList) })";

                    syncPostData.ResetUserQuestionIDSequencePair = BusinessModel.Repository.Instance.Query<WebserviceModel.CustomKeyValuePair>(sql);

                    // Uses the same reset exam list, joined through tblUserQuestion, to pair each
                    // user answer option's MainSystemID with its Sequence.
                    sql = $@"SELECT tblUserAnswerOption.MainSystemID AS Key, tblUserAnswerOption.Sequence AS Value FROM tblUserAnswerOption INNER JOIN tblUserQuestion
ON tblUserAnswerOption.fkUserQuestionID =  tblUserQuestion.pkUserQuestionID INNER JOIN tblUserExam
ON tblUserQuestion.fkUserExamID = tblUserExam.pkUserExamID
WHERE tblUserExam.MainSystemID IN({ string.Join(",", resetUserExamMainSystemIDList) })";

                    syncPostData.ResetUserAnswerOptionIDSequencePair = BusinessModel.Repository.Instance.Query<WebserviceModel.CustomKeyValuePair>(sql);
                }

                // Questions are chosen by their own DoSync flag and server ID, not by whether
                // their exam is flagged. A question can be pushed while its exam is not, and the
                // reverse.
                sql = "SELECT " +
                "tblUserQuestion.pkUserQuestionID AS UserQuestionID, " +
                "tblUserQuestion.AnsweredDateTime, " +
                "tblUserQuestion.AnswerResetDate, " +
                "tblUserQuestion.SecondsSpent, " +
                "tblUserQuestion.IsBookmarked AS UserQuestionIsBookmarked, " +
                "tblUserQuestion.UserNotes AS UserQuestionNotes, " +
                "tblUserQuestion.MainSystemID AS UserQuestionMainSystemID " +
                "FROM tblUserQuestion WHERE tblUserQuestion.DoSync=1 AND tblUserQuestion.MainSystemID IS NOT NULL";

                syncPostData.UserQuestionAnswerPairList = BusinessModel.Repository.Instance.Query<WebserviceHelper.SyncUserExamPostData.UserQuestionAnswerSyncData>(sql);

                //Fill In SelectedAnswerOptionMainSystemIDs
                if(syncPostData.UserQuestionAnswerPairList != null && syncPostData.UserQuestionAnswerPairList.Count > 0)
                {
                    // Key is the local pkUserQuestionID. Value is the MainSystemID of the
                    // tblAnswerOption row behind each selected tblUserAnswerOption, so only
                    // selected options appear. The WHERE matches the question query above, so the
                    // keys cover the same questions.
                    sql = @"SELECT tblUserQuestion.pkUserQuestionID AS Key, tblAnswerOption.MainSystemID AS Value FROM tblUserQuestion INNER JOIN tblUserAnswerOption
ON tblUserQuestion.pkUserQuestionID = tblUserAnswerOption.fkUserQuestionID AND tblUserAnswerOption.IsSelected = 1
INNER JOIN tblAnswerOption
ON tblUserAnswerOption.fkAnswerOptionID = tblAnswerOption.pkAnswerOptionID
WHERE tblUserQuestion.DoSync=1 AND tblUserQuestion.MainSystemID IS NOT NULL";

                    var keyValuePairList = BusinessModel.Repository.Instance.Query<WebserviceModel.CustomKeyValuePair>(sql);
                    // Groups the rows by question and parses both sides as ints. For example, rows
                    // (5,"101"), (5,"103") and (7,"110") give {5:[101,103], 7:[110]}. A
                    // non-numeric value would make int.Parse throw.
                    var userQuestionIdToSelectedMainSystemIDList = keyValuePairList.GroupBy(x => x.Key, x => x.Value).Select(y => new { UserQuestionID = int.Parse(y.Key), SelectedAnswerOptionIDList = y.Select(g => int.Parse(g)).ToList() }).ToDictionary(x => x.UserQuestionID, y => y.SelectedAnswerOptionIDList);

                    foreach (var userQuestion in syncPostData.UserQuestionAnswerPairList)
                    {
                        // The marker is removed here, just as for exams. The post-push check on
                        // questions depends on this.
                        ThreadSafeSyncMarker.UserQuestion.RemoveRequireSync(userQuestion.UserQuestionID);

                        if (userQuestionIdToSelectedMainSystemIDList.ContainsKey(userQuestion.UserQuestionID))
                        {
                            userQuestion.SelectedAnswerOptionMainSystemIDs = userQuestionIdToSelectedMainSystemIDList[userQuestion.UserQuestionID];
                        }
                        else
                        {
                            // A question with no selected option still gets an empty list rather
                            // than null in the posted data.
                            userQuestion.SelectedAnswerOptionMainSystemIDs = new List<int>();
                        }
                    }
                }

                // Nothing is posted and no flags change when neither list has entries.
                if (syncPostData.UserExamList.Count > 0 || syncPostData.UserQuestionAnswerPairList.Count > 0)
                {
                    Stopwatch timer = new Stopwatch();
                    timer.Start();

                    AppLogger.Info($"Pushing {syncPostData.UserExamList.Count.ToString()} user exams and {syncPostData.UserQuestionAnswerPairList.Count.ToString()} user questions.");

                    // If this call throws, the flag-clearing code below never runs. DoSync stays
                    // set on every row, and the rows are read again on the next sync.
                    await WebserviceHelper.PushUserExamAndAnswers(syncPostData);

                    if(syncPostData.UserExamList.Count > 0)
                    {
                        // Keeps only exams whose marker was not set again while the post was
                        // awaited. Those are the only rows whose DoSync may be cleared.
                        var userExamIdList = syncPostData.UserExamList.Where(x => ThreadSafeSyncMarker.UserExam.CheckRequireSync(x.UserExamID) == false).Select(x => x.UserExamID).ToList();

                        // Fresh rows are loaded by ID because UserExamSyncData holds only the
                        // selected columns, not a savable exam.
                        var userExamList = BusinessModel.UserExam.GetUserExamsByUserExamIDs(userExamIdList);

                        foreach (var userExam in userExamList)
                        {
                            userExam.DoSync = false;
                            // Clearing UnsyncedResetCount and UnsyncedLocalResetDate ends the
                            // reset state. The next push will not send sequence pairs for this
                            // exam again unless it is reset once more.
                            userExam.UnsyncedResetCount = 0;
                            userExam.UnsyncedLocalResetDate = null;
                        }

                        //Then save back to DB.
                        BusinessModel.UserExam.SaveAll(userExamList);
                    }

                    if(syncPostData.UserQuestionAnswerPairList.Count > 0)
                    {
                        // Same filtering as for exams: questions marked again during the post keep
                        // DoSync=1.
                        var userQuestionIDList = syncPostData.UserQuestionAnswerPairList.Where(x => ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(x.UserQuestionID) == false).Select(x => x.UserQuestionID).ToList();

                        //Retrieve all user question detail.
                        var pkUserQuestionList = BusinessModel.UserQuestion.GetUserQuestionsByUserQuestionIDs(userQuestionIDList);
                        //Flag for sync = 0
                        foreach (var userQuestion in pkUserQuestionList)
                        {
                            userQuestion.DoSync = false;
                        }
                        //Then save back to DB.
                        BusinessModel.UserQuestion.SaveAll(pkUserQuestionList);
                    }

                    timer.Stop();

                    // Logs the elapsed time of the post plus the flag updates, not of the queries
                    // before it.
                    AppLogger.Info($"It took {timer.ElapsedMilliseconds.ToString()} miiliseconds to sync {syncPostData.UserExamList.Count.ToString()} user exams and {syncPostData.UserQuestionAnswerPairList.Count.ToString()} user questions.");
                }

                return true;
            });

            return result;
        }

        /// <summary>
        /// Sends flagged quizzes, the server IDs of deleted quizzes and locally created quiz
        /// questions. It then writes the returned server IDs and modified dates back and
        /// cascade-deletes the deleted quizzes locally.
        /// </summary>
        private async static Task<bool> PushUserExamQuizAndQuestionData()
        {
            var result = await WrapSyncTryCatch(nameof(PushUserExamQuizAndQuestionData), async () =>
            {
                var postObj = new UserExamQuizAndQuestionPostObj();

                // With no flagged quiz the method returns true at once, before any request. Quiz
                // questions of unflagged quizzes are never looked at here.
                var doSyncUserExamQuizList = BusinessModel.UserExamQuiz.GetDoSyncUserExamQuizzes();
                //Nothing to send
                if (doSyncUserExamQuizList.Count == 0) return true;

                // Deleted quizzes are split off and the working list keeps only live ones.
                // Everything below that builds upload rows or resets flags uses the live list.
                var deletedUserExamQuizList = doSyncUserExamQuizList.Where(x=>x.IsDeleted == true).ToList();
                doSyncUserExamQuizList = doSyncUserExamQuizList.Where(x => x.IsDeleted == false).ToList();

                var doSyncUserExamQuizIDList = doSyncUserExamQuizList.Select(x => x.UserExamQuizID).ToList();
                // Each quiz's local UserExamID is turned into the exam's server ID through this
                // map. An exam missing from it stops the build at the map lookup.
                var userExamIDToMainSystemIDMap = BusinessModel.UserExam.GetUserExamIDToMainSystemIDMap();
                
                //get do sync UserExamQuiz details
                foreach (var userExamQuiz in doSyncUserExamQuizList)
                {
                    var mobileUserExamQuiz = new UserExamQuizAndQuestionPostObj.MobileUserExamQuiz();

                    mobileUserExamQuiz.MobileUserExamQuizID = userExamQuiz.UserExamQuizID;
                    // For a quiz created on the device, MainSystemID is null at this point. The
                    // server ID comes back in MobileAndServerUserExamQuizIDPairList.
                    mobileUserExamQuiz.ServerUserExamQuizID = userExamQuiz.MainSystemID;
                    mobileUserExamQuiz.UserExamID = userExamIDToMainSystemIDMap[userExamQuiz.UserExamID];
                    mobileUserExamQuiz.QuizName = userExamQuiz.QuizName;
                    mobileUserExamQuiz.IsLearningMode = userExamQuiz.IsLearningMode;
                    mobileUserExamQuiz.CreationDate = userExamQuiz.CreationDate;
                    mobileUserExamQuiz.CompletionDate = userExamQuiz.CompletionDate;
                    //Backend needs percentage data but stored value in mobile is decimal[0,1]
                    mobileUserExamQuiz.Score = userExamQuiz.Score == null ? null : (double?)userExamQuiz.Score * 100;
                    mobileUserExamQuiz.MaxTimeLimitInMinutes = userExamQuiz.MaxTimeLimitInMinutes;
                    mobileUserExamQuiz.AccessCutoffDateTime = userExamQuiz.AccessCutoffDateTime;
                    mobileUserExamQuiz.StartTime = userExamQuiz.StartTime;

                    postObj.UserExamQuizList.Add(mobileUserExamQuiz);

                    // The marker is removed as the row is queued, so the DoSync check after the
                    // response can tell whether the quiz changed during the request.
                    ThreadSafeSyncMarker.UserExamQuiz.RemoveRequireSync(userExamQuiz.UserExamQuizID);
                }
                // Only deleted quizzes that the server knows are listed. Quizzes created and
                // deleted locally before ever syncing are still removed locally at the end.
                postObj.UserExamQuizToDeleteIDList = deletedUserExamQuizList.Where(x=>x.MainSystemID != null).Select(x => (int)x.MainSystemID).ToList();
                
                //Get do sync userExamQuizQuestion details.
                var doSyncUserExamQuizQuestionList = BusinessModel.UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizIDList(doSyncUserExamQuizIDList);

                var userQuestionIDToMainSystemIDMap = BusinessModel.UserQuestion.GetUserQuestionIDToMainSystemIDMap();

                //Check if there is userQuestionExamQuiz that waiting to be synced.
                doSyncUserExamQuizQuestionList = doSyncUserExamQuizQuestionList.Where(x => x.MainSystemID == null).ToList();

                foreach (var userExamQuizQuestion in doSyncUserExamQuizQuestionList)
                {
                    var mobileUserExamQuizQuestion = new UserExamQuizAndQuestionPostObj.LocalGeneratedUserExamQuizQuestion();

                    mobileUserExamQuizQuestion.MobileUserExamQuizQuestionID = userExamQuizQuestion.UserExamQuizQuestionID;
                    // Sends the local quiz ID, not a server ID. This matches MobileUserExamQuizID
                    // in the quiz list, which may not have a server ID yet.
                    mobileUserExamQuizQuestion.MobileUserExamQuizID = userExamQuizQuestion.UserExamQuizID;
                    // The user question is sent by its server ID, so a user question with no entry
                    // in this map stops the build.
                    mobileUserExamQuizQuestion.UserQuestionID = userQuestionIDToMainSystemIDMap[userExamQuizQuestion.UserQuestionID];

                    postObj.UserExamQuizQuestionList.Add(mobileUserExamQuizQuestion);
                }

                string responseString = await WebserviceHelper.PushUserExamQuizAndQuestionData(postObj);
                // If the response does not parse, the method returns false. No IDs are stored, no
                // flags are reset and deleted quizzes stay in the local database.
                if (Utility.TryParseJson(nameof(PushUserExamQuizAndQuestionData), responseString, out var json) == false) return false;

                //Reset Sync flag
                if (doSyncUserExamQuizList.Count > 0)
                {
                    //Translate mapping
                    var mobileAndServerUserExamQuizIDPairList = (JArray)json["MobileAndServerUserExamQuizIDPairList"];
                    // The server answers with arrays of {key, value} objects. Here key is the
                    // local quiz ID and value is the server quiz ID. A duplicate key would make
                    // ToDictionary throw.
                    var mobileAndServerUserExamQuizIDDictionary = mobileAndServerUserExamQuizIDPairList.ToDictionary(x => x.Value<int>("key"), x => x.Value<int>("value"));

                    var mobileUserExamQuizIDAndLastModifiedDatePairList = (JArray)json["MobileUserExamQuizIDAndLastModifiedDatePairList"];
                    // Pairs each local quiz ID with a server last-modified date, parsed from its
                    // string value with DateTime.Parse.
                    var mobileUserExamQuizIDAndLastModifiedDateDictionary = mobileUserExamQuizIDAndLastModifiedDatePairList.ToDictionary(x => x.Value<int>("key"), x => DateTime.Parse(x.Value<string>("value")));

                    foreach (var userExamQuiz in doSyncUserExamQuizList)
                    {
                        // DoSync is cleared only when the quiz was not marked again during the
                        // request. Server IDs and dates are still written either way.
                        if (ThreadSafeSyncMarker.UserExamQuiz.CheckRequireSync(userExamQuiz.UserExamQuizID) == false)
                        {
                            userExamQuiz.DoSync = false;
                        }

                        if (mobileAndServerUserExamQuizIDDictionary.ContainsKey(userExamQuiz.UserExamQuizID))
                        {
                            userExamQuiz.MainSystemID = mobileAndServerUserExamQuizIDDictionary[userExamQuiz.UserExamQuizID];
                        }

                        if (mobileUserExamQuizIDAndLastModifiedDateDictionary.ContainsKey(userExamQuiz.UserExamQuizID))
                        {
                            userExamQuiz.ServerLastModifiedDate = mobileUserExamQuizIDAndLastModifiedDateDictionary[userExamQuiz.UserExamQuizID];
                        }
                    }

                    // All live flagged quizzes are saved, including those that keep DoSync, so
                    // their new MainSystemID and ServerLastModifiedDate are stored too.
                    BusinessModel.UserExamQuiz.SaveAll(doSyncUserExamQuizList);

                    var deleteSuccessUserExamQuizIDSet = new HashSet<int>(doSyncUserExamQuizList.Where(x => x.DoSync == false && x.IsDeleted == true).Select(x=>x.UserExamQuizID));

                    if (doSyncUserExamQuizQuestionList.Count > 0)
                    {
                        // Questions sent were those with a null MainSystemID. Writing the returned
                        // server ID is what keeps them out of the next upload; no DoSync flag is
                        // touched for them.
                        var mobileAndServerUserExamQuizQuestionIDPairList = (JArray)json["MobileAndServerUserExamQuizQuestionIDPairList"];
                        var mobileAndServerUserExamQuizQuestionIDDictionary = mobileAndServerUserExamQuizQuestionIDPairList.ToDictionary(x => x.Value<int>("key"), x => x.Value<int>("value"));

                        foreach (var userExamQuizQuestion in doSyncUserExamQuizQuestionList)
                        {
                            // A question the server did not return keeps a null MainSystemID, so
                            // it is sent again next time.
                            if (mobileAndServerUserExamQuizQuestionIDDictionary.ContainsKey(userExamQuizQuestion.UserExamQuizQuestionID))
                            {
                                userExamQuizQuestion.MainSystemID = mobileAndServerUserExamQuizQuestionIDDictionary[userExamQuizQuestion.UserExamQuizQuestionID];
                            }
                        }

                        BusinessModel.UserExamQuizQuestion.SaveAll(doSyncUserExamQuizQuestionList);
                    }
                }

                //The mobile-deleted quizzes are removed from the local database.
                if(deletedUserExamQuizList.Count > 0)
                {
                    // Runs after a parsed response, whether or not a deleted quiz had a server ID.
                    // It executes the SQL list produced by GetCascadeDeleteSqlByUserExamQuizIDList
                    // for these quiz IDs.
                    var userExamQuizIDList = deletedUserExamQuizList.Select(x => x.UserExamQuizID).ToList();
                    var sqlList = BusinessModel.UserExamQuiz.GetCascadeDeleteSqlByUserExamQuizIDList(userExamQuizIDList);
                    BusinessModel.SQL.Execute(sqlList);
                }

                return true;
            });

            return result;
        }

        /// <summary>
        /// Uploads every exam that has no server ID, with all its user questions, user answer
        /// options and, for submitted exams, evaluation responses. Each response element goes to
        /// ProcessLocalGeneratedUserExamSyncData, then the pushed evaluation responses are deleted
        /// locally.
        /// </summary>
        private async static Task<bool> PushLocalGeneratedUserExamSyncData()
        {
            var result = await WrapSyncTryCatch(nameof(PushLocalGeneratedUserExamSyncData), async () =>
            {
                // The test is MainSystemID IS NULL and ignores DoSync. An exam is sent again on
                // each run until its server ID is written to it.
                string noMainSystemIDUserExamSQL = @"SELECT * FROM tblUserExam WHERE MainSystemID IS NULL";
                var userExamList = BusinessModel.UserExam.GetUserExamsBySQL(noMainSystemIDUserExamSQL);

                // No request and no log entry when every exam already has a server ID.
                if (userExamList.Count == 0) return true;

                AppLogger.Debug($"Pushing local generated user exam to server");

                var postDataList = new List<WebserviceHelper.LocalGeneratedUserExamPostData>();
                // All ID maps are loaded once before the loop. Every local foreign key in the
                // upload is turned into a server ID through them, and a missing key stops the
                // whole batch.
                var userIDToMainSystemIDMap = BusinessModel.User.GetUserIDToMainSystemIDMap();
                var examIDToMainSystemIDMap = BusinessModel.Exam.GetExamIDToMainSystemIDMap();
                var questionIDToMainSystemIDMap = BusinessModel.Question.GetQuestionIDToMainSystemIDMap();
                var answerOptionIDToMainSystemIDMap = BusinessModel.AnswerOption.GetAnswerOptionIDToMainSystemIDMap();
                var examIdToEvaluationQuestionCountMap = BusinessModel.EvaluationQuestion.GetExamIDToEvaluationQuestionCountMap();
                var evalQuesIdToMainSysIdMap = BusinessModel.EvaluationQuestion.GetEvaluationQuestionIDToMainSystemIDMap();
                var evalAnsOptIdToMainSysIdMap = BusinessModel.EvaluationAnswerOption.GetEvaluationAnswerOptionIDToMainSystemIDMap();
                var pushedEvalResponseIDList = new List<int>();

                foreach (var userExam in userExamList)
                {
                    // The marker is removed for each exam and, below, for each of its questions
                    // before their data is read.
                    ThreadSafeSyncMarker.UserExam.RemoveRequireSync(userExam.UserExamID);

                    var postData = new WebserviceHelper.LocalGeneratedUserExamPostData();
                    // The local UserExamID travels with the server user and exam IDs, so each
                    // returned element can be matched to its local exam.
                    postData.UserExam = new WebserviceHelper.LocalGeneratedUserExamPostData.MobileUserExam(
                        userExam.UserExamID,
                        userIDToMainSystemIDMap[userExam.UserID],
                        examIDToMainSystemIDMap[userExam.ExamID],
                        userExam.IsSubmitted,
                        userExam.SubmissionDate,
                        userExam.IsLearningMode,
                        userExam.HasReadDisclosure,
                        userExam.HasReadPrivacyPolicy,
                        userExam.UnsyncedResetCount,
                        userExam.OriginalScore,
                        userExam.HighestScore,
                        userExam.SecondsSpent
                        );

                    // All questions of the exam are sent, whatever their DoSync value, since the
                    // server has none of them yet.
                    var userQuestionList = BusinessModel.UserQuestion.GetUserQuestionsByUserExamID(userExam.UserExamID);

                    foreach (var userQuestion in userQuestionList)
                    {
                        ThreadSafeSyncMarker.UserQuestion.RemoveRequireSync(userQuestion.UserQuestionID);

                        var mobileUserQuestion = new WebserviceHelper.LocalGeneratedUserExamPostData.MobileUserQuestion(
                            userQuestion.UserQuestionID,
                            questionIDToMainSystemIDMap[userQuestion.QuestionID],
                            userQuestion.Sequence,
                            userQuestion.AnsweredDateTime,
                            userQuestion.SecondsSpent,
                            userQuestion.IsBookmarked,
                            userQuestion.UserNotes
                            );

                        postData.UserQuestionList.Add(mobileUserQuestion);
                    }

                    // Answer options are fetched by exam and sent as one flat list, each carrying
                    // its own local ID, server answer option ID, Sequence and IsSelected.
                    var userAnswerOptionList = BusinessModel.UserAnswerOption.GetUserAnswerOptionsByUserExamID(userExam.UserExamID);
                    foreach(var userAnswerOption in userAnswerOptionList)
                    {
                        var mobileUserAnswerOption = new WebserviceHelper.LocalGeneratedUserExamPostData.MobileUserAnswerOption(
                            userAnswerOption.UserAnswerOptionID,
                            answerOptionIDToMainSystemIDMap[userAnswerOption.AnswerOptionID],
                            userAnswerOption.Sequence,
                            userAnswerOption.IsSelected
                            );

                        postData.UserAnswerOptionList.Add(mobileUserAnswerOption);
                    }
                    // Evaluation responses are collected only for submitted exams whose exam has
                    // evaluation questions. The count map is indexed by ExamID, so an exam missing
                    // from it stops the batch.
                    if (userExam.IsSubmitted && examIdToEvaluationQuestionCountMap[userExam.ExamID]>0)
                    {
                        // get Evaluation Response and serialize
                        var evalResList = BusinessModel.EvaluationResponse.GetUserExamEvaluationResponses(userExam);
                        foreach (var er in evalResList)
                        {
                            var postEvalRes = new WebserviceHelper.EvaluationSubmissionPostData.EvaluationResponseData()
                            {
                                EvaluationQuestionID = evalQuesIdToMainSysIdMap[er.EvaluationQuestionID],
                                EvaluationAnswerOptionID = er.EvaluationAnswerOptionID == null ? null :
                                    (int?)evalAnsOptIdToMainSysIdMap[(int)er.EvaluationAnswerOptionID],
                                UserTextResponse = er.UserTextResponse,
                                AnsweredDate = er.AnsweredDate
                            };
                            postData.EvaluationResponseList.Add(postEvalRes);
                            // Local response IDs are gathered across all exams. They are deleted
                            // after the server response is handled, not here.
                            pushedEvalResponseIDList.Add(er.EvaluationResponseID);
                        }
                    }

                    postDataList.Add(postData);
                }

                string responseString = await WebserviceHelper.PushLocalGeneratedUserExam(postDataList);
                // A response that does not parse as a JSON array returns false before any
                // processing or deletion. The evaluation responses stay and are sent again on the
                // next run.
                if (Utility.TryParseJsonArray(nameof(PushLocalGeneratedUserExamSyncData), responseString, out var jsonList) == false) return false;

                foreach (var json in jsonList)
                {
                    // Each array element is passed on as its own JSON string, one call per
                    // element.
                    ProcessLocalGeneratedUserExamSyncData(json.ToString());
                }
                // Delete pushed evaluation responses
                if (pushedEvalResponseIDList.Count > 0)
                {
                    // The IDs are joined into the IN clause, so [3, 9] becomes "IN(3,9)". This
                    // runs only after every response element has been processed without throwing.
                    string evalResDeleteSQL = $"DELETE FROM tblEvaluationResponse WHERE pkEvaluationResponseID IN({string.Join(",", pushedEvalResponseIDList)})";
                    BusinessModel.SQL.ExecuteNonQuery(evalResDeleteSQL);
                }
                AppLogger.Debug($"Finished pushing local generated user exam to server");
                return true;
            });

            return result;
        }
    }
}
