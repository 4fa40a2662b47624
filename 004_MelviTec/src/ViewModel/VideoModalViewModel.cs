/*
 * Tracks playback of one video asset within a user's learning activity so it can be saved as view
 * history. It keeps two measures: VideoTimeElapsed, the furthest playback position reported, and
 * VideoEngagementTime, the saved engagement seconds plus the time on a stopwatch that the view
 * starts and stops. UpdateViewHistoryRecord writes both through MarkAssetViewedTime and then
 * clears the stopwatch, since its seconds have now been passed to the saved record.
 */
using System.Diagnostics;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public class VideoModalViewModel
    {
        public UserLearningActivity ManagedUserLearningActivity { get; set; }

        public LearningActivityAsset CurrentlyPlayingAsset { get; private set; }

        public LearningActivityAssetViewHistory AssetViewHistory { get; private set; }

        public int VideoTimeElapsed { get; private set; }

        private int LastSavedVideoEngagementTime
        {
            get
            {
                if (this.AssetViewHistory != null && this.AssetViewHistory.EngagementTimeInSeconds.HasValue)
                {
                    return this.AssetViewHistory.EngagementTimeInSeconds.Value;
                }
                return 0;
            }
        }

        public int VideoEngagementTime
        {
            get
            {
                // Example: the saved record holds 40 s and the stopwatch has run 12.7 s since the
                // last save, giving 40 + 12 = 52, because the cast drops the fraction.
                return this.LastSavedVideoEngagementTime + (int)this.m_engagementTimeStopwatch.Elapsed.TotalSeconds;
            }
        }

        private Stopwatch m_engagementTimeStopwatch = new Stopwatch();

        public VideoModalViewModel(LearningActivityAsset aVideoAsset, UserLearningActivity aManagedUserLearningActivity)
        {
            this.CurrentlyPlayingAsset = aVideoAsset;

            this.ManagedUserLearningActivity = aManagedUserLearningActivity;

            this.AssetViewHistory = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetID(this.ManagedUserLearningActivity.UserLearningActivityID, this.CurrentlyPlayingAsset.LearningActivityAssetID);
            // Resumes from the stored position, or from 0 when there is no history record or no
            // stored position.
            this.VideoTimeElapsed = (this.AssetViewHistory == null || this.AssetViewHistory.ElapsedTimeInSeconds == null) ? 0 : this.AssetViewHistory.ElapsedTimeInSeconds.Value;
        }

        public void SetVideoTimeElapsed(int aTimeElapsed)
        {
            // Only set the TimeElapsed if aVideoTimeElapsed is greater than the current TimeElapsed.
            if (aTimeElapsed > this.VideoTimeElapsed)
            {
                this.VideoTimeElapsed = aTimeElapsed;
            }
        }

        public void StartTrackingEngagementTime()
        {
            this.m_engagementTimeStopwatch.Start();
        }

        public void StopTrackingEngagementTime()
        {
            this.m_engagementTimeStopwatch.Stop();
        }

        public void UpdateViewHistoryRecord()
        {
            // The record returned here replaces the one held, so LastSavedVideoEngagementTime
            // reads from it from now on.
            this.AssetViewHistory = this.ManagedUserLearningActivity.MarkAssetViewedTime(
                this.CurrentlyPlayingAsset, this.AssetViewHistory, this.VideoTimeElapsed, this.VideoEngagementTime);

            // If stopwatch is currently running, restart the ticking.
            if (this.m_engagementTimeStopwatch.IsRunning)
            {
                // Restart zeroes the count but keeps timing, so seconds already saved are not
                // counted twice while playback goes on.
                this.m_engagementTimeStopwatch.Restart();
            }
            // If not, reset the ticking.
            else
            {
                this.m_engagementTimeStopwatch.Reset();
            }
        }

        public string BackgroundColor
        {
            get
            {
                return "#000000";
            }
        }
    }
}
