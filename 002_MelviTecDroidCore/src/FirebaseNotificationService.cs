/*
 * Receives Firebase Cloud Messaging callbacks. A new push token is stored on AppSession and, when
 * a user is logged in, device statistics are pushed to the server through SyncManager. Incoming
 * messages are only passed to the base class.
 */
using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using AuditApp.Android;
using Firebase.Messaging;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Unity;
using Java.Util;
using Java.Text;

namespace MelviTec.DroidCore
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseNotificationService : FirebaseMessagingService
    {
        Android.Net.Uri m_defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);
            AppSession.CurrentPushNotificationToken = p0;
            AppLogger.Info("Successfully retrieved new push token");
            // Without a logged-in user, the token is only kept in AppSession and nothing is sent.
            if (AppSession.LoggedInUser != null)
            {
                SyncManager.PushDeviceStatisticToServer();
            }
        }

        public override void OnMessageReceived(RemoteMessage p0)
        {
            base.OnMessageReceived(p0);
        }
    }
}
