using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using Plugin.Connectivity;

namespace MelviTec
{
	public static partial class SyncManager
	{

        /// <summary>
        /// Upserts the exam's audio records from a JSON array, keyed by the server's AudioID.
        /// Returns false on bad JSON or on the first record that fails to apply.
        /// </summary>
        public static bool ProcessExamAudioRecordData(string aExamAudioRecordJsonString, Exam aTargetExam)
        {
            // Parse failure ends the method before any local row is read or written, so a bad
            // payload leaves the database untouched.
            Newtonsoft.Json.Linq.JArray _examAudioRecordJsonArr;
            if (!Utility.TryParseJsonArray("ProcessExamAudioRecordData", aExamAudioRecordJsonString, out _examAudioRecordJsonArr))
            {
                return false;
            }

            // get all questions, pkQuestionID by MasterSystemID.
            Dictionary<int, int> _questionIDByMainSystemID = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkQuestionID FROM tblQuestion");

            // get audios associated with this exam.
            List<Audio> _examAudioList = Audio.GetAudiosBySQL(string.Format("SELECT tblAudio.* FROM tblAudio " +
                                                                             "INNER JOIN tblQuestion ON tblAudio.fkQuestionID = tblQuestion.pkQuestionID " +
                                                                             "INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID " +
                                                                             "WHERE tblExamQuestion.fkExamID={0}", aTargetExam.ExamID));

            // A null result is treated as "no audio yet" so every record in the payload is created
            // fresh.
            if (_examAudioList == null)
            {
                _examAudioList = new List<Audio>();
            }
                                                                                
            // loop all Audios.
            foreach (Newtonsoft.Json.Linq.JObject _audioJsonObj in _examAudioRecordJsonArr)
            {
                // Get current Audio ID
                int _audioMainSystemID = _audioJsonObj.Value<int>("AudioID");
                // Match on the server ID so a record already stored for this exam is updated in
                // place rather than duplicated.
                Audio _targetAudio = _examAudioList.Where(x => x.MainSystemID == _audioMainSystemID).FirstOrDefault();
                if (_targetAudio == null)
                {
                    // Unknown server IDs become new Audio rows; they join the list so the single
                    // SaveAll call stores them with the rest.
                    _targetAudio = new Audio();
                    _targetAudio.MainSystemID = _audioMainSystemID;
                    _examAudioList.Add(_targetAudio);
                }

                // The question map lets the audio resolve its server question ID to the local
                // pkQuestionID.
                bool _success = _targetAudio.UpdateDataFromJSONString(_audioJsonObj.ToString(), _questionIDByMainSystemID);
                if (!_success)
                {
                    // Returning here skips SaveAll, so no audio is saved if any one record fails,
                    // including the ones already updated in memory.
                    return false;
                }
            }

            // Save all Audios
            Audio.SaveAll(_examAudioList);

            return true;
        }


