// Stand-in for Firebase Messaging on the Android platform (no Android here): without Play services
// no push token can be had, so GetInstanceId fails as it would on such a device; the messaging
// service class is there for the app to derive from.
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
            return new FailedTask("SERVICE_NOT_AVAILABLE");
        }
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
