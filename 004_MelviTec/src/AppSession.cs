/*
 * Holds process-wide session state in static members: device info, push token, sync timestamps,
 * the logged-in user and current selections. The loggers read LoggedInUser on each call to tag
 * their entries.
 */
using System;

namespace MelviTec
{
    public static class AppSession
    {
        public class DeviceInfo
        {
            public string SystemName { get; set; }
            public string SystemVersion { get; set; }
            public string DeviceModel { get; set; }
            public bool IsIOSDevice { get; set; }
            public bool IsAndroidDevice { get; set; }
        }

        public static DeviceInfo CurrentDeviceInfo;
        public static string CurrentPushNotificationToken;

        public static DateTime? LastEventKioskDataSyncVersion { get; set; }
        public static DateTime? LastEventKioskDataSyncDate { get; set; }
        public static DateTime? LastContentDataSyncDate { get; set; }
        public static DateTime? LastBackgroundSyncDate { get; set; }
        public static DateTime? LastSystemSettingSyncDate;
        public static DateTime? LastUserActivitySyncDataVersion;

        public static MelviTec.BusinessModel.User LoggedInUser { get; set; }
        public static MelviTec.BusinessModel.ProgramEvent SelectedProgramEvent { get; set; }
        public static DateTime? SelectedQuestionDisplayDate { get; set; }

        public static bool DoUpdateUserPurchaseHistory { get; set; }

        static AppSession()
        {
            SelectedQuestionDisplayDate = null;
            DoUpdateUserPurchaseHistory = true;
            LastSystemSettingSyncDate = null;
        }

        /// <summary>
        /// Clears only the user and restores the purchase-history flag. Device info, sync dates and
        /// selections persist across logouts.
        /// </summary>
        public static void ClearSession()
        {
			LoggedInUser = null;
            DoUpdateUserPurchaseHistory = true;
        }
    }
}