        /// <summary>
        /// Processes the local generated user exam sync data.
        /// </summary>
        /// <returns><c>true</c>, if local generated user exam sync data was processed, <c>false</c> otherwise.</returns>
        /// <param name="aUserExamSyncResponseJson">User exam sync completion data.</param>
        public static bool ProcessLocalGeneratedUserExamSyncData(string aUserExamSyncResponseJson)
        {
            Newtonsoft.Json.Linq.JObject _userExamSyncResponseJsonObj;
            if (!Utility.TryParseJson("ProcessLocalGeneratedUserExamSyncData", aUserExamSyncResponseJson, out _userExamSyncResponseJsonObj))
            {
                return false;
            }

            // Read the local ID echoed back by the server; the exam lookup below depends on it.
            int _mobileUserExamID = _userExamSyncResponseJsonObj["MobileUserExamID"].Value<int>();

            // Get the created user exam information
            UserExam _targetUserExam = UserExam.GetUserExamByUserExamID(_mobileUserExamID);

            // Then, read the user exam and progress
            Newtonsoft.Json.Linq.JObject _userExamJsonObj = (Newtonsoft.Json.Linq.JObject)_userExamSyncResponseJsonObj["UserExamAndProgress"];

			// Update the target user exam data
			// update the sync marker as well if nothing change
			if (!ThreadSafeSyncMarker.UserExam.CheckRequireSync(_targetUserExam.UserExamID))
			{
				// Server values overwrite local ones only when no local change is pending.
				// Otherwise an edit made during the request would be lost.
				_targetUserExam.MainSystemID = _userExamJsonObj["UserExamMapID"].Value<int>();
				_targetUserExam.IsSubmitted = _userExamJsonObj["IsSubmitted"].Value<bool>();

				if (_userExamJsonObj["SubmissionDate"] != null && !String.IsNullOrEmpty(_userExamJsonObj["SubmissionDate"].Value<string>()))
				{
					// DateTime.Parse uses the device culture; an empty or missing value clears the
					// date instead.
					_targetUserExam.SubmissionDate = DateTime.Parse(_userExamJsonObj.Value<string>("SubmissionDate"));
				}
				else
				{
					_targetUserExam.SubmissionDate = null;
				}

				_targetUserExam.IsLearningMode = _userExamJsonObj["IsInteractiveMode"].Value<bool>();
				_targetUserExam.HasReadPrivacyPolicy = _userExamJsonObj["HasReadPrivacyPolicy"].Value<bool>();
				_targetUserExam.HasReadDisclosure = _userExamJsonObj["HasReadDisclosure"].Value<bool>();
				_targetUserExam.SecondsSpent = _userExamJsonObj["SecondsSpent"].Value<int>();
				// Clearing the sync flag and the reset counters marks this exam as matching the
				// server.
				_targetUserExam.DoSync = false;
				_targetUserExam.UnsyncedResetCount = 0;
				_targetUserExam.UnsyncedLocalResetDate = null;
				_targetUserExam.UserExamCreditDescription = _userExamJsonObj["UserExamCreditDescription"].Value<string>();


				// Any other local exam row for the same exam and user is removed, leaving a single
				// user exam per exam and user. The warning logs the server IDs and this exam's
				// local ID, not the ID of the row being deleted.
				var duplicateExamList = UserExam.GetUserExamsBySQL(string.Format("SELECT * FROM tblUserExam WHERE fkExamID={0} AND fkUserID={1} AND pkUserExamID!={2}", _targetUserExam.ExamID, _targetUserExam.UserID, _targetUserExam.UserExamID));
				foreach (var exam in duplicateExamList)
				{
					AppLogger.Warn(string.Format("A duplicate user exam for MainExamID {0} & MainUserID {1} is found with local ID {2}, deleting the exam", _userExamJsonObj["ExamID"], _userExamJsonObj["UserID"], _targetUserExam.UserExamID));
					exam.CascadeDelete();
				}
			}
			else
			{
				// only update the main system ID
				_targetUserExam.MainSystemID = _userExamJsonObj["UserExamMapID"].Value<int>();
			}


            // Next, the user question
            Newtonsoft.Json.Linq.JArray _servertIDToUserQuestionIDMap = (Newtonsoft.Json.Linq.JArray)_userExamSyncResponseJsonObj["ServerIDToUserQuestionIDMap"];

            // Convert server id to use question id map to JSON dictionary
            Dictionary<int, int> _userQuestionIDByServerIDMap = _servertIDToUserQuestionIDMap.ToDictionary(x => (int)x["Key"], x => (int)x["Value"]);

            // get user question of associated user if there any
            List<UserQuestion> _userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(_mobileUserExamID);

            if (_userQuestionList == null)
            {
                _userQuestionList = new List<UserQuestion>();
            }

            // get QuesitonID By MainSystemID
            Dictionary<int, int> _questionIDByMainSystemID = Question.GetMainSystemIDToQuestionIDMap();

            // create dictionary of the user exam main system ID to the local user exam ID
            Dictionary<int, int> _downloadedLocalUserExamIDToMainSystemIDMap = new Dictionary<int, int>();

            // add the current one
            _downloadedLocalUserExamIDToMainSystemIDMap.Add(_targetUserExam.MainSystemID.Value, _targetUserExam.UserExamID);

            // Get the downloaded user question and user answer option data
            Newtonsoft.Json.Linq.JArray _userQuestionJsonArr = (Newtonsoft.Json.Linq.JArray)_userExamSyncResponseJsonObj["UserQuestionList"];

            // Loop user question List
            foreach (Newtonsoft.Json.Linq.JObject _userQuestionJsonObj in _userQuestionJsonArr)
            {
                // The indexer throws KeyNotFoundException if the question has not been downloaded
                // locally.
                int _questionID = Convert.ToInt32(_questionIDByMainSystemID[_userQuestionJsonObj["QuestionID"].Value<int>()]);

                int _serverUserQuestionID = _userQuestionJsonObj["UserQuestionID"].Value<int>();
                // Every server user question must appear in the ID map; a missing key throws.
                int _localUserQuestionID = _userQuestionIDByServerIDMap[_serverUserQuestionID];

                // Assumes the mapped local question belongs to this user exam; if not, the null
                // result throws below.
                UserQuestion _userQuestion = _userQuestionList.Where(x=>x.UserQuestionID == _localUserQuestionID).FirstOrDefault();
                             
				// update the sync marker as well if nothing change
				if (!ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(_localUserQuestionID))
				{
                    // The map holds this exam only, keyed by server ID to local ID despite its
                    // name, so the JSON's server exam ID resolves here.
                    _userQuestion.UpdateDataFromJSONString(_userQuestionJsonObj.ToString(), _questionIDByMainSystemID, _downloadedLocalUserExamIDToMainSystemIDMap);
				}
            	else
				{
					// only update the main system ID
					_userQuestion.MainSystemID = _serverUserQuestionID;
				}
            }

            // save all user question
            UserQuestion.SaveAll(_userQuestionList);
                  
            // Next, the user answer option
            Newtonsoft.Json.Linq.JArray _serverIDToUserAnswerOptionIDMap = (Newtonsoft.Json.Linq.JArray)_userExamSyncResponseJsonObj["ServerIDToUserAnswerOptionIDMap"];

            // convert server id to use answer option id map to JSON dictionary
            Dictionary<int, int> _userAnswerOptionIDByServerIDMap = _serverIDToUserAnswerOptionIDMap.ToDictionary(x => (int)x["Key"], x => (int)x["Value"]);

            // get answer options of associated user if there any
            List<UserAnswerOption> _userAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsBySQL(string.Format("SELECT tblUserAnswerOption.* FROM tblUserAnswerOption " +
                                                                                                                    "INNER JOIN tblUserQuestion ON tblUserAnswerOption.fkUserQuestionID = tblUserQuestion.pkUserQuestionID " +
                                                                                                                    "WHERE tblUserQuestion.fkUserExamID={0}", _targetUserExam.UserExamID));

            if (_userAnswerOptionList == null)
            {
                _userAnswerOptionList = new List<UserAnswerOption>();
            }

            // Get AnswerOptionIDByMainSystemID
            Dictionary<int, int> _answerOptionIDByMainSystemIDMap = AnswerOption.GetMainSystemIDToAnswerOptionIDMap(_targetUserExam.ExamID);

            // Get the downloaded user answer option data
            Newtonsoft.Json.Linq.JArray _userAnswerOptionArr = (Newtonsoft.Json.Linq.JArray)_userExamSyncResponseJsonObj["UserAnswerOptionList"];

            // Loop user answer option List
            foreach (Newtonsoft.Json.Linq.JObject _userAnswerOptionJsonObj in _userAnswerOptionArr)
            {
                int _serverUserAnswerOptionID = _userAnswerOptionJsonObj["UserAnswerOptionID"].Value<int>();
                int _localUserAnswerOptionID = _userAnswerOptionIDByServerIDMap[_serverUserAnswerOptionID];

                UserAnswerOption _userAnswerOption = _userAnswerOptionList.Where(x => x.UserAnswerOptionID == _localUserAnswerOptionID).FirstOrDefault();

                // update the sync marker as well if nothing change
                if (!ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(_userAnswerOption.UserQuestionID))
                {
                    // Options resolve their parent through the server-to-local user question map
                    // built above.
                    _userAnswerOption.UpdateDataFromJSONString(_userAnswerOptionJsonObj.ToString(), _userQuestionIDByServerIDMap, _answerOptionIDByMainSystemIDMap);
                }
                else
                {
					// only update the main system ID
					_userAnswerOption.MainSystemID = _serverUserAnswerOptionID;
                }

            }

            // Next, save all user answer option
            UserAnswerOption.SaveAll(_userAnswerOptionList);

            // Update the user exam progress
            _targetUserExam.UpdateUserExamProgress(saveNow: false);

            // Save the target user exam and progress
            _targetUserExam.Save();
            
            return true;
        }

