using System;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using MelviTec.BusinessModel;

namespace MelviTec
{
    /// <summary>
    /// Manages the download of activity covers in a proper serial manner to not impact the network too much
    /// </summary>
	public class ActivityAssetDownloadManager
	{
		/// <summary>
		/// cover download queue
		/// </summary>
		private static List<LearningActivity> m_coverDownloadQueue = new List<LearningActivity>();
		/// <summary>
		/// The item currently downloading, already taken off the queue. A non-null value means a
		/// worker task is active, and that is what stops a second worker from starting.
		/// </summary>
		private static LearningActivity m_coverDownloadCurrentItem = null;

        /// <summary>
        /// The cover download complete event.
        /// </summary>
        public static event EventHandler<CoverDownloadCompletedEventArgs> CoverDownloadComplete;

        /// <summary>
        /// Cover Download complete Arguments, telling what is the completed download
        /// </summary>
        public class CoverDownloadCompletedEventArgs : EventArgs
        {
            /// <summary>
            /// Which learning activity's cover has completed downloadin
            /// </summary>
            /// <value>The completed learning activity.</value>
            public LearningActivity CompletedLearningActivity { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="MelviTec.ActivityAssetDownloadManager+CoverDownloadCompletedEventArgs"/> class.
            /// </summary>
            /// <param name="aCompletedActivity">A completed activity.</param>
            public CoverDownloadCompletedEventArgs(LearningActivity aCompletedActivity)
            {
                CompletedLearningActivity = aCompletedActivity;
            }
        }

        public ActivityAssetDownloadManager()
        {
            
        }

        /// <summary>
        /// Starts the cover download.
        /// </summary>
        /// <param name="aActivityToDownload">A activity to download.</param>
        /// <param name="aDoPrioritizeDownload">If set to <c>true</c> a do prioritize download.</param>
        public static void StartCoverDownload(LearningActivity aActivityToDownload, bool aDoPrioritizeDownload)
        {
            lock (m_coverDownloadQueue)
            {
                // Duplicates are detected by download URL rather than by object, so two activities
                // sharing a cover URL count as one download.
                int lExistingIndex = m_coverDownloadQueue.FindIndex((x) => x.CoverImageDownloadURL == aActivityToDownload.CoverImageDownloadURL);
                // A queued item asked for at normal priority is left where it is, and the request
                // is dropped.
                if (lExistingIndex >= 0 && aDoPrioritizeDownload)
                {
                    // if it's already in the queue and we want to prioritize it
                    m_coverDownloadQueue.RemoveAt(lExistingIndex);
                    // The incoming object replaces the queued one, so the completion event reports
                    // the activity from the most recent request.
                    m_coverDownloadQueue.Insert(index: 0, item: aActivityToDownload);

                    // start the download
                    InternalStartCoverDownload();
                }
                else
                {
                    // A URL that is already downloading is not queued again, even with priority,
                    // and no completion event comes for the second request.
                    if (lExistingIndex == -1 && (m_coverDownloadCurrentItem == null || m_coverDownloadCurrentItem.CoverImageDownloadURL != aActivityToDownload.CoverImageDownloadURL))
                    {
                        if (aDoPrioritizeDownload)
                        {
                            m_coverDownloadQueue.Insert(index: 0, item: aActivityToDownload);
                        }
                        else
                        {
                            m_coverDownloadQueue.Add(aActivityToDownload);
                        }

                        // Does nothing while a worker is running. The new item waits in the queue
                        // until that worker picks it up.
                        InternalStartCoverDownload();
                    }
                }
            }
        }

        /// <summary>
        /// Internals the start cover download.
        /// </summary>
        private static void InternalStartCoverDownload()
        {
            // The lock is reentrant, so calling this from inside StartCoverDownload's lock on the
            // same object does not deadlock.
            lock (m_coverDownloadQueue)
            {
                // if it is not already downloading
                if (m_coverDownloadCurrentItem == null && m_coverDownloadQueue.Count > 0)
                {
                    m_coverDownloadCurrentItem = m_coverDownloadQueue[0];
                    m_coverDownloadQueue.RemoveAt(0);

                    // Only one task runs at a time. It keeps pulling from the queue until the
                    // queue is empty, which gives strictly serial downloads.
                    Task.Run(() =>
                    {
                        WebClient lClient = new WebClient();
                        while (m_coverDownloadCurrentItem != null)
                        {
                            try
                            {
                                string lFileRelativePath = m_coverDownloadCurrentItem.CoverImageFilePath;
                                string lFileAbsolutePath = FileUtility.GetAbsoluteFilePath(lFileRelativePath);
                                string lDirectory = Path.GetDirectoryName(lFileAbsolutePath);

                                // Any earlier file is deleted first, so a download that fails
                                // leaves no file instead of a stale one.
                                if (File.Exists(lFileAbsolutePath))
                                {
                                    File.Delete(lFileAbsolutePath);
                                }

                                FileUtility.EnsureDirectoryExist(lDirectory, true);

                                AppLogger.Debug($"Downloading cover image for Activity [{m_coverDownloadCurrentItem.Title}]");

                                // This call blocks the worker thread. Completion handlers run on
                                // that same thread, not on the main thread.
                                lClient.DownloadFile(m_coverDownloadCurrentItem.CoverImageDownloadURL, lFileAbsolutePath);

                                if (CoverDownloadComplete != null)
                                {
                                    CoverDownloadComplete(null, new CoverDownloadCompletedEventArgs(m_coverDownloadCurrentItem));
                                }
                            }
                            catch (Exception aException)
                            {
                                // A failure is logged and the item is skipped. It is not retried
                                // and no completion event is raised for it.
                                AppLogger.Debug($"Error in downloading asset: {m_coverDownloadCurrentItem.CoverImageDownloadURL} (ID {m_coverDownloadCurrentItem.LearningActivityID}), with exception:{aException.ToString()}");
                            }
                            finally
                            {
                                // The next item is taken under the lock, so a StartCoverDownload
                                // call that runs at the same moment sees either the next item or
                                // null and never starts a second worker.
                                lock (m_coverDownloadQueue)
                                {
                                    if (m_coverDownloadQueue.Count > 0)
                                    {
                                        m_coverDownloadCurrentItem = m_coverDownloadQueue[0];
                                        m_coverDownloadQueue.RemoveAt(0);
                                    } else
                                    {
                                        m_coverDownloadCurrentItem = null;
                                    }
                                }
                            }
                        }
                    });
                }
            }
        }
	}
}
