/*
 * Sends learning progress recorded on the device to the main system in two passes.
 * PushLocalGeneratedUserActivityData sends activity rows that have no MainSystemID yet, together
 * with evaluation responses for completed activities. It translates every local foreign key to its
 * main-system ID, posts the batch, writes the returned records back into the local rows, then
 * deletes the responses it sent. PushUserLearningActivityData sends updates for activity, module
 * and section rows already known to the server that are flagged DoSync, then clears that flag. In
 * both, each row's ThreadSafeSyncMarker mark is removed before the request is built and checked
 * again after the reply, so a row marked again during the push keeps its local changes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public static partial class SyncManager
    {
        #region Sync Calls
        /// <summary>
        /// Returns true when there is nothing to send or when the reply has been applied, and false
        /// when the reply is not a JSON array; the body runs inside WrapSyncTryCatch under the
        /// given name.
        /// </summary>
        private static async Task<bool> PushLocalGeneratedUserActivityData()
        {
            return await WrapSyncTryCatch("PushLocalGeneratedUserActivityData",
                async () =>
                {
                    #region Prepare Locally Generated Data
                    // A null MainSystemID marks an activity row that was created on the device and
                    // has no server record yet; only these rows are sent by this method.
                    var _localGeneratedUserActivityList = UserLearningActivity.GetUserLearningActivitysBySQL("SELECT * FROM tblUserLearningActivity WHERE MainSystemID IS NULL");

                    if (_localGeneratedUserActivityList.Count == 0)
                    {
                        return true;
                    }

                    var _localGeneratedUserActivitySubmissionData = new List<WebserviceHelper.LocalGeneratedUserActivityPostData>();
                    // These maps turn local primary keys into main-system IDs, since the request
                    // must carry only the server's IDs; their reversed copies are used later to
                    // read the reply.
                    var _localUserIDToMainSystemID = User.GetUserIDToMainSystemIDMap();
                    var _localActivityIDToMainSystemID = LearningActivity.GetLearningActivityIDToMainSystemIDMap();
                    var _localProgramEventIDToMainSystemID = ProgramEvent.GetProgramEventIDToMainSystemIDMap();

                    // Per-activity question counts let the loop skip loading evaluation responses
                    // for activities that have no evaluation questions.
                    var _activityIDToEvaluationQuestionCount = EvaluationQuestion.GetLearningActivityIDToEvaluationQuestionCountMap();
                    var _evalutaionQuestionIDToMainID = EvaluationQuestion.GetEvaluationQuestionIDToMainSystemIDMap();
                    var _evaluationAnswerOptionIDToMainID = EvaluationAnswerOption.GetEvaluationAnswerOptionIDToMainSystemIDMap();

                    // Collects the local IDs of every evaluation response put into the request, so
                    // they can be deleted after the server's reply has been parsed and applied.
                    var _pushedEvalResponseIDList = new List<int>();

                    AppLogger.Debug(string.Format("Pushing {0} locally generated user learning activity", _localGeneratedUserActivityList.Count));
                    #endregion

                    #region Build Request
                    foreach (var _localActivity in _localGeneratedUserActivityList)
                    {
                        // The mark is cleared before the row is read, so that any local change
                        // made while the request is in flight marks it again; the check after the
                        // reply relies on this to avoid overwriting newer local data.
                        ThreadSafeSyncMarker.UserActivity.RemoveRequireSync(_localActivity.UserLearningActivityID);

                        var _userActivitySubmissionData = new WebserviceHelper.LocalGeneratedUserActivityPostData();

                        #region Fill In IDs
                        _userActivitySubmissionData.LearningActivityID = _localActivityIDToMainSystemID[_localActivity.LearningActivityID];

                        // ProgramEventID is optional on a local activity; when it is null the post
                        // data's ProgramEventID is left unset instead of being looked up.
                        if (_localActivity.ProgramEventID != null)
                        {
                            _userActivitySubmissionData.ProgramEventID = _localProgramEventIDToMainSystemID[(int)(_localActivity.ProgramEventID)];
                        }

                        _userActivitySubmissionData.UserID = _localUserIDToMainSystemID[_localActivity.UserID];
                        #endregion

                        #region Fill In Mobile Gen data
                        _userActivitySubmissionData.MobileGeneratedData = new WebserviceHelper.SyncUserActivityAndModuleData.UserActivitySyncData();

                        // The local UserLearningActivityID travels inside the mobile-generated
                        // block; the reply is matched back to local rows by main user and activity
                        // IDs, not by this value.
                        _userActivitySubmissionData.MobileGeneratedData.UserLearningActivityID = _localActivity.UserLearningActivityID;
                        _userActivitySubmissionData.MobileGeneratedData.ActivityStartTime = _localActivity.ActivityStartTime;
                        _userActivitySubmissionData.MobileGeneratedData.PreExamStartTime = _localActivity.PreExamStartTime;
                        _userActivitySubmissionData.MobileGeneratedData.PreExamCompletionTime = _localActivity.PreExamCompletionTime;
                        _userActivitySubmissionData.MobileGeneratedData.LearningStartTime = _localActivity.LearningStartTime;
                        _userActivitySubmissionData.MobileGeneratedData.LearningCompletionTime = _localActivity.LearningCompletionTime;
                        _userActivitySubmissionData.MobileGeneratedData.PostExamStartTime = _localActivity.PostExamStartTime;
                        _userActivitySubmissionData.MobileGeneratedData.PostExamCompletionTime = _localActivity.PostExamCompletionTime;
                        _userActivitySubmissionData.MobileGeneratedData.ActivityCompletionTime = _localActivity.ActivityCompletionTime;
                        _userActivitySubmissionData.MobileGeneratedData.ActivityLastVisitedTime = _localActivity.ActivityLastVisitedTime;
                        #endregion

                        #region Fill in evluation
                        // Responses are sent only when both hold: the activity is completed and
                        // its learning activity has at least one evaluation question. For example,
                        // a completed activity whose count is 0 sends no responses.
                        if (_localActivity.IsActivityCompleted && _activityIDToEvaluationQuestionCount[_localActivity.LearningActivityID] > 0)
                        {
                            var _localActivityEvaluation = EvaluationResponse.GetUserActivityEvaluationResponses(_localActivity);
                            foreach (var _localResponse in _localActivityEvaluation)
                            {
                                var _postResponseData = new WebserviceHelper.EvaluationSubmissionPostData.EvaluationResponseData();

                                _postResponseData.EvaluationQuestionID = _evalutaionQuestionIDToMainID[_localResponse.EvaluationQuestionID];

                                // A null local answer option is passed through as null rather than
                                // looked up, so the response still carries its UserTextResponse
                                // and AnsweredDate.
                                if (_localResponse.EvaluationAnswerOptionID != null)
                                {
                                    _postResponseData.EvaluationAnswerOptionID = _evaluationAnswerOptionIDToMainID[(int)(_localResponse.EvaluationAnswerOptionID)];
                                }
                                else
                                {
                                    _postResponseData.EvaluationAnswerOptionID = null;
                                }

                                _postResponseData.UserTextResponse = _localResponse.UserTextResponse;
                                _postResponseData.AnsweredDate = _localResponse.AnsweredDate;

                                _userActivitySubmissionData.EvaluationResponseList.Add(_postResponseData);

                                // Recording the ID here, while building the request, ties each
                                // deletion later to a response that was actually included in the
                                // post.
                                _pushedEvalResponseIDList.Add(_localResponse.EvaluationResponseID);
                            }
                        }
                        #endregion

                        _localGeneratedUserActivitySubmissionData.Add(_userActivitySubmissionData);
                    }
                    #endregion

                    #region Parse response
                    // All collected activities go to the server in a single request; the reply is
                    // expected to be a JSON array of the records the server created.
                    string _responseString = await WebserviceHelper.PushLocalGeneratedUserActivities(_localGeneratedUserActivitySubmissionData);
                    JArray _responseArray;

                    // Returning here leaves every local row untouched and no responses deleted, so
                    // the rows still have a null MainSystemID and are selected again on the next
                    // run.
                    if (!Utility.TryParseJsonArray("PushLocalGeneratedUserActivityData", _responseString, out _responseArray))
                    {
                        return false;
                    }
                    #endregion

                    #region Update locally
                    // Loads every local activity so the matching below is done in memory and all
                    // changes are written back with one SaveAll call.
                    var _currentLocalUserActivity = UserLearningActivity.GetAllUserLearningActivitys();

                    // Create reverse lookup maps
                    var _mainSystemToLocalUserIDMap = _localUserIDToMainSystemID.ToDictionary(x => x.Value, x => x.Key);
                    // ToDictionary needs each main-system ID to occur only once among the map's
                    // values; two local IDs mapped to the same main ID would throw while building
                    // the reversed map.
                    var _mainActivityIDToLocalMap = _localActivityIDToMainSystemID.ToDictionary(x => x.Value, x => x.Key);
                    var _mainProgramEventIDToLocalMap = _localProgramEventIDToMainSystemID.ToDictionary(x => x.Value, x => x.Key);

                    // Each returned record is identified by its main-system UserID and
                    // LearningActivityID, which are turned back into local IDs through the
                    // reversed maps.
                    foreach (JObject _createdActivity in _responseArray)
                    {
                        int _mainUserID = _createdActivity.Value<int>("UserID");
                        int _mainActivityID = _createdActivity.Value<int>("LearningActivityID");
                        int _mainSystemUserLearningActivityID = _createdActivity.Value<int>("UserLearningActivityID");

                        var _localUserID = _mainSystemToLocalUserIDMap[_mainUserID];
                        var _localActivityID = _mainActivityIDToLocalMap[_mainActivityID];

                        // The local row is chosen by its (user, activity) pair; if several rows
                        // share that pair, FirstOrDefault takes the first one in the loaded list.
                        var _localActivityModel = _currentLocalUserActivity.Where(x => x.UserID == _localUserID && x.LearningActivityID == _localActivityID).FirstOrDefault();

                        // An unmarked row was not changed during the push, so the server's copy
                        // replaces the local fields, with IDs translated back to local ones, and
                        // DoSync is cleared because the row now matches the server.
                        if (!ThreadSafeSyncMarker.UserActivity.CheckRequireSync(_localActivityModel.UserLearningActivityID))
                        {
                            _localActivityModel.UpdateDataFromJSONString(_createdActivity.ToString(), 
                                                                            _mainSystemToLocalUserIDMap, 
                                                                            _mainActivityIDToLocalMap, 
                                                                            _mainProgramEventIDToLocalMap);
                            _localActivityModel.DoSync = false;

                            AppLogger.Debug(string.Format("Updating recently pushed UserLearningActivity data for UserID [{0}/{1}], ActivityID [{2}/{3}], UserLearningActivityID [{4}/{5}]",
                                                    _localUserID,
                                                    _mainUserID,
                                                    _localActivityID,
                                                    _mainActivityID,
                                                    _localActivityModel.UserLearningActivityID,
                                                    _mainSystemUserLearningActivityID));
                        }
                        else
                        {
                            // A row marked again during the push only receives its MainSystemID.
                            // This takes it out of the "MainSystemID IS NULL" set while keeping
                            // the user's newer fields. DoSync is not touched here, so a flagged
                            // row is picked up by PushUserLearningActivityData, which selects
                            // DoSync=1 rows that have a MainSystemID.
                            _localActivityModel.MainSystemID = _mainSystemUserLearningActivityID;

                            AppLogger.Debug(string.Format("Updating MainSystemID ONLY for UserLearningActivity accessed by user mid-push for UserID [{0}/{1}], ActivityID [{2}/{3}], UserLearningActivityID [{4}/{5}]",
                                                    _localUserID,
                                                    _mainUserID,
                                                    _localActivityID,
                                                    _mainActivityID,
                                                    _localActivityModel.UserLearningActivityID,
                                                    _mainSystemUserLearningActivityID));
                        }
                    }

                    // Every loaded activity is saved, including rows that no returned record
                    // matched.
                    UserLearningActivity.SaveAll(_currentLocalUserActivity);

                    //// Then safely execute bulk delete
                    if (_pushedEvalResponseIDList.Count > 0)
                    {
                        // The IDs are integers joined by commas, for example [5, 9, 12] becomes
                        // "IN(5,9,12)". The count check above keeps an empty list from producing
                        // "IN()", and the delete runs only after the activities have been saved.
                        SQL.ExecuteNonQuery(string.Format("DELETE FROM tblEvaluationResponse WHERE pkEvaluationResponseID IN({0})", string.Join(",", _pushedEvalResponseIDList)));
                    }
                    #endregion

                    AppLogger.Debug(string.Format("Finished pushing locally generated user learning activity"));
                    return true;
                });
        }

        /// <summary>
        /// Sends changes for rows the server already knows, which means DoSync is set and
        /// MainSystemID is present, across activities, modules and sections in one request.
        /// </summary>
        private static async Task<bool> PushUserLearningActivityData()
        {
            return await WrapSyncTryCatch("PushUserLearningActivityData",
                async () =>
                {
                    #region Prepare Data
                    var _userActivityToSyncList = UserLearningActivity.GetUserLearningActivitysBySQL("SELECT * FROM tblUserLearningActivity WHERE DoSync=1 AND MainSystemID IS NOT NULL");
                    var _userActivityModuleToSyncList = UserLearningActivityModule.GetUserLearningActivityModulesBySQL("SELECT * FROM tblUserLearningActivityModule WHERE DoSync=1 AND MainSystemID IS NOT NULL");
                    var _userActivityModuleSectionToSyncList = UserLearningActivityModuleSection.GetUserLearningActivityModuleSectionsBySQL("SELECT * FROM tblUserLearningActivityModuleSection WHERE DoSync=1 AND MainSystemID IS NOT NULL");

                    // No request is made unless at least one of the three tables has a row to
                    // send.
                    if (_userActivityToSyncList.Count == 0
                        && _userActivityModuleToSyncList.Count == 0
                        && _userActivityModuleSectionToSyncList.Count == 0)
                    {
                        return true;
                    }

                    var _syncUserActivityData = new WebserviceHelper.SyncUserActivityAndModuleData.SyncUserActivityAndModulePostData();

                    foreach (var _localUserActivityData in _userActivityToSyncList)
                    {
                        // The mark is cleared before the row's values are copied, so an edit made
                        // while the request is in flight marks it again and keeps DoSync set after
                        // the reply.
                        ThreadSafeSyncMarker.UserActivity.RemoveRequireSync(_localUserActivityData.UserLearningActivityID);

                        var _activitySyncData = new WebserviceHelper.SyncUserActivityAndModuleData.UserActivitySyncData();
                        // The query only returns rows whose MainSystemID is not null, so this cast
                        // does not meet a null; the server record is addressed by its main-system
                        // ID, not the local one.
                        _activitySyncData.UserLearningActivityID = (int)_localUserActivityData.MainSystemID;
                        _activitySyncData.ActivityStartTime = _localUserActivityData.ActivityStartTime;
                        _activitySyncData.ActivityCompletionTime = _localUserActivityData.ActivityCompletionTime;
                        _activitySyncData.LearningStartTime = _localUserActivityData.LearningStartTime;
                        _activitySyncData.LearningCompletionTime = _localUserActivityData.LearningCompletionTime;
                        _activitySyncData.PreExamStartTime = _localUserActivityData.PreExamStartTime;
                        _activitySyncData.PreExamCompletionTime = _localUserActivityData.PreExamCompletionTime;
                        _activitySyncData.PostExamStartTime = _localUserActivityData.PostExamStartTime;
                        _activitySyncData.PostExamCompletionTime = _localUserActivityData.PostExamCompletionTime;
                        _activitySyncData.ActivityLastVisitedTime = _localUserActivityData.ActivityLastVisitedTime;

                        _syncUserActivityData.UserActivityList.Add(_activitySyncData);
                    }

                    foreach (var _localUserActivityModule in _userActivityModuleToSyncList)
                    {
                        // Modules follow the same pattern as activities: clear the mark, then send
                        // only the main-system ID and the start and completion times.
                        ThreadSafeSyncMarker.UserActivityModule.RemoveRequireSync(_localUserActivityModule.UserLearningActivityModuleID);

                        var _activityModuleSyncData = new WebserviceHelper.SyncUserActivityAndModuleData.UserActivityModuleSyncData();
                        _activityModuleSyncData.UserLearningActivityModuleID = (int)_localUserActivityModule.MainSystemID;
                        _activityModuleSyncData.StartTime = _localUserActivityModule.StartTime;
                        _activityModuleSyncData.CompletionTime = _localUserActivityModule.CompletionTime;

                        _syncUserActivityData.UserActivityModuleList.Add(_activityModuleSyncData);
                    }

                    foreach (var _localUserActivityModuleSection in _userActivityModuleSectionToSyncList)
                    {
                        // Sections are handled the same way as modules, with their own marker set
                        // and their own main-system ID.
                        ThreadSafeSyncMarker.UserActivityModuleSection.RemoveRequireSync(_localUserActivityModuleSection.UserLearningActivityModuleSectionID);

                        var _activityModuleSectionSyncData = new WebserviceHelper.SyncUserActivityAndModuleData.UserActivityModuleSectionSyncData();
                        _activityModuleSectionSyncData.UserLearningActivityModuleSectionID = (int)_localUserActivityModuleSection.MainSystemID;
                        _activityModuleSectionSyncData.StartTime = _localUserActivityModuleSection.StartTime;
                        _activityModuleSectionSyncData.CompletionTime = _localUserActivityModuleSection.CompletionTime;

                        _syncUserActivityData.UserActivityModuleSectionList.Add(_activityModuleSectionSyncData);
                    }

                    // The three counts in this log line are the sizes of the lists just built,
                    // which equal the numbers of rows selected from each table.
                    AppLogger.Debug(string.Format("Pushing {0} user learning activities, {1} modules, {2} sections to the server",
                                _syncUserActivityData.UserActivityList.Count(),
                                _syncUserActivityData.UserActivityModuleList.Count,
                                _syncUserActivityData.UserActivityModuleSectionList.Count
                                ));
                    #endregion

                    #region Push data to server
                    // Push the data to the server
                    await WebserviceHelper.PushUserLearningActivityAndModules(_syncUserActivityData);

                    // Update our sent user activity to mark them as successfully synced
                    foreach (var _localUserActivityData in _userActivityToSyncList)
                    {
                        // DoSync is cleared only when the row was not marked again after its
                        // values were copied into the request; otherwise it stays set so the next
                        // sync sends the newer values.
                        if (!ThreadSafeSyncMarker.UserActivity.CheckRequireSync(_localUserActivityData.UserLearningActivityID))
                        {
                            _localUserActivityData.DoSync = false;
                        }
                    }

                    foreach (var _localUserActivityModule in _userActivityModuleToSyncList)
                    {
                        // The module rows use the same rule, checked against the module marker set
                        // with the local module ID.
                        if (!ThreadSafeSyncMarker.UserActivityModule.CheckRequireSync(_localUserActivityModule.UserLearningActivityModuleID))
                        {
                            _localUserActivityModule.DoSync = false;
                        }
                    }

                    foreach (var _localUserActivityModuleSection in _userActivityModuleSectionToSyncList)
                    {
                        // The section rows use the same rule, checked against the section marker
                        // set with the local section ID.
                        if (!ThreadSafeSyncMarker.UserActivityModuleSection.CheckRequireSync(_localUserActivityModuleSection.UserLearningActivityModuleSectionID))
                        {
                            _localUserActivityModuleSection.DoSync = false;
                        }
                    }

                    // Only rows marked synced are saved, so rows whose DoSync stays true keep
                    // the user's newer local state.
                    UserLearningActivity.SaveAll(_userActivityToSyncList.Where(x => !x.DoSync).ToList());
                    // Module and section lists are filtered and saved in the same way as the
                    // activities above.
                    UserLearningActivityModule.SaveAll(_userActivityModuleToSyncList.Where(x => !x.DoSync).ToList());
                    UserLearningActivityModuleSection.SaveAll(_userActivityModuleSectionToSyncList.Where(x => !x.DoSync).ToList());

                    // True is returned once all three saves have run; rows left with DoSync set
                    // are picked up again by the next call.
                    return true;
                    #endregion
                });
        }
        #endregion
    }
}
