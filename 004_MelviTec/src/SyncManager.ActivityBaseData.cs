/*
 * Merges server JSON for one learning activity, its assignment records and a user's SCORM progress
 * into the local SQLite tables. Each merge follows the same pattern: load the local rows, match
 * each JSON row to a local row by MainSystemID or create one, copy the fields, then save the whole
 * list. Parents are saved before their children, because children are linked through maps from
 * server IDs to local keys that are read from the saved parents. Only the activity merge deletes
 * local rows that the response no longer lists; the assignment and SCORM merges only insert and
 * update. Each string-taking entry returns false only when the text fails to parse, and other bad
 * input surfaces as an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

using System.Text.RegularExpressions;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelviTec.BusinessModel;
using SQLite;




namespace MelviTec
{
    public static partial class SyncManager
    {
        #region Syncing Utility Methods
        /// <summary>
        /// Brings the local copy of aTargetActivity in line with the response: first its own
        /// fields, then modules, module sections, property values and overview information, and
        /// finally it removes local rows the server no longer lists. After a successful parse it
        /// returns true. A missing array or an unknown parent ID ends in an exception instead.
        /// </summary>
        public static bool ProcessBaseActivityData(string aActivityDataJsonString, LearningActivity aTargetActivity)
        {
            var mainSystemIDToPrimaryKeyMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkCategoryID FROM tblCategory");

            // One-entry map from the activity's server ID to its local ID. It is handed to the
            // property-value and information rows; any other activity server ID has no entry here.
            var remoteIDToLocalIDMap_LearningActivity = new Dictionary<int, int>();
            remoteIDToLocalIDMap_LearningActivity.Add(aTargetActivity.MainSystemID, aTargetActivity.LearningActivityID);

            JObject lObject;
            if (!Utility.TryParseJson(nameof(ProcessBaseActivityData), aActivityDataJsonString, out lObject))
            {
                return false;
            }

            // When the response has no LearningActivity object, the activity's own columns are
            // left untouched and not saved, but its children are still merged.
            var lActivity_JSON = (JObject)lObject["LearningActivity"];
            if (lActivity_JSON != null)
            {
                aTargetActivity.Sequence = lActivity_JSON["Sequence"].Value<int>();
                aTargetActivity.IsRetired = lActivity_JSON["IsRetired"].Value<bool>();
                aTargetActivity.AvailableCreditSummary = lActivity_JSON["AvailableCreditSummary"].Value<string>();
                aTargetActivity.CreditRequestInstruction = lActivity_JSON["CreditRequestInstruction"].Value<string>();
                // A date is parsed only when the token exists and its text is neither empty nor a
                // pair of quote marks. Otherwise the column is cleared to null, so a blanked date
                // on the server also blanks it here. DateTime.Parse uses the current culture and
                // throws on text it cannot read.
                if (lActivity_JSON["ReleaseDate"] != null
                && lActivity_JSON["ReleaseDate"].ToString() != ""
                && lActivity_JSON["ReleaseDate"].ToString() != "\"\"")
                {
                    aTargetActivity.ReleaseDate = DateTime.Parse(lActivity_JSON["ReleaseDate"].Value<string>());
                }
                else
                {
                    aTargetActivity.ReleaseDate = null;
                }

                // Same rule as ReleaseDate.
                if (lActivity_JSON["ExpirationDate"] != null
                && lActivity_JSON["ExpirationDate"].ToString() != ""
                && lActivity_JSON["ExpirationDate"].ToString() != "\"\"")
                {
                    aTargetActivity.ExpirationDate = DateTime.Parse(lActivity_JSON["ExpirationDate"].Value<string>());
                }
                else
                {
                    aTargetActivity.ExpirationDate = null;
                }
                aTargetActivity.Save();
            }
            // Existing modules of this activity. A null result is replaced by an empty list so
            // that new modules can be appended and the later removal pass can run over it.
            List<LearningActivityModule> lLearningModules = LearningActivityModule.GetLearningActivityModulesByLearningActivityID(aTargetActivity.LearningActivityID);
            if (lLearningModules == null)
            {
                lLearningModules = new List<LearningActivityModule>();
            }

            // The response must carry this array. A missing key makes the cast yield null and the
            // foreach throw NullReferenceException; the SCORM merge below substitutes an empty
            // array, but this one does not.
            var lLearningModules_JSON = (JArray)lObject["LearningActivityModules"];
            // Server IDs seen in the response. After every save, any local module whose
            // MainSystemID is not in this set is cascade-deleted.
            var _remoteActivityModuleIDSet = new HashSet<int>();
            foreach (JObject lLearningModule_JSON in lLearningModules_JSON)
            {
                int _remoteActivityModuleID = lLearningModule_JSON["LearningActivityModuleID"].Value<int>();
                _remoteActivityModuleIDSet.Add(_remoteActivityModuleID);

                // Linear match on server ID. New modules get their MainSystemID here and are
                // appended to the same list, so the SaveAll below writes inserts and updates in
                // one call.
                var lModule = lLearningModules.Where(x => x.MainSystemID == _remoteActivityModuleID).FirstOrDefault();
                if (lModule == null)
                {
                    lModule = new LearningActivityModule();
                    lModule.MainSystemID = lLearningModule_JSON["LearningActivityModuleID"].Value<int>();
                    lLearningModules.Add(lModule);
                }
                // Set on found and new modules alike, so every merged module points at the target
                // activity's local key.
                lModule.LearningActivityID = aTargetActivity.LearningActivityID;

                lModule.Title = lLearningModule_JSON["Title"].Value<string>();
                lModule.Description = lLearningModule_JSON["Description"].Value<string>();
                lModule.Sequence = lLearningModule_JSON["Sequence"].Value<int>();
            }

            LearningActivityModule.SaveAll(lLearningModules);

            Console.WriteLine($"[BaseActivityData] Successfully saved module: remote ids:[{string.Join(", ", _remoteActivityModuleIDSet)}], local ids[{string.Join(", ", lLearningModules.Select(x => x.LearningActivityModuleID))}]");

            // Queried after the module save so that modules inserted just above are included. The
            // section loop resolves each section's parent through this map.
            Dictionary<int, int> moduleMainSystemIDToLocalIDMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkLearningActivityModuleID FROM tblLearningActivityModule WHERE fkLearningActivityID=" + aTargetActivity.LearningActivityID);


            // Loads every local section whose module belongs to this activity, through the join on
            // the module's local key.
            List<LearningActivityModuleSection> lLearningSections = LearningActivityModuleSection.GetLearningActivityModuleSectionsBySQL(string.Format("SELECT tblLearningActivityModuleSection.* FROM tblLearningActivityModuleSection INNER JOIN tblLearningActivityModule ON tblLearningActivityModuleSection.fkLearningActivityModuleID = tblLearningActivityModule.pkLearningActivityModuleID WHERE tblLearningActivityModule.fkLearningActivityID={0}", aTargetActivity.LearningActivityID));
            if (lLearningSections == null)
            {
                lLearningSections = new List<LearningActivityModuleSection>();
            }
            var lLearningSections_JSON = (JArray)lObject["LearningActivityModuleSections"];
            var _remoteActivityModuleSectionIDSet = new HashSet<int>();
            foreach (JObject lLearningSection_JSON in lLearningSections_JSON)
            {
                var _remoteActivityModuleSectionID = lLearningSection_JSON["LearningActivityModuleSectionID"].Value<int>();
                _remoteActivityModuleSectionIDSet.Add(_remoteActivityModuleSectionID);

                var lLearningSection = lLearningSections.Where(x => x.MainSystemID == _remoteActivityModuleSectionID).FirstOrDefault();
                if (lLearningSection == null)
                {
                    lLearningSection = new LearningActivityModuleSection();
                    lLearningSection.MainSystemID = lLearningSection_JSON["LearningActivityModuleSectionID"].Value<int>();
                    lLearningSections.Add(lLearningSection);
                }

                // Example: a section with LearningActivityModuleID 40 gets the local key this map
                // holds for module server ID 40. If no module of this activity has server ID 40,
                // the indexer throws KeyNotFoundException.
                lLearningSection.LearningActivityModuleID = moduleMainSystemIDToLocalIDMap[lLearningSection_JSON["LearningActivityModuleID"].Value<int>()];
                lLearningSection.Title = lLearningSection_JSON["Title"].Value<string>();
                lLearningSection.Description = lLearningSection_JSON["Description"].Value<string>();
                lLearningSection.Sequence = lLearningSection_JSON["Sequence"].Value<int>();
            }
            LearningActivityModuleSection.SaveAll(lLearningSections);
            Console.WriteLine($"[BaseActivityData] Successfully saved module sections: remote ids:[{string.Join(", ", _remoteActivityModuleSectionIDSet)}], local ids[{string.Join(", ", lLearningSections.Select(x => x.LearningActivityModuleSectionID))}]");




            // Property values are matched like modules. Their fields are filled by
            // UpdateDataFromJSONString, which also receives the one-entry activity map.
            var lPropertyValues = LearningActivityPropertyValue.GetLearningActivityPropertyValuesByLearningActivityID(aTargetActivity.LearningActivityID);

            JArray lPropertyValues_JSON = (JArray)lObject["LearningActivityPropertyValues"];
            var _remoteActivityPropertyValueIDSet = new HashSet<int>();
            foreach (JObject lPropertyValue_JSON in lPropertyValues_JSON)
            {
                int _remoteLearningActivityPropertyValueID = lPropertyValue_JSON["LearningActivityPropertyValueID"].Value<int>();
                _remoteActivityPropertyValueIDSet.Add(_remoteLearningActivityPropertyValueID);

                var lValue = lPropertyValues.Where(x => x.MainSystemID == _remoteLearningActivityPropertyValueID).FirstOrDefault();
                if (lValue == null)
                {
                    lValue = new LearningActivityPropertyValue();
                    lPropertyValues.Add(lValue);
                }

                lValue.UpdateDataFromJSONString(lPropertyValue_JSON, remoteIDToLocalIDMap_LearningActivity);
            }

            LearningActivityPropertyValue.SaveAll(lPropertyValues);

            // Overview information follows the same match-or-create pattern as the property values
            // and gets the same activity map.
            var lLearningActivityInformation = LearningActivityInformation.GetLearningActivityInformationsByLearningActivityID(aTargetActivity.LearningActivityID);

            JArray lActivityOverviewInformationList = (JArray)lObject["ActivityOverviewInformationList"];
            var _remoteActivityInformationIDSet = new HashSet<int>();
            foreach (JObject lOverviewInfo in lActivityOverviewInformationList)
            {
                int _remoteLearningActivityInformationID = lOverviewInfo["LearningActivityInformationID"].Value<int>();
                _remoteActivityInformationIDSet.Add(_remoteLearningActivityInformationID);

                var lInfo = lLearningActivityInformation.Where(x => x.MainSystemID == _remoteLearningActivityInformationID).FirstOrDefault();
                if (lInfo == null)
                {
                    lInfo = new LearningActivityInformation();
                    lLearningActivityInformation.Add(lInfo);
                }
                lInfo.UpdateDataFromJSONString(lOverviewInfo, remoteIDToLocalIDMap_LearningActivity);
            }

            LearningActivityInformation.SaveAll(lLearningActivityInformation);

            //if there is any module section removed at remote server, remove it and all its child element
            var removedModuleSections = lLearningSections.Where(x => !_remoteActivityModuleSectionIDSet.Contains(x.MainSystemID)).ToList();
            // Deletions run only after every save, and sections before modules. Example: local
            // sections with server IDs 5 and 7 and a response listing 5 and 9 leave 5 updated, 9
            // inserted and 7 cascade-deleted. Sections created in this call carry a server ID
            // taken from the response, so they are never picked.
            foreach (var item in removedModuleSections)
            {
                item.CascadeDelete();
            }

            //if there is any module removed at remote server, remove it and all its child element
            var removedModules = lLearningModules.Where(x => !_remoteActivityModuleIDSet.Contains(x.MainSystemID)).ToList();
            // A module is removed when the response no longer lists its server ID, and its
            // children go with it through CascadeDelete.
            foreach (var item in removedModules)
            {
                item.CascadeDelete();
            }

            //if there is any propertyValue removed at remote server, remove it from local too
            var removedPropertyValues = lPropertyValues.Where(x => !_remoteActivityPropertyValueIDSet.Contains(x.MainSystemID)).ToList();
            // Property values and information rows get a plain Delete, not a cascade.
            foreach (var item in removedPropertyValues)
            {
                item.Delete();
            }

            //if there is any information removed at remote server, remove it from local too
            var removedInformations = lLearningActivityInformation.Where(x => !_remoteActivityInformationIDSet.Contains(x.MainSystemID)).ToList();
            foreach (var item in removedInformations)
            {
                item.Delete();
            }

            return true;
        }

        /// <summary>
        /// Merges three lists from the response in order: client feedback, the activity's
        /// assignments, and the upload friendly names of those assignments. Nothing is deleted
        /// here; local rows absent from the response stay.
        /// </summary>
        public static bool ProcessActivityLearningAssignmentCompleteRecord(string aLearningActivityAssignmentJsonString, LearningActivity aTargetActivity)
        {
            JObject lObject;
            if (!Utility.TryParseJson(nameof(ProcessActivityLearningAssignmentCompleteRecord), aLearningActivityAssignmentJsonString, out lObject))
            {
                return false;
            }

            var lActivityClientFeedbackList_JSON = (JArray)lObject["ClientAssignmentFeedbackList"];
            // Feedback is matched against every feedback row on the device, not only this
            // activity's, so a server ID found anywhere is updated in place.
            List<ClientAssignmentFeedback> lActivityClientFeedbackList = ClientAssignmentFeedback.GetAllClientAssignmentFeedbacks();

            foreach (JObject lActivityClientFeedback_JSON in lActivityClientFeedbackList_JSON)
            {
                int _remoteFeebackID = lActivityClientFeedback_JSON.Value<int>("ClientAssignmentFeedbackID");
                ClientAssignmentFeedback lClientFeedback = lActivityClientFeedbackList.Where(x => x.MainSystemID == _remoteFeebackID).FirstOrDefault();
                if (lClientFeedback == null)
                {
                    lClientFeedback = new ClientAssignmentFeedback();
                    lClientFeedback.MainSystemID = _remoteFeebackID;
                    lActivityClientFeedbackList.Add(lClientFeedback);
                }

                lClientFeedback.Feedback = lActivityClientFeedback_JSON.Value<string>("Feedback");
                lClientFeedback.IsFail = lActivityClientFeedback_JSON.Value<bool>("IsFail");
                lClientFeedback.IsPass = lActivityClientFeedback_JSON.Value<bool>("IsPass");
                lClientFeedback.RequireRedo = lActivityClientFeedback_JSON.Value<bool>("RequireRedo");
                string lRemoteFileName = lActivityClientFeedback_JSON.Value<string>("FeedbackImage");
                // Keeps only the file name's place under the asset folder. Each run of slashes or
                // backslashes becomes one underscore, so "a//b\\c.png" is stored as "<asset
                // folder>/a_b_c.png". A null FeedbackImage is stored as "", as the column takes no null.
                lClientFeedback.FeedbackImage = lRemoteFileName == null ? "" : Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(lRemoteFileName, @"[/\\]+", "_"));
                // DisplayOrder must be a number; Value<int> cannot yield null.
                lClientFeedback.DisplayOrder = lActivityClientFeedback_JSON.Value<int>("DisplayOrder");
            }

            // Saves the full device-wide feedback list, including rows the response did not
            // mention.
            ClientAssignmentFeedback.SaveAll(lActivityClientFeedbackList);

            var lActivityAssignment_JSON = (JArray)lObject["AssignmentList"];
            // Only local assignments of the target activity are candidates for matching. A server
            // assignment stored locally under another activity is not found here, so a new row is
            // created for it.
            var localLearningActivityAssignmentList = Assignment.GetAssignmentsByLearningActivityID(aTargetActivity.LearningActivityID);

            // Device-wide maps from server ID to local key for activities and modules, used to
            // link each assignment. An ID missing from them throws KeyNotFoundException.
            var learningActivityMainSystemIDToLocalIDMap = LearningActivity.GetMainSystemIDToLearningActivityIDMap();
            var learningActivityModuleMainSystemIDToLocalIDMap = LearningActivityModule.GetMainSystemIDToLearningActivityModuleIDMap();

            foreach (JObject localLearningActivityAssignment_JSON in lActivityAssignment_JSON)
            {
                int _assignmentMainSystemID = localLearningActivityAssignment_JSON.Value<int>("AssignmentID");

                Assignment learningActivityAssignment = localLearningActivityAssignmentList.Where(x => x.MainSystemID == _assignmentMainSystemID).FirstOrDefault();
                if (learningActivityAssignment == null)
                {
                    learningActivityAssignment = new Assignment();
                    learningActivityAssignment.MainSystemID = _assignmentMainSystemID;
                    localLearningActivityAssignmentList.Add(learningActivityAssignment);
                }

                learningActivityAssignment.AssignmentTitle = localLearningActivityAssignment_JSON.Value<string>("AssignmentTitle");
                learningActivityAssignment.AssignmentTypeID = localLearningActivityAssignment_JSON.Value<int>("AssignmentTypeID");

                // The activity comes from the row's own LearningActivityID, not from
                // aTargetActivity.
                learningActivityAssignment.LearningActivityID = learningActivityMainSystemIDToLocalIDMap[localLearningActivityAssignment_JSON.Value<int>("LearningActivityID")];

                // Empty or null module text stores null. Otherwise the module's server ID must be
                // present in the device-wide module map.
                learningActivityAssignment.LearningActivityModuleID = String.IsNullOrEmpty(localLearningActivityAssignment_JSON["LearningActivityModuleID"].Value<string>()) ? (int?)null : learningActivityModuleMainSystemIDToLocalIDMap[localLearningActivityAssignment_JSON.Value<int>("LearningActivityModuleID")];

                learningActivityAssignment.DisplayOrder = localLearningActivityAssignment_JSON.Value<int>("DisplayOrder");
                // Turns HTML line breaks into newlines. The pattern matches <br>, <br/>, <br />
                // and <br//> and is case-sensitive, so "Read<br />Then" becomes "Read\nThen" while
                // "<BR>" stays. A null instruction makes Regex.Replace throw
                // ArgumentNullException.
                learningActivityAssignment.AssignmentInstruction = Regex.Replace(localLearningActivityAssignment_JSON.Value<string>("AssignmentInstruction"), @"<br\s*\/*>", "\n");
                learningActivityAssignment.AvailableDate = Utility.ConvertToNullableDate(localLearningActivityAssignment_JSON.Value<string>("AvailableDate"));
                learningActivityAssignment.DueDate = Utility.ConvertToNullableDate(localLearningActivityAssignment_JSON.Value<string>("DueDate"));

                learningActivityAssignment.DaysDueFromStart = Utility.ConvertToNullableInt(localLearningActivityAssignment_JSON.Value<string>("DaysDueFromStart"));


                learningActivityAssignment.IsRequired = localLearningActivityAssignment_JSON.Value<bool>("IsRequired");
                learningActivityAssignment.IsAutoComplete = localLearningActivityAssignment_JSON.Value<bool>("IsAutoComplete");
                learningActivityAssignment.IsScored = localLearningActivityAssignment_JSON.Value<bool>("IsScored");
                // Same empty-means-null rule as the module ID: empty text stores null, and any
                // other value must read as an integer.
                learningActivityAssignment.NumOfFileToUploaded = String.IsNullOrEmpty(localLearningActivityAssignment_JSON["NumOfFileToUploaded"].Value<string>()) ? (int?)null : localLearningActivityAssignment_JSON.Value<int>("NumOfFileToUploaded");
                learningActivityAssignment.YesMessage = localLearningActivityAssignment_JSON.Value<string>("YesMessage");
                learningActivityAssignment.NoMessage = localLearningActivityAssignment_JSON.Value<string>("NoMessage");
                learningActivityAssignment.RequireAcknowledgement = localLearningActivityAssignment_JSON.Value<bool>("RequireAcknowledgement");
                learningActivityAssignment.AcceptableUploadFileExtensions = localLearningActivityAssignment_JSON.Value<string>("AcceptableUploadFileExtensions");
            }
            // Writes inserts and updates together; assignments the response left out are saved
            // unchanged.
            Assignment.SaveAll(localLearningActivityAssignmentList);

            // Built after the assignment save from the full local list, including assignments the
            // response left out. This lets friendly names link to any of this activity's
            // assignments. Two rows with the same MainSystemID would make ToDictionary throw
            // ArgumentException.
            var localMainSystemIDToAssignmentIDMap = localLearningActivityAssignmentList.ToDictionary(x => x.MainSystemID, x => x.AssignmentID);

            var remoteAssignmentUploadFriendlyNameList_JSON = (JArray)lObject["AssignmentUploadFriendlyNameList"];
            // Candidates for matching are only the friendly names of this activity.
            var currentLearningActivityAssignmentUploadNameList = AssignmentUploadFriendlyName.GetAssignmentUploadFriendlyNameListByLearningActivityID(aTargetActivity.LearningActivityID);
            foreach (JObject lActivityAssignmentFriendlyName_JSON in remoteAssignmentUploadFriendlyNameList_JSON)
            {
                int _friendlyNameMainSystemID = lActivityAssignmentFriendlyName_JSON.Value<int>("AssignmentUploadFriendlyNameID");

                AssignmentUploadFriendlyName lActivityAssignmentFriendlyName = currentLearningActivityAssignmentUploadNameList.Where(x => x.MainSystemID == _friendlyNameMainSystemID).FirstOrDefault();
                if (lActivityAssignmentFriendlyName == null)
                {
                    lActivityAssignmentFriendlyName = new AssignmentUploadFriendlyName();
                    lActivityAssignmentFriendlyName.MainSystemID = _friendlyNameMainSystemID;
                    currentLearningActivityAssignmentUploadNameList.Add(lActivityAssignmentFriendlyName);
                }

                // A friendly name whose AssignmentID is not among this activity's assignments
                // throws KeyNotFoundException.
                lActivityAssignmentFriendlyName.AssignmentID = localMainSystemIDToAssignmentIDMap[lActivityAssignmentFriendlyName_JSON.Value<int>("AssignmentID")];
                lActivityAssignmentFriendlyName.Sequence = lActivityAssignmentFriendlyName_JSON.Value<int>("Sequence");
                lActivityAssignmentFriendlyName.FriendlyName = lActivityAssignmentFriendlyName_JSON.Value<string>("FriendlyName");
            }
            AssignmentUploadFriendlyName.SaveAll(currentLearningActivityAssignmentUploadNameList);

            return true;
        }

        #endregion
        #region Utility





        /// <summary>
        /// Parses the text and hands the object to the overload below. It returns false only on a
        /// parse failure.
        /// </summary>
        private static bool ProcessUserScormData(string aUserScormModulesJsonString, User aUser)
        {
            JObject lObject;
            if (!Utility.TryParseJson(nameof(ProcessUserScormData), aUserScormModulesJsonString, out lObject))
            {
                return false;
            }

            return (ProcessUserScormData(lObject, aUser));
        }

        /// <summary>
        /// Merges the user's SCORM tracking tree from a server response: the arrays
        /// UserSCORMModules, UserSCORMItems, UserSCORMItemInteractions, UserSCORMItemObjectives and
        /// UserSCORMItemInteractionObjectives, each row carrying the server IDs of itself and its
        /// parent and the columns under the model's property names (the shape
        /// PushUserSCORMData sends). A missing array counts as empty. Rows are matched by
        /// MainSystemID. Modules and items with local changes still to push (DoSync or a sync
        /// marker) are left as they are, and so are the children of such items. Rows whose parent
        /// is not on this device are skipped.
        /// </summary>
        private static bool ProcessUserScormData(JObject aUserScormDataJson, User aUser)
        {
            // The as JArray cast also turns a value of another JSON type into an empty array, so
            // that level merges nothing.
            JArray _moduleJsonArr = aUserScormDataJson["UserSCORMModules"] as JArray ?? new JArray();
            JArray _itemJsonArr = aUserScormDataJson["UserSCORMItems"] as JArray ?? new JArray();
            JArray _interactionJsonArr = aUserScormDataJson["UserSCORMItemInteractions"] as JArray ?? new JArray();
            JArray _objectiveJsonArr = aUserScormDataJson["UserSCORMItemObjectives"] as JArray ?? new JArray();
            JArray _interactionObjectiveJsonArr = aUserScormDataJson["UserSCORMItemInteractionObjectives"] as JArray ?? new JArray();

            //Modules
            var _userActivityMainToLocalIDMap = UserLearningActivity.GetUserLearningActivitysByUserID(aUser.UserID).Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserLearningActivityID);
            // Lookup maps: the activities of aUser that carry a server ID, and every SCORM module
            // on the device. Module rows pointing at an activity outside the first map are skipped
            // with a warning.
            var _scormModuleMainToLocalIDMap = SCORMModule.GetMainSystemIDToSCORMModuleIDMap();
            var _moduleList = UserSCORMModule.GetUserSCORMModulesByUserID(aUser.UserID);
            // Index of the user's modules by server ID. Rows without one are left out and so are
            // never matched, and duplicate server IDs would make ToDictionary throw.
            var _moduleMainToModuleMap = _moduleList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

            foreach (JObject _moduleJson in _moduleJsonArr)
            {
                int _remoteModuleID = _moduleJson.Value<int>("UserSCORMModuleID");
                int _remoteUserActivityID = _moduleJson.Value<int>("UserLearningActivityID");
                int _remoteScormModuleID = _moduleJson.Value<int>("SCORMModuleID");
                if (!_userActivityMainToLocalIDMap.ContainsKey(_remoteUserActivityID) || !_scormModuleMainToLocalIDMap.ContainsKey(_remoteScormModuleID))
                {
                    AppLogger.Warn($"ProcessUserScormData cannot find the user activity [{_remoteUserActivityID}] or SCORM module [{_remoteScormModuleID}] of user SCORM module [{_remoteModuleID}] on local device");
                    continue;
                }

                UserSCORMModule _module;
                // A new module is added to both the list and the index, so items later in the same
                // response can find it as their parent. An existing module with pending local
                // changes keeps its values.
                if (!_moduleMainToModuleMap.TryGetValue(_remoteModuleID, out _module))
                {
                    _module = new UserSCORMModule();
                    _module.MainSystemID = _remoteModuleID;
                    _moduleList.Add(_module);
                    _moduleMainToModuleMap.Add(_remoteModuleID, _module);
                }
                else if (_module.DoSync || ThreadSafeSyncMarker.UserSCORMModule.CheckRequireSync(_module.UserSCORMModuleID))
                {
                    continue;
                }

                _module.UserLearningActivityID = _userActivityMainToLocalIDMap[_remoteUserActivityID];
                _module.SCORMModuleID = _scormModuleMainToLocalIDMap[_remoteScormModuleID];
                _module.ScoreRaw = _moduleJson.ParseNullableValue<double?>("ScoreRaw");
                _module.ScoreMin = _moduleJson.ParseNullableValue<double?>("ScoreMin");
                _module.ScoreMax = _moduleJson.ParseNullableValue<double?>("ScoreMax");
                _module.StartDate = Utility.ConvertToNullableDate(_moduleJson.Value<string>("StartDate"));
                _module.CompletionDate = Utility.ConvertToNullableDate(_moduleJson.Value<string>("CompletionDate"));
                // Cleared so the merged row counts as matching the server.
                _module.DoSync = false;
            }
            // Saves the whole list, including modules that were skipped or were absent from the
            // response.
            UserSCORMModule.SaveAll(_moduleList);

            //Items
            var _scormItemMainToLocalIDMap = SCORMItem.GetMainSystemIDToSCORMItemIDMap();
            var _itemList = UserSCORMItem.GetUserSCORMItemsByUserID(aUser.UserID);
            var _itemMainToItemMap = _itemList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

            foreach (JObject _itemJson in _itemJsonArr)
            {
                int _remoteItemID = _itemJson.Value<int>("UserSCORMItemID");
                int _remoteModuleID = _itemJson.Value<int>("UserSCORMModuleID");
                int _remoteScormItemID = _itemJson.Value<int>("SCORMItemID");
                // The parent check uses every indexed module, including those just skipped for
                // pending changes. An item under such a module is still merged unless the item
                // itself has pending changes.
                if (!_moduleMainToModuleMap.ContainsKey(_remoteModuleID) || !_scormItemMainToLocalIDMap.ContainsKey(_remoteScormItemID))
                {
                    AppLogger.Warn($"ProcessUserScormData cannot find the user SCORM module [{_remoteModuleID}] or SCORM item [{_remoteScormItemID}] of user SCORM item [{_remoteItemID}] on local device");
                    continue;
                }

                UserSCORMItem _item;
                if (!_itemMainToItemMap.TryGetValue(_remoteItemID, out _item))
                {
                    _item = new UserSCORMItem();
                    _item.MainSystemID = _remoteItemID;
                    _itemList.Add(_item);
                    _itemMainToItemMap.Add(_remoteItemID, _item);
                }
                else if (_item.DoSync || ThreadSafeSyncMarker.UserSCORMItem.CheckRequireSync(_item.UserSCORMItemID))
                {
                    continue;
                }

                // The module's local key is read after the module save above, which matters for
                // modules first created in this call.
                _item.UserSCORMModuleID = _moduleMainToModuleMap[_remoteModuleID].UserSCORMModuleID;
                _item.SCORMItemID = _scormItemMainToLocalIDMap[_remoteScormItemID];
                _item.SCORMLessonStatusID = _itemJson.Value<int>("SCORMLessonStatusID");
                // Null strings are stored as empty text here and in the other text columns below.
                _item.LessonLocationData = _itemJson.Value<string>("LessonLocationData") ?? "";
                _item.EntryMode = _itemJson.Value<string>("EntryMode") ?? "";
                _item.ScoreRaw = _itemJson.ParseNullableValue<double?>("ScoreRaw");
                _item.ScoreMin = _itemJson.ParseNullableValue<double?>("ScoreMin");
                _item.ScoreMax = _itemJson.ParseNullableValue<double?>("ScoreMax");
                // Read as a plain double, unlike the nullable scores, so the value must be
                // present.
                _item.TotalTimeSpentInSeconds = _itemJson.Value<double>("TotalTimeSpentInSeconds");
                _item.SuspendData = _itemJson.Value<string>("SuspendData") ?? "";
                _item.LaunchData = _itemJson.Value<string>("LaunchData") ?? "";
                _item.Comments = _itemJson.Value<string>("Comments") ?? "";
                _item.IsAccessible = _itemJson.Value<bool>("IsAccessible");
                _item.DoSync = false;
            }
            UserSCORMItem.SaveAll(_itemList);

            // Children of items with local changes are pushed with those items, so the local copy
            // wins for them.
            var _writableItemMainToLocalIDMap = _itemMainToItemMap.Where(x => !x.Value.DoSync && !ThreadSafeSyncMarker.UserSCORMItem.CheckRequireSync(x.Value.UserSCORMItemID))
                                                                  .ToDictionary(x => x.Key, x => x.Value.UserSCORMItemID);
            // Example: items with server IDs 11 (no pending change, local key 3) and 12 (DoSync
            // set, local key 4) give the map {11: 3} and the list [3]. Interactions and objectives
            // sent for item 12 are skipped, and only children of local item 3 are loaded for
            // matching.
            var _writableItemIDList = _writableItemMainToLocalIDMap.Values.ToList();

            //Interactions
            var _interactionList = UserSCORMItemInteraction.GetUserSCORMInteractionsByUserSCORMItemIDList(_writableItemIDList);
            var _interactionMainToInteractionMap = _interactionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

            foreach (JObject _interactionJson in _interactionJsonArr)
            {
                int _remoteInteractionID = _interactionJson.Value<int>("UserSCORMItemInteractionID");
                int _remoteItemID = _interactionJson.Value<int>("UserSCORMItemID");
                // Rows under items that are not on the device, or that have pending changes, are
                // skipped without a warning.
                if (!_writableItemMainToLocalIDMap.ContainsKey(_remoteItemID))
                {
                    continue;
                }

                UserSCORMItemInteraction _interaction;
                // New interactions go into the index so interaction objectives later in this call
                // can find them as parents.
                if (!_interactionMainToInteractionMap.TryGetValue(_remoteInteractionID, out _interaction))
                {
                    _interaction = new UserSCORMItemInteraction();
                    _interaction.MainSystemID = _remoteInteractionID;
                    _interactionList.Add(_interaction);
                    _interactionMainToInteractionMap.Add(_remoteInteractionID, _interaction);
                }

                _interaction.UserSCORMItemID = _writableItemMainToLocalIDMap[_remoteItemID];
                _interaction.InteractionIdentifier = _interactionJson.Value<string>("InteractionIdentifier");
                _interaction.InteractionIndex = _interactionJson.Value<int>("InteractionIndex");
                // CompletedDate must be present and readable; DateTime.Parse throws on null or
                // unreadable text.
                _interaction.CompletedDate = DateTime.Parse(_interactionJson.Value<string>("CompletedDate"));
                _interaction.SCORMInteractionTypeID = _interactionJson.Value<int>("SCORMInteractionTypeID");
                _interaction.ResponsePattern = _interactionJson.Value<string>("ResponsePattern") ?? "";
                _interaction.Weighting = _interactionJson.ParseNullableValue<double?>("Weighting");
                _interaction.StudentResponse = _interactionJson.Value<string>("StudentResponse") ?? "";
                _interaction.Result = _interactionJson.Value<string>("Result") ?? "";
                _interaction.LatencyInSeconds = _interactionJson.ParseNullableValue<double?>("LatencyInSeconds");
            }
            // Saved before the interaction objectives, which read the interactions' local keys.
            UserSCORMItemInteraction.SaveAll(_interactionList);

            //Objectives
            var _objectiveList = UserSCORMItemObjective.GetUserSCORMItemObjectiveByUserSCORMItemIDList(_writableItemIDList);
            // Only objectives of writable items are loaded, so they are the only matching
            // candidates.
            var _objectiveMainToObjectiveMap = _objectiveList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

            foreach (JObject _objectiveJson in _objectiveJsonArr)
            {
                int _remoteObjectiveID = _objectiveJson.Value<int>("UserSCORMItemObjectiveID");
                int _remoteItemID = _objectiveJson.Value<int>("UserSCORMItemID");
                if (!_writableItemMainToLocalIDMap.ContainsKey(_remoteItemID))
                {
                    continue;
                }

                UserSCORMItemObjective _objective;
                if (!_objectiveMainToObjectiveMap.TryGetValue(_remoteObjectiveID, out _objective))
                {
                    _objective = new UserSCORMItemObjective();
                    _objective.MainSystemID = _remoteObjectiveID;
                    _objectiveList.Add(_objective);
                    _objectiveMainToObjectiveMap.Add(_remoteObjectiveID, _objective);
                }

                _objective.UserSCORMItemID = _writableItemMainToLocalIDMap[_remoteItemID];
                _objective.ObjectiveIdentifier = _objectiveJson.Value<string>("ObjectiveIdentifier");
                _objective.ObjectiveIndex = _objectiveJson.Value<int>("ObjectiveIndex");
                _objective.ScoreRaw = _objectiveJson.ParseNullableValue<double?>("ScoreRaw");
                _objective.ScoreMin = _objectiveJson.ParseNullableValue<double?>("ScoreMin");
                _objective.ScoreMax = _objectiveJson.ParseNullableValue<double?>("ScoreMax");
                _objective.SCORMLessonStatusID = _objectiveJson.Value<int>("SCORMLessonStatusID");
            }
            UserSCORMItemObjective.SaveAll(_objectiveList);

            //Interaction objectives
            var _interactionObjectiveList = UserSCORMItemInteractionObjective.GetUserSCORMItemInteractionObjectiveByUserSCORMItemIDList(_writableItemIDList);
            var _interactionObjectiveMainToInteractionObjectiveMap = _interactionObjectiveList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x);

            foreach (JObject _interactionObjectiveJson in _interactionObjectiveJsonArr)
            {
                int _remoteInteractionObjectiveID = _interactionObjectiveJson.Value<int>("UserSCORMItemInteractionObjectiveID");
                int _remoteInteractionID = _interactionObjectiveJson.Value<int>("UserSCORMItemInteractionID");
                // The interaction index holds only interactions of writable items, loaded or
                // created above. Interaction objectives under items with pending changes are
                // therefore skipped too.
                if (!_interactionMainToInteractionMap.ContainsKey(_remoteInteractionID))
                {
                    continue;
                }

                UserSCORMItemInteractionObjective _interactionObjective;
                if (!_interactionObjectiveMainToInteractionObjectiveMap.TryGetValue(_remoteInteractionObjectiveID, out _interactionObjective))
                {
                    _interactionObjective = new UserSCORMItemInteractionObjective();
                    _interactionObjective.MainSystemID = _remoteInteractionObjectiveID;
                    _interactionObjectiveList.Add(_interactionObjective);
                    _interactionObjectiveMainToInteractionObjectiveMap.Add(_remoteInteractionObjectiveID, _interactionObjective);
                }

                // The parent's local key is read after the interaction save.
                _interactionObjective.UserSCORMItemInteractionID = _interactionMainToInteractionMap[_remoteInteractionID].UserSCORMItemInteractionID;
                _interactionObjective.ObjectiveIdentifier = _interactionObjectiveJson.Value<string>("ObjectiveIdentifier");
                _interactionObjective.InteractionObjectiveIndex = _interactionObjectiveJson.Value<int>("InteractionObjectiveIndex");
            }
            UserSCORMItemInteractionObjective.SaveAll(_interactionObjectiveList);

            // Reached whenever no exception occurred; this overload has no false path.
            return true;
        }

        #endregion
    }
}
