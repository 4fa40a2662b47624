/*
 * Pulls one user's learning data from the web service and reconciles it with the local store. Each
 * sync method runs its work inside WrapSyncTryCatch under a label, gets a JSON string from
 * WebserviceHelper, and parses it. It then creates, updates or deletes local rows, matching them
 * to server records through their MainSystemID. Server IDs are turned into local keys through
 * MainSystemID-to-local-ID maps. Local catalog or activity rows flagged DoSync are not
 * overwritten, and the single-activity download writes while holding the UserActivity table mutex.
 * ProcessUserData is synchronous and upserts one server user object into a local User.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using System.Threading.Tasks;

namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Sends the MainSystemIDs of all local users to the server, which returns the user, user
        /// learning activity and user exam IDs it still holds. Local rows whose MainSystemID is
        /// missing from those lists are cascade-deleted. The result is false only when the response
        /// cannot be parsed as JSON. An empty response skips every deletion and still yields true.
        /// </summary>
        private static async Task<bool> SyncLocalDataServerIntegrity()
        {
            bool _isSyncSuccessfull = await WrapSyncTryCatch(
                "SyncLocalDataServerIntegrity",
                async () =>
                {
                    AppLogger.Debug("Syncing Local Data Server Integrity");
                    string _responseString = "";

                    List<User> _allUserList = User.GetAllUsers();
                    // Only users that carry a MainSystemID are sent. For example, users with
                    // MainSystemIDs 5, null and 9 produce the list [5, 9].
                    List<int> _mainSystemIDList = _allUserList.Where(x => x.MainSystemID.HasValue).Select(x => x.MainSystemID.Value).ToList();

                    _responseString = await WebserviceHelper.GetLocalDataServerIntegrityRecords(_mainSystemIDList);

                    // A null or empty response skips the reconciliation block and falls through to
                    // return true, so nothing is deleted.
                    if(!string.IsNullOrEmpty(_responseString))
                    {
                        JObject _integrityResult;
                        if(!Utility.TryParseJson("SyncLocalDataServerIntegrity", _responseString, out _integrityResult)) { return false; }

                        JArray _userIDJsonList = (JArray)_integrityResult["UserIDList"];
                        // The set gives a constant-time lookup for each local row checked on the
                        // next line.
                        HashSet<int> _remoteUserIDSet = new HashSet<int>(_userIDJsonList.Select(x => x.Value<int>()));
                        // Rows without a MainSystemID are never selected. For example, if the
                        // server returns [5] for local users 5, 9 and null, only user 9 is
                        // deleted.
                        List<User> _usersToDelete = _allUserList.Where(x => x.MainSystemID.HasValue && !_remoteUserIDSet.Contains(x.MainSystemID.Value)).ToList();

                        foreach (User _toDeleteUser in _usersToDelete)
                        {
                            _toDeleteUser.CascadeDelete();
                        }

                        // Each of the three sections is read by indexer and cast. If a key is
                        // absent, the cast yields null and the following Select throws.
                        JArray _userActivityIDJsonList = (JArray)_integrityResult["UserLearningActivityIDList"];
                        HashSet<int> _remoteUserActivityIDSet = new HashSet<int>(_userActivityIDJsonList.Select(x => x.Value<int>()));

                        // The activity list is read after the user deletions above have run, so it
                        // reflects whatever those cascades left in the store.
                        List<UserLearningActivity> _allUserActivitys = UserLearningActivity.GetAllUserLearningActivitys();
                        List<UserLearningActivity> _userActivitiesToDelete = _allUserActivitys.Where(x => x.MainSystemID.HasValue && !_remoteUserActivityIDSet.Contains(x.MainSystemID.Value)).ToList();

                        foreach (UserLearningActivity aActivityToDelete in _userActivitiesToDelete)
                        {
                            aActivityToDelete.CascadeDelete();
                            // The download manager's cache entry is cleared for the deleted row,
                            // using that row's local UserID and LearningActivityID.
                            UserActivityDownloadManager.RemoveManagerCache(aActivityToDelete.UserID, aActivityToDelete.LearningActivityID);
                        }

                        JArray _userExamIDJsonList = (JArray)_integrityResult["UserExamIDList"];
                        HashSet<int> _remoteUserExamIDSet = new HashSet<int>(_userExamIDJsonList.Select(x => x.Value<int>()));
                        
                        List<UserExam>_allUserExams = UserExam.GetAllUserExams();
                        List<UserExam>_userExamsToDelete = _allUserExams.Where(x => x.MainSystemID.HasValue && !_remoteUserExamIDSet.Contains(x.MainSystemID.Value)).ToList();

                        foreach (UserExam _toDeleteUserExam in _userExamsToDelete)
                        {
                            _toDeleteUserExam.CascadeDelete();
                        }
                        // A summary is logged only when at least one row of any kind was removed.
                        if(_usersToDelete.Count > 0 || _userActivitiesToDelete.Count > 0 || _userExamsToDelete.Count > 0) {
                            AppLogger.Debug(
                                $"Deleted {_usersToDelete.Count} Users, {_userActivitiesToDelete.Count} UserActivity, " +
                                $"{_userExamsToDelete.Count} UserExams because the server record no longer exists");
                        }
                    }
                    AppLogger.Debug("Completed Local Data Server Integrity Sync");
                    return true;
                });
            return _isSyncSuccessfull;
        }

        //Download the User Learning Activity and Access from server
        private static async Task<bool> SyncUserLearningActivityCatalogAndAccessFromServer(User aUser)
        {
            // Fetches one combined payload for the user and applies its sections in order:
            // activities, live session registrations, activity access, then the catalog.
            // Activities go first because the registration step receives the activity list re-read
            // from the store after that processing.
            var _isSuccessful = await WrapSyncTryCatch(
                "SyncUserLearningActivityCatalogAndAccessFromServer",
                async () =>
                {
                    AppLogger.Debug("Syncing user learning activity, access & Catalog Data from server");
                    string _responseString = "";

                    // Precondition: aUser must have a MainSystemID. Calling .Value on an empty
                    // nullable throws, and this method does not check HasValue first.
                    _responseString = await WebserviceHelper.GetLearningActivityCatalogAndAccessByUserID(aUser.MainSystemID.Value);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        JObject _responseJson;
                        if (!Utility.TryParseJson("SyncUserLearningActivityCatalogAndAccessFromServer", _responseString, out _responseJson)) { return false; }

                        ProcessUserLearningActivitySyncData(
                            (JArray)_responseJson["UserActivityList"],
                            aUser, null);

                        List<UserLearningActivity> _userActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(aUser.UserID);
                        JArray _userLiveSessionRegList = (JArray)_responseJson["UserLiveLearningActivitySessionRegistrationList"];
                        ProcessUserLiveLearningActivitySessionRegistrationList(_userLiveSessionRegList, _userActivityList);

                        JArray _userActivityAccessList = (JArray)_responseJson["UserActivityAccessList"];
                        ProcessUserLearningActivityAccessSync(_userActivityAccessList, aUser);

                        // These maps turn server IDs into local primary keys for every activity
                        // and user stored locally, not just this user.
                        var _activityMainToLocalIDMap = LearningActivity.GetMainSystemIDToLearningActivityIDMap();
                        var _userMainToLocalIDMap = User.GetMainSystemIDToUserIDMap();

                        JArray _userActivityCatalogList = (JArray)_responseJson["UserActivityCatalogList"];

                        var _localCatalogList = UserLearningActivityCatalog.GetUserLearningActivityCatalogsByUserID(aUser.UserID);
                        // ToDictionary throws on a duplicate key, so local catalog rows must be
                        // unique per user and activity pair.
                        var _localCatalogMap = _localCatalogList.ToDictionary(x => x.UniqueUserLearningActivityCatalogPairKey, x => x);

                        HashSet<string> _remoteIDs = new HashSet<string>();
                        foreach (JObject _serverCatalogJson in _userActivityCatalogList)
                        {
                            int _remoteUserID = _serverCatalogJson.Value<int>("UserID");
                            int _remoteActivityID = _serverCatalogJson.Value<int>("LearningActivityID");

                            // A catalog entry whose activity is unknown locally is skipped
                            // entirely. Its key never enters _remoteIDs, so a local row for that
                            // pair would be removed in the delete pass.
                            if (_activityMainToLocalIDMap.ContainsKey(_remoteActivityID))
                            {
                                // Unlike the activity lookup, the user lookup is unguarded. The
                                // indexer throws KeyNotFoundException if the server's UserID has
                                // no local user.
                                int _localUserID = _userMainToLocalIDMap[_remoteUserID];
                                int _localActivityID = _activityMainToLocalIDMap[_remoteActivityID];

                                string _uniqueKey = UserLearningActivityCatalog.GenerateUniqueUserLearningActivityCatalogPairKey(_localUserID, _localActivityID);
                                // The key is recorded before the DoSync check. That way, rows
                                // skipped for pending local changes still count as present on the
                                // server and survive the delete pass.
                                _remoteIDs.Add(_uniqueKey);

                                UserLearningActivityCatalog _localCatalog;
                                if (_localCatalogMap.ContainsKey(_uniqueKey))
                                {
                                    _localCatalog = _localCatalogMap[_uniqueKey];
                                    // A row flagged DoSync keeps its local values and is not
                                    // touched by the server copy.
                                    if (_localCatalog.DoSync) { continue; }
                                }
                                else
                                {
                                    _localCatalog = new UserLearningActivityCatalog();
                                    _localCatalog.UserID = _localUserID;
                                    _localCatalog.LearningActivityID = _localActivityID;
                                    // New rows join the same list, so SaveAll persists them. Their
                                    // keys are already in _remoteIDs, so the delete pass keeps
                                    // them.
                                    _localCatalogList.Add(_localCatalog);
                                }

                                _localCatalog.IsFeatured = _serverCatalogJson.Value<bool>("IsFeatured");
                                _localCatalog.SequenceInFeatureList = _serverCatalogJson.Value<int?>("SequenceInFeatureList");
                                _localCatalog.IsFavorite = _serverCatalogJson.Value<bool>("IsFavorite");
                                _localCatalog.IsRecommended = _serverCatalogJson.Value<bool>("IsRecommended");
                                _localCatalog.CreditLabel = _serverCatalogJson.Value<string>("CreditLabel");
                                // The flag is cleared because the row now matches the server
                                // values just copied.
                                _localCatalog.DoSync = false;
                            }
                        }
                        // Saving comes before deleting, and both use the same list. For example,
                        // with local pairs A and B and server pairs A and C (C's activity known),
                        // A is updated, C is created, both are saved, then B is deleted.
                        UserLearningActivityCatalog.SaveAll(_localCatalogList);

                        // delete the rows whose user and activity pair the server no longer lists
                        foreach (var _delete in _localCatalogList.Where(x => !_remoteIDs.Contains(x.UniqueUserLearningActivityCatalogPairKey)).ToList())
                        {
                            _delete.Delete();
                        }
                    }
                    return true;
                });
            return _isSuccessful;
        }

        private static async Task<bool> SyncUserLearningActivityDataFromServer(User aUser)
        {
            bool _isSuccessful = await WrapSyncTryCatch(
                "SyncUserLearningActivityDataFromServer",
                async () =>
                {
                    // Returns false without contacting the server when the user has no
                    // MainSystemID. Otherwise the raw response string goes to the string overload
                    // of ProcessUserLearningActivitySyncData, and an empty response still yields
                    // true.
                    AppLogger.Debug("Syncing user learning activity data from server");

                    //Validate if there is main system id data
                    if (!aUser.MainSystemID.HasValue) { return false; }

                    string _responseString = "";

                    _responseString = await WebserviceHelper.GetUserLearningActivityListByUserID(aUser.MainSystemID.Value);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        ProcessUserLearningActivitySyncData(
                            _responseString,
                            aUser, null);
                    }
                    return true;
                });

            return _isSuccessful;
        }

        public static async Task<bool> SyncUserLearningActivityDataFromServer(User aUser, LearningActivity aLearningActivity)
        {
            // Downloads a single user learning activity for one user and activity pair and upserts
            // it locally. It returns false when the user has no MainSystemID, or when the local
            // row has unsent changes and is left as is. The wrapper gets an empty label.
            bool _isSuccessful = await WrapSyncTryCatch(
                "",
                async () =>
                {
                    //Validate if there is main system id data
                    if (!aUser.MainSystemID.HasValue) { return false; }

                    string _responseString = "";

                    _responseString = await WebserviceHelper.GetUserLearningActivityByUserIDAndActivityID(aUser.MainSystemID.Value, aLearningActivity.MainSystemID);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        // The UserActivity table mutex is held only while parsing and writing. The
                        // finally block releases it on every exit, including the early return
                        // false and any exception from parsing or saving.
                        await AcquireTableMutex(TableSyncType.UserActivity);
                        try
                        {
                            // parse the user learning activity manually here
                            JObject _parsedObject = JObject.Parse(_responseString);
                            // The server's user learning activity ID is used to look up an
                            // existing local row by MainSystemID.
                            int _canidateMainSystemID = _parsedObject.Value<int>("UserLearningActivityID");

                            UserLearningActivity _newOrExistingUserActivity = UserLearningActivity.GetUserLearningActivityByMainSystemID(_canidateMainSystemID);

                            // Each map holds only this user's and this activity's server-to-local
                            // ID pair. They are used instead of the full table maps that the
                            // catalog sync builds.
                            var _userMainToLocalIDMap = new Dictionary<int, int>();
                            _userMainToLocalIDMap.Add(aUser.MainSystemID.Value, aUser.UserID);
                            var _activityMainToLocalIDMap = new Dictionary<int, int>();
                            _activityMainToLocalIDMap.Add(aLearningActivity.MainSystemID, aLearningActivity.LearningActivityID);

                            if (_newOrExistingUserActivity != null)
                            {
                                // If the local row is flagged DoSync, or ThreadSafeSyncMarker
                                // reports a pending sync for its local ID, the server copy is not
                                // applied. The method returns false so the caller can tell nothing
                                // was written.
                                if (_newOrExistingUserActivity.DoSync || ThreadSafeSyncMarker.UserActivity.CheckRequireSync(_newOrExistingUserActivity.UserLearningActivityID))
                                {
                                    return false;
                                }
                            }

                            if (_newOrExistingUserActivity == null)
                            {
                                _newOrExistingUserActivity = new UserLearningActivity();
                                // A newly created row starts as not downloaded and not flagged for
                                // upload. It takes the same MainSystemID that was just looked up.
                                _newOrExistingUserActivity.IsDownloaded = false;
                                _newOrExistingUserActivity.DoSync = false;
                                _newOrExistingUserActivity.MainSystemID = _parsedObject.Value<int>("UserLearningActivityID");
                                AppLogger.Debug($"New User activity record with MainUserActivityID [{_canidateMainSystemID}], MainUserID [{aUser.MainSystemID.Value}], MainActivityID [{aLearningActivity.MainSystemID}]");
                            }

                            // The parsed object is turned back into a string for
                            // UpdateDataFromJSONString. Program events are resolved through the
                            // full local program event map.
                            _newOrExistingUserActivity.UpdateDataFromJSONString(_parsedObject.ToString(), _userMainToLocalIDMap, _activityMainToLocalIDMap, ProgramEvent.GetMainSystemIDToProgramEventIDMap());
                            _newOrExistingUserActivity.Save();
                        }
                        finally
                        {
                            ReleaseTableMutex(TableSyncType.UserActivity);
                        }
                    }
                    return true;
                });

            return _isSuccessful;
        }

        /// <summary> 
        /// Pulls the latest progress data for the UserLearningActivity's AssignmentData, ScormData,
        /// ActivityAssetViewHistories, UserLearningActivityModules, UserLearningActivityModuleSections from the server
        /// to update the local database
        /// </summary>
        private static async Task<bool> SyncCompleteUserLearningActivityProgressData(User aUser)
        {
            var _isSyncDownSuccessful = await WrapSyncTryCatch(
                "SyncCompleteUserLearningActivityProgressData",
                async () =>
                {
                    // Each processing step below is chained with &&. After the first step returns
                    // false, the later processors are not called at all and the result stays
                    // false.
                    bool _isSuccessful = true;

                    //Only get the IDs of the user learning activity that has been downloaded
                    List<UserLearningActivity> _userLearningActivityList = UserLearningActivity.GetUserLearningActivitysBySQL(
                        String.Format("SELECT * FROM tblUserLearningActivity WHERE fkUserID={0} AND IsDownloaded=1",
                        aUser.UserID));

                    //Gets the Main System ID's of all the downloaded user learning activities
                    List<int> _userLearningActivityMainIDList = _userLearningActivityList.Where(x => x.MainSystemID != null)
                                                                                       .Select(x => x.MainSystemID.Value)
                                                                                       .ToList();

                    //Only get the user learning activities for which there are main system IDs. 
                    if (_userLearningActivityMainIDList.Count > 0)
                    {
                        // The request carries the MainSystemIDs of downloaded activities plus
                        // AppSession.LastUserActivitySyncDataVersion. If no downloaded activity
                        // has a MainSystemID, no request is made and the result is true.
                        string _responseString = await WebserviceHelper.GetCompleteUserLearningActivityProgressData(_userLearningActivityMainIDList, AppSession.LastUserActivitySyncDataVersion);

                        // Get the JSON for the progress data
                        JObject _responseJson;
                        if (!Utility.TryParseJson("SyncCompleteUserLearningActivityProgressData",
                            _responseString,
                            out _responseJson))
                        {
                            return false;
                        }

                        //Gets the ID's of the Activities that have been updated at last
                        HashSet<int> _updatedUserLearningActivityIDSet = new HashSet<int>(
                            _responseJson["UpdatedUserLearningActivityIDs"].Values<int>());

                        //Compares the user learning activity that has a main system id that is in the updated user learning activity list
                        _userLearningActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(aUser.UserID);
                        // The user's full activity list is re-read and then narrowed to rows the
                        // server marked as updated. For example, if downloaded IDs 10, 11 and 12
                        // are sent and the server returns [11], only activity 11 reaches the
                        // processors.
                        _userLearningActivityList = _userLearningActivityList.Where(x => x.MainSystemID != null &&
                            _updatedUserLearningActivityIDSet.Contains(x.MainSystemID.Value)).ToList();

                        //Passes the updated user learning activities to the method - this will be used for the assignment data
                        _isSuccessful = _isSuccessful && ProcessUserAssignmentData(
                            _responseJson["UserAssignmentData"].ToString(),
                            _userLearningActivityList,
                            true);

                        // SCORM processing receives the whole response object and the user, not
                        // the filtered activity list used by the other steps.
                        _isSuccessful = _isSuccessful && ProcessUserScormData(
                            _responseJson,
                            aUser);

                        //Passes the updated user learning activities to the method - this will be used for the activity asset view histories process
                        _isSuccessful = _isSuccessful && ProcessActivityAssetViewHistoryData(
                            _responseJson["LearningActivityAssetViewHistories"].ToString(),
                            _userLearningActivityList);

                        // Module and section data are cast to JArray. A missing key becomes null
                        // and is passed on as null.
                        _isSuccessful = _isSuccessful && ProcessUserLearningActivityModuleData(
                            (JArray)_responseJson["UserLearningActivityModules"],
                            _userLearningActivityList);

                        _isSuccessful = _isSuccessful && ProcessUserLearningActivityModuleSectionData(
                            (JArray)_responseJson["UserLearningActivityModuleSections"],
                            _userLearningActivityList);
                    }
                    return _isSuccessful;
                });

            return _isSyncDownSuccessful;
        }

        /// <summary>
        /// Syncs any Exams that might have been completed by the User for the LearningActivity
        /// </summary>
        private static async Task<bool> SyncUserEvaluationResponseFromServer(LearningActivity aLearningActivity, User aUser)
        {
            bool _isSyncSuccessful = await WrapSyncTryCatch(
                "SyncUserEvaluationResponseFromServer",
                async () =>
                {

                    // Fetches the evaluation response for one user and activity and hands it to
                    // ProcessUserEvaluationResponse with null as the second argument. It returns
                    // false only when the user lacks a MainSystemID.
                    AppLogger.Info("Getting the exam evaluation response from server");

                    //Validate if there is main system id data
                    if (!aUser.MainSystemID.HasValue)
                    {
                        AppLogger.Warn("Unable to sync evaluation response for user with no main system id");
                        return false;
                    }

                    string _responseString;
                    _responseString = await WebserviceHelper.GetUserLearningActivityEvaluationResponse(
                        aUser.MainSystemID.Value,
                        aLearningActivity.MainSystemID);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        ProcessUserEvaluationResponse(_responseString, null, aLearningActivity, aUser);
                    }
                    return true;
                });

            return _isSyncSuccessful;
        }
        
        private static async Task<bool> SyncUserSCORMDataFromServer(User aUser)
        {
            bool _isSyncSuccessful = await WrapSyncTryCatch(
                "SyncUserSCORMDataFromServer",
                async () =>
                {
                    // Requests complete SCORM data for the user's SCORM modules that have a
                    // MainSystemID. When there are none, it returns true without contacting the
                    // server.
                    AppLogger.Debug("Syncing user SCORM data from server");

                    var _userScormModuleList = UserSCORMModule.GetUserSCORMModulesByUserID(aUser.UserID);

                    var _mainSystemIDList = _userScormModuleList.Where(x => x.MainSystemID != null)
                                                                .Select(x => x.MainSystemID.Value)
                                                                .ToList();

                    // Course has not even been downloaded yet
                    if (_mainSystemIDList.Count == 0)
                    {
                        return true;
                    }

                    string _responseString;
                    _responseString = await WebserviceHelper.GetUserSCORMCompleteDataByUserSCORMIDList(_mainSystemIDList);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        // The return value of ProcessUserScormData is not used here, so this
                        // method reports true whether or not processing succeeded.
                        ProcessUserScormData(_responseString, aUser);
                    }
                    return true;
                });
            return _isSyncSuccessful;
        }

        private static async Task<bool> SyncUserAssignmentDataFromServer(User aUser)
        {
            bool _isSyncSuccessful = await WrapSyncTryCatch(
                "SyncUserAssignmentDataFromServer",
                async () =>
                {
                    // Requests assignment data for the user's downloaded activities that have a
                    // MainSystemID. When there are none, it returns true without a request.
                    AppLogger.Debug("Syncing user assignment data data from server");

                    List<UserLearningActivity> _userActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(aUser.UserID);

                    var _mainSystemIDList = _userActivityList.Where(x => x.MainSystemID != null && x.IsDownloaded == true)
                                                                .Select(x => x.MainSystemID.Value)
                                                                .ToList();

                    // No activities have been downloaded yet
                    if (_mainSystemIDList.Count == 0)
                    {
                        return true;
                    }

                    string _responseString;
                    _responseString = await WebserviceHelper.GetUserAssignmentDataByUserLearningActivityIDList(_mainSystemIDList);

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        // The full activity list is passed, not just the downloaded subset that
                        // was sent. The processor's result is not used, so the method returns
                        // true.
                        ProcessUserAssignmentData(
                            _responseString,
                            _userActivityList,
                            true);
                    }
                    return true;
                });
            return _isSyncSuccessful;
        }

        public static async Task<bool> SyncMembershipLevelDataFromServer()
        {
            // This log line runs before the wrapper, so it is written even if the sync body later
            // fails.
            AppLogger.Info("Getting the membership level from server");

            bool _isSyncSuccessful = await WrapSyncTryCatch(
                "SyncMembershipLevelDataFromServer",
                async () =>
                {
                    string _responseString;

                    _responseString = await WebserviceHelper.GetMembershipLevels();

                    if (!string.IsNullOrEmpty(_responseString))
                    {
                        // Mirrors the server's membership levels locally. Each server level is
                        // matched by MainSystemID and created if absent, its name is refreshed,
                        // and all levels are saved. Local levels the server no longer lists are
                        // then deleted by their local ID.
                        List<MembershipLevel> _localMembershipLevelList = MembershipLevel.GetAllMembershipLevels();
                        HashSet<int> _remoteMembershipIDSet = new HashSet<int>();

                        JArray _responseArray;
                        if (!Utility.TryParseJsonArray("SyncMembershipLevelDataFromServer", _responseString, out _responseArray))
                        {
                            return false;
                        }

                        foreach (JObject aMembershipJson in _responseArray)
                        {
                            int _remoteMembershipLevelID = aMembershipJson.Value<int>("MembershipLevelID");
                            _remoteMembershipIDSet.Add(_remoteMembershipLevelID);

                            // Matching is a linear scan of the local list per server level. If
                            // several local rows share a MainSystemID, only the first is updated.
                            MembershipLevel _membershipLevel = _localMembershipLevelList.Where(x => x.MainSystemID == _remoteMembershipLevelID).FirstOrDefault();
                            if (_membershipLevel == null)
                            {
                                _membershipLevel = new MembershipLevel();
                                _membershipLevel.MainSystemID = _remoteMembershipLevelID;
                                // New levels are appended to the list so SaveAll persists them.
                                // Their IDs are already in the remote set, so the delete step
                                // keeps them.
                                _localMembershipLevelList.Add(_membershipLevel);
                                AppLogger.Info("New Membership Level, MainSystem ID " + _remoteMembershipLevelID.ToString());
                            }
                            _membershipLevel.LevelName = aMembershipJson.Value<string>("LevelName");
                        }
                        MembershipLevel.SaveAll(_localMembershipLevelList);

                        // Deletion uses the list after saving. For example, with local levels for
                        // server IDs 1 and 2 and a response listing 2 and 3, level 3 is created
                        // and the level for 1 is deleted.
                        List<int> _deletedMembershipLevelList = _localMembershipLevelList.Where(x => !_remoteMembershipIDSet.Contains(x.MainSystemID))
                                                                                         .Select(x => x.MembershipLevelID)
                                                                                         .ToList();

                        // The bulk delete is called only when at least one level is stale.
                        if(_deletedMembershipLevelList.Count > 0) 
                            MembershipLevel.DeleteMembershipLevelByMembershipLevelIDList(_deletedMembershipLevelList);
                    }
                    return true;
                });

            return _isSyncSuccessful;
        }

        /// <summary>
        /// Upserts a local User from a server user JSON object, matched by its UserID as
        /// MainSystemID, saves it, and returns it. The server's membership level ID is translated
        /// to the local level ID.
        /// </summary>
        public static User ProcessUserData(JObject aResponseJsonString)
        {
            // This maps server membership level IDs to local MembershipLevelIDs, built from levels
            // already stored locally.
            var _invalidMembershipToMainMap = MembershipLevel.GetMainSystemToMembershipLevelIDMap();

            //Get the JSon object that has the user data
            JObject _jsonObject = aResponseJsonString;

            //Get the Main system ID that needs to be processed
            int _mainSystemID = _jsonObject.Value<int>("UserID");

            //Get the existing record if it exists
            User _localUserData = User.GetUserByMainSystemID(_mainSystemID);

            //Create new data if it doesnt exist
            if (_localUserData == null)
            {
                _localUserData = new User();
                _localUserData.MainSystemID = _mainSystemID;
                _localUserData.KioskBadgeID = ""; //We dont get the Kiosk Badge ID value from the server so just prime it with a blank suggestion
            }

            //Update the data from the JSon object content
            _localUserData.LoginName = _jsonObject.Value<string>("LoginName");
            _localUserData.UserName = _jsonObject.Value<string>("UserName");
            // The password is reset to an empty string on every call, including for an existing
            // local user.
            _localUserData.Password = ""; //We dont get the password value from the server so just prime it with a blank suggestion
            _localUserData.EmailAddress = _jsonObject.Value<string>("UserEmail");

            // The membership level ID is read as a string and converted to a nullable int. A null
            // value leaves the user with no membership level.
            int? _mainMembershipLevelID = Utility.ConvertToNullableInt(_jsonObject.Value<string>("MembershipLevelID"));
            // The indexer throws KeyNotFoundException for a level not stored locally. The level
            // must already exist, for example after SyncMembershipLevelDataFromServer has run.
            _localUserData.MembershipLevelID = _mainMembershipLevelID.HasValue ? _invalidMembershipToMainMap[_mainMembershipLevelID.Value] : (int?)null;
            // The last login date is set to the current UTC time each time the user data is
            // processed.
            _localUserData.LastLoginDate = DateTime.UtcNow;
            _localUserData.Save();

            return _localUserData;
        }
    }
}
