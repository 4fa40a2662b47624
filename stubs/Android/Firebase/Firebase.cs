// Stand-in for Firebase Messaging on the Android platform (no Android here): GetInstanceId completes
// with this install's push token, made at its first call and kept in the app's data (as Firebase
// keeps it in its own preferences); the messaging service class is there for the app to derive from.
using System;
using Android.App;
using Android.Content;
using Android.Gms.Tasks;
using Android.OS;

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        public Task GetInstanceId()
        {
            ISharedPreferences lPreferences = Application.Context.GetSharedPreferences("com.google.android.gms.appid", FileCreationMode.Private);
            string lToken = lPreferences.GetString("token", null);
            if (lToken == null)
            {
                lToken = Guid.NewGuid().ToString("N") + ":" + Guid.NewGuid().ToString("N");
                lPreferences.Edit().PutString("token", lToken).Commit();
            }
            return new CompletedTask(new InstanceIdResult(lToken));
        }
    }

    // What GetInstanceId gives: the install's token (read by the app as getToken).
    public sealed class InstanceIdResult : Java.Lang.Object
    {
        internal InstanceIdResult(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }
    }

    public sealed class RemoteMessage : Java.Lang.Object
    {
    }
}
