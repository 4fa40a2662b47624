/*
 * Merges JSON payloads from the main system into local records for one exam: a user's attempt with
 * its questions, answer options, quizzes and quiz questions; evaluation questions and options;
 * series documents; images; and videos. Each method parses its string, loads the matching local
 * rows, pairs each remote object with a local row by main-system ID (creating a row when none
 * matches), then saves the list in bulk. Some kinds also remove local rows whose main-system ID is
 * no longer in the payload. Maps from main-system IDs to local keys are built from rows saved in
 * earlier steps, so parents are saved before their keys are read for children. Each method returns
 * false when parsing or a check fails, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;

namespace MelviTec
{
    public static partial class SyncManager
    {

        /// <summary>
        /// Expects one JSON object with the keys "UserExamAndProgress", "UserQuestionList",
        /// "UserAnswerOptionList", "UserExamQuizList" and "UserExamQuizQuestionList", processed in
        /// that order. It returns false only when parsing fails; an unknown QuestionID throws
        /// KeyNotFoundException from the dictionary indexer rather than returning false.
        /// </summary>
        public static bool ProcessUserExamCompleteData(string aUserExamJsonString, User aUser, Exam aExam)
        {
            JObject userExamJSONObj;
            if (!Utility.TryParseJson("ProcessUserExamCompleteData", aUserExamJsonString, out userExamJSONObj))
            {
                return false;
            }

            // The first local attempt for this user and exam, or null if none exists; a remote
            // retake is detected against this row.
            UserExam localUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(aUser.UserID, aExam.ExamID);

            List<UserQuestion> userQuestionList;
            Dictionary<int, int> userQuestionMainSystemIDMap;

            #region Populate UserExam, UserQuestion
            {
                JObject userExamJsonObj;
                // The "UserExamAndProgress" part is turned back into a string and parsed into its
                // own JObject, so it gets its own parse check and log label.
                if (!Utility.TryParseJson("ProcessUserExamCompleteData UserExamAndProgress", userExamJSONObj["UserExamAndProgress"].ToString(), out userExamJsonObj))
                {
                    return false;
                }

                // A retake is a local attempt whose MainSystemID differs from the remote
                // UserExamMapID. For example, local 501 and remote 502 cascade-delete the old
                // attempt with its children and start a new one tagged 502. A local attempt with a
                // null MainSystemID is not treated as a retake and is updated in place.
                bool isCurrentRecordedExamRetaken = localUserExam != null && localUserExam.MainSystemID != null && localUserExam.MainSystemID != userExamJsonObj.Value<int>("UserExamMapID");
                if (isCurrentRecordedExamRetaken)
                {
                    localUserExam.CascadeDelete();
                    localUserExam = new UserExam();
                    localUserExam.MainSystemID = userExamJsonObj.Value<int>("UserExamMapID");
                }
                else
                {
                    if (localUserExam == null)
                    {
                        localUserExam = new UserExam();
                        localUserExam.MainSystemID = userExamJsonObj.Value<int>("UserExamMapID");
                    }
                }

                // Single-entry maps that turn the remote ExamID and UserID into the local keys of
                // aExam and aUser, so the attempt's foreign keys point at the given objects
                // whatever IDs the payload carries.
                Dictionary<int, int> examMainSystemIDToExamIDMap = new Dictionary<int, int> { { userExamJsonObj.Value<int>("ExamID"), aExam.ExamID } };
                Dictionary<int, int> userMainSystemIDToUserIDMap = new Dictionary<int, int> { { userExamJsonObj.Value<int>("UserID"), aUser.UserID } };

                localUserExam.UpdateDataFromJSONObject(userExamJsonObj, examMainSystemIDToExamIDMap, userMainSystemIDToUserIDMap);

                // The attempt is saved with DoSync and IsDownloaded set to false. UserExamID is
                // read right after this save to load and link child rows, so the save must stay
                // ahead of those reads.
                localUserExam.DoSync = false;
                localUserExam.IsDownloaded = false;
                localUserExam.Save();

                //Parse the UserQuestion data
                userQuestionList = UserQuestion.GetUserQuestionsByUserExamID(localUserExam.UserExamID);
                // A null result is treated as "no questions yet", so the merge below can add to
                // the list either way.
                if (userQuestionList == null)
                {
                    userQuestionList = new List<UserQuestion>();
                }
                // Covers every local question, so the remote QuestionID of each user question can
                // be translated to a local key.
                Dictionary<int, int> questionMainSystemIDToQuestionIDMap = Question.GetMainSystemIDToQuestionIDMap(); //Key = MainSystemID, Value = LocalPrimaryKeyID
                Dictionary<int, int> userExamMainSystemIDToUserExamIDMap = new Dictionary<int, int> { { localUserExam.MainSystemID.Value, localUserExam.UserExamID } }; //aUserExamJsonString object's user exam map ID is always the same as localuser exam's main system ID

                JArray userQuestionJSONList = (JArray)userExamJSONObj["UserQuestionList"];

                // Collects every remote UserQuestionID so that, after saving, local rows missing
                // from the payload can be found.
                HashSet<int> _remoteUserQuestionIDSet = new HashSet<int>();

                foreach (JObject _remoteUserQuestion in userQuestionJSONList)
                {
                    int remoteQuestionMainSystemID = _remoteUserQuestion.Value<int>("QuestionID");
                    _remoteUserQuestionIDSet.Add(_remoteUserQuestion.Value<int>("UserQuestionID"));

                    // Throws KeyNotFoundException if the question was never synced locally;
                    // nothing in this loop catches it.
                    int localQuestionID = questionMainSystemIDToQuestionIDMap[remoteQuestionMainSystemID];

                    // Matches on MainSystemID; local rows without one never match and are never
                    // chosen for update here.
                    UserQuestion userQuestionForUpdate = userQuestionList.Where(x => x.MainSystemID.HasValue && x.MainSystemID.Value == _remoteUserQuestion.Value<int>("UserQuestionID")).FirstOrDefault();
                    if (userQuestionForUpdate == null)
                    {
                        userQuestionForUpdate = new UserQuestion();
                        // New rows are added to the same list, so the SaveAll below stores inserts
                        // and updates together.
                        userQuestionList.Add(userQuestionForUpdate);
                    }
                    userQuestionForUpdate.UpdateDataFromJSONString(_remoteUserQuestion.ToString(), questionMainSystemIDToQuestionIDMap, userExamMainSystemIDToUserExamIDMap);
                }

                UserQuestion.SaveAll(userQuestionList);

                // Runs after SaveAll. Rows that have a MainSystemID not sent by the server are
                // cascade-deleted. For example, local rows tagged 11, 12 and 13 against remote 11
                // and 13 delete the row tagged 12. Rows with no MainSystemID are kept.
                List<int> _localUserQuestionToDeleteIDList = userQuestionList.Where(x => x.MainSystemID.HasValue && !_remoteUserQuestionIDSet.Contains(x.MainSystemID.Value)).Select(x => x.UserQuestionID).ToList();
                if (_localUserQuestionToDeleteIDList.Count > 0)
                {
                    UserQuestion.CascadeDelete(_localUserQuestionToDeleteIDList);
                    // Drops the deleted rows from the in-memory list so the maps built from it
                    // later cannot link to them.
                    userQuestionList = userQuestionList.Where(x => !_localUserQuestionToDeleteIDList.Contains(x.UserQuestionID)).ToList();
                }
            }
            #endregion

            #region Processing stands-alone UserAnswerOption list (not bundled within UserQuestion JSON)
            {
                // Maps remote UserQuestionID to local key for the answer options and quiz
                // questions below. It is built after the deletions above; ToDictionary throws if
                // two rows share a MainSystemID.
                userQuestionMainSystemIDMap = userQuestionList.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserQuestionID);
                // Limited to this exam's answer options, so remote options of another exam cannot
                // be resolved through it.
                Dictionary<int, int> answerOptionMainSystemIDToAnswerOptionIDMap = AnswerOption.GetMainSystemIDToAnswerOptionIDMap(aExam.ExamID);

                // Loads the attempt's existing answer options through their user questions, since
                // options are reached only via tblUserQuestion.fkUserExamID.
                List<UserAnswerOption> localUserAnswerOptionList = UserAnswerOption.GetUserAnswerOptionsBySQL(string.Format("SELECT tblUserAnswerOption.* FROM tblUserAnswerOption INNER JOIN tblUserQuestion ON tblUserAnswerOption.fkUserQuestionID = tblUserQuestion.pkUserQuestionID WHERE tblUserQuestion.fkUserExamID={0}", localUserExam.UserExamID));
                if (localUserAnswerOptionList == null)
                {
                    localUserAnswerOptionList = new List<UserAnswerOption>();
                }
                JArray userAnswerOptionJSONList = (JArray)userExamJSONObj["UserAnswerOptionList"];
                foreach (JObject _remoteUserAnswerOption in userAnswerOptionJSONList)
                {
                    // Answer options are only added or updated here; local options missing from
                    // the payload are not deleted.
                    UserAnswerOption localUserAnswerOption = localUserAnswerOptionList.Where(x => x.MainSystemID.HasValue && x.MainSystemID.Value == _remoteUserAnswerOption.Value<int>("UserAnswerOptionID")).FirstOrDefault();
                    if (localUserAnswerOption == null)
                    {
                        localUserAnswerOption = new UserAnswerOption();
                        localUserAnswerOptionList.Add(localUserAnswerOption);
                    }
                    // Both IDs an option refers to are translated here: its user question through
                    // the map from this attempt, and its answer option through the exam-wide map.
                    localUserAnswerOption.UpdateDataFromJSONString(_remoteUserAnswerOption.ToString(), userQuestionMainSystemIDMap, answerOptionMainSystemIDToAnswerOptionIDMap);
                }

                UserAnswerOption.SaveAll(localUserAnswerOptionList);
            }
            #endregion

            #region Processing UserExamQuiz, UserExamQuizQuestion
            {
                localUserExam.UpdateUserExamProgress(true);

                // Existing quizzes of the attempt; new quizzes are appended to this same list so
                // the quiz-question step can map them too.
                List<UserExamQuiz> existingUserExamQuiz = UserExamQuiz.GetUserExamQuizsByUserExamID(localUserExam.UserExamID);

                JArray userExamQuizList = (JArray) userExamJSONObj["UserExamQuizList"];
                // An empty quiz list skips the save, and existing local quizzes are kept as they
                // are; quizzes absent from the payload are never deleted.
                if (userExamQuizList.Count > 0)
                {
                    Dictionary<int, int> userExamIDMap = new Dictionary<int, int> { { localUserExam.MainSystemID.Value, localUserExam.UserExamID } };
                    foreach (JObject userExamQuizItem in userExamQuizList)
                    {
                        int _remoteUserExamQuizID = userExamQuizItem.Value<int>("UserExamQuizID");

                        UserExamQuiz _userExamQuizForUpdate = existingUserExamQuiz.Where(x => x.MainSystemID.HasValue && x.MainSystemID.Value == _remoteUserExamQuizID).FirstOrDefault();
                        if (_userExamQuizForUpdate == null)
                        {
                            _userExamQuizForUpdate = new UserExamQuiz();
                            // MainSystemID is set on creation so the row can be matched on later
                            // syncs and appears in the quiz key map below.
                            _userExamQuizForUpdate.MainSystemID = _remoteUserExamQuizID;
                            existingUserExamQuiz.Add(_userExamQuizForUpdate);
                        }
                        _userExamQuizForUpdate.UpdateDataFromJSONObject(userExamQuizItem, userExamIDMap);
                    }
                    // Saved before the quiz-question step, which reads UserExamQuizID from these
                    // rows.
                    UserExamQuiz.SaveAll(existingUserExamQuiz);
                }

                /////////////////////////////////////START: Process UserExamQuizQuestion /////////////////////////////////////
                JArray userExamQuizQuestionList = (JArray)userExamJSONObj["UserExamQuizQuestionList"];
                if (userExamQuizQuestionList.Count > 0)
                {
                    // Maps remote UserExamQuizID to local key, covering both old and newly saved
                    // quizzes; rows without a MainSystemID are left out.
                    Dictionary<int, int> userExamQuizIDMap = existingUserExamQuiz.Where(x => x.MainSystemID.HasValue).ToDictionary(x => x.MainSystemID.Value, x => x.UserExamQuizID);
                    // The local quiz keys are passed in to load the quiz-question rows already
                    // stored, which the loop below matches against.
                    List<UserExamQuizQuestion> existingUserExamQuizQuestion = UserExamQuizQuestion.GetUserExamQuizQuestionsByUserExamQuizQuestionIDs(userExamQuizIDMap.Values.ToList());

                    foreach (JObject userExamQuizQuestionItem in userExamQuizQuestionList)
                    {
                        int _remoteUserExamQuizQuestionID = userExamQuizQuestionItem.Value<int>("UserExamQuizQuestionID");

                        UserExamQuizQuestion _userExamQuizQuestionForUpdate = existingUserExamQuizQuestion.Where(x => x.MainSystemID.HasValue && x.MainSystemID.Value == _remoteUserExamQuizQuestionID).FirstOrDefault();
                        if (_userExamQuizQuestionForUpdate == null)
                        {
                            _userExamQuizQuestionForUpdate = new UserExamQuizQuestion();
                            _userExamQuizQuestionForUpdate.MainSystemID = _remoteUserExamQuizQuestionID;
                            existingUserExamQuizQuestion.Add(_userExamQuizQuestionForUpdate);
                        }
                        // Each quiz question is linked to its local quiz and to its local user
                        // question, the latter through the map built from the questions kept
                        // earlier.
                        _userExamQuizQuestionForUpdate.UpdateDataFromJSONObject(userExamQuizQuestionItem, userExamQuizIDMap, userQuestionMainSystemIDMap);
                    }
                    UserExamQuizQuestion.SaveAll(existingUserExamQuizQuestion);
                }
                /////////////////////////////////////END: Process UserExamQuizQuestion /////////////////////////////////////
            }
            #endregion

            return true;
        }

        /// <summary>
        /// Everything is wrapped in a try/catch, so any exception, such as a missing key or a
        /// duplicate MainSystemID in ToDictionary, is logged and turned into false.
        /// </summary>
        public static bool ProcessCompleteEvaluationData(string aCompleteEvaluationJsonString, Exam aTargetExam)
        {
            try
            {
                // Single-entry map sending the target exam's main-system ID to its local key, for
                // the evaluation questions' exam link.
                Dictionary<int, int> mainSystemIDtoExamIDMap = new Dictionary<int, int>
                {
                    {aTargetExam.MainSystemID, aTargetExam.ExamID}
                };

                // Passed empty to each evaluation question update; nothing in this method fills
                // it.
                Dictionary<int, int> mainSystemIDtoAnswerOptionIDMap = new Dictionary<int, int>();

                #region Process Complete Evaluation Data
                JObject completeEvaluationJsonObj;
                if (!Utility.TryParseJson("ProcessCompleteEvaluationData", aCompleteEvaluationJsonString, out completeEvaluationJsonObj))
                {
                    return false;
                }

                #region Evaluation Question
                List<EvaluationQuestion> localEvaluationQuestionList = EvaluationQuestion.GetEvaluationQuestionsByExamID(aTargetExam.ExamID);

                {
                    var remoteEvaluationQuestionList = (JArray)completeEvaluationJsonObj["EvaluationQuestionList"];

                    // Remote question IDs collected here decide later which local evaluation
                    // questions are deleted.
                    List<int> _remoteEvalQuestionIDList = new List<int>();
                    foreach (JObject remoteEvaluationQuestionObj in remoteEvaluationQuestionList)
                    {
                        var evaluationQuestionObjIDAtMainSystem = remoteEvaluationQuestionObj.Value<int>("EvaluationQuestionID");
                        _remoteEvalQuestionIDList.Add(evaluationQuestionObjIDAtMainSystem);
                        // MainSystemID is compared directly here, unlike the nullable checks in
                        // the user-exam merge.
                        EvaluationQuestion localEvaluationQuestionObj = localEvaluationQuestionList.Where(x => x.MainSystemID == evaluationQuestionObjIDAtMainSystem).FirstOrDefault();
                        if (localEvaluationQuestionObj == null)
                        {
                            localEvaluationQuestionObj = new EvaluationQuestion();
                            localEvaluationQuestionList.Add(localEvaluationQuestionObj);
                        }
                        localEvaluationQuestionObj.UpdateDataFromJSONString(remoteEvaluationQuestionObj, mainSystemIDtoExamIDMap, mainSystemIDtoAnswerOptionIDMap);
                    }

                    // Questions are saved before their keys are mapped, because the answer options
                    // below refer to them by local key.
                    EvaluationQuestion.SaveAll(localEvaluationQuestionList);

                    // Maps remote EvaluationQuestionID to local key; a duplicate MainSystemID
                    // throws and ends in the catch.
                    Dictionary<int, int> mainSystemIDtoEvalQuestionIDMap = localEvaluationQuestionList.ToDictionary(x => x.MainSystemID, x => x.EvaluationQuestionID);

                    #region EvaluationAnswerOption
                    List<EvaluationAnswerOption> localEvaluationAnswerOtionList =
                        EvaluationAnswerOption.GetEvaluationAnswerOptionsByExamID(aTargetExam.ExamID);

                    {
                        var remoteEvaluationAnswerOptionList = (JArray)completeEvaluationJsonObj["EvaluationAnswerOptionList"];

                        List<int> _remoteEvalAnswerOptionIDList = new List<int>();
                        foreach (JObject remoteEvaluationAnswerOptionObj in remoteEvaluationAnswerOptionList)
                        {
                            var evaluationAnswerOptionObjIDAtMainSystem = remoteEvaluationAnswerOptionObj.Value<int>("EvaluationAnswerOptionID");
                            _remoteEvalAnswerOptionIDList.Add(evaluationAnswerOptionObjIDAtMainSystem);
                            EvaluationAnswerOption localEvaluationAnswerOptionObj = localEvaluationAnswerOtionList.Where(x => x.MainSystemID == evaluationAnswerOptionObjIDAtMainSystem).FirstOrDefault();
                            if (localEvaluationAnswerOptionObj == null)
                            {
                                localEvaluationAnswerOptionObj = new EvaluationAnswerOption();
                                localEvaluationAnswerOtionList.Add(localEvaluationAnswerOptionObj);
                            }
                            // Each answer option is linked to its question through the map just
                            // built.
                            localEvaluationAnswerOptionObj.UpdateDataFromJSONString(remoteEvaluationAnswerOptionObj, mainSystemIDtoEvalQuestionIDMap);
                        }

                        EvaluationAnswerOption.SaveAll(localEvaluationAnswerOtionList);

                        // Local options whose MainSystemID is not in the payload are removed after
                        // the save. For example, local 7, 8 and 9 against remote 7 and 9 delete
                        // option 8.
                        List<int> localEvalAnswerOptionIDListToDelete = localEvaluationAnswerOtionList.Where(x => !_remoteEvalAnswerOptionIDList.Contains(x.MainSystemID)).Select(x => x.EvaluationAnswerOptionID).ToList();
                        if (localEvalAnswerOptionIDListToDelete.Count > 0)
                        {
                            // The cascade delete is carried out by running the SQL statements
                            // returned for these keys.
                            List<string> deleteSQLList = EvaluationAnswerOption.GetCascadeDeleteSQL(localEvalAnswerOptionIDListToDelete);
                            SQL.Execute(deleteSQLList);
                        }

                        // Questions absent from the payload are removed the same way, after the
                        // options.
                        List<int> localEvalQuestionIDListToDelete = localEvaluationQuestionList.Where(x => !_remoteEvalQuestionIDList.Contains(x.MainSystemID)).Select(x => x.EvaluationQuestionID).ToList();
                        if (localEvalQuestionIDListToDelete.Count > 0)
                        {
                            List<string> deleteSQLList = EvaluationQuestion.GetCascadeDeleteSQL(localEvalQuestionIDListToDelete);
                            SQL.Execute(deleteSQLList);
                        }
                    }
                    #endregion
                }
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // The exam's main-system ID is logged so a failed sync can be traced to its exam.
                AppLogger.Error("Error while processing Evaluation Data for Exam with MainSystemID " + aTargetExam.MainSystemID + ", error: " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Merges series documents for the exam. Each document and its cover must pass integrity
        /// checks before anything is saved, and documents dropped from the payload are removed
        /// along with their files.
        /// </summary>
        public static bool ProcessExamSeriesDocumentRecordData(string aExamSeriesDocRecordJsonString, Exam aTargetExam)
        {
            JArray examSeriesDocRecordJsonArray;
            if (!Utility.TryParseJsonArray("ProcessExamSeriesDocumentRecordData", aExamSeriesDocRecordJsonString, out examSeriesDocRecordJsonArray))
            {
                return false;
            }

            // Keeps the first object for each QuestionSeriesDocumentID; later duplicates are
            // skipped.
            Dictionary<int, JObject> remoteSeriesDocumentJsonObjectIDMap = new Dictionary<int, JObject>();

            foreach (JObject _examSeriesDocRecordJsonObj in examSeriesDocRecordJsonArray)
            {
                int _remoteSeriesDocID = (int)_examSeriesDocRecordJsonObj["QuestionSeriesDocumentID"];
                if (!remoteSeriesDocumentJsonObjectIDMap.ContainsKey(_remoteSeriesDocID))
                {
                    remoteSeriesDocumentJsonObjectIDMap.Add(_remoteSeriesDocID, _examSeriesDocRecordJsonObj);
                }
            }

            Dictionary<int, int> mainSystemToQuestionSeriesIDMap = QuestionSeries.GetMainSystemToQuestionSeriesIDMap();
            List<QuestionSeriesDocument> localQuestionSeriesDocList = QuestionSeriesDocument.GetQuestionSeriesDocumentsByExamID(aTargetExam.ExamID);

            AppLogger.Debug("Verifying questions series document record and adding to database");

            List<int> _questionSeriesMainSystemIDList = new List<int>();
            foreach (JObject _examSeriesDocRecordJsonObj in examSeriesDocRecordJsonArray)
            {
                int _remoteSeriesDocID = _examSeriesDocRecordJsonObj.Value<int>("QuestionSeriesDocumentID");
                // These IDs decide which local documents are removed after the save.
                _questionSeriesMainSystemIDList.Add(_remoteSeriesDocID);
                QuestionSeriesDocument localQuestionSeriesDoc = localQuestionSeriesDocList.Where(x => x.MainSystemID == _remoteSeriesDocID).FirstOrDefault();
                if (localQuestionSeriesDoc == null)
                {
                    localQuestionSeriesDoc = new QuestionSeriesDocument();
                    localQuestionSeriesDocList.Add(localQuestionSeriesDoc);
                }
                // The series link is resolved through a map of all local question series.
                localQuestionSeriesDoc.UpdateDataFromJSONString(_examSeriesDocRecordJsonObj.ToString(), mainSystemToQuestionSeriesIDMap);
                // The first failed check returns false before SaveAll, so no document from this
                // batch is saved and no deletion runs.
                var isContentIntegrityVerified = localQuestionSeriesDoc.VerifyDocumentDataIntegrity();
                if (! isContentIntegrityVerified)
                {
                    return false;
                }

                // The cover is checked only when a cover path is set; otherwise the document's
                // result carries through to the check below.
                if (!string.IsNullOrEmpty(localQuestionSeriesDoc.CoverPath))
                {
                    isContentIntegrityVerified = localQuestionSeriesDoc.VerifyCoverDataIntegrity();
                }

                if (!isContentIntegrityVerified)
                {
                    return false;
                }
            }

            // All documents are saved only after every one has passed its checks.
            QuestionSeriesDocument.SaveAll(localQuestionSeriesDocList);

            // Documents whose MainSystemID was not sent are removed after the save.
            List<QuestionSeriesDocument> localQuestionSeriesDocListForDelete = localQuestionSeriesDocList.Where(x => !_questionSeriesMainSystemIDList.Contains(x.MainSystemID)).ToList();
            foreach (QuestionSeriesDocument _localQuestionSeriesDocForDelete in localQuestionSeriesDocListForDelete)
            {
                if (!string.IsNullOrEmpty(_localQuestionSeriesDocForDelete.DocumentPath))
                {
                    string _documentFilePathAbs = FileUtility.GetAbsoluteFilePath(_localQuestionSeriesDocForDelete.DocumentPath);
                    // Existence is checked first so a file already gone does not stop the cleanup;
                    // files are removed before the record.
                    if (File.Exists(_documentFilePathAbs))
                    {
                        File.Delete(_documentFilePathAbs);
                    }
                }
                if (!string.IsNullOrEmpty(_localQuestionSeriesDocForDelete.CoverPath))
                {
                    string _coverFilePathAbs = FileUtility.GetAbsoluteFilePath(_localQuestionSeriesDocForDelete.CoverPath);
                    if (File.Exists(_coverFilePathAbs))
                    {
                        File.Delete(_coverFilePathAbs);
                    }
                }
                // The record goes last, after its document and cover files are gone.
                _localQuestionSeriesDocForDelete.Delete();
            }

            return true;
        }

        /// <summary>
        /// Only updates images already linked to the exam's questions and never creates new ones.
        /// Every such local image must appear in the payload; remote images with no local match are
        /// ignored.
        /// </summary>
        public static bool ProcessExamImageRecordData(string aExamImageRecordJsonString, Exam aExam)
        {
            JArray examImageRecordJsonArray;
            if (!Utility.TryParseJsonArray("ProcessExamImageRecordData", aExamImageRecordJsonString, out examImageRecordJsonArray))
            {
                return false;
            }

            // Keeps the first object for each ImageID, so a repeated ID cannot make Add throw.
            Dictionary<int, JObject> remoteImageJsonObjectIDMap = new Dictionary<int, JObject>();
            foreach (JObject _examImageRecordJsonObj in examImageRecordJsonArray)
            {
                int _remoteImageID = _examImageRecordJsonObj.Value<int>("ImageID");
                if (!remoteImageJsonObjectIDMap.ContainsKey(_remoteImageID))
                {
                    remoteImageJsonObjectIDMap.Add(_remoteImageID, _examImageRecordJsonObj);
                }
            }

            // Loads the exam's images by joining image, question-image, question and
            // exam-question; a null result skips the merge and returns true.
            List<Image> imageList = Image.GetImagesBySQL(string.Format(
                @"SELECT tblImage.* FROM tblImage INNER JOIN tblQuestionImage ON tblImage.pkImageID = tblQuestionImage.fkImageID INNER JOIN tblQuestion ON tblQuestionImage.fkQuestionID = tblQuestion.pkQuestionID INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID WHERE tblExamQuestion.fkExamID={0}",
               aExam.ExamID));
            if (imageList != null)
            {
                AppLogger.Debug("Linking image file records to database");

                foreach (Image image in imageList)
                {
                    if (remoteImageJsonObjectIDMap != null && remoteImageJsonObjectIDMap.ContainsKey(image.MainSystemID))
                    {
                        image.UpdateDataFromJSONString(remoteImageJsonObjectIDMap[image.MainSystemID].ToString());
                        var isContentIntegrityVerified = image.VerifyImageDataIntegrity();
                        // A failed integrity check returns false before SaveAll, so none of the
                        // images is saved.
                        if (!isContentIntegrityVerified)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A local image with no remote object is reported to both the audit helper
                        // and the log, and the whole batch is dropped.
                        AppAuditHelper.Error("The remote image object list does not contain the image with image ID " + image.MainSystemID);
                        AppLogger.Error("The remote image object list does not contain the image with image ID " + image.MainSystemID);
                        return false;
                    }
                }
                // Saves once all images are updated and verified.
                Image.SaveAll(imageList);
            }

            return true;
        }


        /// <summary>
        /// Adds or updates the videos of the exam's questions; local videos missing from the
        /// payload are not deleted.
        /// </summary>
        public static bool ProcessExamVideoRecordData(string aExamVideoRecordJsonString, Exam aTargetExam)
        {
            JArray examVideoRecordJsonArray;
            if (!Utility.TryParseJsonArray("ProcessExamVideoRecordData", aExamVideoRecordJsonString, out examVideoRecordJsonArray))
            {
                return false;
            }

            // Maps main-system IDs of all local questions, not only this exam's, to local keys for
            // the videos' question links.
            Dictionary<int, int>
                questionMainSystemIDToQuestionIDMap =
                    SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkQuestionID FROM tblQuestion");

            // Videos are reached through their question's exam link; a null result becomes an
            // empty list so every remote video is then created.
            List<Video> localVideoList = Video.GetVideosBySQL(string.Format(
                @"SELECT tblVideo.* FROM tblVideo INNER JOIN tblQuestion ON tblVideo.fkQuestionID = tblQuestion.pkQuestionID INNER JOIN tblExamQuestion ON tblQuestion.pkQuestionID = tblExamQuestion.fkQuestionID WHERE tblExamQuestion.fkExamID={0}",
                aTargetExam.ExamID)) ?? new List<Video>();

            foreach (JObject _examVideoRecordJsonObj in examVideoRecordJsonArray)
            {
                int _videoMainSystemID = _examVideoRecordJsonObj.Value<int>("VideoID");
                Video localVideo = localVideoList.Where(x => x.MainSystemID == _videoMainSystemID).FirstOrDefault();
                if (localVideo == null)
                {
                    localVideo = new Video();
                    // MainSystemID is set on creation so later syncs match this row instead of
                    // adding another.
                    localVideo.MainSystemID = _videoMainSystemID;
                    localVideoList.Add(localVideo);
                }
                // The update reports success; the first failure returns false before SaveAll, so
                // nothing from this batch is saved.
                var status = localVideo.UpdateDataFromJSONString(_examVideoRecordJsonObj.ToString(), questionMainSystemIDToQuestionIDMap);
                if (!status)
                {
                    return false;
                }
            }

            Video.SaveAll(localVideoList);

            return true;
        }
    }
}
