/*
 * Synchronises app data with the server through several entry points: a throttled scheduled sync,
 * narrower resyncs after exam submission, exam reset, evaluation and credit submission, and a
 * login flow that fetches a user by login name and then forces a full sync. Each entry point wraps
 * its server calls in AcquireMutex and ReleaseMutex inside a try/finally, so the mutex is released
 * on every return and exception path. Multi-step syncs pass one success flag from step to step, so
 * the first step that fails skips all later ones. Failures are logged and turned into false, and
 * some are also passed to HandleSyncError, which may upload the local database and log files.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using MelviTec.BusinessModel;
using Plugin.Connectivity;

namespace MelviTec
{
    public static partial class SyncManager
    {
        /// <summary>
        /// Returns false when throttled, when the push or content sync fails, or on any exception.
        /// Otherwise it returns the success flag, which stays true when the run is skipped because
        /// the device is offline. aForceSync bypasses the minimum interval and is passed on to the
        /// content sync and the purchase-history check.
        /// </summary>
        public static async Task<bool> PerformScheduledDataSync(User aUser, bool aForceSync = false)
        {
            string _timeStarted = DateTime.UtcNow.ToString("HH:mm:ss");
            AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Starting scheduled data sync");

            Stopwatch _stopwatch = new Stopwatch();
            _stopwatch.Start();

            bool _isPushSuccessful = false;
            // Starts true so the guarded steps below run; each later step runs only while this
            // flag is still true.
            bool _isSyncSuccessful = true;

            // The push runs before the mutex is taken and only when a service token exists;
            // without a token, _isPushSuccessful stays false.
            if (!string.IsNullOrEmpty(AppSettings.ServiceAccessToken))
            {
                _isPushSuccessful = await PushAllDoSyncData();
                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Finished Pushing DoSync Data - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");
            }

            try
            {
                // Everything from here runs under the mutex, and the finally block releases it
                // even on the early returns below.
                await AcquireMutex($"{nameof(PerformScheduledDataSync)}");
                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Aqcuire mutex - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                //if force sync is true, it does not matter when the last scheduled background sync was done.  It will always perform the sync
                if (!aForceSync)
                {
                    //if the last time a sync was performed was less than 3 minutes ago, we won't do any more data syncing
                    if (AppSession.LastBackgroundSyncDate.HasValue)
                    {
                        // Throttle example: with an interval of 3 minutes and a last sync at 10:00
                        // UTC, a call at 10:02 returns false here, while a call at 10:04
                        // continues. In both cases the push above has already run.
                        if (AppSession.LastBackgroundSyncDate.Value.AddMinutes(c_minimumSyncIntervalInMinutes) > DateTime.UtcNow)
                        {
                            AppLogger.Debug($"Did not sync as last sync performed {(DateTime.UtcNow - AppSession.LastBackgroundSyncDate.Value).TotalMinutes:0.00} minutes ago");
                            return false;
                        }
                    }
                }

                // When offline, nothing below runs and the method returns the flag unchanged,
                // which is still true.
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Check and Sync client settings if needed
                    if (!AppSession.LastSystemSettingSyncDate.HasValue || AppSession.LastSystemSettingSyncDate.Value < DateTime.UtcNow.AddDays(-1))
                    {
                        // Client settings are refreshed when they have never been synced or were
                        // last synced more than a day ago, for example 25 hours ago. The timestamp
                        // advances only on success, so a failure is retried on the next run; a
                        // failure also sets the flag false, which skips the later steps.
                        _isSyncSuccessful = await SyncClientSettingData() ? true : false;
                        if (_isSyncSuccessful)
                        {
                            AppSession.LastSystemSettingSyncDate = DateTime.UtcNow;
                        }
                        AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced client settings - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");
                    }

                    // Check and Sync program event data if needed
                    if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk && !ProgramAndEventSync.Instance.IsSyncing)
                    {
                        // Skipped when ProgramAndEventSync reports it is already syncing; skipping
                        // leaves the flag unchanged instead of counting as a failure.
                        _isSyncSuccessful = _isSyncSuccessful ? await ProgramAndEventSync.Instance.PerformSync() : _isSyncSuccessful;
                    }

                    // Perform Sync if we have service token
                    if (!string.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                    {
                        // A failed push ends the run before any content is pulled.
                        // LastBackgroundSyncDate is not set on this path, so the next call is not
                        // throttled.
                        if (!_isPushSuccessful)
                        {
                            return false;
                        }

                        {
                            // A content sync failure also returns before the date is stamped. Its
                            // result is checked directly, unlike SyncMobileAppMessages below,
                            // whose result is ignored.
                            bool _isContentSyncSuccessful = await SyncActivityAndExamContentData(aForceSync);

                            AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced activity and exam data - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                            if (!_isContentSyncSuccessful)
                            {
                                return false;
                            }

                            //sync Mobile App message
                            await SyncMobileAppMessages();

                            // In event kiosk mode with a selected program event, only the event's
                            // activities, user data and modified user activity are synced, and
                            // aUser is not used. Otherwise the per-user steps run only when aUser
                            // is non-null; with a null user outside kiosk mode, the run still
                            // stamps the date and raises the completion event.
                            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk &&
                                AppSession.SelectedProgramEvent != null && AppSettings.IsEventKioskMode)
                            {
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncProgramEventActivitiesFromServer() : _isSyncSuccessful;
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncKioskEventUserData(AppSession.SelectedProgramEvent) : _isSyncSuccessful;
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncKioskModeModifiedUserActivity(AppSession.SelectedProgramEvent) : _isSyncSuccessful;
                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced kiosk data - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");
                            }
                            else if (aUser != null)
                            {
                                // Purchase history is refreshed when flagged or forced, and the
                                // flag is cleared only on success so it is retried later. A
                                // failure sets the success flag false, which makes every following
                                // step skip.
                                if (AppSession.DoUpdateUserPurchaseHistory || aForceSync)
                                {
                                    //update other user's purchase history
                                    if (await ServerUpdateUserPurchaseHistory(aUser))
                                    {
                                        AppSession.DoUpdateUserPurchaseHistory = false;
                                    }
                                    else
                                    {
                                        _isSyncSuccessful = false;
                                    }
                                    AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] updated purchase history - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");
                                }

                                // Each step from here depends on the one before: if
                                // SyncLocalDataServerIntegrity returns false, the catalog,
                                // progress, exam and question steps are all skipped and the method
                                // returns false.
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncLocalDataServerIntegrity() : _isSyncSuccessful;
                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] synced local data integrity - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                                //sync all of the online catalog data
                                if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                                {
                                    // In kiosk mode without an event kiosk, catalog data comes
                                    // from program event activities plus the user's learning
                                    // activity data. In other modes it comes from the catalog and
                                    // access sync.
                                    _isSyncSuccessful = _isSyncSuccessful ? await SyncProgramEventActivitiesFromServer() : _isSyncSuccessful;
                                    _isSyncSuccessful = _isSyncSuccessful ? await SyncUserLearningActivityDataFromServer(aUser) : _isSyncSuccessful;
                                }
                                else
                                {
                                    _isSyncSuccessful = _isSyncSuccessful ? await SyncUserLearningActivityCatalogAndAccessFromServer(aUser) : _isSyncSuccessful;
                                }

                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced learning activity catalog/access - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                                // Sync user learning activity summary data first to obtain the status of each learning activity that user is taking/completed
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncCompleteUserLearningActivityProgressData(aUser) : _isSyncSuccessful;
                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced User Activity Progress data - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                                // Exam data comes first, then question-and-answer data with true
                                // as the second argument, then exam quiz and question data. The
                                // post-submission and post-reset syncs pass false for that
                                // argument instead.
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncUserExamDataFromServer(aUser) : _isSyncSuccessful;
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncUserQuestionAndAnswerFromServer(aUser, true) : _isSyncSuccessful;
                                _isSyncSuccessful = _isSyncSuccessful ? await SyncUserExamQuizAndQuestionFromServer(aUser) : _isSyncSuccessful;
                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Synced user exam/progress/user quiz data - {_stopwatch.Elapsed.TotalSeconds:0.00} s elapsed");

                                // Logged whenever the user branch finishes, even when a step
                                // failed and the flag is false.
                                AppLogger.Debug($"[PerformScheduledDataSync - {_timeStarted}] Scheduled data sync successful");
                            }

                            // Reached once the push and content sync succeed, whatever the later
                            // steps returned, so a partial failure still restarts the throttle
                            // interval.
                            AppSession.LastBackgroundSyncDate = DateTime.UtcNow;

                            // Subscribers receive a null sender because the method is static; the
                            // event fires even when the success flag is false.
                            if (ScheduledDataSyncCompleted != null)
                            {
                                ScheduledDataSyncCompleted.Invoke(null, EventArgs.Empty);
                            }
                        }
                    }
                    else
                    {
                        AppLogger.Debug("Did not perform sync as there is no service token");
                    }
                }
                else
                {
                    AppLogger.Debug("Did not perform sync as there is no internet connection");
                }

                return _isSyncSuccessful;
            }
            catch (Exception e)
            {
                // Any exception inside the mutex section is logged, passed to HandleSyncError for
                // diagnostic uploads, and turned into false. The finally block releases the mutex
                // after HandleSyncError completes.
                AppLogger.Error(e.ToString());
                await HandleSyncError();
                return false;
            }
            finally
            {
                _stopwatch.Stop();
                ReleaseMutex();

                AppLogger.Debug("Ending scheduled data sync");
            }
        }

        /// <summary>
        /// Resyncs exam data, then question-and-answer data, then catalog and access data, stopping
        /// at the first false. There is no catch, so an exception reaches the caller after the
        /// mutex is released.
        /// </summary>
        public static async Task<bool> PerformPostUserExamSubmissionSync(User aUser)
        {
            bool _isSuccessful = true;

            try
            {
                await AcquireMutex($"{nameof(PerformPostUserExamSubmissionSync)}");

                //Re-sync the exam as the submitting will cause the eval flag to be marked properly
                _isSuccessful = _isSuccessful ? await SyncUserExamDataFromServer(aUser) : _isSuccessful;

                _isSuccessful = _isSuccessful ? await SyncUserQuestionAndAnswerFromServer(aUser, false) : _isSuccessful;
                _isSuccessful = _isSuccessful ? await SyncUserLearningActivityCatalogAndAccessFromServer(aUser) : _isSuccessful;
            }
            finally
            {
                ReleaseMutex();
            }

            return _isSuccessful;
        }

        /// <summary>
        /// Same sequence as the post-submission sync, without the catalog and access step;
        /// exceptions also propagate to the caller.
        /// </summary>
        public static async Task<bool> PerformPostUserExamResetSync(User aUser)
        {
            bool _isSuccessful = true;

            try
            {
                await AcquireMutex($"{nameof(PerformPostUserExamResetSync)}");

                _isSuccessful = _isSuccessful ? await SyncUserExamDataFromServer(aUser) : _isSuccessful;
                _isSuccessful = _isSuccessful ? await SyncUserQuestionAndAnswerFromServer(aUser, false) : _isSuccessful;
            }
            finally
            {
                ReleaseMutex();
            }

            return _isSuccessful;
        }

        /// <summary>
        /// Both overloads use the same mutex name, because nameof yields only the method name. Each
        /// returns the server call's result and lets exceptions propagate after the mutex is
        /// released.
        /// </summary>
        public static async Task<bool> PerformPostEvalSubmissionSync(LearningActivity aLearningActivity, User aUser)
        {
            try
            {
                await AcquireMutex($"{nameof(PerformPostEvalSubmissionSync)}");
                return await SyncUserEvaluationResponseFromServer(aLearningActivity, aUser);
            }
            finally
            {
                ReleaseMutex();
            }
        }

        public static async Task<bool> PerformPostEvalSubmissionSync(Exam aExam, User aUser)
        {
            try
            {
                await AcquireMutex($"{nameof(PerformPostEvalSubmissionSync)}");
                return await SyncUserEvaluationResponseFromServer(aExam, aUser);
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// After a credit submission, only the catalog and access data are pulled again.
        /// </summary>
        public static async Task<bool> PerformPostCreditSubmissionSync(User aUser)
        {
            try
            {
                await AcquireMutex($"{nameof(PerformPostCreditSubmissionSync)}");
                return await SyncUserLearningActivityCatalogAndAccessFromServer(aUser);
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Authenticate user by login name for system like Domain Controller or SSO
        /// </summary>
        /// <param name="aLoginName"></param>
        /// <returns></returns>
        public static async Task<bool> PerformUserLoginSync(string aLoginName)
        {
            // The async lambda returns Task<bool>, so the Func<Task<bool>> overload is chosen;
            // exceptions thrown after any await inside the lambda are therefore caught by that
            // wrapper.
            bool _isSuccessful = await WrapSyncTryCatch($"{nameof(PerformUserLoginSync)}", async () =>
            {
                // Sync the System Setting data if client setting is not cached
                if (!AppFeatures.VerifyAppFeatureData())
                {
                    // Client settings are fetched only when AppFeatures.VerifyAppFeatureData
                    // reports that cached data is not usable. On success the settings timestamp is
                    // stamped, so the scheduled sync's daily check starts counting from now.
                    var _syncSetting = await SyncClientSettingData() ? true : false;
                    if (!_syncSetting)
                    {
                        return false;
                    }
                    AppSession.LastSystemSettingSyncDate = DateTime.UtcNow;
                }
                // Sync Membership Level data from server to device.
                try
                {
                    // This finally releases the mutex before the user lookup, so it is not held
                    // when PerformScheduledDataSync below acquires it again.
                    await AcquireMutex($"{nameof(PerformUserLoginSync)}");
                    var _syncMembershipLevel = await SyncMembershipLevelDataFromServer();
                    if (!_syncMembershipLevel)
                    {
                        return false;
                    }
                }
                finally { ReleaseMutex(); }

                User _loggedInUser;
                // A lookup counts as found only when it succeeds and returns non-blank text.
                // Otherwise a failed-login warning is written to the audit log and false is
                // returned.
                var _retrieveResult = await GetUserByLoginName(aLoginName);
                var _loginResult = false;

                // In case of system failure or  user not found.
                if (_retrieveResult.IsSuccessful && !string.IsNullOrWhiteSpace(_retrieveResult.ReturnValue) && !string.IsNullOrEmpty(_retrieveResult.ReturnValue))
                {
                    // Unparseable JSON returns false without writing an audit entry.
                    if (!Utility.TryParseJson(functionIdentifier: nameof(PerformUserLoginSync), unparsedJson: _retrieveResult.ReturnValue, json: out JObject _userJson))
                    {
                        return false;
                    }

                    _loggedInUser = User.GetUserByMainSystemID(_userJson.Value<int>("UserID"));

                    // Create the audit string
                    var _auditString = string.Empty;
                    // Whether the user already existed locally is captured before ProcessUserData
                    // reassigns _loggedInUser, so the audit text can tell first-time logins from
                    // returning ones. Audit times use local time, unlike the UTC sync timestamps.
                    var _createUserLogin = _loggedInUser == null;

                    _loggedInUser = ProcessUserData(_userJson);

                    AppSession.LoggedInUser = _loggedInUser;
                    if (_createUserLogin)
                    {
                        _auditString = $"User {_loggedInUser.UserName} logged in for the first time at {DateTime.Now.ToString()}.";
                    }
                    else
                    {
                        _auditString = $"User {_loggedInUser.UserName} logged back in at {DateTime.Now.ToString()}.";
                    }

                    //record device information it the server
                    AppLogger.Info(_auditString);
                    AppAuditHelper.Info(_auditString);
                    // The device statistics push must succeed before the forced sync; if it fails,
                    // false is returned and no sync runs.
                    var _pushInfoSuccessful = await PushDeviceStatisticToServer();

                    if (!_pushInfoSuccessful)
                        return false;

                    AppLogger.Info("The device does not have any exam downloaded.  We will proceed to download all the exams from the server.");
                    // Forcing the sync bypasses the minimum interval, and the login result is
                    // whatever the scheduled sync returns.
                    _loginResult = await PerformScheduledDataSync(_loggedInUser, true);
                }
                else
                {
                    // update audit string here
                    AppAuditHelper.Warn("User {0} failed to login", aLoginName);
                    return false;
                }

                return _loginResult;
            });

            return _isSuccessful;
        }

        #region Things to do after sync error
        /// <summary>
        /// Uploads the local database at most once per 24 hours; for example, a last upload 20
        /// hours ago is skipped. The upload time is saved only on success, so a failed upload is
        /// retried on the next error. Exceptions here are logged and swallowed, so error handling
        /// never throws into its caller.
        /// </summary>
        private static async Task HandleSyncError()
        {
            try
            {
                var _currentState = ApplicationState.GetCurrentApplicationState();

                if (!_currentState.LastDatabaseUploadDateTime.HasValue || _currentState.LastDatabaseUploadDateTime.Value.AddDays(1) < DateTime.UtcNow)
                {
                    if (await PushDatabaseFileToServer())
                    {
                        _currentState.LastDatabaseUploadDateTime = DateTime.UtcNow;
                        _currentState.Save();
                    }
                }

                // Log files are pushed on every call, whether or not the database was uploaded.
                PushAppLogFilesToServer();
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
            }
        }
        #endregion

        #region TryCatchWrapper
        /// <summary>
        /// Runs a synchronous delegate, logs each failure type at its own level, and returns false
        /// for all of them. Only unrecognised generic exceptions also trigger HandleSyncError.
        /// TaskCanceledException derives from OperationCanceledException, so C# requires its catch
        /// to come first.
        /// </summary>
        private static async Task<bool> WrapSyncTryCatch(string functionIdentifier, Func<bool> functionToExecute)
        {
            try
            {
                return functionToExecute.Invoke();
            }
            catch(HttpClientExtension.HttpStatusCodeException aException)
            {
                // HTTP status failures go to HandleWebException along with the identifier.
                HandleWebException(aException, functionIdentifier);
                return false;
            }
            catch (WebException aWebException)
            {
                AppLogger.Warn($"{functionIdentifier} - {aWebException.ToString()}");
                return false;
            }
            catch (TaskCanceledException aCancelException)
            {
                var _requestToken = aCancelException.CancellationToken;

                // If the exception's token had cancellation requested, it is logged at Info as a
                // timeout; otherwise it is logged as a warning.
                if (aCancelException.CancellationToken.IsCancellationRequested)
                {
                    //likely a auto canceled request timeout.
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aCancelException.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {aCancelException.ToString()}");
                }
                return false;
            }
            catch (TimeoutException aTimeOutException)
            {
                AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aTimeOutException.ToString()}");
                return false;
            }
            //there are 2 Http Exception, one is weridly unportable
            catch (HttpRequestException aRequestException)
            {
                AppLogger.Warn($"{functionIdentifier} - {aRequestException.ToString()}");
                return false;
            }
            catch (AggregateException aAggregateException)
            {
                // An AggregateException is not unwrapped, so its inner exceptions go to
                // LogInnerException instead of the specific handlers above.
                LogInnerException(functionIdentifier, aAggregateException);
                return false;
            }
            catch (OperationCanceledException aOperationCancelException)
            {
                var _requestToken = aOperationCancelException.CancellationToken;

                if (aOperationCancelException.CancellationToken.IsCancellationRequested)
                {
                    //likely a auto canceled request timeout.
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aOperationCancelException.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {aOperationCancelException.ToString()}");
                }
                return false;
            }
            catch (Exception aGenericException)
            {
                // Two known failures only produce warnings. An App Transport Security rejection is
                // matched in Message, and an expired token is matched in ToString, which also
                // covers text from inner exceptions. Neither triggers the diagnostic uploads.
                if (aGenericException.Message.Contains("The resource could not be loaded because the App Transport Security"))
                {
                    AppLogger.Warn($"{functionIdentifier} - {aGenericException.ToString()}");
                }
                else if (aGenericException.ToString().Contains("Access Token might be expired"))
                {
                    AppLogger.Warn($"{functionIdentifier} - Token Expired {aGenericException.ToString()}");
                }
                else
                {
                    AppLogger.Error($"{functionIdentifier} failed with error {aGenericException.ToString()}");
                    await HandleSyncError();
                }

                return false;
            }
        }
        /// <summary>
        /// Asynchronous twin of the wrapper above with the same handling. Awaiting the delegate's
        /// task inside the try is what lets exceptions from its awaited server calls reach these
        /// catch blocks.
        /// </summary>
        private static async Task<bool> WrapSyncTryCatch(string functionIdentifier, Func<Task<bool>> functionToExecute)
        {
            try
            {
                return await functionToExecute.Invoke();
            }
            catch (HttpClientExtension.HttpStatusCodeException aException)
            {
                HandleWebException(aException, functionIdentifier);
                return false;
            }
            catch (WebException aWebException)
            {
                AppLogger.Warn($"{functionIdentifier} - {aWebException.ToString()}");
                return false;
            }
            catch (TaskCanceledException aCancelException)
            {
                var _requestToken = aCancelException.CancellationToken;

                if (aCancelException.CancellationToken.IsCancellationRequested)
                {
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aCancelException.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {aCancelException.ToString()}");
                }
                return false;
            }
            catch(TimeoutException aTimeOutException)
            {
                AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aTimeOutException.ToString()}");
                return false;
            }
            //there are 2 Http Exception, one is weridly unportable
            catch (HttpRequestException aRequestException)
            {
                AppLogger.Warn($"{functionIdentifier} - {aRequestException.ToString()}");
                return false;
            }
            catch(AggregateException aAggregateException)
            {
                LogInnerException(functionIdentifier, aAggregateException);
                return false;
            }
            catch(OperationCanceledException aOperationCancelException)
            {
                var _requestToken = aOperationCancelException.CancellationToken;
            
                if (aOperationCancelException.CancellationToken.IsCancellationRequested)
                {
                    //likely a auto canceled request timeout.
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {aOperationCancelException.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {aOperationCancelException.ToString()}");
                }
                return false;
            }
            catch (Exception aGenericException)
            {
                if (aGenericException.Message.Contains("The resource could not be loaded because the App Transport Security"))
                {
                    AppLogger.Warn($"{functionIdentifier} - {aGenericException.ToString()}");
                }
                else if (aGenericException.ToString().Contains("Access Token might be expired"))
                {
                    AppLogger.Warn($"{functionIdentifier} - Token Expired {aGenericException.ToString()}");
                }
                else
                {
                    AppLogger.Error($"{functionIdentifier} failed with error {aGenericException.ToString()}");
                    await HandleSyncError();
                }

                return false;
            }
        }
        #endregion TryCatchWrapper
    }
}
