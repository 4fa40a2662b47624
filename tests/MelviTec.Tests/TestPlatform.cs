// Test stand-ins for the platform side of the core: the interfaces that the Android layer
// implements and registers in UnityDependencyInjector. They keep their values in memory and put
// the app folder under a temporary directory.
using System;
using System.Collections.Generic;
using System.IO;

using MelviTec;

using Unity;
using Unity.Lifetime;

namespace MelviTec.Tests
{
    /// <summary>
    /// Version reads the static CurrentVersion. The instance is registered as a singleton, so tests
    /// change the reported version through that field instead of registering again.
    /// </summary>
    public class TestAppConfig : AppConfig.IAppConfig
    {
        public static string CurrentVersion = "2.7.6";

        public string Version { get { return CurrentVersion; } }
        public string ClientName { get { return "Test"; } }
        public string AssetFolderRelativePath { get { return "Assets"; } }
        public string BaseWebserviceURL { get { return "http://127.0.0.1:1/api/2.7/"; } }
        public string BaseAuthenticationURL { get { return "http://127.0.0.1:1/"; } }
        public string BaseSiteURL { get { return "http://127.0.0.1:1/"; } }
        public bool DoCourseCatalog { get { return true; } }
        public bool NoCatalog_ShowAllAvailableCourse { get { return false; } }
        public bool IsProduction { get { return false; } }
        public bool AllowPurchaseFromMobileApp { get { return false; } }
        public bool ShowLogScreen { get { return false; } }
        public AppConfig.ApplicationMode CurrentApplicationMode { get { return AppConfig.ApplicationMode.OnlineLearning; } }
        public string DatabaseName { get { return "MelviTec.db3"; } }
        public string SignUpURL { get { return ""; } }
        public string SSOLoginURL { get { return ""; } }
        public string SSOLogoutURL { get { return ""; } }
        public string ExamPurchaseURL { get { return ""; } }
        public string SupportViewText { get { return ""; } }
        public string AboutViewText { get { return ""; } }
        public bool OutputLogToConsole { get { return false; } }
        public AppConfig.LoginScreenTheme LoginScreenTheme { get { return null; } }
        public AppConfig.FlyoutNavTheme FlyoutNavTheme { get { return null; } }
        /// <summary>
        /// A new empty list is returned on each read.
        /// </summary>
        public List<LanguageManager.Language> AvailableLanguages { get { return new List<LanguageManager.Language>(); } }
        public bool DoDisplayCredit { get { return true; } }
    }

    public class TestFileUtility : FileUtility.IFileUtility
    {
        /// <summary>
        /// Computed once per process. The GUID makes the folder name unique to each run, and
        /// DatabaseFixture deletes the whole folder on dispose.
        /// </summary>
        public static readonly string RootFolder = Path.Combine(Path.GetTempPath(), "MelviTec.Tests." + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Only this root folder is created by Register; the subfolders below are just paths.
        /// </summary>
        public string AppLocalFolder { get { return RootFolder; } }
        public string MainBundleFolder { get { return Path.Combine(RootFolder, "MainBundle"); } }
        public string LanguageLocalizationFolderPath { get { return Path.Combine(RootFolder, "Language"); } }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void SetSkipBackupAttribute(string aDirectoryOrFilePath, bool aDoSkipBackupAttribute)
        {
        }

        public double CalculateFreeSpaceInMB()
        {
            // Bytes are divided by 1024 twice to give megabytes; 2147483648 free bytes gives
            // 2048.0.
            return new DriveInfo(RootFolder).AvailableFreeSpace / (1024.0 * 1024.0);
        }
    }

    /// <summary>
    /// Auto-properties keep the settings in memory. SetDefaultSettingsValue does nothing, so each
    /// value stays at its type default (false, null or zero) until a test sets it.
    /// </summary>
    public class TestAppSettings : AppSettings.IAppSettings
    {
        public bool PersistentLogin { get; set; }
        public bool AutoAdvanceQuestion { get; set; }
        public bool AutoSubmitResponse { get; set; }
        public string LoggedInLoginName { get; set; }
        public int? StoredTokenEventMainID { get; set; }
        public bool IsEventKioskMode { get; set; }
        public Constant.AppSettings.TextSize TextSizePreference { get; set; }
        public DateTime? ServiceAccessTokenExpiryDate { get; set; }
        public string ServiceAccessToken { get; set; }
        public string ServiceRefreshToken { get; set; }
        public int? AppLaunchCount { get; set; }
        public bool AppReviewHasReviewed { get; set; }
        public DateTime? AppReviewNextRemindDate { get; set; }
        public DateTime? AppInstallDate { get; set; }
        public string SelectedLanguage { get; set; }
        public string PushNotificationToken { get; set; }

        public void SetDefaultSettingsValue()
        {
        }
    }

    /// <summary>
    /// Every notification call is accepted and discarded.
    /// </summary>
    public class TestAppNotificationManager : AppNotificationManager.IAppNotificationManager
    {
        public void ShowInAppNotificationMessage(string aText, double aDismissAfter)
        {
        }

        public void ShowLocalDeviceNotification(string aTitle, string aBody)
        {
        }

        public void ShowLocalDeviceNotificationActivityDownloaded(BusinessModel.LearningActivity aDownloadedActivity, string aBody)
        {
        }

        public void ClearAppNotification()
        {
        }
    }

    public static class TestPlatform
    {
        /// <summary>
        /// Set once registration has finished, so later calls skip it.
        /// </summary>
        private static bool m_isRegistered;

        /// <summary>
        /// Registers the stand-ins once, before any core class that resolves them is used.
        /// </summary>
        public static void Register()
        {
            // Each DatabaseFixture calls Register, but the container only needs to be filled once
            // per process.
            if (m_isRegistered)
            {
                return;
            }
            // The folder exists before any core code resolves TestFileUtility and writes under it.
            Directory.CreateDirectory(TestFileUtility.RootFolder);
            UnityContainer lContainer = UnityDependencyInjector.Container;
            // ContainerControlledLifetimeManager keeps one instance per container, so values set
            // on a resolved object, such as settings, are still there on the next resolve.
            lContainer.RegisterType<AppConfig.IAppConfig, TestAppConfig>(new ContainerControlledLifetimeManager());
            lContainer.RegisterType<FileUtility.IFileUtility, TestFileUtility>(new ContainerControlledLifetimeManager());
            lContainer.RegisterType<AppSettings.IAppSettings, TestAppSettings>(new ContainerControlledLifetimeManager());
            lContainer.RegisterType<AppNotificationManager.IAppNotificationManager, TestAppNotificationManager>(new ContainerControlledLifetimeManager());
            m_isRegistered = true;
        }
    }
}
