// Stand-in for the AndroidX Core library of the Android platform (no Android here): the notification
// builder, NotificationManagerCompat and TaskStackBuilder.
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int PriorityHigh = 1;

        public class Builder : Java.Lang.Object
        {
            private readonly Notification m_notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            /// <summary>
            /// Every call returns the same notification, so a later setter call changes one built
            /// earlier; the library builds a new one each time.
            /// </summary>
            public Notification Build()
            {
                return m_notification;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                m_notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                m_notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentText(string text)
            {
                m_notification.Text = text;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                m_notification.Title = title;
                return this;
            }

            /// <summary>
            /// Defaults, priority and the small icon are dropped here, as is the builder's channel
            /// id, unlike the library, which carries them into the notification.
            /// </summary>
            public Builder SetDefaults(int defaults)
            {
                return this;
            }

            public Builder SetPriority(int pri)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private readonly NotificationManager m_manager;

        private NotificationManagerCompat(NotificationManager manager)
        {
            m_manager = manager;
        }

        public static NotificationManagerCompat From(Context context)
        {
            return new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));
        }

        public void Notify(int id, Notification notification)
        {
            m_manager.Notify(id, notification);
        }
    }

    // The intents are started in order, so the last one ends on top with the others below it.
    public sealed class TaskStackBuilder : Java.Lang.Object
    {
        private readonly Context m_context;
        private readonly List<Intent> m_intents = new List<Intent>();

        private TaskStackBuilder(Context context)
        {
            m_context = context;
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder(context);
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            m_intents.Add(nextIntent);
            return this;
        }

        // As on Android: the task is cleared, and only the last intent's activity is created now.
        public void StartActivities()
        {
            Android.App.ActivityThread.StartTaskStack(m_context, new List<Intent>(m_intents));
        }
    }
}
