/*
 * Checks every locally downloaded learning activity against the server's current content and
 * brings the local database back in line with it. The method sends each activity's remote ID and
 * download date, parses the JSON array the server returns, and preloads the local assets, modules,
 * sections, property values and information rows once, grouped by local activity ID. For each
 * returned activity it marks the activity for re-download when assets, modules or sections are
 * missing or moved, upserts property values and information, and deletes local rows the server no
 * longer lists. It then saves the activities with a cleared or fresh DownloadDate, and for those
 * needing re-download it clears the user download flags and refreshes any live download managers.
 */
#region NAMESPACES

#region SYSTEM

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

#endregion

#region NEWTONSOFT JSON

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

#region PROJECT

using MelviTec.BusinessModel;
using static MelviTec.WebserviceModel.Request;

#endregion

#endregion

namespace MelviTec
{
public static partial class SyncManager
{
#region User Sync

/// <summary>
/// Runs the whole comparison inside WrapSyncTryCatch under its own name and returns what the
/// wrapper returns. The inner lambda yields true when there is nothing to compare or the comparison
/// finished, and false only when the server reply cannot be parsed as a JSON array.
/// </summary>
async static Task<bool> SyncModifiedLearningActivityContent()
{
    var result = await WrapSyncTryCatch(functionIdentifier: "SyncModifiedLearningActivityContent",
                                        functionToExecute: async () =>
                                        {

                                            // One request entry per downloaded activity, pairing
                                            // the server-side ID with the date the local copy was
                                            // taken, so the server can judge what changed since
                                            // then.
                                            var _learningActivityRequestList = new List<LearningActivityContentChangeRequestObj>();

                                            var _downloadedActivityList = LearningActivity.GetIsDownloadedLearningActivityList();

                                            // With nothing downloaded there is nothing to compare,
                                            // so the webservice is not called at all and the sync
                                            // counts as successful.
                                            if (_downloadedActivityList.Count == 0)
                                            {
                                                return true;
                                            }

                                            // Local primary keys, used only to pull the child rows
                                            // of these activities from the local tables.
                                            var _downloadedActivityIDList = _downloadedActivityList.Select(x => x.LearningActivityID).ToList();

                                            // Lets each activity in the server reply be matched
                                            // back to its local row by remote ID; a repeated
                                            // MainSystemID among downloaded activities makes
                                            // ToDictionary throw.
                                            var _activityMainSystemIDToObjMap = _downloadedActivityList.ToDictionary(x => x.MainSystemID, x => x);

                                            foreach (var _downloadedActivity in _downloadedActivityList)
                                            {
                                                var _request = new LearningActivityContentChangeRequestObj();

                                                _request.LearningActivityID = _downloadedActivity.MainSystemID;
                                                // Reading .Value throws when DownloadDate is null,
                                                // so every activity returned as downloaded is
                                                // expected to carry a download date.
                                                _request.DownloadDate = _downloadedActivity.DownloadDate.Value;

                                                _learningActivityRequestList.Add(_request);
                                            }

                                            var _changesJsonString = await WebserviceHelper.GetLearningActivityContentChanges(_learningActivityRequestList);

                                            // A reply that does not parse as a JSON array ends the
                                            // sync with false, before any local row is touched.
                                            if (Utility.TryParseJsonArray(methodName: "SyncModifiedLearningActivityContent", jsonString: _changesJsonString, result: out var _learningActivityJArray) == false)
                                            {
                                                return false;
                                            }

                                            // An empty reply means no activity changed; the child
                                            // tables are then not loaded and no activity is saved
                                            // or flagged.
                                            if (_learningActivityJArray.Count > 0)
                                            {
                                                //Part of optimizing the code a bit to have these helper Dictionaries and Lists:
                                                //Originally, for each of the searches, the code will iterate through the entire table EACH TIME we are doing a sub-iteration for each activity
                                                //So for each sub-iteration, we add additional factor of #OfActivityDownloaded * TableSize, which could end up slowing the code a lot
                                                //The below code instead save a copy of the table ahead of time, then create a Hashmap of [ParentID : ChildObjList]
                                                //It allows our sub-iteration per learningactivity to be primarily a linear search of the parent's ID, essentially reducing the factor
                                                //It should still do the same thing, but going through the loops in a much faster way

                                                var _downloadedActivityAssetList = LearningActivityAsset.GetLearningActivityAssetsByLearningActivityIDList(_downloadedActivityIDList);

                                                // Modules, sections, property values and information
                                                // are all loaded once for the full ID list, so the
                                                // per-activity loop below works only from these
                                                // in-memory lists.
                                                var _downloadedActivityModuleList = LearningActivityModule.GetLearningActivityModulesByLearningActivityIDList(_downloadedActivityIDList);

                                                var _downloadedActivityModuleSectionList = LearningActivityModuleSection.GetLearningActivityModuleSectionsByLearningActivityIDList(_downloadedActivityIDList);

                                                var _downloadedActivityPropertyValueList = LearningActivityPropertyValue.GetLearningActivityPropertyValuesByLearningActivityIDList(_downloadedActivityIDList);

                                                var _downloadedActivityInformationList = LearningActivityInformation.GetLearningActivityInformationsByLearningActivityIDList(_downloadedActivityIDList);

                                                // Sections carry only a module ID, so this
                                                // module-to-activity map is what lets sections be
                                                // grouped by activity; a section whose module is not
                                                // in the loaded module list makes the lookup below
                                                // throw.
                                                var _activityModuleIDToActivityIDMap = _downloadedActivityModuleList.ToDictionary(x => x.LearningActivityModuleID, x => x.LearningActivityID); //Flat map between module and activity

                                                // Each grouping keys a list by local activity ID; an
                                                // activity with no rows of a kind gets no key, which
                                                // the per-activity lookups below cover with an empty
                                                // list.
                                                var _activityIDToActivityAssetObjMap = _downloadedActivityAssetList.GroupBy(x => x.LearningActivityID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());

                                                var _activityIDToActivityModuleObjMap = _downloadedActivityModuleList.GroupBy(x => x.LearningActivityID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());

                                                // Example: a section with module ID 12, where module
                                                // 12 belongs to activity 3, lands in the list under
                                                // key 3.
                                                var _activityIDToActivityModuleSectionObjMap = _downloadedActivityModuleSectionList.GroupBy(x => _activityModuleIDToActivityIDMap[x.LearningActivityModuleID]).Select(y => y).ToDictionary(x => x.Key, x => x.ToList()); //Pulling out the ID of activity from the module and matching the map with that

                                                var _activityIDToActivityPropertyValueObjMap = _downloadedActivityPropertyValueList.GroupBy(x => x.LearningActivityID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());

                                                var _activityIDToActivityInformationObjMap = _downloadedActivityInformationList.GroupBy(x => x.LearningActivityID).Select(y => y).ToDictionary(x => x.Key, x => x.ToList());

                                                // Local IDs of activities whose content no longer
                                                // matches the server; filled in the loop and used
                                                // after the save to reset download state.
                                                var _activityIDListForNeedReDownloadList = new List<int>();

                                                // Asset type IDs treated as streamable; they decide
                                                // below whether an asset's path is compared or its
                                                // stream URL is refreshed.
                                                var _streamableLearningActivityAssetTypeIDSet = LearningActivityAssetType.GetStreamableLearningActivityAssetTypeIDSet();

                                                foreach (JObject _learningActivityJObj in _learningActivityJArray)
                                                {
                                                    // The remote reply per activity carries its ID, its
                                                    // full asset list, the module and section ID lists,
                                                    // and the property value and information lists read
                                                    // further down.
                                                    var _learningActivityRemoteSystemID = _learningActivityJObj.Value<int>("LearningActivityID");
                                                    var _learningActivityRemoteAssetJArray = (JArray)_learningActivityJObj["LearningAssetList"];
                                                    var _remoteLearningModuleIDList = JsonConvert.DeserializeObject<List<int>>(_learningActivityJObj["LearningModuleIDList"].ToString());
                                                    var _remoteLearningModuleSectionIDList = JsonConvert.DeserializeObject<List<int>>(_learningActivityJObj["LearningModuleSectionIDList"].ToString());

                                                    // Throws if the server returns an activity ID that
                                                    // was not among the downloaded activities sent in
                                                    // the request.
                                                    var _downloadedActivityObj = _activityMainSystemIDToObjMap[_learningActivityRemoteSystemID];

                                                    // Missing keys fall back to a new empty list, so an
                                                    // activity with no local rows of a kind compares as
                                                    // having none of them.
                                                    var _currentAssetList = _activityIDToActivityAssetObjMap.ContainsKey(_downloadedActivityObj.LearningActivityID) ? _activityIDToActivityAssetObjMap[_downloadedActivityObj.LearningActivityID] : new List<LearningActivityAsset>();

                                                    var _currentModuleList = _activityIDToActivityModuleObjMap.ContainsKey(_downloadedActivityObj.LearningActivityID) ? _activityIDToActivityModuleObjMap[_downloadedActivityObj.LearningActivityID] : new List<LearningActivityModule>();

                                                    var _currentModuleSectionList = _activityIDToActivityModuleSectionObjMap.ContainsKey(_downloadedActivityObj.LearningActivityID) ? _activityIDToActivityModuleSectionObjMap[_downloadedActivityObj.LearningActivityID] : new List<LearningActivityModuleSection>();

                                                    var _currentPropertyValueList = _activityIDToActivityPropertyValueObjMap.ContainsKey(_downloadedActivityObj.LearningActivityID) ? _activityIDToActivityPropertyValueObjMap[_downloadedActivityObj.LearningActivityID] : new List<LearningActivityPropertyValue>();

                                                    var _currentInformationList = _activityIDToActivityInformationObjMap.ContainsKey(_downloadedActivityObj.LearningActivityID) ? _activityIDToActivityInformationObjMap[_downloadedActivityObj.LearningActivityID] : new List<LearningActivityInformation>();

                                                    // Holds a single pair, the activity's remote ID to
                                                    // its local ID, and is passed to every
                                                    // UpdateDataFromJSONString call for this activity;
                                                    // nothing else is added to it.
                                                    var _remoteAssetIDToLocalAssetIDMap = new Dictionary<int, int>();

                                                    _remoteAssetIDToLocalAssetIDMap.Add(_downloadedActivityObj.MainSystemID, _downloadedActivityObj.LearningActivityID);

                                                    // Set by any mismatch in assets, modules or sections
                                                    // and never cleared, so one mismatch is enough to
                                                    // mark the activity for re-download.
                                                    var _assetNeedReDownload = false;

                                                    // Every remote asset ID is recorded before any
                                                    // comparison, so local assets that merely changed
                                                    // path are kept; only IDs absent here are deleted
                                                    // after the loop.
                                                    var _remoteAssetIDSet = new HashSet<int>();

                                                    foreach (JObject _remoteAssetJObj in _learningActivityRemoteAssetJArray)
                                                    {
                                                        var _remoteAssetID = _remoteAssetJObj.Value<int>("LearningActivityAssetID");
                                                        var _remoteAssetTypeID = _remoteAssetJObj.Value<int>("LearningActivityAssetTypeID");

                                                        _remoteAssetIDSet.Add(_remoteAssetID);

                                                        // Local assets are matched to remote ones by
                                                        // MainSystemID through a linear search of this
                                                        // activity's assets only.
                                                        var _localAssetObj = _currentAssetList.Where(x => x.MainSystemID == _remoteAssetID).FirstOrDefault();

                                                        if (_localAssetObj != null)
                                                        {
                                                            var _remoteDownloadPath = _remoteAssetJObj.Value<string>("AssetPath");
                                                            // The remote path is converted to the local relative
                                                            // form so it can be compared directly with the
                                                            // stored AssetPath.
                                                            var _remoteDownloadRelativePath = FileUtility.ConvertRemotePathToLocalRelativePath(_remoteDownloadPath);

                                                            //For downloaded assets
                                                            //If streaming, skipped checking (since it is expected to be different)
                                                            //If not streaming, check if path matched
                                                            //
                                                            //For undownloaded assets
                                                            //If asset is streaming, then it is possible it was an undownloaded asset --> need to update download url
                                                            //If non-streaming, skipped checking (since it is expected to be the same)

                                                            if (_downloadedActivityObj.IsStreamableAssetsDownloaded == true || _streamableLearningActivityAssetTypeIDSet.Contains(_remoteAssetTypeID) == false)
                                                            {
                                                                // A path mismatch flags re-download unless the local
                                                                // asset is a property media file; the continue then
                                                                // skips the stream URL update. This branch runs when
                                                                // the activity's streamable assets were downloaded
                                                                // or the remote type is not streamable, so it never
                                                                // overlaps the branch below.
                                                                if (_localAssetObj.AssetPath != _remoteDownloadRelativePath && _localAssetObj.LearningActivityAssetTypeID != (int)LearningActivityAssetTypeKey.LearningActivityPropertyMediaFile) //if it is property type, let it just be
                                                                {
                                                                    _assetNeedReDownload = true;

                                                                    continue;
                                                                }
                                                            }

                                                            // Example: an activity with streamable assets not
                                                            // downloaded and a remote asset of a streamable type
                                                            // skips the path check and only takes the new stream
                                                            // URL, saved right away on the asset row.
                                                            if (_downloadedActivityObj.IsStreamableAssetsDownloaded == false && _streamableLearningActivityAssetTypeIDSet.Contains(_remoteAssetTypeID) == true)
                                                            {
                                                                _localAssetObj.AssetDownloadURL = _remoteAssetJObj["AssetStreamFullURL"].Value<string>();

                                                                _localAssetObj.Save();
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // A remote asset with no local match means the
                                                            // stored copy lacks content, so the activity must be
                                                            // fetched again.
                                                            _assetNeedReDownload = true;
                                                        }
                                                    }

                                                    // Every module and section ID the server lists must
                                                    // exist locally; any one that is missing flags
                                                    // re-download, and the loops keep going without a
                                                    // break.
                                                    foreach (var _learningModuleRemoteSystemID in _remoteLearningModuleIDList)
                                                    {
                                                        var _remoteModuleObj = _currentModuleList.Where(x => x.MainSystemID == _learningModuleRemoteSystemID).FirstOrDefault();

                                                        if (_remoteModuleObj == null)
                                                        {
                                                            _assetNeedReDownload = true;
                                                        }
                                                    }

                                                    foreach (var _learningModuleSectionRemoteSystemID in _remoteLearningModuleSectionIDList)
                                                    {
                                                        var _remoteModuleSectionObj = _currentModuleSectionList.Where(x => x.MainSystemID == _learningModuleSectionRemoteSystemID).FirstOrDefault();

                                                        if (_remoteModuleSectionObj == null)
                                                        {
                                                            _assetNeedReDownload = true;
                                                            //if asset require update, the flag "_assetNeedRedownload" will be true
                                                        }
                                                    }

                                                    // Property values are upserted rather than compared:
                                                    // existing rows are matched by MainSystemID, unknown
                                                    // IDs get a new row, and each row takes its data
                                                    // from the remote JSON.
                                                    var _remoteLearningActivityPropertyValueJArray = (JArray)_learningActivityJObj["LearningActivityPropertyValueList"];

                                                    var _remotePropertyValueIDSet = new HashSet<int>();

                                                    foreach (JObject _remoteLearningActivityPropertyValueJObj in _remoteLearningActivityPropertyValueJArray)
                                                    {
                                                        var _remoteLearningActivityPropertyValueID = _remoteLearningActivityPropertyValueJObj["LearningActivityPropertyValueID"].Value<int>();

                                                        _remotePropertyValueIDSet.Add(_remoteLearningActivityPropertyValueID);

                                                        var _learningActivityPropertyValue = _currentPropertyValueList.Where(x => x.MainSystemID == _remoteLearningActivityPropertyValueID).FirstOrDefault();

                                                        if (_learningActivityPropertyValue == null)
                                                        {
                                                            _learningActivityPropertyValue = new LearningActivityPropertyValue();

                                                            // New rows go into the shared list for all
                                                            // activities, not the per-activity list, so they are
                                                            // saved below but are not candidates for the
                                                            // extra-row delete.
                                                            _downloadedActivityPropertyValueList.Add(_learningActivityPropertyValue);
                                                        }

                                                        _learningActivityPropertyValue.UpdateDataFromJSONString(_remoteLearningActivityPropertyValueJObj, _remoteAssetIDToLocalAssetIDMap);
                                                    }

                                                    // Saves the whole shared list, so on each activity
                                                    // iteration the rows of every downloaded activity
                                                    // are saved again, including rows added for earlier
                                                    // activities.
                                                    LearningActivityPropertyValue.SaveAll(_downloadedActivityPropertyValueList);

                                                    // Information rows follow the same upsert pattern as
                                                    // property values, using the same single-pair ID
                                                    // map.
                                                    var _remoteLearningActivityInformationJArray = (JArray)_learningActivityJObj["ActivityOverviewInformationList"];


                                                    var _remoteLearningActivityInformationIDSet = new HashSet<int>();

                                                    foreach (JObject _remoteLearningActivityInformationJObj in _remoteLearningActivityInformationJArray)
                                                    {
                                                        var _remoteLearningActivityInformationID = _remoteLearningActivityInformationJObj["LearningActivityInformationID"].Value<int>();

                                                        _remoteLearningActivityInformationIDSet.Add(_remoteLearningActivityInformationID);

                                                        var _learningActivityInformation = _currentInformationList.Where(x => x.MainSystemID == _remoteLearningActivityInformationID).FirstOrDefault();

                                                        if (_learningActivityInformation == null)
                                                        {
                                                            _learningActivityInformation = new LearningActivityInformation();

                                                            _downloadedActivityInformationList.Add(_learningActivityInformation);
                                                        }

                                                        _learningActivityInformation.UpdateDataFromJSONString(_remoteLearningActivityInformationJObj, _remoteAssetIDToLocalAssetIDMap);
                                                    }

                                                    // Like the property value save, this writes the
                                                    // whole shared list, not only this activity's rows.
                                                    LearningActivityInformation.SaveAll(_downloadedActivityInformationList);

                                                    if (_assetNeedReDownload == true)
                                                    {
                                                        // A null DownloadDate together with the queued ID
                                                        // drives the reset below; the change reaches the
                                                        // database through the SaveAll on the activity list
                                                        // after the loop.
                                                        _downloadedActivityObj.DownloadDate = null;

                                                        _activityIDListForNeedReDownloadList.Add(_downloadedActivityObj.LearningActivityID);
                                                    }
                                                    else
                                                    {
                                                        // A fully matching activity gets the current UTC
                                                        // time as its new download date, so the next sync
                                                        // asks only for changes after this check. Activities
                                                        // the server did not return keep their old date.
                                                        _downloadedActivityObj.DownloadDate = DateTime.UtcNow;
                                                    }

                                                    //Delete all additional assets in database
                                                    var _extraAssetList = _currentAssetList.Where(x => !_remoteAssetIDSet.Contains(x.MainSystemID)).ToList();

                                                    // Local assets whose remote ID did not appear in the
                                                    // reply are cascade-deleted, which happens whether
                                                    // or not the activity was flagged for re-download.
                                                    foreach (var _extraAsset in _extraAssetList)
                                                    {
                                                        _extraAsset.CascadeDelete();

                                                        //As we cannot know whether that asset is necessary the currently downloaded sync file until all assets have been checked,
                                                        //just deleting it out of the database.
                                                    }

                                                    //Delete all additional module sections in database
                                                    var _extraModuleSectionList = _currentModuleSectionList.Where(x => !_remoteLearningModuleSectionIDList.Contains(x.MainSystemID)).ToList();

                                                    // Sections are removed before modules; the section
                                                    // check uses List.Contains on the remote ID list, a
                                                    // linear scan per section.
                                                    foreach (var _extraModuleSection in _extraModuleSectionList)
                                                    {
                                                        _extraModuleSection.CascadeDelete();

                                                        //As we cannot know whether that asset is necessary the currently downloaded sync file until all assets have been checked,
                                                        //just deleting it out of the database.
                                                    }

                                                    //Delete all additional modules in database
                                                    var _extraModulesList = _currentModuleList.Where(x => !_remoteLearningModuleIDList.Contains(x.MainSystemID)).ToList();

                                                    // Modules absent from the remote module ID list are
                                                    // cascade-deleted the same way.
                                                    foreach (var _extraModule in _extraModulesList)
                                                    {
                                                        _extraModule.CascadeDelete();

                                                        //As we cannot know whether that asset is necessary the currently downloaded sync file until all assets have been checked,
                                                        //just deleting it out of the database.
                                                    }

                                                    // Property values and information rows are removed
                                                    // with a plain Delete, not a cascade, and only from
                                                    // the rows loaded before this iteration.
                                                    var _extraPropertyValueList = _currentPropertyValueList.Where(x => !_remotePropertyValueIDSet.Contains(x.MainSystemID)).ToList();

                                                    foreach (var _extraPropertyValue in _extraPropertyValueList)
                                                    {
                                                        _extraPropertyValue.Delete();

                                                        //If not exist, just delete it
                                                        //Since the data is not cascaded yet (i.e. not being updated again)
                                                    }

                                                    var _extraInformationList = _currentInformationList.Where(x => !_remoteLearningActivityInformationIDSet.Contains(x.MainSystemID)).ToList();

                                                    foreach (var _extraInformation in _extraInformationList)
                                                    {
                                                        //As we cannot know whether that asset is necessary the currently downloaded sync file until all assets have been checked,
                                                        //just deleting it out of the database.

                                                        _extraInformation.Delete();
                                                    }
                                                }


                                                //NEED RE-DOWNLOAD should go after assets update, so all assetfiles can be properly handled for delete


                                                LearningActivity.SaveAll(_downloadedActivityList);

                                                // Reached only after the activities are saved, so
                                                // cleared download dates are stored before the user
                                                // rows and download managers are reset.
                                                if (_activityIDListForNeedReDownloadList.Count > 0)
                                                {
                                                    // Every user row for a flagged activity is marked
                                                    // not downloaded and saved in one batch.
                                                    var _userActivityList = UserLearningActivity.GetUserLearningActivitysByLearningActivityIDList(_activityIDListForNeedReDownloadList);

                                                    foreach (var _userActivity in _userActivityList)
                                                    {
                                                        _userActivity.IsDownloaded = false;
                                                    }

                                                    UserLearningActivity.SaveAll(_userActivityList);

                                                    foreach (var learningActivityID in _activityIDListForNeedReDownloadList)
                                                    {
                                                        // An activity may have no live
                                                        // ActivityDownloadManager, hence the null check;
                                                        // user download managers come back as a list that
                                                        // can be empty.
                                                        var _downloadManager = ActivityDownloadManager.GetExistingUserActivityDownloadManagerByActivityID(learningActivityID);

                                                        if (_downloadManager != null)
                                                        {
                                                            _downloadManager.RefreshState();
                                                        }

                                                        var _taskList = UserActivityDownloadManager.GetExistingUserActivityDownloadManagerByActivityID(learningActivityID);

                                                        foreach (var _task in _taskList)
                                                        {
                                                            _task.RefreshState();
                                                        }
                                                    }
                                                }
                                            }

                                            // Reached both when the reply was an empty array and
                                            // after all returned activities were processed.
                                            return true;
                                        }); //Inner Sync Logic

    // The wrapper's result is returned as is, so callers see false for a failed parse and whatever
    // the wrapper reports otherwise.
    return result; //Function Wrapper
}
#endregion
}
}
