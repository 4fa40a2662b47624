/*
 * Lists each learning activity whose content is stored on the device and works out, per activity,
 * how much disk space that content takes. Each activity is wrapped in an ActivityLocalAssetDetail,
 * which holds the size and its display text; the size starts unknown and the text shows a
 * calculating label. CalculateAssetSizeAsync measures one entry on a background task, stores the
 * result on the entry and raises AssetSizeCalculated so the screen can refresh it. DeleteLocalData
 * removes an entry's stored content and drops it from the list.
 */
using MelviTec.BusinessModel;
using MelviTec.InterfaceModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelviTec.ViewModel
{
    public class ActivityDownloadedAssetListViewModel
    {
        public string Title
        {
            get
            {
                return LanguageManager.LocalizedWord.ActivityData;
            }
        }

        public string InformationText
        {
            get
            {
                string lInfoText = LanguageManager.LocalizedInstruction.DownloadedAssetInformationText;
                // The localized text holds literal backslash-n pairs; they are turned into real
                // line breaks before display.
                lInfoText = lInfoText.Replace(@"\n", "\n");
                return lInfoText;
            }
        }

        /// <summary>
        /// Raised from the background task, not the caller's thread, after the entry's size and
        /// text have been updated.
        /// </summary>
        public event EventHandler<ActivityLocalAssetSizeCalculatedEventArgs> AssetSizeCalculated;

        public List<ActivityLocalAssetDetail> ActivityLocalAssetDetailList { get; private set; }

        /// <summary>
        /// Entries whose size is being calculated right now; it also serves as the lock object and
        /// keeps one calculation per entry in flight.
        /// </summary>
        private List<ActivityLocalAssetDetail> m_sizeCalculationActivityQueue = new List<ActivityLocalAssetDetail>();

        public ActivityDownloadedAssetListViewModel()
        {
            ActivityLocalAssetDetailList = new List<ActivityLocalAssetDetail>();

            List<LearningActivity> lStoredLocalDataActivities = LearningActivity.GetIsDownloadedLearningActivityList();

            // For each activity, create a view model for it.
            foreach (LearningActivity lLearningActivity in lStoredLocalDataActivities)
            {
                ActivityLocalAssetDetail lActivityLocalData = new ActivityLocalAssetDetail(lLearningActivity);
                ActivityLocalAssetDetailList.Add(lActivityLocalData);
            }
        }

        public void CalculateAssetSizeAsync(ActivityLocalAssetDetail aTargetActivity)
        {
            lock (m_sizeCalculationActivityQueue)
            {
                // Contains uses reference equality because ActivityLocalAssetDetail does not
                // override Equals, so a repeated request for the same entry while its task runs is
                // ignored; once the task removes it, a new request starts another calculation.
                if (!m_sizeCalculationActivityQueue.Contains(aTargetActivity))
                {
                    m_sizeCalculationActivityQueue.Add(aTargetActivity);

                    Task.Run(() =>
                    {
                        // Calculate the size of the files.
                        long lSizeOfDownloadedAssets = aTargetActivity.AssociatedActivity.CalculateDownloadedLocalAssetSize(true);
                        // Setting the size also rebuilds ActivityDownloadedSizeText, so the text
                        // is current before the event fires.
                        aTargetActivity.ActivityDownloadedSize = lSizeOfDownloadedAssets;

                        lock (m_sizeCalculationActivityQueue)
                        {
                            m_sizeCalculationActivityQueue.Remove(aTargetActivity);
                        }

                        // Notify size calculation result.
                        if (AssetSizeCalculated != null)
                        {
                            AssetSizeCalculated(this, new ActivityLocalAssetSizeCalculatedEventArgs(aTargetActivity));
                        }
                    });
                }
            }
        }

        public void DeleteLocalData(ActivityLocalAssetDetail aTargetData)
        {
            aTargetData.AssociatedActivity.DeleteLocalAsset(true, false, false);
            ActivityLocalAssetDetailList.Remove(aTargetData);

            Utility.ClearAllDownloadManagerCache();
        }

        public class ActivityLocalAssetSizeCalculatedEventArgs : EventArgs
        {
            public ActivityLocalAssetDetail Activity { get; set; }

            public ActivityLocalAssetSizeCalculatedEventArgs(ActivityLocalAssetDetail aActivity)
            {
                Activity = aActivity;
            }
        }

        public class ActivityLocalAssetDetail
        {
            public LearningActivity AssociatedActivity { get; private set; }

            public string ActivityName
            {
                get
                {
                    return AssociatedActivity.Title;
                }
            }

            /// <summary>
            /// Null means not yet measured; the text then shows the calculating label.
            /// </summary>
            private long? m_activityDownloadedSize;
            public long? ActivityDownloadedSize
            {
                get
                {
                    return m_activityDownloadedSize;
                }
                set
                {
                    m_activityDownloadedSize = value;

                    // Update the displayed text for the size.
                    UpdateActivityDownloadedSizeText();
                }
            }

            private string m_activityDownloadedSizeText;
            public string ActivityDownloadedSizeText
            {
                get
                {
                    return m_activityDownloadedSizeText;
                }
            }

            private void UpdateActivityDownloadedSizeText()
            {
                if (m_activityDownloadedSize == null)
                {
                    m_activityDownloadedSizeText = LanguageManager.LocalizedWord.Calculating;
                }
                else
                {
                    // Converts bytes to MB by dividing by 1024 squared; 5,242,880 bytes gives 5.0.
                    double lSizeInMb = m_activityDownloadedSize.Value / Math.Pow(1024, 2);

                    // Thresholds: over 1024 MB shows GB with one decimal (2,147,483,648 bytes is
                    // 2048 MB, shown as 2.0 GB); under 1 MB shows a fixed label; 1 to under 10 MB
                    // keeps one decimal; 10 to 1024 MB inclusive is rounded to a whole number, so
                    // exactly 1024 MB shows as 1024 MB.
                    if (lSizeInMb > 1024)
                    {
                        m_activityDownloadedSizeText = LanguageManager.LocalizedWord.LearningActivitySizeInGB(string.Format("{0:0.0}", lSizeInMb / 1024));
                    }
                    else if (lSizeInMb < 1)
                    {
                        m_activityDownloadedSizeText = LanguageManager.LocalizedWord.LearningActivitySizeLessThanOneMB;
                    }
                    else if (lSizeInMb < 10)
                    {
                        m_activityDownloadedSizeText = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0.0}", lSizeInMb));
                    }
                    else
                    {
                        m_activityDownloadedSizeText = LanguageManager.LocalizedWord.LearningActivitySizeInMB(string.Format("{0:0}", lSizeInMb));
                    }
                }
            }


            public ActivityLocalAssetDetail(LearningActivity aAssociatedActivity)
            {
                AssociatedActivity = aAssociatedActivity;

                // Fills the text right away, so a new entry shows the calculating label until its
                // size is set.
                UpdateActivityDownloadedSizeText();
            }
        }
    }
}
