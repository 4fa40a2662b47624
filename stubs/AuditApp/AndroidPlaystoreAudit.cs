// Stand-in for the rating-prompt library (AuditApp): the prompt's settings, which the app sets at start, and a plain
// prompt (a dialog with the app's own texts) once the app has been used often and long enough. Rating itself is not
// rebuilt: "review" only closes the prompt for good.
using System;
using Android.App;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace AuditApp.Android
{
    public class AndroidPlaystoreAudit
    {
        private int m_useCount;
        private DateTime? m_firstUse;
        private DateTime m_notBefore = DateTime.MinValue;
        private bool m_isDone;
        private string m_message = "", m_remindLater = "", m_dontRemind = "", m_review = "";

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
            m_remindLater = aRemindLater;
            m_dontRemind = aDontRemind;
            m_review = aReview;
        }

        // Counts one use; shows the prompt once both thresholds have passed.
        public void Run(Activity aActivity)
        {
            m_useCount++;
            m_firstUse ??= DateTime.Now;
            if (!m_isDone && m_useCount >= UsesUntilPrompt && DateTime.Now - m_firstUse.Value >= TimeUntilPrompt && DateTime.Now >= m_notBefore)
            {
                ShowPrompt(aActivity);
            }
        }

        public void ShowPrompt(Activity aActivity)
        {
            new AlertDialog.Builder(aActivity)
                .SetMessage(m_message)
                .SetPositiveButton(m_review, (s, e) => m_isDone = true)
                .SetNegativeButton(m_dontRemind, (s, e) => m_isDone = true)
                .SetNeutralButton(m_remindLater, (s, e) => m_notBefore = DateTime.Now + RemindLaterTimeToWait)
                .Create().Show();
        }
    }
}
