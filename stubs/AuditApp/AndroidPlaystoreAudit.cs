// Stand-in for the rating-prompt library (AuditApp): the prompt's settings, which the app sets at start.
using System;

namespace AuditApp.Android
{
    public class AndroidPlaystoreAudit
    {
        private AndroidPlaystoreAudit()
        {
        }

        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        // How often the app must be used, and how long since its first use, before the prompt shows.
        public int UsesUntilPrompt { get; set; }

        public TimeSpan TimeUntilPrompt { get; set; }

        // How long "remind me later" waits.
        public TimeSpan RemindLaterTimeToWait { get; set; }
    }
}
