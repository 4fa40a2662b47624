/*
 * Exposes the app's preferences, login state and stored service tokens as static properties that
 * any code can read or set without holding a reference. Each property forwards straight to one
 * IAppSettings implementation, which does the actual storing; this class keeps no setting values
 * of its own. That implementation reaches the class through a single instance resolved from the
 * Unity container in a static field initializer. The container must therefore be able to supply an
 * IAppSettings before any static member here is first touched.
 */
using System;
using Unity;

namespace MelviTec
{
    public class AppSettings
    {
        /// <summary>
        /// Held per instance, but the static members only ever read it from m_appSettingsInstance,
        /// so another AppSettings built elsewhere has no effect on them.
        /// </summary>
        private IAppSettings AppSettingsInterface { get; set; }

        /// <summary>
        /// Invoked by the Unity container when it resolves the static field, which passes in
        /// whatever IAppSettings it has registered.
        /// </summary>
        public AppSettings(IAppSettings appSettingsInterface)
        {
            AppSettingsInterface = appSettingsInterface;
        }

        #region SETTING REWRITTEN

        /// <summary>
        /// Each getter and setter looks up the implementation on every access instead of caching a
        /// value. A write through any static property is therefore seen by the next read, to the
        /// extent the implementation keeps it.
        /// </summary>
        public static bool PersistentLogin
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.PersistentLogin;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.PersistentLogin = value;
            }
        }

        public static bool AutoAdvanceQuestion
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AutoAdvanceQuestion;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AutoAdvanceQuestion = value;
            }
        }

        public static bool AutoSubmitResponse
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AutoSubmitResponse;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AutoSubmitResponse = value;
            }
        }

        public static string LoggedInLoginName
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.LoggedInLoginName;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.LoggedInLoginName = value;
            }
        }

        /// <summary>
        /// Nullable, so callers must handle a null result rather than assume zero; the same holds
        /// for the other int? and DateTime? properties below.
        /// </summary>
        public static int? StoredTokenEventMainID
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.StoredTokenEventMainID;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.StoredTokenEventMainID = value;
            }
        }

        public static bool IsEventKioskMode
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.IsEventKioskMode;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.IsEventKioskMode = value;
            }
        }

        public static Constant.AppSettings.TextSize TextSizePreference
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.TextSizePreference;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.TextSizePreference = value;
            }
        }

        /// <summary>
        /// The expiry date is a separate setting from ServiceAccessToken, and nothing here keeps
        /// the two in step. Code that replaces the token has to update this value itself.
        /// </summary>
        public static DateTime? ServiceAccessTokenExpiryDate
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.ServiceAccessTokenExpiryDate;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.ServiceAccessTokenExpiryDate = value;
            }
        }

        public static string ServiceAccessToken
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.ServiceAccessToken;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.ServiceAccessToken = value;
            }
        }

        public static string ServiceRefreshToken
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.ServiceRefreshToken;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.ServiceRefreshToken = value;
            }
        }

        /// <summary>
        /// Reads and writes are separate forwarded calls. Incrementing, for example reading 3 and
        /// writing 4, is two steps with nothing here making them atomic.
        /// </summary>
        public static int? AppLaunchCount
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AppLaunchCount;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AppLaunchCount = value;
            }
        }

        public static bool AppReviewHasReviewed
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AppReviewHasReviewed;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AppReviewHasReviewed = value;
            }
        }

        public static DateTime? AppReviewNextRemindDate
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AppReviewNextRemindDate;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AppReviewNextRemindDate = value;
            }
        }

        public static DateTime? AppInstallDate
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.AppInstallDate;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.AppInstallDate = value;
            }
        }

        /// <summary>
        /// Only forwards the call; which properties are reset, and to what values, is decided
        /// entirely by the implementation.
        /// </summary>
        public static void SetDefaultSettingsValue()
        {
            m_appSettingsInstance.AppSettingsInterface.SetDefaultSettingsValue();
        }

        public static string SelectedLanguage
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.SelectedLanguage;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.SelectedLanguage = value;
            }
        }

        public static string PushNotificationToken
        {
            get
            {
                return m_appSettingsInstance.AppSettingsInterface.PushNotificationToken;
            }
            set
            {
                m_appSettingsInstance.AppSettingsInterface.PushNotificationToken = value;
            }
        }
        #endregion

        /// <summary>
        /// Nested, so implementations name it as AppSettings.IAppSettings. Each static property
        /// above maps to the member of the same name here, so adding a setting means adding it in
        /// both places and in every implementation.
        /// </summary>
        public interface IAppSettings
        {
            bool PersistentLogin { get; set; }

            bool AutoAdvanceQuestion { get; set; }
            
            bool AutoSubmitResponse { get; set; }

            string LoggedInLoginName { get; set; }

            int? StoredTokenEventMainID { get; set; }

            bool IsEventKioskMode { get; set; }

            Constant.AppSettings.TextSize TextSizePreference { get; set; }

            DateTime? ServiceAccessTokenExpiryDate { get; set; }

            string ServiceAccessToken { get; set; }
            string ServiceRefreshToken { get; set; }

            void SetDefaultSettingsValue();

            int? AppLaunchCount { get; set; }
            bool AppReviewHasReviewed { get; set; }
            DateTime? AppReviewNextRemindDate { get; set; }

            DateTime? AppInstallDate { get; set; }

            string SelectedLanguage { get; set; }

            string PushNotificationToken { get; set; }
        }

        /// <summary>
        /// Runs during type initialization, which completes before the first static property access
        /// returns. If resolution throws, the runtime wraps the error in a
        /// TypeInitializationException. The class then stays unusable for the rest of the run, so
        /// the container registration must happen earlier in startup.
        /// </summary>
        private static AppSettings m_appSettingsInstance = UnityDependencyInjector.Container.Resolve<AppSettings>();
    }
}
