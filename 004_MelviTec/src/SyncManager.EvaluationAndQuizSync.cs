/*
 * Pulls evaluation responses, user exam quizzes and their quiz questions from the server into the
 * local SQLite store, and streams learning activity assets to disk. Server records are matched to
 * local rows by MainSystemID, and server foreign keys are turned into local IDs through
 * dictionaries built before each loop. The three async methods run their work inside
 * WrapSyncTryCatch and return its boolean. In the quiz sync, quizzes are saved before their
 * questions, progress is recomputed after both, and server deletions are applied last.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using static MelviTec.WebserviceModel;
using static MelviTec.WebserviceModel.Request;
using SQLite;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelviTec
{
    /// <summary>
    /// Manage pre-post sync download, upload, and post-sync stuff
    /// </summary>
    public static partial class SyncManager
    {
        //-------------------------------------------------NEW TABLES HERE-------------------------------------------------
        #region Evaluation
        private static void ProcessUserEvaluationResponse(string aResponseJson, Exam aExam, LearningActivity aLearningActivity, User aUser)
        {
            // Each map turns a server ID into a local ID; indexing one with a server ID that has
            // no local row throws KeyNotFoundException and stops the whole method.
            var _evalQuestionMainIDToLocalIDMap = EvaluationQuestion.GetMainSystemIDToEvaluationQuestionIDMap();
            var _evalAnswerOptMainIDToLocalIDMap = EvaluationAnswerOption.GetMainSystemIDToEvaluationAnswerOptionIDMap();
            var _evalMatrixItemMainIDToLocalIDMap = EvalQuestionMatrixItem.GetMainSystemIDToEvalQuestionMatrixItemIDMap();

            JArray _userEvaluationResponseList;
            // Unparseable JSON returns before any local data is read or changed.
            if (!Utility.TryParseJsonArray(nameof(ProcessUserEvaluationResponse), aResponseJson, out _userEvaluationResponseList))
            {
                return;
            }

            List<EvaluationResponse> _localEvaluationResponses;

            // When both are given, the exam wins; when neither is given, the method throws before
            // anything is deleted or saved.
            if (aExam != null)
            {
                _localEvaluationResponses = EvaluationResponse.GetUserExamEvaluationResponses(aUser.UserID, aExam.ExamID);
            }
            else if (aLearningActivity != null)
            {
                _localEvaluationResponses = EvaluationResponse.GetUserActivityEvaluationResponses(aUser.UserID, aLearningActivity.LearningActivityID);
            }
            else
            {
                throw new Exception("Either exam or learning activity is required");
            }

            var _newEvaluationResponse = new List<EvaluationResponse>();

            foreach (JObject _context in _userEvaluationResponseList)
            {
                int _remoteSystemID = _context.Value<int>("EvaluationResponseID");
                // Only rows already carrying a server ID can match, so local-only responses never
                // match here; an unmatched server record becomes a new row tagged with its server
                // ID.
                var _exisingEvalResponse = _localEvaluationResponses.Where(x => x.MainSystemID.HasValue && x.MainSystemID.Value == _remoteSystemID).FirstOrDefault();
                if (_exisingEvalResponse == null)
                {
                    _exisingEvalResponse = new EvaluationResponse();
                    _exisingEvalResponse.MainSystemID = _remoteSystemID;
                }

                _exisingEvalResponse.UserID = aUser.UserID;
                _exisingEvalResponse.EvaluationQuestionID = _evalQuestionMainIDToLocalIDMap[(int)_context["EvaluationQuestionID"]];
                // The answer option and matrix item are optional: a value that converts to null
                // leaves the local foreign key null, and anything else must be found in its map.
                var _remoteEvalAnswerOptID = Utility.ConvertToNullableInt(_context.Value<string>("EvaluationAnswerOptionID"));
                _exisingEvalResponse.EvaluationAnswerOptionID = _remoteEvalAnswerOptID == null ? null : (int?)_evalAnswerOptMainIDToLocalIDMap[_remoteEvalAnswerOptID.Value];
                var _remoteMatrixItemID = Utility.ConvertToNullableInt(_context.Value<string>("EvalQuestionMatrixItemID"));
                _exisingEvalResponse.EvalQuestionMatrixItemID = _remoteMatrixItemID == null ? null : (int?)_evalMatrixItemMainIDToLocalIDMap[_remoteMatrixItemID.Value];
                _exisingEvalResponse.UserTextResponse = _context.Value<string>("UserTextResponse");
                // DateTime.Parse reads the text in the current culture and throws if DateEntered
                // is missing.
                _exisingEvalResponse.AnsweredDate = DateTime.Parse(_context.Value<string>("DateEntered"));

                _newEvaluationResponse.Add(_exisingEvalResponse);
            }

            // Local cleanup runs only when the server sent at least one response, so an empty
            // server list keeps local answers.
            if (_newEvaluationResponse.Count > 0)
            {
                //delete if has data
                if (aExam != null)
                {
                    // Deletes this user's responses to this exam's questions that have no server
                    // ID yet, so they do not sit beside the server copies; rows with a server ID
                    // are kept and updated by the save below.
                    SQL.ExecuteNonQuery($"DELETE FROM tblEvaluationResponse WHERE fkEvaluationQuestionID IN (SELECT pkEvaluationQuestionID FROM tblEvaluationQuestion WHERE fkExamID={aExam.ExamID}) AND fkUserID={aUser.UserID} AND MainSystemID IS NULL");
                }
                else if(aLearningActivity != null)
                {
                    SQL.ExecuteNonQuery($"DELETE FROM tblEvaluationResponse WHERE fkEvaluationQuestionID IN (SELECT pkEvaluationQuestionID FROM tblEvaluationQuestion WHERE fkLearningActivityID={aLearningActivity.LearningActivityID}) AND fkUserID={aUser.UserID} AND MainSystemID IS NULL");
                }
                // Saves matched rows and new rows together.
                EvaluationResponse.SaveAll(_newEvaluationResponse);
            }
        }

        /// <summary>
        /// Fetches the full evaluation data for the exam by its server ID;
        /// ProcessCompleteEvaluationData decides the result.
        /// </summary>
        static async Task<bool> SyncExamEvaluationFromServer(Exam aExam)
        {
            var _success = await WrapSyncTryCatch($"{nameof(SyncExamEvaluationFromServer)}", async () =>
            {
                AppLogger.Info("Getting the exam evaluation questions from server", nameof(SyncExamEvaluationFromServer));
                var _response = await WebserviceHelper.GetCompleteExamEvaluationData(aExam.MainSystemID);
                return ProcessCompleteEvaluationData(_response, aExam);
            });

            return _success;
        }

        /// <summary>
        /// Sends the server the current state of the user's downloaded exam quizzes, then applies
        /// the changed quizzes, their questions and any deletions the server returns.
        /// </summary>
        static async Task<bool> SyncUserExamQuizAndQuestionFromServer(User aUser)
        {
            var _success = await WrapSyncTryCatch(nameof(SyncUserExamQuizAndQuestionFromServer), async () =>
            {
                AppLogger.Info($"Syncing question and answer for user {aUser.LoginName}", nameof(SyncUserExamQuizAndQuestionFromServer));
                var _userExams = UserExam.GetUserExamsByUserID(aUser.UserID);
                // Only exams with a server ID and marked downloaded take part; ToDictionary below
                // throws if two of them share a server ID.
                _userExams = _userExams.Where(x => x.MainSystemID.HasValue && x.IsDownloaded).ToList();
                var _mainSystemIDToUserExamIDMap = _userExams.ToDictionary(x => x.MainSystemID.Value, x => x.UserExamID);

                //preload the userExamIDList to be processed by the API
                var _requestObj = new UserExamQuizChangeRequestObj();

                //EXAMxUSER's MAINID SHOULD NEVER BE NULL
                var _userExamMainIDList = _userExams.Select(x => x.MainSystemID.Value).ToList();
                var _localUserExamIDList = _userExams.Select(x=>x.UserExamID).ToList();

                _requestObj.UserExamIDList = _userExams
                                            .Select(x => x.MainSystemID.Value)
                                            .ToList();

                var _userExamQuizList = UserExamQuiz.GetUserExamQuizzesByUserExamIDList(_localUserExamIDList);
                // Each synced quiz is sent as its server ID and its last server modified date in
                // round-trip "O" format; .Value throws for a synced quiz with no such date.
                _requestObj.UserQuizIDAndServerModifiedDatePairList = _userExamQuizList
                    .Where(x => x.MainSystemID.HasValue)
                    .Select(x => new CustomKeyValuePair
                    {
                        Key = x.MainSystemID.Value.ToString(),
                        Value = x.ServerLastModifiedDate.Value.ToString("O")
                    })
                    .ToList();

                var _mainSystemIDToUserExamQuizObjMap = _userExamQuizList.Where(x => x.MainSystemID.HasValue)
                    .ToDictionary(x => x.MainSystemID.Value,
                                    x => x);

                // The response is expected to hold UserExamQuizList, UserExamQuizQuestionList and
                // DeletedUserExamQuizIDList.
                var _jsonString = await WebserviceHelper.SyncModifiedUserExamQuizAndQuestionData(_requestObj);
                if (!Utility.TryParseJson(nameof(SyncUserExamQuizAndQuestionFromServer), _jsonString, out var _result))
                    return false;
               
                //start: from server
                var _userExamQuizModelList = (JArray)_result["UserExamQuizList"];
                var _modifiedUserExamQuizList = new List<UserExamQuiz>();
                
                foreach (JObject _context in _userExamQuizModelList)
                {
                    var _mainSystemID = _context.Value<int>("UserExamQuizID");

                    UserExamQuiz _userExamQuiz = null;
                    // A known quiz is updated in place; an unknown one is created with DoSync
                    // false and added to the save list, to the list of quizzes whose progress is
                    // recomputed later, and to the map so questions and deletions below can find
                    // it.
                    if (_mainSystemIDToUserExamQuizObjMap.ContainsKey(_mainSystemID))
                    {
                        _userExamQuiz = _mainSystemIDToUserExamQuizObjMap[_mainSystemID];
                    }
                    else
                    {
                        _userExamQuiz = new UserExamQuiz();
                        _userExamQuiz.MainSystemID = _mainSystemID;
                        _userExamQuiz.DoSync = false;
                        _userExamQuizList.Add(_userExamQuiz);
                        _modifiedUserExamQuizList.Add(_userExamQuiz);
                        _mainSystemIDToUserExamQuizObjMap.Add(_mainSystemID, _userExamQuiz);
                    }

                    _userExamQuiz.UpdateDataFromJSONObject(_context, _mainSystemIDToUserExamIDMap);
                }

                // Saves every quiz, unchanged ones included, before any question refers to them.
                UserExamQuiz.SaveAll(_userExamQuizList);

                var _userExamQuizQuestionModelList = (JArray)_result["UserExamQuizQuestionList"];

                // Built after the save, so it reads each quiz's UserExamQuizID as it stands after
                // SaveAll; questions and deletions below use this map.
                var _mainSystemIDToUserExamQuizIDList = _mainSystemIDToUserExamQuizObjMap.ToDictionary(x => x.Key, x => x.Value.UserExamQuizID);

                if (_userExamQuizQuestionModelList.Count > 0)
                {
                    var _mainSystemIDToUserExamQuizQuestionIDMap = UserExamQuizQuestion.GetMainSystemIDToUserExamQuizQuestionIDMap();
                    var _mainSystemIDToUserQuestionIDMap = UserQuestion.GetMainSystemIDToUserQuestionIDMap();
                    var _modifiedUserExamQuestions = new List<UserExamQuizQuestion>();

                    foreach (JObject _context in _userExamQuizQuestionModelList)
                    {
                        //the server always send an updated stuff
                        var _mainSystemID = _context.Value<int>("UserExamQuizQuestionID");

                        // A fresh object is built for every server question, tagged with its
                        // server ID, rather than looked up locally.
                        var _userExamQuestion = new UserExamQuizQuestion();
                        _userExamQuestion.MainSystemID = _mainSystemID;
                        _userExamQuestion.UpdateDataFromJSONObject(_context, _mainSystemIDToUserExamQuizIDList, _mainSystemIDToUserQuestionIDMap);
                        _modifiedUserExamQuestions.Add(_userExamQuestion);
                    }

                    UserExamQuizQuestion.SaveAll(_modifiedUserExamQuestions);
                }

                // Progress is recomputed only for quizzes created in this run, after their
                // questions are saved, and then saved again.
                if (_modifiedUserExamQuizList.Count > 0)
                {
                    foreach(var _item in _modifiedUserExamQuizList)
                    {
                        _item.UpdateUserQuizProgress(false);
                    }

                    UserExamQuiz.SaveAll(_modifiedUserExamQuizList);
                }

                var _userExamQuizIDListToDelete = (JArray)_result["DeletedUserExamQuizIDList"];
                var _deletedUserExamQuizMainIDList = new List<int>();
                foreach (JValue _item in _userExamQuizIDListToDelete)
                {
                    _deletedUserExamQuizMainIDList.Add(_item.Value<int>());
                }

                if (_deletedUserExamQuizMainIDList.Count > 0)
                {
                    // A deleted server ID with no local quiz makes the indexer throw.
                    var _deletedUserExamQuizIDList = _deletedUserExamQuizMainIDList.Select(x=> _mainSystemIDToUserExamQuizIDList[x])
                                                                                    .ToList();

                    // The cascade SQL removes each quiz together with its dependent rows in one
                    // batch.
                    var _deleteQueryList = UserExamQuiz.GetCascadeDeleteSqlByUserExamQuizIDList(_deletedUserExamQuizIDList);
                    SQL.Execute(_deleteQueryList);
                }

                return true;
            });

            return _success;
        }
        #endregion

        /// <summary>
        /// Streams an asset's download URL to the target path and returns false if any step throws
        /// inside the wrapper.
        /// </summary>
        public static async Task<bool> DownloadLearningActivityAsset(LearningActivityAsset aActivityAsset, string aTargetSavePath)
        {
            var _success = await WrapSyncTryCatch(nameof(DownloadLearningActivityAsset), async () =>
            {
                AppLogger.Debug($"Downloading activity asset [{aActivityAsset.MainSystemID}] to {aTargetSavePath}", nameof(DownloadLearningActivityAsset));

                // A missing URL is thrown as an exception, so WrapSyncTryCatch turns it into a
                // false result.
                if (string.IsNullOrEmpty(aActivityAsset.AssetDownloadURL))
                {
                    throw new Exception($"Activity Asset {aActivityAsset.MainSystemID} does not have a download url");
                }

                // Creates the target folder first, since FileStream cannot create missing
                // directories.
                FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(aTargetSavePath), true);

                var _httpClient = WebserviceHelper.CreateGenericHttpClientInstance();
                using (var _reponseStream = await _httpClient.GetStreamAsync(aActivityAsset.AssetDownloadURL))
                {
                    //VERY IMPORTANT FOR MEMORY EFFICIENCY; USE STREAM
                    using (var _fileStream = new FileStream(aTargetSavePath, FileMode.Create, FileAccess.Write))
                    {
                        // Copies through a 4096-byte buffer so the whole asset is never held in
                        // memory; for example, a 10,000-byte body read in full chunks is written
                        // as 4096, 4096 and 1808 bytes.
                        var _buffer = new byte[4096];
                        int _bytesRead;
                        do
                        {
                            // ReadAsync may return fewer bytes than asked for; only a return of 0
                            // marks the end of the stream and ends the loop.
                            _bytesRead = await _reponseStream.ReadAsync(_buffer, 0, _buffer.Length);
                            if (_bytesRead > 0)
                            {
                                _fileStream.Write(_buffer, 0, _bytesRead);
                            }
                        } while (_bytesRead > 0);
                    }
                }

                return true;
            });

            return _success;
        }
    }
}
