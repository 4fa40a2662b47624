/*
 * Tracks how long a user has viewed one learning-activity asset and for how long they were engaged
 * with it, then writes both into the asset's view-history record. The constructor loads the saved
 * history through ReloadData. Engagement is the saved seconds plus a stopwatch that callers start
 * and stop. UpdateViewHistoryRecord saves the totals and zeroes the stopwatch.
 */
using System;
using System.Diagnostics;
using MelviTec.BusinessModel;


namespace MelviTec.ViewModel
{
    public class ActivityDocumentDetailViewModel
    {
        public UserLearningActivity ManagedUserLearningActivity { get; private set; }
        public LearningActivityAsset AssetToDisplay { get; private set; }
        public LearningActivityAssetViewHistory CurrentAssetViewHistory { get; private set; }

        public int TimeElapsed { get; private set; }
        int LastSavedAssetEngagementTime => CurrentAssetViewHistory?.EngagementTimeInSeconds ?? 0;
        public int AssetEngagementTime { 
            get {
                // Adds the live stopwatch seconds, truncated to whole seconds, to the last saved
                // value. For example, 30 saved plus 12.7 running gives 42.
                return LastSavedAssetEngagementTime + (int) m_engagementTimeStopwatch.Elapsed.TotalSeconds; 
            }
        }
        Stopwatch m_engagementTimeStopwatch = new Stopwatch();
        
        const string c_ControlOverlayBackgroundColor = "#73FFFFFF";
        public string ControlOverlayBackgroundColor { get; private set; }

        public ActivityDocumentDetailViewModel(LearningActivityAsset aAssetToDisplay, UserLearningActivity aUserLearningActivity)
        {
            AssetToDisplay = aAssetToDisplay;
            ManagedUserLearningActivity = aUserLearningActivity;

            ControlOverlayBackgroundColor = c_ControlOverlayBackgroundColor;
            
            // This must come after both fields are assigned, since ReloadData reads their IDs.
            ReloadData();
        }

        public string NoCaptionText { get { return LanguageManager.LocalizedWord.NoCaption; } }

        public void ReloadData() 
        {
            CurrentAssetViewHistory = LearningActivityAssetViewHistory.GetItemByUserLearningActivityIDAndLearningActivityAssetID(ManagedUserLearningActivity.UserLearningActivityID, AssetToDisplay.LearningActivityAssetID);
            // When no history record exists, elapsed time starts at 0.
            TimeElapsed = CurrentAssetViewHistory?.ElapsedTimeInSeconds ?? 0;
        }

        public void SetTimeElapsed(int aTimeElapsed) 
        {
            Console.WriteLine("ActivityDocumentDetailViewModel SetTimeElapsed - " + aTimeElapsed.ToString());

            // Elapsed time only moves forward. After 40, a call with 25 keeps 40.
            if(aTimeElapsed > TimeElapsed) {
                Console.WriteLine("ActivityDocumentDetailViewModel aTimeElapsed > TimeElapsed - " + aTimeElapsed.ToString());
                TimeElapsed = aTimeElapsed;
            }
        }

        public void StartTrackingEngagementTime() {
            Console.WriteLine($"ActivityDocumentDetailViewModel StartTrackingEngagementTime - {AssetEngagementTime}s");

            if (!m_engagementTimeStopwatch.IsRunning) {
                m_engagementTimeStopwatch.Start();
            }
        }

        public void StopTrackingEngagementTime() {
            Console.WriteLine($"ActivityDocumentDetailViewModel StopTrackingEngagementTime - {AssetEngagementTime}s");

            if (m_engagementTimeStopwatch.IsRunning) {
                m_engagementTimeStopwatch.Stop();
            }
        }

        public void UpdateViewHistoryRecord()
        {
            // The stopwatch is zeroed after saving, so the next total counts only new time on top
            // of the returned record's saved seconds. Restart keeps it timing if it was running.
            CurrentAssetViewHistory = ManagedUserLearningActivity.MarkAssetViewedTime(AssetToDisplay, CurrentAssetViewHistory, TimeElapsed, AssetEngagementTime, true);

            if (m_engagementTimeStopwatch.IsRunning) {
                m_engagementTimeStopwatch.Restart();
            } else {
                m_engagementTimeStopwatch.Reset();
            }

            Console.WriteLine($"ActivityDocumentDetailViewModel UpdateViewHistoryRecord - Elapsed {TimeElapsed} - Engaged {AssetEngagementTime}");
        }
    }
}
