/*
 * Runs the remote sync calls that sit outside the main table sync and turns their failures into
 * logged, unsuccessful results. Each public call passes its work to WrapSyncTryCatch, which sorts
 * exceptions by type and log level, logs out on HTTP 401, and calls HandleSyncError only for
 * failures it does not recognise. The exam-and-activity call upserts four related records in a
 * fixed order, under one table semaphore per step, and loads ID maps between steps so later
 * records can resolve earlier ones. PerformDataMaintenance clears download flags left inconsistent
 * after deletes, and CategorySync makes sure only one category download runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Threading;


namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Static and shared by every SyncManager part; with a count of 1 and a maximum of 1, only
        /// one caller can hold it at a time.
        /// </summary>
        private static SemaphoreSlim m_syncGeneralMutex = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Keyed by TableSyncType, so each table kind can have its own semaphore and be locked
        /// without blocking the others.
        /// </summary>
        private static Dictionary<TableSyncType, SemaphoreSlim> m_tableSyncMutexMap = new Dictionary<TableSyncType, SemaphoreSlim>();

        #region "Internal Utility Methods"
        /// <summary>
        /// Runs functionToExecute and always returns a ReturnMessage. Exceptions never escape: each
        /// one is logged under functionIdentifier and becomes a result with IsSuccessful false. A
        /// result returned normally by the function is passed through unchanged.
        /// </summary>
        private static async Task<ReturnMessage> WrapSyncTryCatch(string functionIdentifier, Func<Task<ReturnMessage>> functionToExecute)
        {
            ReturnMessage _returnMessage = new ReturnMessage(false);

            try
            {
                // The task is awaited inside the try, so exceptions thrown asynchronously are
                // caught here and not passed to the caller.
                return await functionToExecute();
            }
            catch (HttpClientExtension.HttpStatusCodeException ex)
            {
                // A 401 status logs the user out; any other status is only logged.
                HandleWebException(ex, functionIdentifier);
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (System.Net.WebException ex)
            {
                AppLogger.Warn(String.Format("{0} - {1}", functionIdentifier, ex.ToString()));
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException derives from OperationCanceledException, so it has to be
                // caught before the broader handler further down. A cancellation whose token was
                // signalled is logged at Info as an expected timeout; any other cancellation is
                // logged at Warn.
                if (ex.CancellationToken.IsCancellationRequested)
                {
                    AppLogger.Info(String.Format("{0} - HttpClient TaskAutoCanceled/Timeout: {1}", functionIdentifier, ex.ToString()));
                }
                else
                {
                    AppLogger.Warn(String.Format("{0} - {1}", functionIdentifier, ex.ToString()));
                }
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (TimeoutException ex)
            {
                // Timeouts are expected during network sync and are logged at Info, not Warn or
                // Error.
                AppLogger.Info(String.Format("{0} - HttpClient TaskAutoCanceled/Timeout: {1}", functionIdentifier, ex.ToString()));
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                AppLogger.Warn(String.Format("{0} - {1}", functionIdentifier, ex.ToString()));
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (AggregateException ex)
            {
                // Wrapped failures are logged one inner exception at a time, but only the generic
                // handler below calls HandleSyncError.
                LogInnerException(functionIdentifier, ex);
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (OperationCanceledException ex)
            {
                var token = ex.CancellationToken;
                if (ex.CancellationToken.IsCancellationRequested)
                {
                    AppLogger.Info(String.Format("{0} - HttpClient TaskAutoCanceled/Timeout: {1}", functionIdentifier, ex.ToString()));
                }
                else
                {
                    AppLogger.Warn(String.Format("{0} - {1}", functionIdentifier, ex.ToString()));
                }
                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
            catch (Exception ex)
            {
                // Known transport-security and expired-token messages are logged at Warn. Only
                // failures that match neither message are logged as errors and passed to
                // HandleSyncError.
                if (ex.Message.Contains("The resource could not be loaded because the App Transport Security"))
                {
                    AppLogger.Warn(String.Format("{0} - {1}", functionIdentifier, ex.ToString()));
                }
                else if (ex.ToString().Contains("Access Token might be expired"))
                {
                    AppLogger.Warn(String.Format("{0} - Token Expired {1}", functionIdentifier, ex.ToString()));
                }
                else
                {
                    AppLogger.Error(String.Format("{0} failed with error {1}", functionIdentifier, ex.ToString()));

                    // HandleSyncError is awaited before the failed result is returned, so the
                    // caller sees the result only after error handling has finished.
                    await HandleSyncError();
                }

                _returnMessage.IsSuccessful = false;
                return _returnMessage;
            }
        }

        /// <summary>
        /// Logs every inner exception with the same type-to-level rules WrapSyncTryCatch uses. The
        /// one difference is that a wrapped TaskCanceledException is always logged at Warn, without
        /// checking its token.
        /// </summary>
        private static void LogInnerException(string functionIdentifier, AggregateException ex)
        {
            // Flatten unwraps nested AggregateExceptions, so each leaf exception is sorted by its
            // real type and not reported as another AggregateException.
            foreach (var _innerException in ex.Flatten().InnerExceptions)
            {
                if (_innerException is HttpClientExtension.HttpStatusCodeException)
                {
                    AppLogger.Warn(String.Format("HttpStatusCodeException - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                }
                else if (_innerException is System.Net.WebException)
                {
                    AppLogger.Warn(String.Format("WebException - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                }
                else if (_innerException is TaskCanceledException)
                {
                    AppLogger.Warn(String.Format("TaskCanceledException - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                }
                else if (_innerException is TimeoutException)
                {
                    AppLogger.Info(String.Format("TimeoutException - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                }
                else if (_innerException is System.Net.Http.HttpRequestException)
                {
                    AppLogger.Warn(String.Format("HttpRequestException - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                }
                else if (_innerException != null)
                {
                    if (_innerException.Message.Contains("The resource could not be loaded because the App Transport Security"))
                    {
                        AppLogger.Warn(String.Format("Exception - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                    }
                    else
                    {
                        AppLogger.Error(String.Format("Exception - {0} failed with error {1}", functionIdentifier, _innerException.ToString()));
                    }
                }
                else
                {
                    AppLogger.Error(String.Format("Unknown Inner Exception - {0} failed with error {1} - {2}", functionIdentifier, _innerException.ToString(), _innerException.Message));
                }
            }
        }
        #endregion

        #region "Sync Helpers"

        /// <summary>
        /// Called only for HTTP status failures. It splits them into unauthorized, which ends the
        /// session, and all other statuses, which are just logged with the full exception.
        /// </summary>
        private static void HandleWebException(HttpClientExtension.HttpStatusCodeException aException, string aActionIdentifier)
        {
            if (aException.Response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Logout happens before the warning is written, so a 401 ends the session even if
                // later logging fails.
                NavigationUtility.Logout(false);
                AppLogger.Warn(String.Format("{0} failed with unauthorized error", aActionIdentifier));
            }
            else
            {
                AppLogger.Warn(String.Format("{0} failed with web error {1}", aActionIdentifier, aException.ToString()));
            }
        }
        #endregion

        #region "Sync without extra table mutex"

        /// <summary>
        /// Makes the local MobileAppMessage table match the server list: records are matched by
        /// MainSystemID, updated or created, and local records missing from the response are
        /// deleted with cascade SQL. For example, local IDs {1,2,3} and remote IDs {2,4} update 2,
        /// add 4, and delete 1 and 3.
        /// </summary>
        public static async Task<bool> SyncMobileAppMessages()
        {
            // The lambda returns bool values, so this depends on implicit conversions between bool
            // and ReturnMessage in both directions. A caught exception comes back as false.
            var retVal = await WrapSyncTryCatch("SyncMobileAppMessages",
                async () =>
                {
                    AppLogger.Debug("Sending SyncMobileAppMessages request");
                    JArray _mobileAppMessage = new JArray();

                    var _responseOfResults = await WebserviceHelper.GetMobileAppMessages();

                    // A null or empty response skips parsing and leaves the array empty, so no
                    // remote IDs are collected and every local message is then deleted as missing
                    // from the server.
                    if (!String.IsNullOrEmpty(_responseOfResults))
                    {
                        if (!Utility.TryParseJsonArray("SyncMobileAppMessages", _responseOfResults, out _mobileAppMessage))
                        {
                            return false;
                        }
                    }
                    // Loaded once so each remote entry is matched in memory and not by a query per
                    // message.
                    List<MobileAppMessage> _localMobileAppMessages = MobileAppMessage.GetAllMobileAppMessages();
                    List<int> _remoteMobileAppMessageIDList = new List<int>();
                    //replace local mobileAppMessage to be exactly same with remote one
                    foreach (JObject _eachMobileAppMessage in _mobileAppMessage)
                    {
                        int _currentRemoteMobileAppMessageID = _eachMobileAppMessage.Value<int>("MobileAppMessageID");

                        // Matches on MainSystemID. If the server sends an ID twice, the same local
                        // object is updated twice.
                        MobileAppMessage _currentMobileAppMessage = _localMobileAppMessages.Where(x => x.MainSystemID == _currentRemoteMobileAppMessageID).FirstOrDefault();

                        if (_currentMobileAppMessage == null)
                        {
                            _currentMobileAppMessage = new MobileAppMessage();
                            _currentMobileAppMessage.MainSystemID = _currentRemoteMobileAppMessageID;
                            _localMobileAppMessages.Add(_currentMobileAppMessage);
                        }

                        _currentMobileAppMessage.UpdateDataFromJSONObject(_eachMobileAppMessage);
                        _remoteMobileAppMessageIDList.Add(_currentRemoteMobileAppMessageID);
                    }
                    // This first save stores updated and newly added records, including records
                    // that are about to be deleted below.
                    MobileAppMessage.SaveAll(_localMobileAppMessages);

                    //remove local message if it does not exist on remote
                    //Note: local MessageDelivery should get cascaded deleted as well for mobile app message thats removed
                    List<MobileAppMessage> _mobileAppMessageToBeRemoved = _localMobileAppMessages.Where(x => !_remoteMobileAppMessageIDList.Contains(x.MainSystemID)).ToList();
                    // The removal set comes from ToList, so it is already built and the local list
                    // can be changed inside the loop.
                    if (_mobileAppMessageToBeRemoved.Count > 0)
                    {
                        List<string> _cascadeDeleteSqls = new List<string>();
                        foreach (var _eachMobileAppMessageRecord in _mobileAppMessageToBeRemoved)
                        {
                            // Dropped from the in-memory list so the second SaveAll does not write
                            // back the records whose rows the cascade SQL deletes.
                            _localMobileAppMessages.Remove(_eachMobileAppMessageRecord);
                            _cascadeDeleteSqls.AddRange(_eachMobileAppMessageRecord.GetCascadeDeleteSql());
                        }
                        // All cascade statements, collected from every removed message, run in a
                        // single call.
                        SQL.Execute(_cascadeDeleteSqls);
                    }

                    // Saves the list again after removals; when nothing was removed this repeats
                    // the earlier save.
                    MobileAppMessage.SaveAll(_localMobileAppMessages);

                    return true;
                });

            return retVal;
        }

        #endregion

        #region "Misc Call"

        /// <summary>
        /// Asks the server for the pending intercept URL of the logged-in user. With no logged-in
        /// user, no request is sent and the result is unsuccessful.
        /// </summary>
        public static async Task<ReturnMessage> GetPendingUserInterceptUrl()
        {
            var retVal = await WrapSyncTryCatch("GetPendingUserInterceptUrl",
                async () =>
                {
                    AppLogger.Debug("Sending GetPendingUserInterceptUrl request");
                    ReturnMessage _returnMessage = new ReturnMessage(false);
                    if (AppSession.LoggedInUser != null)
                    {
                        var _responseOfResults = await WebserviceHelper.GetPendingUserInterceptUrl(AppSession.LoggedInUser.MainSystemID.Value);
                        _returnMessage.IsSuccessful = true;
                        // The response body is deserialized as a JSON string, so the URL arrives
                        // as a quoted JSON literal and is stored unquoted.
                        _returnMessage.ReturnValue = JsonConvert.DeserializeObject<string>(_responseOfResults);
                        return _returnMessage;
                    }
                    else
                    {
                        _returnMessage.IsSuccessful = false;
                    }
                    return _returnMessage;
                });

            return retVal;
        }

        /// <summary>
        /// Looks up a user on the server by login name. A null, empty or whitespace name sends no
        /// request and returns an unsuccessful result.
        /// </summary>
        public static async Task<ReturnMessage> GetUserByLoginName(string aUserName)
        {
            var retVal = await WrapSyncTryCatch("GetUserByLoginName",
                async () =>
                {
                    AppLogger.Debug("Sending GetUserByLoginName request");
                    ReturnMessage _returnMessage = new ReturnMessage(false);
                    if (!String.IsNullOrWhiteSpace(aUserName))
                    {
                        var _responseOfResults = await WebserviceHelper.GetUserByLoginName(aUserName);
                        _returnMessage.IsSuccessful = true;
                        // The raw response text is returned without parsing; the caller has to
                        // interpret it.
                        _returnMessage.ReturnValue = _responseOfResults;
                        return _returnMessage;
                    }
                    else
                    {
                        _returnMessage.IsSuccessful = false;
                    }
                    return _returnMessage;
                });

            return retVal;
        }

        /// <summary>
        /// Fetches one user exam together with its exam, learning activity and user activity, and
        /// upserts all four locally in dependency order. Each later step uses an ID map loaded
        /// after the earlier step has saved, so a record inserted a moment earlier can still be
        /// resolved. On success the result holds the four local IDs as a JSON object string.
        /// </summary>
        public static async Task<ReturnMessage> GetUserExamAndActivityInfoData(int aUserExamMainSystemID)
        {
            var retVal = await WrapSyncTryCatch("GetUserExamAndActivityInfoData",
                async () =>
                {
                    AppLogger.Debug("Sending GetUserExamAndActivityInfoData request");
                    ReturnMessage _returnMessage = new ReturnMessage(false);
                    var _responseOfResults = await WebserviceHelper.GetUserExamAndActivityInfoData(aUserExamMainSystemID);
                    // A null or empty response skips all local updates and returns the
                    // unsuccessful result as constructed, with no ReturnValue set.
                    if (_responseOfResults != null && _responseOfResults != "")
                    {
                        if (!Utility.TryParseJson("GetUserExamAndActivityInfoData", _responseOfResults, out JObject _jsonResponse))
                        {
                            _returnMessage.IsSuccessful = false;
                            // A body that is not valid JSON stops the method before any local
                            // table is touched.
                            _returnMessage.ReturnValue = "Failed While Parse Json";
                            return _returnMessage;
                        }
                        //preload the cache
                        var _mainSystemToUserIDMap = SQL.ExecuteIntIntDictionary("SELECT MainSystemID,pkUserID FROM tblUser WHERE MainSystemID IS NOT NULL");

                        #region Exam Sync
                        // The user ID map is loaded before any table lock is taken and reused by
                        // the user activity and user exam steps.
                        JObject _jsonObjectExam = _jsonResponse.Value<JObject>("Exam");
                        int _examMainSystemID = _jsonObjectExam.Value<int>("ExamID");
                        Exam _currentExam;
                        // Each table's semaphore is held only for its own lookup and save, and the
                        // finally block releases it even when parsing or saving throws. An
                        // exception here ends the method through WrapSyncTryCatch; saves already
                        // done in earlier steps are not undone here.
                        await AcquireTableMutex(TableSyncType.Exam, "GetUserExamAndActivityInfoData");
                        try
                        {
                        _currentExam = Exam.GetExamByMainSystemID(_examMainSystemID);
                        if (_currentExam == null)
                        {
                            _currentExam = new Exam();
                            _currentExam.MainSystemID = _examMainSystemID;
                        }
                        // Updates and saves the exam whether it was found or just created, so an
                        // existing local exam takes on the server's values.
                        _currentExam.UpdateDataFromJSONObject(_jsonObjectExam);
                        _currentExam.Save();
                        }
                        finally
                        {
                            ReleaseTableMutex(TableSyncType.Exam);
                        }
                        #endregion

                        //preload the cache
                        var _mainSystemToLocalExamIDMap = Exam.GetMainSystemIDToExamIDMap();

                        #region Activity Sync
                        //need to acquire not the existing tables being used, that will not be affected the updating of the activity.

                        LearningActivity _currentLearningActivity;
                        // The exam map was loaded after the exam saved, so it already contains a
                        // newly inserted exam that this activity can refer to.
                        await AcquireTableMutex(TableSyncType.Activity, "GetUserExamAndActivityInfoData");
                        try
                        {
                        JObject _jsonObjectActivity = _jsonResponse.Value<JObject>("LearningActivity");
                        int _learningActivityMainSystemID = _jsonObjectActivity.Value<int>("LearningActivityID");
                        _currentLearningActivity = LearningActivity.GetLearningActivityByMainSystemID(_learningActivityMainSystemID);
                        if (_currentLearningActivity == null)
                        {
                            _currentLearningActivity = new LearningActivity();
                            _currentLearningActivity.MainSystemID = _learningActivityMainSystemID;
                        }

                        // The exam map converts the activity's server exam reference into a local
                        // exam ID before saving.
                        _currentLearningActivity.UpdateDataFromJSONObject(_jsonObjectActivity, _mainSystemToLocalExamIDMap);
                        _currentLearningActivity.UpdateRelativePath(_jsonObjectActivity);
                        _currentLearningActivity.Save();
                        }
                        finally
                        {
                            ReleaseTableMutex(TableSyncType.Activity);
                        }
                        #endregion

                        //preload the cache
                        var _mainSystemToLearningActivityIDMap = LearningActivity.GetMainSystemIDToLearningActivityIDMap();
                        //preload the cache
                        var _mainSystemToProgramEventIDMap = ProgramEvent.GetMainSystemIDToProgramEventIDMap();

                        #region LearningActivity Sync
                        UserLearningActivity _currentUserLearningActivity;
                        // Both maps used here were loaded after the activity was saved, so the
                        // newly written activity resolves.
                        await AcquireTableMutex(TableSyncType.UserActivity, "GetUserExamAndActivityInfoData");
                        try
                        {
                        JObject _jsonObjectUserLearningActivity = _jsonResponse.Value<JObject>("UserActivity");
                        int _userLearningActivityMainSystemID = _jsonObjectUserLearningActivity.Value<int>("UserLearningActivityID");
                        _currentUserLearningActivity = UserLearningActivity.GetUserLearningActivityByMainSystemID(_userLearningActivityMainSystemID);
                        if (_currentUserLearningActivity == null)
                        {
                            _currentUserLearningActivity = new UserLearningActivity();
                            _currentUserLearningActivity.MainSystemID = _userLearningActivityMainSystemID;
                        }

                        // This update takes a JSON string, so the JObject is serialized back to
                        // text before being passed on.
                        _currentUserLearningActivity.UpdateDataFromJSONString(_jsonObjectUserLearningActivity.ToString(),
                                                                              _mainSystemToUserIDMap,
                                                                              _mainSystemToLearningActivityIDMap,
                                                                              _mainSystemToProgramEventIDMap);
                        _currentUserLearningActivity.Save();
                        }
                        finally
                        {
                            ReleaseTableMutex(TableSyncType.UserActivity);
                        }
                        #endregion

                        #region UserExam Sync
                        UserExam _currentUserExam;
                        // The user exam needs the local exam ID and the local user ID, which it
                        // gets from the maps loaded earlier.
                        await AcquireTableMutex(TableSyncType.UserExam, "GetUserExamAndActivityInfoData");
                        try
                        {
                        JObject _jsonObjectUserExam = _jsonResponse.Value<JObject>("UserExamAndProgress");
                        int _userExamMapMainSystemID = _jsonObjectUserExam.Value<int>("UserExamMapID");
                        _currentUserExam = UserExam.GetUserExamByMainSystemID(_userExamMapMainSystemID);
                        if (_currentUserExam == null)
                        {
                            _currentUserExam = new UserExam();
                            _currentUserExam.MainSystemID = _userExamMapMainSystemID;
                        }

                        // Both maps come from earlier in this call; the exam map was loaded right
                        // after the exam step finished.
                        _currentUserExam.UpdateDataFromJSONObject(_jsonObjectUserExam, _mainSystemToLocalExamIDMap, _mainSystemToUserIDMap);
                        _currentUserExam.Save();
                        }
                        finally
                        {
                            ReleaseTableMutex(TableSyncType.UserExam);
                        }
                        #endregion


                        // Returns local primary keys, not the MainSystemIDs, so the caller can
                        // open the records straight from the local database.
                        JObject _retObj = new JObject();
                        _retObj["ExamID"] = _currentExam.ExamID;
                        _retObj["LearningActivityID"] = _currentLearningActivity.LearningActivityID;
                        _retObj["UserLearningActivityID"] = _currentUserLearningActivity.UserLearningActivityID;
                        _retObj["UserExamID"] = _currentUserExam.UserExamID;
                        _returnMessage.IsSuccessful = true;
                        _returnMessage.ReturnValue = _retObj.ToString();

                    }
                    return _returnMessage;
                });

            return retVal;
        }

        /// <summary>
        /// Asks the server to generate a user learning activity. The server's answer, including its
        /// success flag, is returned as is, and a null generate-assessment flag is passed through
        /// unchanged.
        /// </summary>
        public static async Task<ReturnMessage> GenerateUserLearningActivity(int aRemoteLearningActivityID, int aRemoteUserID, bool? aDoGenerateLearningModeAssessmentExam = null)
        {

            var retVal = await WrapSyncTryCatch("GenerateUserLearningActivity",
                async () =>
                {
                    AppLogger.Debug("Sending GenerateUserLearningActivity request");
                    var _responseOfResults = await WebserviceHelper.GenerateUserLearningActivity(aRemoteLearningActivityID, aRemoteUserID, aDoGenerateLearningModeAssessmentExam);
                    // The response body is deserialized directly into a ReturnMessage, so success
                    // here comes from the server and not from this code.
                    var _returnMessage = JsonConvert.DeserializeObject<ReturnMessage>(_responseOfResults);
                    return _returnMessage;
                });

            return retVal;

        }

        #endregion

        #region Data Sync Maintenance
        /// <summary>
        /// Runs synchronously and takes no table semaphore. It resets IsDownloaded on user
        /// activities and user exams whose base activity or exam is no longer downloaded, so a
        /// later download request does not skip them.
        /// </summary>
        public static void PerformDataMaintenance()
        {
            //try to do managed data maintenance to acknowledge some edge condition
            //for the following scenario
            /*
             1. Login to primary account (as user A), open after download until welcome page (user activity A and also exam B downloaded)
             2. Login to primary account (as user A), open the program event and download activity (user activity B and also exam B downloaded)
             3. Login to seconday account (as user B), open the program event (user activity C and exam B downloaded)
             4. goes back to primary account (as user A), delete user activity B (but still downloaded flag is exist, but no exam resource for A)
             5. goes back to secondary account (as user B), delete user activity C (exam resource for B is deleted)
             6. Login as primary account again (as user A), hit download button for user activity B. 
             
            in this case we will encounter UserLearningActivity to be marked as Downloaded=true and download flag is cleared for the exam resource 
            that particular UserLearningActivity require */

            string _sqlToExecute = "SELECT tblUserLearningActivity.* FROM tblUserLearningActivity INNER JOIN tblLearningActivity\n" +
                                   "ON tblUserLearningActivity.fkLearningActivityID = tblLearningActivity.pkLearningActivityID\n" +
                                   "WHERE tblUserLearningActivity.IsDownloaded=1 AND tblLearningActivity.DownloadDate IS NULL";

            // Selects user activities marked as downloaded whose learning activity has a null
            // DownloadDate.
            var _userLearningActivitiesDownloadedWithoutExam = UserLearningActivity.GetUserLearningActivitysBySQL(_sqlToExecute);
            if (_userLearningActivitiesDownloadedWithoutExam.Count > 0)
            {
                // The log lists only records that have a MainSystemID; records without one are
                // still reset and saved.
                var _badActivityMainSystemID = _userLearningActivitiesDownloadedWithoutExam.Where(x => x.MainSystemID.HasValue == true).Select(x => x.MainSystemID.Value).ToList();
                foreach (var _userLearningActivity in _userLearningActivitiesDownloadedWithoutExam)
                {
                    _userLearningActivity.IsDownloaded = false;
                }
                // All flagged rows are saved in one SaveAll after the loop, not one save per
                // record.
                UserLearningActivity.SaveAll(_userLearningActivitiesDownloadedWithoutExam);
                AppLogger.Error(String.Format("Found some user activity [{0}] marked as downloaded even though its base exam is not downloaded, resetting download status", String.Join(", ", _badActivityMainSystemID)));
            }

            /*
            1. Login to primary account (as user A), open the program event and download activity (user activity B and also exam B downloaded)
            2. Login to seconday account (as user B), open the program event (user activity C and exam B downloaded)
            3. goes back to primary account (as user A), delete user activity B (but still downloaded flag is exist, but no exam resource for A)
            4. goes back to primary account (as user A), open program event, downloaded button shown even though there is no user exam downloaded 
            */

            _sqlToExecute = "SELECT tblUserExam.* FROM tblUserExam INNER JOIN tblExam\n" +
                            "ON tblUserExam.fkExamID = tblExam.pkExamID\n" +
                            "WHERE tblUserExam.IsDownloaded=1 AND tblExam.IsDownloaded=0";

            // Same repair for user exams: selects rows marked as downloaded whose exam has
            // IsDownloaded equal to 0.
            var _userExamsDownloadedWithoutExam = UserExam.GetUserExamsBySQL(_sqlToExecute);
            if (_userExamsDownloadedWithoutExam.Count > 0)
            {
                var _badUserExamMainSystemID = _userExamsDownloadedWithoutExam.Where(x => x.MainSystemID.HasValue == true).Select(x => x.MainSystemID.Value).ToList();
                foreach (var _userExam in _userExamsDownloadedWithoutExam)
                {
                    _userExam.IsDownloaded = false;
                }
                // The error log below is written only after the reset has been saved.
                UserExam.SaveAll(_userExamsDownloadedWithoutExam);
                AppLogger.Error(String.Format("Found some user exam [{0}] marked as downloaded even though its base exam is not downloaded, resetting download status", String.Join(", ", _badUserExamMainSystemID)));
            }
        }
        #endregion

        #region "CategoryDownload"

        public partial class CategorySync
        {
            /// <summary>
            /// Handlers from every caller that arrives before the download finishes are combined
            /// into one multicast delegate.
            /// </summary>
            Action m_defferedCompletionHandler;
            Action m_defferedFailureHandler;

            /// <summary>
            /// Moves from NotDownloaded to CurrentlyDownloading here. It is read and changed only
            /// under m_locker.
            /// </summary>
            CategoryDownloadStatus m_downloadStatus;
            static CategorySync m_instance;
            /// <summary>
            /// Static and replaced each time a download starts. The task-returning overload awaits
            /// it, so later callers share the run already in progress.
            /// </summary>
            static Task m_runningDownloadTask;

            /// <summary>
            /// Creates the single instance the first time it is read, under m_locker, so concurrent
            /// first calls do not create two instances.
            /// </summary>
            public static CategorySync Instance
            {
                get
                {
                    lock (m_locker)
                    {
                        if (m_instance == null)
                        {
                            m_instance = new CategorySync();
                        }
                    }
                    return m_instance;
                }
            }

            /// <summary>
            /// The constructor is private, so Instance is the only way to get an object.
            /// </summary>
            private CategorySync()
            {
                m_downloadStatus = CategoryDownloadStatus.NotDownloaded;
            }

            /// <summary>
            /// If the categories are fully downloaded, completionHandler runs at once, on the
            /// calling thread and while the lock is held. Otherwise both handlers are queued and a
            /// background download starts only when none has started yet.
            /// </summary>
            public void EnsureCategoryIsDownloadedAsync(Action completionHandler,
                                                   Action failureHandler)
            {
                lock (m_locker)
                {
                    // Handlers are invoked or queued only after a null check or null combine, so a
                    // null handler is ignored.
                    if (m_downloadStatus == CategoryDownloadStatus.FullyDownloaded)
                    {
                        if (completionHandler != null)
                            completionHandler();
                    }
                    else
                    {
                        // Appending with += keeps handlers already queued by earlier callers; each
                        // queued handler stays in the delegate.
                        if (m_defferedCompletionHandler != null)
                        {
                            m_defferedCompletionHandler += completionHandler;
                        }
                        else
                        {
                            m_defferedCompletionHandler = completionHandler;
                        }

                        if (m_defferedFailureHandler != null)
                        {
                            m_defferedFailureHandler += failureHandler;
                        }
                        else
                        {
                            m_defferedFailureHandler = failureHandler;
                        }
                    }


                    // Only NotDownloaded starts a download. CurrentlyDownloading reuses the
                    // running task, so two overlapping calls start a single download.
                    if (m_downloadStatus == CategoryDownloadStatus.NotDownloaded)
                    {

                        m_downloadStatus = CategoryDownloadStatus.CurrentlyDownloading;
                        m_runningDownloadTask = Task.Run(() => InternalDownloadCategory());
                    }
                }
            }

            /// <summary>
            /// Starts the download if none has started, then waits for the shared task. Callers
            /// that arrive mid-download wait on the same run, and an exception thrown by the
            /// download reaches every one of them.
            /// </summary>
            public async Task EnsureCategoryIsDownloadedAsync()
            {
                lock (m_locker)
                {
                    if (m_downloadStatus == CategoryDownloadStatus.NotDownloaded)
                    {

                        m_downloadStatus = CategoryDownloadStatus.CurrentlyDownloading;
                        m_runningDownloadTask = Task.Run(() => InternalDownloadCategory());
                    }
                }
                // The await sits outside the lock because C# does not allow await inside a lock
                // block. The lock only guards the status check and the task assignment.
                await m_runningDownloadTask;
            }
        }
        #endregion
    }
}
