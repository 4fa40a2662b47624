/*
 * Runs the app's lifecycle through one lazily created instance. At launch it picks a language,
 * fixes the thread culture to en-US, prepares or upgrades the local database, restores a persisted
 * login, and returns the screen to open. Foreground and background transitions drive a chain of
 * syncs: a one-shot five-minute timer re-arms itself after each run while AppIsBackgrounded is
 * false, and it is stopped when the app enters the background. Failed upgrades and resets recreate
 * the database, clear assets and tokens, and run setup again with the same device GUID. UI actions
 * go through PlatformAppDelegate, which the sync, launch and crash paths call without a null
 * check.
 */
namespace MelviTec
{
    using BusinessModel;
    using Constant;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Plugin.Connectivity;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Timers = System.Timers;


    public class AppDelegateBase
    {
        #region Common Interface Field

        private static AppDelegateBase m_instance;
        /// <summary>
        /// Created on first access. Every later access returns that same instance, so the timer,
        /// the upgrade-check time and the background flag are shared by all callers.
        /// </summary>
        public static AppDelegateBase Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new AppDelegateBase();
                }

                return m_instance;
            }

        }
        /// <summary>
        /// Must be assigned before launch, sync or exception reporting run, because those paths
        /// call its toast, dialog, reload and battery methods directly.
        /// </summary>
        public IPlatformAppDelegateBase PlatformAppDelegate { get; set; }

        /// <summary>
        /// UTC time the upgrade check last ran to its end. It is null until then, so the first
        /// background sync always runs the check. An early return for an unsupported version leaves
        /// it unchanged, and the next sync checks again.
        /// </summary>
        private DateTime? m_lastUpgradeCheck;
        /// <summary>
        /// The single interval timer. ScheduleNextRun replaces it, and HandleAppEnteringBackground
        /// stops it and sets it to null.
        /// </summary>
        private Timers.Timer m_syncTimer;

        // this variable used to check whether the OMA is currently in foreground or background
        // if it is active, some process need to wait
        // if OMA currently in background, all pending task must be terminated
        public bool AppIsBackgrounded = false;

        private AppDelegateBase()
        {
            // Applies to JsonConvert calls that use default settings, such as the ReturnMessage
            // deserialization in BackupDBAndResetApp. Strings that look like dates stay strings
            // instead of becoming DateTime values.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings() { DateParseHandling = DateParseHandling.None };
        }

        #endregion

        #region Custom App Delegate method

        /// <summary>
        /// Starts a sync on a worker task and returns at once, so no caller waits for it. The
        /// system-setting sync date is read before the task starts, which lets the task see whether
        /// the sync changed it.
        /// </summary>
        private void SyncDataInBackground()
        {
            AppLogger.Debug("Running background sync");

            //Only perform new settings upgrade if app switches to foreground after syncing
            DateTime? _lastSystemSettingSyncDate = AppSession.LastSystemSettingSyncDate;

            // Everything inside shares one try, so a throwing sync skips the upgrade check, the
            // home reload and the timer re-arm. After that, the interval loop only restarts on the
            // next call to this method.
            Task.Run(async () =>
            {
                try
                {
                    //Small delay to give the app time to respond to user initial events
                    await Task.Delay(500);

                    await SyncManager.PerformScheduledDataSync(AppSession.LoggedInUser);

                    // Runs the upgrade check when it never ran, when more than one day has passed
                    // since it last finished, or when this sync changed the system-setting sync
                    // date. Example: a check that finished at 09:00 UTC reruns on the first sync
                    // after 09:00 UTC the next day.
                    if (m_lastUpgradeCheck == null || m_lastUpgradeCheck.Value.AddDays(1) < DateTime.UtcNow || _lastSystemSettingSyncDate != AppSession.LastSystemSettingSyncDate)
                    {
                        CheckAndDisplayUpgradeNotification();
                    }

                    PlatformAppDelegate.ReloadHomePage();

                    //Add new schedule only if its current foreground
                    if (!AppIsBackgrounded)
                    {
                        // The flag is read only after the sync ends. If the app went to the
                        // background during the sync, no new timer is created, matching the stop
                        // done in HandleAppEnteringBackground.
                        ScheduleNextRun();
                    }
                }
                catch (Exception CEx)
                {
                    Utility.WriteToConsole(CEx.ToString());
                }
            });
        }

        //This is done to ensure that any changes to the schedule while a sync is in progress is acknowledged after sync is complete
        //If the next run is scheduled before sync takes place, any changes will only take effect after the existing threaded timer has completed (which may be the default 5 minutes)
        private void ScheduleNextRun()
        {
            //Stops existing timer (if any) before creating a new one
            if ((m_syncTimer != null) &&
                    m_syncTimer.Enabled)
            {
                // A timer that has already fired reports Enabled as false, because AutoReset is
                // off. In that case the old instance is simply replaced, without calling Stop.
                m_syncTimer.Stop();
                m_syncTimer = null;
            }

            m_syncTimer = new Timers.Timer(TimeSpan.FromMinutes(5).TotalMilliseconds);
            // The timer fires once. The handler calls ScheduleNextRun again after its work, so
            // each five-minute wait counts from the end of the previous interval sync, not from
            // its start.
            m_syncTimer.AutoReset = false;
            m_syncTimer.Elapsed += (sender, e) =>
            {
                // The Elapsed handler only starts a task and returns. The connectivity check, the
                // pushes and the re-arm all happen on that task.
                Task.Run(async () =>
                {
                    // An interval sync needs both a live connection and a non-empty access token.
                    // The else branches only log which one was missing, and they check the token
                    // first.
                    if (CrossConnectivity.Current.IsConnected &&
                            !String.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                    {
                        AppLogger.Debug("* Performing interval sync *");

                        try
                        {
                            // Pushes pending local changes every tick. Its result decides whether
                            // the kiosk event sync below may run.
                            bool _successDataSync = await SyncManager.PushAllDoSyncData();
                            // Parsed on every tick, even outside kiosk mode. A non-numeric setting
                            // throws into the catch below, so that tick's kiosk sync is skipped,
                            // but the re-arm further down still runs.
                            int _dataSyncIntervalInSeconds = int.Parse(BusinessModel.ClientSetting.KioskModeMobileSyncInterval.SettingValue);
                            if (_successDataSync && 
                                    AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk && 
                                    AppSession.SelectedProgramEvent != null && 
                                    AppSettings.IsEventKioskMode)
                            {
                                // Event data syncs at most once per configured interval. Example:
                                // with an interval of 600 and a last sync at 10:00:00 UTC, a tick
                                // at 10:05 skips it, and the first tick at or after 10:10:00 runs
                                // it.
                                if (!AppSession.LastEventKioskDataSyncDate.HasValue ||
                                        AppSession.LastEventKioskDataSyncDate.Value.AddSeconds(_dataSyncIntervalInSeconds) <= DateTime.UtcNow)
                                {
                                    await SyncManager.PerformProgramEventKioskDataSync(AppSession.SelectedProgramEvent);
                                }
                            }
                        }
                        catch (Exception CEx)
                        {
                            // Errors are logged and swallowed here. The re-arm below sits outside
                            // this try, so a failed tick does not end the interval loop.
                            AppLogger.Error(CEx.ToString());
                        }

                        AppLogger.Debug("Finished interval sync");
                    }
                    else if (String.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                    {
                        AppLogger.Debug("Did not perform sync as there is no access token");
                    }
                    else
                    {
                        AppLogger.Debug("Did not perform sync as there is no internet connection");
                    }

                    // Re-armed whatever the connectivity or token state while in the foreground,
                    // so the interval loop keeps going until the app enters the background.
                    if (!AppIsBackgrounded)
                    {
                        ScheduleNextRun();
                    }
                });
            };

            m_syncTimer.Start();

        }

        /// <summary>
        /// Compares the installed version with two server settings. The last supported version
        /// blocks the app with the unsupported view, and the latest version only offers an upgrade
        /// dialog. A missing setting skips its step, and CheckOlderVersion returning false is what
        /// triggers each view.
        /// </summary>
        private void CheckAndDisplayUpgradeNotification()
        {
            ApplicationState _currentState = ApplicationState.GetCurrentApplicationState();
            DatabaseMigration _dbMigration = new DatabaseMigration();
            //Check if app update available
            BusinessModel.ClientSetting _obsoleteUpgradeSetting = BusinessModel.ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.PlatformLastSupportedAppVersion);

            if (_obsoleteUpgradeSetting != null)
            {
                // When the version strings match, CheckOlderVersion is not called at all.
                if (_currentState.AppVersion != _obsoleteUpgradeSetting.SettingValue)
                {
                    bool result = _dbMigration.CheckOlderVersion(_obsoleteUpgradeSetting.SettingValue);
                    if (!result)
                    {
                        PlatformAppDelegate.OpenUnsupportedVersionView();
                        // Returning here skips the latest-version prompt and leaves
                        // m_lastUpgradeCheck unset, so the next background sync repeats the check.
                        return;
                    }
                }
            }

            BusinessModel.ClientSetting _normalUpgradeSetting = BusinessModel.ClientSetting.GetClientSettingBySettingCode((int)Constant.ClientSetting.ClientSettingCode.PlatformLatestAppVersion);
            if (_normalUpgradeSetting != null)
            {
                if (_currentState.AppVersion != _normalUpgradeSetting.SettingValue)
                {
                    bool result = _dbMigration.CheckOlderVersion(_normalUpgradeSetting.SettingValue);
                    if (!result)
                    {
                        PlatformAppDelegate.ShowUpgradeAvailableDialog();
                    }
                }
            }

            m_lastUpgradeCheck = DateTime.UtcNow;
        }

        /// <summary>
        /// Sets the background flag before anything else, so a sync that finishes meanwhile does
        /// not re-arm the timer. It then stops the timer and pushes or flushes logs, depending on
        /// connectivity.
        /// </summary>
        public async Task HandleAppEnteringBackground()
        {
            AppIsBackgrounded = true;

            AppAuditHelper.Info("App Entering into background");

            AppLogger.Debug("Entering into background.");

            if ((m_syncTimer != null) &&
                    m_syncTimer.Enabled)
            {
                m_syncTimer.Stop();
                m_syncTimer = null;
            }

            if (CrossConnectivity.Current.IsConnected)
            {
                // Awaited, so the returned task completes only after the data push, the audit-log
                // push, the flushes and the log-file push have run. An exception inside propagates
                // to the awaiting caller.
                await Task.Run(async () =>
                {
                    await SyncManager.PushAllDoSyncData();

                    await SyncManager.PushAppAuditLogToServer(false);
                    AppAuditHelper.FlushLogs();
                    AppLogger.FlushLogs();

                    string _errorLoggerFilePath = Logger.ErrorFilePath;
                    // Log files are pushed only when the error log file exists at the path Logger
                    // reports.
                    if (File.Exists(_errorLoggerFilePath))
                    {
                        SyncManager.PushAppLogFilesToServer();
                    }

                    AppLogger.Debug("Background push successful");
                });
            }
            else
            {
                // Offline, the logs are still flushed to local storage, but nothing is pushed.
                AppAuditHelper.FlushLogs();
                AppLogger.FlushLogs();
            }
        }

        /// <summary>
        /// Starts the background sync before clearing AppIsBackgrounded. The sync first waits 500
        /// ms and reads the flag only after it finishes, to decide whether to restart the interval
        /// timer.
        /// </summary>
        public void HandleAppEnteringForeground()
        {
            AppAuditHelper.Info("App Entering into foreground");

            SyncDataInBackground();

            AppIsBackgrounded = false;

            AppLogger.Debug("Coming back into the foreground.");

            AppLogger.FlushLogs();

            if (CrossConnectivity.Current.IsConnected)
            {
                AppLogger.Debug("Service is reachable, trying the resume and restart failed exam download");
                // Online learning modes resume and restart activity downloads. Every other mode
                // resumes and restarts exam downloads instead.
                if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearning || 
                        AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                {
                    UserActivityDownloadManager.ResumePendingDownloadTask();
                    UserActivityDownloadManager.RestartFailedActivityDownload();
                }
                else
                {
                    UserExamDownloadManager.ResumePendingDownloadTask();
                    UserExamDownloadManager.RestartFailedExamDownload();
                }
            }
            else
            {
                AppLogger.Debug("Service is not reachable");
            }
        }

        /// <summary>
        /// Runs at launch and returns the first screen. The order of steps matters: language and
        /// culture are set, AppSettings defaults are reset, and the database is prepared before the
        /// feature, login and event lookups that read it. With a restored user and a connection,
        /// the account sync keeps running on a worker task after this method has returned.
        /// </summary>
        public StartScreenType PerformApplicationStartSetup()
        {
            // A null or non-positive count restarts at 1; otherwise it grows by one. Example: a
            // stored 0 becomes 1, and a stored 4 becomes 5.
            if ((AppSettings.AppLaunchCount == null) ||
                    AppSettings.AppLaunchCount <= 0)
            {
                AppSettings.AppLaunchCount = 1;
            }
            else
            {
                AppSettings.AppLaunchCount = AppSettings.AppLaunchCount + 1;
            }

            // The language falls back in steps: English, then the first configured language, then
            // the saved language code if it matches an available language. A saved code with no
            // match keeps the earlier choice.
            LanguageManager.Language _firstLaunchLanguage = LanguageManager.Language.English;
            if (AppConfig.AvailableLanguages.Count > 0)
            {
                _firstLaunchLanguage = AppConfig.AvailableLanguages[0];
            }
            if (!String.IsNullOrEmpty(AppSettings.SelectedLanguage))
            {
                var _selectedLanguage = LanguageManager.Instance.AvailableLanguages.Where(x => x.LanguageCode == AppSettings.SelectedLanguage).FirstOrDefault();
                if (_selectedLanguage != null)
                {
                    _firstLaunchLanguage = _selectedLanguage.Language;
                }
            }
            LanguageManager.Instance.SetLanguage(_firstLaunchLanguage);

            StreamAssetManager.CleanupOldStreamAsset();

            StartScreenType _startScreen = StartScreenType.LoginScreen;

            // setup customized local language
            CultureInfo _dateFormat = CultureInfo.CreateSpecificCulture("en-US");
            // Setting the defaults as well as the current thread makes new threads and thread-pool
            // work format dates and numbers as en-US.
            CultureInfo.DefaultThreadCurrentCulture = _dateFormat;
            CultureInfo.DefaultThreadCurrentUICulture = _dateFormat;
            Thread.CurrentThread.CurrentCulture = _dateFormat;
            Thread.CurrentThread.CurrentUICulture = _dateFormat;

            // reset AppSettings
            AppSettings.SetDefaultSettingsValue();

            AppLogger.Info(AppConfig.ClientName + " MelviTec App version " + AppConfig.Version.ToString() + " launched.");

            //Call handle first time setup method
            HandleDatabaseSetup();

            //Only register for online learning modes
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearning || 
                    AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
            {
                // The activity download manager listens only in online learning modes. The exam
                // download manager below listens in every mode.
                CrossConnectivity.Current.ConnectivityChanged += UserActivityDownloadManager.HandleConnectionStateChanged;
            }

            //Add event handler hook for connectivity change event
            CrossConnectivity.Current.ConnectivityChanged += UserExamDownloadManager.HandleConnectionStateChanged;

            //Perform one-off data maintenance steps
            SyncManager.PerformDataMaintenance();
            
            User _loggedInUser = null;

            //Check current login and app feature version
            bool _appFeatureIsValid = AppFeatures.VerifyAppFeatureData();
            if (!_appFeatureIsValid)
            {
                //This happens if the app is upgraded but the app features do not correspond to the new app version - we dont want to risk having a 'version mismatch
                //Log the user out just so we can be sure that after the user logs in again the app features are synced
                AppLogger.Info("App Feature Settings on the device is not complete, logging out any logged in user so we can be sure that the setting is synced before user logs in again");
                AppSettings.LoggedInLoginName = null;
                AppSettings.IsEventKioskMode = false;
                AppSettings.StoredTokenEventMainID = null;
            }

            // A user is restored only with persistent login, a stored login name and an access
            // token. Without a token, the name is cleared, so the user counts as logged out.
            if (AppSettings.PersistentLogin &&
                    !String.IsNullOrEmpty(AppSettings.LoggedInLoginName))
            {
                if (!String.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                {
                    _loggedInUser = User.GetUserByLoginName(AppSettings.LoggedInLoginName);
                }
                else
                {
                    //Make sure the user is logged out
                    AppLogger.Info("There was a user logged in but we consider the user logged out as we dont have any service token");
                    AppSettings.LoggedInLoginName = "";
                }
            }

            // Kiosk mode stays on only when a stored event ID resolves to a local event and an
            // access token exists. Otherwise the stale event ID and the kiosk flag are cleared.
            if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
            {
                if (AppSettings.StoredTokenEventMainID != null)
                {
                    ProgramEvent _storedEvent = ProgramEvent.GetProgramEventByMainSystemID(AppSettings.StoredTokenEventMainID.Value);
                    if (_storedEvent != null)
                    {
                        AppSession.SelectedProgramEvent = _storedEvent;
                    }
                    else
                    {
                        AppSettings.StoredTokenEventMainID = null;
                        AppSettings.IsEventKioskMode = false;
                    }
                }
                else
                {
                    AppSettings.IsEventKioskMode = false;
                }

                if (String.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                {
                    AppSettings.IsEventKioskMode = false;
                }
                
                if (_loggedInUser != null)
                {
                    // In kiosk mode, a restored user also needs a selected event that is ongoing.
                    // Otherwise the user is logged out, and the no-user branch below chooses a
                    // kiosk screen.
                    if ((AppSession.SelectedProgramEvent == null) ||
                            !AppSession.SelectedProgramEvent.IsOngoingEvent)
                    {
                        AppLogger.Info("Logging the user out automatically as we dont have a selected event stored or the event has expired (or not started)");
                        AppSettings.LoggedInLoginName = "";
                        _loggedInUser = null;
                    }
                }
            }

            if (_loggedInUser != null)
            {
                //Since users can only be non-null if in persistent login, no additional check is done
                AppSession.LoggedInUser = _loggedInUser;

                AppLogger.Info("Application launched and " + AppSession.LoggedInUser.UserName + " is automatically logged in due to persistent login.");

                _startScreen = StartScreenType.CourseCatalogScreen;

                // Offline, the upgrade check runs right away on this thread, before the background
                // sync starts.
                if (CrossConnectivity.Current.IsConnected == false)
                {
                    AppLogger.Info("No internet connection detected.  Operating in offline mode.");
                    CheckAndDisplayUpgradeNotification();
                    SyncDataInBackground();
                }
                else
                {
                    AppLogger.Info("Internet connection detected, syncing account for " + _loggedInUser.UserName + ".");
                    PlatformAppDelegate.ShowToast(LanguageManager.LocalizedWord.SyncingAccount);

                    // The account sync runs on a worker task while launch continues. The toast,
                    // the home page reload and a fresh background sync report its outcome when it
                    // ends.
                    Task.Run(async () =>
                    {
                        bool _syncSuccess = true;

                        try
                        {
                            // The mutex is released whether or not the membership sync throws.
                            await SyncManager.AcquireMutex();
                            // The mutex covers only the membership-level sync. The user fetch and
                            // the pushes after it run outside it.
                            try
                            {
                                await SyncManager.SyncMembershipLevelDataFromServer();
                            }
                            finally
                            {
                                SyncManager.ReleaseMutex();
                            }

                            ReturnMessage _returnUserMessage = await SyncManager.GetUserByLoginName(_loggedInUser.LoginName);
                            // A successful reply with non-blank JSON refreshes the stored user
                            // from the server. Any other reply clears the stored login name.
                            if (_returnUserMessage.IsSuccessful == true &&
                                    !String.IsNullOrWhiteSpace(_returnUserMessage.ReturnValue))
                            {
                                JObject _userJObject = JObject.Parse(_returnUserMessage.ReturnValue);
                                int _userID = _userJObject.Value<int>("UserID");

                                _loggedInUser = SyncManager.ProcessUserData(_userJObject);

                                AppSession.LoggedInUser = _loggedInUser;


                                // The && short-circuits, so device statistics are pushed only
                                // after a successful data push. A failure of either throws, which
                                // skips the scheduled sync and shows the failure toast.
                                bool _pushSuccess = await SyncManager.PushAllDoSyncData() && await SyncManager.PushDeviceStatisticToServer();
                                if (!_pushSuccess)
                                {
                                    throw new Exception("Sync Failed");
                                }

                                await SyncManager.PerformScheduledDataSync(AppSession.LoggedInUser);
                            }
                            else
                            {
                                //The error code could be removed as the result of a de-provisioning event
                                AppLogger.Warn(String.Format("Something very odd happened. User {0} was logged in before, but the account no longer exists on the server.", AppSession.LoggedInUser.UserName));
                                AppSettings.LoggedInLoginName = null;
                                _startScreen = StartScreenType.LoginScreen;
                            }

                        }
                        catch (Exception CEx)
                        {
                            AppLogger.Error(CEx.ToString());
                            _syncSuccess = false;
                        }

                        string _toastText = _syncSuccess ? LanguageManager.LocalizedWord.SyncSuccessful : LanguageManager.LocalizedWord.SyncFailed;
                        PlatformAppDelegate.ShowToast(_toastText);

                        PlatformAppDelegate.ReloadHomePage();

                        // Starting the background sync here is what arms the interval timer on
                        // this path.
                        SyncDataInBackground();
                    });
                }
            }
            else
            {
                AppLogger.Info("Application launched without any user automatically logged");
                if (AppConfig.CurrentApplicationMode == AppConfig.ApplicationMode.OnlineLearningKiosk)
                {
                    // An ongoing selected event leads to the kiosk login. With no event, or one
                    // not ongoing, the user goes to event selection first.
                    if (AppSession.SelectedProgramEvent != null && AppSession.SelectedProgramEvent.IsOngoingEvent)
                    {
                        _startScreen = StartScreenType.KioskLoginScreen;
                    }
                    else
                    {
                        _startScreen = StartScreenType.EventSelectorScreen;
                    }
                }
                else
                {
                    _startScreen = StartScreenType.LoginScreen;
                }

                SyncDataInBackground();

                if (CrossConnectivity.Current.IsConnected == false)
                {
                    // Online, the background sync started above runs the upgrade check, because
                    // m_lastUpgradeCheck is still null at launch.
                    CheckAndDisplayUpgradeNotification();
                }
            }

            return _startScreen;
        }

        /// <summary>
        /// Creates the application state row when none exists, then moves the database version
        /// forward until it matches AppConfig.Version. If a step fails or duplicate data is found,
        /// it recreates the database and calls itself with the same device GUID. defaultDeviceGuid
        /// is only used when no state row exists.
        /// </summary>
        public void HandleDatabaseSetup(string defaultDeviceGuid = null)
        {
            // check is it first App launched
            ApplicationState currentState = ApplicationState.GetFirstApplicationStateBySQL("select * from tblApplicationState");

            // Enum tables and predefined rows are seeded on every call, before any version check.
            EnumUtility.SeedAllEnumTable();
            DatabaseData.InsertPredefinedData();

            if (currentState == null)
            {
                currentState = new ApplicationState();
                currentState.AppVersion = AppConfig.Version;
                if (string.IsNullOrEmpty(defaultDeviceGuid))
                {
                    currentState.DeviceGuid = Guid.NewGuid().ToString();
                }
                else
                {
                    //This is possible if a default application shipped and the db is not there.  We want to preserve the conversation history for this device
                    currentState.DeviceGuid = defaultDeviceGuid;
                }
                // Uses local time a year back, while the other timestamps set here are UTC.
                currentState.LastDataSyncDateTime = DateTime.Now.AddYears(-1);
                currentState.LastDatabaseUploadDateTime = null;
                currentState.Save();

                //Exclude database file from backup to save space on iCloud
                //Try setting the skip backup attribute on iOS only.
                FileUtility.SetSkipBackupAttribute(ConnectionString.DBPath, true);

                AppSettings.AppInstallDate = DateTime.UtcNow;
                AppSettings.AppReviewNextRemindDate = DateTime.UtcNow;
                AppSettings.AppReviewHasReviewed = false;

                AppAuditHelper.Info("New application database detected with version " + currentState.AppVersion + " for device id " + currentState.DeviceGuid);
            }

            //Check if app is upgraded
            string _appVersion = AppConfig.Version;
            // For a state row created just above, this equals the app version, so no upgrade runs.
            string _dbVersion = currentState.AppVersion;
            if (_appVersion == _dbVersion)
            {
                AppLogger.Info(String.Format("Existing application with up-to-date version {0} detected.  No database setup required.", _dbVersion));
            }
            else
            {
                //set for app review
                AppSettings.AppInstallDate = DateTime.UtcNow;
                AppSettings.AppReviewNextRemindDate = DateTime.UtcNow;
                AppSettings.AppReviewHasReviewed = false;
                try
                {
                    AppAuditHelper.Info("Upgrading application from [" + _dbVersion + "] to [" + _appVersion + "] for device id " + currentState.DeviceGuid);
                    // Each UpgradeDatabase call returns the next version on the migration path, so
                    // the loop moves one step at a time. Example: database 1.2 with app 1.4 runs
                    // the 1.2 step to 1.3, then the 1.3 step to 1.4, then stops. An exception from
                    // any step lands in the catch.
                    while (_appVersion != _dbVersion)
                    {
                        AppLogger.Info(string.Format("Application current version {0} is out-of-date.  Updating Database to version {1}.",
                                                _dbVersion, _appVersion));
                        _dbVersion = UpgradeDatabase(_dbVersion);
                    }

                    // Duplicates are checked only after all steps have run. The new version is
                    // saved only when the data is clean.
                    bool isValidDatabase = ValidateAndCleanupDuplicateDatabaseData();
                    if (!isValidDatabase)
                    {
                        AppLogger.Error("Duplicate rows found while upgrading database, recreating default database");
                        RecreateDBAndClearLocalAssets();
                        // The setup runs again against the recreated database, passing the old
                        // GUID so a new state row keeps the same device identity.
                        HandleDatabaseSetup(currentState.DeviceGuid);
                        AppLogger.Info("Default Database successfully rebuilt");
                    }
                    else
                    {
                        currentState.AppVersion = _dbVersion;
                        currentState.Save();

                        AppLogger.Info(String.Format("Successfully upgraded application to version {0}.", currentState.AppVersion));
                    }

                }
                catch (Exception CEx)
                {
                    AppLogger.Error("Database upgrade error, description: " + CEx.ToString());
                    AppLogger.Error("Error in performing database upgrade, recreating default database");

                    // The operation log is flushed before the database is replaced.
                    Repository.Instance.FlushDbOperationLog();

                    RecreateDBAndClearLocalAssets();
                    HandleDatabaseSetup(currentState.DeviceGuid);
                }
            }
        }

        /// <summary>
        /// Replaces the database, deletes the whole asset folder recursively, and clears the login
        /// name, all service tokens, the stored kiosk event and app notifications. Callers follow
        /// it with HandleDatabaseSetup to seed the new database.
        /// </summary>
        private void RecreateDBAndClearLocalAssets()
        {
            Repository.RecreateDB();

            AppAuditHelper.Error("Problem encountered during upgrade process & data validation, recreated a new database");

            //Need to clear the root asset folder as well since the file asset cache is being removed
            string _assetFolderPath = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);
            // Directory.Delete throws for a missing folder, so the delete only runs when the
            // folder exists.
            if (Directory.Exists(_assetFolderPath))
            {
                Directory.Delete(_assetFolderPath, true);
            }

            AppSettings.LoggedInLoginName = "";
            AppSettings.ServiceAccessToken = "";
            AppSettings.ServiceRefreshToken = "";
            AppSettings.ServiceAccessTokenExpiryDate = null;
            AppSettings.StoredTokenEventMainID = null;

            // remove notification (in case any isThere notification) when App start fresh install
            AppNotificationManager.ClearAppNotification();
        }

        /// <summary>
        /// Deletes duplicate user-catalog rows, keeping the lowest ID for each user and activity
        /// pair. It then only counts duplicates in five other tables. Any count above zero returns
        /// false, and the caller answers that by recreating the database.
        /// </summary>
        private bool ValidateAndCleanupDuplicateDatabaseData()
        {
            //This rows methods have the potential to be deleted in the future, it is part of the database upgrade fix.
            //Delete duplicate rows from tblUserLearningActivityCatalog if found (to make sure each user - catalog pair is unique - descendant catalogs are likely to be in the official catalog as well)
            SQL.ExecuteNonQuery("DELETE FROM tblUserLearningActivityCatalog WHERE pkUserLearningActivityCatalogID IN( " +
                                    "SELECT DISTINCT tbl2.pkUserLearningActivityCatalogID FROM tblUserLearningActivityCatalog AS tbl1 INNER JOIN tblUserLearningActivityCatalog AS tbl2 " +
                                    "ON tbl1.fkUserID=tbl2.fkUserID AND tbl1.fkLearningActivityID = tbl2.fkLearningActivityID AND " +
                                    "tbl1.pkUserLearningActivityCatalogID<tbl2.pkUserLearningActivityCatalogID)");

            // The self-join pairs each row with every later row that has the same MainSystemID, so
            // the count is the number of pairs. Example: three rows sharing one ID give 3, not 2.
            int _badExamRowsCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblExam AS tbl1 INNER JOIN tblExam AS tbl2 " +
                                            "ON tbl1.MainSystemID = tbl2.MainSystemID AND tbl2.pkExamID>tbl1.pkExamID");
            // The LEFT JOIN filtered on a non-null right side keeps the same rows an inner join
            // would, so this counts pairs the same way.
            int _badUserExamRowsCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblUserExam AS tbl1 LEFT JOIN tblUserExam AS tbl2 ON tbl1.pkUserExamID < tbl2.pkUserExamID AND tbl1.MainSystemID=tbl2.MainSystemID WHERE tbl2.pkUserExamID IS NOT NULL");

            int _badActivityRowsCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblLearningActivity AS tbl1 INNER JOIN tblLearningActivity AS tbl2 " +
                                                "ON tbl1.MainSystemID = tbl2.MainSystemID AND tbl2.pkLearningActivityID>tbl1.pkLearningActivityID");
            int _badUserActivityRowsCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblUserLearningActivity AS tbl1 LEFT JOIN tblUserLearningActivity AS tbl2 ON tbl1.pkUserLearningActivityID < tbl2.pkUserLearningActivityID AND tbl1.MainSystemID=tbl2.MainSystemID WHERE tbl2.pkUserLearningActivityID IS NOT NULL");
            // Two users count as a duplicate pair when they share a MainSystemID, or when they
            // share a non-null kiosk event and the same badge ID.
            int _badUserRowsCount = SQL.ExecuteScalar<int>("SELECT COUNT(*) FROM tblUser AS tbl1 LEFT JOIN tblUser AS tbl2 ON tbl1.pkUserID < tbl2.pkUserID AND (tbl1.MainSystemID=tbl2.MainSystemID OR (tbl1.fkKioskProgramEventID IS NOT NULL AND tbl1.fkKioskProgramEventID = tbl2.fkKioskProgramEventID AND tbl1.KioskBadgeID = tbl2.KioskBadgeID)) WHERE tbl2.pkUserID IS NOT NULL");

            if (_badUserRowsCount > 0 || _badExamRowsCount > 0 || _badUserExamRowsCount > 0 || _badActivityRowsCount > 0 || _badUserActivityRowsCount > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the scripts for one version step and returns the version that step leads to. The
        /// scripts and the next version are both looked up by the current version.
        /// </summary>
        private string UpgradeDatabase(string CurrentVersion)
        {
            DatabaseMigration DM = new DatabaseMigration();

            //Exception raised if not found
            List<string> _upgradeScriptList = DM.GetUpgradeScript(CurrentVersion);
            Repository.Instance.UpgradeDB(_upgradeScriptList);

            string NewVersion = DM.GetUpgradePath(CurrentVersion);
            return NewVersion;
        }

        #endregion

        #region Exception Handling

        /// <summary>
        /// Reports the exception and blocks until the upload task ends, then rethrows it so the
        /// platform's own handling goes on.
        /// </summary>
        public void UnhandledExceptionHandler(Exception aException)
        {
            // waitSendLogFinish here to give more time for IOS to send Crash report
            SendExceptionLog(aException, true);

            throw aException;
        }

        /// <summary>
        /// Builds one message line with device model, OS, battery level and the exception. A worker
        /// task then logs it, flushes logs, uploads the message and log files, and sends the
        /// database file at most once a day. With waitSendLogFinish set, the caller blocks on that
        /// task.
        /// </summary>
        public void SendExceptionLog(Exception aException, bool waitSendLogFinish = true)
        {
            Utility.WriteToConsole("Unhandled exception ");

            List<string> errorMsgList = new List<string>();
            // Stays "Unknown" when the state lookup returns null or throws. The lookup's exception
            // is logged and swallowed.
            string deviceGuid = "Unknown";

            // All this device information may new, need check if AdditionalMessage already had similar field
            string iOSVersion = AppConfig.Version;
            string osVersion = "";
            string osName = "";
            string deviceModel = "";
            string batteryLevel = "";

            ApplicationState currentState = null;

            if (AppSession.CurrentDeviceInfo != null)
            {
                deviceModel = AppSession.CurrentDeviceInfo.DeviceModel;
                osName = AppSession.CurrentDeviceInfo.SystemName;
                osVersion = AppSession.CurrentDeviceInfo.SystemVersion;
            }

            try
            {
                currentState = ApplicationState.GetCurrentApplicationState();
                if (currentState != null)
                {
                    deviceGuid = currentState.DeviceGuid;
                }
            }
            catch (Exception CEx)
            {
                AppLogger.Debug(CEx.ToString());
            }

            batteryLevel = PlatformAppDelegate.GetBatteryLevel();

            errorMsgList.Add(String.Format("Error on device:[{0} {1} {2} battery:{3}], Error=[{4}], StackTrace=[{5}]",
                deviceModel, osName, osVersion, batteryLevel, aException.Message, aException.StackTrace));

            var uploadTask = Task.Run(async () =>
            {
                try
                {
                    AppLogger.Error(errorMsgList[0]);

                    Repository.Instance.FlushDbOperationLog();

                    AppAuditHelper.FlushLogs();
                    AppLogger.FlushLogs();

                    await WebserviceHelper.UploadErrorMessage(errorMsgList, deviceGuid);

                    SyncManager.PushAppLogFilesToServer();

                    // The database upload is limited to once per day through
                    // LastDatabaseUploadDateTime, which is saved only after a successful upload.
                    // Example: after an upload at 08:00 UTC, a crash before 08:00 UTC the next day
                    // sends no database.
                    if (currentState.LastDatabaseUploadDateTime == null || currentState.LastDatabaseUploadDateTime.Value.AddDays(1) < DateTime.UtcNow)
                    {
                        bool _successDbUpload = await SyncManager.PushDatabaseFileToServer();

                        if (_successDbUpload)
                        {
                            currentState.LastDatabaseUploadDateTime = DateTime.UtcNow;
                            currentState.Save();
                        }
                    }
                }
                catch (Exception cEx)
                {
                    // Logging the failure is guarded too. A second failure reaches the console
                    // only when OutputLogToConsole is on.
                    try
                    {
                        AppLogger.Error(cEx.ToString());

                        foreach (var errorLog in errorMsgList)
                        {
                            AppLogger.Error(errorLog);
                        }

                        AppAuditHelper.FlushLogs();
                        AppLogger.FlushLogs();
                    }
                    catch (Exception logEx)
                    {
                        if (AppConfig.OutputLogToConsole)
                        {
                            Console.WriteLine(logEx.ToString());
                        }
                    }
                }
            });

            if (waitSendLogFinish)
            {
                uploadTask.Wait();
            }
        }

        public void ShowNavigationErrorDialog()
        {
            // The error navigation runs only when the user presses OK.
            DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.Oops, LanguageManager.LocalizedInstruction.ProblemAccessingScreen, LanguageManager.LocalizedButton.OK,
                                          () =>
                                          {
                                              NavigationUtility.PerformErrorHandlingNavigation();
                                          });
        }

        #endregion

        #region Maintenance Task Delegate Setup

        /// <summary>
        /// Logs out, keeps the device GUID, recreates the database and runs setup again. With no
        /// state row, the GUID is null, and setup generates a new one.
        /// </summary>
        public void ResetApp()
        {
            NavigationUtility.Logout(true);

            ApplicationState _currentState = ApplicationState.GetCurrentApplicationState();
            string _defaultDeviceGuid = _currentState?.DeviceGuid;

            AppAuditHelper.Error("Problem encountered, ResetApp From Setting, recreated a new database");

            RecreateDBAndClearLocalAssets();
            HandleDatabaseSetup(_defaultDeviceGuid);
        }

        /// <summary>
        /// Copies the database to a timestamped file in a DbBackup folder next to it, then uploads
        /// the copy on a background task. The reset below starts without waiting for that upload.
        /// </summary>
        public void BackupDBAndResetApp(bool aLogoutApp)
        {
            if (aLogoutApp)
            {
                NavigationUtility.Logout(true);
            }

            ApplicationState _currentState = ApplicationState.GetCurrentApplicationState();
            string _defaultDeviceGuid = _currentState?.DeviceGuid;

            // UTC time down to milliseconds, followed by old.db3, so backups made in the same
            // second still get different names.
            string _dbBackupFileName = DateTime.UtcNow.ToString("yyyy-MM-dd HH-mm-ss-fff") + "old.db3";
            string _dbBackupPath = Path.Combine(Path.GetDirectoryName(Repository.Instance.DatabasePath), "DbBackup", _dbBackupFileName);

            Repository.Instance.CreateDBBackup(_dbBackupPath);

            Task.Run(async () =>
            {
                string _pushDbFileResponse = null;

                try
                {
                    byte[] _dbFileArrayBytes = File.ReadAllBytes(_dbBackupPath);
                    _pushDbFileResponse = await WebserviceHelper.UploadDatabaseFile(_dbFileArrayBytes, _currentState.DeviceGuid);
                    // The backup file is deleted only after the upload call returns. If reading or
                    // uploading throws, the file stays in the DbBackup folder.
                    File.Delete(_dbBackupPath);

                    ReturnMessage result = new ReturnMessage(false);

                    result = JsonConvert.DeserializeObject<ReturnMessage>(_pushDbFileResponse);
                }
                catch (Exception CEx)
                {
                    // The raw server response is logged with the error, so a reply that fails to
                    // deserialize can be inspected.
                    AppLogger.Error("PushDatabaseFileToServer Response UploadDatabaseFile: " + _pushDbFileResponse + " Error While DeserializeObject:" + CEx.ToString());
                }
            });

            RecreateDBAndClearLocalAssets();
            HandleDatabaseSetup(_defaultDeviceGuid);
        }

        #endregion

        #region Application Push Notifications

        /// <summary>
        /// Acts only on time-release notifications while a user is logged in. The IDs are
        /// server-side MainSystem IDs that are looked up locally. If any record is missing, the
        /// download view opens. With all three present, it navigates to the question when both the
        /// exam and the activity are downloaded; it does nothing if the activity is missing or
        /// belongs to another user.
        /// </summary>
        public void HandlePushNotification(Dictionary<string, string> aPushNotificationData)
        {
            if (AppSession.LoggedInUser == null)
            {
                return;
            }

            if (aPushNotificationData.ContainsKey("pn-type") &&
                    aPushNotificationData["pn-type"] == "time-release")
            {
                // The three ID keys must be present and hold integers. A missing key or
                // non-numeric text throws here.
                int _examMainID = int.Parse(aPushNotificationData["examID"]);
                int _userQuestionMainID = int.Parse(aPushNotificationData["userquestionID"]);
                int _userExamMainID = int.Parse(aPushNotificationData["userexamID"]);

                Exam _timeReleaseExam = Exam.GetExamByMainSystemID(_examMainID);
                UserQuestion _userQuestion = UserQuestion.GetUserQuestionByMainSystemID(_userQuestionMainID);
                UserExam _userExam = UserExam.GetUserExamByMainSystemID(_userExamMainID);

                if (_timeReleaseExam == null || _userExam == null || _userQuestion == null)
                {
                    NavigationUtility.NavigateToTimeReleaseExamDownloadView(_userExamMainID, _userQuestionMainID, _timeReleaseExam, _userExam);
                }
                else
                {
                    LearningActivity _timeReleaseActivity = LearningActivity.GetFirstLearningActivityByAssessmentExamID(_timeReleaseExam.ExamID);
                    // With no learning activity linked to the exam, there is no user activity
                    // either, and the notification ends without navigating.
                    UserLearningActivity _associatedUserActivity = _timeReleaseActivity == null ? null : UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(_userExam.UserID, _timeReleaseActivity.LearningActivityID);

                    Console.WriteLine("HandleTimeReleaseExamNotification Test");

                    if (_associatedUserActivity != null && _associatedUserActivity.UserID == AppSession.LoggedInUser.UserID)
                    {
                        if (_userExam.IsDownloaded && _associatedUserActivity.IsDownloaded)
                        {
                            //We need to ensure PushNotification is invoked on the main thread
                            Utility.InvokeOnMainThread(() =>
                            {
                                NavigationUtility.NavigateToReleaseQuestionFromPushNotification(_associatedUserActivity, _userExam, _userQuestion.UserQuestionID);
                            });
                        }
                        else
                        {
                            NavigationUtility.NavigateToTimeReleaseExamDownloadView(_userExamMainID, _userQuestionMainID, _timeReleaseExam, _userExam);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A message counts as unread when it has no read record for the user and either no expiry
        /// or an expiry at or after the current UTC time. Any number of unread messages opens the
        /// message modal once.
        /// </summary>
        public void DisplayUnreadMobileMessages()
        {
            if (AppSession.LoggedInUser != null)
            {
                var _allMobileAppMessages = MobileAppMessage.GetAllMobileAppMessages();
                var _userMobileAppMessages = UserMobileAppMessage.GetUserMobileAppMessagesByUserID(AppSession.LoggedInUser.UserID);

                List<int> _allReadMobileAppMessageIDList = _userMobileAppMessages.Select(x => x.MobileAppMessageID).ToList();

                var _unreadMobileAppMessageList = _allMobileAppMessages.Where(x => !_allReadMobileAppMessageIDList.Contains(x.MobileAppMessageID) &&
                                                                                        (x.ExpiryDate == null || x.ExpiryDate.Value >= DateTime.UtcNow)).ToList();

                if (_unreadMobileAppMessageList.Count > 0)
                {
                    //Need to navigate to the message screen at this point
                    NavigationUtility.NavigateToMessageAppModalView(true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Values returned by PerformApplicationStartSetup. Which one is returned depends on the
        /// restored login, the kiosk mode and whether the selected event is ongoing.
        /// </summary>
        public enum StartScreenType
        {
            LoginScreen = 0,
            EventSelectorScreen = 1,
            KioskLoginScreen = 2,
            CourseCatalogScreen = 3,
        }
    }
}
