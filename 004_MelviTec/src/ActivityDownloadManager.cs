using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using System.Diagnostics;

using Newtonsoft.Json.Linq;
using Unity;

namespace MelviTec
{
    /// <summary>
    /// Instances are meant to come from GetActivityDownloadManager so that each activity ID maps to
    /// one cached manager; calling the public constructor directly does not add the instance to
    /// m_instanceList.
    /// </summary>
    public class ActivityDownloadManager
    {
        #region Private Variables
		/// <summary>
		/// Platform download implementation; read it through ManagerImplementationInstance so it is
		/// resolved and its part events are wired on first use.
		/// </summary>
		private IPlatformActivityDownloadManager m_managerImplementationInstance;

        /// <summary>
        /// Counts automatic restarts. RestartFailedActivityDownload increments it before each
        /// restart and HandleDownloadFailure allows another restart only while it is 2 or less.
        /// DownloadActivity resets it to 0 unless called with aDoResetRestartCount set to false.
        /// </summary>
        private int ActivityDownloadAutoRestartAttempt = 0;
        /// <summary>
        /// Receives byte counts from the platform progress handler; its DownloadSpeedUpdated event
        /// drives CalculateAndUpdateTimeLeft.
        /// </summary>
        private DownloadSpeedTracker ActivityDownloadSpeedTracker;

        /// <summary>
        /// Set only after the part map has been fully built inside CreateAndStartDownloadTasks, and
        /// cleared at the start of each DownloadActivity run. The progress, completion and exam
        /// handlers check it so they never read DownloadPartMap before its keys exist.
        /// </summary>
        private bool m_isDownloadTaskCreationComplete;
        /// <summary>
        /// Share of overall progress given to each exam. DownloadActivity sets a share to 0 when
        /// that exam is absent or already downloaded, otherwise base 0.25, pre 0.05, post 0.05 and
        /// assessment 0.85; CalculateAndUpdateProgress gives the activity's own parts whatever is
        /// left of 1.
        /// </summary>
        private double m_baseExamProgressMultiplier;
        private double m_preExamProgressMultiplier;
        private double m_postExamProgressMultiplier;
        private double m_assessmentExamProgressMultiplier;

        /// <summary>
        /// Created anew for each DownloadActivity run; CancelDownload cancels it, so
        /// CreateAndStartDownloadTasks stops at its next checkpoint and returns quietly instead of
        /// reporting a failure.
        /// </summary>
        private System.Threading.CancellationTokenSource m_startDownloadCancellationSource;
        #endregion

		/// <summary>
		/// Blocks on the static mutex shared by every manager. A System.Threading.Mutex is owned by
		/// the thread that took it and can be taken again by that thread, so nested calls such as
		/// HandleDownloadFailure into CancelDownload do not deadlock, provided each acquire is
		/// matched by one ReleaseMutex on the same thread.
		/// </summary>
		private static void AcquireMutex()
		{
            AppLogger.Debug("Obtaining mutex lock", "AcquireMutex");
            m_dataProcessingMutex.WaitOne();
            AppLogger.Debug("Obtained mutex lock", "AcquireMutex");
        }
        /// <summary>
        /// Releases one level of ownership; Mutex.ReleaseMutex throws if the calling thread does
        /// not own the mutex, so this must pair with an AcquireMutex on the same thread.
        /// </summary>
        private static void ReleaseMutex()
        {
            m_dataProcessingMutex.ReleaseMutex();
            AppLogger.Debug("Released mutex lock", "ReleaseMutex");
        }

        #region Public static functions
        /// <summary>
        /// Returns the cached manager for the activity ID or creates and caches a new one, all
        /// under a lock on the instance list so two concurrent callers cannot create two managers
        /// for the same activity. If the lookup or the constructor throws, the error is logged and
        /// null is returned, so callers must handle a null result.
        /// </summary>
        public static ActivityDownloadManager GetActivityDownloadManager(int aActivityID)
        {
            lock (m_instanceList)
            {
                ActivityDownloadManager TempActivityDownloadManagerInstance = null;

                try
                {
                    TempActivityDownloadManagerInstance = m_instanceList.Where(x => x.ManagedActivity.LearningActivityID == aActivityID).FirstOrDefault();

                    if(TempActivityDownloadManagerInstance == null)
                    {
                        TempActivityDownloadManagerInstance = new ActivityDownloadManager(aActivityID);
                        m_instanceList.Add(TempActivityDownloadManagerInstance);
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.ToString(), "GetActivityDownloadManager");
                }

                return TempActivityDownloadManagerInstance;
            }
        }

        /// <summary>
        /// Drops idle managers (FullyDownloaded or NotDownloaded) from the cache while keeping
        /// those downloading or waiting to restart, so their event wiring and restart handling stay
        /// alive.
        /// </summary>
        public static void ClearManagerCache()
        {
            lock(m_instanceList)
            {
                // Matches are copied into a separate list first because removing from
                // m_instanceList while enumerating it would throw.
                List<ActivityDownloadManager> tempList = m_instanceList.Where(x => x.DownloadStatus == ActivityDownloadStatus.FullyDownloaded || x.DownloadStatus == ActivityDownloadStatus.NotDownloaded).ToList();

                foreach (var manager in tempList)
                {
                    m_instanceList.Remove(manager);
                }
            }
        }

        /// <summary>
        /// Removes one activity's manager from the cache, first cancelling a download that is
        /// CurrentlyDownloading and removing the cache entries of its exam managers. A manager in
        /// WaitingToRestart is removed without a cancel call, and nothing happens when the ID is
        /// not cached.
        /// </summary>
        public static void RemoveManagerCache(int aLearningActivityID)
        {
            lock(m_instanceList)
            {
                ActivityDownloadManager tempActivityDownloadManager = m_instanceList.Where(x => x.ManagedActivity.LearningActivityID == aLearningActivityID).FirstOrDefault();

                if(tempActivityDownloadManager != null)
                {
                    if(tempActivityDownloadManager.DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading)
                    {
						tempActivityDownloadManager.CancelDownload();
                    }

                    // Exam managers are only assigned in the constructor for exam IDs that were
                    // non-null, and each is removed from the exam cache by that same ID.
                    if (tempActivityDownloadManager.AssociatedBaseExamDownloadManager != null)
                    {
                        ExamDownloadManager.RemoveManagerCache((int)tempActivityDownloadManager.ManagedActivity.BaseExamID);
                    }
                    if (tempActivityDownloadManager.AssociatedPreExamDownloadManager != null)
                    {
                        ExamDownloadManager.RemoveManagerCache((int)tempActivityDownloadManager.ManagedActivity.PreExamID);
                    }
                    if (tempActivityDownloadManager.AssociatedPostExamDownloadManager != null)
                    {
                        ExamDownloadManager.RemoveManagerCache((int)tempActivityDownloadManager.ManagedActivity.PostExamID);
                    }
                    if (tempActivityDownloadManager.AssociatedAssessmentExamDownloadManager != null)
                    {
                        ExamDownloadManager.RemoveManagerCache((int)tempActivityDownloadManager.ManagedActivity.AssessmentExamID);
                    }

                    m_instanceList.Remove(tempActivityDownloadManager);
                }
            }
        }

        /// <summary>
        /// Looks up a cached manager without creating one; returns null when the activity has none,
        /// and logs then rethrows any exception raised during the lookup.
        /// </summary>
        public static ActivityDownloadManager GetExistingUserActivityDownloadManagerByActivityID(int aLearningActivityID)
        {
            ActivityDownloadManager TempActivityDownloadManager = null;
            lock (m_instanceList)
            {
                try
                {
                    TempActivityDownloadManager = m_instanceList.Where(x => x.ManagedActivity.LearningActivityID == aLearningActivityID).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.ToString(), "GetExistingUserActivityDownloadManagerByActivityID");
                    throw ex;
                }
            }
            return TempActivityDownloadManager;
        }

		/// <summary>
		/// Asks every cached manager to resume; only managers that are downloading or waiting to
		/// restart forward the call to their platform implementation. An exception from one manager
		/// is logged and ends the loop for this call.
		/// </summary>
		public static void ResumePendingDownloadTask()
        {
            lock (m_instanceList)
            {
                try
                {
                    foreach (ActivityDownloadManager tempAssetDownloadManager in m_instanceList)
                    {
                        tempAssetDownloadManager.ResumePendingDownloadParts();
                    }
                }
                catch (Exception ex)
                {
                    AppLogger.Error(ex.ToString(), "ResumePendingDownloadTask");
                }
            }
        }

