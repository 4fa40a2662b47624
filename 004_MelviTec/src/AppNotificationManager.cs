/*
 * Exposes platform notification features through static methods that forward to an
 * IAppNotificationManager implementation. The single instance is built by the static constructor
 * through the Unity container, which supplies the registered IAppNotificationManager. A platform
 * must therefore register its implementation before any member of this class is first used.
 */
using MelviTec.BusinessModel;
using Unity;

namespace MelviTec
{
    public class AppNotificationManager
    {
        public interface IAppNotificationManager
        {
            void ShowInAppNotificationMessage(string aText, double aDismissAfter);
            void ShowLocalDeviceNotification(string aTitle, string aBody);
            void ShowLocalDeviceNotificationActivityDownloaded(LearningActivity aDownloadedActivity, string aBody);
            void ClearAppNotification();
        }

        private static AppNotificationManager m_managerInstance;
        private IAppNotificationManager NotificationManagerInterface { get; set; }

        /// <summary>
        /// Constructs the instance class of AppNotificationManager
        /// </summary>
        /// <param name="appNotificationInterface">initialize platform notification manager</param>
        public AppNotificationManager(IAppNotificationManager appNotificationInterface)
        {
            NotificationManagerInterface = appNotificationInterface;
        }

        /// <summary>
        /// Runs once, on first use of the class. If resolution throws, every later static call
        /// fails with the same type initialization error.
        /// </summary>
        static AppNotificationManager()
        {
            m_managerInstance = UnityDependencyInjector.Container.Resolve<AppNotificationManager>();
        }

        public static void ShowInAppNotificationMessage(string aText, double aDismissAfter)
        {
            m_managerInstance.NotificationManagerInterface.ShowInAppNotificationMessage(aText, aDismissAfter);
        }

        public static void ShowLocalDeviceNotification(string aTitle, string aBody)
        {
            m_managerInstance.NotificationManagerInterface.ShowLocalDeviceNotification(aTitle, aBody);
        }

        public static void ShowLocalDeviceNotificationActivityDownloaded(LearningActivity aDownloadedActivity, string aBody)
        {
            m_managerInstance.NotificationManagerInterface.ShowLocalDeviceNotificationActivityDownloaded(aDownloadedActivity, aBody);
        }

        public static void ClearAppNotification()
        {
            m_managerInstance.NotificationManagerInterface.ClearAppNotification();
        }
    }
}
