/*
 * Pulls the server's copy of user progress for one kiosk program event and merges it into the
 * local tables in parent-to-child order: learning activities, asset view history, exams,
 * questions, then answer options. Each stage translates server IDs to local ones through maps
 * built from the rows saved by the stage before, so a child whose parent has no local row with
 * that server ID is skipped. Local rows that still wait to be uploaded win over the server copy,
 * and most kinds of skip keep the stored sync version from advancing, so the next run asks for the
 * same data again. After merging, rows the server no longer lists are deleted, either from
 * explicit delta ID lists or, for a full response, by dropping every row that was not received.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec {
    public static partial class SyncManager {
        #region SyncKioskModeModifiedUserActivity
        /// <summary>
        /// The returned bool is whatever WrapSyncTryCatch hands back for the lambda below; the
        /// lambda itself returns false only when the response cannot be parsed as JSON and true
        /// after all stages ran.
        /// </summary>
        private static async Task<bool> SyncKioskModeModifiedUserActivity(ProgramEvent aProgramEvent) {
            // These reads happen once, before the wrapped work starts, and the two ID lists built
            // from them filter out server rows that point at activities or exams whose content is
            // not downloaded locally.
            var allLearningActivityList = LearningActivity.GetAllLearningActivitys();
            var allExamList = Exam.GetAllExams();
            var _notDownloadedActivityIDList = allLearningActivityList.Where(x => !x.IsDownloaded).Select(x => x.LearningActivityID).ToList();
            var _notDownloadedExamIDList = allExamList.Where(x => !x.IsDownloaded).Select(x => x.ExamID).ToList();
            bool isSuccess = await WrapSyncTryCatch(nameof(SyncKioskModeModifiedUserActivity), async () => {
                AppLogger.Debug("Starting Kiosk Mode Modified User Activity Sync");
                // The request carries the event's server ID and the last accepted data version, so
                // the server can answer with changes since that version or with a full set (see
                // IsDeltaData below).
                var response = await WebserviceHelper.SyncModifiedEventUserActivity(aProgramEvent.MainSystemID, AppSession.LastEventKioskDataSyncVersion);
                JObject _responseObj;
                // A failed parse leaves every local table and both session values untouched.
                if (!(Utility.TryParseJson(nameof(SyncKioskModeModifiedUserActivity), response, out _responseObj))) {
                    return false;
                }
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Parsed Webservice Response");
                // Chooses the deletion strategy at the end: true uses the server's lists of
                // still-existing IDs, false runs the hard reset that deletes whatever this
                // response did not contain.
                bool _isDeltaData = _responseObj.Value<bool>("IsDeltaData");
                // Set by most skips below; while true, the new DataTimeStamp is not stored, so
                // skipped rows come back on the next sync.
                bool _isSyncPartiallySkipped = false;
                // Becomes the next sync version, but only if nothing was skipped.
                DateTime _dataTimeStamp = _responseObj.Value<DateTime>("DataTimeStamp");
                // Server-ID-to-local-ID maps used to check that referenced users, activities and
                // events exist locally and to rewrite foreign keys.
                var _mainSystemToUserIDMap = User.GetMainSystemIDToUserIDMap();
                var _mainSystemToActivityIDMap = LearningActivity.GetMainSystemIDToLearningActivityIDMap();
                var _mainSystemToProgramEventIDMap = ProgramEvent.GetMainSystemIDToProgramEventIDMap();
                // Server user exam IDs whose questions changed in this run; their progress is
                // recomputed after all deletions.
                List<int> _modifiedQuestionUserExamMainSystemIDList = new List<int>();
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing User Learning Activity");
                // Holds the user activity table while the local list is read, merged and saved, so
                // a concurrent change cannot be lost between the read and SaveAll. The finally
                // below releases it also when anything throws.
                List<UserLearningActivity> _localEventUserActivityList;
                // Server IDs of activities that passed the filter; the hard reset keeps local rows
                // whose MainSystemID is listed here.
                List<int> _remoteUserActivityIDList = new List<int>();
                await AcquireTableMutex(TableSyncType.UserActivity);
                try {
                // Only this event's activities are loaded; the same list is merged, saved, used
                // for the user activity map and later searched for rows to delete.
                _localEventUserActivityList = UserLearningActivity.GetUserLearningActivitysByProgramEventID(aProgramEvent.ProgramEventID);
                if (_responseObj["UserActivityList"] != null && ((JArray)_responseObj["UserActivityList"]).Count() > 0) {
                    var _userActivityArray = (JArray)_responseObj["UserActivityList"];
                    foreach (JObject _userActivityObj in _userActivityArray) {
                        int _remoteUserActivityID = _userActivityObj.Value<int>("UserLearningActivityID");
                        int _remoteUserID = _userActivityObj.Value<int>("UserID");
                        int _remoteActivityID = _userActivityObj.Value<int>("LearningActivityID");
                        // Do not sync activity records that related to Users and LearningActivity in DB
                        if (!_mainSystemToUserIDMap.ContainsKey(_remoteUserID) ||
                            !_mainSystemToActivityIDMap.ContainsKey(_remoteActivityID) ||
                            _notDownloadedActivityIDList.Contains(_mainSystemToActivityIDMap[_remoteActivityID])) {
                            // The server record references a user or activity the device does not
                            // have, or one whose content is not downloaded.
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        // Added before the duplicate and pending-upload checks, so rows skipped by
                        // those checks are still listed and survive a hard reset; rows rejected
                        // just above are not listed.
                        _remoteUserActivityIDList.Add(_remoteUserActivityID);
                        // Existing rows are matched by the server ID stored in MainSystemID.
                        var _targetUserActivity = _localEventUserActivityList.Where(x=>x.MainSystemID == _remoteUserActivityID).FirstOrDefault();
                        if(_targetUserActivity == null) {
                            // A local row for the same user and activity without a MainSystemID
                            // was created on the device and not yet uploaded; adding the server
                            // row would make a second record for the pair, so it is skipped and
                            // the version held back until the upload gives the local row its
                            // server ID.
                            var _newlyCreatedUserActivity = _localEventUserActivityList.Where(x=>x.UserID == _mainSystemToUserIDMap[_remoteUserID] && x.LearningActivityID == _mainSystemToActivityIDMap[_remoteActivityID] && !x.MainSystemID.HasValue).FirstOrDefault();
                            if(_newlyCreatedUserActivity != null) {
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                            // The new row is appended to the list so the SaveAll below writes it
                            // with the rest.
                            _targetUserActivity = new UserLearningActivity();
                            _localEventUserActivityList.Add(_targetUserActivity);
                            AppLogger.Debug($"[KioskMode] New User activity record with MainUserActivityID [{_remoteUserActivityID}], MainUserID [{_remoteUserID}], MainActivityID [{_remoteActivityID}]");
                        } else {
                            // DoSync or the thread-safe marker means local edits are waiting to be
                            // uploaded, so the server copy must not overwrite them.
                            if(_targetUserActivity.DoSync || ThreadSafeSyncMarker.UserActivity.CheckRequireSync(_targetUserActivity.UserLearningActivityID)) {
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                        }
                        // The maps let the entity translate the server's user, activity and event
                        // IDs into local ones while copying the JSON fields.
                        _targetUserActivity.UpdateDataFromJSONString(_userActivityObj.ToString(), _mainSystemToUserIDMap, _mainSystemToActivityIDMap, _mainSystemToProgramEventIDMap);
                        _targetUserActivity.IsDownloaded = true;
                    }
                    // The whole event list is saved, unchanged rows included, while the table
                    // mutex is still held.
                    UserLearningActivity.SaveAll(_localEventUserActivityList);
                }
                } finally {
                    ReleaseTableMutex(TableSyncType.UserActivity);
                }
                // This is needed so we can map the learning activity asset view history mainsystemuseractivityid record to the local one
                Dictionary<int, int> _mainSystemToUserActivityIDMap = _localEventUserActivityList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserLearningActivityID);
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing View History");
                if (_responseObj["LearningActivityAssetViewHistoryList"] != null && ((JArray)_responseObj["LearningActivityAssetViewHistoryList"]).Count() > 0) {
                    // View history is loaded for all events, not only this one, because rows are
                    // matched by local activity and asset IDs.
                    var localLearningActivityAssetViewHistoryList = LearningActivityAssetViewHistory.GetAllLearningActivityAssetViewHistorys();
                    var _mainSystemToActivityAssetIDMap = LearningActivityAsset.GetMainSystemIDToLearningActivityAssetIDMap();
                    var _learningActivityAssetViewHistoryArray = (JArray)_responseObj["LearningActivityAssetViewHistoryList"];
                    foreach (JObject _learningActivityAssetViewHistoryObj in _learningActivityAssetViewHistoryArray) {
                        int _remoteUserActivityID = _learningActivityAssetViewHistoryObj.Value<int>("UserLearningActivityID");
                        int _remoteAssetID = _learningActivityAssetViewHistoryObj.Value<int>("LearningActivityAssetID");
                        // Do not sync activity view history records that related to Users and LearningActivity in DB
                        if (!_mainSystemToUserActivityIDMap.ContainsKey(_remoteUserActivityID) ||
                            !_mainSystemToActivityAssetIDMap.ContainsKey(_remoteAssetID)) {
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        int _localUserActivityID = _mainSystemToUserActivityIDMap[_remoteUserActivityID];
                        int _localAssetID = _mainSystemToActivityAssetIDMap[_remoteAssetID];
                        // At most one history row per user activity and asset pair is kept: a
                        // server record with the same pair updates the existing row and replaces
                        // its MainSystemID, whatever it was.
                        var _targetAPIHistory = localLearningActivityAssetViewHistoryList.Where(x => x.UserLearningActivityID == _localUserActivityID && x.LearningActivityAssetID == _localAssetID).FirstOrDefault();
                        if (_targetAPIHistory == null) {
                            _targetAPIHistory = new LearningActivityAssetViewHistory();
                            localLearningActivityAssetViewHistoryList.Add(_targetAPIHistory);
                        }
                        // There is no pending-upload check for view history, so the server values
                        // overwrite local ones for a matched pair.
                        _targetAPIHistory.MainSystemID = _learningActivityAssetViewHistoryObj.Value<int>("LearningActivityAssetViewHistoryID");
                        _targetAPIHistory.LearningActivityAssetID = _localAssetID;
                        _targetAPIHistory.UserLearningActivityID = _localUserActivityID;
                        _targetAPIHistory.LastViewedTime = _learningActivityAssetViewHistoryObj.Value<DateTime?>("LastViewedTime");
                    }
                    // Saved without a table mutex, unlike the activity and exam tables.
                    LearningActivityAssetViewHistory.SaveAll(localLearningActivityAssetViewHistoryList);
                }
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing User Exam");
                // Same locking pattern as the activity table, with the same release if an
                // exception escapes.
                List<UserExam> _localUserExamList;
                List<int> _remoteUserExamIDList = new List<int>();
                await AcquireTableMutex(TableSyncType.UserExam);
                try {
                // Only this event's user exams are loaded; the list is merged, saved, used for the
                // user exam map, searched for deletions and used for the progress update at the
                // end.
                _localUserExamList = UserExam.GetUserExamsByProgramEventID(aProgramEvent.ProgramEventID);
                // Built from the exam list read at the start; ToDictionary throws if two exams
                // share a MainSystemID.
                Dictionary<int, int> _mainSystemToExamIDMap = allExamList.ToDictionary(x => x.MainSystemID, x => x.ExamID);
                if (_responseObj["UserExamAndProgressList"] != null && ((JArray)_responseObj["UserExamAndProgressList"]).Count() > 0) {
                    var _userExamAndProgressArray = (JArray)_responseObj["UserExamAndProgressList"];
                    foreach (JObject _userExamAndProgressObj in _userExamAndProgressArray) {
                        int _remoteUserExamID = _userExamAndProgressObj.Value<int>("UserExamMapID");
                        int _remoteUserID = _userExamAndProgressObj.Value<int>("UserID");
                        int _remoteExamID = _userExamAndProgressObj.Value<int>("ExamID");
                        // Do not sync exam records that related to Users and Exams in DB
                        if (!_mainSystemToUserIDMap.ContainsKey(_remoteUserID) || 
                            !_mainSystemToExamIDMap.ContainsKey(_remoteExamID) ||
                            _notDownloadedExamIDList.Contains(_mainSystemToExamIDMap[_remoteExamID])) {
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        int _localUserID = _mainSystemToUserIDMap[_remoteUserID];
                        int _localExamID = _mainSystemToExamIDMap[_remoteExamID];
                        var _targetUserExam = _localUserExamList.Where(x => x.MainSystemID == _remoteUserExamID).FirstOrDefault();
                        float _originalScore;
                        float _highestScore;
                        if (_targetUserExam == null) {
                            // A local exam record for the same user and exam without a server ID
                            // was made on the device and not uploaded, so the server row is held
                            // back to avoid a duplicate pair.
                            var _newlyCreatedUserExam = _localUserExamList.Where(x => x.UserID == _mainSystemToUserIDMap[_remoteUserID] && x.ExamID == _mainSystemToExamIDMap[_remoteExamID] && !x.MainSystemID.HasValue).FirstOrDefault();
                            if(_newlyCreatedUserExam != null) {
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                            _targetUserExam = new UserExam();
                            _localUserExamList.Add(_targetUserExam);
                            AppLogger.Debug($"[KioskMode] New User exam record with MainUserExamID [{_remoteUserExamID}], MainUserID [{_remoteUserID}], MainExamID [{_remoteExamID}]");
                        } else {
                            if(_targetUserExam.DoSync || ThreadSafeSyncMarker.UserExam.CheckRequireSync(_targetUserExam.UserExamID)) {
                                // Still listed, so the hard reset below keeps its unsent edits.
                                _remoteUserExamIDList.Add(_remoteUserExamID);
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                        }
                        // Fields are copied one by one instead of through
                        // UpdateDataFromJSONString; the server's IsInteractiveMode feeds
                        // IsLearningMode.
                        _targetUserExam.MainSystemID = _remoteUserExamID;
                        _targetUserExam.ExamID = _localExamID;
                        _targetUserExam.UserID = _localUserID;
                        _targetUserExam.IsSubmitted = _userExamAndProgressObj.Value<bool>("IsSubmitted");
                        _targetUserExam.SubmissionDate = _userExamAndProgressObj.Value<DateTime?>("SubmissionDate");
                        _targetUserExam.IsLearningMode = _userExamAndProgressObj.Value<bool>("IsInteractiveMode");
                        _targetUserExam.HasReadPrivacyPolicy = _userExamAndProgressObj.Value<bool>("HasReadPrivacyPolicy");
                        _targetUserExam.HasReadDisclosure = _userExamAndProgressObj.Value<bool>("HasReadDisclosure");
                        _targetUserExam.SecondsSpent = _userExamAndProgressObj.Value<int>("SecondsSpent");
                        // The row now matches the server, so it is no longer marked for upload.
                        _targetUserExam.DoSync = false;
                        _targetUserExam.IsDownloaded = true;
                        // A negative score from the server means no score and is stored as null;
                        // any other value is divided by 100, so 85 becomes 0.85.
                        _originalScore = _userExamAndProgressObj.Value<float>("OriginalScore");
                        if(_originalScore < 0) {
                            _targetUserExam.OriginalScore = null;
                        } else {
                            _targetUserExam.OriginalScore = _originalScore / 100;
                        }
                        // Same rule as the original score: -1 gives null, 100 gives 1.0.
                        _highestScore = _userExamAndProgressObj.Value<float>("HighestScore");
                        if(_highestScore < 0) {
                            _targetUserExam.HighestScore = null;
                        } else {
                            _targetUserExam.HighestScore = _highestScore / 100;
                        }
                        _targetUserExam.AnsweredQuestionCount = _userExamAndProgressObj.Value<int>("AnsweredQuestionCount");
                        _targetUserExam.TotalQuestionCount = _userExamAndProgressObj.Value<int>("TotalQuestionCount");
                        _targetUserExam.UserExamCreditDescription = _userExamAndProgressObj.Value<string>("UserExamCreditDescription");
                        // Added once the row is applied; exams skipped for local edits are added
                        // in their skip above, so the hard reset below does not delete them.
                        _remoteUserExamIDList.Add(_remoteUserExamID);
                    }
                    // Saved while the exam table mutex is held.
                    UserExam.SaveAll(_localUserExamList);
                }
                } finally {
                    ReleaseTableMutex(TableSyncType.UserExam);
                }
                // This is needed so we can map the user question mainsystemuserexamid record to the local one
                Dictionary<int, int> _mainSystemToUserExamIDMap = _localUserExamList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserExamID);
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing User Question");
                // All user questions are loaded, since they are matched by server ID and by local
                // user exam and question IDs rather than by event.
                var localUserQuestionList = UserQuestion.GetAllUserQuestions();
                Dictionary<int, int> _mainSystemToQuestionIDMap = Question.GetMainSystemIDToQuestionIDMap();
                if (_responseObj["UserQuestionList"] != null && ((JArray)_responseObj["UserQuestionList"]).Count() > 0) {
                    var _userQuestionArray = (JArray)_responseObj["UserQuestionList"];
                    foreach (JObject _userQuestionObj in _userQuestionArray) {
                        int _remoteUserQuestionID = _userQuestionObj.Value<int>("UserQuestionID");
                        int _remoteUserExamID = _userQuestionObj.Value<int>("UserExamMapID");
                        int _remoteQuestionID = _userQuestionObj.Value<int>("QuestionID");
                        // Do not sync question records that related to User Exams and Questions in DB
                        if (!_mainSystemToUserExamIDMap.ContainsKey(_remoteUserExamID) ||
                            !_mainSystemToQuestionIDMap.ContainsKey(_remoteQuestionID)) {
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        int _localUserExamID = _mainSystemToUserExamIDMap[_remoteUserExamID];
                        int _localQuestionID = _mainSystemToQuestionIDMap[_remoteQuestionID];
                        var _targetUserQuestion = localUserQuestionList.Where(x => x.MainSystemID == _remoteUserQuestionID).FirstOrDefault();
                        if(_targetUserQuestion == null) {
                            // A question row already made on the device for this exam and
                            // question, without a server ID, blocks the server row to avoid
                            // duplicating the pair.
                            var _newlyCreatedUserQuestion = localUserQuestionList.Where(x=>x.UserExamID == _localUserExamID && x.QuestionID == _localQuestionID && !x.MainSystemID.HasValue).FirstOrDefault();
                            if(_newlyCreatedUserQuestion != null) {
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                            _targetUserQuestion = new UserQuestion();
                            localUserQuestionList.Add(_targetUserQuestion);
                        } else {
                            // A question with pending local edits keeps its local state.
                            if(_targetUserQuestion.DoSync || ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(_targetUserQuestion.UserQuestionID)) {
                                continue;
                            }
                        }
                        // The maps translate the server's question and user exam IDs into local
                        // ones.
                        _targetUserQuestion.UpdateDataFromJSONString(_userQuestionObj.ToString(), _mainSystemToQuestionIDMap, _mainSystemToUserExamIDMap);
                        // Each parent exam is listed once, however many of its questions changed,
                        // so its progress is recomputed once.
                        if(!_modifiedQuestionUserExamMainSystemIDList.Contains(_remoteUserExamID)) {
                            _modifiedQuestionUserExamMainSystemIDList.Add(_remoteUserExamID);
                        }
                    }
                    UserQuestion.SaveAll(localUserQuestionList);
                }
                // Built after the question save, so rows created just above are included when they
                // have a MainSystemID; ToDictionary throws on a repeated MainSystemID.
                Dictionary<int, int> _mainSystemToUserQuestionIDMap = localUserQuestionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserQuestionID);
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing User Answer Option");
                // Local IDs of questions still waiting to be uploaded, taken after the question
                // merge; their answer options are left as they are on the device.
                List<int> doSyncUserQuestionIDList = localUserQuestionList.Where(x=>x.DoSync).Select(x=>x.UserQuestionID).ToList();
                var localUserAnswerOptionList = UserAnswerOption.GetAllUserAnswerOptions();
                Dictionary<int, int> _mainSystemToAnswerOptionIDMap = AnswerOption.GetMainSystemIDToAnswerOptionIDMap();
                if (_responseObj["UserAnswerOptionList"] != null && ((JArray)_responseObj["UserAnswerOptionList"]).Count() > 0) {
                    var _userAnswerOptionArray = (JArray)_responseObj["UserAnswerOptionList"];
                    foreach (JObject _userAnswerOptionObj in _userAnswerOptionArray) {
                        int _remoteUserAnswerOptionID = _userAnswerOptionObj.Value<int>("UserAnswerOptionID");
                        int _remoteUserQuestionID = _userAnswerOptionObj.Value<int>("UserQuestionID");
                        int _remoteAnswerOptionD = _userAnswerOptionObj.Value<int>("AnswerOptionID");
                        // Do not sync answer option records that related to User Questions and Answer Options in DB
                        if (!_mainSystemToAnswerOptionIDMap.ContainsKey(_remoteAnswerOptionD) ||
                            !_mainSystemToUserQuestionIDMap.ContainsKey(_remoteUserQuestionID)) {
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        int _localUserQuestionID = _mainSystemToUserQuestionIDMap[_remoteUserQuestionID];
                        int _localAnswerOptionID = _mainSystemToAnswerOptionIDMap[_remoteAnswerOptionD];
                        // Answer options of a question with pending local edits, by DoSync or by
                        // the thread-safe marker, are not touched so the device's answers are not
                        // overwritten before upload.
                        if (doSyncUserQuestionIDList.Contains(_localUserQuestionID) || ThreadSafeSyncMarker.UserQuestion.CheckRequireSync(_localUserQuestionID)) {
                            _isSyncPartiallySkipped = true;
                            continue;
                        }
                        var _targetUserAnswerOption = localUserAnswerOptionList.Where(x => x.MainSystemID == _remoteUserAnswerOptionID).FirstOrDefault();
                        if (_targetUserAnswerOption == null) {
                            // An answer option made on the device for this question and option,
                            // without a server ID, blocks the server row to avoid a duplicate.
                            var _newlyCreatedUserAnswerOption = localUserAnswerOptionList.Where(x=>x.UserQuestionID == _localUserQuestionID && x.AnswerOptionID == _localAnswerOptionID && !x.MainSystemID.HasValue).FirstOrDefault();
                            if(_newlyCreatedUserAnswerOption != null) {
                                _isSyncPartiallySkipped = true;
                                continue;
                            }
                            _targetUserAnswerOption = new UserAnswerOption();
                            localUserAnswerOptionList.Add(_targetUserAnswerOption);
                        }
                        // Rows matched by server ID are overwritten; the only guard for them is
                        // the question-level check above.
                        _targetUserAnswerOption.UpdateDataFromJSONString(_userAnswerOptionObj.ToString(), _mainSystemToUserQuestionIDMap, _mainSystemToAnswerOptionIDMap);
                    }
                    UserAnswerOption.SaveAll(localUserAnswerOptionList);
                }
                Utility.WriteToConsole("SyncKioskModeModifiedUserActivity - Processing Delta Data deletion");
                // With delta data, each table is trimmed to the server's list of IDs that still
                // exist; a missing list key means no deletions for that table.
                if(_isDeltaData) {
                    // Check Learning Activity Data that has to be deleted
                    if(_responseObj["DeltaAvailableUserActivityIDList"] != null) {
                        // Example: the server lists [5, 7] and local rows carry MainSystemIDs 5, 6
                        // and 7, so only the row with 6 is deleted; rows without a MainSystemID
                        // are never picked.
                        List<int> _remoteAvailableUserActivityIDList = JsonConvert.DeserializeObject<List<int>>(_responseObj["DeltaAvailableUserActivityIDList"].ToString());
                        List<string> _sqlStatementList = new List<string>();
                        var _expiredUserLearningActivityList = _localEventUserActivityList.Where(x => x.MainSystemID.HasValue && !_remoteAvailableUserActivityIDList.Contains(x.MainSystemID.Value)).ToList();
                        foreach(var _expiredUserLearningActivity in _expiredUserLearningActivityList) {
                            // The row is also taken out of the in-memory list, and its cascade
                            // statements delete it and its dependent rows.
                            _localEventUserActivityList.Remove(_expiredUserLearningActivity);
                            _sqlStatementList.AddRange(_expiredUserLearningActivity.GetCascadeDeleteSql());
                        }
                        if(_sqlStatementList.Count > 0) {
                            // All statements for the table are sent in one call, and no table
                            // mutex is held here.
                            SQL.Execute(_sqlStatementList);
                            AppLogger.Debug($"[Kiosk] Deleted user learning activities with the following MainSystemIDs [{string.Join(",", _expiredUserLearningActivityList.Where(x => x.MainSystemID.HasValue).Select(x => x.MainSystemID.Value))}]");
                        }
                    }
                    if(_responseObj["DeltaAvailableUserExamIDList"] != null) {
                        List<int> _remoteAvailableUserExamIDList = JsonConvert.DeserializeObject<List<int>>(_responseObj["DeltaAvailableUserExamIDList"].ToString());
                        List<string> _sqlStatementList = new List<string>();
                        // Same rule as the activity list: local exams with a MainSystemID the
                        // server no longer lists are deleted with their dependent rows.
                        var _expiredUserExamList = _localUserExamList.Where(x => x.MainSystemID.HasValue && !_remoteAvailableUserExamIDList.Contains(x.MainSystemID.Value)).ToList();
                        foreach (var _expiredUserExam in _expiredUserExamList) {
                            _localUserExamList.Remove(_expiredUserExam);
                            _sqlStatementList.AddRange(_expiredUserExam.GetCascadeDeleteSql());
                        }
                        if (_sqlStatementList.Count > 0) {
                            SQL.Execute(_sqlStatementList);
                            AppLogger.Debug($"[Kiosk] Deleted user exams with the following MainSystemIDs [{string.Join(",",_expiredUserExamList.Where(x=>x.MainSystemID.HasValue).Select(x=>x.MainSystemID.Value))}]");
                        }
                    }
                } else {
                    // Hard Reset
                    List<string> _sqlStatementList = new List<string>();
                    // Hard reset: every local exam and activity of this event with a MainSystemID
                    // not received in this response is deleted; exams and activities skipped for
                    // pending local edits were added to the received lists, so they stay.
                    var _expiredUserExamList = _localUserExamList.Where(x => x.MainSystemID.HasValue && !_remoteUserExamIDList.Contains(x.MainSystemID.Value)).ToList();
                    foreach (var _expiredUserExam in _expiredUserExamList) {
                        _sqlStatementList.AddRange(_expiredUserExam.GetCascadeDeleteSql());
                    }
                    var _expiredUserLearningActivityList = _localEventUserActivityList.Where(x => x.MainSystemID.HasValue && !_remoteUserActivityIDList.Contains(x.MainSystemID.Value)).ToList();
                    foreach (var _expiredUserLearningActivity in _expiredUserLearningActivityList) {
                        _sqlStatementList.AddRange(_expiredUserLearningActivity.GetCascadeDeleteSql());
                    }
                    // Exam and activity deletions run together in one call, exams first; with
                    // nothing to delete, SQL is not called.
                    if (_sqlStatementList.Count > 0) {
                        SQL.Execute(_sqlStatementList);
                    }
                }
                // Exams whose questions changed get their progress recomputed from the merged
                // questions and only those exams are saved.
                if(_modifiedQuestionUserExamMainSystemIDList.Count > 0) {
                    List<UserExam> _modifiedUserExamList = new List<UserExam>();
                    foreach(int _userExamMainID in _modifiedQuestionUserExamMainSystemIDList) {
                        UserExam _userExamToUpdate = _localUserExamList.Where(x=>x.MainSystemID == _userExamMainID).FirstOrDefault();
                        _userExamToUpdate.UpdateUserExamProgress(false);
                        _modifiedUserExamList.Add(_userExamToUpdate);
                    }
                    UserExam.SaveAll(_modifiedUserExamList);
                }
                // When any row was held back, the old version stays, so the next request asks
                // again from the same point and receives the skipped rows once more.
                if(!_isSyncPartiallySkipped) {
                    AppSession.LastEventKioskDataSyncVersion = _dataTimeStamp;
                } else {
                    AppLogger.Info($"Kiosk User Activity Data is partially synced because some data have been modified/not yet existed in the local file, last data sync version not updated");
                }
                // The last sync date is set in UTC on every run that gets this far, whether or not
                // the version advanced.
                AppSession.LastEventKioskDataSyncDate = DateTime.UtcNow;
                AppLogger.Debug("Finished Kiosk Mode Modified User Activity Sync");
                return true;
            });
            return isSuccess;
        }
        #endregion
    }
}
