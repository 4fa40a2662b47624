/*
 * Pulls exam-related data from the server and merges it into the local database: exam types, exams
 * with their per-category required question counts, shadow exam links, and a user's or program
 * event's exam assignments. SyncExamDataFromServer, SyncShadowExamDataFromServer and
 * SyncUserExamDataFromServer each run their work through WrapSyncTryCatch and return its bool.
 * Each parses a JSON array response and matches server records to local rows by MainSystemID. It
 * then updates or creates local objects and saves them, and for required question counts, shadow
 * exams and user exams it deletes local rows the server no longer returns. Server IDs are turned
 * into local primary keys through MainSystemID-to-ID maps before links are saved. Exam and user
 * exam writes are guarded by per-table semaphores that must be acquired and released in pairs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Linq;
using MelviTec.BusinessModel;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace MelviTec
{
    public static partial class SyncManager
    {
        private const int c_minimumSyncIntervalInMinutes = 3;
        private const int c_contentDataMinimumSyncIntervalInMinutes = 120;

        /// <summary>
        /// Waits on the shared general semaphore and logs the calling member and line, which the
        /// caller-info attributes fill in at the call site. Every successful call must be matched
        /// by exactly one ReleaseMutex, or later callers wait forever.
        /// </summary>
        public static async Task AcquireMutex([CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "", [CallerLineNumber] int aCallerLineNumber = 0)
        {
            AppLogger.Debug($"Attempting to acquire mutex from {aCallerMemberName} ({aCallerLineNumber})");
            await m_syncGeneralMutex.WaitAsync();
            AppLogger.Debug($"Successfully acquired mutex");
        }
        public static void ReleaseMutex()
        {
            // Releasing without a matching acquire can push the semaphore past its maximum count
            // and throw, depending on how m_syncGeneralMutex was created.
            m_syncGeneralMutex.Release();
            AppLogger.Debug("Releasing mutex");
        }
        /// <summary>
        /// Creates the semaphore for a table type on first use with an initial and maximum count of
        /// 1, so at most one holder per table type at a time. Later calls reuse the same instance
        /// from m_tableSyncMutexMap.
        /// </summary>
        public static async Task AcquireTableMutex(TableSyncType tableSyncType, [CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "", [CallerLineNumber] int aCallerLineNumber = 0)
        {
            if (!m_tableSyncMutexMap.ContainsKey(tableSyncType))
            {
                m_tableSyncMutexMap.Add(tableSyncType, new SemaphoreSlim(1, 1));
            }
            AppLogger.Debug($"Attempting to acquire {tableSyncType} mutex from {aCallerMemberName} ({aCallerLineNumber})");
            // ConfigureAwait(false) lets the continuation resume on any thread, which is what
            // allows InternalSyncUserExamData to block on this task with Wait() without needing
            // the caller's context to come back.
            await m_tableSyncMutexMap[tableSyncType].WaitAsync().ConfigureAwait(false);
            AppLogger.Debug($"Successfully acquired mutex");
        }
        public static void ReleaseTableMutex(TableSyncType tableSyncType)
        {
            // Throws KeyNotFoundException if this table type was never acquired. Because the
            // semaphore has a maximum count of 1, a second release without an acquire throws
            // SemaphoreFullException.
            m_tableSyncMutexMap[tableSyncType].Release();
            AppLogger.Debug($"Releasing {tableSyncType} mutex");
        }
        public static event EventHandler<EventArgs> ScheduledDataSyncCompleted;  
        public static async Task<bool> SyncExamDataFromServer()
        {
            bool lRetVal = await WrapSyncTryCatch(nameof(SyncExamDataFromServer), async () =>
            {
                AppLogger.Debug("Syncing exam data from server");

                JArray lModifiedPublishedAndExpiredExams = new JArray();
                // Sends every local exam's server ID with its last modified date, so the response
                // holds only exams the server considers modified, newly published or expired. An
                // empty response string leaves the array empty and the method returns true below.
                List<WebserviceModel.CustomKeyValuePair> lMainSystemIDToLastModifiedDateList = Repository.Instance.Query<WebserviceModel.CustomKeyValuePair>("SELECT MainSystemID AS Key, LastModifiedDate AS Value FROM tblExam");
                string lResponseString = await WebserviceHelper.SyncExamData(lMainSystemIDToLastModifiedDateList);
                if (!string.IsNullOrEmpty(lResponseString))
                {
                    if (!Utility.TryParseJsonArray(nameof(SyncExamDataFromServer) + " " + nameof(WebserviceHelper.SyncExamData), lResponseString, out lModifiedPublishedAndExpiredExams))
                        return false;
                }

                //Always update all exam types because it is so small, no need to bother with checking modified date
                JArray lExamTypeResponseArr = new JArray();
                //If no update on Exam tables, server will return empty exam, no need to check exam type table
                if (lModifiedPublishedAndExpiredExams.Count() == 0)
                    return true;

                lResponseString = await WebserviceHelper.GetExamTypes();
                if (!string.IsNullOrEmpty(lResponseString))
                {
                    if (!Utility.TryParseJsonArray(nameof(SyncExamDataFromServer) + " " + nameof(WebserviceHelper.GetExamTypes), lResponseString, out lExamTypeResponseArr))
                        return false;
                }

                List<string> lList = new List<string>();
                List<ExamType> lExamTypeList = ExamType.GetAllExamTypes();
                foreach (JToken lToken in lExamTypeResponseArr)
                {
                    int lRemoteExamTypeID = lToken.Value<int>("ExamTypeID");
                    var lExamTypeName = lToken.Value<string>("ExamTypeName");
                    // Doubles single quotes so the name can sit inside the SQL literal, e.g.
                    // O'Neil becomes O''Neil. A missing name gives null, which interpolates as ''
                    // (an empty name).
                    var lEscapedExamTypeName = lExamTypeName?.Replace("'", "''");

                    var lExamType = lExamTypeList.Where(x => x.ExamTypeID == lRemoteExamTypeID).FirstOrDefault();

                    var lQuery = "";
                    if (lExamType == null)
                    {
                        lQuery = $"INSERT INTO tblExamType (pkExamTypeID, ExamTypeName) VALUES ({lRemoteExamTypeID}, '{lEscapedExamTypeName}')";
                    }
                    else
                    {
                        lQuery = $"UPDATE tblExamType SET ExamTypeName='{lEscapedExamTypeName}' WHERE pkExamTypeID={lRemoteExamTypeID}";
                    }

                    lList.Add(lQuery);
                }
                // Exam type inserts and updates all go to the database as one batch before exams
                // are touched.
                SQL.Execute(lList);

                // Held only around loading, merging and saving exams, and the finally block
                // releases it even if SaveAll throws.
                await AcquireTableMutex(TableSyncType.Exam);

                List<Exam> lExamList;
                try
                {
                lExamList = Exam.GetAllExams();
                foreach (JObject lRemoteExam in lModifiedPublishedAndExpiredExams)
                {
                    // A server exam with no local MainSystemID match becomes a new Exam marked not
                    // downloaded and joins the list, so the single SaveAll below writes both new
                    // and changed exams.
                    Exam lExam = lExamList.Where(x => x.MainSystemID == lRemoteExam.Value<int>("ExamID")).FirstOrDefault();
                    if (lExam == null)
                    {
                        lExam = new Exam();
                        lExam.MainSystemID = lRemoteExam.Value<int>("ExamID");
                        lExam.IsDownloaded = false;
                        lExamList.Add(lExam);
                        AppLogger.Info($"Downloaded new exam {lRemoteExam.Value<string>("ExamName")}.");
                    }
                    lExam.UpdateDataFromJSONObject(lRemoteExam);
                }
                
                Exam.SaveAll(lExamList);
                }
                finally
                {
                    ReleaseTableMutex(TableSyncType.Exam);
                }

                // The list is never empty here, because an empty server result returned earlier.
                // The IN clause in the rollback below therefore always has at least one ID.
                var lUpdatedExamMainSystemIDList = lModifiedPublishedAndExpiredExams.Select(x => x.Value<int>("ExamID")).ToList();
                // Built after SaveAll so new exams are included. ToDictionary throws if two local
                // exams share a MainSystemID, and the indexer on the next line throws if an
                // updated exam has no entry.
                var lMainSystemIDToExamIDMap = lExamList.ToDictionary(x => x.MainSystemID, x => x.ExamID);
                var lUpdatedExamIDList = lUpdatedExamMainSystemIDList.Select(x => lMainSystemIDToExamIDMap[x]).ToList();
                

                //Insert Exam Category Required Question Here
                try
                {
                    // Categories are made present locally first so the category ID lookup in the
                    // loop below can resolve server category IDs; a missing one throws and falls
                    // into the catch.
                    await CategorySync.Instance.EnsureCategoryIsDownloadedAsync();
                    lResponseString = await WebserviceHelper.SyncExamCategoryRequiredQuestionCount(lUpdatedExamMainSystemIDList);
                    // Throws instead of returning false so the failure goes through the catch and
                    // resets the exams' modified dates.
                    if (!Utility.TryParseJsonArray(nameof(SyncExamDataFromServer) + " " + nameof(WebserviceHelper.SyncExamCategoryRequiredQuestionCount), lResponseString, out JArray lServerExamCatReqQstionCountArr))
                        throw new InvalidOperationException("Exam category required question count response could not be parsed");

                    // Only rows for the exams updated in this sync are loaded, so counts for other
                    // exams are neither changed nor considered for deletion.
                    var lExistingExamCategoryRequiredQuestionCountList = ExamCategoryRequiredQuestionCount.GetExamCategoryRequiredQuestionCountListByExamIDList(lUpdatedExamIDList);
                    var lExamCategoryRequiredQuestionUniqueKeyToExamCategoryRequiredQuestionObjMap = lExistingExamCategoryRequiredQuestionCountList.ToDictionary(x => x.UniqueKey, x => x);
                    var lMainSystemIDToCategoryIDMap = Category.GetMainSystemIDToCategoryIDMap();
                    HashSet<string> lInServerExamCategoryRequiredQuestionUniqueKeyList = new HashSet<string>();

                    foreach (JObject lServerExamCatReqQstionCount in lServerExamCatReqQstionCountArr)
                    {
                        var lMainSystemExamID = lServerExamCatReqQstionCount.Value<int>("ExamID");
                        var lMainSystemCategoryID = lServerExamCatReqQstionCount.Value<int>("CategoryID");
                        var lExamID = lMainSystemIDToExamIDMap[lMainSystemExamID];
                        var lDBCategoryID = lMainSystemIDToCategoryIDMap[lMainSystemCategoryID];

                        // Rows are identified by the local exam and category IDs, not the server
                        // IDs, so they match the keys of existing rows in the map above.
                        var lUniqueKey = ExamCategoryRequiredQuestionCount.GenerateUniqueKey(lExamID, lDBCategoryID);
                        lInServerExamCategoryRequiredQuestionUniqueKeyList.Add(lUniqueKey);

                        ExamCategoryRequiredQuestionCount lExamCategoryRequiredQuestionCount = null;
                        if (lExamCategoryRequiredQuestionUniqueKeyToExamCategoryRequiredQuestionObjMap.ContainsKey(lUniqueKey))
                        {
                            lExamCategoryRequiredQuestionCount = lExamCategoryRequiredQuestionUniqueKeyToExamCategoryRequiredQuestionObjMap[lUniqueKey];
                        }
                        else
                        {
                            lExamCategoryRequiredQuestionCount = new ExamCategoryRequiredQuestionCount();
                            lExamCategoryRequiredQuestionCount.ExamID = lExamID;
                            lExamCategoryRequiredQuestionCount.CategoryID = lDBCategoryID;
                            lExistingExamCategoryRequiredQuestionCountList.Add(lExamCategoryRequiredQuestionCount);
                        }
                        lExamCategoryRequiredQuestionCount.NumberOfRequiredQuestion = lServerExamCatReqQstionCount.Value<int>("NumberOfRequiredQuestion");
                    }
                    // Saved before the delete list is built. Every row touched in the loop has its
                    // key in the server set, so only existing rows the server no longer lists are
                    // selected. For example, if exam 5 has rows for categories 1 and 2 and the
                    // server returns only category 1, the row for category 2 is deleted.
                    ExamCategoryRequiredQuestionCount.SaveAll(lExistingExamCategoryRequiredQuestionCountList);
                    var lExamCategoryRequiredQuestionCountIDListToDelete = lExistingExamCategoryRequiredQuestionCountList.Where(x => !lInServerExamCategoryRequiredQuestionUniqueKeyList.Contains(x.UniqueKey)).Select(x => x.ExamCategoryRequiredQuestionCountID).ToList();
                    if (lExamCategoryRequiredQuestionCountIDListToDelete.Count > 0)
                    {
                        ExamCategoryRequiredQuestionCount.DeleteExamCategoryRequiredQuestionCountByExamCategoryRequiredQuestionCountIDList(lExamCategoryRequiredQuestionCountIDListToDelete);
                    }
                }
                catch (Exception ex)
                {
                    //If fail, rollback Exam LastModifiedDate
                    AppLogger.Error($"Failed synching Exam Category Required Question Count during exam sync with error {ex.ToString()}, reverting Exam Last Modified Date");
                    // Sets a fixed timestamp on every exam updated in this run, so the next
                    // SyncExamData request sends that date instead of the one just saved. The
                    // method then reports failure.
                    SQL.ExecuteNonQuery($"UPDATE tblExam SET LastModifiedDate='2000-03-24T00:00:00' WHERE pkExamID IN({string.Join(",", lUpdatedExamIDList)})");
                    return false;
                }
                return true;
            });
            return lRetVal;
        }

        private static async Task<bool> SyncShadowExamDataFromServer()
        {
            bool lRetVal = await WrapSyncTryCatch(nameof(SyncShadowExamDataFromServer), async () =>
            {
                AppLogger.Debug("Syncing shadow exam data from server");

                string lResponseString = await WebserviceHelper.GetShadowExams();
                // A null or empty response counts as success and leaves local shadow exams
                // unchanged.
                if (lResponseString != null && lResponseString != "")
                {
                    List<ShadowExam> lShadowExamList = ShadowExam.GetAllShadowExams();
                    var lMainSystemIDToShadowExamMap = lShadowExamList.ToDictionary(x => x.MainSystemID, x => x);
                    var lMainSystemIDToExamIDMap = Exam.GetMainSystemIDToExamIDMap();
                    HashSet<int> lServerShadowExamMainSystemIDList = new HashSet<int>();
                    // The local list and the exam ID map are loaded before parsing, so a parse
                    // failure returns false without writing anything.
                    if (!Utility.TryParseJsonArray(nameof(SyncShadowExamDataFromServer), lResponseString, out JArray lShadowExamArr))
                        return false;
                    foreach (JObject lShadowExamObject in lShadowExamArr)
                    {
                        var lShadowExamMainSystemID = lShadowExamObject.Value<int>("ShadowExamID");
                        var lMainSystemShadowedExamID = lShadowExamObject.Value<int>("ShadowedExamID");
                        var lMainSystemShadowingExamID = lShadowExamObject.Value<int>("ShadowingExamID");
                        // A server shadow exam is kept only if both the shadowed and the shadowing
                        // exam exist locally. Otherwise its ID stays out of the server set, and a
                        // local copy with that ID is deleted below.
                        if (lMainSystemIDToExamIDMap.ContainsKey(lMainSystemShadowedExamID) && lMainSystemIDToExamIDMap.ContainsKey(lMainSystemShadowingExamID))
                        {
                            //Server shadow exam must reference valid exam
                            lServerShadowExamMainSystemIDList.Add(lShadowExamMainSystemID);
                            ShadowExam lShadowExam = null;
                            if (lMainSystemIDToShadowExamMap.ContainsKey(lShadowExamMainSystemID))
                            {
                                lShadowExam = lMainSystemIDToShadowExamMap[lShadowExamMainSystemID];
                            }
                            else
                            {
                                lShadowExam = new ShadowExam();
                                lShadowExam.MainSystemID = lShadowExamMainSystemID;
                                lShadowExamList.Add(lShadowExam);
                                // Adding the new object to the map means a repeated ShadowExamID
                                // later in the response updates the same object instead of
                                // creating a second one.
                                lMainSystemIDToShadowExamMap.Add(lShadowExamMainSystemID, lShadowExam);
                            }
                            lShadowExam.ShadowedExamID = lMainSystemIDToExamIDMap[lMainSystemShadowedExamID];
                            lShadowExam.ShadowingExamID = lMainSystemIDToExamIDMap[lMainSystemShadowingExamID];
                            lShadowExam.LastModifiedDate = lShadowExamObject.Value<DateTime>("LastModifiedDate");
                        }
                    }
                    ShadowExam.SaveAll(lShadowExamList);
                    // Every local shadow exam whose server ID was not accepted above is deleted.
                    // This includes ones the server dropped and ones pointing at exams not present
                    // locally.
                    var lInvalidLocalShadowExamIDList = lShadowExamList.Where(x => !lServerShadowExamMainSystemIDList.Contains(x.MainSystemID)).Select(x => x.ShadowExamID).ToList();
                    if (lInvalidLocalShadowExamIDList.Count > 0)
                    {
                        ShadowExam.DeleteShadowExamByShadowExamIDList(lInvalidLocalShadowExamIDList);
                    }
                    // Rebuilt after saves and deletes so the cached exam-to-shadowing-exams map
                    // reflects the new table contents.
                    ShadowExam.GenerateExamIDToShadowingExamIDListMapCache();
                    return true;
                }
                return true;
            });
            return lRetVal;
        }

        public static async Task<bool> SyncUserExamDataFromServer(User aUser)
        {
            bool lRetVal = await WrapSyncTryCatch(nameof(SyncUserExamDataFromServer), async () =>
            {
                AppLogger.Debug("Syncing user exam data from server for user ");

                // A user never linked to a server record cannot be queried and counts as a failed
                // sync.
                if (!aUser.MainSystemID.HasValue)
                    return false;
                //Sync user data such as user exam, exam progress, and event completion
                string lResponseString = await WebserviceHelper.GetUserExamAndProgressByUserID(aUser.MainSystemID.Value);
                // Unlike the shadow exam sync, an empty response here is reported as failure. A
                // parse failure inside InternalSyncUserExamData gives null, which also leads to
                // false.
                if (lResponseString != null && lResponseString != "")
                {
                    List<UserExam> lUserExamList = InternalSyncUserExamData(lResponseString, aUser);
                    if (lUserExamList != null)
                        return true;
                }

                return false;
            });
            return lRetVal;
        }

        /// <summary>
        /// Requires aUser or aProgramEvent. When aUser is given its exams are the local set to
        /// merge into; otherwise the program event's exams are used. Returns the merged list, or
        /// null when the response is not a JSON array.
        /// </summary>
        private static List<UserExam> InternalSyncUserExamData(string aResponseString, User aUser = null, ProgramEvent aProgramEvent = null)
        {
            // This runs synchronously, so the table mutex is taken with a blocking Wait. The
            // finally block calls ReleaseTableMutex on every exit path.
            AcquireTableMutex(TableSyncType.UserExam).Wait();
            try
            {

            // Server-to-local ID maps for exams and users, used to validate each server record and
            // passed to UpdateDataFromJSONObject to translate its references.
            Dictionary<int, int> lExamMainSystemIDToExamIDMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkExamID FROM tblExam");
            Dictionary<int, int> lUserMainSystemIDToUserIDMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID, pkUserID FROM tblUser");
            //Get all local exams (and therefore the cascade content) that come from server. Exam created locally will not be modified
            List<UserExam> lUserExamList = null;
            if(aUser != null)
            {
                lUserExamList = UserExam.GetUserExamsByUserID(aUser.UserID); 
            }
            else
            {
                lUserExamList = UserExam.GetUserExamsByProgramEventID(aProgramEvent.ProgramEventID);
            }

            if (!Utility.TryParseJsonArray(nameof(InternalSyncUserExamData), aResponseString, out JArray lUserExamArr))
            {
                return null;
            }
            else
            {
                List<int> lRemoteUserExamIDList = new List<int>();
                //for syncing current login user exams with server...
                foreach (JObject lRemoteUserExam in lUserExamArr)
                {
                    //First, make sure that the user exam refers to valid exam and that the exam refer to proper user
                    var lRemoteExamMainSystemID = lRemoteUserExam.Value<int>("ExamID");
                    var lRemoteUserMainSystemID = lRemoteUserExam.Value<int>("UserID");
                    var lRemoteUserExamMainSystemID = lRemoteUserExam.Value<int>("UserExamMapID");
                    if (lExamMainSystemIDToExamIDMap.ContainsKey(lRemoteExamMainSystemID) && lUserMainSystemIDToUserIDMap.ContainsKey(lRemoteUserMainSystemID))
                    {
                        int lExamID = lExamMainSystemIDToExamIDMap[lRemoteExamMainSystemID];

                        // Only local records with a server ID can match. Locally created user
                        // exams without MainSystemID are never updated or deleted by this merge.
                        UserExam lUserExam = lUserExamList.Where(x => (x.MainSystemID != null && (x.MainSystemID == lRemoteUserExamMainSystemID))).FirstOrDefault();

                        bool lRequiredSync = false;
                        if (lUserExam == null)
                        {
                            lUserExam = new UserExam();
                            lUserExam.MainSystemID = lRemoteUserExamMainSystemID;
                            // New records start with DoSync false, so the condition below always
                            // lets the server data fill them in.
                            lUserExam.DoSync = false;
                            lUserExam.IsDownloaded = false;
                            lUserExam.IsCompleted = false;
                            lUserExamList.Add(lUserExam);
                            AppLogger.Debug($"New user exam record from server sync with MainUserExamID [{lRemoteUserExamMainSystemID}],  MainUserID [{lRemoteUserMainSystemID}], MainExamID [{lRemoteExamMainSystemID}]");
                        }
                        else
                        {
                            //if cached means it has local changes that is not yet uploaded
                            //to server, therefore don't sync
                            lRequiredSync = ThreadSafeSyncMarker.UserExam.CheckRequireSync(lUserExam.UserExamID);
                        }

                        // Server data overwrites a local record only when it has no pending local
                        // changes, either flagged by DoSync or by the sync marker. Pending local
                        // edits are kept as they are.
                        if (lUserExam.DoSync == false && lRequiredSync == false)
                        {
                            if (lUserExam.MainSystemID.HasValue)
                            {
                                lUserExam.UpdateDataFromJSONObject(lRemoteUserExam, lExamMainSystemIDToExamIDMap, lUserMainSystemIDToUserIDMap);
                            }
                        }
                    }
                    // Added even when the exam or user is unknown locally, so such a server record
                    // still protects a matching local record from deletion.
                    lRemoteUserExamIDList.Add(lRemoteUserExamMainSystemID);
                }
                //Save All changes - the remote update or insert
                UserExam.SaveAll(lUserExamList);

                //Delete local exam that have been deleted remotely
                List<UserExam> lUserExamListToDeleteLocally = lUserExamList.Where(x => x.MainSystemID.HasValue && !lRemoteUserExamIDList.Contains(x.MainSystemID.Value)).ToList();
                if (lUserExamListToDeleteLocally.Count > 0)
                {
                    AppLogger.Debug($"Deleting old user exams that are no longer relevant");
                    List<string> lDeleteCommandList = new List<string>();
                    foreach (UserExam lUserExamToDelete in lUserExamListToDeleteLocally)
                    {
                        // Each record contributes its cascade delete statements and is removed
                        // from the returned list before the batch runs.
                        lDeleteCommandList.AddRange(lUserExamToDelete.GetCascadeDeleteSql());
                        lUserExamList.Remove(lUserExamToDelete);
                    }
                    try
                    {
                        // A failed batch is logged and swallowed, and the removed records are
                        // still left out of the returned list.
                        SQL.Execute(lDeleteCommandList);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Error(ex.ToString());
                    }
                }
            }

            return lUserExamList;
            }
            finally
            {
                ReleaseTableMutex(TableSyncType.UserExam);
            }
        }
    }
}
