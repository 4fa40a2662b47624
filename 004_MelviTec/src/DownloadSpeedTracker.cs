/*
 * Measures download throughput in bytes per second over two windows, a short one of at least 3
 * seconds and a long one of at least 15. Callers report each chunk through
 * IncrementBytesDownloaded. Each window adds up bytes until its interval has passed, then stores
 * those bytes divided by the real elapsed seconds and starts a new window. DownloadSpeedUpdated is
 * raised when either speed was computed. StartTracking, which the constructor also runs, resets
 * both windows and clears both speeds to null.
 */
using System;

namespace MelviTec
{
    public class DownloadSpeedTracker
    {
        private long ShortTermBytesDownloaded;
        private long LongTermBytesDownloaded;

        private DateTime ShortTermDownloadStartTime;
        private DateTime LongTermDownloadStartTime;

        /// <summary>
        /// Both speeds stay null until their first window closes after StartTracking.
        /// </summary>
        public double? LastShortTermDownloadSpeed { get; private set; }
        public double? LastLongTermDownloadSpeed { get; private set; }

        public event EventHandler<EventArgs> DownloadSpeedUpdated;

        public DownloadSpeedTracker()
        {
            StartTracking();
        }

        public void StartTracking()
        {
            ShortTermDownloadStartTime = DateTime.Now;
            LongTermDownloadStartTime = DateTime.Now;

            ShortTermBytesDownloaded = 0;
            LongTermBytesDownloaded = 0;

            LastShortTermDownloadSpeed = null;
            LastLongTermDownloadSpeed = null;
        }

        public void IncrementBytesDownloaded(long aBytesToIncrement)
        {
            DateTime currentTime = DateTime.Now;
            
            bool speedCalculated = false;

            // The bytes from this call count toward a window that closes during this same call.
            ShortTermBytesDownloaded = ShortTermBytesDownloaded + aBytesToIncrement;
            LongTermBytesDownloaded = LongTermBytesDownloaded + aBytesToIncrement;
            

            // A speed is computed only when a call arrives after the window has passed. The
            // divisor is the real elapsed time, not 3: for example, 6,000,000 bytes over 4.0 s
            // gives 1,500,000 bytes per second.
            if (currentTime >= ShortTermDownloadStartTime.AddSeconds(3))
            {
                TimeSpan elapsedDownloadTime = currentTime - ShortTermDownloadStartTime;
                double elapsedDownloadTimeInSeconds = elapsedDownloadTime.TotalSeconds;

                LastShortTermDownloadSpeed = ((double)ShortTermBytesDownloaded / elapsedDownloadTimeInSeconds);
                speedCalculated = true;

                // The next window starts at this call's time, so it counts only bytes reported
                // after this call.
                ShortTermDownloadStartTime = currentTime;
                ShortTermBytesDownloaded = 0;
            }

            if (currentTime >= LongTermDownloadStartTime.AddSeconds(15))
            {
                TimeSpan elapsedDownloadTime = currentTime - LongTermDownloadStartTime;
                double elapsedDownloadTimeInSeconds = elapsedDownloadTime.TotalSeconds;

                LastLongTermDownloadSpeed = ((double)LongTermBytesDownloaded / elapsedDownloadTimeInSeconds);
                speedCalculated = true;

                LongTermDownloadStartTime = currentTime;
                LongTermBytesDownloaded = 0;
            }

            // The event fires at most once per call, even when both windows close together, and
            // handlers read the Last... properties.
            if (speedCalculated && DownloadSpeedUpdated != null)
            {
                DownloadSpeedUpdated(this, EventArgs.Empty);
            }
        }
    }
}
