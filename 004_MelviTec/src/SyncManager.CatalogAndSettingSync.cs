/*
 * Sends locally flagged changes to the server (favourite flags on catalog activities, asset view
 * history, uploaded document files) and pulls server-side client settings and category data into
 * the local store. Most async methods run their body through WrapSyncTryCatch with a label and
 * pass its bool straight back, so false means an early exit or whatever that wrapper returns.
 * Local rows are linked to server rows through MainSystemID, and push methods translate local keys
 * to those IDs before sending. SyncActivityAndExamContentData chains content pulls and throttles
 * them through AppSession.LastContentDataSyncDate. PerformProgramEventKioskDataSync runs kiosk
 * syncs while holding the shared sync mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static MelviTec.WebserviceHelper;
using MelviTec.BusinessModel;
using Newtonsoft.Json;
using MelviTec.Constant;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Diagnostics;
using MelviTec.Constant;

namespace MelviTec
{
	public static partial class SyncManager
	{
		/// <summary>
		/// Pushes every UserLearningActivityCatalog row flagged DoSync, sending server user and
		/// activity IDs in place of local keys. The dictionary indexers throw KeyNotFoundException
		/// when a row's user or activity has no main system ID entry, so those must already be
		/// pushed.
		/// </summary>
		private static async Task<bool> PushUserActivityCatalogData()
		{
			bool _returnVal = await WrapSyncTryCatch("PushUserAssignmentData", async () =>
			{
				List<UserLearningActivityCatalog> _userActivityCatalogToSyncList = UserLearningActivityCatalog.GetDoSyncUserLearningActivityCatalogList();
				// With nothing flagged, no web call is made and the method still reports success.
				if (_userActivityCatalogToSyncList.Count > 0)
				{
					Dictionary<int, int> _userLocalIDToMainSystemIDMap = User.GetUserIDToMainSystemIDMap();
					Dictionary<int, int> _learningActivityIDToMainSystemIDMap = LearningActivity.GetLearningActivityIDToMainSystemIDMap();

					List<SyncUserCatalogActivityPostData> _postDataObjList = new List<SyncUserCatalogActivityPostData>();
					foreach (var _currUserActivityCatalogToSync in _userActivityCatalogToSyncList)
					{
						var _currPostDataObj = new SyncUserCatalogActivityPostData();
						_currPostDataObj.UserID = _userLocalIDToMainSystemIDMap[_currUserActivityCatalogToSync.UserID];
						_currPostDataObj.ActivityID = _learningActivityIDToMainSystemIDMap[_currUserActivityCatalogToSync.LearningActivityID];
						_currPostDataObj.IsFavorite = _currUserActivityCatalogToSync.IsFavorite;
						_postDataObjList.Add(_currPostDataObj);
					}
					await WebserviceHelper.PushUserActivityCatalogData(_postDataObjList);

					// Flags are cleared only after the push call returns; if it throws, these
					// lines never run and the rows are sent again on the next sync.
					foreach (var _currUserActivityCatalogToSync in _userActivityCatalogToSyncList)
					{
						_currUserActivityCatalogToSync.DoSync = false;
					}
					UserLearningActivityCatalog.SaveAll(_userActivityCatalogToSyncList);
				}

				return true;
			});
			return _returnVal;
		}

		/// <summary>
		/// Uploads a document's file, then stores the server's DocumentID and re-points the
		/// document at the server-chosen path under AppConfig.AssetFolderRelativePath. When
		/// aDoSaveDocument is false the caller must save the document, or the new ID and path exist
		/// only in memory.
		/// </summary>
		public static async Task<bool> PushDocumentFile(Document aDocument, bool aDoSaveDocument)
		{
			bool _returnVal = await WrapSyncTryCatch("PushDocumentFile", async () =>
			{
				string _filePath = FileUtility.GetAbsoluteFilePath(aDocument.RelativeFilePath);

				// tell the server where to save the document and get back a main system id. 
				int _documentType = aDocument.DocumentTypeID;
				var _webserviceResponseString = await WebserviceHelper.PushDocumentFile(_filePath, aDocument.DocumentTypeID, aDocument.DocumentName, Path.GetFileName(aDocument.RelativeFilePath), aDocument.DocumentDuration);


				JObject _serverResponseObj = null;
				// An unparseable response returns before anything on the document changes, so it
				// keeps its old ID and path and the local file is not deleted.
				if (!Utility.TryParseJson("PushDocumentFile", _webserviceResponseString, out _serverResponseObj))
				{
					return false;
				}
				aDocument.MainSystemID = _serverResponseObj.Value<int>("DocumentID");

				// update local file path
				var _previousRelativeFilePath = aDocument.RelativeFilePath;
				var _newReletiveFilePath = Path.Combine(AppConfig.AssetFolderRelativePath, _serverResponseObj.Value<string>("RelativeFilePath"));
				// The old absolute path is resolved before RelativeFilePath is overwritten;
				// resolved afterwards it would name the new location.
				var _previousAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(_previousRelativeFilePath);

				aDocument.RelativeFilePath = _newReletiveFilePath;
				if (aDoSaveDocument)
				{
					aDocument.Save();
				}
				// The old file is removed only after the document points at the new path, so the
				// record never refers to a deleted file.
				File.Delete(_previousAbsoluteFilePath);

				return true;
			});
			return _returnVal;
		}

		/// <summary>
		/// Pushes asset view history rows flagged DoSync, translating local user-activity and asset
		/// keys to server IDs.
		/// </summary>
		public static async Task<bool> PushActivityAssetViewHistoryData()
		{
			bool _returnVal = await WrapSyncTryCatch("PushDocumentFile", async () =>
			{
				// The join keeps only history whose user learning activity already has a
				// MainSystemID, so every lookup in the first map below succeeds; rows whose
				// activity is not yet on the server stay flagged and wait for a later run.
				List<LearningActivityAssetViewHistory> _assetHistoryToSyncList = LearningActivityAssetViewHistory.GetLearningActivityAssetViewHistorysBySQL(
									"SELECT tblLearningActivityAssetViewHistory.* FROM tblLearningActivityAssetViewHistory INNER JOIN tblUserLearningActivity  " +
									"ON tblLearningActivityAssetViewHistory.fkUserLearningActivityID = tblUserLearningActivity.pkUserLearningActivityID " +
									 "WHERE tblUserLearningActivity.MainSystemID IS NOT NULL AND tblLearningActivityAssetViewHistory.DoSync=1");
				// Returning here also guarantees the IN list built below is never empty.
				if (_assetHistoryToSyncList.Count == 0)
				{
					return true;
				}
				Dictionary<int, int> _userLearningActivityIDToMainSystemID = SQL.ExecuteIntIntDictionary(
					@"SELECT pkUserLearningActivityID, MainSystemID FROM tblUserLearningActivity WHERE MainSystemID IS NOT NULL");
				Dictionary<int, int> _learningActivityAssetIDToMainSystemID = SQL.ExecuteIntIntDictionary(
					@"SELECT pkLearningActivityAssetID, MainSystemID FROM tblLearningActivityAsset");


				List<SyncActivityAssetViewHistoryPostData> _postDataObjList = new List<SyncActivityAssetViewHistoryPostData>();
				foreach (var _currAssetHistoryToSync in _assetHistoryToSyncList)
				{
					var _currPostDataObj = new SyncActivityAssetViewHistoryPostData();
					_currPostDataObj.UserLearningActivityID = _userLearningActivityIDToMainSystemID[_currAssetHistoryToSync.UserLearningActivityID];
					_currPostDataObj.LearningActivityAssetID = _learningActivityAssetIDToMainSystemID[_currAssetHistoryToSync.LearningActivityAssetID];
					_currPostDataObj.LastViewedTime = _currAssetHistoryToSync.LastViewedTime;
					_currPostDataObj.ElapsedTimeInSeconds = _currAssetHistoryToSync.ElapsedTimeInSeconds;
					_currPostDataObj.EngagementTimeInSeconds = _currAssetHistoryToSync.EngagementTimeInSeconds;
					_postDataObjList.Add(_currPostDataObj);
				}
				AppLogger.Debug(string.Format("Pushing {0} activity asset histories to the server", _postDataObjList.Count()));
				await WebserviceHelper.PushActivityAssetViewHistory(_postDataObjList);


				// For rows with IDs 4, 7 and 9 the update reads "IN (4,7,9)". Only rows read in
				// this run are cleared, so history flagged after the select stays pending.
				var _syncAssetHistoryIDs = _assetHistoryToSyncList.Select(x => x.LearningActivityAssetViewHistoryID).ToList();

				SQL.ExecuteNonQuery(string.Format(
					@"UPDATE tblLearningActivityAssetViewHistory SET DoSync=0 WHERE pkLearningActivityAssetViewHistoryID IN ({0})",
					string.Join(",", _syncAssetHistoryIDs))
					);

				return true;
			});
			return _returnVal;
		}

		/// <summary>
		/// Makes sure a local row exists for every ClientSettingCode, refreshes non-LocalOnly rows
		/// from the server, and saves the whole list once at the end. Any failed refresh returns
		/// false before SaveAll, so nothing from this run is stored, including newly created blank
		/// rows. When an intro video or cover URL changes, the cached local file is deleted and its
		/// path setting cleared, so the local path no longer refers to a file for the old URL.
		/// </summary>
		public async static Task<bool> SyncClientSettingData()
		{
			bool _returnVal = await WrapSyncTryCatch("SyncClientSettingData", async () =>
			{
				List<BusinessModel.ClientSetting> _localSettingList = BusinessModel.ClientSetting.GetAllClientSettings();

				var _clientSettingValues = Enum.GetValues(typeof(Constant.ClientSetting.ClientSettingCode));

				bool _isIntroVideoUrlChanged = false;
				bool _isIntroVideoCoverUrlChanged = false;

				// The loop variable is int, so each boxed enum value is unboxed as int; this
				// relies on the enum's underlying type being int.
				foreach (int _settingCode in _clientSettingValues)
				{
					// process for each client setting code
					Constant.ClientSetting.ClientSettingCode _settingCodeEnumObj = (Constant.ClientSetting.ClientSettingCode)_settingCode;
					// The name depends on the current device info, so one code can map to
					// different server names on different devices.
					string _settingName = Constant.ClientSetting.GetClientSettingNameBySettingCode(_settingCodeEnumObj, AppSession.CurrentDeviceInfo);
					Constant.ClientSetting.ClientSettingType _settingType = Constant.ClientSetting.GetClientSettingTypeBySettingCode(_settingCodeEnumObj);

					BusinessModel.ClientSetting _localSettingObj = _localSettingList.Where(x => x.SettingCode == _settingCode).FirstOrDefault();

					// Missing codes get a blank row in the shared list; the later SaveAll inserts
					// it along with the rest.
					if (_localSettingObj == null)
					{
						_localSettingObj = new BusinessModel.ClientSetting();
						_localSettingObj.SettingCode = _settingCode;
						_localSettingObj.SettingName = _settingName;
						_localSettingObj.SettingValue = string.Empty;
						_localSettingList.Add(_localSettingObj);
					}

					// process remote system settings
					if (_settingType != Constant.ClientSetting.ClientSettingType.LocalOnly)
					{
						// Captured before the call because UpdateClientSettingFromServer
						// overwrites SettingValue on this same object.
						string _previousStringValue = _localSettingObj.SettingValue;
						bool _updateSuccess = await UpdateClientSettingFromServer(_localSettingObj);
						if (!_updateSuccess)
						{
							return false;
						}

						if (_settingCode == (int)Constant.ClientSetting.ClientSettingCode.IntroVideoRemoteURL
							&& _previousStringValue != _localSettingObj.SettingValue)
						{
							_isIntroVideoUrlChanged = true;
						}
						else if (_settingCode == (int)Constant.ClientSetting.ClientSettingCode.IntroVideoCoverRemoteURL
							&& _previousStringValue != _localSettingObj.SettingValue)
						{
							_isIntroVideoCoverUrlChanged = true;
						}

					}
				}

				if (_isIntroVideoUrlChanged)
				{
					var _movieUrlClientSetting = _localSettingList.Where(x => x.SettingCode == (int)Constant.ClientSetting.ClientSettingCode.IntroVideoLocalFilePath).FirstOrDefault();
					// The loop above added a row for every enum code, so this lookup always finds
					// one; an empty path means no cached file to remove.
					if (!string.IsNullOrEmpty(_movieUrlClientSetting.SettingValue))
					{
						var _previousAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(_movieUrlClientSetting.SettingValue);
						// delete previous file. does not save. will save with _localSettingList that contain all settings. 
						if (File.Exists(_previousAbsoluteFilePath))
						{
							File.Delete(_previousAbsoluteFilePath);
						}
						// Cleared in memory only; the SaveAll at the end of the method stores it.
						_movieUrlClientSetting.SettingValue = "";
					}
				}

				if (_isIntroVideoCoverUrlChanged)
				{
					// As with the video, the loop guarantees a row exists for this code.
					var _coverImageClientSetting = _localSettingList.Where(x => x.SettingCode == (int)Constant.ClientSetting.ClientSettingCode.IntroVideoCoverLocalFilePath).FirstOrDefault();
					if (!string.IsNullOrEmpty(_coverImageClientSetting.SettingValue))
					{
						var _previousAbsoluteFilePath = FileUtility.GetAbsoluteFilePath(_coverImageClientSetting.SettingValue);
						// delete previous file. does not save. will save with _localSettingList that contain all settings. 
						if (File.Exists(_previousAbsoluteFilePath))
						{
							File.Delete(_previousAbsoluteFilePath);
						}
						_coverImageClientSetting.SettingValue = "";
					}
				}

				// One save stores new rows, server values and cleared local paths together.
				BusinessModel.ClientSetting.SaveAll(_localSettingList);
				AppLogger.Info("Synced AppSetting Data");
				return true;
			});
			return _returnVal;
		}

		/// <summary>
		/// Overwrites the given object in place and does not save it. RemoteSystemSetting reads
		/// "SettingValue" from the system setting endpoint, RemoteConfiguration reads "ConfigValue"
		/// from the configuration endpoint, and any other type returns true with the object
		/// untouched.
		/// </summary>
		public static async Task<bool> UpdateClientSettingFromServer(BusinessModel.ClientSetting clientSetting)
		{
			bool _returnVal = await WrapSyncTryCatch("UpdateClientSetting", async () =>
			{
				Constant.ClientSetting.ClientSettingCode _settingCodeEnumObj = (Constant.ClientSetting.ClientSettingCode)clientSetting.SettingCode;
				string _settingName = Constant.ClientSetting.GetClientSettingNameBySettingCode(_settingCodeEnumObj, AppSession.CurrentDeviceInfo);
				Constant.ClientSetting.ClientSettingType _settingType = Constant.ClientSetting.GetClientSettingTypeBySettingCode(_settingCodeEnumObj);
				BusinessModel.ClientSetting _clientSettingToUpdate = clientSetting;
				if (_settingType != Constant.ClientSetting.ClientSettingType.LocalOnly)
				{
					if (_settingType == Constant.ClientSetting.ClientSettingType.RemoteSystemSetting)
					{
						string _response = await WebserviceHelper.GetSystemSettingBySettingName(_settingName);
						// A null or empty response is a failure, logged as a warning and returned
						// as false so the caller aborts before saving.
						if (_response != null && _response != "")
						{
							JObject _responseObj = null;
							if (!Utility.TryParseJson("SyncClientSettingData RemoteSystemSetting", _response, out _responseObj))
							{
								return false;
							}
							_clientSettingToUpdate.SettingCode = (int)_settingCodeEnumObj;
							_clientSettingToUpdate.SettingName = _settingName;
							_clientSettingToUpdate.SettingValue = _responseObj.Value<string>("SettingValue");
						}
						else
						{
							AppLogger.Warn(string.Format("Empty response obj for {0} setting", _settingName));
							return false;
						}
					}
					else if (_settingType == Constant.ClientSetting.ClientSettingType.RemoteConfiguration)
					{
						string _response = await WebserviceHelper.GetClientConfigurationByConfigName(_settingName);
						if (_response != null && _response != "")
						{
							JObject _responseObj = null;
							if (!Utility.TryParseJson("SyncClientSettingData RemoteConfiguration", _response, out _responseObj))
							{
								return false;
							}
							_clientSettingToUpdate.SettingCode = (int)_settingCodeEnumObj;
							_clientSettingToUpdate.SettingName = _settingName;
							_clientSettingToUpdate.SettingValue = _responseObj.Value<string>("ConfigValue");
						}
						else
						{
							AppLogger.Warn(string.Format("Empty response obj for {0} configuration", _settingName));
							return false;
						}
					}
				}
				return true;
			});
			return _returnVal;
		}

		/// <summary>
		/// Asks the server to refresh the user's purchase history and returns the server's
		/// IsSuccessful flag. A user without a MainSystemID, or an empty response, yields false
		/// with no request or no result.
		/// </summary>
		public static async Task<bool> ServerUpdateUserPurchaseHistory(User aUser)
		{
			bool _returnVal = await WrapSyncTryCatch("ServerUpdateUserPurchaseHistory", async () =>
			{
				AppLogger.Debug("Sending user purchase history update request");
				if (aUser.MainSystemID == null)
				{
					return false;
				}

				string _response = await WebserviceHelper.ServerUpdateUserPurchaseHistory(aUser.MainSystemID.Value);
				if (_response != null && _response != "")
				{
					ReturnMessage _responseObj = JsonConvert.DeserializeObject<ReturnMessage>(_response);
					return _responseObj.IsSuccessful;
				}
				return false;
			});
			return _returnVal;
		}

		/// <summary>
		/// Upserts downloaded categories by MainSystemID in two passes, returning false after
		/// logging any exception. Local categories missing from the JSON are kept, not deleted. A
		/// duplicate MainSystemID among local rows makes Dictionary.Add throw, which ends the
		/// method with false.
		/// </summary>
		public static bool ProcessDownloadedCategoryData(string aCategoryJsonString)
		{
			try
			{
				List<Category> _localCategoryList = Category.GetAllCategorys();
				Dictionary<int, Category> _categoryMainSystemIDMapping = new Dictionary<int, Category>();

				foreach (var _category in _localCategoryList)
				{
					_categoryMainSystemIDMapping.Add(_category.MainSystemID, _category);
				}

				JArray _responseCategoryJsonArray;
				if (!Utility.TryParseJsonArray("ProcessDownloadedCategoryData", aCategoryJsonString, out _responseCategoryJsonArray))
				{
					return false;
				}

				foreach (JObject _categoryJsonObj in _responseCategoryJsonArray)
				{
					Category _targetCategory;
					if (_categoryMainSystemIDMapping.ContainsKey(_categoryJsonObj.Value<int>("CategoryID")))
					{
						_targetCategory = _categoryMainSystemIDMapping[_categoryJsonObj.Value<int>("CategoryID")];
					}
					else
					{
						_targetCategory = new Category();
						_targetCategory.MainSystemID = _categoryJsonObj.Value<int>("CategoryID");
						_targetCategory.ParentCategoryID = null;
						_localCategoryList.Add(_targetCategory);

						_categoryMainSystemIDMapping.Add(_targetCategory.MainSystemID, _targetCategory);
					}

					_targetCategory.CategoryName = _categoryJsonObj.Value<string>("CategoryName");
					_targetCategory.ExpandedCategoryName = _categoryJsonObj.Value<string>("ExpandedCategoryName");
					_targetCategory.DisplayOrder = _categoryJsonObj.Value<int>("DisplayOrder");
				}
				// The first save must happen before parents are linked, because the second pass
				// reads the local CategoryID of every mapped category, new ones included.
				Category.SaveAll(_localCategoryList);

				// update parent
				foreach (JObject _categoryJsonObj in _responseCategoryJsonArray)
				{
					Category _targetCategory = _categoryMainSystemIDMapping[_categoryJsonObj.Value<int>("CategoryID")];
					// A missing ParentID, an empty string, or text made only of two quote
					// characters all count as no parent.
					if (_categoryJsonObj["ParentID"] != null && _categoryJsonObj["ParentID"].ToString() != "" && _categoryJsonObj["ParentID"].ToString() != "\"\"")
					{
						_targetCategory.ParentCategoryID = _categoryMainSystemIDMapping[_categoryJsonObj.Value<int>("ParentID")].CategoryID;
					}
					else
					{
						_targetCategory.ParentCategoryID = null;
					}

				}
				Category.SaveAll(_localCategoryList);

				return true;
			}
			catch (Exception _ex)
			{
				AppLogger.Error(_ex.ToString());
				return false;
			}
		}

		/// <summary>
		/// Pulls exam and learning activity content in a fixed order, each step running only if all
		/// earlier steps succeeded. Unless forced, it skips and reports success when the last full
		/// sync is too recent: with a 15-minute interval and a last sync at 10:00, a call at 10:10
		/// is skipped and one at 10:20 runs.
		/// </summary>
		private async static Task<bool> SyncActivityAndExamContentData(bool aForceSync = false)
		{
			if (!aForceSync &&  AppSession.LastContentDataSyncDate != null && AppSession.LastContentDataSyncDate.Value.AddMinutes(c_contentDataMinimumSyncIntervalInMinutes) > DateTime.UtcNow)
			{
				AppLogger.Debug(string.Format("Skipping sync of Learning Activity/Exam Content as sync is completed {0:0.00} minutes ago", (DateTime.UtcNow - AppSession.LastContentDataSyncDate.Value).TotalMinutes));
				return true;
			}

			Stopwatch _stopwatch = new Stopwatch();
			_stopwatch.Start();
			bool _returnVal = true;

			_returnVal = await SyncExamDataFromServer();
			// Elapsed times in these logs are cumulative since the stopwatch started, not per
			// step.
			AppLogger.Debug(string.Format("[SyncActivityAndExamContentData] Sync Exam Data - {0:0.00} s elapsed", _stopwatch.Elapsed.TotalSeconds));

			if (_returnVal)
			{
				_returnVal = await SyncShadowExamDataFromServer();
			}

			if (_returnVal)
			{
				_returnVal = await SyncModifiedQuestions();
			}
			AppLogger.Debug(string.Format("[SyncActivityAndExamContentData] Sync Modified Questions - {0:0.00} s elapsed", _stopwatch.Elapsed.TotalSeconds));

			if (_returnVal)
			{
				_returnVal = await SyncLearningActivityListDataFromServer();
			}
			AppLogger.Debug(string.Format("[SyncActivityAndExamContentData] Learning Activity List Data - {0:0.00} s elapsed", _stopwatch.Elapsed.TotalSeconds));

			if (_returnVal)
			{
				_returnVal = await SyncModifiedLearningActivityContent();
			}
			AppLogger.Debug(string.Format("[SyncActivityAndExamContentData] Sync Modified Learning Activity Content- {0:0.00} s elapsed", _stopwatch.Elapsed.TotalSeconds));

			// The timestamp moves only when every step succeeded, so after a failure the next call
			// is not throttled and retries at once.
			if (_returnVal)
			{
				AppSession.LastContentDataSyncDate = DateTime.UtcNow;
			}

			_stopwatch.Stop();
			return _returnVal;
		}

		/// <summary>
		/// Runs kiosk user data sync, then kiosk modified activity sync only if the first
		/// succeeded, while holding the sync mutex.
		/// </summary>
		public async static Task<bool> PerformProgramEventKioskDataSync(ProgramEvent aProgramEvent)
		{
			try
			{
				await AcquireMutex("PerformProgramEventKioskDataSync");
				bool _returnVal = true;

				if (_returnVal)
				{
					_returnVal = await SyncKioskEventUserData(aProgramEvent);
				}

				if (_returnVal)
				{
					_returnVal = await SyncKioskModeModifiedUserActivity(aProgramEvent);
				}

				return _returnVal;
			}
			finally
			{
				// The finally releases the mutex even when a step throws, so later syncs are not
				// blocked.
				ReleaseMutex();
			}
		}

	}
}
