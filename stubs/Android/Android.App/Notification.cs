// Stand-in for the Android platform (no Android here): notifications. There is no status bar: the
// notification manager keeps the channels and the notifications posted to it, which a host shows and
// taps (ActivityThread.TapNotification sends the notification's PendingIntent).
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    /// <summary>
    /// Keeps notifications in memory. NotificationManager stores channels by id and posted
    /// notifications by id, and a later Notify with the same id replaces the earlier one.
    /// </summary>
    public sealed class Notification : Java.Lang.Object
    {
        internal string Title { get; set; }

        internal string Text { get; set; }

        internal PendingIntent ContentIntent { get; set; }

        internal bool AutoCancel { get; set; }
    }

    public sealed class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }

        public string Description { get; set; }

        public int LightColor { get; set; }

        /// <summary>
        /// Empty here, so the setting is dropped; Android records it on the channel.
        /// </summary>
        public void EnableLights(bool lights)
        {
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        private readonly Dictionary<string, NotificationChannel> m_channels = new Dictionary<string, NotificationChannel>();
        private readonly Dictionary<int, Notification> m_notifications = new Dictionary<int, Notification>();


        internal IReadOnlyDictionary<int, Notification> Notifications
        {
            get { return m_notifications; }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            m_channels[channel.Id] = channel;
        }

        public void CreateNotificationChannels(IList<NotificationChannel> channels)
        {
            foreach (NotificationChannel lChannel in channels)
            {
                CreateNotificationChannel(lChannel);
            }
        }

        public void Notify(int id, Notification notification)
        {
            m_notifications[id] = notification;
        }

        internal void Cancel(int id)
        {
            m_notifications.Remove(id);
        }

        public void CancelAll()
        {
            m_notifications.Clear();
        }
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent[] intents)
        {
            Intents = intents;
        }

        internal Intent[] Intents { get; }

        /// <summary>
        /// Context, request code and flags are ignored here; Android uses them to match, or with
        /// CancelCurrent to cancel, an existing PendingIntent.
        /// </summary>
        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            return new PendingIntent(intents);
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 0x1,
        Vibrate = 0x2,
    }

    public enum NotificationImportance
    {
        Default = 3,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        CancelCurrent = 0x10000000,
    }
}