        /// <summary>
        /// Syncs the user question and answer from server.
        /// </summary>
        /// <returns><c>true</c>, if user question and answer from server was synced, <c>false</c> otherwise.</returns>
        /// <param name="aUser">A user.</param>
        /// <param name="aDoDisplayNotificationToUser">If set to <c>true</c> a do display notification to user.</param>
        static async Task<bool> SyncUserQuestionAndAnswerFromServer(User aUser, bool aDoDisplayNotificationToUser = false)
        {
			// WrapSyncTryCatch turns exceptions thrown inside into a failed result.
			var isSuccessSync = await WrapSyncTryCatch("SyncUserQuestionAndAnswerFromServer", async () =>
			{
                AppLogger.Info("Syncing question and answer for user " + aUser.LoginName);

                // Get local user exam information of given user. this would be the local exam container that we parse answers' data from.
                List<UserExam> _localUserExamList = UserExam.GetUserExamsByUserID(aUser.UserID);

                // filter out not downloaded and no main system ID exams
                _localUserExamList = _localUserExamList.Where(x => x.IsDownloaded && x.MainSystemID.HasValue).ToList();

                // localId UserExam vs MainSystemId Dictionary object
                // key localUserExamID value serverUserExamID
                Dictionary<int, int> _downloadedLocalUserExamIDToMainSystemIDMap = _localUserExamList.ToDictionary(x => x.UserExamID, x => x.MainSystemID.Value);

                // key serverUserExamID value localUserExamID
                Dictionary<int, int> _downloadedMainSystemIDToLocalUserExamIDMap = _localUserExamList.ToDictionary(x => x.MainSystemID.Value, x => x.UserExamID);

                // get user question
                // filter not downloaded user exam's user question, but there is a chance that user question is downloaded and has mainsystemid but its parent exam is not downloaded
                List<UserQuestion> _localUserQuestionList = UserQuestion.GetUserQuestionListByUserID(aUser.UserID);
                // Only questions whose parent exam is downloaded and mapped are kept, so every
                // later map lookup by UserExamID succeeds.
                _localUserQuestionList = _localUserQuestionList.Where(x => _downloadedLocalUserExamIDToMainSystemIDMap.ContainsKey(x.UserExamID)).ToList();

				// get user latest modified date by UserExam mainID compare it to what we have locally
				var _userExamIDAndLatestUserQuestionModifiedDatePairList = _localUserQuestionList.Where(x => x.ServerLastModifiedDate.HasValue).GroupBy(x => x.UserExamID).Select(y => new { MainSystemID = _downloadedLocalUserExamIDToMainSystemIDMap[y.Key], MaxDate = y.Select(z => z.ServerLastModifiedDate.Value).Max() }).ToList();

				// get serverUserQuestionID to user question locaL database object map
				Dictionary<int, UserQuestion> _serverUserQuestionIDToUserQuestionObjMap = _localUserQuestionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

                // if the count = 0, do return now because there is no valid user question
                if (_userExamIDAndLatestUserQuestionModifiedDatePairList.Count == 0)
                {
                    // With nothing downloaded there is nothing for the server to compare, so no
                    // request is sent.
                    return true;
                }					

                string _webserviceResponseStr = null;

                try
                {

                    // Create the web service request
                    WebserviceModel.Request.ModifiedUserQuestionAndAnswerOptionRequestObj _webserviceRequestObj = new WebserviceModel.Request.ModifiedUserQuestionAndAnswerOptionRequestObj();
                    // Only questions with a MainSystemID are sent. The server
                    // uses this list to decide what was removed.
                    _webserviceRequestObj.CurrentUserQuestionIDList = _localUserQuestionList.Where(x => x.MainSystemID.HasValue).Select(x => x.MainSystemID.Value).ToList();
                    // The "O" round-trip format keeps full precision and offset, e.g.
                    // 2020-01-02T03:04:05.0000000Z.
                    _webserviceRequestObj.UserExamIDLatestUserQuestionModifiedDatePairList = _userExamIDAndLatestUserQuestionModifiedDatePairList.Select(x => new WebserviceModel.CustomKeyValuePair() { Key = x.MainSystemID.ToString(), Value = x.MaxDate.ToString("O") }).ToList();                   

                    _webserviceResponseStr = await WebserviceHelper.SyncModifiedUserQuestionAndAnswerOptionData(_webserviceRequestObj);
                }
                catch (HttpClientExtension.HttpStatusCodeException _exception)
                {
                    // Only HTTP status errors are handled here; other exceptions reach
                    // WrapSyncTryCatch.
                    HandleWebException(_exception, "SyncModifiedUserQuestionAndAnswerOptionData");
                    return false;
                }

                // Get the server response

                Newtonsoft.Json.Linq.JObject _serverResponseJsonObj;
                if (!Utility.TryParseJson("SyncUserQuestionAndAnswerFromServer", _webserviceResponseStr, out _serverResponseJsonObj))
                {
                    return false;
                }

                Newtonsoft.Json.Linq.JArray _modifiedUserQuestionJsonArr = (Newtonsoft.Json.Linq.JArray)_serverResponseJsonObj["ModifiedUserQuestionList"];
                Newtonsoft.Json.Linq.JArray _modifiedUserAnswerOptionJsonArr = (Newtonsoft.Json.Linq.JArray)_serverResponseJsonObj["ModifiedUserAnswerOptionList"];
                Newtonsoft.Json.Linq.JArray _removedUserQuestionIDJsonArr = (Newtonsoft.Json.Linq.JArray)_serverResponseJsonObj["RemovedUserQuestionIDList"];

                // Get Question by MainSystemIDMap so we could use it in updating question
                Dictionary<int, int> _questionIDByMainSystemIDMap = Question.GetMainSystemIDToQuestionIDMap();


                // List of user question to sync
                List<UserQuestion> _userQuestionSyncList = new List<UserQuestion>();

                // Loop the server modified user question
                foreach (Newtonsoft.Json.Linq.JObject _modifiedUserQuestionJsonObj in _modifiedUserQuestionJsonArr)
                {
                    int _userQuestionMainSystemID = _modifiedUserQuestionJsonObj.Value<int>("UserQuestionID");

                    // get the up to date user question from webservice
                    // Check if Key exist already
                    if (_serverUserQuestionIDToUserQuestionObjMap.ContainsKey(_userQuestionMainSystemID))
                    {
                        UserQuestion _targetUserQuestion = _serverUserQuestionIDToUserQuestionObjMap[_userQuestionMainSystemID];

						// Skip rows with local edits awaiting upload, whether flagged on the row
						// or held by the sync marker, so server data does not overwrite them.
						if (!_targetUserQuestion.DoSync && !ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(_targetUserQuestion.UserQuestionID))
						{
                            _targetUserQuestion.UpdateDataFromJSONString(_modifiedUserQuestionJsonObj, _questionIDByMainSystemIDMap, _downloadedMainSystemIDToLocalUserExamIDMap);
							_userQuestionSyncList.Add(_targetUserQuestion);
						}
                    }
                    else
                    {
                        // A question unknown locally is created and registered in the map so
                        // answer options and removals later in this pass can find it.
                        UserQuestion _newUserQuestion = new UserQuestion();
                        _newUserQuestion.MainSystemID = _userQuestionMainSystemID;
                        _localUserQuestionList.Add(_newUserQuestion);

						// also add new question to mainsystem ID to question object dictionary
						_serverUserQuestionIDToUserQuestionObjMap.Add(_userQuestionMainSystemID, _newUserQuestion);

                        _userQuestionSyncList.Add(_newUserQuestion);

                        _newUserQuestion.UpdateDataFromJSONString(_modifiedUserQuestionJsonObj, _questionIDByMainSystemIDMap, _downloadedMainSystemIDToLocalUserExamIDMap);
                    }
                }

                // get the user exams of the changed user questions
                List<int> _updatedUserExamIDList = _userQuestionSyncList.Where(x => x.IsDirty).Select(x => x.UserExamID).Distinct().ToList();

                // save the user question
                UserQuestion.SaveAll(_userQuestionSyncList);

                // check if there is any deleted user question
                if (_removedUserQuestionIDJsonArr.Count > 0)
                {
                    // remove from local database by using local UserQuestionID
                    List<int> _removedMainSystemIDList = _removedUserQuestionIDJsonArr.Select(x => _serverUserQuestionIDToUserQuestionObjMap[x.Value<int>()].UserQuestionID).ToList();
                    UserQuestion.CascadeDelete(_removedMainSystemIDList);
                }

                // check if there is any modified user question
                HashSet<int> _updatedUserQuestionLocalIDHashSet = new HashSet<int>();
                // Read after SaveAll so newly created questions carry their assigned local IDs.
                foreach (var _updatedUserQuestion in _userQuestionSyncList)
                {
                    _updatedUserQuestionLocalIDHashSet.Add(_updatedUserQuestion.UserQuestionID);
                }

                if (_userQuestionSyncList.Count > 0)
                {
                    List<UserAnswerOption> _userAnswerOptionList = null;
                        
                    // get Answer option which has MasteryID as key and value contain UserAnswerOption
                    Dictionary<int, int> _userQuestionIDByMainSystemIDDict = _localUserQuestionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserQuestionID);
                    Dictionary<int, int> _answerOptionIDByMasterIDDict = AnswerOption.GetMainSystemIDToAnswerOptionIDMap();
                        
                    // check if the updated question exceed 500, fallback to query everything
                    if (_updatedUserQuestionLocalIDHashSet.Count > 500)
                    {
                        _userAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsByUserID(aUser.UserID);
                    }
                    else
                    {
                        _userAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsByUserQuestionIDList(_updatedUserQuestionLocalIDHashSet.ToList());
                    }
                    Dictionary<int, UserAnswerOption> _mainSystemIDToUserAnswerOption = _userAnswerOptionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);
                        

                    // Loop the server modified user answer option
                    foreach (Newtonsoft.Json.Linq.JObject _modifiedUserAnswerOptionJsonObj in _modifiedUserAnswerOptionJsonArr)
                    {
                        int _answerOptionMainSysmtemID = _modifiedUserAnswerOptionJsonObj.Value<int>("UserAnswerOptionID");

                        // Get the local user question id
                        int _userQuestionServerID = _modifiedUserAnswerOptionJsonObj.Value<int>("UserQuestionID");
                        // The parent question must be known locally; otherwise the lookup throws.
                        int _localUserQuestionIDFromSvrUserQuestionID = _serverUserQuestionIDToUserQuestionObjMap[_userQuestionServerID].UserQuestionID;

                        // the modified answer option is from user question that is updated
                        if (_updatedUserQuestionLocalIDHashSet.Contains(_localUserQuestionIDFromSvrUserQuestionID))
                        {
                            UserAnswerOption _userAnswerOption = null;
                            if (_mainSystemIDToUserAnswerOption.ContainsKey(_answerOptionMainSysmtemID))
                            {
                                _userAnswerOption = _mainSystemIDToUserAnswerOption[_answerOptionMainSysmtemID];
                            }
                            else
                            {
                                _userAnswerOption = new UserAnswerOption();
                                _userAnswerOption.MainSystemID = _answerOptionMainSysmtemID;
                                _userAnswerOptionList.Add(_userAnswerOption);
                            }
                            _userAnswerOption.UpdateDataFromJSONString(_modifiedUserAnswerOptionJsonObj, _userQuestionIDByMainSystemIDDict, _answerOptionIDByMasterIDDict);
                        }
                    }              

                    // The list also holds unchanged options loaded above; SaveAll stores them
                    // along with the updated ones.
                    UserAnswerOption.SaveAll(_userAnswerOptionList);

                    // The notification counts updated questions, not options, and is shown only
                    // while the app is in the foreground.
                    if (aDoDisplayNotificationToUser && !Utility.CheckIsAppBackgrounded())
                    {
                        string _questionUpdatedString = "";
                        if (_updatedUserQuestionLocalIDHashSet.Count > 1)
                        {
                            _questionUpdatedString = string.Format("{0} questions updated", _updatedUserQuestionLocalIDHashSet.Count);
                        }
                        else
                        {
                            _questionUpdatedString = string.Format("{0} question updated", _updatedUserQuestionLocalIDHashSet.Count);
                        }

                        AppNotificationManager.ShowInAppNotificationMessage(_questionUpdatedString, aDismissAfter: 5);
                    }
                }

                //  Update the user exam progress.
                if (_updatedUserExamIDList.Count > 0)
                {
                    // get associated user exam
                    List<UserExam> _userExamList = UserExam.GetUserExamsByUserExamIDs(_updatedUserExamIDList);

                    // update each exam progress
                    foreach (UserExam _userExam in _userExamList)
                    {
                        // Saving is deferred so the exams are written together in one SaveAll.
                        _userExam.UpdateUserExamProgress(false);
                    }

                    UserExam.SaveAll(_userExamList);


                    // get the user exam quiz, if there is any, update the progress as well
                    List<UserExamQuiz> _userExamQuizList = UserExamQuiz.GetUserExamQuizzesByUserExamIDList(_updatedUserExamIDList);
                    foreach (UserExamQuiz _temp in _userExamQuizList)
                    {
                        _temp.UpdateUserQuizProgress(false);
                    }

                    UserExamQuiz.SaveAll(_userExamQuizList);
                }

                return true;
			});