        /// <summary>
        /// True when any cached manager is CurrentlyDownloading; managers in WaitingToRestart do
        /// not count. An exception is logged and the result stays false.
        /// </summary>
        public static bool IsCurrentlyDownloadingActivity
        {
            get
            {
                bool IsDownloading = false;

                lock(m_instanceList)
                {
                    try
                    {
                        if (m_instanceList != null && m_instanceList.Count > 0)
                        {
                            foreach (var managerInstance in m_instanceList)
                            {
                                if (managerInstance.DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading)
                                {
                                    IsDownloading = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        AppLogger.Error(ex.ToString(), "IsCurrentlyDownloadingActivity");
                    }
                }

                return IsDownloading;
            }
        }

        #endregion

        #region Private Static Variables
        /// <summary>
        /// Cache of managers, searched linearly by LearningActivityID; the list itself is the lock
        /// object for every cache operation.
        /// </summary>
        private static List<ActivityDownloadManager> m_instanceList = new List<ActivityDownloadManager>();

        /// <summary>
        /// A single mutex for all instances, so status changes and part processing of different
        /// activities are serialized with each other, not only within one activity.
        /// </summary>
        private static System.Threading.Mutex m_dataProcessingMutex = new System.Threading.Mutex();

        /// <summary>
        /// Managers whose download failed. Entries in WaitingToRestart are picked up by
        /// RestartFailedActivityDownload; DownloadActivity and the idle path of CancelDownload
        /// remove an entry. Access is guarded by locking the list itself.
        /// </summary>
        private static List<ActivityDownloadManager> m_downloadFailedManagerList = new List<ActivityDownloadManager>();
        #endregion

        #region Public Variables
        /// <summary>
        /// Set by CalculateAndUpdateTimeLeft from EstimatedBytesLeft and the tracked speed; null
        /// until a positive speed is known, and reset to null by DownloadActivity and by
        /// RefreshState on an idle manager.
        /// </summary>
        public TimeSpan? EstimatedTimeLeft { get; private set; }
		public bool DoShowTimeLeft { get; private set; }

        /// <summary>
        /// Byte count used as the numerator of the time-left estimate; DownloadActivity resets it
        /// to 0 at the start of each run.
        /// </summary>
        public long EstimatedBytesLeft { get; private set; }
		/// <summary>
		/// Weighted sum from CalculateAndUpdateProgress; reset to 0 when a run starts, when a
		/// restart is scheduled and when RefreshState runs on an idle manager.
		/// </summary>
		public double DownloadProgress { get; private set; }
		/// <summary>
		/// Goes to CurrentlyDownloading in DownloadActivity, to FullyDownloaded in
		/// ProcessActivityDownloadedData, to NotDownloaded in CancelDownload, to WaitingToRestart
		/// in HandleDownloadFailure, and is resynced from the database by the constructor and
		/// RefreshState.
		/// </summary>
		public ActivityDownloadStatus DownloadStatus { get; private set; }

		/// <summary>
		/// Loaded from the database by ID in the constructor, reloaded by RefreshState, and saved
		/// with the download date once every part is processed.
		/// </summary>
		public MelviTec.BusinessModel.LearningActivity ManagedActivity { get; private set; }

		/// <summary>
		/// Null when the activity has no exam of that kind; otherwise this manager is subscribed to
		/// its completion, failure and progress events.
		/// </summary>
		public ExamDownloadManager AssociatedBaseExamDownloadManager { get; private set; }
		public ExamDownloadManager AssociatedPreExamDownloadManager { get; private set; }
		public ExamDownloadManager AssociatedPostExamDownloadManager { get; private set; }
		public ExamDownloadManager AssociatedAssessmentExamDownloadManager { get; private set; }

		/// <summary>
		/// Passed to the asset package URL request and to asset record processing, kept so an
		/// automatic restart repeats the same choice, and saved on the activity when the download
		/// completes.
		/// </summary>
		public bool DoIncludeStreamableAsset { get; private set; }

        #endregion

		#region Download Manager Event Args
		/// <summary>
		/// Raised by the platform implementation when one part has finished;
		/// ProcessActivityComponentFinishedDownloading moves the file at DownloadLocation into the
		/// part's temp path.
		/// </summary>
		public class ActivityPartDownloadCompletedEventArgs : EventArgs
		{
            public ActivityPartDownloadCompletedEventArgs(ActivityDownloadPart aDownloadPart)
            {
                DownloadPart = aDownloadPart;
            }
            
            public ActivityDownloadPart DownloadPart { get; set; }

            public string DownloadLocation { get; set; }
        }

        /// <summary>
        /// Raised by the platform implementation while a part is downloading.
        /// </summary>
        public class ActivityPartDownloadProgressUpdatedEventArgs : EventArgs
		{
			public ActivityPartDownloadProgressUpdatedEventArgs(ActivityDownloadPart aDownloadPart)
			{
				DownloadPart = aDownloadPart;    
			}

            public ActivityDownloadPart DownloadPart { get; set; }

			/// <summary>
			/// Bytes received since the previous event for this part, added to the speed tracker.
			/// </summary>
			public long NewBytesWritten { get; set; }

            /// <summary>
            /// Running total and full size of the part; both are stored on the part's metadata to
            /// weight overall progress.
            /// </summary>
            public long DownloadedBytes { get; set; }
            public long TotalPartSizeBytes { get; set; }
        }

        /// <summary>
        /// Raised by the platform implementation when a part fails.
        /// </summary>
        public class ActivityPartDownloadProgressFailedEventArgs: EventArgs
        {
            public ActivityPartDownloadProgressFailedEventArgs(ActivityDownloadPart aDownloadPart)
            {
                DownloadPart = aDownloadPart;
            }

            public ActivityDownloadPart DownloadPart { get; set; }

            /// <summary>
            /// Only a failure carrying true here can lead to WaitingToRestart; every other failure
            /// path in this class passes false to HandleDownloadFailure.
            /// </summary>
            public bool IsRestartRecommended { get; set; }

            public string DownloadLocation { get; set; }
        }
        #endregion

        #region Public User Download Manager Event Args
        /// <summary>
        /// Public event payloads identify the activity by LearningActivityID, while log messages
        /// use MainSystemID.
        /// </summary>
        public class DownloadProgressUpdatedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public double DownloadProgress;
        }

        public class DownloadTimeLeftUpdatedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public TimeSpan? DownloadTimeLeft;
        }

        public class DownloadCompletedEventArgs : EventArgs
        {
            public int LearningActivityID;
        }

        public class DownloadFailedEventArgs : EventArgs
        {
            public int LearningActivityID;
        }

        /// <summary>
        /// Each event is raised on whatever thread ran the triggering code, such as the Task.Run
        /// worker, the zip extraction task, or a platform or exam manager callback.
        /// </summary>
        public event EventHandler<DownloadTimeLeftUpdatedEventArgs> DownloadTimeLeftUpdated;
        public event EventHandler<DownloadProgressUpdatedEventArgs> DownloadProgressUpdated;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadFailedEventArgs> DownloadFailed;
        #endregion

        #region Private Utility Enums
        /// <summary>
        /// The first five parts are fetched by the platform implementation from their own URLs; the
        /// four exam parts are downloaded by ExamDownloadManager and only tracked in the part map.
        /// </summary>
        public enum ActivityDownloadPart
        {
            BaseActivity,
            ActivityEvaluation,
            ActivityAssignment,
            ActivityAssetRecord,
            ActivityAssetData,

            BaseExam,
            PreExam,
            PostExam,
            AssessmentExam
        }

		/// <summary>
		/// Status of the whole activity download, including its exams.
		/// </summary>
		public enum ActivityDownloadStatus
		{
			NotDownloaded,
			CurrentlyDownloading,
			FullyDownloaded,
			/// <summary>
			/// Set only by HandleDownloadFailure while an automatic restart is still allowed;
			/// RestartFailedActivityDownload restarts managers in this state.
			/// </summary>
			WaitingToRestart,
		}
        #endregion

        #region Private Utility Class
        /// <summary>
        /// Per-part record held in DownloadPartMap and passed to the platform implementation.
        /// Completion has two stages: IsCompleted when the file or exam has arrived, and
        /// IsProcessed once its content has been consumed.
        /// </summary>
        public class ActivityDownloadPartMetadata
		{
			public ActivityDownloadPart DownloadPart { get; set; }

			public string TempFilePath { get; set; }
			public string DownloadURL { get; set; }

			/// <summary>
			/// True only for the asset zip, which is extracted in the background rather than
			/// parsed, and weighted as the asset share of progress.
			/// </summary>
			public bool IsDataPackage { get; set; }
			/// <summary>
			/// True for exam parts; they have no URL or temp file and are left out of byte-based
			/// progress.
			/// </summary>
			public bool IsManaged { get; set; }

			/// <summary>
			/// Checked in ProcessActivityComponentFinishedDownloading so a second completion for
			/// the same part is skipped.
			/// </summary>
			public bool IsCompleted { get; set; }
			public bool IsProcessed { get; set; }

			/// <summary>
			/// Filled from progress events; a TotalPartSizeInBytes of 0 means no size has been
			/// reported yet, and such a part adds nothing to progress.
			/// </summary>
			public long BytesDownloaded { get; set; }
            public long TotalPartSizeInBytes { get; set; }

			/// <summary>
			/// Readable label used in log messages.
			/// </summary>
			public String PartName
			{
				get
				{
					switch (DownloadPart)
					{
						case ActivityDownloadPart.BaseActivity:
							return "Base Activity";
						case ActivityDownloadPart.ActivityEvaluation:
							return "Activity Evaluation";
						case ActivityDownloadPart.ActivityAssignment:
							return "Activity Assignment";
						case ActivityDownloadPart.ActivityAssetRecord:
							return "Activity Asset Record";
						case ActivityDownloadPart.ActivityAssetData:
							return "Activity Asset Data";

						case ActivityDownloadPart.BaseExam:
							return "Activity Base Exam";
						case ActivityDownloadPart.PreExam:
							return "Activity Pre Exam";
						case ActivityDownloadPart.PostExam:
							return "Activity Post Exam";
						case ActivityDownloadPart.AssessmentExam:
							return "Activity Assessment Exam";
						// Reached only for a value outside the declared enum members, such as an
						// integer cast to ActivityDownloadPart.
						default:
							throw new Exception("Unhandled Activity Download Part Type");
					}
				}
			}

			/// <summary>
			/// The flags and byte counts start at their defaults, false and 0.
			/// </summary>
			public ActivityDownloadPartMetadata(ActivityDownloadPart newDownloadPart)
			{
				DownloadPart = newDownloadPart;
				TempFilePath = null;
				DownloadURL = null;

                IsManaged = false;
			}

            /// <summary>
            /// Returns the part's flags and byte counts to their initial, not yet downloaded
            /// values.
            /// </summary>
            public void ResetProgress()
            {
                IsCompleted = false;
                IsProcessed = false;
                BytesDownloaded = 0;
                TotalPartSizeInBytes = 0;
            }
		}
        #endregion

        #region Private Variable
        /// <summary>
        /// Resolves the platform implementation on first access, so any path that reaches it, such
        /// as StartDownload, CancelDownload or a resume, wires up the part events first.
        /// </summary>
        private IPlatformActivityDownloadManager ManagerImplementationInstance
		{
			get
			{
                EnsureManagerInstanceIsConstucted();
                return m_managerImplementationInstance;
			}
        }

		/// <summary>
		/// Cleared by DownloadActivity and rebuilt by CreateAndStartDownloadTasks, so each key is
		/// added once per run and Dictionary.Add never meets a duplicate key.
		/// </summary>
		private Dictionary<ActivityDownloadPart, ActivityDownloadPartMetadata> DownloadPartMap { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Loads the activity, derives the initial status from its IsDownloaded flag, gets an exam
        /// manager for each non-null exam ID and subscribes to its events, then creates an empty
        /// part map and a speed tracker. The constructor does not register the instance in the
        /// cache.
        /// </summary>
        public ActivityDownloadManager(int aActivityID)
        {
            ManagedActivity = MelviTec.BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(aActivityID);

            if(ManagedActivity == null)
            {
                AppLogger.Error(string.Format("The exam with ID {0} handled by this user exam download manager is not found in the database", aActivityID), ".ctor");
            }

            if (ManagedActivity != null && ManagedActivity.IsDownloaded)
            {
                DownloadStatus = ActivityDownloadStatus.FullyDownloaded;
            }
            else
            {
                DownloadStatus = ActivityDownloadStatus.NotDownloaded;
            }

            // The handlers attached below feed exam progress, failure and completion back into
            // this activity's download.
            if (ManagedActivity.BaseExamID != null)
            {
                AssociatedBaseExamDownloadManager = ExamDownloadManager.GetExamDownloadManager((int)ManagedActivity.BaseExamID);
                AssociatedBaseExamDownloadManager.DownloadCompleted += HandleExamDownloadComplete;
                AssociatedBaseExamDownloadManager.DownloadFailed += HandleExamDownloadFailed;
                AssociatedBaseExamDownloadManager.DownloadProgressUpdated += HandleExamDownloadProgressUpdated;
            }

            if (ManagedActivity.PreExamID != null)
            {
                AssociatedPreExamDownloadManager = ExamDownloadManager.GetExamDownloadManager((int)ManagedActivity.PreExamID);
                AssociatedPreExamDownloadManager.DownloadCompleted += HandleExamDownloadComplete;
                AssociatedPreExamDownloadManager.DownloadFailed += HandleExamDownloadFailed;
                AssociatedPreExamDownloadManager.DownloadProgressUpdated += HandleExamDownloadProgressUpdated;
            }

            if (ManagedActivity.PostExamID != null)
            {
                AssociatedPostExamDownloadManager = ExamDownloadManager.GetExamDownloadManager((int)ManagedActivity.PostExamID);
                AssociatedPostExamDownloadManager.DownloadCompleted += HandleExamDownloadComplete;
                AssociatedPostExamDownloadManager.DownloadFailed += HandleExamDownloadFailed;
                AssociatedPostExamDownloadManager.DownloadProgressUpdated += HandleExamDownloadProgressUpdated;
            }

            if (ManagedActivity.AssessmentExamID != null)
            {
                AssociatedAssessmentExamDownloadManager = ExamDownloadManager.GetExamDownloadManager((int)ManagedActivity.AssessmentExamID);
                AssociatedAssessmentExamDownloadManager.DownloadCompleted += HandleExamDownloadComplete;
                AssociatedAssessmentExamDownloadManager.DownloadFailed += HandleExamDownloadFailed;
                AssociatedAssessmentExamDownloadManager.DownloadProgressUpdated += HandleExamDownloadProgressUpdated;
            }

            // Starts empty; it is filled only when a download run builds its parts.
            DownloadPartMap = new Dictionary<ActivityDownloadPart, ActivityDownloadPartMetadata>();

            DoShowTimeLeft = false;
            DownloadProgress = 0;

            // Each speed update triggers a new time-left estimate.
            ActivityDownloadSpeedTracker = new DownloadSpeedTracker();
            ActivityDownloadSpeedTracker.DownloadSpeedUpdated += HandleDownloadSpeedUpdated;
        }
        #endregion

        #region Public Functions
        /// <summary>
        /// Reloads the activity and, unless a download is running or waiting to restart, resyncs
        /// the status from the database and clears progress and ETA. When the activity is not
        /// downloaded, the exam managers are refreshed too. A running or waiting manager keeps its
        /// state.
        /// </summary>
        public void RefreshState()
		{
            // Reloaded by the same LearningActivityID, so the checks below see the database's
            // current IsDownloaded flag.
            ManagedActivity = MelviTec.BusinessModel.LearningActivity.GetLearningActivityByLearningActivityID(ManagedActivity.LearningActivityID);

            if(DownloadStatus != ActivityDownloadStatus.CurrentlyDownloading && DownloadStatus != ActivityDownloadStatus.WaitingToRestart)
            {
                if (ManagedActivity != null && ManagedActivity.IsDownloaded)
                {
                    DownloadStatus = ActivityDownloadStatus.FullyDownloaded;
                }
                else
                {
                    DownloadStatus = ActivityDownloadStatus.NotDownloaded;

                    if (AssociatedBaseExamDownloadManager != null)
                    {
                        AssociatedBaseExamDownloadManager.RefreshState();
                    }

                    if (AssociatedPreExamDownloadManager != null)
                    {
                        AssociatedPreExamDownloadManager.RefreshState();
                    }

                    if (AssociatedPostExamDownloadManager != null)
                    {
                        AssociatedPostExamDownloadManager.RefreshState();
                    }

                    if (AssociatedAssessmentExamDownloadManager != null)
                    {
                        AssociatedAssessmentExamDownloadManager.RefreshState();
                    }
                }

                // Progress and ETA belong to a run, so an idle manager reports none.
                DownloadProgress = 0;
                EstimatedTimeLeft = null;
            }
        }

        /// <summary>
        /// Forwarded to the platform implementation only while a download is running or waiting to
        /// restart; an idle manager does nothing.
        /// </summary>
        public void ResumePendingDownloadParts()
        {
            if (DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading || DownloadStatus == ActivityDownloadStatus.WaitingToRestart)
            {
                ManagerImplementationInstance.ResumePendingDownloadParts();
            }
        }

        /// <summary>
        /// Starts a download unless one is already running: sets the exam progress shares, switches
        /// the status under the shared mutex, resets per-run state and launches
        /// CreateAndStartDownloadTasks on the thread pool without waiting for it.
        /// RestartFailedActivityDownload passes false for aDoResetRestartCount so the attempt count
        /// carries over across restarts.
        /// </summary>
        public void DownloadActivity(bool aDoResetRestartCount = true, bool aDoIncludeStreamableAsset = false)
        {
            AppLogger.Debug("Starting to download activity for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "DownloadActivity");

            // An exam counts toward progress only if it still needs downloading; a 0 share also
            // tells CalculateAndUpdateProgress not to read that exam manager. Example: with only
            // the base exam pending, the shares are 0.25, 0, 0 and 0, leaving 0.75 for the
            // activity's own parts.
            if (AssociatedBaseExamDownloadManager == null || AssociatedBaseExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
            {
                m_baseExamProgressMultiplier = 0;
            }
            else
            {
                m_baseExamProgressMultiplier = 0.25;
            }

            if (AssociatedPreExamDownloadManager == null || AssociatedPreExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
            {
                m_preExamProgressMultiplier = 0;
            }
            else
            {
                m_preExamProgressMultiplier = 0.05;
            }

            if (AssociatedPostExamDownloadManager == null || AssociatedPostExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
            {
                m_postExamProgressMultiplier = 0;
            }
            else
            {
                m_postExamProgressMultiplier = 0.05;
            }

            if (AssociatedAssessmentExamDownloadManager == null || AssociatedAssessmentExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
            {
                m_assessmentExamProgressMultiplier = 0;
            }
            else
            {
                m_assessmentExamProgressMultiplier = 0.85;
            }

            lock ((object)DownloadStatus)
            {
                AcquireMutex();
                // The check and the switch to CurrentlyDownloading happen while the mutex is held,
                // so a second call during an active download takes the else branch and only
                // releases the mutex. A manager in WaitingToRestart passes this check and starts a
                // new run.
                if (this.DownloadStatus != ActivityDownloadStatus.CurrentlyDownloading)
                {
					DownloadStatus = ActivityDownloadStatus.CurrentlyDownloading;

					// A new source for each run means the earlier run's cancelled source no longer
					// affects this one; clearing m_isDownloadTaskCreationComplete makes the
					// platform and exam callbacks ignore events until the new part map is ready.
					m_startDownloadCancellationSource = new System.Threading.CancellationTokenSource();
					m_isDownloadTaskCreationComplete = false;

					// Released before the remaining resets and before the task starts, since
					// CreateAndStartDownloadTasks takes the mutex itself on another thread.
					ReleaseMutex();

					AppLogger.Debug("Clearing DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "DownloadActivity");
                    // Clearing the map lets CreateAndStartDownloadTasks add every part again
                    // without a duplicate key exception.
                    DownloadPartMap.Clear();

                    DoShowTimeLeft = false;
                    EstimatedBytesLeft = 0;
                    EstimatedTimeLeft = null;
                    DoIncludeStreamableAsset = aDoIncludeStreamableAsset;

                    DownloadProgress = 0;

                    // Restart attempts keep their count; a fresh start from outside the restart
                    // path begins again from 0.
                    if (aDoResetRestartCount)
                    {
                        ActivityDownloadAutoRestartAttempt = 0;
                    }

                    // A manager starting again after a failure leaves the failed list, so
                    // RestartFailedActivityDownload does not pick it a second time.
                    lock (m_downloadFailedManagerList)
                    {
                        if (m_downloadFailedManagerList.Contains(this))
                        {
                            m_downloadFailedManagerList.Remove(this);
                        }
                    }

					// The token is copied before Task.Run so the task watches this run's source
					// even if a later call replaces m_startDownloadCancellationSource. If the
					// token is already cancelled when Task.Run schedules the work, the delegate
					// does not run.
					var _startDownloadCancellationToken = m_startDownloadCancellationSource.Token;
                    Task.Run(async () => await CreateAndStartDownloadTasks(_startDownloadCancellationToken), _startDownloadCancellationToken);
                }
                else
                {
                    ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Runs off the calling thread in two phases. The first stores activity property records
        /// and gets the asset package URL; a failure there is reported without automatic restart,
        /// unless the run was cancelled, which returns quietly. The second builds DownloadPartMap
        /// under the mutex, starts the platform download with it, and then starts the exam
        /// downloads still needed.
        /// </summary>
        async Task CreateAndStartDownloadTasks(System.Threading.CancellationToken cancellationToken)
        {
            String responseString = "";

            String assetPackageDownloadURLString = "";

			var _startDownloadCancellationToken = cancellationToken;

            try
            {
                AppLogger.Debug("Starting to get the server Activity Property Records", "CreateAndStartDownloadTasks");
                // The response is parsed below as a JSON array of property records.
                responseString = await WebserviceHelper.GetActivityPropertyRecords();

                var jsonArray = Newtonsoft.Json.Linq.JArray.Parse(responseString);

                if (jsonArray != null)
                {
                    List<string> commandList = new List<string>();
                    foreach (Newtonsoft.Json.Linq.JObject arrayEntry in jsonArray)
                    {
                        // Each record becomes an INSERT OR REPLACE, so running again overwrites
                        // rows with the same key. Single quotes in PropertyName are doubled for
                        // the SQL literal, so Learner's Note becomes 'Learner''s Note'; a null
                        // PropertyName formats as an empty string inside the quotes.
                        commandList.Add(string.Format("INSERT OR REPLACE INTO tblLearningActivityProperty (pkLearningActivityPropertyID, PropertyName, Sequence) VALUES ({0}, '{1}', {2})",
                            arrayEntry["LearningActivityPropertyID"].Value<int>(),
                            arrayEntry["PropertyName"].Value<string>()?.Replace("'", "''"),
                            arrayEntry["Sequence"].Value<int>()
                        ));
                    }

                    if (commandList.Count > 0)
                    {
						// All statements go over in one call; nothing is executed for an empty
						// array.
						MelviTec.BusinessModel.SQL.Execute(commandList);
                    }
                }

				// Checkpoint between the two requests. The OperationCanceledException it throws is
				// not a TaskCanceledException, so it reaches the general handler below, which sees
				// the cancellation and returns without reporting failure.
				_startDownloadCancellationToken.ThrowIfCancellationRequested();

                AppLogger.Debug("Starting to query server for the url of the asset package for learning activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                // The response body is a JSON string, so deserializing it removes the JSON
                // quoting; a null or empty result means no asset package part is added later.
                responseString = await WebserviceHelper.GetAssetPackageURLByLearningActivityID(ManagedActivity.MainSystemID, DoIncludeStreamableAsset);

                assetPackageDownloadURLString = Newtonsoft.Json.JsonConvert.DeserializeObject<String>(responseString);
            }
            catch (HttpClientExtension.HttpStatusCodeException HttpError)
            {
                // A bad request is logged as an error and other HTTP status codes as warnings;
                // both end the run as a failure without automatic restart.
                if(HttpError.Response.StatusCode == HttpStatusCode.BadRequest)
                {
                    AppLogger.Error(HttpError.ToString(), "CreateAndStartDownloadTasks");
                }
                else
                {
                    AppLogger.Warn(HttpError.ToString(), "CreateAndStartDownloadTasks");
                }
                
                HandleDownloadFailure(false);
                return;
            }
            catch (TaskCanceledException TaskCancelError)
            {
                // Covers cancelled HTTP requests such as an HttpClient timeout. If CancelDownload
                // ran first, HandleDownloadFailure finds the status no longer CurrentlyDownloading
                // and does nothing.
                AppLogger.Warn(TaskCancelError.ToString(), "CreateAndStartDownloadTasks");
                HandleDownloadFailure(false);
                return;
            }
            catch (HttpRequestException requestException)
            {
                AppLogger.Warn(string.Format("CreateAndStartDownloadTasks HttpRequestException : {0}", requestException.ToString()), "CreateAndStartDownloadTasks");
                HandleDownloadFailure(false);
                return;
            }
            catch (Exception ex)
            {
                // A run cancelled through ThrowIfCancellationRequested or a cancelled request
                // arrives here and returns silently, because CancelDownload has already reset the
                // status.
                if (!_startDownloadCancellationToken.IsCancellationRequested)
                {
                    // This message is only logged as a warning, every other unexpected error as an
                    // error; both are reported as a failure.
                    if (ex.Message.Contains("The resource could not be loaded because the App Transport Security"))
                    {
                        AppLogger.Warn(ex.ToString(), "CreateAndStartDownloadTasks");
                    }
                    else
                    {
                        AppLogger.Error(ex.ToString(), "CreateAndStartDownloadTasks");
                    }
                    HandleDownloadFailure(false);
                    return;
                }
                else
                {
                    AppLogger.Debug("Exception caught from cancelled start download task", "CreateAndStartDownloadTasks");
                    return;
                }
            }

            try
            {
                try
                {
                    // Holding the mutex while the map is built keeps
                    // ProcessActivityComponentFinishedDownloading and HandleExamDownloadComplete,
                    // which also take it, from reading the map half-built.
                    AcquireMutex();

                    // Checkpoint before any part is added, so a cancel that arrived during the URL
                    // request stops the run here.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    // Temp files for all activities share this folder; each file name below
                    // includes the MainSystemID so different activities do not collide.
                    string TempFileDownloadHomePath = FileUtility.GetAbsoluteFilePath(Path.Combine(AppConfig.AssetFolderRelativePath, "DownloadedFileToProcess"));

                    //===============================================
                    AppLogger.Debug("Starting download part metadata creation for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                    // The four JSON parts are always added, each with a service URL built from the
                    // base URL, an endpoint name and the MainSystemID, and a .txt temp path.
                    ActivityDownloadPartMetadata TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.BaseActivity);
                    TempActivityPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + "GetCompleteLearningActivityData/" + ManagedActivity.MainSystemID;
                    TempActivityPartMetadata.TempFilePath = Path.Combine(TempFileDownloadHomePath, "BaseActivity_" + ManagedActivity.MainSystemID.ToString() + ".txt");

                    AppLogger.Debug("Add " + TempActivityPartMetadata.DownloadPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                    DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    //===============================================

                    //===============================================
                    TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.ActivityEvaluation);
                    TempActivityPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + "GetCompleteLearningActivityEvaluationData/" + ManagedActivity.MainSystemID;
                    TempActivityPartMetadata.TempFilePath = Path.Combine(TempFileDownloadHomePath, "ActivityEval_" + ManagedActivity.MainSystemID.ToString() + ".txt");

                    AppLogger.Debug("Add " + TempActivityPartMetadata.DownloadPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                    DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    //===============================================

                    //===============================================
                    TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.ActivityAssignment);
                    TempActivityPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + "GetCompleteAssignmentData/" + ManagedActivity.MainSystemID;
                    TempActivityPartMetadata.TempFilePath = Path.Combine(TempFileDownloadHomePath, "ActivityAssignment_" + ManagedActivity.MainSystemID.ToString() + ".txt");

                    AppLogger.Debug("Add " + TempActivityPartMetadata.DownloadPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                    DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    //===============================================

                    //===============================================
                    TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.ActivityAssetRecord);
                    TempActivityPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + "LearningActivityAssetCompleteRecordsByLearningActivityID/" + ManagedActivity.MainSystemID;
                    TempActivityPartMetadata.TempFilePath = Path.Combine(TempFileDownloadHomePath, "ActivityAssetRecord_" + ManagedActivity.MainSystemID.ToString() + ".txt");

                    AppLogger.Debug("Add " + TempActivityPartMetadata.DownloadPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                    DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    //===============================================

                    //===============================================
                    if (!String.IsNullOrEmpty(assetPackageDownloadURLString))
                    {
                        // Added only when the server returned a package URL; marked as a data
                        // package so it is unzipped instead of parsed and weighted as the asset
                        // share of progress.
                        TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.ActivityAssetData);
                        TempActivityPartMetadata.IsDataPackage = true;
                        TempActivityPartMetadata.DownloadURL = assetPackageDownloadURLString;
                        TempActivityPartMetadata.TempFilePath = Path.Combine(TempFileDownloadHomePath, "ActivityAssetPackage_" + ManagedActivity.MainSystemID.ToString() + ".zip");

                        AppLogger.Debug("Add " + TempActivityPartMetadata.DownloadPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                        DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    }
                    //===============================================

                    //===============================================
                    if (AssociatedBaseExamDownloadManager != null)
                    {
                        // Exam parts are placeholders tracked through their exam manager: no URL,
                        // no temp file, IsManaged true. An exam already reporting FullyDownloaded
                        // starts completed and processed; HandleExamDownloadComplete ignores
                        // events until m_isDownloadTaskCreationComplete is set, so this initial
                        // check is how an exam finished earlier is counted.
                        TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.BaseExam);
                        TempActivityPartMetadata.DownloadURL = null;
                        TempActivityPartMetadata.TempFilePath = null;
                        TempActivityPartMetadata.IsManaged = true;

                        if (AssociatedBaseExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                        {
                            TempActivityPartMetadata.IsCompleted = true;
                            TempActivityPartMetadata.IsProcessed = true;
                        }

                        AppLogger.Debug("Add" + TempActivityPartMetadata.DownloadPart.ToString() + "DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                        DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    }

                    if (AssociatedPreExamDownloadManager != null)
                    {
                        TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.PreExam);
                        TempActivityPartMetadata.DownloadURL = null;
                        TempActivityPartMetadata.TempFilePath = null;
                        TempActivityPartMetadata.IsManaged = true;

                        if (AssociatedPreExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                        {
                            TempActivityPartMetadata.IsCompleted = true;
                            TempActivityPartMetadata.IsProcessed = true;
                        }

                        AppLogger.Debug("Add" + TempActivityPartMetadata.DownloadPart.ToString() + "DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                        DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    }

                    if (AssociatedPostExamDownloadManager != null)
                    {
                        TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.PostExam);
                        TempActivityPartMetadata.DownloadURL = null;
                        TempActivityPartMetadata.TempFilePath = null;
                        TempActivityPartMetadata.IsManaged = true;

                        if (AssociatedPostExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                        {
                            TempActivityPartMetadata.IsCompleted = true;
                            TempActivityPartMetadata.IsProcessed = true;
                        }

                        AppLogger.Debug("Add" + TempActivityPartMetadata.DownloadPart.ToString() + "DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                        DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    }

                    if (AssociatedAssessmentExamDownloadManager != null)
                    {
                        TempActivityPartMetadata = new ActivityDownloadPartMetadata(ActivityDownloadPart.AssessmentExam);
                        TempActivityPartMetadata.DownloadURL = null;
                        TempActivityPartMetadata.TempFilePath = null;
                        TempActivityPartMetadata.IsManaged = true;

                        if (AssociatedAssessmentExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                        {
                            TempActivityPartMetadata.IsCompleted = true;
                            TempActivityPartMetadata.IsProcessed = true;
                        }

                        AppLogger.Debug("Add" + TempActivityPartMetadata.DownloadPart.ToString() + "DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                        DownloadPartMap.Add(TempActivityPartMetadata.DownloadPart, TempActivityPartMetadata);
                    }
                    //===============================================


                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    // Set before the mutex is released, so a callback that was waiting on the
                    // mutex finds the complete map. From here on, the platform and exam callbacks
                    // process parts.
                    m_isDownloadTaskCreationComplete = true;
                }
                finally
                {
                    ReleaseMutex();
                }

                // Speed tracking begins only once the map exists, just before the platform
                // download starts.
                ActivityDownloadSpeedTracker.StartTracking();

                AppLogger.Debug("Start Download DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "CreateAndStartDownloadTasks");
                // The platform implementation receives the whole map, managed exam parts included,
                // and reports back through the events wired in EnsureManagerInstanceIsConstucted.
                bool downloadStartSuccessful = await ManagerImplementationInstance.StartDownload(DownloadPartMap, this);

                // A false return is handled like any other failure without automatic restart.
                if (!downloadStartSuccessful)
                {
                    HandleDownloadFailure(false);
                }

                // Each exam still needing a download and not already running is started; exams
                // already running or finished are left alone.
                if (AssociatedBaseExamDownloadManager != null && AssociatedBaseExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading && AssociatedBaseExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedBaseExamDownloadManager.DownloadExam();
                }
                
                if (AssociatedPreExamDownloadManager != null && AssociatedPreExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading && AssociatedPreExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedPreExamDownloadManager.DownloadExam(true, true);
                }
                
                if (AssociatedPostExamDownloadManager != null && AssociatedPostExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading && AssociatedPostExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedPostExamDownloadManager.DownloadExam(true, true);
                }
                
                if (AssociatedAssessmentExamDownloadManager != null && AssociatedAssessmentExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading && AssociatedAssessmentExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedAssessmentExamDownloadManager.DownloadExam();
                }
            }
            catch (Exception ex)
            {
                // Errors while building the map or starting downloads are reported as failures,
                // unless the run was cancelled, in which case only a debug line is written.
                if (!_startDownloadCancellationToken.IsCancellationRequested)
                {
                    AppLogger.Error(ex.ToString(), "CreateAndStartDownloadTasks");
                    HandleDownloadFailure(false);
                    return;
                }
                else
                {
                    AppLogger.Debug("Exception caught from cancelled start download task", "CreateAndStartDownloadTasks");
                }
            }
        }

		/// <summary>
		/// Restarts every failed manager currently in WaitingToRestart, incrementing its attempt
		/// count first. Managers are collected under the lock and restarted after it is released,
		/// because DownloadActivity removes each manager from m_downloadFailedManagerList, and
		/// changing that list while enumerating it would throw.
		/// </summary>
		public static void RestartFailedActivityDownload()
		{
            AppLogger.Debug("Attempting to check if there are any failed activity downloads", "RestartFailedActivityDownload");
            List<ActivityDownloadManager> restartDownloadList = new List<ActivityDownloadManager>();
            
            lock (m_downloadFailedManagerList)
            {
                foreach (var managerInstance in m_downloadFailedManagerList)
                {
                    if (managerInstance.DownloadStatus == ActivityDownloadStatus.WaitingToRestart)
                    {
                        restartDownloadList.Add(managerInstance);
                        // Trace: a first run fails with a restart recommended at count 0 and
                        // waits; restarts raise the count to 1, 2 and 3; a failure at count 3 is
                        // above the limit in HandleDownloadFailure, so the manager stays
                        // NotDownloaded.
                        managerInstance.ActivityDownloadAutoRestartAttempt++;
                    }
                }
            }

            int countOfDownloadToRestart = restartDownloadList.Count;
            if (countOfDownloadToRestart > 0)
            {
                AppLogger.Debug(string.Format("Found {0} failed activity download, attempting to redownload them", countOfDownloadToRestart), "RestartFailedActivityDownload");

                foreach (var managerInstance in restartDownloadList)
                {
                    AppLogger.Debug("Restarting activity download for activity with MainSystemID " + managerInstance.ManagedActivity.MainSystemID.ToString() + ", this is restart attempt " + managerInstance.ActivityDownloadAutoRestartAttempt.ToString(), "RestartFailedActivityDownload");
                    // Passing false keeps the attempt count, and the streamable-asset choice of
                    // the failed run is reused.
                    managerInstance.DownloadActivity(false, managerInstance.DoIncludeStreamableAsset);
                }
            }
            else
            {
                AppLogger.Debug("No activity download needed to be restarted", "RestartFailedActivityDownload");
            }
        }

		/// <summary>
		/// Stops a running or waiting download: the status goes to NotDownloaded, the start task's
		/// token is cancelled, and the platform download and any running exam downloads are
		/// cancelled. An idle manager is only removed from the failed list. HandleDownloadFailure
		/// calls this while already holding the mutex, which works because the mutex is reentrant
		/// on the same thread.
		/// </summary>
		public void CancelDownload()
		{
			AppLogger.Warn(string.Format("Attempting to cancel activity download with MainSystemID {0}", ManagedActivity.MainSystemID), "CancelDownload");

            // The mutex is held through all of the cancellations below, so a download cannot start
            // or finish processing for any activity in the meantime.
            AcquireMutex();

            if (DownloadStatus != ActivityDownloadStatus.CurrentlyDownloading && DownloadStatus != ActivityDownloadStatus.WaitingToRestart)
            {
                ReleaseMutex();

                // Clear out from failed list, if download somehow manage to complete after getting put into failed list
                lock (m_downloadFailedManagerList)
                {
                    if (m_downloadFailedManagerList.Contains(this))
                    {
                        m_downloadFailedManagerList.Remove(this);
                    }
                }

                AppLogger.Warn(string.Format("Activity download with MainSystemID {0} is not running, skipping cancellation", ManagedActivity.MainSystemID), "CancelDownload");

                return;
            }

            // The status changes before the cancellations, so the exam failure and progress
            // handlers that check for CurrentlyDownloading ignore events raised by them, and a
            // later HandleDownloadFailure returns at once.
            DownloadStatus = ActivityDownloadStatus.NotDownloaded;

            if (m_startDownloadCancellationSource != null)
            {
                // Null before the first DownloadActivity run.
                m_startDownloadCancellationSource.Cancel();
            }

            // Reaching the platform implementation here resolves it if no download has used it
            // yet.
            ManagerImplementationInstance.CancelDownload();

            // Only exams currently downloading are cancelled; exams that have finished keep their
            // data.
            if (AssociatedBaseExamDownloadManager != null && AssociatedBaseExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading)
            {
                AssociatedBaseExamDownloadManager.CancelDownload();
            }

            if (AssociatedPreExamDownloadManager != null && AssociatedPreExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading)
            {
                AssociatedPreExamDownloadManager.CancelDownload();
            }

            if (AssociatedPostExamDownloadManager != null && AssociatedPostExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading)
            {
                AssociatedPostExamDownloadManager.CancelDownload();
            }

            if (AssociatedAssessmentExamDownloadManager != null && AssociatedAssessmentExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading)
            {
                AssociatedAssessmentExamDownloadManager.CancelDownload();
            }

            ReleaseMutex();
            AppLogger.Warn(string.Format("Successfully cancelled activity download with MainSystemID {0}", ManagedActivity.MainSystemID), "CancelDownload");
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Resolves the platform implementation from the Unity container once and subscribes the
        /// three part events; later calls find the field set and do nothing.
        /// </summary>
        private void EnsureManagerInstanceIsConstucted()
		{
			if(m_managerImplementationInstance == null)
			{
                m_managerImplementationInstance = UnityDependencyInjector.Container.Resolve<IPlatformActivityDownloadManager>();

				// Part completions go directly to ProcessActivityComponentFinishedDownloading,
				// which takes the mutex itself.
				m_managerImplementationInstance.DownloadPartCompleted += (object sender, ActivityPartDownloadCompletedEventArgs e) =>
				{
					ProcessActivityComponentFinishedDownloading(e.DownloadPart, e.DownloadLocation);	
				};

				m_managerImplementationInstance.DownloadPartProgressUpdated += (object sender, ActivityPartDownloadProgressUpdatedEventArgs e) =>
				{
                    // Ignored until the part map has been built, since the map indexer below
                    // throws for a key that is not present.
                    if(m_isDownloadTaskCreationComplete)
                    {
                        ActivityDownloadSpeedTracker.IncrementBytesDownloaded(e.NewBytesWritten);

						// Absolute totals are stored, not increments, so a repeated event simply
						// overwrites the part's counts.
						DownloadPartMap[e.DownloadPart].BytesDownloaded = e.DownloadedBytes;
                        DownloadPartMap[e.DownloadPart].TotalPartSizeInBytes = e.TotalPartSizeBytes;

                        // Whole-activity progress is recomputed from all parts and exam managers
                        // before it is published.
                        CalculateAndUpdateProgress();
						
						if (DownloadProgressUpdated != null)
						{
							var progressUpdateEvent = new DownloadProgressUpdatedEventArgs();
                            progressUpdateEvent.LearningActivityID = ManagedActivity.LearningActivityID;
                            progressUpdateEvent.DownloadProgress = DownloadProgress;

							DownloadProgressUpdated(this, progressUpdateEvent);
						}
					}
				};

                // This is the only path in the class that can pass a true restart flag to
                // HandleDownloadFailure.
                m_managerImplementationInstance.DownloadPartFailed += (object sender, ActivityPartDownloadProgressFailedEventArgs e) =>
                {
                    HandleDownloadFailure(e.IsRestartRecommended);
                };
			}
		}

        /// <summary>
        /// Handles one finished part under the mutex; a part already completed is skipped, so a
        /// repeated completion does nothing. The asset zip is moved to its temp path and extracted
        /// on a background task that later calls ProcessActivityDownloadedData; other parts are
        /// moved when needed, marked completed and processed at once. Any error, including a call
        /// before the map is ready, is logged and reported as a failure without restart.
        /// </summary>
        private void ProcessActivityComponentFinishedDownloading(ActivityDownloadPart aCompletedPart, string aDownloadedFileLocation)
		{
            try
            {
                AcquireMutex();
                // This exception is caught below and reported as a failure.
                if(!m_isDownloadTaskCreationComplete)
                {
                    throw new Exception("ProcessActivityComponentFinishedDownloading should not be called before download task creation is complete for Activity with MainSytemID " + ManagedActivity.MainSystemID.ToString());
                }

                AppLogger.Debug("Process Activity Component Finished Downloading " + aCompletedPart.ToString() + " DownloadPartMap for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "ProcessActivityComponentFinishedDownloading");
                // The indexer throws for a part that is not in the map, which also ends in the
                // catch below.
                var finishedPartMetadata = DownloadPartMap[aCompletedPart];

                if (!finishedPartMetadata.IsCompleted)
                {
                    if (finishedPartMetadata.IsDataPackage)
                    {
                        AppLogger.Debug("Finished downloading " + finishedPartMetadata.PartName + " file for activity, moving zip file out of cache for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "ProcessActivityComponentFinishedDownloading");

                        // Marked completed before the move, so a second completion for the zip is
                        // skipped while extraction is still running.
                        finishedPartMetadata.IsCompleted = true;
                        
                        // Move downloaded zip file
                        if (File.Exists(finishedPartMetadata.TempFilePath))
                        {
                            // A leftover zip from an earlier run is deleted first, because
                            // File.Move throws when the destination file already exists.
                            File.Delete(finishedPartMetadata.TempFilePath);
                        }
                        File.Move(aDownloadedFileLocation, finishedPartMetadata.TempFilePath);
                        
                        // Extraction runs outside this method's hold on the mutex; until it
                        // finishes, the zip part is completed but not processed, which holds back
                        // the asset record part in ProcessActivityDownloadedData.
                        Utility.RunBackgroundTask(async () => 
                        {
                            try
                            {
                                DateTime _timeBeforeUnzipping = DateTime.Now;

                                string assetBundleFolder = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);
                                FileUtility.EnsureDirectoryExist(assetBundleFolder, true);

                                // Unzip the downloaded zip file
                                await Utility.ExtractToDirectoryAsync(finishedPartMetadata.TempFilePath, assetBundleFolder, true);
                                AppLogger.Debug(string.Format(@"{0} files successfully unzipped for activity with MainSystemID {1}, 
                                process took {2} seconds",
                                    finishedPartMetadata.PartName,
                                    ManagedActivity.MainSystemID, 
                                    (DateTime.Now - _timeBeforeUnzipping).TotalSeconds.ToString("0.00")), 
                                    "ProcessActivityComponentFinishedDownloading");

                                // The zip is deleted only after extraction succeeds; setting
                                // IsProcessed is what releases the asset record part.
                                File.Delete(finishedPartMetadata.TempFilePath);
                                finishedPartMetadata.IsProcessed = true;
                                
                                AppLogger.Debug(string.Format("Finished processing {0} file for activity with MainSystemID {1}", finishedPartMetadata.PartName,  ManagedActivity.MainSystemID), "ProcessActivityComponentFinishedDownloading");

                                try
                                {
                                    // The mutex is taken here because this code runs on a
                                    // different thread from the one that handled the completion.
                                    AcquireMutex();
                                    ProcessActivityDownloadedData();
                                }
                                finally
                                {
                                    ReleaseMutex();
                                }
                            }
                            catch (Exception zipError)
                            {
                                // An extraction error is reported as a failure without automatic
                                // restart.
                                AppLogger.Error(zipError.ToString(), "ProcessActivityComponentFinishedDownloading");
                                HandleDownloadFailure(false);
                            }                            
                        });
                    }
                    else
                    {
						AppLogger.Debug("Finished downloading " + finishedPartMetadata.PartName + " for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "ProcessActivityComponentFinishedDownloading");

                        // Exam parts are skipped because they carry no file, and the IsManaged
                        // check comes first so their null location is never lowered. Paths are
                        // compared case-insensitively, and a file already at its temp path stays
                        // where it is.
                        if (!finishedPartMetadata.IsManaged && aDownloadedFileLocation.ToLower() != finishedPartMetadata.TempFilePath.ToLower())
                        {
                            FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(finishedPartMetadata.TempFilePath), true);
							if (File.Exists(finishedPartMetadata.TempFilePath))
							{
								File.Delete(finishedPartMetadata.TempFilePath);
							}
                            File.Move(aDownloadedFileLocation, finishedPartMetadata.TempFilePath);
                        }

						// Marking the part completed and processing right away lets this part, and
						// any part that was waiting on it, be consumed in the same call.
						finishedPartMetadata.IsCompleted = true;
						ProcessActivityDownloadedData();
                    }
                }
            }
            catch (Exception ex)
            {
                // A part missing from the map, an unready map or a file error all end here as a
                // failure without restart.
                AppLogger.Error(ex.ToString(), "ProcessActivityComponentFinishedDownloading");
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Consumes every completed, unprocessed part in dependency order and reports completion
        /// when all parts are processed. It runs many times per run, and each call only handles
        /// parts whose prerequisites are met, so whichever part finishes last triggers the rest.
        /// Example: if the asset record arrives before the zip is extracted it waits; when
        /// extraction ends, the background task calls this method and the asset record is processed
        /// then.
        /// </summary>
        private void ProcessActivityDownloadedData()
        {
			try
			{
				AcquireMutex();

                // Before the map is built there is nothing to process. The rest of the method runs
                // after this release, but both callers in this class already hold the mutex, so
                // the work stays serialized.
                if(!m_isDownloadTaskCreationComplete)
                {
                    return;
                }
			}
			catch (Exception ex)
			{
                AppLogger.Error(ex.ToString(), "ProcessActivityDownloadedData");
                HandleDownloadFailure(false);
			}
			finally
			{
				ReleaseMutex();
			}

			//==========================================================================================
			Dictionary<ActivityDownloadPart, ActivityDownloadPartMetadata> tempPartMetadataDictionary = DownloadPartMap;

			// The base activity has no prerequisites; SyncManager parses its content against
			// ManagedActivity.
			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.BaseActivity))
			{
                if (tempPartMetadataDictionary[ActivityDownloadPart.BaseActivity].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.BaseActivity].IsProcessed)
				{
					ActivityDownloadPartMetadata finishedPartMetadata = tempPartMetadataDictionary[ActivityDownloadPart.BaseActivity];

                    try
                    {
						AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName,  ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");

						string downloadedFilePath = finishedPartMetadata.TempFilePath;
						string fileContent = File.ReadAllText(downloadedFilePath);
                        // A false result or an exception stops this call at the first failing
                        // part, leaving the later parts unprocessed for this run.
                        bool processSuccessful = SyncManager.ProcessBaseActivityData(fileContent, ManagedActivity);

                        if (!processSuccessful)
                        {
                            AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
                            HandleDownloadFailure(false);
                            return;
                        }

						// The temp file is deleted only after a successful parse, and the part is
						// then marked processed.
						File.Delete(downloadedFilePath);
						finishedPartMetadata.IsProcessed = true;
						AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
					}
					catch (Exception ex)
					{
                        AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}",
                                                  finishedPartMetadata.PartName,
                                                  ManagedActivity.MainSystemID,
                                                  ex.ToString()), "ProcessActivityDownloadedData");
                        HandleDownloadFailure(false);
                        return;
					}
				}
			}
            //==========================================================================================

            //==========================================================================================
            if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.ActivityEvaluation))
            {
                // Evaluation data has no prerequisite either and is handled like the base
                // activity.
                if (tempPartMetadataDictionary[ActivityDownloadPart.ActivityEvaluation].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.ActivityEvaluation].IsProcessed)
                {
                    ActivityDownloadPartMetadata finishedPartMetadata = tempPartMetadataDictionary[ActivityDownloadPart.ActivityEvaluation];

                    try
                    {
						AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");

						string downloadedFilePath = finishedPartMetadata.TempFilePath;
						string fileContent = File.ReadAllText(downloadedFilePath);
						bool processSuccessful = SyncManager.ProcessCompleteEvaluationData(fileContent, ManagedActivity);

                        if (!processSuccessful)
                        {
                            AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
                            HandleDownloadFailure(false);
                            return;
                        }

						File.Delete(downloadedFilePath);
						finishedPartMetadata.IsProcessed = true;
						AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
					}
					catch (Exception ex)
					{
                        AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}",
                                                  finishedPartMetadata.PartName,
                                                  ManagedActivity.MainSystemID,
                                                  ex.ToString()), "ProcessActivityDownloadedData");
                        HandleDownloadFailure(false);
                        return;
					}
				}
			}
			//==========================================================================================

			//==========================================================================================
			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.ActivityAssignment))
			{
				// Assignments wait until the base activity is processed; the BaseActivity key is
				// always in the map once it is built, so this indexer cannot miss.
				if (tempPartMetadataDictionary[ActivityDownloadPart.BaseActivity].IsProcessed && tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssignment].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssignment].IsProcessed)
                {
					ActivityDownloadPartMetadata finishedPartMetadata = tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssignment];

                    try
                    {
						AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");

						string downloadedFilePath = finishedPartMetadata.TempFilePath;
						string fileContent = File.ReadAllText(downloadedFilePath);
						bool processSuccessful = SyncManager.ProcessActivityLearningAssignmentCompleteRecord(fileContent, ManagedActivity);

                        if (!processSuccessful)
                        {
                            AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName,  ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
                            HandleDownloadFailure(false);
                            return;
                        }

						File.Delete(downloadedFilePath);
						finishedPartMetadata.IsProcessed = true;
						AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
					}
					catch (Exception ex)
					{
                        AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}",
                                                  finishedPartMetadata.PartName,
                                                  ManagedActivity.MainSystemID,
                                                  ex.ToString()), "ProcessActivityDownloadedData");
                        HandleDownloadFailure(false);
                        return;
					}
				}
			}
			//==========================================================================================

			//==========================================================================================
			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.ActivityAssetRecord) && tempPartMetadataDictionary[ActivityDownloadPart.BaseActivity].IsProcessed)
			{
                // Asset records wait for the base activity and, when a package part exists, for
                // its extraction to finish; without a package part only the base activity is
                // required.
                if ((!tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.ActivityAssetData) || tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssetData].IsProcessed))
				{
                    if (tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssetRecord].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssetRecord].IsProcessed)
                    {
                        ActivityDownloadPartMetadata finishedPartMetadata = tempPartMetadataDictionary[ActivityDownloadPart.ActivityAssetRecord];

                        try
                        {
							AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");

							string downloadedFilePath = finishedPartMetadata.TempFilePath;
							string fileContent = File.ReadAllText(downloadedFilePath);
							// The streamable-asset flag of this run is passed along to the asset
							// record parser.
							bool processSuccessful = SyncManager.ProcessActivityLearningAssetCompleteRecord(fileContent, ManagedActivity, DoIncludeStreamableAsset);

                            if (!processSuccessful)
                            {
                                AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName,  ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
                                HandleDownloadFailure(false);
                                return;
                            }

							File.Delete(downloadedFilePath);
							finishedPartMetadata.IsProcessed = true;
							AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", finishedPartMetadata.PartName, ManagedActivity.MainSystemID), "ProcessActivityDownloadedData");
						}
						catch (Exception ex)
						{
                            AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}",
                                                      finishedPartMetadata.PartName,
                                                      ManagedActivity.MainSystemID,
                                                      ex.ToString()), "ProcessActivityDownloadedData");
                            HandleDownloadFailure(false);
                            return;
						}
					}
				}
			}
			//==========================================================================================

			//==========================================================================================
			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.BaseExam))
			{
				// Exam parts need no parsing here; completion reported through their exam manager
				// is enough to count them processed.
				if (tempPartMetadataDictionary[ActivityDownloadPart.BaseExam].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.BaseExam].IsProcessed)
				{
					tempPartMetadataDictionary[ActivityDownloadPart.BaseExam].IsProcessed = true;
				}
			}

			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.PreExam))
			{
				if (tempPartMetadataDictionary[ActivityDownloadPart.PreExam].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.PreExam].IsProcessed)
				{
					tempPartMetadataDictionary[ActivityDownloadPart.PreExam].IsProcessed = true;
				}
			}

			if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.PostExam))
			{
				if (tempPartMetadataDictionary[ActivityDownloadPart.PostExam].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.PostExam].IsProcessed)
				{
					tempPartMetadataDictionary[ActivityDownloadPart.PostExam].IsProcessed = true;
				}
			}

            if (tempPartMetadataDictionary.ContainsKey(ActivityDownloadPart.AssessmentExam))
            {
                if (tempPartMetadataDictionary[ActivityDownloadPart.AssessmentExam].IsCompleted && !tempPartMetadataDictionary[ActivityDownloadPart.AssessmentExam].IsProcessed)
                {
                    tempPartMetadataDictionary[ActivityDownloadPart.AssessmentExam].IsProcessed = true;
                }
            }
            //==========================================================================================

            bool downloadFullyCompleted = tempPartMetadataDictionary.Values.Where(x => !x.IsProcessed).Any() ? false : true;
			// Completion means every part in the map is processed; the FullyDownloaded check keeps
			// the save and the event from repeating if this runs again afterwards. Example: a map
			// of four JSON parts, a zip and one exam completes only on the call after all six are
			// marked processed.
			if (downloadFullyCompleted && DownloadStatus != ActivityDownloadStatus.FullyDownloaded)
			{
                // The activity is saved with the streamable choice and a UTC download time before
                // the status changes.
                ManagedActivity.IsStreamableAssetsDownloaded = DoIncludeStreamableAsset;
                ManagedActivity.DownloadDate = DateTime.UtcNow;
				ManagedActivity.Save();

				DownloadStatus = ActivityDownloadStatus.FullyDownloaded;
                AppLogger.Debug("Activity Download fully complete for activity with MainSystemID " + ManagedActivity.MainSystemID.ToString(), "ProcessActivityDownloadedData");

                DoShowTimeLeft = false;

				// Raised on the thread that processed the last part.
				if (DownloadCompleted != null)
				{
					var completionEvent = new DownloadCompletedEventArgs();
					completionEvent.LearningActivityID = ManagedActivity.LearningActivityID;

					DownloadCompleted(this, completionEvent);
				}
			}
        }

		/// <summary>
		/// Reports a failure of a running download once: it cancels, adds the manager to the failed
		/// list, possibly schedules a restart and raises DownloadFailed. Calls while the status is
		/// anything other than CurrentlyDownloading return at once, so several failing parts or a
		/// failure after a cancel cause no repeat. Errors inside are only logged.
		/// </summary>
		private void HandleDownloadFailure(bool aDoAttemptToRestart = true)
		{
            try
            {
                AppLogger.Warn(string.Format("Activity download for activity with MainSystemID {0} has failed", ManagedActivity.MainSystemID), "HandleDownloadFailure");

                try
                {
                    AcquireMutex();

                    // This check collapses duplicate failures into one: the first call's
                    // CancelDownload sets NotDownloaded, and later calls stop here.
                    if (DownloadStatus != ActivityDownloadStatus.CurrentlyDownloading)
                    {
                        return;
                    }

                    // CancelDownload takes the mutex again on this thread, which the reentrant
                    // mutex allows.
                    CancelDownload();
                }
                finally
                {
                    ReleaseMutex();
                }

                lock (m_downloadFailedManagerList)
                {
                    // A manager already in the list is neither added again nor given a new restart
                    // status.
                    if (!m_downloadFailedManagerList.Contains(this))
                    {
                        m_downloadFailedManagerList.Add(this);

                        // Will only attempt to automatically restart download three times max, 
                        // if it still fails after that, user will have to manually restart it
                        if (ActivityDownloadAutoRestartAttempt <= 2 && aDoAttemptToRestart)
                        {
                            // Otherwise the status stays NotDownloaded from CancelDownload, and
                            // only a new DownloadActivity call starts the download again.
                            DownloadStatus = ActivityDownloadStatus.WaitingToRestart;

                            DownloadProgress = 0;
                        }
                    }
                }

                // Raised whether or not a restart has been scheduled.
                if (DownloadFailed != null)
                {
                    var failedEvent = new DownloadFailedEventArgs();
                    failedEvent.LearningActivityID = ManagedActivity.LearningActivityID;

                    DownloadFailed(this, failedEvent);
                }
            }
            catch(Exception ex)
            {
				AppLogger.Error(ex.ToString(), "HandleDownloadFailure");
            }           
        }

        /// <summary>
        /// The estimate is recomputed whenever the tracker publishes a new speed.
        /// </summary>
        private void HandleDownloadSpeedUpdated(object sender, EventArgs e)
        {
            CalculateAndUpdateTimeLeft();
        }

        /// <summary>
        /// Estimates time left from EstimatedBytesLeft and the tracked speed, raising
        /// DownloadTimeLeftUpdated only when a positive speed is known; otherwise the previous
        /// estimate is returned unchanged.
        /// </summary>
        public TimeSpan? CalculateAndUpdateTimeLeft()
        {
            double? downloadSpeed = null;

            // When both speeds are known they are averaged, otherwise the one that exists is used.
            // Example: 200000 and 100000 bytes per second average to 150000, and 3000000 bytes
            // left then give 20 seconds.
            if(ActivityDownloadSpeedTracker.LastShortTermDownloadSpeed != null && ActivityDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                downloadSpeed = (ActivityDownloadSpeedTracker.LastShortTermDownloadSpeed.Value + ActivityDownloadSpeedTracker.LastLongTermDownloadSpeed.Value) / 2;
            }
            else if(ActivityDownloadSpeedTracker.LastShortTermDownloadSpeed != null)
            {
                downloadSpeed = ActivityDownloadSpeedTracker.LastShortTermDownloadSpeed;
            }
            else if(ActivityDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                downloadSpeed = ActivityDownloadSpeedTracker.LastLongTermDownloadSpeed;
            }

            // A null speed compares as false here, as does 0, so the division below never divides
            // by zero.
            if (downloadSpeed > 0)
            {
                EstimatedTimeLeft = TimeSpan.FromSeconds(EstimatedBytesLeft / (double)downloadSpeed);

				if (DownloadTimeLeftUpdated != null)
				{
					var timeLeftUpdateEvent = new DownloadTimeLeftUpdatedEventArgs();
                    timeLeftUpdateEvent.LearningActivityID = ManagedActivity.LearningActivityID;
                    timeLeftUpdateEvent.DownloadTimeLeft = EstimatedTimeLeft;

					DownloadTimeLeftUpdated(this, timeLeftUpdateEvent);
				}
            }

			return EstimatedTimeLeft;
        }

		/// <summary>
		/// Splits 1 between the exam shares and the activity's own parts, then adds each part's
		/// downloaded fraction times its share. The activity's parts get what the exams leave: 80
		/// percent of that goes to the asset package when there is one, split evenly across package
		/// parts, and the remainder is split evenly across the JSON parts.
		/// </summary>
		public double CalculateAndUpdateProgress()
        {
            double totalPartDownloadProgress = 0;
            // Example: with only the base exam pending, 1 - 0.25 = 0.75 is left for the activity's
            // own parts.
            double leftOverProgressPercentage = 1 - (m_baseExamProgressMultiplier + m_preExamProgressMultiplier + m_postExamProgressMultiplier + m_assessmentExamProgressMultiplier);

            List<ActivityDownloadPartMetadata> downloadablePartList = DownloadPartMap.Where(x => !x.Value.IsManaged && !x.Value.IsDataPackage).Select(x => x.Value).ToList();
            List<ActivityDownloadPartMetadata> streamAssetPackagePartList = DownloadPartMap.Where(x => !x.Value.IsManaged && x.Value.IsDataPackage).Select(x => x.Value).ToList();
            // Continuing: with a package, assets get 0.8 × 0.75 = 0.6 and the four JSON parts
            // share 0.15, so 0.0375 each; without a package the JSON parts share all 0.75.
            double assetTypePartMultiplier = streamAssetPackagePartList.Count > 0 ? 0.8 * leftOverProgressPercentage : 0;
            double downloadablePartMultiplier = leftOverProgressPercentage - assetTypePartMultiplier;

            double eachSmallPartMultiplier = streamAssetPackagePartList.Count > 0 ? assetTypePartMultiplier / (double)(streamAssetPackagePartList.Count) : 0;
            double eachDownloadablePartMultiplier = downloadablePartMultiplier / (double)(downloadablePartList.Count);

            foreach (var downloadPart in streamAssetPackagePartList)
            {
                // Parts with no known size yet add nothing, which also avoids dividing by zero.
                // Continuing the example: a package with 50 of 100 MB downloaded adds 0.5 × 0.6 =
                // 0.3.
                if (downloadPart.TotalPartSizeInBytes > 0)
                {
                    double partProgress = (double)(downloadPart.BytesDownloaded) / (double)(downloadPart.TotalPartSizeInBytes) * eachSmallPartMultiplier;
                    totalPartDownloadProgress += partProgress;
                }
            }

            foreach (var downloadPart in downloadablePartList)
            {
                if (downloadPart.TotalPartSizeInBytes > 0)
                {
                    double partProgress = (double)(downloadPart.BytesDownloaded) / (double)(downloadPart.TotalPartSizeInBytes) * eachDownloadablePartMultiplier;
                    totalPartDownloadProgress += partProgress;
                }
            }

            // A positive share implies the exam manager exists, because DownloadActivity sets 0
            // for a missing one. Continuing: the base exam at 0.4 adds 0.1, and with one JSON part
            // done the total is 0.3 + 0.0375 + 0.1 = 0.4375.
            if(m_baseExamProgressMultiplier > 0)
            {
                totalPartDownloadProgress += AssociatedBaseExamDownloadManager.DownloadProgress*m_baseExamProgressMultiplier;
            }
            if (m_preExamProgressMultiplier > 0)
            {
                totalPartDownloadProgress += AssociatedPreExamDownloadManager.DownloadProgress * m_preExamProgressMultiplier;
            }
            if (m_postExamProgressMultiplier > 0)
            {
                totalPartDownloadProgress += AssociatedPostExamDownloadManager.DownloadProgress * m_postExamProgressMultiplier;
            }
            if (m_assessmentExamProgressMultiplier > 0)
            {
                totalPartDownloadProgress += AssociatedAssessmentExamDownloadManager.DownloadProgress * m_assessmentExamProgressMultiplier;
            }

            // Stored so DownloadProgress and the value published by the callers agree.
            DownloadProgress = totalPartDownloadProgress;

			return totalPartDownloadProgress;
        }

		#region Exam Event Receivers
		/// <summary>
		/// Exam progress is only forwarded while the activity itself is downloading; the activity's
		/// combined progress is recomputed and then published.
		/// </summary>
		void HandleExamDownloadProgressUpdated(object sender, ExamDownloadManager.DownloadProgressUpdatedEventArgs e)
		{
            if (DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading)
            {
                var progressUpdateEvent = new DownloadProgressUpdatedEventArgs();
                progressUpdateEvent.LearningActivityID = ManagedActivity.LearningActivityID;
                progressUpdateEvent.DownloadProgress = CalculateAndUpdateProgress();

                if (DownloadProgressUpdated != null)
                {
                    DownloadProgressUpdated(this, progressUpdateEvent);
                }
            }
		}

		/// <summary>
		/// A failing exam fails the whole activity without restart, but only while the activity is
		/// downloading and the exam manager reports NotDownloaded at the time of the event.
		/// </summary>
		void HandleExamDownloadFailed(object sender, ExamDownloadManager.DownloadFailedEventArgs e)
		{
            if(DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading)
            {
				ExamDownloadManager managerInstance = (ExamDownloadManager)sender;
				if (managerInstance.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.NotDownloaded)
				{
					HandleDownloadFailure(false);
				}
            }
		}

		/// <summary>
		/// Maps the sending exam manager to its part and records that part as finished, under the
		/// mutex; events that arrive before the map is built or while the activity is not
		/// downloading are ignored. ProcessActivityComponentFinishedDownloading takes the mutex
		/// again on the same thread.
		/// </summary>
		void HandleExamDownloadComplete(object sender, ExamDownloadManager.DownloadCompletedEventArgs e)
		{
			try
			{
				AcquireMutex();

                if (DownloadStatus == ActivityDownloadStatus.CurrentlyDownloading)
                {
					if (m_isDownloadTaskCreationComplete)
					{
						// The sender is compared by reference with each associated manager; a
						// sender that matches none of them is ignored.
						if (sender == AssociatedBaseExamDownloadManager)
						{
							ProcessActivityComponentFinishedDownloading(ActivityDownloadPart.BaseExam, null);
						}
						else if (sender == AssociatedPreExamDownloadManager)
						{
							ProcessActivityComponentFinishedDownloading(ActivityDownloadPart.PreExam, null);
						}
						else if (sender == AssociatedPostExamDownloadManager)
						{
							ProcessActivityComponentFinishedDownloading(ActivityDownloadPart.PostExam, null);
						}
						else if (sender == AssociatedAssessmentExamDownloadManager)
						{
							ProcessActivityComponentFinishedDownloading(ActivityDownloadPart.AssessmentExam, null);
						}
					}
                }
			}
			finally
			{
				ReleaseMutex();
			}			
		}
		#endregion
		#endregion
    }
}
