/*
 * Shows short messages to the user in two ways: a toast inside the app, and a system notification
 * in the status bar. Both methods hand their work to Utility.InvokeOnMainThread, so they can be
 * called from any thread. The notification path shares one static channel ID with every call.
 * Every notification is posted under the same ID, so a new one replaces the one before it.
 */
using System;
using Android.App;
using Android.Widget;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;
using Android.Animation;
using Android.Graphics;
using Android.Runtime;
using Android.OS;

namespace MelviTec.DroidCore {
    public partial class Implementation_AppNotificationManager : AppNotificationManager.IAppNotificationManager {

        #region Variables
        /// <summary>
        /// Made once when the type is first used, from a new GUID, so the channel ID differs in
        /// each process run but stays the same between calls within that run.
        /// </summary>
        private static string m_notificationChannelID = Guid.NewGuid().ToString();
        #endregion

        #region Methods
        public void ShowInAppNotificationMessage(string aText, double aDismissAfter) {
            // Android offers only two toast lengths, so the requested seconds are mapped: 3.5 or
            // less gives Short, and anything above gives Long (for example 2 gives Short and 4
            // gives Long).
            ToastLength _toastLength = ToastLength.Short;
            if (aDismissAfter > 3.5) {
                _toastLength = ToastLength.Long;
            }

            Utility.InvokeOnMainThread(() => {
                Toast.MakeText(AppDelegateBase.CurrentApplication.ApplicationContext, aText, _toastLength).Show();
            });
        }

        public void ShowLocalDeviceNotification(string aTitle, string aBody) {
            Utility.InvokeOnMainThread(() => {
                NotificationCompat.Builder _notificationBuilder = new NotificationCompat.Builder(Application.Context, m_notificationChannelID)
                    .SetContentTitle(aTitle)
                    .SetContentText(aBody)
                    .SetSmallIcon(Resource.Drawable.notification_client_logo)
                    .SetPriority((int)NotificationPriority.High)
                    .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                    .SetAutoCancel(true);

                Android.App.Notification _notification;
                // Android 8.0 (API 26) and later will not show a notification unless its channel
                // exists, so the channel is registered before posting; older versions skip that
                // step and post through the compat manager.
                if ((int)Android.OS.Build.VERSION.SdkInt >= (int)BuildVersionCodes.O) {
                    NotificationChannel _notificationChannel = new NotificationChannel(m_notificationChannelID, "Local Notification", Android.App.NotificationImportance.Default);

				    NotificationManager _notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
				    _notificationManager.CreateNotificationChannel(_notificationChannel);
                    _notification = _notificationBuilder.Build();
                    _notificationManager.Notify(1, _notification);
                }
                else {
                    _notification = _notificationBuilder.Build();
                    NotificationManagerCompat.From(Application.Context).Notify(1, _notification);
                }
            });
        }
        #endregion
    }
}
