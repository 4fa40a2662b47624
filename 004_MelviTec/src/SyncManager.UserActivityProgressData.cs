/*
 * Merges server sync data for a user's learning activities into local records: user activity
 * modules, module sections, asset view history and live session registrations. Each method loads
 * the local records tied to the given activities and indexes them by MainSystemID. For each JSON
 * entry whose referenced content is on the device, it updates the matching record or creates and
 * adds a new one, then saves the whole list with one SaveAll call. Server IDs become local IDs
 * through MainSystemID maps handed to each record's update method. Asset view history is left
 * alone while a local change is pending, and live session registrations missing from the server
 * data are deleted after saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO.Compression;

using MelviTec.BusinessModel;

namespace MelviTec
{
	public static partial class SyncManager
	{
		/// <summary>
		/// Upserts user activity modules from the server array. Entries whose
		/// LearningActivityModuleID has no local module are dropped without a log. Matched entries
		/// are looked up by their server UserLearningActivityModuleID, created if missing, filled
		/// from JSON and have DoSync cleared. Always returns true, so failures show up only as
		/// exceptions.
		/// </summary>
		public static bool ProcessUserLearningActivityModuleData(JArray aUserActivityModulesJsonArr, List<UserLearningActivity> aUserLearningActivityList)
		{
			var _userLearningActivityIDList = aUserLearningActivityList.Select(x => x.UserLearningActivityID).ToList();
			// Only activities that already carry a server ID can be targets. ToDictionary throws
			// if two activities share a MainSystemID.
			var _userLearningActivityMainSystemIDToUserLearningActivityIDMap = aUserLearningActivityList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserLearningActivityID);
			var _localMainSystemIDToLearningActivityModuleIDMap = LearningActivityModule.GetMainSystemIDToLearningActivityModuleIDMap();
			var _userLearningActivityModuleList = UserLearningActivityModule.GetUserLearningActivityModulesByUserLearningActivityIDList(_userLearningActivityIDList);
			// Local modules with no server ID are left out of this map, so they are never matched.
			// They stay in the list, though, and are saved again at the end.
			var _mainSystemIDToUserLearningActivityModuleMap = _userLearningActivityModuleList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

			foreach (JObject _userActivityModuleJsonObj in aUserActivityModulesJsonArr)
			{
				int _remoteUserLearningActivityModuleID = _userActivityModuleJsonObj["UserLearningActivityModuleID"].Value<int>();
				int _remoteLearningActivityModuleID = _userActivityModuleJsonObj.Value<int>("LearningActivityModuleID");

				// Checks that the content exists, not the user data: if the device lacks the
				// module, the entry is skipped.
				if (_localMainSystemIDToLearningActivityModuleIDMap.ContainsKey(_remoteLearningActivityModuleID))
				{
					//Learning activity module exists locally
					UserLearningActivityModule _userLearningActivityModule = null;
					if (_mainSystemIDToUserLearningActivityModuleMap.ContainsKey(_remoteUserLearningActivityModuleID))
					{
						_userLearningActivityModule = _mainSystemIDToUserLearningActivityModuleMap[_remoteUserLearningActivityModuleID];
					}
					else
					{
						_userLearningActivityModule = new UserLearningActivityModule();
						_userLearningActivityModule.MainSystemID = _remoteUserLearningActivityModuleID;
						_userLearningActivityModuleList.Add(_userLearningActivityModule);
						// Registering the new record in the map makes a repeated ID later in the
						// same array update this object instead of creating a second one.
						_mainSystemIDToUserLearningActivityModuleMap.Add(_remoteUserLearningActivityModuleID, _userLearningActivityModule);
					}

					// The two maps let the update turn the server's activity and module IDs in the
					// JSON into local IDs.
					_userLearningActivityModule.UpdateDataFromJSONString(_userActivityModuleJsonObj, _userLearningActivityMainSystemIDToUserLearningActivityIDMap, _localMainSystemIDToLearningActivityModuleIDMap);
					// Cleared once the server copy is applied, so the record is not treated as a
					// pending local change to send back.
					_userLearningActivityModule.DoSync = false;
				}
			}

			// Saves the existing records, touched by the array or not, together with the new ones.
			UserLearningActivityModule.SaveAll(_userLearningActivityModuleList);

			return true;
		}

		/// <summary>
		/// Same find-or-create merge as for modules, applied to module sections and keyed by the
		/// section's server ID. Entries whose LearningActivityModuleSectionID is not on the device
		/// are skipped.
		/// </summary>
		public static bool ProcessUserLearningActivityModuleSectionData(JArray aUserActivityModuleSectionsJsonArr, List<UserLearningActivity> aUserLearningActivityList)
		{
			var _userLearningActivityIDList = aUserLearningActivityList.Select(x => x.UserLearningActivityID).ToList();
			var _userLearningActivityModuleSectionList = UserLearningActivityModuleSection.GetUserLearningActivityModuleSectionsByUserLearningActivityIDList(_userLearningActivityIDList);
			var _mainSystemIDToUserLearningActivityModuleSectionMap = _userLearningActivityModuleSectionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

			// Despite its name, this maps server user module IDs to local user module IDs. It is
			// built without the activity list, so it covers every local user module that has a
			// server ID, and the update uses it to link each section to its parent.
			var _userLearningActivityMainSystemIDToUserLearningActivityIDMap = UserLearningActivityModule.GetMainSystemIDToUserLearningActivityModuleIDMap();
			var _localMainSystemIDToLearningActivityModuleSectionIDMap = LearningActivityModuleSection.GetMainSystemIDToLearningActivityModuleSectionIDMap();

			foreach (JObject _userActivityModuleSectionJsonObj in aUserActivityModuleSectionsJsonArr)
			{
				int _remoteUserLearningActivityModuleSectionID = _userActivityModuleSectionJsonObj.Value<int>("UserLearningActivityModuleSectionID");
				int _remoteLearningActivityModuleSectionID = _userActivityModuleSectionJsonObj.Value<int>("LearningActivityModuleSectionID");

				if (_localMainSystemIDToLearningActivityModuleSectionIDMap.ContainsKey(_remoteLearningActivityModuleSectionID))
				{
					//Learning activity module section exists locally
					UserLearningActivityModuleSection _userLearningActivityModuleSection = null;
					if (_mainSystemIDToUserLearningActivityModuleSectionMap.ContainsKey(_remoteUserLearningActivityModuleSectionID))
					{
						_userLearningActivityModuleSection = _mainSystemIDToUserLearningActivityModuleSectionMap[_remoteUserLearningActivityModuleSectionID];
					}
					else
					{
						_userLearningActivityModuleSection = new UserLearningActivityModuleSection();
						_userLearningActivityModuleSection.MainSystemID = _remoteUserLearningActivityModuleSectionID;
						_userLearningActivityModuleSectionList.Add(_userLearningActivityModuleSection);
						// Keeps duplicate server IDs within one array on a single record.
						_mainSystemIDToUserLearningActivityModuleSectionMap.Add(_remoteUserLearningActivityModuleSectionID, _userLearningActivityModuleSection);
					}

					_userLearningActivityModuleSection.UpdateDataFromJSONString(_userActivityModuleSectionJsonObj, _userLearningActivityMainSystemIDToUserLearningActivityIDMap, _localMainSystemIDToLearningActivityModuleSectionIDMap);
					// As with modules, the server copy is now the local state, so the flag is
					// cleared.
					_userLearningActivityModuleSection.DoSync = false;
				}
			}

			// Existing sections are saved even when no JSON entry matched them.
			UserLearningActivityModuleSection.SaveAll(_userLearningActivityModuleSectionList);
			return true;
		}

		/// <summary>
		/// Takes raw JSON text, unlike the other merges, and returns false only when it does not
		/// parse as an array; nothing is saved then. Each entry is matched to a local record by the
		/// pair of local user activity and local asset, not by the history's own server ID.
		/// </summary>
		public static bool ProcessActivityAssetViewHistoryData(string aAssetViewHistoryJsonString, List<UserLearningActivity> aUserLearningActivityList)
		{
			JArray _assetViewHistoryJsonArr = null;

			if (!Utility.TryParseJsonArray("ProcessActivityAssetViewHistoryData", aAssetViewHistoryJsonString, out _assetViewHistoryJsonArr))
			{
				return false;
			}

			var _userLearningActivityIDList = aUserLearningActivityList.Select(x => x.UserLearningActivityID).ToList();
			var _learningActivityIDList = aUserLearningActivityList.Select(x => x.LearningActivityID).ToList();

			var _assetViewHistoryList = LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysByUserLearningActivityIDList(_userLearningActivityIDList);

			// As in the module merge, only activities already linked to a server record are
			// mapped; a duplicate MainSystemID throws here.
			var _userLearningActivityMainSystemIDToUserLearningActivityIDMap = aUserLearningActivityList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserLearningActivityID);
			var _localLearningActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityIDList(_learningActivityIDList);
			var _localLearningActivityAssetIDToLearningActivityAssetMap = _localLearningActivityAssetList.ToDictionary(x => x.LearningActivityAssetID, x => x);
			// Keyed on every asset's MainSystemID without filtering, so two local assets with the
			// same server ID make this throw.
			var _localLearningActivityAssetMainSystemIDToLocalLearningActivityAssetIDMap = _localLearningActivityAssetList.ToDictionary(x => x.MainSystemID, x => x.LearningActivityAssetID);

			var _scormModuleList = SCORMModule.GetAllSCORMModules();
			// Lets each user SCORM module be keyed by the asset it belongs to, the same asset ID
			// that history records carry.
			var _scormModuleIDToActivityAssetIDMap = _scormModuleList.ToDictionary(x => x.SCORMModuleID, x => x.LearningActivityAssetID);

			//Load local user SCORM modules for comparison
			var _userSCORMModuleList = UserSCORMModule.GetUserSCORMModulesByUserLearningActivityIDList(_userLearningActivityIDList);
			var _userSCORMModuleMapDictionaryKeyFormat = "{0}|{1}";
			// The key joins user activity ID and asset ID with a bar: activity 12 and asset 34
			// give "12|34". The indexer needs every user SCORM module's SCORMModuleID among all
			// SCORM modules, and two user SCORM modules for one pair throw.
			var _userSCORMModuleDictionaryByUserLearningActivityIDAndLocalLearningActivityAssetIDKeyFormatDictionary = _userSCORMModuleList.ToDictionary(
				x => string.Format(_userSCORMModuleMapDictionaryKeyFormat, x.UserLearningActivityID, _scormModuleIDToActivityAssetIDMap[x.SCORMModuleID]),
				x => x);

			foreach (JObject _assetViewHistoryJsonObj in _assetViewHistoryJsonArr)
			{
				int _mainSystemLearningActivityAssetID = _assetViewHistoryJsonObj["LearningActivityAssetID"].Value<int>();
				int _mainSystemUserLearningActivityID = _assetViewHistoryJsonObj["UserLearningActivityID"].Value<int>();

				// Server asset ID to local asset ID. Assets not on the device give null, and the
				// entry is logged and skipped.
				int? _learningActivityAssetID = _localLearningActivityAssetMainSystemIDToLocalLearningActivityAssetIDMap.ContainsKey(_mainSystemLearningActivityAssetID) ? _localLearningActivityAssetMainSystemIDToLocalLearningActivityAssetIDMap[_mainSystemLearningActivityAssetID] : (int?)null;

				if (_learningActivityAssetID == null)
				{
					AppLogger.Warn($"ProcessActivityAssetViewHistoryData cannot find asset with MainSystemID {_mainSystemLearningActivityAssetID} on local device");
					continue;
				}

				// Same lookup for the user activity. Activities without a server ID are not in the
				// map, so their history is skipped with a warning.
				int? _targetUserLearningActivityID = _userLearningActivityMainSystemIDToUserLearningActivityIDMap.ContainsKey(_mainSystemUserLearningActivityID) ? _userLearningActivityMainSystemIDToUserLearningActivityIDMap[_mainSystemUserLearningActivityID] : (int?)null;

				if (_targetUserLearningActivityID == null)
				{
					AppLogger.Warn($"ProcessActivityAssetViewHistoryData cannot find user activity with MainSystemID {_mainSystemUserLearningActivityID} on local device");
					continue;
				}

				// Linear search over the list, which also holds records created earlier in this
				// loop. A second entry for the same pair therefore updates that record.
				var _assetViewHistory = _assetViewHistoryList.Where(x => x.UserLearningActivityID == _targetUserLearningActivityID && x.LearningActivityAssetID == _learningActivityAssetID).FirstOrDefault();

				//We dont update if user already has pending asset view history locally waiting to be synced back to server.
				if (_assetViewHistory == null || !_assetViewHistory.DoSync)
				{
					if (_assetViewHistory == null)
					{
						_assetViewHistory = new LearningActivityAssetViewHistory();
						_assetViewHistory.UserLearningActivityID = _targetUserLearningActivityID.Value;
						_assetViewHistory.LearningActivityAssetID = _learningActivityAssetID.Value;
						_assetViewHistoryList.Add(_assetViewHistory);
					}

					// A missing token, an empty string or a literal pair of quotes all mean no
					// view time; a JSON null also lands here because its text is empty. Anything
					// else goes to DateTime.Parse, which uses the current culture and throws on
					// text it cannot read.
					if ((_assetViewHistoryJsonObj["LastViewedTime"] != null) && (_assetViewHistoryJsonObj["LastViewedTime"].ToString() != "") && (_assetViewHistoryJsonObj["LastViewedTime"].ToString() != "\"\""))
					{
						_assetViewHistory.LastViewedTime = DateTime.Parse(_assetViewHistoryJsonObj["LastViewedTime"].Value<string>());
					}
					else
					{
						_assetViewHistory.LastViewedTime = null;
					}

					_assetViewHistory.ElapsedTimeInSeconds = _assetViewHistoryJsonObj.ParseNullableValue<int?>("ElapsedTimeInSeconds");
					_assetViewHistory.EngagementTimeInSeconds = _assetViewHistoryJsonObj.ParseNullableValue<int?>("EngagementTimeInSeconds");
					// Overwritten on every merge, so the record keeps the server ID of the last
					// entry for this pair.
					_assetViewHistory.MainSystemID = _assetViewHistoryJsonObj["LearningActivityAssetViewHistoryID"].Value<int>();
					// Cannot miss, because the asset ID came from a map built from the same asset
					// list.
					var _localLearningActivityAsset = _localLearningActivityAssetIDToLearningActivityAssetMap[_assetViewHistory.LearningActivityAssetID];
					var _userSCORMModuleDictionaryKey = string.Format(_userSCORMModuleMapDictionaryKeyFormat, _assetViewHistory.UserLearningActivityID, _assetViewHistory.LearningActivityAssetID);
					// Null when the user has no SCORM module for this asset. The finished-status
					// calculation receives that null as is.
					var _localUserSCORMModule = _userSCORMModuleDictionaryByUserLearningActivityIDAndLocalLearningActivityAssetIDKeyFormatDictionary.ContainsKey(_userSCORMModuleDictionaryKey) ? _userSCORMModuleDictionaryByUserLearningActivityIDAndLocalLearningActivityAssetIDKeyFormatDictionary[_userSCORMModuleDictionaryKey] : null;

					_assetViewHistory.CalculateAndUpdateHasFinishedStatus(_localLearningActivityAsset, _localUserSCORMModule);
				}
			}

			// Saves every loaded record, including pending ones the loop left unchanged.
			LearningActivityAssetViewHistory.SaveAll(_assetViewHistoryList);

			return true;
		}

		/// <summary>
		/// Mirrors the server's registrations for these activities. It upserts those whose session
		/// and user are both known locally, then deletes local ones the server no longer lists.
		/// Always returns true.
		/// </summary>
		public static bool ProcessUserLiveLearningActivitySessionRegistrationList(JArray aUserLiveActivitySessionRegistrationJsonArr, List<UserLearningActivity> aUserLearningActivityList)
		{
			var _localMainSystemIDToLiveLearningActivitySessionIDMap = LiveLearningActivitySession.GetMainSystemIDToLiveLearningActivitySessionIDMap();
			var _localMainSystemIDToUserIDMap = User.GetMainSystemIDToUserIDMap();

			var _userLearningActivityIDList = aUserLearningActivityList.Select(x => x.UserLearningActivityID).ToList();

			var _userLiveActivitySessionRegistrationJsonArr = aUserLiveActivitySessionRegistrationJsonArr;

			var _userLiveLearningActivitySessionRegistrationList = UserLiveLearningActivitySessionRegistration.GetUserLiveLearningActivitySessionRegistrationListByUserActivityIDList(_userLearningActivityIDList);
			// Unlike the other merges, this map holds every loaded registration, so duplicate
			// MainSystemIDs among them throw.
			var _mainSystemIDToUserLiveLearningActivitySessionRegistrationMap = _userLiveLearningActivitySessionRegistrationList.ToDictionary(
				x => x.MainSystemID, x => x);

			HashSet<int> _remoteUserLiveLearningActivitySessionRegistrationIDSet = new HashSet<int>();

			foreach (JObject _jobjUserLiveActivitySessionRegistration in _userLiveActivitySessionRegistrationJsonArr)
			{
				int _remoteUserLiveLearningActivitySessionRegistrationID = _jobjUserLiveActivitySessionRegistration.Value<int>("UserLiveLearningActivitySessionRegistrationID");
				int _remoteLiveLearningActivitySessionID = _jobjUserLiveActivitySessionRegistration.Value<int>("LiveLearningActivitySessionID");
				int _remoteUserID = _jobjUserLiveActivitySessionRegistration.Value<int>("UserID");

				// Recorded before the session and user check, so a local registration whose
				// session or user is not yet on the device is kept, not deleted.
				_remoteUserLiveLearningActivitySessionRegistrationIDSet.Add(_remoteUserLiveLearningActivitySessionRegistrationID);

				//Ensure LiveLearningActivitySession is already synced first
				if (_localMainSystemIDToLiveLearningActivitySessionIDMap.ContainsKey(_remoteLiveLearningActivitySessionID) && _localMainSystemIDToUserIDMap.ContainsKey(_remoteUserID))
				{
					UserLiveLearningActivitySessionRegistration _userLiveLearningActivitySessionRegistration = null;
					if (_mainSystemIDToUserLiveLearningActivitySessionRegistrationMap.ContainsKey(_remoteUserLiveLearningActivitySessionRegistrationID))
					{
						// Existing registrations are updated in place. Unlike modules and
						// sections, no DoSync flag is changed here.
						_userLiveLearningActivitySessionRegistration = _mainSystemIDToUserLiveLearningActivitySessionRegistrationMap[_remoteUserLiveLearningActivitySessionRegistrationID];
					}
					else
					{
						_userLiveLearningActivitySessionRegistration = new UserLiveLearningActivitySessionRegistration();
						_userLiveLearningActivitySessionRegistration.MainSystemID = _remoteUserLiveLearningActivitySessionRegistrationID;
						_userLiveLearningActivitySessionRegistrationList.Add(_userLiveLearningActivitySessionRegistration);
						_mainSystemIDToUserLiveLearningActivitySessionRegistrationMap.Add(_remoteUserLiveLearningActivitySessionRegistrationID, _userLiveLearningActivitySessionRegistration);
					}

					//Update the registration with JSON remote data
					_userLiveLearningActivitySessionRegistration.UpdateDataFromJSONString(_jobjUserLiveActivitySessionRegistration, _localMainSystemIDToUserIDMap, _localMainSystemIDToLiveLearningActivitySessionIDMap);
				}
			}
			//Save user live learning activity session registrations
			UserLiveLearningActivitySessionRegistration.SaveAll(_userLiveLearningActivitySessionRegistrationList);

			//Perform clean up
			var _localUserLiveLearningActivitySessionRegistrationIDDelList = _userLiveLearningActivitySessionRegistrationList.Where(x => !_remoteUserLiveLearningActivitySessionRegistrationIDSet.Contains(x.MainSystemID)).Select(x => x.UserLiveLearningActivitySessionRegistrationID).ToList();
			// Runs after SaveAll, so new records are already stored. They never reach the delete
			// list because their server IDs are in the set. An empty server array deletes every
			// loaded registration for these activities.
			if (_localUserLiveLearningActivitySessionRegistrationIDDelList.Count > 0)
			{
				UserLiveLearningActivitySessionRegistration.DeleteUserLiveLearningActivitySessionRegistrationByUserLiveLearningActivitySessionRegistrationIDList(_localUserLiveLearningActivitySessionRegistrationIDDelList);
			}

			return true;
		}
	}
}
