using System;
using System.Collections.Generic;
using System.Diagnostics;
using MelviTec.BusinessModel;
using Plugin.Connectivity;
using System.Linq;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
#if OFFLINE_SYNC_ENABLED
using Microsoft.WindowsAzure.MobileServices.Sync;
#endif

namespace MelviTec
{
    public static partial class SyncManager
    {
        public static bool ProcessActivityLearningAssetCompleteRecord(string aLearningActivityAssetJsonString, LearningActivity aTargetActivity,
            bool aDoDownloadStreamableAssets)
        {
            var targetActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityID(aTargetActivity.LearningActivityID);
            if (targetActivityAssetList == null)
            {
                targetActivityAssetList = new List<LearningActivityAsset>();
            }

            /* Used when checking if an asset is streamable, so the app doesn't download the HTML5 web player (which
			is huge). 
			*/
            var _streamableLearningActivityAssetTypeIDSet = LearningActivityAssetType.GetStreamableLearningActivityAssetTypeIDSet();

            var _moduleQuery = @"SELECT MainSystemID, pkLearningActivityModuleID FROM tblLearningActivityModule " +
                               @"WHERE fkLearningActivityID=" + aTargetActivity.LearningActivityID;
            var _remoteIDToLocalLearningActivityModuleIDMap = SQL.ExecuteIntIntDictionary(_moduleQuery);
            Console.WriteLine($"[ProcessActivityLearningAssetCompleteRecord] Module Map: remote-local id set [{string.Join(", ", _remoteIDToLocalLearningActivityModuleIDMap.Select(x => $"{x.Key}-{x.Value}"))}]");

            var _sectionQuery = @"SELECT tblLearningActivityModuleSection.MainSystemID, tblLearningActivityModuleSection.pkLearningActivityModuleSectionID " +
                                @"FROM tblLearningActivityModuleSection " +
                                @"INNER JOIN tblLearningActivityModule " +
                                @"ON tblLearningActivityModuleSection.fkLearningActivityModuleID =  tblLearningActivityModule.pkLearningActivityModuleID " +
                                @"WHERE tblLearningActivityModule.fkLearningActivityID=" + aTargetActivity.LearningActivityID;
            var _remoteIDToLocalLearningActivityModuleSectionIDMap = SQL.ExecuteIntIntDictionary(_sectionQuery);
            Console.WriteLine($"[ProcessActivityLearningAssetCompleteRecord] Section Map: remote-local id set [{string.Join(", ", _remoteIDToLocalLearningActivityModuleSectionIDMap.Select(x => $"{x.Key}-{x.Value}"))}]");

            if (!Utility.TryParseJson(nameof(ProcessActivityLearningAssetCompleteRecord), aLearningActivityAssetJsonString, out
                JObject _rootJsonData))
            {
                return false;
            }

            var _jsonLearningActivityAssets = (JArray) _rootJsonData["LearningActivityAssets"];
            var _mainSystemIDToLearningActivityAssetMap =
                targetActivityAssetList.ToDictionary(x => x.MainSystemID, x => x);

            foreach (JObject _remoteActivityAsset in _jsonLearningActivityAssets)
            {
                var _remoteMainSystemID = _remoteActivityAsset.Value<int>("LearningActivityAssetID");

                LearningActivityAsset _targetLearningActivityAsset = null;
                if (_mainSystemIDToLearningActivityAssetMap.ContainsKey(_remoteMainSystemID))
                {
                    _targetLearningActivityAsset = _mainSystemIDToLearningActivityAssetMap[_remoteMainSystemID];
                }
                else
                {
                    _targetLearningActivityAsset = new LearningActivityAsset();
                    _targetLearningActivityAsset.MainSystemID = _remoteMainSystemID;
                    targetActivityAssetList.Add(_targetLearningActivityAsset);
                    _mainSystemIDToLearningActivityAssetMap.Add(_remoteMainSystemID, _targetLearningActivityAsset);
                }

                _targetLearningActivityAsset.LearningActivityAssetTypeID =
                    _remoteActivityAsset.Value<int>("LearningActivityAssetTypeID");
                _targetLearningActivityAsset.LearningActivityID = aTargetActivity.LearningActivityID;

                if (_remoteActivityAsset.Value<string>("LearningActivityModuleID") != null && !string.IsNullOrEmpty(_remoteActivityAsset.Value<string>("LearningActivityModuleID")))
                {
                    _targetLearningActivityAsset.LearningActivityModuleID = _remoteIDToLocalLearningActivityModuleIDMap[_remoteActivityAsset.Value<int>("LearningActivityModuleID")];
                }
                else
                {
                    _targetLearningActivityAsset.LearningActivityModuleID = null;
                }

                if (_remoteActivityAsset.Value<string>("LearningActivityModuleSectionID") != null && !string.IsNullOrEmpty(_remoteActivityAsset.Value<string>("LearningActivityModuleSectionID")))
                {
                    _targetLearningActivityAsset.LearningActivityModuleSectionID = _remoteIDToLocalLearningActivityModuleSectionIDMap[_remoteActivityAsset.Value<int>("LearningActivityModuleSectionID")];
                }
                else
                {
                    _targetLearningActivityAsset.LearningActivityModuleSectionID = null;
                }
                _targetLearningActivityAsset.AssetName = _remoteActivityAsset.Value<string>("AssetName");
                _targetLearningActivityAsset.AssetPath = "";

                var _streamableAssetFileURL = _remoteActivityAsset.Value<string>("AssetStreamFullURL");

                if (aDoDownloadStreamableAssets || string.IsNullOrEmpty(_streamableAssetFileURL) ||
                    !_streamableLearningActivityAssetTypeIDSet.Contains(_targetLearningActivityAsset
                        .LearningActivityAssetTypeID))
                {
                    _targetLearningActivityAsset.AssetDownloadURL = _remoteActivityAsset.Value<string>("AssetDownloadFullURL");
                }
                else
                {
                    _targetLearningActivityAsset.AssetDownloadURL = _streamableAssetFileURL;
                }
                
                _targetLearningActivityAsset.IconImageFilePath = "";
                _targetLearningActivityAsset.IconImageDownloadURL = _remoteActivityAsset.Value<string>("AssetCoverDownloadFullURL");
                _targetLearningActivityAsset.Sequence = _remoteActivityAsset.Value<int>("Sequence");
                _targetLearningActivityAsset.AssetContent = _remoteActivityAsset.Value<string>("AssetContent");
                _targetLearningActivityAsset.Caption = _remoteActivityAsset.Value<string>("Caption");
                _targetLearningActivityAsset.Duration =
                    Utility.ConvertToNullableDouble(_remoteActivityAsset.Value<string>("Duration"));
                _targetLearningActivityAsset.IsInPhase1 = _remoteActivityAsset.Value<bool>("IsInPhase1");
                _targetLearningActivityAsset.IsInPhase2 = _remoteActivityAsset.Value<bool>("IsInPhase2");
                _targetLearningActivityAsset.AllowSkipping = _remoteActivityAsset.Value<bool>("AllowSkipping");

                var _assetRelativePath = _remoteActivityAsset.Value<string>("AssetPath");

                if (!string.IsNullOrWhiteSpace(_assetRelativePath) && !_assetRelativePath.StartsWith("http", StringComparison.InvariantCulture) 
                    && _targetLearningActivityAsset.LearningActivityAssetTypeID != (int) LearningActivityAssetTypeEnum.ExternalLinkURL 
                    && _targetLearningActivityAsset.LearningActivityAssetTypeID != (int) LearningActivityAssetTypeEnum.ExternalLinkURLHTMLIframe
                    && _targetLearningActivityAsset.LearningActivityAssetTypeID != (int)LearningActivityAssetTypeEnum.vStreamer)
                {
                    var _filePath = FileUtility.ConvertRemotePathToLocalRelativePath(_assetRelativePath);
                    var _fullFilePath = FileUtility.GetAbsoluteFilePath(_filePath);
                    _targetLearningActivityAsset.AssetPath = _filePath;

                    if (!File.Exists(_fullFilePath))
                    {
                        if (aDoDownloadStreamableAssets)
                        {
                            AppAuditHelper.Error(
                                "File for activity asset ID " + _targetLearningActivityAsset.MainSystemID + " did not exist, cancelling activity download");
                            AppLogger.Error(
                                "File for activity asset ID " + _targetLearningActivityAsset.MainSystemID +
                                " did not exist, cancelling activity download");
                            return false;
                        }
                        else
                        {
                            _targetLearningActivityAsset.AssetPath = "";
                        }                        
                    }
                }
                else if (_targetLearningActivityAsset.LearningActivityAssetTypeID == (int) LearningActivityAssetTypeEnum.ExternalLinkURLHTMLIframe)
                {
                    _targetLearningActivityAsset.AssetPath = _assetRelativePath;
                }
                else
                {
                    _targetLearningActivityAsset.AssetPath = "";
                }
                var _iconImageRelativePath = _remoteActivityAsset.Value<string>("IconImageFilePath");


                if (!string.IsNullOrEmpty(_iconImageRelativePath))
                {
                    var _filePath = FileUtility.ConvertRemotePathToLocalRelativePath(_iconImageRelativePath);
                    var _fullFilePath = FileUtility.GetAbsoluteFilePath(_filePath);

                    if (!File.Exists(_fullFilePath))
                    {
                        AppAuditHelper.Error("Icon file for activity asset ID " + _targetLearningActivityAsset.MainSystemID + " did not exist");
                        AppLogger.Error(
                            "Icon file for activity asset ID " + _targetLearningActivityAsset.MainSystemID + " did not exist");

                        return false;
                    }
                        
                    _targetLearningActivityAsset.IconImageFilePath = _filePath;
                }
            }

            LearningActivityAsset.SaveAll(targetActivityAssetList);

            foreach (JObject _remoteActivityAsset in _jsonLearningActivityAssets)
            {
                var _remoteParentID =
                    Utility.ConvertToNullableInt(_remoteActivityAsset.Value<string>("ParentLearningActivityAssetID"));
                var _remoteID = _remoteActivityAsset.Value<int>("LearningActivityAssetID");

                var _targetAsset = _mainSystemIDToLearningActivityAssetMap[_remoteID];
                if (_remoteParentID != null)
                {
                    _targetAsset.ParentLearningActivityAssetID =
                        _mainSystemIDToLearningActivityAssetMap[_remoteParentID.Value].LearningActivityAssetID;
                }
                else
                {
                    _targetAsset.ParentLearningActivityAssetID = null;
                }
            }

            LearningActivityAsset.SaveAll(targetActivityAssetList);

            var _mainSystemIDToLocalIDMap = _mainSystemIDToLearningActivityAssetMap.ToDictionary(x => x.Key, x => x.Value.LearningActivityAssetID);

            var _targetSCORMModuleList =
                SCORMModule.GetItemListByLearningActivityID(aTargetActivity.LearningActivityID);

            var _jsonscormModules = (JArray) _rootJsonData["SCORMModules"];

            foreach (JObject _remoteSCORMModule in _jsonscormModules)
            {
                var _targetSCORMModule =
                    _targetSCORMModuleList.Where(x => x.MainSystemID ==
                                                      _remoteSCORMModule.Value<int>("SCORMModuleID"))
                        .FirstOrDefault();

                if (_targetSCORMModule == null)
                {
                    _targetSCORMModule = new SCORMModule();
                    _targetSCORMModuleList.Add(_targetSCORMModule);
                }

                _targetSCORMModule.UpdateDataFromJSONString(_remoteSCORMModule, _mainSystemIDToLocalIDMap);
            }

            SCORMModule.SaveAll(_targetSCORMModuleList);

            var _mainSystemIDToSCORMModuleIDMap =
                _targetSCORMModuleList.ToDictionary(x => x.MainSystemID, x => x.SCORMModuleID);

            var _jsonSCORMItems = (JArray) _rootJsonData["SCORMItems"];


            var _targetSCORMItemList =
                SCORMItem.GetItemListByLearningActivityID(aTargetActivity.LearningActivityID);

            foreach (JObject _remoteSCORMItem in _jsonSCORMItems)
            {
                var _targetSCORMItem =
                    _targetSCORMItemList.Where(x => x.MainSystemID == _remoteSCORMItem.Value<int>("SCORMItemID")).FirstOrDefault();


                if (_targetSCORMItem == null)
                {
                    _targetSCORMItem = new SCORMItem();
                    _targetSCORMItem.MainSystemID = _remoteSCORMItem.Value<int>("SCORMItemID");
                    _targetSCORMItemList.Add(_targetSCORMItem);
                }

                _targetSCORMItem.SCORMItemTypeID =
                    _remoteSCORMItem.Value<int>("SCORMItemTypeID");
                _targetSCORMItem.SCORMModuleID =
                    _mainSystemIDToSCORMModuleIDMap[_remoteSCORMItem.Value<int>("SCORMModuleID")];
                _targetSCORMItem.ParentItemID = null;
                _targetSCORMItem.ItemIdentifier =
                    _remoteSCORMItem.Value<string>("ItemIdentifier");
                _targetSCORMItem.ItemTitle =
                    _remoteSCORMItem.Value<string>("ItemTitle");
                _targetSCORMItem.DisplayOrder =
                    _remoteSCORMItem.Value<int>("DisplayOrder");
                _targetSCORMItem.RelativeFilePath =
                    _remoteSCORMItem.Value<string>("RelativeFilePath");
                _targetSCORMItem.MasteryScore =
                    string.IsNullOrEmpty(_remoteSCORMItem.Value<string>("MasteryScore"))
                        ? (double?) null
                        : _remoteSCORMItem.Value<double?>("MasteryScore");
                _targetSCORMItem.MaxTimeAllowedInSeconds =
                    string.IsNullOrEmpty(_remoteSCORMItem.Value<string>("MaxTimeAllowedInSeconds"))
                        ? (double?) null
                        : _remoteSCORMItem.Value<double?>("MaxTimeAllowedInSeconds");
                _targetSCORMItem.SCORMTimeLimitActionID =
                    string.IsNullOrEmpty(_remoteSCORMItem.Value<string>("SCORMTimeLimitActionID"))
                        ? (int?) null
                        : _remoteSCORMItem.Value<int?>("SCORMTimeLimitActionID");
                _targetSCORMItem.PrerequisiteFormula =
                    _remoteSCORMItem.Value<string>("PrerequisiteFormula");
                _targetSCORMItem.IsVisible =
                    _remoteSCORMItem.Value<bool>("IsVisible");
            }

            SCORMItem.SaveAll(_targetSCORMItemList);

            var _mainSystemIDToSCORMItemIDMap =
                _targetSCORMItemList.ToDictionary(x => x.MainSystemID, x => x.SCORMItemID);

            foreach (JObject _remoteSCORMItem in _jsonSCORMItems)
            {
                var _targetSCORMItem =
                    _targetSCORMItemList.Where(x =>
                        x.SCORMItemID == _mainSystemIDToSCORMItemIDMap[_remoteSCORMItem.Value<int>("SCORMItemID")]).FirstOrDefault();


                _targetSCORMItem.ParentItemID =
                    string.IsNullOrEmpty(_remoteSCORMItem.Value<string>("ParentItemID"))
                        ? (int?) null
                        : _mainSystemIDToSCORMItemIDMap[_remoteSCORMItem.Value<int>("ParentItemID")];
            }

            SCORMItem.SaveAll(_targetSCORMItemList);

            return true;
        }

