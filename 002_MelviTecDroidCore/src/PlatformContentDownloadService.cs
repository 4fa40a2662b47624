using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace MelviTec.DroidCore
{
    [Service(Label = "PlatformContentDownloadService")]
    public class PlatformContentDownloadService : Service
    {
        public PlatformContentDownloadService()
        {
            // This builder call has no channel ID. OnStartCommand rebuilds the notification and
            // generates its ID while the ID is still unset.
            m_downloadNotification = new NotificationCompat.Builder(this, string.Empty).Build();
        }

        public Notification m_downloadNotification;
        int m_nofiticationID;

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            if (m_downloadNotification == null || m_nofiticationID == 0)
            {
                //Creating the Notification object with default values
                m_downloadNotification = new NotificationCompat.Builder(this, string.Empty).Build();
                m_nofiticationID = AndroidUtility.GenerateUniqueIdInteger();
            }

            // Must be called soon after the service is started as a foreground service, or Android
            // stops the app.
            StartForeground(m_nofiticationID, m_downloadNotification);

            // Sticky asks the system to restart the service after killing it for memory.
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }
    }
}
