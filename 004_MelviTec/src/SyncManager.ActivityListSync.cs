/*
 * Pulls the full learning activity catalog from the web service and mirrors it into the local
 * tables: activities, live activities and their sessions, tracks and track maps, prices,
 * prerequisites and time-based rules, timed release schedules and items, search criteria, options,
 * tags and bundles. Each section loads the stored rows, indexes them by MainSystemID, updates the
 * matching row or creates one for every server object, saves the list, and for most tables then
 * deletes stored rows whose MainSystemID the server did not send. The sections run in dependency
 * order because later ones turn server IDs into local IDs through dictionaries built from rows
 * saved earlier. The Activity table mutex is held only while activities and their cover images are
 * written, and a finally block releases it if an exception ends that stretch early.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Runs the whole catalog sync as a lambda handed to WrapSyncTryCatch under its own name.
        /// The lambda returns false only when the response is not parsable JSON, and true
        /// otherwise, including when the server returns an empty or null string, in which case no
        /// table or file is touched.
        /// </summary>
        private static async Task<bool> SyncLearningActivityListDataFromServer()
        {
            return await WrapSyncTryCatch("SyncLearningActivityListDataFromServer", async () =>
            {
                AppLogger.Debug("Syncing learning activity list data from server", "SyncLearningActivityListDataFromServer");

                // The whole catalog comes back in one response; every section below reads its own
                // array from this single parsed object.
                var rawData = await WebserviceHelper.GetLearningActivityCompleteListData();

                AppLogger.Debug("Retrieved learning activity list raw data from server, proceeding to process it", "SyncLearningActivityListDataFromServer");

                // An empty or null response skips all work and falls through to return true, so
                // stored data stays as it was.
                if (!string.IsNullOrEmpty(rawData))
                {
                    JObject _parsedActivityListDataReturnObj;
                    // A parse failure returns false before the mutex is acquired, so nothing needs
                    // releasing on this path.
                    if (!Utility.TryParseJson("SyncLearningActivityListDataFromServer", rawData, out _parsedActivityListDataReturnObj))
                    {
                        return false;
                    }

                    // The await happens before the try, so if acquiring fails the finally block
                    // does not run and cannot release a mutex that was never taken.
                    await AcquireTableMutex(TableSyncType.Activity, "SyncLearningActivityListDataFromServer");
                    // Tracks whether the finally block still has to release the mutex; it is
                    // cleared once the mutex is released by hand further down.
                    var _activityMutexHeld = true;
                    try
                    {

                    // Maps exam MainSystemID to exam LocalID
                    var _mainSystemToExamIDMap = BusinessModel.SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkExamID FROM tblExam");
                    // Maps activity MainSystemID to activity cover image path
                    var _mainSystemToLearningActivityCoverImageURLPathDict = new Dictionary<int, string>();

                    // If the response has no LearningActivityList key the indexer yields null, the
                    // cast keeps it null, and the foreach below throws a NullReferenceException;
                    // the same holds for every array read later in this method.
                    var _learningActivityJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityList"];
                    // Collects every activity ID the server sent, so stored activities that were
                    // not sent can be picked out after both passes.
                    var _remoteActivityIDSet = new HashSet<int>();

                    // activityList keeps stored activities the server no longer sends; they are
                    // still saved, still used for parent lookups and still land in the ID map
                    // built after the mutex is released.
                    var activityList = BusinessModel.LearningActivity.GetAllLearningActivitys();
                    // ToDictionary throws if two stored activities share a MainSystemID, which
                    // ends the sync before any activity is changed.
                    var activityByMainSystemID = activityList.ToDictionary(x => x.MainSystemID, x => x);
                    foreach (JObject _learningActivityJSONObj in _learningActivityJSONList)
                    {
                        // The server's LearningActivityID is stored as MainSystemID; the local
                        // LearningActivityID is assigned separately when the row is saved.
                        var activityMainSysID = _learningActivityJSONObj.Value<int>("LearningActivityID");
                        _remoteActivityIDSet.Add(activityMainSysID);

                        BusinessModel.LearningActivity activityObj;
                        // Existing activities are updated in place so their local IDs and local
                        // state such as CoverImageFilePath carry over between syncs.
                        if (activityByMainSystemID.ContainsKey(activityMainSysID))
                        {
                            activityObj = activityByMainSystemID[activityMainSysID];
                        }
                        else
                        {
                            // A new activity has no local LearningActivityID until SaveAll runs,
                            // which is why the parent links wait for the second pass.
                            activityObj = new BusinessModel.LearningActivity();
                            activityObj.MainSystemID = activityMainSysID;

                            // New objects go into both the list and the dictionary: the list is
                            // what gets saved, and the dictionary is what the second pass and
                            // parent lookups read.
                            activityList.Add(activityObj);
                            activityByMainSystemID.Add(activityMainSysID, activityObj);
                        }

                        // The exam map from tblExam is passed in so the activity can translate the
                        // exam references in its JSON into local exam IDs.
                        activityObj.UpdateDataFromJSONObject(_learningActivityJSONObj, _mainSystemToExamIDMap);

                        // Handle Cover Image
                        var remoteCoverImageRelPath = _learningActivityJSONObj["CoverImageRelativePath"].Value<string>();
                        // A non-empty server path means the activity should have a cover image; an
                        // empty or null one means any stored cover must be removed.
                        if (!string.IsNullOrEmpty(remoteCoverImageRelPath))
                        {
                            // Because the cover image path is the UI component's key, we have to set it to a new value if there's a new image;
                            // that will allow the UI to update its component with the new image
                            var noSlashCoverImageName = Regex.Replace(remoteCoverImageRelPath, @"[/\\]+", "_");
                            // The server path is flattened into one file name under the asset
                            // folder, with every run of slashes or backslashes becoming one
                            // underscore. For example, "covers/big//a.png" becomes
                            // "covers_big_a.png", joined to AppConfig.AssetFolderRelativePath.
                            var newRelativeCoverImagePath = Path.Combine(AppConfig.AssetFolderRelativePath, noSlashCoverImageName);

                            _mainSystemToLearningActivityCoverImageURLPathDict.Add(activityObj.MainSystemID, newRelativeCoverImagePath);

                            // A download starts only when the computed path differs from the
                            // stored one, which includes having no stored path; an unchanged path
                            // leaves the existing file and download alone.
                            if (string.IsNullOrEmpty(activityObj.CoverImageFilePath) || activityObj.CoverImageFilePath != newRelativeCoverImagePath)
                            {
                                if (!string.IsNullOrEmpty(activityObj.CoverImageFilePath))
                                {
                                    // The old file is removed before the new path is stored, since
                                    // once CoverImageFilePath is overwritten the old file name is
                                    // no longer known.
                                    var oldAbsPath = FileUtility.GetAbsoluteFilePath(activityObj.CoverImageFilePath);
                                    if (File.Exists(oldAbsPath))
                                    {
                                        File.Delete(oldAbsPath);
                                    }
                                }

                                // The new path is set before the download is started, so
                                // StartCoverDownload receives the activity already pointing at
                                // where the image will live.
                                activityObj.CoverImageFilePath = newRelativeCoverImagePath;
                                ActivityAssetDownloadManager.StartCoverDownload(activityObj, false);
                            }
                        }
                        else
                        {
                            // When the server drops an activity's cover, the local file is deleted
                            // if present and the stored path is cleared to an empty string, not
                            // null.
                            if (!string.IsNullOrEmpty(activityObj.CoverImageFilePath))
                            {
                                var oldCoverImageFullURL = FileUtility.GetAbsoluteFilePath(activityObj.CoverImageFilePath);
                                if (File.Exists(oldCoverImageFullURL))
                                {
                                    File.Delete(oldCoverImageFullURL);
                                }
                            }

                            activityObj.CoverImageFilePath = "";
                        }
                    }

                    // Important to save all first before setting the relationships because we need to get LocalID values from MainSystemID    
                    BusinessModel.LearningActivity.SaveAll(activityList);
                    
                    // Second pass over the same JSON, run only after the first SaveAll, because
                    // parent links need the parent's local LearningActivityID, which new
                    // activities only get once saved.
                    foreach (JObject _learningActivityJSONObj in _learningActivityJSONList)
                    {
                        var activityMainSysID = _learningActivityJSONObj.Value<int>("LearningActivityID");
                        // ParentID is read as a string and converted to int?, so an activity
                        // without a parent takes the null branch below.
                        var parentSysID = Utility.ConvertToNullableInt(_learningActivityJSONObj.Value<string>("ParentID"));

                        // Every activity in the JSON was put into activityByMainSystemID in the
                        // first pass, so this lookup finds it.
                        var activityObj = activityByMainSystemID[activityMainSysID];
                        // The server parent ID is turned into the parent's local ID. For example,
                        // a ParentID of 7 whose activity was saved with local ID 3 stores 3. A
                        // parent that is neither stored nor in the JSON throws
                        // KeyNotFoundException.
                        activityObj.ParentID = parentSysID.HasValue ? activityByMainSystemID[parentSysID.Value].LearningActivityID : (int?) null;
                    }
                    // Saves again so the ParentID values set in the second pass are persisted.
                    BusinessModel.LearningActivity.SaveAll(activityList);

                    // The Activity table mutex covers only the activity rows; every section after
                    // this line runs without it. Clearing the flag keeps the finally block from
                    // releasing it a second time.
                    ReleaseTableMutex(TableSyncType.Activity);
                    _activityMutexHeld = false;

                    // Stored activities whose MainSystemID the server did not send in this
                    // response.
                    var activityToDeleteList = activityList.Where(x => !_remoteActivityIDSet.Contains(x.MainSystemID)).ToList();

                    // Delete unused, downloaded activity assets
                    // Do not delete with db because db rows are gone entirely independent of whatever is in Activity list
                    foreach (var deleteActivityObj in activityToDeleteList)
                    {
                        // Only activities marked as downloaded have local assets, so only those go
                        // through DeleteLocalAsset.
                        if (deleteActivityObj.IsDownloaded)
                        {
                            deleteActivityObj.DeleteLocalAsset(true, false, true);
                        }
                    }

                    // LearningActivity.MainSystemID -> LearningActivity.LearningActivityID
                    var _learningActivitySystemMainIDToLocalIDMap = activityList.ToDictionary(x => x.MainSystemID, x => x.LearningActivityID);

                    // The ID map above is built after both saves, so new activities have their
                    // local IDs in it; it also holds stored activities the server no longer sent,
                    // since activityList was never filtered.
                    var _liveLearningActivityJSONList = (JArray)_parsedActivityListDataReturnObj["LiveLearningActivityList"];
                    // Live activities follow the activity pattern: stored rows indexed by
                    // MainSystemID, updated or created per server object, then saved.
                    var liveLearningActivityList = BusinessModel.LiveLearningActivity.GetAllLiveLearningActivitys();

                    var liveActivityByMainSystemID = liveLearningActivityList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteLiveLearningActivityIDSet = new HashSet<int>();
                    // The remote ID set gathered here decides which stored live activities are
                    // deleted further down.
                    foreach (JObject _liveLearningActivityJSONObj in _liveLearningActivityJSONList)
                    {
                        var _liveLearningActivityID = _liveLearningActivityJSONObj.Value<int>("LiveLearningActivityID");
                        _remoteLiveLearningActivityIDSet.Add(_liveLearningActivityID);

                        BusinessModel.LiveLearningActivity liveLearningActivityObj;
                        if (liveActivityByMainSystemID.ContainsKey(_liveLearningActivityID))
                        {
                            liveLearningActivityObj = liveActivityByMainSystemID[_liveLearningActivityID];
                        }
                        else
                        {
                            liveLearningActivityObj = new BusinessModel.LiveLearningActivity();
                            liveLearningActivityObj.MainSystemID = _liveLearningActivityID;
                            liveLearningActivityList.Add(liveLearningActivityObj);
                            liveActivityByMainSystemID.Add(_liveLearningActivityID, liveLearningActivityObj);
                        }

                        var learningActivitySystemMainID = _liveLearningActivityJSONObj.Value<int>("LearningActivityID");
                        // The activity reference is translated through the activity ID map; a
                        // LearningActivityID missing from that map throws KeyNotFoundException and
                        // stops the sync.
                        liveLearningActivityObj.LearningActivityID = _learningActivitySystemMainIDToLocalIDMap[learningActivitySystemMainID];
                        liveLearningActivityObj.RegistrationURL = _liveLearningActivityJSONObj.Value<string>("RegistrationURL");
                    }
                    // Saving before building the live activity ID map below gives new live
                    // activities their local IDs, which sessions need.
                    BusinessModel.LiveLearningActivity.SaveAll(liveLearningActivityList);

                    // The IDs to delete are collected here, but the delete itself waits until
                    // sessions have been synced and deleted.
                    var _liveLearningActivityIDToDeleteList = liveLearningActivityList.Where(x => !_remoteLiveLearningActivityIDSet.Contains(x.MainSystemID)).Select(x => x.LiveLearningActivityID).ToList();

                    var _liveLearningActivitySessionJSONList = (JArray)_parsedActivityListDataReturnObj["LiveLearningActivitySessionList"];

                    // LiveLearningActivitySession
                    var liveLearningActivitySessionList = BusinessModel.LiveLearningActivitySession.GetAllLiveLearningActivitySessions();
                    // Sessions are matched to stored rows by their own MainSystemID, separate from
                    // the live activity they belong to.
                    var liveSessionByMainSystemID = liveLearningActivitySessionList.ToDictionary(x => x.MainSystemID, x => x);

                    // LiveLearningActivity.MainSystemID -> LiveLearningActivity.LiveLearningActivityID
                    var _liveLearningActivitySystemMainIDToLocalIDMap = liveLearningActivityList.ToDictionary(x => x.MainSystemID, x => x.LiveLearningActivityID);
                    // Holds every session ID the server sent; stored sessions outside it are
                    // deleted after the save.
                    var _remoteLiveLearningActivitySessionIDSet = new HashSet<int>();
                    foreach (JObject _liveLearningActivitySessionJSONObj in _liveLearningActivitySessionJSONList)
                    {
                        var _liveLearningActivitySessionID = _liveLearningActivitySessionJSONObj.Value<int>("LiveLearningActivitySessionID");
                        _remoteLiveLearningActivitySessionIDSet.Add(_liveLearningActivitySessionID);

                        BusinessModel.LiveLearningActivitySession liveLearningActivitySessionObj;
                        if (liveSessionByMainSystemID.ContainsKey(_liveLearningActivitySessionID))
                        {
                            liveLearningActivitySessionObj = liveSessionByMainSystemID[_liveLearningActivitySessionID];
                        }
                        else
                        {
                            liveLearningActivitySessionObj = new BusinessModel.LiveLearningActivitySession();
                            liveLearningActivitySessionObj.MainSystemID = _liveLearningActivitySessionID;
                            liveLearningActivitySessionList.Add(liveLearningActivitySessionObj);
                            liveSessionByMainSystemID.Add(_liveLearningActivitySessionID, liveLearningActivitySessionObj);
                        }

                        // Gets the live activity map so the session's live activity reference can
                        // be turned from a server ID into a local LiveLearningActivityID.
                        liveLearningActivitySessionObj.UpdateDataFromJSONString(_liveLearningActivitySessionJSONObj, _liveLearningActivitySystemMainIDToLocalIDMap);
                    }
                    BusinessModel.LiveLearningActivitySession.SaveAll(liveLearningActivitySessionList);

                    // Collected after SaveAll, so these are local session IDs of rows the server
                    // did not send.
                    var _liveLearningActivitySessionIDToDeleteList = liveLearningActivitySessionList.Where(x => !_remoteLiveLearningActivitySessionIDSet.Contains(x.MainSystemID)).Select(x => x.LiveLearningActivitySessionID).ToList();

                    // Sessions are deleted before live activities, so the sessions being removed
                    // are gone before the live activities they were mapped to.
                    if (_liveLearningActivitySessionIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LiveLearningActivitySession.DeleteLiveLearningActivitySessionByLiveLearningActivitySessionIDList(_liveLearningActivitySessionIDToDeleteList);
                    }

                    // The list was collected before the sessions were synced; the delete calls run
                    // only when there is something to delete.
                    if (_liveLearningActivityIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LiveLearningActivity.DeleteLiveLearningActivityByLiveLearningActivityIDList(_liveLearningActivityIDToDeleteList);
                    }

                    // Track
                    var _learningActivityTrackJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityTrackList"];
                    // Tracks keep no set of remote IDs and have no delete step, so stored tracks
                    // the server stops sending stay in the table.
                    var learningActivityTrackList = BusinessModel.LearningActivityTrack.GetAllLearningActivityTracks();
                    var trackByMainSystemID = learningActivityTrackList.ToDictionary(x => x.MainSystemID, x => x);
                    // Only name, published flag and display order come from the server; everything
                    // else on an existing track is left as stored.
                    foreach (JObject _learningActivityTrackJSONObj in _learningActivityTrackJSONList)
                    {
                        var _learningActivityTrackID = _learningActivityTrackJSONObj.Value<int>("LearningActivityTrackID");

                        BusinessModel.LearningActivityTrack learningActivityTrackObj;
                        if (trackByMainSystemID.ContainsKey(_learningActivityTrackID))
                        {
                            learningActivityTrackObj = trackByMainSystemID[_learningActivityTrackID];
                        }
                        else
                        {
                            learningActivityTrackObj = new BusinessModel.LearningActivityTrack();
                            learningActivityTrackObj.MainSystemID = _learningActivityTrackID;
                            learningActivityTrackList.Add(learningActivityTrackObj);
                            trackByMainSystemID.Add(_learningActivityTrackID, learningActivityTrackObj);
                        }

                        learningActivityTrackObj.TrackName = _learningActivityTrackJSONObj.Value<string>("TrackName");
                        learningActivityTrackObj.IsPublished = _learningActivityTrackJSONObj.Value<bool>("IsPublished");
                        learningActivityTrackObj.DisplayOrder = _learningActivityTrackJSONObj.Value<int>("DisplayOrder");
                    }
                    // The tracks are saved before the track maps, schedules and other tables that
                    // read their local LearningActivityTrackID through trackByMainSystemID.
                    BusinessModel.LearningActivityTrack.SaveAll(learningActivityTrackList);

                    // ActivityTrackMap
                    var _activityTrackMapJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityTrackMapList"];
                    var learningActivityTrackMapList = BusinessModel.LearningActivityTrackMap.GetAllLearningActivityTrackMaps();

                    // Track maps join activities to tracks; their own MainSystemID is the server's
                    // LearningActivityTrackMapID.
                    var trackMapByMainSystemID = learningActivityTrackMapList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityTrackMapIDSet = new HashSet<int>();
                    foreach (JObject _activityTrackMapJSONObj in _activityTrackMapJSONList)
                    {
                        var _learningActivityTrackMapID = _activityTrackMapJSONObj.Value<int>("LearningActivityTrackMapID");
                        _remoteActivityTrackMapIDSet.Add(_learningActivityTrackMapID);

                        BusinessModel.LearningActivityTrackMap learningActivityTrackMapObj;
                        if (trackMapByMainSystemID.ContainsKey(_learningActivityTrackMapID))
                        {
                            learningActivityTrackMapObj = trackMapByMainSystemID[_learningActivityTrackMapID];
                        }
                        else
                        {
                            learningActivityTrackMapObj = new BusinessModel.LearningActivityTrackMap();
                            learningActivityTrackMapObj.MainSystemID = _learningActivityTrackMapID;

                            learningActivityTrackMapList.Add(learningActivityTrackMapObj);
                            trackMapByMainSystemID.Add(_learningActivityTrackMapID, learningActivityTrackMapObj);
                        }

                        // Both references go through maps filled from saved rows: the activity map
                        // and the track dictionary, whose objects hold their local IDs after the
                        // track SaveAll.
                        learningActivityTrackMapObj.LearningActivityID = _learningActivitySystemMainIDToLocalIDMap[_activityTrackMapJSONObj.Value<int>("LearningActivityID")];
                        // A track map pointing at a track missing from trackByMainSystemID throws
                        // KeyNotFoundException.
                        learningActivityTrackMapObj.LearningActivityTrackID = trackByMainSystemID[_activityTrackMapJSONObj.Value<int>("LearningActivityTrackID")].LearningActivityTrackID;
                        learningActivityTrackMapObj.DisplayOrder = _activityTrackMapJSONObj.Value<int>("DisplayOrder");
                    }
                    BusinessModel.LearningActivityTrackMap.SaveAll(learningActivityTrackMapList);

                    // Stored track maps the server did not send, by local ID, deleted in one call.
                    var _trackMapIDToDeleteList = learningActivityTrackMapList.Where(x => !_remoteActivityTrackMapIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityTrackMapID).ToList();
                    if (_trackMapIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityTrackMap.DeleteLearningActivityTrackMapByLearningActivityTrackMapIDList(_trackMapIDToDeleteList);
                    }

                    // Price
                    var _activityPriceJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityPriceList"];
                    // Prices also reference membership levels; this map turns the server's
                    // MembershipLevelID into the local one.
                    var _mainSystemToMembershipLevelIDMap = BusinessModel.MembershipLevel.GetMainSystemToMembershipLevelIDMap();
                    var learningActivityPriceList = BusinessModel.LearningActivityPrice.GetAllLearningActivityPrices();

                    // Prices follow the same update-or-create, save, then delete-missing pattern
                    // as the sections above.
                    var priceByMainSystemID = learningActivityPriceList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityPriceIDSet = new HashSet<int>();
                    foreach (JObject _activityPriceJSONObj in _activityPriceJSONList)
                    {
                        var _learningActivityPriceID = _activityPriceJSONObj.Value<int>("LearningActivityPriceID");
                        _remoteActivityPriceIDSet.Add(_learningActivityPriceID);

                        BusinessModel.LearningActivityPrice learningActivityPriceObj;
                        if (priceByMainSystemID.ContainsKey(_learningActivityPriceID))
                        {
                            learningActivityPriceObj = priceByMainSystemID[_learningActivityPriceID];
                        }
                        else
                        {
                            learningActivityPriceObj = new BusinessModel.LearningActivityPrice();
                            learningActivityPriceObj.MainSystemID = _learningActivityPriceID;

                            learningActivityPriceList.Add(learningActivityPriceObj);
                            priceByMainSystemID.Add(_learningActivityPriceID, learningActivityPriceObj);
                        }

                        learningActivityPriceObj.LearningActivityID = _learningActivitySystemMainIDToLocalIDMap[_activityPriceJSONObj.Value<int>("LearningActivityID")];
                        // A price whose membership level is not in the local map throws
                        // KeyNotFoundException, so membership levels must already be synced before
                        // this method runs.
                        learningActivityPriceObj.MembershipLevelID = _mainSystemToMembershipLevelIDMap[_activityPriceJSONObj.Value<int>("MembershipLevelID")];
                        // The price is read as a double straight from the JSON.
                        learningActivityPriceObj.Price = _activityPriceJSONObj.Value<double>("Price");
                    }
                    BusinessModel.LearningActivityPrice.SaveAll(learningActivityPriceList);

                    // Stored prices missing from the server response are removed by their local
                    // IDs.
                    var _learningActivityPriceIDToDeleteList = learningActivityPriceList.Where(x => !_remoteActivityPriceIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityPriceID).ToList();
                    if (_learningActivityPriceIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityPrice.DeleteLearningActivityPriceByLearningActivityPriceIDList(_learningActivityPriceIDToDeleteList);
                    }

                    // Prerequisite
                    var _activityPrerequisiteJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityPrerequisiteList"];
                    // Prerequisites translate their activity references inside
                    // UpdateDataFromJSONString using the activity ID map.
                    var learningActivityPrerequisiteList = BusinessModel.LearningActivityPrerequisite.GetAllLearningActivityPrerequisites();

                    var prerequisiteByMainSystemID = learningActivityPrerequisiteList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityPrerequisiteIDSet = new HashSet<int>();
                    foreach (JObject _activityPrerequisiteJSONObj in _activityPrerequisiteJSONList)
                    {
                        var _learningActivityPrerequisiteID = _activityPrerequisiteJSONObj.Value<int>("LearningActivityPrerequisiteID");
                        _remoteActivityPrerequisiteIDSet.Add(_learningActivityPrerequisiteID);

                        BusinessModel.LearningActivityPrerequisite learningActivityPrerequisiteObj;
                        if (prerequisiteByMainSystemID.ContainsKey(_learningActivityPrerequisiteID))
                        {
                            learningActivityPrerequisiteObj = prerequisiteByMainSystemID[_learningActivityPrerequisiteID];
                        }
                        else
                        {
                            learningActivityPrerequisiteObj = new BusinessModel.LearningActivityPrerequisite();
                            learningActivityPrerequisiteObj.MainSystemID = _learningActivityPrerequisiteID;

                            learningActivityPrerequisiteList.Add(learningActivityPrerequisiteObj);
                            prerequisiteByMainSystemID.Add(_learningActivityPrerequisiteID, learningActivityPrerequisiteObj);
                        }

                        learningActivityPrerequisiteObj.UpdateDataFromJSONString(_activityPrerequisiteJSONObj, _learningActivitySystemMainIDToLocalIDMap);
                    }
                    // Saved before the delete list is built, so new rows are part of the list and
                    // are kept because their IDs are in the remote set.
                    BusinessModel.LearningActivityPrerequisite.SaveAll(learningActivityPrerequisiteList);

                    var _learningActivityPrerequisiteIDToDeleteList = learningActivityPrerequisiteList.Where(x => !_remoteActivityPrerequisiteIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityPrerequisiteID).ToList();
                    if (_learningActivityPrerequisiteIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityPrerequisite.DeleteLearningActivityPrerequisiteByLearningActivityPrerequisiteIDList(_learningActivityPrerequisiteIDToDeleteList);
                    }

                    // Time Based Prerequisite Rule
                    var _activityTimePrerequisiteRuleJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityTimePrerequisiteRuleList"];

                    // Time-based rules are synced before the time-based prerequisites, which refer
                    // to them by ID.
                    var learningActivityTimeBasedPrerequisiteRuleList = BusinessModel.LearningActivityTimeBasedPrerequisiteRule.GetAllLearningActivityTimeBasedPrerequisiteRules();

                    var timeBasedPrerequisiteRuleByMainSystemID = learningActivityTimeBasedPrerequisiteRuleList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityTimePrerequisiteRuleIDSet = new HashSet<int>();
                    foreach (JObject _activityTimePrerequisiteRuleJSONObj in _activityTimePrerequisiteRuleJSONList)
                    {
                        var _learningActivityTimeBasedPrerequisiteRuleID = _activityTimePrerequisiteRuleJSONObj.Value<int>("LearningActivityTimeBasedPrerequisiteRuleID");
                        _remoteActivityTimePrerequisiteRuleIDSet.Add(_learningActivityTimeBasedPrerequisiteRuleID);

                        BusinessModel.LearningActivityTimeBasedPrerequisiteRule learningActivityTimeBasedPrerequisiteRuleObj;
                        if (timeBasedPrerequisiteRuleByMainSystemID.ContainsKey(_learningActivityTimeBasedPrerequisiteRuleID))
                        {
                            learningActivityTimeBasedPrerequisiteRuleObj = timeBasedPrerequisiteRuleByMainSystemID[_learningActivityTimeBasedPrerequisiteRuleID];
                        }
                        else
                        {
                            learningActivityTimeBasedPrerequisiteRuleObj = new BusinessModel.LearningActivityTimeBasedPrerequisiteRule();
                            learningActivityTimeBasedPrerequisiteRuleObj.MainSystemID = _learningActivityTimeBasedPrerequisiteRuleID;

                            learningActivityTimeBasedPrerequisiteRuleList.Add(learningActivityTimeBasedPrerequisiteRuleObj);
                            timeBasedPrerequisiteRuleByMainSystemID.Add(_learningActivityTimeBasedPrerequisiteRuleID, learningActivityTimeBasedPrerequisiteRuleObj);
                        }

                        // Rules receive only the activity ID map for translating their references.
                        learningActivityTimeBasedPrerequisiteRuleObj.UpdateDataFromJSONString(_activityTimePrerequisiteRuleJSONObj, _learningActivitySystemMainIDToLocalIDMap);
                    }
                    BusinessModel.LearningActivityTimeBasedPrerequisiteRule.SaveAll(learningActivityTimeBasedPrerequisiteRuleList);

                    // Built after the rule save, so it maps each rule's server ID to its local ID,
                    // new rules included. For example, a rule with MainSystemID 12 saved as local
                    // row 5 maps 12 to 5.
                    var _timeBasePrerequisiteRuleIDMap = timeBasedPrerequisiteRuleByMainSystemID.ToDictionary(x => x.Key, x => x.Value.LearningActivityTimeBasedPrerequisiteRuleID);

                    // Time Based Prerequisite
                    var _activityTimePrereqJSONList = (JArray)_parsedActivityListDataReturnObj["LearningActivityTimePrerequisiteList"];
                    // Time-based prerequisites need both the rule map and the activity map to
                    // resolve their references.
                    var learningActivityTimeBasedPrerequisiteList = BusinessModel.LearningActivityTimeBasedPrerequisite.GetAllLearningActivityTimeBasedPrerequisites();

                    var timeBasedPrerequisiteByMainSystemID = learningActivityTimeBasedPrerequisiteList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityTimePrerequisiteIDSet = new HashSet<int>();
                    foreach (JObject _activityTimePrereqJSONObj in _activityTimePrereqJSONList)
                    {
                        var _learningActivityTimeBasedPrerequisiteID = _activityTimePrereqJSONObj.Value<int>("LearningActivityTimeBasedPrerequisiteID");
                        _remoteActivityTimePrerequisiteIDSet.Add(_learningActivityTimeBasedPrerequisiteID);

                        BusinessModel.LearningActivityTimeBasedPrerequisite learningActivityTimeBasedPrerequisiteObj;
                        if (timeBasedPrerequisiteByMainSystemID.ContainsKey(_learningActivityTimeBasedPrerequisiteID))
                        {
                            learningActivityTimeBasedPrerequisiteObj = timeBasedPrerequisiteByMainSystemID[_learningActivityTimeBasedPrerequisiteID];
                        }
                        else
                        {
                            learningActivityTimeBasedPrerequisiteObj = new BusinessModel.LearningActivityTimeBasedPrerequisite();
                            learningActivityTimeBasedPrerequisiteObj.MainSystemID = _learningActivityTimeBasedPrerequisiteID;

                            learningActivityTimeBasedPrerequisiteList.Add(learningActivityTimeBasedPrerequisiteObj);
                            timeBasedPrerequisiteByMainSystemID.Add(_learningActivityTimeBasedPrerequisiteID, learningActivityTimeBasedPrerequisiteObj);
                        }

                        // The rule map comes first and the activity map second in this call.
                        learningActivityTimeBasedPrerequisiteObj.UpdateDataFromJSONString(_activityTimePrereqJSONObj, _timeBasePrerequisiteRuleIDMap, _learningActivitySystemMainIDToLocalIDMap);
                    }
                    BusinessModel.LearningActivityTimeBasedPrerequisite.SaveAll(learningActivityTimeBasedPrerequisiteList);

                    // Stored time-based prerequisites the server did not send.
                    var _learningActivityTimeBasedPrerequisiteIDToDeleteList = learningActivityTimeBasedPrerequisiteList.Where(x => !_remoteActivityTimePrerequisiteIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityTimeBasedPrerequisiteID).ToList();
                    if (_learningActivityTimeBasedPrerequisiteIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityTimeBasedPrerequisite.DeleteLearningActivityTimeBasedPrerequisiteByLearningActivityTimeBasedPrerequisiteIDList(_learningActivityTimeBasedPrerequisiteIDToDeleteList);
                    }

                    // Rules are deleted after the prerequisites, so the prerequisites being
                    // removed are gone before the rules they were mapped to.
                    var _learningActivityTimeBasedPrerequisiteRuleIDToDeleteList = learningActivityTimeBasedPrerequisiteRuleList.Where(x => !_remoteActivityTimePrerequisiteRuleIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityTimeBasedPrerequisiteRuleID).ToList();

                    if (_learningActivityTimeBasedPrerequisiteRuleIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityTimeBasedPrerequisiteRule.DeleteLearningActivityTimeBasedPrerequisiteRuleByLearningActivityTimeBasedPrerequisiteRuleIDList(_learningActivityTimeBasedPrerequisiteRuleIDToDeleteList);
                    }

                    // Timed Release Schedule
                    var _releaseScheduleJSONList = (JArray)_parsedActivityListDataReturnObj["TimedReleaseScheduleList"];
                    // Timed release schedules may point at either an activity or a track, each
                    // optional.
                    var timedReleaseScheduleList = BusinessModel.TimedReleaseSchedule.GetAllTimedReleaseSchedules();

                    var timedReleaseScheduleByMainSystemID = timedReleaseScheduleList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteReleaseScheduleIDSet = new HashSet<int>();
                    foreach (JObject _releaseScheduleJSONObj in _releaseScheduleJSONList)
                    {
                        var _timedReleaseScheduleID = _releaseScheduleJSONObj.Value<int>("TimedReleaseScheduleID");
                        _remoteReleaseScheduleIDSet.Add(_timedReleaseScheduleID);

                        BusinessModel.TimedReleaseSchedule timedReleaseScheduleObj;
                        if (timedReleaseScheduleByMainSystemID.ContainsKey(_timedReleaseScheduleID))
                        {
                            timedReleaseScheduleObj = timedReleaseScheduleByMainSystemID[_timedReleaseScheduleID];
                        }
                        else
                        {
                            timedReleaseScheduleObj = new BusinessModel.TimedReleaseSchedule();
                            timedReleaseScheduleObj.MainSystemID = _timedReleaseScheduleID;

                            // Unlike the other sections, new schedules are added to the list but
                            // not to timedReleaseScheduleByMainSystemID.
                            timedReleaseScheduleList.Add(timedReleaseScheduleObj);
                        }

                        timedReleaseScheduleObj.ScheduleName = _releaseScheduleJSONObj.Value<string>("ScheduleName");
                        timedReleaseScheduleObj.TimedReleaseScheduleTypeID = _releaseScheduleJSONObj.Value<int>("TimedReleaseScheduleTypeID");

                        // Both references arrive as strings and are converted to int?, so either
                        // can be absent.
                        var learningActivityID = Utility.ConvertToNullableInt(_releaseScheduleJSONObj.Value<string>("LearningActivityID"));
                        var learningActivityTrackID = Utility.ConvertToNullableInt(_releaseScheduleJSONObj.Value<string>("LearningActivityTrackID"));

                        // An absent activity reference stores null; a present one must be in the
                        // activity map or the lookup throws.
                        timedReleaseScheduleObj.LearningActivityID = learningActivityID.HasValue ? _learningActivitySystemMainIDToLocalIDMap[learningActivityID.Value] : (int?)null;
                        // A schedule tied to a track needs that track in trackByMainSystemID, or the
                        // lookup throws.
                        timedReleaseScheduleObj.LearningActivityTrackID = learningActivityTrackID.HasValue ? trackByMainSystemID[learningActivityTrackID.Value].LearningActivityTrackID : (int?)null;
                    }
                    // Saving gives new schedules their local IDs before _releaseScheduleIDMap is
                    // built from the list.
                    BusinessModel.TimedReleaseSchedule.SaveAll(timedReleaseScheduleList);

                    // Built from the list rather than from timedReleaseScheduleByMainSystemID, so
                    // schedules created in this sync are in the map.
                    var _releaseScheduleIDMap = timedReleaseScheduleList.ToDictionary(x => x.MainSystemID, x => x.TimedReleaseScheduleID);

                    // Stored schedules the server did not send, by local ID.
                    var _timedReleaseScheduleIDToDeleteList = timedReleaseScheduleList.Where(x => !_remoteReleaseScheduleIDSet.Contains(x.MainSystemID)).Select(x => x.TimedReleaseScheduleID).ToList();

                    if (_timedReleaseScheduleIDToDeleteList.Count > 0)
                    {
                        BusinessModel.TimedReleaseSchedule.DeleteTimedReleaseScheduleByTimedReleaseScheduleIDList(_timedReleaseScheduleIDToDeleteList);
                    }

                    // Timed Release Item
                    var _releaseItemJSONList = (JArray)_parsedActivityListDataReturnObj["TimedReleaseItemList"];
                    // Items belong to a schedule and an activity, and may name a triggering
                    // activity and a day offset.
                    var timedReleaseItemList = BusinessModel.TimedReleaseItem.GetAllTimedReleaseItems();

                    var timedReleaseItemByMainSystemID = timedReleaseItemList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteReleaseItemIDSet = new HashSet<int>();
                    foreach (JObject _releaseItemJSONObj in _releaseItemJSONList)
                    {
                        var _timedReleaseItemID = _releaseItemJSONObj.Value<int>("TimedReleaseItemID");
                        _remoteReleaseItemIDSet.Add(_timedReleaseItemID);

                        BusinessModel.TimedReleaseItem timedReleaseItemObj;
                        if (timedReleaseItemByMainSystemID.ContainsKey(_timedReleaseItemID))
                        {
                            timedReleaseItemObj = timedReleaseItemByMainSystemID[_timedReleaseItemID];
                        }
                        else
                        {
                            timedReleaseItemObj = new BusinessModel.TimedReleaseItem();
                            timedReleaseItemObj.MainSystemID = _timedReleaseItemID;

                            timedReleaseItemList.Add(timedReleaseItemObj);
                        }

                        // The schedule reference uses the map built after the schedule save; an
                        // item naming an unknown schedule throws KeyNotFoundException.
                        timedReleaseItemObj.TimedReleaseScheduleID = _releaseScheduleIDMap[_releaseItemJSONObj.Value<int>("TimedReleaseScheduleID")];
                        timedReleaseItemObj.LearningActivityID = _learningActivitySystemMainIDToLocalIDMap[_releaseItemJSONObj.Value<int>("LearningActivityID")];
                        // AvailabilityDate arrives as a string and is stored as a nullable date,
                        // so an item can have no fixed date.
                        timedReleaseItemObj.AvailabilityDate = Utility.ConvertToNullableDate(_releaseItemJSONObj.Value<string>("AvailabilityDate"));

                        // The triggering activity is optional; when present it is translated
                        // through the activity map like the item's own activity.
                        var triggeringLearningActivityID = Utility.ConvertToNullableInt(_releaseItemJSONObj.Value<string>("TriggeringLearningActivityID"));

                        timedReleaseItemObj.TriggeringLearningActivityID = triggeringLearningActivityID.HasValue ? _learningActivitySystemMainIDToLocalIDMap[triggeringLearningActivityID.Value] : (int?)null;
                        // OffsetInDays is stored as int? through the same string conversion as the
                        // other optional fields.
                        timedReleaseItemObj.OffsetInDays = Utility.ConvertToNullableInt(_releaseItemJSONObj.Value<string>("OffsetInDays"));
                    }
                    // Saved before the delete list is built, so local IDs exist for every kept
                    // item.
                    BusinessModel.TimedReleaseItem.SaveAll(timedReleaseItemList);

                    // Stored items the server did not send, by local TimedReleaseItemID.
                    var _timedReleaseItemIDToDeleteList = timedReleaseItemList.Where(x => !_remoteReleaseItemIDSet.Contains(x.MainSystemID)).Select(x => x.TimedReleaseItemID).ToList();

                    if (_timedReleaseItemIDToDeleteList.Count > 0)
                    {
                        BusinessModel.TimedReleaseItem.DeleteTimedReleaseItemByTimedReleaseItemIDList(_timedReleaseItemIDToDeleteList);
                    }

                    // Search Criteria
                    var _searchCriteriaJSONList = (JArray)_parsedActivityListDataReturnObj["SearchCriteriaList"];
                    // Search criteria are synced before options, and options before tags, because
                    // each level looks up the previous one's local ID.
                    var searchCriteriaList = BusinessModel.SearchCriteria.GetAllSearchCriterias();

                    var searchCriteriaByMainSystemID = searchCriteriaList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteSearchCriteriaIDSet = new HashSet<int>();
                    foreach (JObject _searchCriteriaJSONObj in _searchCriteriaJSONList)
                    {
                        var _searchCriteriaID = _searchCriteriaJSONObj.Value<int>("SearchCriteriaID");
                        _remoteSearchCriteriaIDSet.Add(_searchCriteriaID);

                        BusinessModel.SearchCriteria searchCriteriaObj;
                        if (searchCriteriaByMainSystemID.ContainsKey(_searchCriteriaID))
                        {
                            searchCriteriaObj = searchCriteriaByMainSystemID[_searchCriteriaID];
                        }
                        else
                        {
                            searchCriteriaObj = new BusinessModel.SearchCriteria();
                            searchCriteriaObj.MainSystemID = _searchCriteriaID;
                            // New criteria start with CurrentUserCourseCount -1; existing criteria
                            // keep their stored count, and the list goes to UpdateCourseCount
                            // further down.
                            searchCriteriaObj.CurrentUserCourseCount = -1;

                            searchCriteriaList.Add(searchCriteriaObj);
                            searchCriteriaByMainSystemID.Add(_searchCriteriaID, searchCriteriaObj);
                        }

                        searchCriteriaObj.CriteriaName = _searchCriteriaJSONObj.Value<string>("CriteriaName");
                        searchCriteriaObj.DisplayOrder = _searchCriteriaJSONObj.Value<int>("DisplayOrder");
                    }

                    // This save gives new criteria the local SearchCriteriaID that the option loop
                    // reads from searchCriteriaByMainSystemID.
                    BusinessModel.SearchCriteria.SaveAll(searchCriteriaList);

                    // Stored criteria the server did not send, by local ID.
                    var _searchCriteriaIDToDeleteList = searchCriteriaList.Where(x => !_remoteSearchCriteriaIDSet.Contains(x.MainSystemID)).Select(x => x.SearchCriteriaID).ToList();

                    if (_searchCriteriaIDToDeleteList.Count > 0)
                    {
                        BusinessModel.SearchCriteria.DeleteSearchCriteriaBySearchCriteriaIDList(_searchCriteriaIDToDeleteList);
                    }

                    // Search Criteria Option
                    var _searchCriteriaOptionJSONList = (JArray)_parsedActivityListDataReturnObj["SearchCriteriaOptionList"];
                    // Options follow the same pattern as criteria and also get a parent criterion
                    // reference.
                    var searchCriteriaOptionList = BusinessModel.SearchCriteriaOption.GetAllSearchCriteriaOptions();

                    var searchCriteriaOptionByMainSystemID = searchCriteriaOptionList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteSearchCriteriaOptionIDSet = new HashSet<int>();
                    foreach (JObject _searchCriteriaOptionJSONObj in _searchCriteriaOptionJSONList)
                    {
                        var _searchCriteriaOptionID = _searchCriteriaOptionJSONObj.Value<int>("SearchCriteriaOptionID");
                        _remoteSearchCriteriaOptionIDSet.Add(_searchCriteriaOptionID);

                        BusinessModel.SearchCriteriaOption searchCriteriaOptionObj;
                        if (searchCriteriaOptionByMainSystemID.ContainsKey(_searchCriteriaOptionID))
                        {
                            searchCriteriaOptionObj = searchCriteriaOptionByMainSystemID[_searchCriteriaOptionID];
                        }
                        else
                        {
                            searchCriteriaOptionObj = new BusinessModel.SearchCriteriaOption();
                            searchCriteriaOptionObj.MainSystemID = _searchCriteriaOptionID;
                            // New options also start with CurrentUserCourseCount -1, the same as
                            // new criteria.
                            searchCriteriaOptionObj.CurrentUserCourseCount = -1;

                            searchCriteriaOptionList.Add(searchCriteriaOptionObj);
                            searchCriteriaOptionByMainSystemID.Add(_searchCriteriaOptionID, searchCriteriaOptionObj);
                        }

                        // The server's criterion ID for this option, looked up in the dictionary
                        // whose objects were saved just above.
                        var searchCriteriaMainSysID = _searchCriteriaOptionJSONObj.Value<int>("SearchCriteriaID");
                        // An option whose SearchCriteriaID is not in searchCriteriaByMainSystemID throws here.
                        searchCriteriaOptionObj.SearchCriteriaID = searchCriteriaByMainSystemID[searchCriteriaMainSysID].SearchCriteriaID;

                        searchCriteriaOptionObj.OptionName = _searchCriteriaOptionJSONObj.Value<string>("OptionName");
                        searchCriteriaOptionObj.DisplayOrder = _searchCriteriaOptionJSONObj.Value<int>("DisplayOrder");
                    }

                    // This save gives new options the local SearchCriteriaOptionID that the tag
                    // loop reads from searchCriteriaOptionByMainSystemID.
                    BusinessModel.SearchCriteriaOption.SaveAll(searchCriteriaOptionList);

                    // Stored options the server did not send, by local ID.
                    var _searchCriteriaOptinIDToDeleteList = searchCriteriaOptionList.Where(x => !_remoteSearchCriteriaOptionIDSet.Contains(x.MainSystemID)).Select(x => x.SearchCriteriaOptionID).ToList();

                    if (_searchCriteriaOptinIDToDeleteList.Count > 0)
                    {
                        BusinessModel.SearchCriteriaOption.DeleteSearchCriteriaOptionBySearchCriteriaOptionIDList(_searchCriteriaOptinIDToDeleteList);
                    }

                    // Activity Search Tag
                    var _activitySearchTagList = (JArray)_parsedActivityListDataReturnObj["LearningActivitySearchTagList"];
                    // Tags link an activity to a search option; both references come from saved
                    // rows.
                    var learningActivitySearchTagList = BusinessModel.LearningActivitySearchTag.GetAllLearningActivitySearchTags();

                    var searchTagByMainSystemID = learningActivitySearchTagList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivitySearchTagIDSet = new HashSet<int>();
                    foreach (JObject _activitySearchTagJSONObj in _activitySearchTagList)
                    {
                        var _learningActivitySearchTagID = _activitySearchTagJSONObj.Value<int>("LearningActivitySearchTagID");
                        _remoteActivitySearchTagIDSet.Add(_learningActivitySearchTagID);

                        BusinessModel.LearningActivitySearchTag learningActivitySearchTagObj;
                        if (searchTagByMainSystemID.ContainsKey(_learningActivitySearchTagID))
                        {
                            learningActivitySearchTagObj = searchTagByMainSystemID[_learningActivitySearchTagID];
                        }
                        else
                        {
                            learningActivitySearchTagObj = new BusinessModel.LearningActivitySearchTag();
                            learningActivitySearchTagObj.MainSystemID = _learningActivitySearchTagID;

                            learningActivitySearchTagList.Add(learningActivitySearchTagObj);
                            searchTagByMainSystemID.Add(_learningActivitySearchTagID, learningActivitySearchTagObj);
                        }

                        // The activity reference goes through the activity map; an unknown
                        // activity throws KeyNotFoundException.
                        learningActivitySearchTagObj.LearningActivityID = _learningActivitySystemMainIDToLocalIDMap[_activitySearchTagJSONObj.Value<int>("LearningActivityID")];
                        // The tag's option must be in searchCriteriaOptionByMainSystemID, so options are synced before
                        // tags.
                        learningActivitySearchTagObj.SearchCriteriaOptionID = searchCriteriaOptionByMainSystemID[_activitySearchTagJSONObj.Value<int>("SearchCriteriaOptionID")].SearchCriteriaOptionID;
                    }

                    // Tags are saved before course counts are updated, so UpdateCourseCount runs
                    // against the synced tags.
                    BusinessModel.LearningActivitySearchTag.SaveAll(learningActivitySearchTagList);

                    // Stored tags the server did not send, by local ID.
                    var _activitySearchTagIDToDeleteList = learningActivitySearchTagList.Where(x => !_remoteActivitySearchTagIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivitySearchTagID).ToList();

                    if (_activitySearchTagIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivitySearchTag.DeleteLearningActivitySearchTagByLearningActivitySearchTagIDList(_activitySearchTagIDToDeleteList);
                    }

                    // Null when no user is logged in; the same value goes to both course count
                    // updates.
                    var _currentUserID = AppSession.LoggedInUser == null ? (int?)null : AppSession.LoggedInUser.UserID;

                    // Options are updated before criteria, and each call is skipped when its list
                    // is empty.
                    if (searchCriteriaOptionList.Count > 0)
                    {
                        BusinessModel.SearchCriteriaOption.UpdateCourseCount(_currentUserID, searchCriteriaOptionList);
                    }

                    if (searchCriteriaList.Count > 0)
                    {
                        BusinessModel.SearchCriteria.UpdateCourseCount(_currentUserID, searchCriteriaList);
                    }

                    // Activity Bundle
                    var _activityBundleList = (JArray)_parsedActivityListDataReturnObj["LearningActivityBundleList"];
                    // Bundles link a parent activity to a content activity with a display order.
                    var learningActivityBundleList = BusinessModel.LearningActivityBundle.GetAllLearningActivityBundles();

                    var bundleByMainSystemID = learningActivityBundleList.ToDictionary(x => x.MainSystemID, x => x);
                    var _remoteActivityBundleIDSet = new HashSet<int>();
                    foreach (JObject _activityBundleJSONObj in _activityBundleList)
                    {
                        // The server's BundleMapID is stored as the bundle's MainSystemID.
                        var _learningActivityBundleID = _activityBundleJSONObj.Value<int>("BundleMapID");
                        var bundleParentMainSystemID = _activityBundleJSONObj.Value<int>("BundleParentID");
                        var bundleContentMainSystemID = _activityBundleJSONObj.Value<int>("BundleContentID");

                        // Server data is unreliable it seems, it has bad rows where there's a Parent/Content that doesn't exists in the main activity list
                        if (_learningActivitySystemMainIDToLocalIDMap.ContainsKey(bundleParentMainSystemID) && _learningActivitySystemMainIDToLocalIDMap.ContainsKey(bundleContentMainSystemID))
                        {
                            // Only rows that pass the check above enter the remote ID set. For
                            // example, if parent 40 exists but content 41 is not in the activity
                            // map, the row is skipped and any stored bundle with that BundleMapID
                            // is deleted below.
                            _remoteActivityBundleIDSet.Add(_learningActivityBundleID);

                            BusinessModel.LearningActivityBundle learningActivityBundleObj;
                            if (bundleByMainSystemID.ContainsKey(_learningActivityBundleID))
                            {
                                learningActivityBundleObj = bundleByMainSystemID[_learningActivityBundleID];
                            }
                            else
                            {
                                learningActivityBundleObj = new BusinessModel.LearningActivityBundle();
                                learningActivityBundleObj.MainSystemID = _learningActivityBundleID;

                                learningActivityBundleList.Add(learningActivityBundleObj);
                                bundleByMainSystemID.Add(_learningActivityBundleID, learningActivityBundleObj);
                            }

                            // Both lookups are safe here because the condition above already
                            // checked both keys.
                            learningActivityBundleObj.BundleParentLearningActivityID = _learningActivitySystemMainIDToLocalIDMap[bundleParentMainSystemID];
                            learningActivityBundleObj.BundleContentLearningActivityID = _learningActivitySystemMainIDToLocalIDMap[bundleContentMainSystemID];
                            learningActivityBundleObj.DisplayOrder = _activityBundleJSONObj.Value<int>("DisplayOrder");
                        }
                    }
                    // Saved before the delete list is built, so the kept bundles carry local IDs.
                    BusinessModel.LearningActivityBundle.SaveAll(learningActivityBundleList);

                    // Includes stored bundles the server did not send as well as those whose
                    // server row was skipped for an unknown parent or content.
                    var _learningActivityBundleIDToDeleteList = learningActivityBundleList.Where(x => !_remoteActivityBundleIDSet.Contains(x.MainSystemID)).Select(x => x.LearningActivityBundleID).ToList();

                    if (_learningActivityBundleIDToDeleteList.Count > 0)
                    {
                        BusinessModel.LearningActivityBundle.DeleteLearningActivityBundleByLearningActivityBundleIDList(_learningActivityBundleIDToDeleteList);
                    }
                    }
                    finally
                    {
                        // Still true only when an exception was thrown before the mutex was
                        // released by hand, so the release happens once on every path.
                        if (_activityMutexHeld)
                        {
                            ReleaseTableMutex(TableSyncType.Activity);
                        }
                    }
                }
                // Reached after a full sync and also when the response was empty.
                return true;
            });
        }
     }
}