			return isSuccessSync;
        }

        /// <summary>
        /// Syncs the user evaluation response from server.
        /// </summary>
        /// <returns><c>true</c>, if user evaluation response from server was synced, <c>false</c> otherwise.</returns>
        /// <param name="aExam">A exam.</param>
        /// <param name="aUser">A user.</param>
		static async Task<bool> SyncUserEvaluationResponseFromServer(Exam aExam, User aUser)
		{
			var isSuccessSync = await WrapSyncTryCatch("SyncUserEvaluationResponseFromServer", async () =>
			{
                AppLogger.Info("Getting the exam evaluation response from server");
                // The request is keyed by server IDs, so a user not yet on the server cannot be
                // queried.
                if (!aUser.MainSystemID.HasValue)
                {
                    AppLogger.Warn("Unable to sync evaluation response for user with no main system id");
                    return false;
                }

                string _evaluationResponseJson = "";

                // get the mode and store the response locally and then call the ui to show it.
                try
                {
                    _evaluationResponseJson = await WebserviceHelper.GetUserExamEvaluationResponse(aUser.MainSystemID.Value, aExam.MainSystemID);
                }
                catch (HttpClientExtension.HttpStatusCodeException _exception)
                {
                    HandleWebException(_exception, "SyncUserEvaluationResponseFromServer");
                    return false;
                }
                catch (WebException _exception)
                {
                    // Transport failures are logged with both server IDs and reported as a failed
                    // sync.
                    AppLogger.Warn(String.Format("Failed getting user exam evaluation response for Activity with MainSystemID {0} and User MainSystemID {1}, error detail: {2}", aExam.MainSystemID, aUser.MainSystemID, _exception.ToString()));
                    return false;
                }


                // process the email to create the response text. then, save the evaluation response to the be available all the times
                if (!String.IsNullOrEmpty(_evaluationResponseJson))
                {
                    ProcessUserEvaluationResponse(_evaluationResponseJson, aExam, null, aUser);
                }
                return true;
			});

			return isSuccessSync;
        }
	}
}
