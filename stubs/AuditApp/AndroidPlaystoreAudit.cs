// Stand-in for the rating-prompt library (AuditApp): the prompt's settings, which the app sets at start,
// its texts (Localize), and the prompt itself. Run counts the app's uses (one a process) and shows the
// prompt once the app has been used often and long enough, unless the user declined it or asked to be
// reminded later; ShowPrompt shows it at once. The counts live in the app's shared preferences.
using System;
using System.Globalization;
using Android.App;
using Android.Content;

namespace AuditApp.Android
{
    public class AndroidPlaystoreAudit
    {
        private const string c_preferencesName = "AuditApp.AndroidPlaystoreAudit";
        private const string c_useCountKey = "UseCount";
        private const string c_firstUseKey = "FirstUseUtc";
        private const string c_remindAfterKey = "RemindAfterUtc";
        private const string c_declinedKey = "Declined";

        private bool m_isUseCounted;

        private string m_message = "Would you like to review this app?";
        private string m_remindLaterText = "Remind me later";
        private string m_dontRemindText = "Don't remind me";
        private string m_reviewText = "Review app";

        private AndroidPlaystoreAudit()
        {
        }

        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        // How often the app must be used, and how long since its first use, before the prompt shows.
        public int UsesUntilPrompt { get; set; }

        public TimeSpan TimeUntilPrompt { get; set; }

        // How long "remind me later" waits.
        public TimeSpan RemindLaterTimeToWait { get; set; }

        public void Localize(string aMessage, string aRemindLaterText, string aDontRemindText, string aReviewText)
        {
            m_message = aMessage;
            m_remindLaterText = aRemindLaterText;
            m_dontRemindText = aDontRemindText;
            m_reviewText = aReviewText;
        }

        public void Run(Activity aActivity)
        {
            ISharedPreferences lPreferences = aActivity.GetSharedPreferences(c_preferencesName, FileCreationMode.Private);
            DateTime lNow = DateTime.UtcNow;

            if (!m_isUseCounted)
            {
                m_isUseCounted = true;
                ISharedPreferencesEditor lEditor = lPreferences.Edit();
                lEditor.PutInt(c_useCountKey, lPreferences.GetInt(c_useCountKey, 0) + 1);
                if (!lPreferences.Contains(c_firstUseKey))
                {
                    lEditor.PutString(c_firstUseKey, lNow.ToString("o", CultureInfo.InvariantCulture));
                }
                lEditor.Commit();
            }

            if (lPreferences.GetBoolean(c_declinedKey, false))
            {
                return;
            }

            if (lPreferences.Contains(c_remindAfterKey))
            {
                if (lNow < ReadTime(lPreferences, c_remindAfterKey))
                {
                    return;
                }
            }
            else if (lPreferences.GetInt(c_useCountKey, 0) < UsesUntilPrompt || lNow - ReadTime(lPreferences, c_firstUseKey) < TimeUntilPrompt)
            {
                return;
            }

            ShowPrompt(aActivity);
        }

        public void ShowPrompt(Activity aActivity)
        {
            ISharedPreferences lPreferences = aActivity.GetSharedPreferences(c_preferencesName, FileCreationMode.Private);

            new AndroidX.AppCompat.App.AlertDialog.Builder(aActivity)
                .SetMessage(m_message)
                .SetPositiveButton(m_reviewText, (sender, e) =>
                {
                    lPreferences.Edit().PutBoolean(c_declinedKey, true).Commit();
                    aActivity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + aActivity.PackageName)));
                })
                .SetNeutralButton(m_remindLaterText, (sender, e) =>
                {
                    lPreferences.Edit().PutString(c_remindAfterKey, (DateTime.UtcNow + RemindLaterTimeToWait).ToString("o", CultureInfo.InvariantCulture)).Commit();
                })
                .SetNegativeButton(m_dontRemindText, (sender, e) =>
                {
                    lPreferences.Edit().PutBoolean(c_declinedKey, true).Commit();
                })
                .Create()
                .Show();
        }

        private static DateTime ReadTime(ISharedPreferences aPreferences, string aKey)
        {
            return DateTime.Parse(aPreferences.GetString(aKey, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
