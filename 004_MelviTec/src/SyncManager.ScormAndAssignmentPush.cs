/*
 * Sends locally changed SCORM progress and user assignment data to the main server, then writes
 * the server-assigned IDs back into the local records. Each push runs its body inside
 * WrapSyncTryCatch and returns the Boolean it yields. The SCORM path reads the DoSync-flagged
 * modules and items, then loads the interactions, objectives and interaction objectives of those
 * items. It turns local foreign keys into main-system IDs through prebuilt maps, posts one
 * container and applies the returned mobile-to-server ID maps. ThreadSafeSyncMarker is shared
 * state: require-sync marks are removed before the post and checked after it, so a record marked
 * again during the request keeps DoSync. The assignment path uploads backing document files first,
 * and any failed upload stops it before the assignment post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

namespace MelviTec
{
	public static partial class SyncManager
	{
		#region Private

		

		/// <summary>
		/// Pushes the user SCORM data.
		/// </summary>
		/// <returns>The user SCORM data.</returns>
		private static async Task<Boolean> PushUserSCORMData()
		{
			// The label and the async body go to WrapSyncTryCatch, and the body's true or false
			// becomes this method's result.
			Boolean _returnBool = await WrapSyncTryCatch("PushUserSCORMData", async () =>
			{
				// Create the post container. DO THIS FIRST!
				// It's important that because we map entire tables, we should make sure
				// Local PostContainer object includes items that was modified when it begins mapping.
				//
				var postContainer = new global::MelviTec.WebserviceHelper.SyncUserScormData.SyncUserScormPostData();

				// The list is kept for the whole method, because its IDs are later cleared from
				// the sync marker and its objects take the server IDs from the response.
				List<global::MelviTec.BusinessModel.UserSCORMModule> _moduleToPushList = global::MelviTec.BusinessModel.UserSCORMModule.GetDoSyncUserSCORMModuleList();

				
				// With nothing to push, the ID maps are not loaded and the container's module list
				// stays empty.
				if (_moduleToPushList.Count > 0)
				{
					// pre-get objects from main server
					Dictionary<int, int> _scormModuleIDMap = global::MelviTec.BusinessModel.SCORMModule.GetSCORMModuleIDToMainSystemIDMap();
					// Both maps are read with the indexer below, so every pushed module's
					// SCORMModuleID and UserLearningActivityID must already have a main-system ID;
					// a missing key raises KeyNotFoundException.
					Dictionary<int, int> _userLearningActivityIDMap = global::MelviTec.BusinessModel.UserLearningActivity.GetUserLearningActivityIDToMainSystemIDMap();

					foreach (global::MelviTec.BusinessModel.UserSCORMModule _userScormModuleToPush in _moduleToPushList)
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserScormData.UserScormModuleSyncData();
						// The row is a reference held by the container, so the fields set after
						// adding it are still posted.
						postContainer.UserSCORMModuleList.Add(dataPerRow);

						// The mobile ID is sent with every row because the return map is keyed by
						// it; that is how a row whose MainSystemID is still null gets its new
						// server ID back.
						dataPerRow.MobileUserScormModuleID = _userScormModuleToPush.UserSCORMModuleID;
						dataPerRow.ServerUserScormModuleID = _userScormModuleToPush.MainSystemID;
						dataPerRow.ScormModuleID = _scormModuleIDMap[_userScormModuleToPush.SCORMModuleID];
						dataPerRow.ScoreRaw = _userScormModuleToPush.ScoreRaw;
						dataPerRow.ScoreMin = _userScormModuleToPush.ScoreMin;
						dataPerRow.ScoreMax = _userScormModuleToPush.ScoreMax;
						dataPerRow.StartDate = _userScormModuleToPush.StartDate;
						dataPerRow.CompletionDate = _userScormModuleToPush.CompletionDate;
						// Unlike the item rows, there is no null fallback here: the learning
						// activity must already exist on the server.
						dataPerRow.ServerUserLearningActivityID = _userLearningActivityIDMap[_userScormModuleToPush.UserLearningActivityID];
					}
				}

				// next do the scorm items and all it's childs.
				var _userScormItemToPushList = global::MelviTec.BusinessModel.UserSCORMItem.GetDoSyncUserSCORMItemList();
				// These lists start empty rather than null so the result-applying loops further
				// down run over nothing when no items were pushed.
				var _userScormItemInteractionToPushList = new List<global::MelviTec.BusinessModel.UserSCORMItemInteraction>();
				var _userScormItemObjectiveToPushList = new List<global::MelviTec.BusinessModel.UserSCORMItemObjective>();
				var _userScormItemInteractionObjectiveToPushList = new List<global::MelviTec.BusinessModel.UserSCORMItemInteractionObjective>();


				// The three child kinds are only collected when at least one item is flagged, so
				// children of unflagged items are never sent on their own.
				if (_userScormItemToPushList.Count > 0)
				{
					// pre-get objects from main server
					Dictionary<int, int> _scormItemIDMap = global::MelviTec.BusinessModel.SCORMItem.GetSCORMItemIDToMainSystemIDMap();
					// The map holds only modules that already have server IDs, so a module created
					// in this same run gives a null server parent and only the mobile module ID
					// identifies it.
					Dictionary<int, int> _userScormModuleIDMap = global::MelviTec.BusinessModel.UserSCORMModule.GetUserSCORMModuleIDToMainSystemIDMap();

					foreach (global::MelviTec.BusinessModel.UserSCORMItem _userScormItemToPush in _userScormItemToPushList)
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserScormData.UserScormItemSyncData();
						postContainer.UserSCORMItemList.Add(dataPerRow);

						dataPerRow.MobileUserScormItemID = _userScormItemToPush.UserSCORMItemID;
						dataPerRow.ServerUserScormItemID = _userScormItemToPush.MainSystemID;
						dataPerRow.MobileUserScormModuleID = _userScormItemToPush.UserSCORMModuleID;
						// Example: item with UserSCORMModuleID 3, map {3 -> 17} gives 17; if 3 is
						// absent, null is sent.
						dataPerRow.ServerUserScormModuleID = _userScormModuleIDMap.ContainsKey(_userScormItemToPush.UserSCORMModuleID) ? (int?)_userScormModuleIDMap[_userScormItemToPush.UserSCORMModuleID] : null;
						// SCORMItemID uses the indexer, so the SCORM item itself must already be
						// known on the server.
						dataPerRow.ScormItemID = _scormItemIDMap[_userScormItemToPush.SCORMItemID];
						dataPerRow.SCORMLessonStatusID = _userScormItemToPush.SCORMLessonStatusID;
						dataPerRow.LessonLocationData = _userScormItemToPush.LessonLocationData;
						dataPerRow.EntryMode = _userScormItemToPush.EntryMode;
						dataPerRow.ScoreRaw = _userScormItemToPush.ScoreRaw;
						dataPerRow.ScoreMin = _userScormItemToPush.ScoreMin;
						dataPerRow.ScoreMax = _userScormItemToPush.ScoreMax;
						dataPerRow.TotalTimeSpentInSeconds = _userScormItemToPush.TotalTimeSpentInSeconds;
						dataPerRow.SuspendData = _userScormItemToPush.SuspendData;
						dataPerRow.LaunchData = _userScormItemToPush.LaunchData;
						dataPerRow.Comments = _userScormItemToPush.Comments;
						dataPerRow.IsAccessible = _userScormItemToPush.IsAccessible;
					}

					// Now pre-generate Data that uses _userScormItemToPushList.
					// get UserSCORMItemID To Push List
					var _userScormItemIDs = new List<Int32>(_userScormItemToPushList.Select(x => x.UserSCORMItemID));

					// get a dictionary of userScormItem's local key to mainsystem id
					Dictionary<Int32, Int32> _userScormItemIDMap = _userScormItemToPushList.Where(x => x.MainSystemID != null)
						.ToDictionary(x => x.UserSCORMItemID, x => (Int32)x.MainSystemID);

					// Use Id list to retrieve the interactions, objectives and interaction objectives.
					// later loop and push.
					_userScormItemInteractionToPushList = global::MelviTec.BusinessModel.UserSCORMItemInteraction.GetUserSCORMInteractionsByUserSCORMItemIDList(_userScormItemIDs);
					// Interactions are loaded by the pushed item IDs, not by their own DoSync
					// flag, so every interaction of a pushed item is resent each time.
					foreach (global::MelviTec.BusinessModel.UserSCORMItemInteraction _userScormItemInteractionToPush in _userScormItemInteractionToPushList)
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserScormData.UserScormItemInteractionSyncData();
						postContainer.UserScormItemInteractionList.Add(dataPerRow);

						dataPerRow.MobileUserSCORMItemInteractionID = _userScormItemInteractionToPush.UserSCORMItemInteractionID;
						dataPerRow.ServerUserSCORMItemInteractionID = _userScormItemInteractionToPush.MainSystemID;
						dataPerRow.MobileUserSCORMItemID = _userScormItemInteractionToPush.UserSCORMItemID;
						// The item map holds only pushed items that have a MainSystemID. Example:
						// item 5 with MainSystemID 40 gives 40, while a new item 6 with null
						// MainSystemID gives null, leaving MobileUserSCORMItemID 6 as the only
						// link.
						dataPerRow.ServerUserSCORMItemID = _userScormItemIDMap.ContainsKey(_userScormItemInteractionToPush.UserSCORMItemID) ? (int?)_userScormItemIDMap[_userScormItemInteractionToPush.UserSCORMItemID] : null;
						dataPerRow.InteractionIdentifier = _userScormItemInteractionToPush.InteractionIdentifier;
						dataPerRow.InteractionIndex = _userScormItemInteractionToPush.InteractionIndex;
						dataPerRow.CompletedDate = _userScormItemInteractionToPush.CompletedDate;
						dataPerRow.SCORMInteractionTypeID = _userScormItemInteractionToPush.SCORMInteractionTypeID;
						dataPerRow.ResponsePattern = _userScormItemInteractionToPush.ResponsePattern;
						dataPerRow.Weighting = _userScormItemInteractionToPush.Weighting;
						dataPerRow.StudentResponse = _userScormItemInteractionToPush.StudentResponse;
						dataPerRow.Result = _userScormItemInteractionToPush.Result;
						dataPerRow.LatencyInSeconds = _userScormItemInteractionToPush.LatencyInSeconds;
					}


					// Objectives follow the same pattern: every objective of a pushed item is
					// included and linked to its parent through the same item map.
					_userScormItemObjectiveToPushList = global::MelviTec.BusinessModel.UserSCORMItemObjective.GetUserSCORMItemObjectiveByUserSCORMItemIDList(_userScormItemIDs);
					foreach (global::MelviTec.BusinessModel.UserSCORMItemObjective _userScormItemObjectiveToPush in _userScormItemObjectiveToPushList)
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserScormData.UserScormItemObjectiveSyncData();
						postContainer.UserScormItemObjectiveList.Add(dataPerRow);

						dataPerRow.MobileUserSCORMItemObjectiveID = _userScormItemObjectiveToPush.UserSCORMItemObjectiveID;
						dataPerRow.ServerUserSCORMItemObjectiveID = _userScormItemObjectiveToPush.MainSystemID;
						dataPerRow.MobileUserSCORMItemID = _userScormItemObjectiveToPush.UserSCORMItemID;
						dataPerRow.ServerUserSCORMItemID = _userScormItemIDMap.ContainsKey(_userScormItemObjectiveToPush.UserSCORMItemID) ? (int?)_userScormItemIDMap[_userScormItemObjectiveToPush.UserSCORMItemID] : null;
						dataPerRow.ObjectiveIdentifier = _userScormItemObjectiveToPush.ObjectiveIdentifier;
						dataPerRow.ObjectiveIndex = _userScormItemObjectiveToPush.ObjectiveIndex;
						dataPerRow.ScoreRaw = _userScormItemObjectiveToPush.ScoreRaw;
						dataPerRow.ScoreMin = _userScormItemObjectiveToPush.ScoreMin;
						dataPerRow.ScoreMax = _userScormItemObjectiveToPush.ScoreMax;
						dataPerRow.SCORMLessonStatusID = _userScormItemObjectiveToPush.SCORMLessonStatusID;
					}


					// we'll just get all the interaction objective data by the UserSCORMItemIDs identified above;
					_userScormItemInteractionObjectiveToPushList = global::MelviTec.BusinessModel.UserSCORMItemInteractionObjective.GetUserSCORMItemInteractionObjectiveByUserSCORMItemIDList(_userScormItemIDs);
					// Pay Special attention here, if it's new item, we would need to get prepare the interaction id dictionary
					Dictionary<Int32, Int32> _userScormItemInteractionIDMap = _userScormItemInteractionToPushList.Where(x => x.MainSystemID != null)
						.ToDictionary(x => x.UserSCORMItemInteractionID, x => (Int32)x.MainSystemID);

					// Interaction objectives are linked to their interaction through a map built
					// from the interactions loaded above, so an interaction that has no server ID
					// yet yields a null server parent.
					foreach (global::MelviTec.BusinessModel.UserSCORMItemInteractionObjective _userScormItemInteractionObjectiveToPush in _userScormItemInteractionObjectiveToPushList)
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserScormData.UserScormItemInteractionObjectiveSyncData();
						postContainer.UserScormItemInteractionObjectiveList.Add(dataPerRow);

						dataPerRow.MobileUserSCORMItemInteractionObjectiveID = _userScormItemInteractionObjectiveToPush.UserSCORMItemInteractionObjectiveID;
						dataPerRow.ServerUserSCORMItemInteractionObjectiveID = _userScormItemInteractionObjectiveToPush.MainSystemID;
						dataPerRow.MobileUserSCORMItemInteractionID = _userScormItemInteractionObjectiveToPush.UserSCORMItemInteractionID;
						// Example: interaction objective under interaction 9 with MainSystemID 120
						// gives 120; if interaction 9 is new in this post, null is sent alongside
						// MobileUserSCORMItemInteractionID 9.
						dataPerRow.ServerUserSCORMItemInteractionID = _userScormItemInteractionIDMap.ContainsKey(_userScormItemInteractionObjectiveToPush.UserSCORMItemInteractionID) ? (int?)_userScormItemInteractionIDMap[_userScormItemInteractionObjectiveToPush.UserSCORMItemInteractionID] : null;
						dataPerRow.ObjectiveIdentifier = _userScormItemInteractionObjectiveToPush.ObjectiveIdentifier;
						dataPerRow.InteractionObjectiveIndex = _userScormItemInteractionObjectiveToPush.InteractionObjectiveIndex;
					}
				}
				
				// finally, push the data if it's not empty
				if (!postContainer.HasData())
				{
					// Returning here, before the markers are cleared, leaves every require-sync
					// mark in place when nothing was sent.
					return true;
				}

				// Marks are removed before the network call; any record marked again while the
				// request is running fails the CheckRequireSync test afterwards and keeps DoSync
				// true.
				ThreadSafeSyncMarker.UserSCORMModule.RemoveRequireSync(_moduleToPushList.Select(x => x.UserSCORMModuleID).ToList());
				ThreadSafeSyncMarker.UserSCORMItem.RemoveRequireSync(_userScormItemToPushList.Select(x => x.UserSCORMItemID).ToList());

				// The response is a JSON string, deserialized into a container with one
				// mobile-to-server ID map per record kind.
				var _pushResultString = await global::MelviTec.WebserviceHelper.PushUserSCORMModuleAndItems(postContainer);
				var returnContainer = JsonConvert.DeserializeObject<global::MelviTec.WebserviceHelper.SyncUserScormData.SyncUserScormReturnData>(_pushResultString);
				// When the server returns no module IDs, nothing is applied or saved and the
				// modules keep DoSync, so they are sent again on the next run.
				if (returnContainer.MobileToServerUserSCORMModuleIDMap.Count > 0)
				{
					Dictionary<int, int> _userScormModuleResultMap = returnContainer.MobileToServerUserSCORMModuleIDMap.ToDictionary(x => x.Key, x => x.Value);
					// now applies the result to objects
					foreach (var _userScormModuleToPush in _moduleToPushList)
					{
						if (_userScormModuleResultMap.ContainsKey(_userScormModuleToPush.UserSCORMModuleID))
						{
							// Modules missing from the map keep their previous MainSystemID.
							_userScormModuleToPush.MainSystemID = _userScormModuleResultMap[_userScormModuleToPush.UserSCORMModuleID];
						}

						// DoSync is cleared only when the module was not marked again during the
						// request and now has a server ID; otherwise it stays queued.
						if(ThreadSafeSyncMarker.UserSCORMModule.CheckRequireSync(_userScormModuleToPush.UserSCORMModuleID) == false)
						{
							if(_userScormModuleToPush.MainSystemID != null)
							{
								_userScormModuleToPush.DoSync = false;
							}
						}
					}

					// SaveAll persists both the new MainSystemIDs and the cleared DoSync flags.
					global::MelviTec.BusinessModel.UserSCORMModule.SaveAll(_moduleToPushList);
				}

				if (returnContainer.MobileToServerUserSCORMItemIDMap.Count > 0)
				{
					// Despite its name, this map holds item ID pairs, keyed by mobile
					// UserSCORMItemID.
					Dictionary<int, int> _userScormModuleResultMap = returnContainer.MobileToServerUserSCORMItemIDMap.ToDictionary(x => x.Key, x => x.Value);
					// now applies the result to objects
					foreach (var _userScormItemToPush in _userScormItemToPushList)
					{
						if (_userScormModuleResultMap.ContainsKey(_userScormItemToPush.UserSCORMItemID))
						{
							_userScormItemToPush.MainSystemID = _userScormModuleResultMap[_userScormItemToPush.UserSCORMItemID];
						}

						// The same two conditions as for modules decide whether an item leaves the
						// sync queue.
						if (ThreadSafeSyncMarker.UserSCORMItem.CheckRequireSync(_userScormItemToPush.UserSCORMItemID) == false)
						{
							if (_userScormItemToPush.MainSystemID != null)
							{
								_userScormItemToPush.DoSync = false;
							}
						}
					}

					// Items are saved here before the child results are applied, so a child
					// failure below can still set DoSync on an item already saved as synced.
					global::MelviTec.BusinessModel.UserSCORMItem.SaveAll(_userScormItemToPushList);
				}

				// Interactions are applied after items, so an item reset here overrides the DoSync
				// false written by the item block.
				if (returnContainer.MobileToServerUserSCORMInteractionIDMap.Count > 0)
				{
					Dictionary<int, int> _userScormInteractionResultMap = returnContainer.MobileToServerUserSCORMInteractionIDMap.ToDictionary(x => x.Key, x => x.Value);
					// now applies the result to objects
					foreach (var _pushedScormInteraction in _userScormItemInteractionToPushList)
					{
						if (_userScormInteractionResultMap.ContainsKey(_pushedScormInteraction.UserSCORMItemInteractionID))
						{
							// Interactions missing from the map that already have a MainSystemID
							// are left unchanged.
							_pushedScormInteraction.MainSystemID = _userScormInteractionResultMap[_pushedScormInteraction.UserSCORMItemInteractionID];
						}
						else if(_pushedScormInteraction.MainSystemID == null) // in case of failure, but is not inserted. Set UserScormItem to do sync
						{
							// In Mobile Data, when a UserSCORMModule is delete, need to mannually delete it's Interaction
							// It's now supporting Foreign Key in DB. 
							ThreadSafeSyncMarker.UserSCORMItem.SetRequireSync(_pushedScormInteraction.UserSCORMItemID);
							// An interaction the server neither matched nor ever stored puts its
							// parent item back in the queue. The interactions were loaded by these
							// item IDs, so the parent is found in the list.
							var _userScormItemToReset = _userScormItemToPushList.Where(x => x.UserSCORMItemID == _pushedScormInteraction.UserSCORMItemID).FirstOrDefault();
							_userScormItemToReset.DoSync = true;
							// The item is saved at once, on its own, so the reset takes effect
							// even though the item block saved the list earlier.
							_userScormItemToReset.Save();
						}
					}

					// Saves the new MainSystemIDs of all pushed interactions.
					global::MelviTec.BusinessModel.UserSCORMItemInteraction.SaveAll(_userScormItemInteractionToPushList);
				}

				// Objectives use the same rules as interactions: map hits get server IDs, and
				// unmatched objectives without a server ID put their parent item back in the
				// queue.
				if (returnContainer.MobileToServerUserSCORMObjectiveIDMap.Count > 0)
				{
					Dictionary<int, int> _userScormObjectivetResultMap = returnContainer.MobileToServerUserSCORMObjectiveIDMap.ToDictionary(x => x.Key, x => x.Value);
					// now applies the result to objects
					foreach (var _pushedScormObjective in _userScormItemObjectiveToPushList)
					{
						if (_userScormObjectivetResultMap.ContainsKey(_pushedScormObjective.UserSCORMItemObjectiveID))
						{
							_pushedScormObjective.MainSystemID = _userScormObjectivetResultMap[_pushedScormObjective.UserSCORMItemObjectiveID];
						}
						else if (_pushedScormObjective.MainSystemID == null) // in case of failure, but is not inserted. Set UserScormItem to do sync
						{
							// In Mobile Data, when a UserSCORMModule is delete, need to mannually delete it's Interaction
							// It's now supporting Foreign Key in DB. 
							ThreadSafeSyncMarker.UserSCORMItem.SetRequireSync(_pushedScormObjective.UserSCORMItemID);
							var _userScormItemToReset = _userScormItemToPushList.Where(x => x.UserSCORMItemID == _pushedScormObjective.UserSCORMItemID).FirstOrDefault();
							_userScormItemToReset.DoSync = true;
							// This reset is also applied after the item block and overrides its
							// DoSync result.
							_userScormItemToReset.Save();
						}
					}

					// Saves the new MainSystemIDs of all pushed objectives.
					global::MelviTec.BusinessModel.UserSCORMItemObjective.SaveAll(_userScormItemObjectiveToPushList);
				}

				// Interaction objectives only take server IDs; an unmatched one does not re-queue
				// any parent.
				if (returnContainer.MobileToServerUserSCORMInteractionObjectiveIDMap.Count > 0)
				{
					Dictionary<int, int> _userScormInteractionObjectivetResultMap = returnContainer.MobileToServerUserSCORMInteractionObjectiveIDMap.ToDictionary(x => x.Key, x => x.Value);
					// now applies the result to objects
					foreach (var _pushedScormInteractionObjective in _userScormItemInteractionObjectiveToPushList)
					{
						if (_userScormInteractionObjectivetResultMap.ContainsKey(_pushedScormInteractionObjective.UserSCORMItemInteractionObjectiveID))
						{
							_pushedScormInteractionObjective.MainSystemID = _userScormInteractionObjectivetResultMap[_pushedScormInteractionObjective.UserSCORMItemInteractionObjectiveID];
						}
					}

					// Saves the new MainSystemIDs of all pushed interaction objectives.
					global::MelviTec.BusinessModel.UserSCORMItemInteractionObjective.SaveAll(_userScormItemInteractionObjectiveToPushList);
				}				

				// Reaching here means the post and all result handling completed.
				return true;
			});

			return _returnBool;
		}

		/// <summary>
		/// Pushes the user assignment data.
		/// </summary>
		/// <returns>The user assignment data.</returns>
		private static async Task<bool> PushUserAssignmentData()
		{
			// Document files go first because an assignment document row is only posted once its
			// backing document has a main-system ID.
			Boolean _returnBool = await WrapSyncTryCatch("PushUserAssignmentData", async () =>
			{
				// push local document first.
				Boolean _isAllDocumentPushSuccessful = true;
				// Backing documents created on the device, whose files still have to be uploaded.
				List<global::MelviTec.BusinessModel.Document> _localDocumentToPushList = global::MelviTec.BusinessModel.Document.GetLocalGeneratedUserAssignmentBackingDocumentList();
				List<global::MelviTec.BusinessModel.Document> _invalidDocumentList = new List<global::MelviTec.BusinessModel.Document>();
				
				// A failed upload does not stop the loop, so the remaining documents are still
				// tried and saved below.
				foreach (global::MelviTec.BusinessModel.Document _documentToPush in _localDocumentToPushList)
				{
					if (await PushDocumentFile(_documentToPush, false) == false)
					{
						_isAllDocumentPushSuccessful = false;
					}
					else if (_documentToPush.MainSystemID == -1) 
					{
						// this document is a result of a file too big error.
						// we'll delete the userassignmentdocument that requires it and the document
						// itself since it's not allowed on main server.
						_invalidDocumentList.Add(_documentToPush);
					}
				}

				// Save all the ones we managed to push to main server
				global::MelviTec.BusinessModel.Document.SaveAll(_localDocumentToPushList);

				// Delete the userassignmentdocument that requires it and the document
				// itself since it's not allowed on main server.
				if (_invalidDocumentList.Count > 0)
				{
					// Keyed by DocumentID so each assignment document fetched below can find its
					// rejected backing document. Backing documents are deleted only through the
					// assignment documents that reference them.
					Dictionary<Int32, global::MelviTec.BusinessModel.Document> _docMap = _invalidDocumentList.ToDictionary(x => x.DocumentID, x => x);

					List<global::MelviTec.BusinessModel.UserAssignmentDocument> _userAssignmentDocumentsToDelete = global::MelviTec.BusinessModel.UserAssignmentDocument.GetUserAssignmentDocumentsByBackingDocumentIDs(_docMap.Keys.ToList());
					foreach (global::MelviTec.BusinessModel.UserAssignmentDocument _userAssignmentDocumentToDelete in _userAssignmentDocumentsToDelete)
					{
						global::MelviTec.BusinessModel.Document _backingDocument = _docMap[_userAssignmentDocumentToDelete.DocumentID];

						_userAssignmentDocumentToDelete.Delete();
						// Removes the local record and its file, so the rejected attachment is
						// gone from the device.
						_backingDocument.DeleteRecordAndFile();
					}
				}


				// Uploaded documents are already saved and rejected ones already removed, but any
				// failed upload returns false before the assignment post.
				if (!_isAllDocumentPushSuccessful)
				{
					return false;
				}			

				var postContainer = new global::MelviTec.WebserviceHelper.SyncUserAssignmentData.PostContainer();

				// Every flagged assignment is looked up with the indexer in the maps below, so its
				// own ID, learning activity and assignment must all have main-system IDs, or
				// KeyNotFoundException is raised.
				List<global::MelviTec.BusinessModel.UserAssignment> _userAssignmentToPushList = global::MelviTec.BusinessModel.UserAssignment.GetDoSyncUserAssignmentList();
				// there's a mapping problem
				// If a UserAssignment does not have a mainsystemid, it means that it's created from mobile DB.
				Dictionary<Int32, Int32> _userAssignmentIDMap = global::MelviTec.BusinessModel.UserAssignment.GetUserAssignmentIDToMainSystemIDMap();
				Dictionary<Int32, Int32> _userLearningActivityIDMap = global::MelviTec.BusinessModel.UserLearningActivity.GetUserLearningActivityIDToMainSystemIDMap();
				Dictionary<Int32, Int32> _assignmentIDMap = global::MelviTec.BusinessModel.Assignment.GetAssignmentIDToMainSystemIDMap();
				// Read after the documents were saved, so files uploaded earlier in this call are
				// already included.
				Dictionary<Int32, Int32> _documentIDMap = global::MelviTec.BusinessModel.Document.GetDocumentIDToMainSystemIDMap();
				Dictionary<Int32, Int32> _friendlyNameIDMap = global::MelviTec.BusinessModel.AssignmentUploadFriendlyName.GetAssignmentUploadFriendlyNameIDToMainSystemIDMap();

				var _fileToDeleteIDList = new List<Int32>();

				foreach (global::MelviTec.BusinessModel.UserAssignment _ua in _userAssignmentToPushList)
				{
					var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserAssignmentData.UserAssignmentPostData();
					postContainer.UserAssignmentList.Add(dataPerRow);

					dataPerRow.UserAssignmentID = _userAssignmentIDMap[_ua.UserAssignmentID];
					dataPerRow.UserLearningActivityID = _userLearningActivityIDMap[_ua.UserLearningActivityID];
					dataPerRow.AssignmentID = _assignmentIDMap[_ua.AssignmentID];
					dataPerRow.SubmissionDate = _ua.SubmissionDate;
					dataPerRow.PassedDate = _ua.PassedDate;
					dataPerRow.FailedDate = _ua.FailedDate;
					dataPerRow.FeedbackViewedDate = _ua.FeedbackViewedDate;
					dataPerRow.Score = _ua.Score;
					dataPerRow.NotesByUser = _ua.NotesByUser;
					dataPerRow.NotesForUser = _ua.NotesForUser;
					dataPerRow.HasAcknowledged = _ua.HasAcknowledged;

					// Server IDs of attachments removed on the device travel with the assignment
					// row and are cleared once the post returns.
					dataPerRow.UserAssignmentDocumentToDeleteIDList = _ua.DeletedUserAssignmentDocumentMainSystemIDs;
				}

				// only document with mainsystem id will be pushed, rest wait for document files to be pushed first.
				List<global::MelviTec.BusinessModel.UserAssignmentDocument> _userAssignmentDocsToPushList = global::MelviTec.BusinessModel.UserAssignmentDocument.GetLocalGeneratedUserAssignmentDocumentList();
				foreach (global::MelviTec.BusinessModel.UserAssignmentDocument _uad in _userAssignmentDocsToPushList)
				{
					// Documents whose backing file has no server ID yet are left out of this post
					// and stay local.
					if (_documentIDMap.ContainsKey(_uad.DocumentID))
					{
						var dataPerRow = new global::MelviTec.WebserviceHelper.SyncUserAssignmentData.UserAssignmentDocumentPostData();
						postContainer.UserAssignmentDocumentList.Add(dataPerRow);

						dataPerRow.MobileUserAssignmentDocumentID = _uad.UserAssignmentDocumentID;
						dataPerRow.ServerUserAssignmentDocumentID = _uad.MainSystemID;
						dataPerRow.UserAssignmentID = _userAssignmentIDMap[_uad.UserAssignmentID];
						dataPerRow.DocumentID = _documentIDMap[_uad.DocumentID];
						// The friendly name must already exist on the server, since the indexer
						// has no fallback.
						dataPerRow.FriendlyNameID = _friendlyNameIDMap[_uad.FriendlyNameID];
						dataPerRow.Sequence = _uad.Sequence;

						_fileToDeleteIDList.Add(_uad.DocumentID);
					}
				}
				// With no rows the web service is not called and the method still returns true,
				// leaving DoSync flags unchanged.
				if (postContainer.UserAssignmentDocumentList.Count > 0 || postContainer.UserAssignmentList.Count > 0)
				{
					var _pushResultString = await global::MelviTec.WebserviceHelper.PushUserAssignments(postContainer);
					var returnContainer = JsonConvert.DeserializeObject<global::MelviTec.WebserviceHelper.SyncUserAssignmentData.ReturnContainer>(_pushResultString);

					// Keyed by mobile UserAssignmentDocumentID, the same ID sent as
					// MobileUserAssignmentDocumentID.
					Dictionary<Int32, Int32> _mobileToServerUADMap = returnContainer.MobileToServerUserAssignmentDocumentIDMap.ToDictionary(x => x.Key, x => x.Value);
					List<global::MelviTec.BusinessModel.UserAssignmentDocument> _userAssignmentDocumentsWithNoServerDataList = new List<global::MelviTec.BusinessModel.UserAssignmentDocument>();
					foreach (global::MelviTec.BusinessModel.UserAssignmentDocument _uad in _userAssignmentDocsToPushList)
					{
						Int32 _serverUADID;
						// A row the server did not return keeps its current MainSystemID and is
						// saved unchanged.
						if (!_mobileToServerUADMap.TryGetValue(_uad.UserAssignmentDocumentID, out _serverUADID))
						{
							continue;
						}
						// Example: a return map {7 -> -1, 8 -> 52} queues document 7 for deletion
						// and gives document 8 MainSystemID 52.
						if (_serverUADID == -1)
						{
							_userAssignmentDocumentsWithNoServerDataList.Add(_uad);
							continue;
						}

						// Assigned only for real server IDs, so -1 never reaches a saved record.
						_uad.MainSystemID = _serverUADID;                        
                    }

					// Save all the ones we managed to push to main server
					global::MelviTec.BusinessModel.UserAssignmentDocument.SaveAll(_userAssignmentDocsToPushList);

					// We'll delete all the ones that failed because the file is too big
					if (_userAssignmentDocumentsWithNoServerDataList.Count > 0)
					{
						// Each rejected assignment document is removed together with its backing
						// document record.
						foreach(global::MelviTec.BusinessModel.UserAssignmentDocument _documentThatFailedToPush in _userAssignmentDocumentsWithNoServerDataList)
						{
							// The backing document is looked up by its DocumentID before the
							// assignment document that references it is removed.
							var _docFileToDelete = global::MelviTec.BusinessModel.Document.GetDocumentByDocumentID(_documentThatFailedToPush.DocumentID);
							_documentThatFailedToPush.Delete();
							_docFileToDelete.Delete();
						}
					}

					// By now we should have all mainsystemids for uad objects
					// we can update the doSync marker and save the userAssignment objects
					foreach (global::MelviTec.BusinessModel.UserAssignment _userAssignmentToPush in _userAssignmentToPushList)
					{
						// If we're here. we should be successful in updating the records but we won't know exactly
						// so we'll just clear the deleted UADs anyway.
						_userAssignmentToPush.DoSync = false;
						// Emptying the list stops the same deleted-attachment server IDs from
						// being sent again on the next push.
						_userAssignmentToPush.DeletedUserAssignmentDocumentMainSystemIDs = "";
					}

					// All flagged assignments are saved with DoSync false, including rows whose
					// documents were skipped or rejected.
					global::MelviTec.BusinessModel.UserAssignment.SaveAll(_userAssignmentToPushList);
				}

				return true;
			});
			// The value from WrapSyncTryCatch, which receives the body's false when a document
			// upload failed.
			return _returnBool;
		}

        #endregion

    }
}
