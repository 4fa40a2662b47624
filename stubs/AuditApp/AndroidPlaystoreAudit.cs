// Stand-in for the rating-prompt library (AuditApp): the prompt's settings, which the app sets at start,
// its texts, the count of uses kept in the app's preferences, and the prompt itself (a dialog whose
// buttons open the store page, wait the remind-later time, or stop the prompt for good).
using System;
using System.Globalization;
using Android.App;
using Android.Content;

namespace AuditApp.Android
{
    public class AndroidPlaystoreAudit
    {
        private const string PreferencesName = "AuditApp";
        private const string UseCountKey = "UseCount";
        private const string FirstUseKey = "FirstUse";
        private const string RemindLaterKey = "RemindLater";
        private const string DoNotPromptKey = "DoNotPrompt";

        private string m_message = "If you enjoy this app, please take a moment to review it.";
        private string m_remindLaterText = "Remind me later";
        private string m_dontRemindText = "No, thanks";
        private string m_reviewText = "Review";

        private AndroidPlaystoreAudit()
        {
        }

        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        // How often the app must be used, and how long since its first use, before the prompt shows.
        public int UsesUntilPrompt { get; set; }

        public TimeSpan TimeUntilPrompt { get; set; }

        // How long "remind me later" waits.
        public TimeSpan RemindLaterTimeToWait { get; set; }

        public void Localize(string aMessage, string aRemindLater, string aDontRemind, string aReview)
        {
            m_message = aMessage;
            m_remindLaterText = aRemindLater;
            m_dontRemindText = aDontRemind;
            m_reviewText = aReview;
        }

        // One use of the app: counted, and the prompt shows once the uses and the time are reached,
        // unless the user reviewed, declined, or asked to be reminded later and that time has not passed.
        public void Run(Activity aActivity)
        {
            ISharedPreferences lPreferences = aActivity.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
            if (lPreferences.GetBoolean(DoNotPromptKey, false))
            {
                return;
            }

            DateTime lNow = DateTime.UtcNow;
            int lUseCount = lPreferences.GetInt(UseCountKey, 0) + 1;
            DateTime lFirstUse = ReadDate(lPreferences, FirstUseKey) ?? lNow;
            lPreferences.Edit().PutInt(UseCountKey, lUseCount).PutString(FirstUseKey, lFirstUse.ToString("o", CultureInfo.InvariantCulture)).Commit();

            DateTime? lRemindLater = ReadDate(lPreferences, RemindLaterKey);
            bool lIsDue = lRemindLater.HasValue
                ? lNow - lRemindLater.Value >= RemindLaterTimeToWait
                : lUseCount >= UsesUntilPrompt && lNow - lFirstUse >= TimeUntilPrompt;
            if (lIsDue)
            {
                ShowPrompt(aActivity);
            }
        }

        public void ShowPrompt(Activity aActivity)
        {
            ISharedPreferences lPreferences = aActivity.GetSharedPreferences(PreferencesName, FileCreationMode.Private);
            new AndroidX.AppCompat.App.AlertDialog.Builder(aActivity)
                .SetMessage(m_message)
                .SetPositiveButton(m_reviewText, (sender, e) =>
                {
                    lPreferences.Edit().PutBoolean(DoNotPromptKey, true).Commit();
                    Intent lStoreIntent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + aActivity.PackageName));
                    lStoreIntent.AddFlags(ActivityFlags.NewTask);
                    aActivity.StartActivity(lStoreIntent);
                })
                .SetNeutralButton(m_remindLaterText, (sender, e) =>
                {
                    lPreferences.Edit().PutString(RemindLaterKey, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)).Commit();
                })
                .SetNegativeButton(m_dontRemindText, (sender, e) =>
                {
                    lPreferences.Edit().PutBoolean(DoNotPromptKey, true).Commit();
                })
                .Create()
                .Show();
        }

        private static DateTime? ReadDate(ISharedPreferences aPreferences, string aKey)
        {
            string lValue = aPreferences.GetString(aKey, null);
            if (string.IsNullOrEmpty(lValue))
            {
                return null;
            }
            return DateTime.Parse(lValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
