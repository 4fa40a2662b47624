/*
 * Shows messages to the user on Android in three forms: a toast inside the app, a plain system
 * notification, and a notification whose tap rebuilds a screen stack that ends at a downloaded
 * learning activity. Both notification methods post on the same static channel ID with
 * notification ID 1. Each new notification from this class therefore replaces the one it posted
 * before. The cancel method clears every notification of the app. On Android 8.0 (API 26) and
 * later the channel is created before each post; older versions post through the compat manager
 * without a channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using AndroidX.Core.App;

using MelviTec.BusinessModel;

using MelviTec;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    public class Implementation_AppNotificationManager : AppNotificationManager.IAppNotificationManager
    {
        /// <summary>
        /// Generated from a new GUID once per process, so the channel ID is different after every
        /// app restart. The builder and the channel in both notification methods must use this same
        /// value.
        /// </summary>
        static string m_notificationChannelID = System.Guid.NewGuid().ToString();

        public void ClearAppNotification()
        {
            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            notificationManager.CancelAll();
        }

        public void ShowInAppNotificationMessage(string aText, double aDismissAfter)
        {
            ToastLength _toastLength = ToastLength.Short;
            // Durations above 3.5 seconds choose the long toast, and anything up to and including
            // 3.5 chooses the short one: 2 gives Short, 3.5 gives Short, 5 gives Long.
            if (aDismissAfter > 3.5)
            {
                _toastLength = ToastLength.Long;
            }

            // Toasts go through the main-thread helper, so this method can be called from
            // background work.
            Utility.InvokeOnMainThread(() =>
            {
                Toast.MakeText(AppDelegateBase.CurrentApplication.ApplicationContext, aText, _toastLength).Show();
            });
        }

        public void ShowLocalDeviceNotification(string aTitle, string aBody)
        {
            Utility.InvokeOnMainThread(() =>
            {
                Notification notification = new NotificationCompat.Builder(Application.Context, m_notificationChannelID)
                .SetContentTitle(aTitle)
                .SetContentText(aBody)
                .SetSmallIcon(Resource.Drawable.notification_client_logo)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                .SetAutoCancel(true)
                .Build();

                if ((int)Build.VERSION.SdkInt >= Build.VERSION_CODES.O)
                {
                    var notificationChannel = new NotificationChannel(m_notificationChannelID, "Local Notification", NotificationImportance.Default);

                    NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                    notificationManager.Notify(1, notification);
                }
                else
                {
                    NotificationManagerCompat.From(Application.Context).Notify(1, notification);
                }
            });
        }

        public void ShowLocalDeviceNotificationActivityDownloaded(LearningActivity aDownloadedActivity, string aBody)
        {
            List<Intent> intent = new List<Intent>();

            List<int> parentIDs = new List<int>();

            var tmpActivity = aDownloadedActivity;

            // Walks up the parent chain until an activity has no ParentID, collecting IDs from the
            // nearest parent upward. For C under B under A, parentIDs ends as [B, A].
            while (tmpActivity.ParentID.HasValue)
            {
                System.Console.WriteLine("ParentID: " + tmpActivity.ParentID.Value.ToString());

                parentIDs.Add(tmpActivity.ParentID.Value);

                tmpActivity = LearningActivity.GetLearningActivityByLearningActivityID(tmpActivity.ParentID.Value);
            }

            // The back stack starts with the course list. When the course catalog is enabled it
            // starts with the catalog, followed by the course list set to the my-courses type. The
            // user ID and catalog type are passed through the shared state singleton, not as
            // intent extras.
            if (!AppConfig.DoCourseCatalog)
            {
                // MVVM
                Intent Courses =
                    new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                AndroidStateActivity.Instance.UserID = AppSession.LoggedInUser.UserID;

                intent.Add(Courses);
            }
            else
            {
                // MVVM
                Intent CourseCatalog =
                    new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseCatalogView));
                AndroidStateActivity.Instance.UserID = AppSession.LoggedInUser.UserID;

                intent.Add(CourseCatalog);
                // MVVM
                Intent Courses =
                    new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityCourseListView));
                AndroidStateActivity.Instance.UserID = AppSession.LoggedInUser.UserID;
                AndroidStateActivity.Instance.CourseCatalogType =
                    ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses;

                intent.Add(Courses);
            }

            User loggedInUser = AppSession.LoggedInUser;
            var parentUserLearningActivity = new List<UserLearningActivity>();

            if (parentIDs.Count() > 0)
            {
                // Iterates from the end so the root ancestor comes first: with parentIDs [B, A] it
                // adds a detail intent for A, then one for B. These intents carry no extras; the
                // matching user activities are collected into parentUserLearningActivity in the
                // same order.
                for (int i = parentIDs.Count() - 1; i >= 0; i--)
                {
                    Intent parentDetailActivity =
                        new Intent(AppDelegateBase.CurrentActivity, typeof(ActivityDetailView));

                    UserLearningActivity parent = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(loggedInUser.UserID, parentIDs[i]);

                    parentUserLearningActivity.Add(parent);

                    intent.Add(parentDetailActivity);
                }
            }

            // Stored on the singleton next to the detail intents, in the same root-first order.
            // The list is empty when the downloaded activity has no parent.
            AndroidStateActivity.Instance.NotificationHandlerParentUserActivityDetailStack = parentUserLearningActivity;

            Intent myDownloadedActivity =
                new Intent(AppDelegateBase.CurrentActivity, typeof(
                    DownloadedActivityNotificationHandlerActivity));

            // These extras mark the launch as coming from a notification and name the downloaded
            // activity for the handler screen. That screen is added last, so it sits on top of the
            // stack.
            myDownloadedActivity.PutExtra("fromNotification", true);
            myDownloadedActivity.PutExtra("LearningActivityID", aDownloadedActivity.LearningActivityID);

            intent.Add(myDownloadedActivity);

            // GetActivities starts the whole array as one task stack with the last intent in
            // front. Request code 0 with CancelCurrent cancels any earlier pending intent of this
            // kind before creating the new one.
            PendingIntent pendingIntent = PendingIntent.GetActivities(Application.Context, 0, intent.ToArray(), PendingIntentFlags.CancelCurrent);

            // Unlike ShowLocalDeviceNotification, this build and post run on the calling thread.
            // The title is taken from the downloaded activity.
            Notification notification = new NotificationCompat.Builder(Application.Context, m_notificationChannelID)
        .SetContentTitle(aDownloadedActivity.Title)
                .SetContentText(aBody)
                .SetSmallIcon(Resource.Drawable.notification_client_logo)
                .SetPriority(NotificationCompat.PriorityHigh)
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate)
                .SetAutoCancel(true)
                .SetContentIntent(pendingIntent)
                .Build();

            if ((int)Build.VERSION.SdkInt >= Build.VERSION_CODES.O)
            {
                var notificationChannel = new NotificationChannel(m_notificationChannelID, "Local Notification", NotificationImportance.Default);

                NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
                notificationManager.CreateNotificationChannel(notificationChannel);
                notificationManager.Notify(1, notification);
            }
            else
            {
                NotificationManagerCompat.From(Application.Context).Notify(1, notification);
            }
        }
    }
}
