/*
 * A Firebase Cloud Messaging service. OnNewToken stores each new push token in AppSession and,
 * when a user is logged in, pushes device statistics to the server, while OnMessageReceived only
 * defers to the base class.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Messaging;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        #region Variables

        Android.Net.Uri m_defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

        #endregion

        #region Functions

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);

            AppSession.CurrentPushNotificationToken = p0;
            AppLogger.Info("Successfully retrieved new push token");

            // With no logged-in user nothing is sent, and the token is only kept in AppSession.
            if (AppSession.LoggedInUser != null)
            {
                SyncManager.PushDeviceStatisticToServer();
            }
        }

        public override void OnMessageReceived(RemoteMessage p0)
        {
            base.OnMessageReceived(p0);
        }

        #endregion
    }
}
