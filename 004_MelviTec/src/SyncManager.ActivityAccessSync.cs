/*
 * Brings local learning-activity data in line with JSON sent by the server, where records refer to
 * each other by server MainSystemIDs that must be turned into local primary keys.
 * ProcessUserLearningActivityAccessSync maps each remote access record to local activity and track
 * IDs, updates or creates the user's LearningActivityAccess rows, saves them, and then deletes
 * rows whose activity/track pair the response no longer holds.
 * SyncProgramEventActivitiesFromServer fetches published program-event activities, matches them to
 * local rows by MainSystemID, saves them, and then deletes rows the server did not return. It runs
 * its work inside WrapSyncTryCatch and returns the flag that call yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelviTec
{
	public static partial class SyncManager
	{
		/// <summary>
		/// aResponseJsonArr holds one object per access grant, carrying LearningActivityID,
		/// LearningActivityTrackID and three boolean flags; all its IDs are server MainSystemIDs.
		/// </summary>
		static void ProcessUserLearningActivityAccessSync(JArray aResponseJsonArr, BusinessModel.User aUser)
        {
            
            var _remoteActivityAccessJsonList = aResponseJsonArr;


            var _processedActivityIDSet = new HashSet<int>();
            var _processedActivityWithoutTrackIDSet = new HashSet<int>();

            // The user's current rows act as both the lookup for matching and the set that is
            // saved; new rows are added to this same list.
            var _learningActivityAccessList = BusinessModel.LearningActivityAccess
                                                             .GetLearningActivityAccesssByUserID(aUser.UserID);


            // Maps server MainSystemID to the local key, e.g. a row (MainSystemID 501,
            // pkLearningActivityID 7) lets remote activity 501 become local activity 7.
            var _localActivityMainSystemIDDic = BusinessModel.SQL
                                                            .ExecuteIntIntDictionary("SELECT MainSystemID, pkLearningActivityID FROM tblLearningActivity");


            // Same mapping for tracks, so a remote track ID is stored as the local
            // pkLearningActivityTrackID.
            var _activityTrackMainSystemIDDic = BusinessModel.SQL
                                                            .ExecuteIntIntDictionary("SELECT MainSystemID, pkLearningActivityTrackID FROM tblLearningActivityTrack");

        
            //special case for unique key pair, since sqlite does not support nullability in the unique constraint                                                      
            var _remoteActivityAccessUniqueKeyPairSet = new HashSet<string>();

            foreach (JObject _remoteLearningActivityAccess in _remoteActivityAccessJsonList)
            {
                var _remoteLearningActivityID = _remoteLearningActivityAccess.Value<int>("LearningActivityID");
                // The track ID is read as a string and converted to a nullable int, so it may end
                // up null.
                var _remoteLearningActivityTrackID = Utility.ConvertToNullableInt(_remoteLearningActivityAccess.Value<string>("LearningActivityTrackID"));

                if(!_localActivityMainSystemIDDic.ContainsKey(_remoteLearningActivityID))
                {
                    AppLogger.Debug($"Remote Activity {_remoteLearningActivityID} is not contained in the list of activity main system id");
                    continue;
                }

                var _localActivityID = _localActivityMainSystemIDDic[_remoteLearningActivityID];
                // A null track ID means access to the whole activity; a non-null remote track ID
                // that has no local track is skipped
                // like an unknown activity.
                if (_remoteLearningActivityTrackID != null && !_activityTrackMainSystemIDDic.ContainsKey(_remoteLearningActivityTrackID.Value))
                {
                    AppLogger.Debug($"Remote Activity Track {_remoteLearningActivityTrackID} is not contained in the list of activity track main system id");
                    continue;
                }
                var _localTrackID = _remoteLearningActivityTrackID == null ? (int?)null : _activityTrackMainSystemIDDic[_remoteLearningActivityTrackID.Value];

                // The key is built from local IDs so it can be compared with the
                // UniqueLearningActivityAccessPairKey of existing rows in the delete step.
                var _uniqueKeyString = BusinessModel.LearningActivityAccess.GenerateUniqueLearningActivityAccessPairKey(_localActivityID, _localTrackID);
                _remoteActivityAccessUniqueKeyPairSet.Add(_uniqueKeyString);

                var _activity = (BusinessModel.LearningActivityAccess)null;
                // Comparing int? with == treats null as equal to null, so whole-activity rows (no
                // track) match each other as well.
                _activity = _learningActivityAccessList
                                            .Where(x => x.LearningActivityID == _localActivityID && x.LearningActivityTrackID == _localTrackID)
                                            .FirstOrDefault();

                //if there is no existing activity add new
                _processedActivityIDSet.Add(_localActivityMainSystemIDDic[_remoteLearningActivityID]);
                // A new row joins the list so SaveAll persists it; its key is already in the
                // remote set, so the delete step keeps it.
                if (_activity == null)
                {
                    _activity = new BusinessModel.LearningActivityAccess();
                    _learningActivityAccessList.Add(_activity);
                }

                _activity.UserID = aUser.UserID;
                _activity.LearningActivityID = _localActivityMainSystemIDDic[_remoteLearningActivityID];
                _activity.LearningActivityTrackID = _remoteLearningActivityTrackID == null ? (int?)null : _activityTrackMainSystemIDDic[_remoteLearningActivityTrackID.Value];
                _activity.DoShowInMyActivities = _remoteLearningActivityAccess["DoShowInMyActivities"].Value<bool>();
                _activity.HasAccess = _remoteLearningActivityAccess["HasAccess"].Value<bool>();
                _activity.DoRequirePurchase = _remoteLearningActivityAccess["DoRequirePurchase"].Value<bool>();
            }

            // Saving comes first, then deletion runs over the same list, including rows just
            // saved.
            BusinessModel.LearningActivityAccess
                        .SaveAll(_learningActivityAccessList);

            // delete removed access
            var _deleteList = _learningActivityAccessList
                                        .Where(x => !_remoteActivityAccessUniqueKeyPairSet.Contains(x.UniqueLearningActivityAccessPairKey))
                                        .ToList();

            // A remote record skipped because its activity or track is not local adds no key, so
            // an existing row for that pair is deleted too.
            foreach (var _delete in _deleteList)
            {
                _delete.Delete();
            }
        }

		static async Task<bool> SyncProgramEventActivitiesFromServer()
		{
			AppLogger.Debug("Syncing learning activity data from server");

			var _isSuccess = await WrapSyncTryCatch(nameof(SyncProgramEventActivitiesFromServer), async () =>
			{
				string _json = "";


				// Get the server package.
				_json = await WebserviceHelper.GetPublishedProgramEventLearningActivities();


				// An empty response means nothing changed; the tables are left as they are and the
				// lambda still returns true.
				if (!string.IsNullOrEmpty(_json)) //If there are changes apply them
				{
					// Parent maps from server MainSystemID to local ID, used to fill the foreign
					// keys of each row.
					var _programEventIDByMainSystemIDDic = BusinessModel.ProgramEvent.GetMainSystemIDToProgramEventIDMap();

					var _activityIDByMainSystemIDDic = BusinessModel.LearningActivity.GetMainSystemIDToLearningActivityIDMap();

					var _programEventLearningActivities = BusinessModel.ProgramEventLearningActivity.GetAllProgramEventLearningActivitys();

                    JArray _jarr;

                    // If the JSON does not parse as an array, the lambda returns false and nothing
                    // is saved or deleted.
                    if (!Utility.TryParseJsonArray(nameof(SyncProgramEventActivitiesFromServer), _json, out _jarr))
                    {
                        return false;
                    }

                    // Every remote ID is collected, including those whose parents are not local,
                    // so their rows are kept by the DELETE below.
                    var _remoteProgramEventMainSystemIDList = new List<int>();

                    foreach (JObject _remoteProgramEventLearningActivity in _jarr)
					{
                        var _remoteProgramEventLearningActivityID = _remoteProgramEventLearningActivity.Value<Int32>("ProgramEventLearningActivityID");
                        _remoteProgramEventMainSystemIDList.Add(_remoteProgramEventLearningActivityID);
                        
                        // Matching is a linear search over all local rows for each remote record.
                        var _programEventLearningActivity = _programEventLearningActivities.Where(x => x.MainSystemID == _remoteProgramEventLearningActivityID).FirstOrDefault();

						if (_programEventLearningActivity == null)
						{
							//need to sync new ones
							_programEventLearningActivity = new BusinessModel.ProgramEventLearningActivity();
							// MainSystemID is set only when the row is created, because it is the
							// key used for matching.
							_programEventLearningActivity.MainSystemID = _remoteProgramEventLearningActivityID;
							_programEventLearningActivities.Add(_programEventLearningActivity);
						}

						//Map Actual Localized Data
						int _remoteProgramEventID = _remoteProgramEventLearningActivity.Value<int>("ProgramEventID");
						int _remoteLearningActivityID = _remoteProgramEventLearningActivity.Value<int>("LearningActivityID");

						// If either parent is missing locally, the foreign keys are left alone: a
						// new row keeps default values and an existing row keeps its previous
						// ones.
						if (_programEventIDByMainSystemIDDic.ContainsKey(_remoteProgramEventID) && _activityIDByMainSystemIDDic.ContainsKey(_remoteLearningActivityID))
						{
							_programEventLearningActivity.ProgramEventID = _programEventIDByMainSystemIDDic[_remoteProgramEventID];
							_programEventLearningActivity.LearningActivityID = _activityIDByMainSystemIDDic[_remoteLearningActivityID];
						}
					}

					// Saved before the DELETE, which removes every row whose MainSystemID is not
					// in the remote list; e.g. remote IDs 3 and 9 give NOT IN(3,9).
					BusinessModel.ProgramEventLearningActivity.SaveAll(_programEventLearningActivities);

                    //Delete records not present in the remote list
                    BusinessModel.SQL.ExecuteNonQuery($"DELETE FROM tblProgramEventLearningActivity WHERE MainSystemID NOT IN({string.Join(",", _remoteProgramEventMainSystemIDList)})");
                }
				return true;
			});
			// The result is whatever WrapSyncTryCatch returns for the lambda's outcome.
			return _isSuccess;
		}
	}
}
