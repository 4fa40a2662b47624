/*
 * Android application class that prepares the shared core before any activity runs. The
 * constructor registers platform implementations in the Unity container, sets the database path
 * under Library and copies the packaged "MainBundle" assets into the main bundle folder. The class
 * also registers itself as the shared MelviTec.AppDelegateBase's platform delegate. Activity
 * lifecycle callbacks keep CurrentActivity current, run deferred navigation or alerts on resume,
 * close listed no-history screens and report foreground/background transitions to that shared
 * instance. PerformApplicationStartSetup is called later to install the exception handler, fill
 * device info, create notification channels and open the start screen. A Firebase instance token
 * is requested in OnCreate, and its result arrives asynchronously in OnComplete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Gms.Common;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using AuditApp.Android;
using Firebase.Iid;
using Newtonsoft.Json;
using MelviTec;
using Unity;
using Unity.Lifetime;
using Application = Android.App.Application;
using Exception = System.Exception;

namespace MelviTec.DroidXCore
{
    public class AppDelegateBase : Application, IPlatformAppDelegateBase, Application.IActivityLifecycleCallbacks, IOnCompleteListener
    {
        /// <summary>
        /// Stays true until the first OnActivityStarted has finished, so the initial launch is not
        /// reported as a return to the foreground.
        /// </summary>
        private bool m_isFirstAppStart = true;
        /// <summary>
        /// Number of started but not yet stopped activities. Going from A to B starts B (count 2)
        /// before A stops (count 1), so no background event fires between screens.
        /// </summary>
        private int m_foregroundActivityCount = 0;
        private const string MainBundleAssetPath = "MainBundle";
        /// <summary>
        /// Assigned in OnCreate; the lifecycle callbacks use it to forward foreground and
        /// background events.
        /// </summary>
        public static AppDelegateBase CurrentApplication
        {
            get;
            private set;
        }
        /// <summary>
        /// Set by both OnActivityStarted and OnActivityResumed; the battery, reload,
        /// unsupported-version and toast members act on it.
        /// </summary>
        public static Activity CurrentActivity { get; private set; }

        public bool AppIsBackgrounded => MelviTec.AppDelegateBase.Instance.AppIsBackgrounded;

        public const string OasisPushNotificationChannelID = "oasis_pushnotification_channel";
        public const string OasisPushNotificationChannelName = "Oasis Push Notifications";
        public const int OasisMediaPlayerNotificationChannelIDInt = 999;
        public const string OasisMediaPlayerNotificationChannelID = "oasis_mediaplayernotification_channel";
        public const string OasisMediaPlayerNotificationChannelName = "Oasis Media Player Notifications";

        /// <summary>
        /// When a different activity starts while one of these types is current, the current one is
        /// finished, so it does not remain on the back stack.
        /// </summary>
        private List<Type> NoHistoryActivityTypeList = new List<Type>() { typeof(MinimumScoreWarningView), typeof(ActivityLegalInfoView), typeof(ActivityDownloadView), typeof(ActivityExamSubmissionView), typeof(ActivityLegalInfoView), typeof(EvaluationIntroView) };

        /// <summary>
        /// Xamarin.Android calls this handle constructor to create the managed peer, before
        /// OnCreate. Registration runs first here, then the localization hook, then database setup,
        /// and the asset copy runs last.
        /// </summary>
        public AppDelegateBase(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            InjectUnityDependency();
            PopulateClientLocalizationOverrides();
            MelviTec.AppDelegateBase.Instance.PlatformAppDelegate = this;
            string lDatabasePath = FileUtility.GetAbsoluteFilePath(System.IO.Path.Combine("Library", AppConfig.DatabaseName));
            System.Console.WriteLine("AppDelegateBase: " + lDatabasePath);
            string lDatabaseDirectory = System.IO.Path.GetDirectoryName(lDatabasePath);
            System.Console.WriteLine("AppDelegateBase: " + lDatabaseDirectory);
            // The Library folder must exist before the connection string is pointed at a file
            // inside it.
            FileUtility.EnsureDirectoryExist(lDatabaseDirectory, true);
            BusinessModel.ConnectionString.SetDBPath(lDatabasePath);
            // Runs on every process start; CopyToMainBundle deletes and rewrites each file, so
            // assets are refreshed each time.
            CopyMainBundleAsset();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            CurrentApplication = this;
            // The application is its own lifecycle listener, so every activity's callbacks reach
            // the methods below.
            RegisterActivityLifecycleCallbacks(this);
            AuditApp.Android.AndroidPlaystoreAudit.Instance.UsesUntilPrompt = AppConfig.AppReviewUsesUntilPrompt;
            AuditApp.Android.AndroidPlaystoreAudit.Instance.TimeUntilPrompt = AppConfig.AppReviewTimeUntilPrompt;
            AuditApp.Android.AndroidPlaystoreAudit.Instance.RemindLaterTimeToWait = AppConfig.AppReviewRemindLaterDays;
            RetrievePushNotificationToken(); //OnComplete() will be hit if success
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {

        }

        public void OnActivityDestroyed(Activity activity)
        {

        }

        public void OnActivityPaused(Activity activity)
        {

        }

        /// <summary>
        /// Deferred navigation takes precedence. Queued alerts are shown only when no navigation is
        /// pending, after clearing the flag that holds them back.
        /// </summary>
        public void OnActivityResumed(Activity activity)
        {
            CurrentActivity = activity;
            if (Implementation_NavigationUtility.HasDefferedNavigation())
            {
                Implementation_NavigationUtility.ExecuteDefferedNavigation();
            }
            else
            {
                Implementation_DialogUtility.IsPerformingNavigation = false; //allow any alert message
                Implementation_DialogUtility.DisplayDefferedAlertAction();
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {

        }

        public void OnActivityStarted(Activity activity)
        {
            // Example: ActivityDownloadView is current and another screen starts, so the download
            // view is finished unless it is already finishing or destroyed.
            if (CurrentActivity != null && activity != CurrentActivity && NoHistoryActivityTypeList.Contains(CurrentActivity.GetType()))
            {
                if (!CurrentActivity.IsFinishing && !CurrentActivity.IsDestroyed)
                {
                    CurrentActivity.Finish();
                }
            }
            CurrentActivity = activity;
            m_foregroundActivityCount++;
            // Example: after the app has started once, returning from the background takes the
            // count from 0 to 1 and raises the foreground event. The very first start is skipped
            // by m_isFirstAppStart.
            if (m_isFirstAppStart == false && m_foregroundActivityCount == 1)
            {
                CurrentApplication.HandleAppEnteringForeground();
            }
            
            // Phones are forced into portrait, except for the media modals, image views and the
            // SCORM viewer, which keep their own orientation.
            if (Utility.GetUserInterfaceIdiomIsPhone() && activity.GetType() != typeof(VideoModalView) && activity.GetType() != typeof(ImageModalView) && activity.GetType() != typeof(ImageAssetView) && activity.GetType() != typeof(VideoQuestionModalView) && activity.GetType() != typeof(ScormViewer) )
            {
                activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            }

            m_isFirstAppStart = false;
        }

        public void OnActivityStopped(Activity activity)
        {
            // The count reaching 0 means no activity of the app is visible, which is reported as
            // entering the background.
            m_foregroundActivityCount--;
            if (m_foregroundActivityCount == 0)
            {
                CurrentApplication.HandleAppEnteringBackground();
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so calling this setup more than once leaves a
        /// single subscription.
        /// </summary>
        public void PerformApplicationStartSetup(bool aNavigateToHomeScreen)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= UnhandledExceptionHandler;
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;
            AppSession.CurrentDeviceInfo = new AppSession.DeviceInfo();
            // Stored as "Manufacturer - Brand - Device", for example "Acme - AcmeBrand - device1".
            AppSession.CurrentDeviceInfo.DeviceModel = Android.OS.Build.Manufacturer + " - " + Android.OS.Build.Brand + " - " + Android.OS.Build.Device;
            AppSession.CurrentDeviceInfo.SystemName = Android.OS.Build.Bootloader;
            AppSession.CurrentDeviceInfo.SystemVersion = Android.OS.Build.Display;
            AppSession.CurrentDeviceInfo.IsAndroidDevice = true;

            Utility.WriteToConsole("Application File Location: " + FileUtility.AppLocalFolder);

            // Notification channels are created only when Google Play Services reports success.
            if (CheckPlayServiceAvailability().IsSuccessful)
            {
                CreateNotificationChannel();
            }

            // The shared delegate decides the start screen; its setup runs even when no navigation
            // is requested.
            var lStartupScreen = MelviTec.AppDelegateBase.Instance.PerformApplicationStartSetup();
            if (aNavigateToHomeScreen)
            {
                switch (lStartupScreen)
                {
                    case MelviTec.AppDelegateBase.StartScreenType.LoginScreen:
                        NavigationUtility.NavigateToLoginScreen(true, true);
                        break;
                    case MelviTec.AppDelegateBase.StartScreenType.CourseCatalogScreen:
                        LoadHomeScreen(AppSession.LoggedInUser);
                        break;
                    default:
                        // Any start screen other than LoginScreen or CourseCatalogScreen ends startup with an
                        // exception.
                        throw new Exception("Unrecognized start screen type");
                }
            }
        }

        /// <summary>
        /// Opens the landing screen for a logged-in user from the user's learning activity
        /// accesses.
        /// </summary>
        private void LoadHomeScreen(BusinessModel.User aLoggedInUser)
        {

            List<BusinessModel.LearningActivityAccess> loLearningActivityAccesss = BusinessModel.LearningActivityAccess.GetLearningActivityAccesssByUserID(aLoggedInUser.UserID);
            // Counts distinct non-null track IDs. Accesses with track IDs 3, 3 and 5 give 2.
            int lLearningActivityTrackCount = loLearningActivityAccesss.Where(x => x.LearningActivityTrackID != null).Select(x => (int)x.LearningActivityTrackID).Distinct().Count();
            bool lHasDirectAccessActivity = loLearningActivityAccesss.Where(x => x.LearningActivityTrackID == null).Any();
            // True for more than one track, or for exactly one track plus at least one access
            // without a track. Tracks 3, 3 and 5 make it true.
            bool lHasCourseListScreen = lLearningActivityTrackCount > 1 || (lLearningActivityTrackCount == 1 && lHasDirectAccessActivity == true);
            // The destination depends only on AppConfig.DoCourseCatalog. False opens the course
            // list for the given user; otherwise the catalog opens for AppSession.LoggedInUser.
            if (AppConfig.DoCourseCatalog == false)
            {
                NavigationUtility.NavigateToActivityCourseListScreen(aLoggedInUser, true);
            }
            else
            {
                NavigationUtility.NavigateToActivityCourseCatalogScreen(AppSession.LoggedInUser, true);
            }
        }

        /// <summary>
        /// Called from the base constructor. A subclass override therefore runs before the subclass
        /// constructor body and cannot rely on fields that body sets.
        /// </summary>
        protected virtual void InjectUnityDependency()
        {
            //Default Registration 
            UnityDependencyInjector.Container.RegisterType<AppNotificationManager.IAppNotificationManager, Implementation_AppNotificationManager>(new ContainerControlledLifetimeManager());
            // ContainerControlledLifetimeManager makes each of these utilities a single instance
            // per container.
            UnityDependencyInjector.Container.RegisterType<AppSettings.IAppSettings, Implementation_AppSettings>(new ContainerControlledLifetimeManager());
            UnityDependencyInjector.Container.RegisterType<DialogUtility.IDialogUtility, Implementation_DialogUtility>(new ContainerControlledLifetimeManager());
            UnityDependencyInjector.Container.RegisterType<FileUtility.IFileUtility, Implementation_FileUtility>(new ContainerControlledLifetimeManager());
            UnityDependencyInjector.Container.RegisterType<NavigationUtility.INavigationUtility, Implementation_NavigationUtility>(new ContainerControlledLifetimeManager());
            UnityDependencyInjector.Container.RegisterType<Utility.IUtility, Implementation_Utility>(new ContainerControlledLifetimeManager());


            // Registered without a lifetime manager, so Unity creates a new download manager on
            // each resolve.
            UnityDependencyInjector.Container.RegisterType<IPlatformActivityDownloadManager, Implementation_PlatformActivityDownloadManager>();
            UnityDependencyInjector.Container.RegisterType<IPlatformExamDownloadManager, Implementation_PlatformExamDownloadManager>();
            UnityDependencyInjector.Container.RegisterType<IPlatformUserActivityDownloadManager, Implementation_PlatformUserActivityDownloadManager>();
            UnityDependencyInjector.Container.RegisterType<IPlatformUserExamDownloadManager, Implementation_PlatformUserExamDownloadManager>();
        }

        /// <summary>
        /// Empty hook that subclasses can override. It runs from the constructor after dependency
        /// registration.
        /// </summary>
        protected virtual void PopulateClientLocalizationOverrides()
        {

        }

        /// <summary>
        /// Forwards Android's unhandled exceptions to the shared delegate; e.Handled is not changed
        /// here.
        /// </summary>
        private void UnhandledExceptionHandler(System.Object sender, RaiseThrowableEventArgs e)
        {
            Utility.WriteToConsole("Unhandled exception ");
            MelviTec.AppDelegateBase.Instance.UnhandledExceptionHandler(e.Exception);
        }

        public void HandleAppEnteringBackground()
        {
            MelviTec.AppDelegateBase.Instance.HandleAppEnteringBackground();
        }

        public void HandleAppEnteringForeground()
        {
            MelviTec.AppDelegateBase.Instance.HandleAppEnteringForeground();
        }

        /// <summary>
        /// Starts from a successful ReturnMessage and turns it into a failure when Play Services is
        /// not available.
        /// </summary>
        public BusinessModel.ReturnMessage CheckPlayServiceAvailability()
        {
            BusinessModel.ReturnMessage lResult;
            lResult = new BusinessModel.ReturnMessage(true);
            var availability = GoogleApiAvailability.Instance;
            int lCallResult = availability.IsGooglePlayServicesAvailable(this);
            if (lCallResult != ConnectionResult.Success)
            {
                lResult.IsSuccessful = false;
                // Errors the user can resolve get Google's own error string; any other failure
                // gets a generic unsupported-device message.
                if (availability.IsUserResolvableError(lCallResult))
                {
                    lResult.SystemMessage = availability.GetErrorString(lCallResult);
                }
                else
                {
                    lResult.SystemMessage = "This device is not supported";
                }
            }
            else
            {
                lResult.SystemMessage = "Google Play Services is available.";
            }
            return lResult;
        }

        public void CreateNotificationChannel()
        {
            if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.O)
            {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Both channels are passed to NotificationManager in a single call.
            var channels = new List<NotificationChannel>();

            NotificationChannel channelFirebase = new NotificationChannel(OasisPushNotificationChannelID, OasisPushNotificationChannelName, NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            channelFirebase.EnableLights(true);
            channelFirebase.LightColor = (int)Color.Red;
            channels.Add(channelFirebase);

            NotificationChannel channelMediaPlayer = new NotificationChannel(OasisMediaPlayerNotificationChannelID, OasisPushNotificationChannelName, NotificationImportance.Default)
            {
                Description = "Firebase Cloud Messages appear in this channel"
            };
            channelMediaPlayer.EnableLights(true);
            channelMediaPlayer.LightColor = (int)Color.Red;
            channels.Add(channelMediaPlayer);

            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannels(channels);
        }

        /// <summary>
        /// Tells OnComplete which Firebase request the result belongs to; in this class only Token
        /// is ever assigned.
        /// </summary>
        private enum TypeTask
        {
            None,
            Token,
            SubscribeTopic,
        };

        /// <summary>
        /// Lists the top-level entries of the packaged MainBundle folder and copies each one
        /// recursively. A null path means the entry sits at the root.
        /// </summary>
        public void CopyMainBundleAsset()
        {
            AssetManager lassetManager = this.Assets;
            string[] lFilesAndDirectories = null;

            try
            {
                lFilesAndDirectories = lassetManager.List(MainBundleAssetPath);
            }
            catch (IOException ex)
            {
                Log.Error("CopyMainBundleAsset", "Failed to get asset file list.", ex);
            }

            System.Console.WriteLine("CopyMainBundleAsset Size: " + lFilesAndDirectories.Length);

            foreach (string lcurrentFile in lFilesAndDirectories)
            {
                System.Console.WriteLine("CopyMainBundleAsset Current File: " + lcurrentFile);
                CopyToMainBundle(lcurrentFile, null);
            }
        }

        /// <summary>
        /// aPath is the parent's path relative to MainBundle. Example: aTargetCopy "img" with aPath
        /// "docs" gives the relative path "docs/img" and the target MainBundleFolder/docs/img.
        /// </summary>
        public void CopyToMainBundle(string aTargetCopy, string aPath)
        {
            string lRelativeFilePath = null;
            string lTotalCopyTarget = null;
            // Any non-empty aPath, even whitespace, takes the combined-path branch; null or ""
            // means a top-level entry.
            if (!string.IsNullOrEmpty(aPath) || !string.IsNullOrWhiteSpace(aPath))
            {
                lRelativeFilePath = System.IO.Path.Combine(aPath, aTargetCopy);
                lTotalCopyTarget = System.IO.Path.Combine(FileUtility.MainBundleFolder, aPath, aTargetCopy);
            }
            else
            {
                lRelativeFilePath = aTargetCopy;
                lTotalCopyTarget = System.IO.Path.Combine(FileUtility.MainBundleFolder, aTargetCopy);
            }

            // Entries that cannot be opened are treated as directories: the target folder is
            // created and the method recurses into the entry's children.
            if (!IsFileAsset(lRelativeFilePath))
            {
                //Create Directory in DocumentTarget
                FileUtility.EnsureDirectoryExist(lTotalCopyTarget, true);
                //Check if this is directory or file. then Copy 

                AssetManager lassetManager = this.Assets;
                string[] lFilesAndDirectories = null;

                try
                {
                    lFilesAndDirectories = lassetManager.List(System.IO.Path.Combine(MainBundleAssetPath, lRelativeFilePath));
                }
                catch (IOException ex)
                {
                    Log.Error("CopyToMainBundle", "Failed to get asset file list." + lRelativeFilePath, ex);
                }

                foreach (string lcurrentFile in lFilesAndDirectories)
                {
                    CopyToMainBundle(lcurrentFile, lRelativeFilePath);
                }
            }
            else if (IsFileAsset(lRelativeFilePath))
            {
                // An existing target file is deleted first, so the packaged version always
                // replaces it.
                if (System.IO.File.Exists(lTotalCopyTarget))
                {
                    System.IO.File.Delete(lTotalCopyTarget);
                }

                AssetManager lassetManager = this.Assets;
                System.IO.Stream lInStream = null;
                System.IO.FileStream lOutStream = null;

                try
                {
                    // The using blocks close both streams. An IOException is logged, and the loop
                    // goes on with the remaining entries.
                    using (lInStream = lassetManager.Open(System.IO.Path.Combine(MainBundleAssetPath, lRelativeFilePath)))
                    {
                        using (lOutStream = System.IO.File.Create(lTotalCopyTarget))
                        {
                            lInStream.CopyTo(lOutStream);
                        }
                    }
                }
                catch (IOException ex)
                {
                    Log.Error("CopyToMainBundle", "Failed to copy asset file : " + System.IO.Path.Combine(aPath, aTargetCopy), ex);
                }
            }
            else
            {
                System.Console.WriteLine("CopyToMainBundle: Not Directory or File");
            }
        }

        /// <summary>
        /// AssetManager.Open succeeds for files and throws for directories. Any exception returns
        /// false, so any entry that cannot be opened counts as a directory.
        /// </summary>
        public bool IsFileAsset(string aPath)
        {
            //This lCurrentFile is File path. if we could not open this file path may be 
            //this is Directory path.
            System.Console.WriteLine("IsFileAsset Current File Path: " + aPath);

            AssetManager lassetManager = this.Assets;
            try
            {
                lassetManager.Open(System.IO.Path.Combine(MainBundleAssetPath, aPath));
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("We can not open, so it may directory \n Catch " + ex?.ToString());
                return false;
            }

            System.Console.WriteLine("We can open without any error, so it is file");
            return true;
        }

        /// <summary>
        /// Runs on the main thread. It refreshes and re-enables the tiles only when the current
        /// activity is the catalog view and its catalog fragment is found and visible.
        /// </summary>
        void IPlatformAppDelegateBase.ReloadHomePage()
        {
            Utility.InvokeOnMainThread(() => {
                if (CurrentActivity.GetType() == typeof(ActivityCourseCatalogView))
                {
                    ActivityCourseCatalogView lActivityCourseCatalogView = (ActivityCourseCatalogView)CurrentActivity;
                    ActivityCourseCatalogFragment lCourseCatalogFragment = lActivityCourseCatalogView.FragmentManager.FindFragmentByTag<ActivityCourseCatalogFragment>(lActivityCourseCatalogView.CourseCatalogFragmentTag);
                    if (lCourseCatalogFragment != null && lCourseCatalogFragment.IsVisible == true)
                    {
                        lCourseCatalogFragment.RefreshFragmentData();
                        lCourseCatalogFragment.EnableAllTiles();
                    }
                }
            });
        }

        /// <summary>
        /// Registering a null receiver returns the sticky battery-changed intent without
        /// subscribing. Example: level 45 with scale 100 gives "45"; level 1 with scale 3 gives
        /// about "33.33333".
        /// </summary>
        string IPlatformAppDelegateBase.GetBatteryLevel()
        {
            Intent batteryIntent = CurrentActivity.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged));
            int level = batteryIntent.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = batteryIntent.GetIntExtra(BatteryManager.ExtraScale, -1);
            // Either extra missing from the intent yields the string "-1".
            if (level == -1 || scale == -1)
            {
                return "-1";
            }
            return (((float)level / (float)scale) * 100.0f).ToString();
        }

        /// <summary>
        /// The view model is stored on AndroidStateActivity before the activity starts so the new
        /// screen can read it. ClearTask with NewTask empties the back stack.
        /// </summary>
        void IPlatformAppDelegateBase.OpenUnsupportedVersionView()
        {
            Utility.InvokeOnMainThread(() => {
                AndroidStateActivity.Instance.UnsupportedVersionViewModel = new ViewModel.UnsupportedVersionViewModel();

                Intent intent = null;
                intent = new Intent(CurrentActivity, typeof(UnSupportVersionView));
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
                CurrentActivity.StartActivity(intent);
                CurrentActivity.Finish();
            });
        }

        /// <summary>
        /// The client setting is read before switching to the main thread. A non-empty download
        /// path gives an Upgrade/Later dialog that opens that path in the browser; otherwise only
        /// an OK button is shown.
        /// </summary>
        void IPlatformAppDelegateBase.ShowUpgradeAvailableDialog()
        {
            BusinessModel.ClientSetting lAndroidAppLinkSetting = BusinessModel.ClientSetting.GetClientSettingBySettingCode((Int32)Constant.ClientSetting.ClientSettingCode.PlatformAppDownloadPath);
            Utility.InvokeOnMainThread(() => {

                if (lAndroidAppLinkSetting != null && string.IsNullOrEmpty(lAndroidAppLinkSetting.SettingValue) == false)
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.UpgradeAvailable, LanguageManager.LocalizedInstruction.UpgradeApp, LanguageManager.LocalizedWord.Upgrade, LanguageManager.LocalizedWord.Later, () => NavigationUtility.OpenBrowser(lAndroidAppLinkSetting.SettingValue), null);
                }
                else {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.UpgradeAvailable, LanguageManager.LocalizedInstruction.UpgradeApp, LanguageManager.LocalizedButton.OK);
                }
            });
        }

        /// <summary>
        /// Does nothing when no activity has started yet.
        /// </summary>
        void IPlatformAppDelegateBase.ShowToast(string aMessage)
        {
            if (CurrentActivity != null)
            {
                AndroidUtility.ShowToastLong(CurrentActivity, aMessage);
            }
        }

        /// <summary>
        /// Set just before a Firebase request so OnComplete can pick the matching branch.
        /// </summary>
        TypeTask m_currentTask = TypeTask.None;

        /// <summary>
        /// Firebase calls this object's OnComplete when the instance ID request finishes.
        /// </summary>
        private void RetrievePushNotificationToken()
        {
            m_currentTask = TypeTask.Token;
            FirebaseInstanceId.Instance.GetInstanceId().AddOnCompleteListener(this);
        }

        /// <summary>
        /// A failed task is logged and ends here, so m_currentTask is not consulted.
        /// </summary>
        public void OnComplete(Task task)
        {
            if (!task.IsSuccessful)
            {
                Log.Error("AppDelegateBaseDroid", "Failed get instance:" + task.Exception?.ToString());
                return;
            }

            switch (m_currentTask)
            {
                case TypeTask.Token:
                    // The token is read by invoking the Java getToken method reflectively on
                    // task.Result and converting the return value to a string.
                    AppSession.CurrentPushNotificationToken = task.Result.Class.GetMethod("getToken", new Java.Lang.Class[] { }).Invoke(task.Result, new Java.Lang.Object[] { }).ToString();
                    AppLogger.Info("Successfully retrieved push token");
                    // With a user already logged in, device statistics that include the new token
                    // are pushed without awaiting; Forget keeps the task unobserved.
                    if (MelviTec.AppSession.LoggedInUser != null)
                    {
                        System.Threading.Tasks.Task pushDeviceStatisticTask = SyncManager.PushDeviceStatisticToServer();
                        TaskExtensions.Forget(pushDeviceStatisticTask);
                    }
                    break;
                case TypeTask.SubscribeTopic:
                    AppLogger.Debug("AppDelegateBaseDroid",
                                                 "subscribe success");
                    break;
                default:
                    AppLogger.Debug("AppDelegateBaseDroid", "TypeTask None");
                    break;
            }
        }
    }
}
