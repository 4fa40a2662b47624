/*
 * Keeps kiosk users in step between the server and the local database, and pushes locally held
 * data to the server: evaluation responses, audit log rows, device statistics, log files and a
 * database backup. Most methods put their work in an async lambda passed to WrapSyncTryCatch,
 * together with a name, and return the bool it yields. PushAllDoSyncData holds the mutex from
 * AcquireMutex while it awaits each push in turn, and its result is the AND of all of them.
 * RetrieveOrCreateKioskEventUser takes the same mutex unless told not to;
 * PushAndSyncKioskModeGeneratedUsers tells it not to because it runs under PushAllDoSyncData's
 * lock. Pushed audit log and evaluation response rows are deleted locally so they are not sent
 * again.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Unity;
using Unity.Lifetime;

namespace MelviTec
{
    public static partial class SyncManager
    {        
        /// <summary>
        /// Merges the server's kiosk user list for one event into the local users of that event.
        /// Server entries are matched to local users by remote UserID; an unmatched entry creates a
        /// new local user unless its badge is already in use. The whole list is saved at the end in
        /// one call.
        /// </summary>
        private static async Task<bool> SyncKioskEventUserData(ProgramEvent aProgramEvent)
        {
            // The server knows the event by its MainSystemID, while local users point to it
            // through ProgramEventID, so both IDs are needed.
            var _remoteEventID = aProgramEvent.MainSystemID;
            var _syncSucceded = await WrapSyncTryCatch(nameof(SyncKioskModeModifiedUserActivity)
                , async () =>
                {
                AppLogger.Debug($"Syncing Kiosk Event User Data");
                
                    var _kioskProgramEventUserData_JSONString = await WebserviceHelper.GetKioskUserListByProgramEventID(_remoteEventID);
                    // New users are appended to this same list, so the single SaveAll at the end
                    // writes both the updates and the inserts.
                    var _allLocalKioskUsers = User.GetUsersByKioskProgramEventID(aProgramEvent.ProgramEventID);

                // A null or empty reply counts as nothing to merge, and the method still returns
                // true.
                if (!string.IsNullOrEmpty(_kioskProgramEventUserData_JSONString))
                {
                    JArray _parsedData;
                    if(!Utility.TryParseJsonArray(nameof(SyncKioskEventUserData), _kioskProgramEventUserData_JSONString, out _parsedData))
                    {
                        // Only a reply that is not a JSON array fails the sync here; no local user
                        // has been changed at this point.
                        return false;
                    }

                    foreach (var _kioskUserData in _parsedData)
                    {
                        var _remoteUserID = _kioskUserData.Value<int>("UserID");
                        var _kioskBadgeID = _kioskUserData.Value<string>("ExternalSystemID");

                        // Example: a server entry with UserID 42 updates the local user whose
                        // MainSystemID is 42, whatever its badge is.
                        var _localUser = _allLocalKioskUsers.Where(x => x.MainSystemID == _remoteUserID).FirstOrDefault();

                        if (_localUser == null)
                        {
                            var _userWithSameBadgeID = _allLocalKioskUsers.Where(x => x.KioskBadgeID == _kioskBadgeID).FirstOrDefault();

                            if (_userWithSameBadgeID != null)
                            {
                                continue; //If there is any existing user with the same kiosk badge ID then don't do anything, since it is not supposed to happen.
                            }

                            _localUser = new User();
                            _localUser.MainSystemID = _remoteUserID;
                            // Because the new user joins the list, a later entry in the same array
                            // with the same UserID updates it, and a later entry with the same
                            // badge but a new UserID is skipped.
                            _allLocalKioskUsers.Add(_localUser);
                        }

                        _localUser.LoginName = _kioskUserData.Value<string>("LoginName");
                        _localUser.UserName = _kioskUserData.Value<string>("UserName");
                        _localUser.Password = _kioskUserData.Value<string>("Password");
                        _localUser.EmailAddress = _kioskUserData.Value<string>("UserEmail");

                        var strLastLoginDate = _kioskUserData.Value<string>("LastLoginDate");

                        DateTime? _lastLoginDate = null;

                        if (!string.IsNullOrEmpty(strLastLoginDate))
                        {
                            // DateTime.Parse throws on text it cannot read. The exception leaves
                            // the lambda before SaveAll, so no user from this batch is saved.
                            _lastLoginDate = DateTime.Parse(strLastLoginDate);
                        }

                        if (_lastLoginDate.HasValue)
                        {
                            // Only moves LastLoginDate forward, so a newer local login is never
                            // replaced by an older server value. If the local value is null the
                            // server date is copied.
                            if (_localUser.LastLoginDate == null || _lastLoginDate > _localUser.LastLoginDate)
                            {
                                _localUser.LastLoginDate = _lastLoginDate.Value;
                            }
                        }

                        // Badge and event are written for matched and new users alike, which ties
                        // every listed user to this event.
                        _localUser.KioskBadgeID = _kioskBadgeID;
                        _localUser.KioskProgramEventID = aProgramEvent.ProgramEventID;
                    }

                    // SaveAll also writes the local users of this event that the server did not
                    // list; their fields stay as they were.
                    User.SaveAll(_allLocalKioskUsers);
                }

                return true;
            });

            return _syncSucceded;
        }


        /// <summary>
        /// Asks the server for the kiosk user of an event and badge, which the server returns as
        /// existing or newly created. It copies the returned fields, including the server UserID,
        /// onto the local user and saves it. Pass aquireLock as false only when the caller already
        /// holds the mutex.
        /// </summary>
        public static async Task<bool> RetrieveOrCreateKioskEventUser(User aLocalUser, bool aquireLock = true)
        {
            if (aquireLock)
            {
                // The lock is released below only when it was taken here, so a caller holding the
                // mutex keeps it.
                await AcquireMutex(nameof(RetrieveOrCreateKioskEventUser));
            }

            var _syncSucceded = await WrapSyncTryCatch(nameof(RetrieveOrCreateKioskEventUser)
                , async () =>
                {
                AppLogger.Debug($"Retrieve/Creating Kiosk User");

                    // KioskProgramEventID must have a value; .Value throws on a null one, and the
                    // server call is never made.
                    var _event = ProgramEvent.GetProgramEventByProgramEventID(aLocalUser.KioskProgramEventID.Value);
                    var _kioskProgramEventUserData_JSONString = await WebserviceHelper.GetOrCreateKioskUser(_event.MainSystemID, aLocalUser.KioskBadgeID);

                if (!string.IsNullOrEmpty(_kioskProgramEventUserData_JSONString))
                {
                    JObject _parsedData;
                    if (!Utility.TryParseJson(nameof(RetrieveOrCreateKioskEventUser), _kioskProgramEventUserData_JSONString, out _parsedData))
                    {
                        return false;
                    }

                    aLocalUser.LoginName = _parsedData.Value<string>("LoginName");
                    aLocalUser.UserName = _parsedData.Value<string>("UserName");
                    aLocalUser.Password = _parsedData.Value<string>("Password");
                    aLocalUser.EmailAddress = _parsedData.Value<string>("UserEmail");
                    // Setting MainSystemID takes this user out of the "MainSystemID IS NULL" query
                    // in PushAndSyncKioskModeGeneratedUsers, so the user is not registered twice.
                    aLocalUser.MainSystemID = _parsedData.Value<int>("UserID");
                    aLocalUser.Save();
                    }

                return true;
                });

            if (aquireLock)
            {
                ReleaseMutex();
            }

            return _syncSucceded;
        }

        /// <summary>
        /// Runs every push step under the mutex and returns true only if every step succeeded.
        /// Steps after a failed one still run, except in the kiosk chain. The finally block
        /// releases the mutex on every path, including the early return for a WebException.
        /// </summary>
        public static async Task<bool> PushAllDoSyncData()
        {
            var _allDoSyncDataPushed = false;
            await AcquireMutex(nameof(PushAllDoSyncData));

            AppLogger.Info("Starting to push all data to the server.");
            try
            {
                // Starts as true so that the kiosk step cannot fail the result in other
                // application modes.
                var _kioskLocalGeneratedDataPushed = true;
                if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                {
                    // The && stops the chain: if pushing kiosk-generated users fails, the exam
                    // sync and activity pushes are not called.
                    _kioskLocalGeneratedDataPushed = ((await PushAndSyncKioskModeGeneratedUsers()) && (await PushLocalGeneratedUserExamSyncData()) && (await PushLocalGeneratedUserActivityData()));
                }
            
                var _evaluationResponsePushed = await PushAndDeleteSubmittedEvaluationResponses();
                var _userExamAndUserQuestionPushed = await PushUserExamUserQuestionData();
                var _userExamQuizPushed = await PushUserExamQuizAndQuestionData();
                var _userScormPushed = await PushUserSCORMData();
                var _userAssignmentPushed = await PushUserAssignmentData();
                var _activityAssetViewHistoryPushed = await PushActivityAssetViewHistoryData();
                var _userLearningActivityPushed = await PushUserLearningActivityData();
                var _userActivityCatalogPushed = await PushUserActivityCatalogData();

                // Example: if only PushUserSCORMData returns false, the whole result is false, yet
                // the other eight steps have still run.
                _allDoSyncDataPushed = _kioskLocalGeneratedDataPushed
                                         && _evaluationResponsePushed
                                         && _userExamAndUserQuestionPushed
                                         && _userExamQuizPushed
                                         && _userScormPushed
                                         && _userAssignmentPushed
                                         && _activityAssetViewHistoryPushed
                                         && _userLearningActivityPushed
                                         && _userActivityCatalogPushed;

                if(_allDoSyncDataPushed)
                {
                    AppLogger.Info("Successfully pushed all data to the server.");
                }
                else
                {
                    AppLogger.Warn("Failed to push all data to the server.");
                }
                
            }
            catch (WebException ex)
            {
                AppLogger.Warn(ex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions are only logged and the method falls through. An exception
                // thrown by any step happens before the assignment above, so the method returns
                // false.
                AppLogger.Error("Unexpected error when doing push of all do sync data: " + ex.ToString());
            }
            finally
            {
                ReleaseMutex();
            }

            return _allDoSyncDataPushed;
        }

        /// <summary>
        /// Submits evaluation responses that have no server ID, grouped by the submitted user exam
        /// or completed user activity they belong to. Each group's rows are deleted locally once
        /// its submit call returns.
        /// </summary>
        private static async Task<bool> PushAndDeleteSubmittedEvaluationResponses()
        {
            var _syncSucceded = await WrapSyncTryCatch(nameof(PushAndDeleteSubmittedEvaluationResponses)
                , async () =>
            {
                // The joins pick submitted user exams that already have a server ID and at least
                // one unsent response to one of their exam's evaluation questions. DISTINCT keeps
                // one row per user exam even when it has many responses.
                var _userExamToSubmitList = UserExam.GetUserExamsBySQL(@"SELECT DISTINCT tblUserExam.* FROM tblUserExam INNER JOIN tblEvaluationQuestion
                ON tblUserExam.fkExamID = tblEvaluationQuestion.fkExamID INNER JOIN tblEvaluationResponse
                ON tblUserExam.fkUserID = tblEvaluationResponse.fkUserID AND tblEvaluationQuestion.pkEvaluationQuestionID = tblEvaluationResponse.fkEvaluationQuestionID
                WHERE tblEvaluationResponse.MainSystemID IS NULL AND tblUserExam.IsSubmitted=1 AND tblUserExam.MainSystemID IS NOT NULL");

                // Same selection for user activities, with completed activities and the learning
                // activity's evaluation questions in place of exams.
                var _evalToSubmitUserActivityList = UserLearningActivity.GetUserLearningActivitysBySQL(@"SELECT DISTINCT tblUserLearningActivity.* FROM tblUserLearningActivity INNER JOIN tblEvaluationQuestion
                ON tblUserLearningActivity.fkLearningActivityID = tblEvaluationQuestion.fkLearningActivityID INNER JOIN tblEvaluationResponse
                ON tblUserLearningActivity.fkUserID = tblEvaluationResponse.fkUserID AND tblEvaluationQuestion.pkEvaluationQuestionID = tblEvaluationResponse.fkEvaluationQuestionID
                WHERE tblEvaluationResponse.MainSystemID IS NULL AND tblUserLearningActivity.IsActivityCompleted=1 AND tblUserLearningActivity.MainSystemID IS NOT NULL");
                                            
                // When neither list has rows, returns true before any further lookups are loaded.
                if (_userExamToSubmitList.Count == 0 && _evalToSubmitUserActivityList.Count == 0)
                {
                    return true;
                }

                var _evalQuestIdToMainSystemIdMap = EvaluationQuestion.GetEvaluationQuestionIDToMainSystemIDMap();
                var _evalAnsOptionIdToMainSystemIdMap = EvaluationAnswerOption.GetEvaluationAnswerOptionIDToMainSystemIDMap();

                var _userList = User.GetAllUsers();

                if(_userExamToSubmitList.Count > 0)
                {
                    var _examList = Exam.GetAllExams();

                    foreach (var _userExam in _userExamToSubmitList)
                    {
                        var _evalResponseList = EvaluationResponse.GetUserExamEvaluationResponses(_userExam);
                        // First throws when no exam matches. That ends the lambda before this
                        // submit, and no later rows are processed.
                        var _exam = _examList.Where(x => x.ExamID == _userExam.ExamID).First();
                        var _user = _userList.Where(x => x.UserID == _userExam.UserID).First();

                        // Passing null for the user activity selects the exam form of the
                        // submission.
                        await WebserviceHelper.SubmitEvaluationResponse(_userExam, null, _evalResponseList);

                        var _responseIDs = string.Join(",", _evalResponseList.Select(x => x.EvaluationResponseID));
                        // Example: response IDs 5, 7 and 9 give "DELETE ... IN(5,7,9)". Deleting
                        // by primary key removes exactly the rows just sent.
                        SQL.ExecuteNonQuery($"DELETE FROM tblEvaluationResponse WHERE pkEvaluationResponseID IN({_responseIDs})");
                    }
                }

                if(_evalToSubmitUserActivityList.Count > 0)
                {
                    var _activityList = LearningActivity.GetAllLearningActivitys();

                    foreach (var _userActivity in _evalToSubmitUserActivityList)
                    {
                        var _evalResponseList = EvaluationResponse.GetUserActivityEvaluationResponses(_userActivity);
                        var _activity = _activityList.Where(x => x.LearningActivityID == _userActivity.LearningActivityID).First();
                        var _user = _userList.Where(x => x.UserID == _userActivity.UserID).First();

                        // Passing null for the user exam selects the activity form of the
                        // submission.
                        await WebserviceHelper.SubmitEvaluationResponse(null, _userActivity, _evalResponseList);

                        var _responseIDs = string.Join(",", _evalResponseList.Select(x => x.EvaluationResponseID));
                        SQL.ExecuteNonQuery($"DELETE FROM tblEvaluationResponse WHERE pkEvaluationResponseID IN({_responseIDs})");
                    }
                }


                return true;
            });

            return _syncSucceded;
        }

        /// <summary>
        /// Uploads audit log rows together with the device GUID and deletes them locally only when
        /// the server reports success. DoPushDebugData set to true includes DEBUG rows; false sends
        /// every other log type. A missing application state returns false before any upload.
        /// </summary>
        public static async Task<bool> PushAppAuditLogToServer(bool DoPushDebugData)
        {
            var _syncSucceded = await WrapSyncTryCatch(nameof(PushAppAuditLogToServer)
                , async () =>
                {
                    var _currentAppState = ApplicationState.GetCurrentApplicationState();
                    if (_currentAppState == null)
                    {
                        AppLogger.Error("Application State should be created when we create the database");
                        return false;
                    }

                    List<AppLog> _appLogList = null;
                    if (DoPushDebugData)
                    {
                        _appLogList = AppLog.GetAllAppLogs();
                    }
                    else
                    {
                        _appLogList = AppLog.GetAppLogsBySQL("SELECT * FROM tblAppLog WHERE LogType!='DEBUG'");
                    }
                    // The IDs are taken before the upload, so the delete below removes only the
                    // rows that were sent, not rows logged during the upload.
                    var _appLogToPushIDList = _appLogList.Select(x => x.AppLogID).ToList<int>();

                    if (_appLogList != null && _appLogList.Count > 0)
                    {
                        var res = await WebserviceHelper.UploadAppLog(_appLogList, _currentAppState.DeviceGuid);
                        var _retVal = JsonConvert.DeserializeObject<ReturnMessage>(res);
                        if (_retVal.IsSuccessful)
                        {
                            SQL.ExecuteNonQuery($"DELETE FROM tblAppLog WHERE pkAppLogID IN({string.Join(",", _appLogToPushIDList)})");
                            return true;
                        }

                        return false;
                    }

                    // With no rows to send, the push counts as successful.
                    return true;
                });

            return _syncSucceded;
        }

        /// <summary>
        /// Sends device statistics for the logged-in user and returns the server's success flag. It
        /// returns false with no network call when there is no application state, no logged-in
        /// user, or the user has no server ID yet. Nothing is deleted locally.
        /// </summary>
        public static async Task<bool> PushDeviceStatisticToServer()
        {
            var _syncSucceded = await WrapSyncTryCatch(nameof(PushDeviceStatisticToServer)
                , async () =>
                {
                var _currentAppState = ApplicationState.GetCurrentApplicationState();
                    if (_currentAppState == null)
                    {
                    AppLogger.Error("Application State should be created when we create the database");
                        return false;
                    }

                    if (AppSession.LoggedInUser == null)
                    {
                    AppLogger.Warn("No logged in user detected ");
                        return false;
                    }

                    if(AppSession.LoggedInUser.MainSystemID.HasValue == false)
                    {
                        return false;
                    }
                    
                    var res = await WebserviceHelper.UploadDeviceStatistic(_currentAppState, AppSession.LoggedInUser);
                    var _retVal = JsonConvert.DeserializeObject<ReturnMessage>(res);
                    if (_retVal.IsSuccessful)
                    {
                        return true;
                    }

                    return false;
            });

            return _syncSucceded;
        }


        /// <summary>
        /// Synchronous: flushes the logger, uploads each file of a fresh log backup folder, then
        /// deletes the folder. The first file that fails stops the loop and returns false with the
        /// folder kept. An upload counts as done only when the server reports success.
        /// </summary>
        public static bool PushAppLogFilesToServer()
        {
            var _currentAppState = ApplicationState.GetCurrentApplicationState();
            if (_currentAppState == null)
            {
                AppLogger.Error("Application State should be created when we create the database");
                return false;
            }

            try
            {
                // Flushing first writes buffered log entries to disk so that the backup includes
                // them.
                AppLogger.FlushLogs();
                var _logBackupPath = Logger.CreateLogBackups(true);
                var fileDirectory = new DirectoryInfo(_logBackupPath);

                // When the backup folder does not exist, the method returns true with nothing
                // uploaded.
                if (fileDirectory.Exists)
                {
                    var attachments = fileDirectory.EnumerateFiles().ToList();
                    foreach (var file in attachments)
                    {
                        try
                        {
                            var fileUploadResult = "";

                            using (Stream source = file.OpenRead())
                            {
                                // Each file is sent as one byte array sized from the file's
                                // length.
                                var arr = (int)source.Length;
                                byte[] logFileBytes = new byte[arr];
                                source.Read(logFileBytes, 0, arr);

                                // .Result blocks the calling thread until the upload finishes, and
                                // exceptions from the task arrive wrapped in an
                                // AggregateException, which the catch below handles.
                                fileUploadResult = WebserviceHelper.UploadLogFile(logFileBytes, _currentAppState.DeviceGuid, file.Name).Result;
                                var _retVal = JsonConvert.DeserializeObject<ReturnMessage>(fileUploadResult);
                                // A reply that deserializes to null also counts as a failure, so
                                // the folder is kept.
                                if (_retVal == null || !_retVal.IsSuccessful)
                                {
                                    AppLogger.Warn($"App log push failed for {file.Name}: {fileUploadResult}");
                                    return false;
                                }
                            }
                        }
                        catch (TaskCanceledException e)
                        {
                            if(e.CancellationToken.IsCancellationRequested)
                            {
                                AppLogger.Info("HttpClient TaskAutoCanceled/Timeout: " + e.ToString());
                            }
                            else
                            {
                                // a real cancellation, triggered by the caller
                                AppLogger.Warn(e.ToString());
                            }
                            
                            return false;
                        }
                        catch (TimeoutException e)
                        {
                            AppLogger.Info("HttpClient TaskAutoCanceled/Timeout: " + e.ToString());
                            return false;
                        }
                        catch (System.Net.Http.HttpRequestException ex)
                        {
                            AppLogger.Warn($"App log push - {ex.ToString()}");

                            return false;
                        }
                        catch (AggregateException ex)
                        {
                            LogInnerException(nameof(PushAppLogFilesToServer), ex);
                            return false;
                        }
                        catch (Exception ex)
                        {
                            // Only failures whose message matches App Transport Security are
                            // logged as warnings; all others are logged as errors.
                            if (ex.Message.Contains("The resource could not be loaded because the App Transport Security"))
                            {
                                AppLogger.Warn($"App log push failed {ex.ToString()}");
                            }
                            else
                            {
                                AppLogger.Error("App log push failed " + ex.ToString());
                            }

                            return false;
                        }
                    }

                    // Reached only when every file uploaded successfully.
                    fileDirectory.Delete(true);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers the flush, the backup, the folder listing and the final
                // delete of the folder.
                AppLogger.Error("App log push preparation failed " + ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uploads a backup copy of the local database with the device GUID. Returns true without
        /// uploading when the database file does not exist, and false when there is no application
        /// state.
        /// </summary>
        public static async Task<bool> PushDatabaseFileToServer()
        {
            var _currentAppState = ApplicationState.GetCurrentApplicationState();
            if (_currentAppState == null)
            {
                AppLogger.Error("Application State should be created when we create the database");
                return false;
            }

            var _dbFile = new FileInfo(ConnectionString.DBPath);
            if (_dbFile.Exists)
            {
                var _syncSucceded = await WrapSyncTryCatch(nameof(PushDatabaseFileToServer)
                                                          , async () =>
                                                          {
                                                              // The backup copy is read and sent, not the live
                                                              // database file.
                                                              var _dbBackupPath = Repository.Instance.CreateDBBackup();
                                                              var db_file_bytes = File.ReadAllBytes(_dbBackupPath);
                                                              var res = await WebserviceHelper.UploadDatabaseFile(db_file_bytes, _currentAppState.DeviceGuid);
                                                              // The backup is deleted as soon as the upload call
                                                              // returns, before the reply is checked, whether or
                                                              // not the server accepted it.
                                                              File.Delete(_dbBackupPath);
                                                              // Starts from a failed message, so a reply that
                                                              // cannot be deserialized returns false.
                                                              var _retVal = new ReturnMessage(false);
                                                              try
                                                              {
                                                                  _retVal = JsonConvert.DeserializeObject<ReturnMessage>(res);
                                                              }
                                                              catch (Exception ex)
                                                              {
                                                                  AppLogger.Error("PushDatabaseFileToServer Response UploadDatabaseFile: " + res + " Error While DeserializeObject:" + ex.ToString());
                                                              }

                                                              return _retVal.IsSuccessful;
                                                          });
                return _syncSucceded;
            }

            return true;
        }

        /// <summary>
        /// Registers each local user without a server ID through RetrieveOrCreateKioskEventUser. It
        /// passes false for the lock because PushAllDoSyncData already holds the mutex. Each such
        /// user needs KioskProgramEventID set.
        /// </summary>
        private static async Task<bool> PushAndSyncKioskModeGeneratedUsers()
        {
            var _localGeneratedKioskUsers = User.GetUsersBySQL("SELECT * FROM tblUser WHERE MainSystemID IS NULL");

            foreach (var _kioskUser in _localGeneratedKioskUsers)
            {
                var _syncSucceded = await RetrieveOrCreateKioskEventUser(_kioskUser, false);

                if (!_syncSucceded)
                {
                    // Stops at the first failure. Users handled earlier keep the server IDs
                    // already saved for them, and the rest are tried on the next push.
                    return false;
                }
            }

            return true;
        }
    }

}
