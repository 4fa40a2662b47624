/*
 * Reconciles JSON sent by the main system with local records in three independent flows: user
 * assignments with their documents, the evaluation structure of one learning activity, and one
 * user's progress on one activity. Each flow loads the matching local rows, pairs each JSON object
 * with a row by MainSystemID (creating a row when none matches), copies the fields and saves the
 * whole list. After a parent entity is saved, a remote-to-local ID map is built from it, and the
 * next, dependent entity uses that map to set its foreign keys. Because of this, the steps inside
 * each method must keep their order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public static partial class SyncManager
    {
        #region ==== User Assignment methods ====
        /// <summary>
        /// Updates documents, user assignments and the links between them, in that order, for the
        /// given user learning activities. It returns false only when the JSON fails to parse. Any
        /// remote ID missing from a lookup map makes a Dictionary indexer throw
        /// KeyNotFoundException, and that exception leaves this method. When
        /// aDoDeleteNotFoundRecord is true, local rows within these activities that the payload no
        /// longer lists are deleted afterwards.
        /// </summary>
        public static bool ProcessUserAssignmentData(string aUserAssignmentDataJsonString, List<UserLearningActivity> aUserLearningActivityList, bool aDoDeleteNotFoundRecord)
        {
            JObject tMainObject;

            // A parse failure returns before any local data is read or changed.
            if (!Utility.TryParseJson("ProcessUserAssignmentData", aUserAssignmentDataJsonString, out tMainObject)) { return false; }

            // Server UserLearningActivity IDs are translated to local IDs through this map, so a
            // user assignment can only point at an activity that already exists locally.
            Dictionary<int, int> tRemoteUserLearningActivityMap = UserLearningActivity.GetMainSystemIDToUserLearningActivityIDMap();

            // Lookup maps for the other foreign keys that the JSON carries as server IDs.
            var tRemoteAssignmentMap = Assignment.GetMainSystemIDToAssignmentIDMap();
            var tRemoteClientAssignmentFeedbackMap = ClientAssignmentFeedback.GetMainSystemIDToClientAssignmentFeedbackIDMap();
            var tRemoteAssignmentUploadFriendlyNameMap = AssignmentUploadFriendlyName.GetMainSystemIDToAssignmentUploadFriendlyNameIDMap();

            // Only rows belonging to these activities are loaded, so only those rows can be
            // updated in place or deleted below.
            var tUserLearningActivityIDList = aUserLearningActivityList.Select(x => x.UserLearningActivityID).ToList();

            JArray tDocumentList = (JArray)tMainObject["DocumentList"];

            List<Document> tDocList = Document.GetUserAssignmentBackingDocumentsByUserLearningActivityIDList(tUserLearningActivityIDList);

            // Records every document ID present in the payload, so that documents absent from the
            // payload can be found in the deletion step.
            HashSet<int> _remoteDocumentIDList = new HashSet<int>();

            foreach (JObject tDocJsonObj in tDocumentList)
            {
                var _remoteDocumentID = tDocJsonObj.Value<int>("DocumentID");

                _remoteDocumentIDList.Add(_remoteDocumentID);

                // If a local document already has this MainSystemID it is updated in place;
                // otherwise a new document is added to the same list, so one SaveAll covers both
                // cases.
                Document tDocModel = tDocList.Where(x => x.MainSystemID == _remoteDocumentID).FirstOrDefault();

                if (tDocModel == null)
                {
                    tDocModel = new Document();
                    tDocModel.MainSystemID = _remoteDocumentID;
                    tDocList.Add(tDocModel);
                }

                tDocModel.DocumentName = tDocJsonObj.Value<string>("DocumentName");
                tDocModel.Tag = tDocJsonObj.Value<string>("Tag");

                // Removing leading separators also stops Path.Combine from treating the value as
                // rooted and dropping the asset folder. Example: "/docs\a.pdf/" becomes
                // "docs\a.pdf", then "docs/a.pdf" where "/" is the separator, then
                // AssetFolderRelativePath/docs/a.pdf.
                string tTargetDocumentRelativePath = tDocJsonObj.Value<string>("RelativeFilePath").Trim("/\\".ToCharArray()); // We trim all path separator chars to avoid accidental "//"
                tDocModel.RelativeFilePath = System.IO.Path.Combine(AppConfig.AssetFolderRelativePath, tTargetDocumentRelativePath.Replace("\\", System.IO.Path.DirectorySeparatorChar.ToString()));

                tDocModel.FileSize = tDocJsonObj.Value<int>("FileSize");

                tDocModel.DocumentDuration = Utility.ConvertToNullableDouble(tDocJsonObj.Value<string>("DocumentDuration"));
            }

            // Saving here gives newly added documents their local DocumentID, which the map on the
            // next line needs.
            Document.SaveAll(tDocList);

            // Documents without a MainSystemID are skipped because they cannot be matched to
            // server data. The map also contains loaded documents the payload did not mention. If
            // two documents share a MainSystemID, ToDictionary throws.
            Dictionary<int, int> tRemoteToLocalDocumentIDMap = tDocList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.DocumentID);

            // Create the User Assignments (NOTE: Remember that each user can only have 1 User Assignment Per Assignment! So if the same assignment gets assigned twice, then there will only be 1 single user assignment for it!)
            JArray tUserAssignmentList = (JArray)tMainObject["UserAssignmentList"];

            // Existing local user assignments for the same activities; JSON entries are matched
            // against this list.
            List<UserAssignment> tUserAssignmentModelList = UserAssignment.GetUserAssignmentsByUserLearningActivityIDList(tUserLearningActivityIDList);

            // Server IDs seen in the payload, used later to find local user assignments the server
            // no longer has.
            HashSet<int> _remoteUserAssignmentIDList = new HashSet<int>();

            foreach (JObject tUserAssignmentJsonObj in tUserAssignmentList)
            {
                var _remoteUserAssignmentID = tUserAssignmentJsonObj.Value<int>("UserAssignmentID");

                _remoteUserAssignmentIDList.Add(_remoteUserAssignmentID);

                UserAssignment tUserAssignment = tUserAssignmentModelList.Where(x => x.MainSystemID == _remoteUserAssignmentID).FirstOrDefault();

                if (tUserAssignment == null)
                {
                    tUserAssignment = new UserAssignment();

                    tUserAssignment.MainSystemID = _remoteUserAssignmentID;
                    // A new record starts with DoSync false, so the field copy below always runs
                    // for it.
                    tUserAssignment.DoSync = false;
                    tUserAssignment.DeletedUserAssignmentDocumentMainSystemIDs = "";

                    tUserAssignmentModelList.Add(tUserAssignment);
                }

                // Server values overwrite a record only while DoSync is false. A record with
                // DoSync true keeps its local values, but it is still counted as seen, so it is
                // neither deleted nor changed by the server data.
                if (!tUserAssignment.DoSync)
                {
                    // Both IDs are required: a missing property or an unmapped server ID throws
                    // instead of being stored as null.
                    tUserAssignment.UserLearningActivityID = tRemoteUserLearningActivityMap[tUserAssignmentJsonObj.Value<int>("UserLearningActivityID")];
                    tUserAssignment.AssignmentID = tRemoteAssignmentMap[tUserAssignmentJsonObj.Value<int>("AssignmentID")];
                    // The feedback link is set to null when the property is absent, JSON null or
                    // an empty string; otherwise the server ID must exist in the feedback map.
                    tUserAssignment.ClientAssignmentFeedbackID = (tUserAssignmentJsonObj["ClientAssignmentFeedbackID"] == null || string.IsNullOrEmpty(tUserAssignmentJsonObj.Value<string>("ClientAssignmentFeedbackID"))) ? (int?)null : tRemoteClientAssignmentFeedbackMap[tUserAssignmentJsonObj.Value<int>("ClientAssignmentFeedbackID")];

                    tUserAssignment.SubmissionDate = Utility.ConvertToNullableDate(tUserAssignmentJsonObj.Value<string>("SubmissionDate"));
                    tUserAssignment.PassedDate = Utility.ConvertToNullableDate(tUserAssignmentJsonObj.Value<string>("PassedDate"));
                    tUserAssignment.FailedDate = Utility.ConvertToNullableDate(tUserAssignmentJsonObj.Value<string>("FailedDate"));
                    tUserAssignment.Score = Utility.ConvertToNullableDouble(tUserAssignmentJsonObj.Value<string>("Score"));

                    // Turns HTML line breaks into newlines. The pattern matches "<br", any
                    // whitespace, any number of slashes and ">", so "a<br />b" and "a<br//>b" both
                    // become "a\nb". It is case-sensitive, so "<BR>" stays as it is. NotesByUser
                    // must be present and non-null, because Regex.Replace rejects null input.
                    tUserAssignment.NotesByUser = System.Text.RegularExpressions.Regex.Replace(tUserAssignmentJsonObj.Value<string>("NotesByUser"), @"<br\s*\/*>", "\n");
                    tUserAssignment.NotesForUser = System.Text.RegularExpressions.Regex.Replace(tUserAssignmentJsonObj.Value<string>("NotesForUser"), @"<br\s*\/*>", "\n");

                    tUserAssignment.HasAcknowledged = tUserAssignmentJsonObj.Value<bool>("HasAcknowledged");
                    // The feedback document is resolved through the document map built above, so
                    // it must be among the documents loaded or saved in the first stage.
                    tUserAssignment.FeedbackDocumentID = (tUserAssignmentJsonObj["FeedbackDocumentID"] == null || string.IsNullOrEmpty(tUserAssignmentJsonObj.Value<string>("FeedbackDocumentID"))) ? (int?)null : tRemoteToLocalDocumentIDMap[tUserAssignmentJsonObj.Value<int>("FeedbackDocumentID")];
                    tUserAssignment.FeedbackViewedDate = Utility.ConvertToNullableDate(tUserAssignmentJsonObj.Value<string>("FeedbackViewedDate"));
                }
            }

            // Saving here assigns local UserAssignmentIDs to new records, which the map built next
            // depends on.
            UserAssignment.SaveAll(tUserAssignmentModelList);

            // Create the mapping for main Server UserAssignmentID to local UserAssignmentID so we can use it when creating the UserAssignmentDocuments
            Dictionary<int, int> tMainSystemIDToUserAssignmentIDMap = tUserAssignmentModelList.ToDictionary(x => x.MainSystemID, x => x.UserAssignmentID);

            // Create the User Assignment Documents
            JArray tUserAssignmentDocumentList = (JArray)tMainObject["UserAssignmentDocumentList"];

            // Existing document links for the same activities, matched by MainSystemID in the same
            // way as above.
            List<UserAssignmentDocument> tUserAssignmentDocModelList = UserAssignmentDocument.GetUserAssignmentDocumentsByUserLearningActivityIDList(tUserLearningActivityIDList);

            HashSet<int> _remoteUserAssignmentDocIDList = new HashSet<int>();

            foreach (JObject tUserAssignmentDocJsonObj in tUserAssignmentDocumentList)
            {
                var _remoteUserAssignmentDocID = tUserAssignmentDocJsonObj.Value<int>("UserAssignmentDocumentID");

                _remoteUserAssignmentDocIDList.Add(_remoteUserAssignmentDocID);

                UserAssignmentDocument tUserAssignmentDoc = tUserAssignmentDocModelList.Where(x => x.MainSystemID == _remoteUserAssignmentDocID).FirstOrDefault();

                if (tUserAssignmentDoc == null)
                {
                    tUserAssignmentDoc = new UserAssignmentDocument();
                    tUserAssignmentDoc.MainSystemID = _remoteUserAssignmentDocID;
                    tUserAssignmentDocModelList.Add(tUserAssignmentDoc);
                }

                // Each link's document, user assignment and friendly name are resolved to local
                // IDs. The first two maps were built from the lists saved just above, so documents
                // and assignments that arrived in this same payload resolve.
                tUserAssignmentDoc.DocumentID = tRemoteToLocalDocumentIDMap[tUserAssignmentDocJsonObj.Value<int>("DocumentID")];
                tUserAssignmentDoc.UserAssignmentID = tMainSystemIDToUserAssignmentIDMap[tUserAssignmentDocJsonObj.Value<int>("UserAssignmentID")];
                tUserAssignmentDoc.FriendlyNameID = tRemoteAssignmentUploadFriendlyNameMap[tUserAssignmentDocJsonObj.Value<int>("FriendlyNameID")];
                tUserAssignmentDoc.Sequence = tUserAssignmentDocJsonObj.Value<int>("Sequence");
            }

            // Links are saved before any deletion, so the deletion step sees their final state.
            UserAssignmentDocument.SaveAll(tUserAssignmentDocModelList);

            // Perform the deletion of incoming data if required (Not found in remote server, thus local entries will be deleted)
            if (aDoDeleteNotFoundRecord)
            {
                // Check if there is a User Assignment Document that needs to be deleted
                List<int> tUnfoundUserAssignmentDocIDList = tUserAssignmentDocModelList
                                                            .Where(x => x.MainSystemID.HasValue && !_remoteUserAssignmentDocIDList.Contains(x.MainSystemID.Value))
                                                            .Select(x => x.UserAssignmentDocumentID)
                                                            .ToList();

                // Links are removed before the assignments and documents they point to. Links with
                // no MainSystemID were created locally and are kept. The count check avoids
                // sending an empty "IN ()" list; the list holds only integer IDs.
                if (tUnfoundUserAssignmentDocIDList.Count > 0)
                {
                    SQL.ExecuteNonQuery("DELETE FROM tblUserAssignmentDocument WHERE pkUserAssignmentDocumentID IN (" + string.Join(",", tUnfoundUserAssignmentDocIDList) + ")");
                }

                // Check if there is a User Assignment that needs to be deleted
                List<int> tUnfoundUserAssignmentIDList = tUserAssignmentModelList
                                                            .Where(x => !_remoteUserAssignmentIDList.Contains(x.MainSystemID))
                                                            .Select(x => x.UserAssignmentID)
                                                            .ToList();

                // There is no HasValue filter here because UserAssignment.MainSystemID is used as
                // a plain int. A record with DoSync true is deleted too if the server no longer
                // lists it.
                if (tUnfoundUserAssignmentIDList.Count > 0)
                {
                    SQL.ExecuteNonQuery("DELETE FROM tblUserAssignment WHERE pkUserAssignmentID IN (" + string.Join(",", tUnfoundUserAssignmentIDList) + ")");
                }

                // Check the documents
                List<Document> tUnfoundDocList = tDocList.Where(x => x.MainSystemID.HasValue && !_remoteDocumentIDList.Contains(x.MainSystemID.Value)).ToList();

                // Files for unlisted documents are removed from disk first, while their DocumentID
                // and path are still available, and then the rows are deleted in one statement.
                if (tUnfoundDocList.Count > 0)
                {
                    foreach (var tFile in tUnfoundDocList) tFile.DeleteFile();
                    SQL.ExecuteNonQuery("DELETE FROM tblDocument WHERE pkDocumentID IN (" + string.Join(",", tUnfoundDocList.Select(x => x.DocumentID)) + ")");
                }
            }

            // Reached after every stage has saved, and after the deletion step if it was
            // requested.
            return true;
        }
        #endregion


        #region ==== Evaluation methods ====
        /// <summary>
        /// Rebuilds the evaluation structure of one learning activity from JSON: questions, answer
        /// options, matrix rows (X), matrix columns (Y) and matrix cells. Each level is saved
        /// before the next, because children are linked through remote-to-local maps built from the
        /// saved parents. Any exception is logged and turned into false. Levels saved before the
        /// failure are not rolled back here.
        /// </summary>
        public static bool ProcessCompleteEvaluationData(string aCompleteEvaluationJsonString, LearningActivity aTargetActivity)
        {
            try
            {
                // Create EvaluationQuestions if needed
                Dictionary<int, int> tLocalAnswerOptionIDMap = new Dictionary<int, int>();

                Dictionary<int, int> tRemoteAndLocalLearningActivityIDMap = new Dictionary<int, int>();
                // A single-entry map from the activity's server ID to its local ID, so question
                // data can only be tied to this target activity.
                tRemoteAndLocalLearningActivityIDMap.Add(aTargetActivity.MainSystemID, aTargetActivity.LearningActivityID);

                JObject tMainObject;
                if (!Utility.TryParseJson("ProcessCompleteEvaluationData", aCompleteEvaluationJsonString, out tMainObject)) { return false; }

                List<EvaluationQuestion> tEvalQuestionList = EvaluationQuestion.GetEvaluationQuestionsByLearningActivityID(aTargetActivity.LearningActivityID);
                JArray tEvalQuestionJsonList = (JArray)tMainObject["EvaluationQuestionList"];
                foreach (JObject tEvalQuestionJsObj in tEvalQuestionJsonList)
                {
                    int _remoteEvalQuestionID = tEvalQuestionJsObj.Value<int>("EvaluationQuestionID");
                    // Existing questions are matched by MainSystemID. A new question is added
                    // without setting MainSystemID here; it is left to the update call.
                    EvaluationQuestion tEvalQuestion = tEvalQuestionList.Where(x => x.MainSystemID == _remoteEvalQuestionID).FirstOrDefault();
                    if (tEvalQuestion == null)
                    {
                        tEvalQuestion = new EvaluationQuestion();
                        tEvalQuestionList.Add(tEvalQuestion);
                    }

                    tEvalQuestion.UpdateDataFromJSONString(tEvalQuestionJsObj, tLocalAnswerOptionIDMap, tRemoteAndLocalLearningActivityIDMap);
                }

                //Save the evaluation questions so they get IDs and Phase 2 storing will run smoothly
                EvaluationQuestion.SaveAll(tEvalQuestionList);

                // Initialize a raw mapping of MainSystemID to LocalUserAssignmentQuestionID (this is because tEvalQuestionList is still used for the Evaluation Answer Options)
                Dictionary<int, int> tEvaluationQuestionMainSysIDToLocalIDMap = tEvalQuestionList.ToDictionary(x => x.MainSystemID, x => x.EvaluationQuestionID);
                // Local IDs of all questions for this activity, both existing and just created.
                // The matrix stages load their existing rows with this list.
                List<int> tEvaluationQuestionIDList = tEvalQuestionList.Select(x => x.EvaluationQuestionID).ToList();

                // Create the Evaluation Answer Options
                List<EvaluationAnswerOption> tEvaluationAnswerOptionList = EvaluationAnswerOption.GetEvaluationAnswerOptionsByLearningActivityID(aTargetActivity.LearningActivityID);
                JArray tEvaluationAnswerOptionJsonList = (JArray)tMainObject["EvaluationAnswerOptionList"];
                // Each answer option is linked to its question through the question map; an option
                // whose question is not in the map depends on how the update call handles it.
                foreach (JObject tEvalAnswerOptionJsonObj in tEvaluationAnswerOptionJsonList)
                {
                    int _remoteEvalAnswerOptionID = tEvalAnswerOptionJsonObj.Value<int>("EvaluationAnswerOptionID");
                    EvaluationAnswerOption tEvalAnswerOption = tEvaluationAnswerOptionList.Where(x => x.MainSystemID == _remoteEvalAnswerOptionID).FirstOrDefault();
                    if (tEvalAnswerOption == null)
                    {
                        tEvalAnswerOption = new EvaluationAnswerOption();
                        tEvaluationAnswerOptionList.Add(tEvalAnswerOption);
                    }

                    tEvalAnswerOption.UpdateDataFromJSONString(tEvalAnswerOptionJsonObj, tEvaluationQuestionMainSysIDToLocalIDMap);
                }

                // No later stage in this method uses the answer option IDs, so no map is built
                // from them.
                EvaluationAnswerOption.SaveAll(tEvaluationAnswerOptionList);

                // Create the Eval Question Matrix Item Xs (Each row is a different Matrix Item X)
                List<EvalQuestionMatrixItemX> tEvalMatrixItemXList = EvalQuestionMatrixItemX.GetEvalQuestionMatrixItemXListByEvaluationQuestionIDList(tEvaluationQuestionIDList);
                JArray tEvalMatrixItemXJsonList = (JArray)tMainObject["EvalQuestionMatrixItemXList"];
                // Rows are matched by MainSystemID; a new row gets its MainSystemID before the
                // update so it can be matched again on the next sync.
                foreach (JObject tEvalMatrixItemXJsonObj in tEvalMatrixItemXJsonList)
                {
                    int _remoteEvalQuestionMatrixItemXID = tEvalMatrixItemXJsonObj.Value<int>("EvalQuestionMatrixItemXID");
                    EvalQuestionMatrixItemX tEvalMatrixItemX = tEvalMatrixItemXList.Where(x => x.MainSystemID == _remoteEvalQuestionMatrixItemXID).FirstOrDefault();
                    if (tEvalMatrixItemX == null)
                    {
                        tEvalMatrixItemX = new EvalQuestionMatrixItemX();
                        tEvalMatrixItemX.MainSystemID = _remoteEvalQuestionMatrixItemXID;
                        tEvalMatrixItemXList.Add(tEvalMatrixItemX);
                    }

                    tEvalMatrixItemX.UpdateDataFromJSONString(tEvalMatrixItemXJsonObj, tEvaluationQuestionMainSysIDToLocalIDMap);
                }

                // Saving gives new rows local IDs; the X map built next is keyed by MainSystemID,
                // and ToDictionary throws if two rows share one.
                EvalQuestionMatrixItemX.SaveAll(tEvalMatrixItemXList);

                // We will need the Local IDs in these tEvalMatrixItemX* model lists for the EvalQuestionMatrixItem phase
                Dictionary<int, int> tEvalMatrixXMainSysIDToLocalIDMap = tEvalMatrixItemXList.ToDictionary(x => x.MainSystemID, x => x.EvalQuestionMatrixItemXID);

                // Create the Eval Question Matrix Item Ys (Each column is a different Matrix Item Y)
                List<EvalQuestionMatrixItemY> tEvalMatrixItemYList = EvalQuestionMatrixItemY.GetEvalQuestionMatrixItemYListByEvaluationQuestionIDList(tEvaluationQuestionIDList);

                JArray tEvalMatrixItemYJsonList = (JArray)tMainObject["EvalQuestionMatrixItemYList"];
                // Columns are processed the same way as rows, and linked to local questions
                // through the same question map.
                foreach (JObject tEvalMatrixItemYJsonObj in tEvalMatrixItemYJsonList)
                {
                    int _remoteEvalQuestionMatrixItemYID = tEvalMatrixItemYJsonObj.Value<int>("EvalQuestionMatrixItemYID");
                    EvalQuestionMatrixItemY tEvalMatrixItemY = tEvalMatrixItemYList.Where(x => x.MainSystemID == _remoteEvalQuestionMatrixItemYID).FirstOrDefault();
                    if (tEvalMatrixItemY == null)
                    {
                        tEvalMatrixItemY = new EvalQuestionMatrixItemY();
                        tEvalMatrixItemY.MainSystemID = _remoteEvalQuestionMatrixItemYID;
                        tEvalMatrixItemYList.Add(tEvalMatrixItemY);
                    }

                    tEvalMatrixItemY.UpdateDataFromJSONString(tEvalMatrixItemYJsonObj, tEvaluationQuestionMainSysIDToLocalIDMap);
                }

                // Saved before the Y map is built, for the same reason as the rows.
                EvalQuestionMatrixItemY.SaveAll(tEvalMatrixItemYList);

                // We will neeed the Local IDS in these tEvalMatrixItemY* model lists for the EvalQuestionMatrixItem phase
                Dictionary<int, int> tEvalMatrixYMainSysIDToLocalIDMap = tEvalMatrixItemYList.ToDictionary(x => x.MainSystemID, x => x.EvalQuestionMatrixItemYID);

                // Create the Eval Question Matrix Items (Each row+column is one single Matrix Item) 
                List<EvalQuestionMatrixItem> tEvalMatrixItemList = EvalQuestionMatrixItem.GetEvalQuestionMatrixItemListByEvaluationQuestionIDList(tEvaluationQuestionIDList);

                JArray tEvalMatrixItemJsonList = (JArray)tMainObject["EvalQuestionMatrixItemList"];
                foreach (JObject tEvalMatrixItemJsonObj in tEvalMatrixItemJsonList)
                {
                    int _remoteEvalQuestionMatrixItemID = tEvalMatrixItemJsonObj.Value<int>("EvalQuestionMatrixItemID");
                    EvalQuestionMatrixItem tEvalMatrixItem = tEvalMatrixItemList.Where(x => x.MainSystemID == _remoteEvalQuestionMatrixItemID).FirstOrDefault();
                    if (tEvalMatrixItem == null)
                    {
                        tEvalMatrixItem = new EvalQuestionMatrixItem();
                        tEvalMatrixItem.MainSystemID = _remoteEvalQuestionMatrixItemID;
                        tEvalMatrixItemList.Add(tEvalMatrixItem);
                    }

                    // A cell needs all three maps. Example: a cell whose JSON names question 5,
                    // row 11 and column 21 is linked to the local IDs those server IDs map to.
                    tEvalMatrixItem.UpdateDataFromJSONString(tEvalMatrixItemJsonObj, tEvaluationQuestionMainSysIDToLocalIDMap, tEvalMatrixXMainSysIDToLocalIDMap, tEvalMatrixYMainSysIDToLocalIDMap);
                }

                EvalQuestionMatrixItem.SaveAll(tEvalMatrixItemList);
            }
            catch (Exception tEx)
            {
                // The server ID of the activity and the full exception text, including the stack
                // trace, are logged so the failing activity can be found.
                AppLogger.Error("Error while processing Evaluation Data for Learning Activity with MainSystemID " + aTargetActivity.MainSystemID + ", error: " + tEx.ToString());

                // Stop processing the evaluation data if we receive any unexpected fatal error during the location/construction of the EvaluationQuestion, EvaluationAnswerOption,
                // EvalQuestionMatrixItemX, EvalQuestionMatrixItemY, and EvalQuestionMatrixItem
                return false;
            }

            return true;
        }
        #endregion


        #region ==== User Activity methods ====
        /// <summary>
        /// Updates or creates the progress record of one user for one learning activity, then
        /// passes it to the processors for modules, sections, SCORM data, asset view histories and
        /// live session registrations, in that order. The first processor that returns false stops
        /// the chain, and this method returns false; processors that ran before it keep their
        /// changes.
        /// </summary>
        public static bool ProcessUserActivityCompleteData(string aUserActivityJsonString, User aUser, LearningActivity aTargetActivity, Dictionary<int, int> aRemoteToLocalProgramEventIDMap)
        {
            JObject tMainObject;

            // A parse failure returns before any data is read or written.
            if (!Utility.TryParseJson("ProcessUserActivityCompleteData", aUserActivityJsonString, out tMainObject)) { return false; }

            // Create/Process the User Learning Activity table related data
            JObject tUserLearningActivityJsonObj = (JObject)tMainObject["UserLearningActivity"];

            // Retrieve existing UserLearningActivity or create a new one if needed
            UserLearningActivity tTargetUserLearningActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(aUser.UserID, aTargetActivity.LearningActivityID);

            // When the JSON has no UserLearningActivity object, the existing record is left
            // unchanged. If there is also no local record, a null entry goes into the list passed
            // to the later processors.
            if (tUserLearningActivityJsonObj != null)
            {
                if (tTargetUserLearningActivity == null)
                {
                    tTargetUserLearningActivity = new UserLearningActivity();
                }

                Dictionary<int, int> tRemoteUserIDToLocalIDMap = new Dictionary<int, int>();
                // Single-entry maps tie the server user and activity IDs in this JSON to the local
                // user and activity. The JSON object must contain both UserID and
                // LearningActivityID.
                tRemoteUserIDToLocalIDMap.Add(tUserLearningActivityJsonObj["UserID"].Value<int>(), aUser.UserID);

                Dictionary<int, int> tRemoteLearningActivityIDToLocalIDMap = new Dictionary<int, int>();
                tRemoteLearningActivityIDToLocalIDMap.Add(tUserLearningActivityJsonObj["LearningActivityID"].Value<int>(), aTargetActivity.LearningActivityID);

                // The JSON is passed as a string. Save follows at once so that a new record has a
                // local ID before the child processors link to it.
                tTargetUserLearningActivity.UpdateDataFromJSONString(tUserLearningActivityJsonObj.ToString(), tRemoteUserIDToLocalIDMap, tRemoteLearningActivityIDToLocalIDMap, aRemoteToLocalProgramEventIDMap);
                tTargetUserLearningActivity.Save();
            }

            // A one-element list limits the later processors to this single record.
            List<UserLearningActivity> tTargetUserLearningActivityList = new List<UserLearningActivity>() { tTargetUserLearningActivity };

            // Modules are processed before sections, and each result is checked before the next
            // step runs.
            bool tUserLearningActivityModuleIsProcessed = ProcessUserLearningActivityModuleData((Newtonsoft.Json.Linq.JArray)tMainObject["UserLearningActivityModules"], tTargetUserLearningActivityList);

            if (!tUserLearningActivityModuleIsProcessed) { return false; }

            bool tUserLearningActivityModuleSectionIsProcessed = ProcessUserLearningActivityModuleSectionData((Newtonsoft.Json.Linq.JArray)tMainObject["UserLearningActivityModuleSections"], tTargetUserLearningActivityList);

            if (!tUserLearningActivityModuleSectionIsProcessed) { return false; }

            // The SCORM processor receives the whole raw JSON string and the user, not an
            // extracted array, so it reads the payload on its own.
            bool tUserScormIsProcessed = ProcessUserScormData(aUserActivityJsonString, aUser);
            if (!tUserScormIsProcessed) { return false; }

            JArray tActivityAssetViewHistoriesJsonArray = (JArray)tMainObject["LearningActivityAssetViewHistories"];

            // The asset view histories are serialized back to a string, because this processor
            // takes JSON text.
            bool tULALogsProcessed = ProcessActivityAssetViewHistoryData(tActivityAssetViewHistoriesJsonArray.ToString(), tTargetUserLearningActivityList);
            if (!tULALogsProcessed) { return false; }

            JArray tUserLiveLearningActivitySessionRegistrationsJsonArray = (JArray)tMainObject["UserLiveLearningActivitySessionRegistrations"];

            // Live session registrations are the last step; true is returned only if all five
            // processors succeed.
            bool tUserLiveLearningActivitySessionRegistrations = ProcessUserLiveLearningActivitySessionRegistrationList(tUserLiveLearningActivitySessionRegistrationsJsonArray, tTargetUserLearningActivityList);
            if (!tUserLiveLearningActivitySessionRegistrations) { return false; }

            return true;
        }
        #endregion
    }
}