        private static void ProcessUserLearningActivitySyncData(string aResponseString, User aTargetUser, ProgramEvent aTargetProgramEvent)
        {
            if (Utility.TryParseJsonArray(nameof(ProcessUserLearningActivitySyncData), aResponseString, out var _responseJsonArr))
            {
                ProcessUserLearningActivitySyncData(_responseJsonArr, aTargetUser, aTargetProgramEvent); 
            }
        }

        private static void ProcessUserLearningActivitySyncData(JArray aResponseJsonArr, User aTargetUser, ProgramEvent aTargetProgramEvent)
        {
            AcquireTableMutex(TableSyncType.UserActivity).Wait();
            try
            {

            var _localLearningActivityIDSet = SQL.ExecuteIntIntDictionary("SELECT MainSystemID,pkLearningActivityID FROM tblLearningActivity");
            var _localProgramEventIDSet = SQL.ExecuteIntIntDictionary("SELECT MainSystemID,pkProgramEventID FROM tblProgramEvent");
            var _localUserIDSet = SQL.ExecuteIntIntDictionary("SELECT MainSystemID,pkUserID FROM tblUser WHERE MainSystemID IS NOT NULL");

            List<UserLearningActivity> _userActivityList = null;
            if (aTargetUser != null)
            {
                _userActivityList = UserLearningActivity.GetUserLearningActivitysByUserID(aTargetUser.UserID);
            }
            else
            {
                _userActivityList = UserLearningActivity.GetUserLearningActivitysByProgramEventID(aTargetProgramEvent.ProgramEventID);
            }

            var _jsonArr = aResponseJsonArr;
            var _remoteUserActivityIDList = new List<int>();

            foreach (JObject _userActivityJson in _jsonArr)
            {
                var _remoteUserID = _userActivityJson.Value<int>("UserID");
                var _remoteLearningActivityID = _userActivityJson.Value<int>("LearningActivityID");
                var _remoteUserActivityID = _userActivityJson.Value<int>("UserLearningActivityID");


                if (_localLearningActivityIDSet.ContainsKey(_remoteLearningActivityID))
                {
                    var _targetLocalLearningActivityID = _localLearningActivityIDSet[_remoteLearningActivityID];
                    _remoteUserActivityIDList.Add(_remoteUserActivityID);
                    if (!_localUserIDSet.TryGetValue(_remoteUserID, out var _targetLocalUserID))
                        continue;

                    var _sameUserActivity = _userActivityList.Where(x =>
                        x.UserID == _targetLocalUserID && x.LearningActivityID == _targetLocalLearningActivityID).FirstOrDefault();

                    // Verifying MainSystemIDs on database match activities against main server
                    UserLearningActivity _targetUserActivity = null;
                    if (_sameUserActivity != null)
                    {
                        if (_sameUserActivity.MainSystemID != _remoteUserActivityID)
                        {
                            AppLogger.Debug($"Existing user learning activity with MainSystemID [{_sameUserActivity.MainSystemID}] does not match the server record [{_remoteUserActivityID}], deleting record");
                            _sameUserActivity.CascadeDelete();
                            UserActivityDownloadManager.RemoveManagerCache(_sameUserActivity.UserID, _sameUserActivity.LearningActivityID);
                            _userActivityList.Remove(_sameUserActivity);
                            _targetUserActivity = null;
                        }
                        else
                        {
                            _targetUserActivity = _sameUserActivity;
                        }
                    }
                    else
                    {
                        _targetUserActivity = null;
                    }

                    if (_targetUserActivity == null || (!_targetUserActivity.DoSync && !ThreadSafeSyncMarker.UserActivity.CheckRequireSync(_targetUserActivity.UserLearningActivityID)))
                    {
                        if (_targetUserActivity == null)
                        {
                            if (!_localLearningActivityIDSet.ContainsKey(_remoteLearningActivityID))
                                continue;

                            _targetUserActivity = new UserLearningActivity();
                            // We shouldn't download the activity immediately, since we just want a record of the activity
                            _targetUserActivity.IsDownloaded = false;
                            _targetUserActivity.DoSync = false;
                            _targetUserActivity.MainSystemID = _remoteUserActivityID;
                            _userActivityList.Add(_targetUserActivity);
                            AppLogger.Debug($"New User activity record with MainUserActivityID [{_remoteUserActivityID}], MainUserID [{_remoteUserID}], MainActivityID [{_remoteLearningActivityID}]");
                        }

                        _targetUserActivity.UpdateDataFromJSONString(_userActivityJson.ToString(), _localUserIDSet, _localLearningActivityIDSet, _localProgramEventIDSet);
                    }
                }
            }

            var _activitiesToDelete = _userActivityList.Where(x => x.MainSystemID.HasValue && !_remoteUserActivityIDList.Contains(x.MainSystemID.Value)).ToList();

            if (_activitiesToDelete.Count > 0)
            {
                var _deleteSQLList = new List<string>();
                foreach (var activity in _activitiesToDelete)
                {
                    _userActivityList.Remove(activity);
                    _deleteSQLList.AddRange(activity.GetCascadeDeleteSql());
                }

                SQL.Execute(_deleteSQLList);
            }

            UserLearningActivity.SaveAll(_userActivityList);
            }
            finally
            {
                ReleaseTableMutex(TableSyncType.UserActivity);
            }
        }

        private static void ProcessUserLearningActivityAccessSync(string aResponseString, User aUser)
        {
            if (Utility.TryParseJsonArray(nameof(ProcessUserLearningActivityAccessSync), aResponseString, out var _responseJsonArr))
            {
                ProcessUserLearningActivityAccessSync(_responseJsonArr, aUser); 
            }
        }
    }
}
