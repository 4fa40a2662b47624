/*
 * Coordinates downloading one learning activity for one user. The user activity and assignment
 * data are fetched through a platform download implementation, while the base activity and up to
 * three exams are left to their own download managers. Cached per activity and user, all managers
 * share one mutex that serializes map building, part completion and data processing.
 * DownloadUserActivity builds a part map on a background task and starts the downloads. Finished
 * parts are applied in dependency order, and once every part is processed the local record is
 * marked downloaded. Failures cancel the run and can leave it waiting for an automatic restart.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using MelviTec.BusinessModel;
using Unity;
using System.IO;
using Plugin.Connectivity.Abstractions;

namespace MelviTec
{
    /// <summary>
    /// GetUserActivityDownloadManager keeps one instance per activity-and-user pair. The public
    /// constructor does not add itself to the cache. An instance made directly is therefore
    /// invisible to the static lookups and to the resume and restart passes.
    /// </summary>
    public class UserActivityDownloadManager
    {
        /// <summary>
        /// Identifies each entry in DownloadPartMap. Only UserActivityData and UserAssignmentData
        /// are fetched by the platform implementation from web service URLs. The base activity and
        /// the three exam parts are marked as managed and are driven by their own download
        /// managers.
        /// </summary>
        public enum UserActivityDownloadPart
        {
            UserActivityData,
            UserAssignmentData,
            BaseActivityData,
            UserPreExam,
            UserPostExam,
            UserAssessmentExam
        }

        /// <summary>
        /// The platform implementation raises this when a part's file is done. DownloadLocation is
        /// where the file landed; ProcessActivityComponentFinishedDownloading moves it to the
        /// part's TempFilePath.
        /// </summary>
        public class UserActivityPartDownloadCompletedEventArgs : EventArgs
        {
            public UserActivityPartDownloadCompletedEventArgs(UserActivityDownloadManager.UserActivityDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }

            public UserActivityDownloadManager.UserActivityDownloadPart DownloadPart { get; set; }
            /// <summary>
            /// Null for managed parts, because their completion is reported by the child handlers
            /// rather than by the platform.
            /// </summary>
            public string DownloadLocation { get; set; }
        }

        /// <summary>
        /// Carries two kinds of figures. NewBytesWritten is the increment since the last report and
        /// is fed to the speed tracker. DownloadedBytes and TotalPartSizeBytes are running totals
        /// copied into the part metadata to compute the part's byte fraction.
        /// </summary>
        public class UserActivityPartDownloadProgressUpdatedEventArgs : EventArgs
        {
            public UserActivityPartDownloadProgressUpdatedEventArgs(UserActivityDownloadManager.UserActivityDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }

            public UserActivityDownloadManager.UserActivityDownloadPart DownloadPart { get; set; }
            public long NewBytesWritten { get; set; }
            public long DownloadedBytes { get; set; }
            public long TotalPartSizeBytes { get; set; }
        }

        /// <summary>
        /// IsRestartRecommended is passed straight to HandleDownloadFailure, so it decides whether
        /// this failure may put the manager into WaitingToRestart.
        /// </summary>
        public class UserActivityPartDownloadProgressFailedEventArgs : EventArgs
        {
            public UserActivityPartDownloadProgressFailedEventArgs(UserActivityDownloadManager.UserActivityDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }

            public UserActivityDownloadManager.UserActivityDownloadPart DownloadPart { get; set; }
            public bool IsRestartRecommended { get; set; }
            public string DownloadLocation { get; set; }
        }

        /// <summary>
        /// Holds the state of the data/package used in the download
        /// </summary>
        public class UserActivityDownloadPartMetadata
        {
            public UserActivityDownloadManager.UserActivityDownloadPart DownloadPart { get; set; }
            public string TempFilePath { get; set; }
            public string DownloadURL { get; set; }
            /// <summary>
            /// When true, the finished file is treated as a zip. It is moved to TempFilePath,
            /// extracted into the asset folder on a background task and then deleted, and
            /// IsProcessed is set only after extraction succeeds.
            /// </summary>
            public bool IsDataPackage { get; set; }
            /// <summary>
            /// True for parts downloaded by another manager (base activity, exams). Such parts have
            /// no URL or temp path and skip the file move on completion. They add to progress
            /// through their manager's DownloadProgress instead of byte counts.
            /// </summary>
            public bool IsManaged { get; set; }
            /// <summary>
            /// IsCompleted means the data has arrived; IsProcessed means it has been applied.
            /// ProcessActivityDownloadedData finishes the activity only when every part in the map
            /// has IsProcessed set.
            /// </summary>
            public bool IsCompleted { get; set; }
            public bool IsProcessed { get; set; }
            /// <summary>
            /// Written by the platform progress handler only after the part map is fully built.
            /// Together with TotalPartSizeInBytes it gives the part's fraction, and a total of zero
            /// makes the part contribute nothing yet.
            /// </summary>
            public long BytesDownloaded { get; set; }
            public long TotalPartSizeInBytes { get; set; }
            /// <summary>
            /// Human-readable name used in log messages. An enum value added without a matching
            /// case makes this getter throw inside whichever logging call reads it.
            /// </summary>
            public string PartName
            {
                get
                {
                    switch (DownloadPart)
                    {
                        case UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData:
                            return "User Activity Data";
                        case UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData:
                            return "User Assignment Data";
                        case UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData:
                            return "Base Activity";
                        case UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam:
                            return "User Pre Exam";
                        case UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam:
                            return "User Post Exam";
                        case UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam:
                            return "User Assessment Exam";
                        default:
                            throw new Exception("Unhandled Activity Download Part Type");
                    }
                }
            }

            /// <summary>
            /// Starts unmanaged with no URL or temp path. Through default values it is also not
            /// completed, not processed and at zero bytes; callers set the remaining fields before
            /// adding it to the map.
            /// </summary>
            public UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart newDownloadPart)
            {
                DownloadPart = newDownloadPart;
                IsManaged = false;
                TempFilePath = null;
                DownloadURL = null;
            }

            /// <summary>
            /// Clears only the progress flags and byte counts. The part's identity, URL, temp path
            /// and managed flag are kept.
            /// </summary>
            public void ResetProgress()
            {
                IsCompleted = false;
                IsProcessed = false;
                BytesDownloaded = 0;
                TotalPartSizeInBytes = 0;
            }
        }

        /// <summary>
        /// NotDownloaded becomes CurrentlyDownloading in DownloadUserActivity. A run ends as
        /// FullyDownloaded once every part is processed, or is cancelled back to NotDownloaded.
        /// HandleDownloadFailure may then move it to WaitingToRestart until
        /// RestartFailedActivityDownload starts it again.
        /// </summary>
        public enum UserActivityDownloadStatus
        {
            NotDownloaded,
            CurrentlyDownloading,
            FullyDownloaded,
            WaitingToRestart
        }

        /// <summary>
        /// Cache of managers, one per activity and user, filled by GetUserActivityDownloadManager.
        /// Every static member that touches it locks the list with Monitor first.
        /// </summary>
        private static List<UserActivityDownloadManager> m_instanceList = new List<UserActivityDownloadManager>();
        /// <summary>
        /// Shared by every instance, so map building, part completion and data processing of all
        /// activity downloads run one at a time. A Mutex belongs to the thread that holds it and
        /// counts nested waits, which lets handlers take it again inside calls that already hold
        /// it. Each acquire needs a matching release on the same thread.
        /// </summary>
        private static Mutex m_dataProcessingMutex = new Mutex();
        private static Mutex m_examDownloadTriggerMutex = new Mutex();
        /// <summary>
        /// Managers whose last run failed. RestartFailedActivityDownload restarts only entries in
        /// WaitingToRestart. DownloadUserActivity, and CancelDownload on an idle manager, remove an
        /// entry.
        /// </summary>
        private static List<UserActivityDownloadManager> m_downloadFailedManagerList = new List<UserActivityDownloadManager>();
        /// <summary>
        /// Program events are loaded once and shared by all instances. The map goes from each
        /// event's MainSystemID to its local ProgramEventID and is handed to SyncManager when user
        /// activity data is applied.
        /// </summary>
        private static List<ProgramEvent> m_programEventList = null;
        private static Dictionary<int, int> m_remoteToLocalProgramEventIDMap = null;

        private LearningActivity AssociatedActivity;
        private User AssociatedUser;
        public TimeSpan? EstimatedTimeLeft { get; private set; }
        public bool DoShowTimeLeft { get; private set; }
        public long EstimatedBytesLeft { get; private set; }
        /// <summary>
        /// Fraction of the whole job, as computed by CalculateAndUpdateProgress. It is reset to 0
        /// when a run starts, on refresh while idle, and when a restart is scheduled.
        /// </summary>
        public double DownloadProgress { get; private set; }
        public UserActivityDownloadManager.UserActivityDownloadStatus DownloadStatus { get; private set; }
        public ActivityDownloadManager AssociatedActivityDownloadManager { get; private set; }
        public UserExamDownloadManager AssociatedUserPreExamDownloadManager { get; private set; }
        public UserExamDownloadManager AssociatedUserPostExamDownloadManager { get; private set; }
        public UserExamDownloadManager AssociatedUserAssessmentExamDownloadManager { get; private set; }
        /// <summary>
        /// Remembered from the last DownloadUserActivity call, so automatic restarts and the base
        /// activity download reuse the same choice.
        /// </summary>
        public bool DoIncludeStreamableAsset { get; private set; }
        /// <summary>
        /// Local user activity record. It can be null until the user activity data has been
        /// processed, and it is reloaded after processing and by RefreshState.
        /// </summary>
        public UserLearningActivity ManagedUserActivity { get; private set; }
        /// <summary>
        /// Counts automatic restarts. RestartFailedActivityDownload increments it before each
        /// restart and passes false so it is not reset. HandleDownloadFailure allows a restart only
        /// while it is at most 2, giving up to three automatic restarts per manual start.
        /// </summary>
        private int UserActivityDownloadAutoRestartAttempt;
        /// <summary>
        /// Share of overall progress given to the base activity: 0.95 when it still needs
        /// downloading, 0 when it is already on the device. The rest is split evenly among the
        /// other parts.
        /// </summary>
        private double m_baseActivityProgressMultiplier;

        private IPlatformUserActivityDownloadManager m_managerImplementationInstance;

        /// <summary>
        /// Created on first use by EnsureManagerInstanceIsConstucted. The platform implementation
        /// is therefore resolved and its events wired only once per manager.
        /// </summary>
        private IPlatformUserActivityDownloadManager ManagerImplementationInstance
        {
            get
            {
                EnsureManagerInstanceIsConstucted();
                return m_managerImplementationInstance;
            }
        }

        /// <summary>
        /// Keyed by part and rebuilt on every run: cleared in DownloadUserActivity and refilled in
        /// CreateAndStartDownloadTasks. Handlers that index it must wait for
        /// m_isDownloadTaskCreationComplete, or they can hit a missing key.
        /// </summary>
        private Dictionary<UserActivityDownloadPart, UserActivityDownloadPartMetadata> DownloadPartMap { get; set; }

        /// <summary>
        /// These events are raised from thread-pool tasks and download callbacks, and only when at
        /// least one handler is attached.
        /// </summary>
        public event EventHandler<DownloadTimeLeftUpdatedEventArgs> DownloadTimeLeftUpdated;
        public event EventHandler<DownloadProgressUpdatedEventArgs> DownloadProgressUpdated;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadFailedEventArgs> DownloadFailed;

        /// <summary>
        /// Links to the base activity manager and, for each exam ID the activity has, a user exam
        /// manager. It subscribes to their events so their completion, failure and progress feed
        /// this manager. The initial status comes from the local record's IsDownloaded flag, and a
        /// missing record counts as NotDownloaded.
        /// </summary>
        public UserActivityDownloadManager(int aActivityID, int aUserID)
        {
            AssociatedActivityDownloadManager = ActivityDownloadManager.GetActivityDownloadManager(aActivityID);
            UserLearningActivity retrievedUserActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(aUserID, aActivityID);
            ManagedUserActivity = retrievedUserActivity;
            AssociatedActivity = AssociatedActivityDownloadManager.ManagedActivity;
            // Reuses the User object of another cached manager for the same user instead of
            // loading it again. When called from GetUserActivityDownloadManager, that method
            // already holds the m_instanceList lock; Monitor locks are reentrant on the same
            // thread, so this lookup does not block.
            List<UserActivityDownloadManager> existingUserDownloadManagerList = UserActivityDownloadManager.GetExistingUserActivityDownloadManagerByUserID(aUserID);
            if (existingUserDownloadManagerList.Count > 0)
            {
                AssociatedUser = existingUserDownloadManagerList[0].AssociatedUser;
            }
            else
            {
                AssociatedUser = User.GetUserByUserID(aUserID);
            }
            // A missing user is only logged here, and construction continues.
            if (AssociatedUser == null)
            {
                AppLogger.Error(string.Format("The user with ID {0} handled by this user activity download manager is not found in the database", aUserID));
            }
            // Reloads the shared program event map the first time. It also reloads when the user's
            // kiosk program event is not yet among the map's values, which are local IDs.
            if (UserActivityDownloadManager.m_programEventList == null || (AssociatedUser.KioskProgramEventID.HasValue && !UserActivityDownloadManager.m_remoteToLocalProgramEventIDMap.ContainsValue(AssociatedUser.KioskProgramEventID.Value)))
            {
                UserActivityDownloadManager.m_programEventList = ProgramEvent.GetAllProgramEvents();
                // ToDictionary throws on a repeated key, so program events must have distinct
                // MainSystemIDs for this reload to succeed.
                UserActivityDownloadManager.m_remoteToLocalProgramEventIDMap = UserActivityDownloadManager.m_programEventList.ToDictionary((ProgramEvent x) => x.MainSystemID, (ProgramEvent x) => x.ProgramEventID);
            }
            // Each handler checks that this manager is CurrentlyDownloading before acting, so
            // events from the shared base activity manager do not disturb an idle instance.
            AssociatedActivityDownloadManager.DownloadCompleted += new EventHandler<ActivityDownloadManager.DownloadCompletedEventArgs>(this.HandleBaseActivityDownloadComplete);
            AssociatedActivityDownloadManager.DownloadFailed += new EventHandler<ActivityDownloadManager.DownloadFailedEventArgs>(this.HandleBaseActivityDownloadFailed);
            AssociatedActivityDownloadManager.DownloadProgressUpdated += new EventHandler<ActivityDownloadManager.DownloadProgressUpdatedEventArgs>(this.HandleBaseActivityDownloadProgressUpdated);
            AssociatedActivityDownloadManager.DownloadTimeLeftUpdated += new EventHandler<ActivityDownloadManager.DownloadTimeLeftUpdatedEventArgs>(this.HandleBaseActivityDownloadTimeLeftUpdated);
            // An exam manager is created only when the matching ID has a value. RemoveManagerCache
            // relies on this when it reads the ID's Value for a non-null exam manager.
            if (AssociatedActivity.PreExamID.HasValue)
            {
                AssociatedUserPreExamDownloadManager = UserExamDownloadManager.GetUserExamDownloadManager(AssociatedActivity.PreExamID.Value, aUserID);
                AssociatedUserPreExamDownloadManager.DownloadCompleted += new EventHandler<UserExamDownloadManager.DownloadCompletedEventArgs>(this.HandleUserExamDownloadCompleted);
                AssociatedUserPreExamDownloadManager.DownloadFailed += new EventHandler<UserExamDownloadManager.DownloadFailedEventArgs>(this.HandleUserExamDownloadFailed);
                AssociatedUserPreExamDownloadManager.DownloadProgressUpdated += new EventHandler<UserExamDownloadManager.DownloadProgressUpdatedEventArgs>(this.HandleUserExamDownloadProgressUpdated);
            }
            if (AssociatedActivity.PostExamID.HasValue)
            {
                AssociatedUserPostExamDownloadManager = UserExamDownloadManager.GetUserExamDownloadManager(AssociatedActivity.PostExamID.Value, aUserID);
                AssociatedUserPostExamDownloadManager.DownloadCompleted += new EventHandler<UserExamDownloadManager.DownloadCompletedEventArgs>(this.HandleUserExamDownloadCompleted);
                AssociatedUserPostExamDownloadManager.DownloadFailed += new EventHandler<UserExamDownloadManager.DownloadFailedEventArgs>(this.HandleUserExamDownloadFailed);
                AssociatedUserPostExamDownloadManager.DownloadProgressUpdated += new EventHandler<UserExamDownloadManager.DownloadProgressUpdatedEventArgs>(this.HandleUserExamDownloadProgressUpdated);
            }
            if (AssociatedActivity.AssessmentExamID.HasValue)
            {
                AssociatedUserAssessmentExamDownloadManager = UserExamDownloadManager.GetUserExamDownloadManager(AssociatedActivity.AssessmentExamID.Value, aUserID);
                AssociatedUserAssessmentExamDownloadManager.DownloadCompleted += new EventHandler<UserExamDownloadManager.DownloadCompletedEventArgs>(this.HandleUserExamDownloadCompleted);
                AssociatedUserAssessmentExamDownloadManager.DownloadFailed += new EventHandler<UserExamDownloadManager.DownloadFailedEventArgs>(this.HandleUserExamDownloadFailed);
                AssociatedUserAssessmentExamDownloadManager.DownloadProgressUpdated += new EventHandler<UserExamDownloadManager.DownloadProgressUpdatedEventArgs>(this.HandleUserExamDownloadProgressUpdated);
            }
            // Any status other than FullyDownloaded starts as NotDownloaded; no run is in progress
            // for a freshly built manager.
            if (retrievedUserActivity != null && retrievedUserActivity.IsDownloaded)
            {
                DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded;
            }
            else
            {
                DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.NotDownloaded;
            }
            DownloadPartMap = new Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata>();
            DoShowTimeLeft = false;
            DownloadProgress = 0;
            // Speed samples from this tracker trigger HandleDownloadSpeedUpdated, which recomputes
            // the time-left estimate.
            ManagerDownloadSpeedTracker = new DownloadSpeedTracker();
            ManagerDownloadSpeedTracker.DownloadSpeedUpdated += this.HandleDownloadSpeedUpdated;
        }

        /// <summary>
        /// Wraps the shared data-processing mutex with debug logging. Callers pair it with
        /// ReleaseMutex, mostly in finally blocks. In async code the pair must stay on the same
        /// side of an await, because only the owning thread may release.
        /// </summary>
        private static void AcquireMutex()
        {
            AppLogger.Debug("Obtaining mutex lock");
            m_dataProcessingMutex.WaitOne();
            AppLogger.Debug("Obtained mutex lock");
        }

        /// <summary>
        /// Releasing from a thread that does not own the mutex throws. Each nested AcquireMutex
        /// needs its own release before other threads can proceed.
        /// </summary>
        private static void ReleaseMutex()
        {
            m_dataProcessingMutex.ReleaseMutex();
            AppLogger.Debug("Released mutex lock");
        }

        /// <summary>
        /// Re-reads the local user activity. While a run is active or waiting to restart, nothing
        /// else changes. Otherwise the status is taken from IsDownloaded, child managers are
        /// refreshed only when the activity is not downloaded, and progress and time left are
        /// cleared.
        /// </summary>
        public void RefreshState()
        {
            ManagedUserActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(AssociatedUser.UserID, AssociatedActivity.LearningActivityID);
            AppLogger.Debug("RefreshState for activity with MainSystemID: " + AssociatedActivity.MainSystemID.ToString() + " With current DownloadStatus: " + DownloadStatus.ToString() + " ManagedUserActivity is Not Null " + (ManagedUserActivity != null).ToString());
            if (DownloadStatus != UserActivityDownloadStatus.CurrentlyDownloading && DownloadStatus != UserActivityDownloadStatus.WaitingToRestart)
            {
                // A null record is treated as not downloaded.
                if (ManagedUserActivity != null && ManagedUserActivity.IsDownloaded)
                {
                    DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded;
                }
                else
                {
                    DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.NotDownloaded;
                    if (AssociatedUserPreExamDownloadManager != null)
                    {
                        AssociatedUserPreExamDownloadManager.RefreshState();
                    }
                    if (AssociatedUserPostExamDownloadManager != null)
                    {
                        AssociatedUserPostExamDownloadManager.RefreshState();
                    }
                    if (AssociatedUserAssessmentExamDownloadManager != null)
                    {
                        AssociatedUserAssessmentExamDownloadManager.RefreshState();
                    }
                    if (AssociatedActivityDownloadManager != null)
                    {
                        AssociatedActivityDownloadManager.RefreshState();
                    }
                }
                DownloadProgress = 0;
                EstimatedTimeLeft = null;
            }
        }

        /// <summary>
        /// Forwards to the platform implementation only for active or waiting runs.
        /// ResumePendingDownloadTask calls it for every cached manager when connectivity returns.
        /// </summary>
        public void ResumePendingDownloadParts()
        {
            if (DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading || DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.WaitingToRestart)
            {
                ManagerImplementationInstance.ResumePendingDownloadParts();
            }
        }

        /// <summary>
        /// Starts a run unless one is already active. The status is switched while the shared mutex
        /// is held, so two callers cannot both start. The part map is then built and downloads
        /// started on a thread-pool task, so this method returns before any download begins.
        /// </summary>
        public void DownloadUserActivity(bool aDoResetRestartCount = true, bool aDoIncludeStreamableAsset = true)
        {
            AppLogger.Debug("Starting to download user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
            Monitor.Enter(DownloadStatus);
            AcquireMutex();
            // Chosen before the status check, so the weight is refreshed even when the call finds
            // a run already active. Example: a base activity still NotDownloaded gives 0.95,
            // leaving 0.05 for the other parts.
            if (AssociatedActivityDownloadManager.DownloadStatus == ActivityDownloadManager.ActivityDownloadStatus.FullyDownloaded)
            {
                m_baseActivityProgressMultiplier = 0;
            }
            else
            {
                m_baseActivityProgressMultiplier = 0.95;
            }
            if (DownloadStatus != UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading)
            {
                DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading;
                // A fresh source per run lets CancelDownload stop this run's creation task at its
                // checkpoints. Passing the token to Task.Run also keeps the task from starting if
                // cancellation comes first.
                m_startDownloadCancellationSource = new CancellationTokenSource();
                CancellationToken _startDownloadCancellationToken = m_startDownloadCancellationSource.Token;
                // Cleared so progress and completion handlers ignore events until the new part map
                // is complete.
                m_isDownloadTaskCreationComplete = false;
                ReleaseMutex();
                AppLogger.Debug("Clearing DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                // The map is cleared after the mutex is released. Readers that index it check
                // m_isDownloadTaskCreationComplete, which is already false.
                DownloadPartMap.Clear();
                DoShowTimeLeft = false;
                EstimatedBytesLeft = 0;
                EstimatedTimeLeft = null;
                DoIncludeStreamableAsset = aDoIncludeStreamableAsset;
                DownloadProgress = 0;

                // Manual starts reset the count. Automatic restarts pass false, so the count keeps
                // climbing toward the limit in HandleDownloadFailure.
                if (aDoResetRestartCount)
                {
                    UserActivityDownloadAutoRestartAttempt = 0;
                }
                // A new run removes this manager from the failed list, so a restart pass cannot
                // start it again on top of the run.
                Monitor.Enter(UserActivityDownloadManager.m_downloadFailedManagerList);
                if (UserActivityDownloadManager.m_downloadFailedManagerList.Contains(this))
                {
                    UserActivityDownloadManager.m_downloadFailedManagerList.Remove(this);
                }
                Monitor.Exit(UserActivityDownloadManager.m_downloadFailedManagerList);
                // The lambda captures the token and flag of this call, so a later run's values do
                // not leak into this task.
                Task.Run(async () =>
                {
                    await this.CreateAndStartDownloadTasks(_startDownloadCancellationToken, aDoResetRestartCount);
                }, _startDownloadCancellationToken);
                
            }
            else
            {
                // Already downloading: the mutex taken above is released and nothing else happens.
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. It builds the part map under the shared mutex, then starts
        /// the platform download of the unmanaged parts and any child manager that is neither
        /// downloading nor done. Cancellation is checked right after the mutex is taken and again
        /// before the map is declared complete.
        /// </summary>
        private async Task CreateAndStartDownloadTasks(CancellationToken cancellationToken, bool doResetRestartCount = true)
        {
            // Unmanaged parts are downloaded into this folder under the asset path, in files named
            // after the activity's MainSystemID. For example, MainSystemID 42 gives
            // UserActivity_42.txt and UserAssignment_42.txt.
            string relativeTempFilePath = Path.Combine(AppConfig.AssetFolderRelativePath, "DownloadedFileToProcess");
            string tempFolderPath = FileUtility.GetAbsoluteFilePath(relativeTempFilePath);
            CancellationToken _startDownloadCancellationToken = cancellationToken;
            AppLogger.Debug("Starting download part metadata creation for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
            try
            {
                // When the base activity manager is showing time left, subscribers get a null
                // estimate as the run starts.
                if (AssociatedActivityDownloadManager.DoShowTimeLeft && DownloadTimeLeftUpdated != null)
                {
                    DownloadTimeLeftUpdatedEventArgs eventArgs = new DownloadTimeLeftUpdatedEventArgs();
                    eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                    eventArgs.UserID = AssociatedUser.UserID;
                    eventArgs.DownloadTimeLeft = null;
                    DownloadTimeLeftUpdated(this, eventArgs);
                }
                UserActivityDownloadPartMetadata currentDataMetadata;
                
                try
                {
                    // Acquired and released before the first await, so the same thread owns and
                    // releases the mutex.
                    AcquireMutex();
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();
                    // Creating initial base data activity details for base activity download
                    currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData);
                    currentDataMetadata.DownloadURL = null;
                    currentDataMetadata.TempFilePath = null;
                    // The base activity part is tracked here but driven by
                    // AssociatedActivityDownloadManager. When that manager is already
                    // FullyDownloaded, the part starts completed and processed, so it does not
                    // hold back completion.
                    currentDataMetadata.IsManaged = true;
                    if (AssociatedActivityDownloadManager.DownloadStatus == ActivityDownloadManager.ActivityDownloadStatus.FullyDownloaded)
                    {
                        currentDataMetadata.IsCompleted = true;
                        currentDataMetadata.IsProcessed = true;
                    }
                    AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                    DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);

                    currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData);
                    // The user activity and assignment parts are the only ones with URLs, built
                    // from the user's and the activity's MainSystemIDs. They stay unmanaged, so
                    // the platform implementation fetches them.
                    currentDataMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("GetCompleteUserLearningActivityData/{0}/{1}", AssociatedUser.MainSystemID, AssociatedActivity.MainSystemID);
                    currentDataMetadata.TempFilePath = Path.Combine(tempFolderPath, "UserActivity_" + AssociatedActivity.MainSystemID.ToString() + ".txt"); ;
                    AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                    DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);

                    currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData);
                    currentDataMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("GetCompleteUserAssignmentData/{0}/{1}", AssociatedUser.MainSystemID, AssociatedActivity.MainSystemID);
                    currentDataMetadata.TempFilePath = Path.Combine(tempFolderPath, "UserAssignment_" + AssociatedActivity.MainSystemID.ToString() + ".txt");
                    AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                    DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);

                    // Exam parts exist only for exams the activity has. An exam already
                    // FullyDownloaded starts completed and processed, like the base part.
                    if (AssociatedUserPreExamDownloadManager != null)
                    {
                        currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam);
                        currentDataMetadata.DownloadURL = null;
                        currentDataMetadata.TempFilePath = null;
                        currentDataMetadata.IsManaged = true;
                        if (AssociatedUserPreExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                        {
                            currentDataMetadata.IsCompleted = true;
                            currentDataMetadata.IsProcessed = true;
                        }
                        AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                        DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);
                    }

                    if (AssociatedUserPostExamDownloadManager != null)
                    {
                        currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam);
                        currentDataMetadata.DownloadURL = null;
                        currentDataMetadata.TempFilePath = null;
                        currentDataMetadata.IsManaged = true;
                        if (AssociatedUserPostExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                        {
                            currentDataMetadata.IsCompleted = true;
                            currentDataMetadata.IsProcessed = true;
                        }
                        AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                        DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);
                    }

                    if (AssociatedUserAssessmentExamDownloadManager != null)
                    {
                        currentDataMetadata = new UserActivityDownloadManager.UserActivityDownloadPartMetadata(UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam);
                        currentDataMetadata.DownloadURL = null;
                        currentDataMetadata.TempFilePath = null;
                        currentDataMetadata.IsManaged = true;
                        if (AssociatedUserAssessmentExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                        {
                            currentDataMetadata.IsCompleted = true;
                            currentDataMetadata.IsProcessed = true;
                        }
                        AppLogger.Debug("Add" + currentDataMetadata.DownloadPart.ToString() + "DownloadPartMap for user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                        DownloadPartMap.Add(currentDataMetadata.DownloadPart, currentDataMetadata);
                    }

                    // Last cancellation check. A cancelled run throws here and never marks the map
                    // complete, so no download is started for it.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    // From here, progress events update the map and finished parts are processed.
                    m_isDownloadTaskCreationComplete = true;
                }
                finally
                {
                    ReleaseMutex();
                }

                // Speed tracking starts only after the map is ready, matching the guard on byte
                // counting in the platform progress handler.
                ManagerDownloadSpeedTracker.StartTracking();

                AppLogger.Debug("Start Download DownloadPartMap user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                
                // StartDownload receives the live map and this manager. A false result is handled
                // as a failure without restart, and the code below still goes on to start the
                // child managers.
                bool downloadResult = await this.ManagerImplementationInstance.StartDownload(DownloadPartMap, this);
                if (!downloadResult)
                {
                    HandleDownloadFailure(false);
                }
                
                // Each child is started only when it is neither downloading nor fully downloaded,
                // so a child already running is joined rather than restarted. Its completion then
                // reaches this manager through the subscribed handlers.
                if (AssociatedActivityDownloadManager.DownloadStatus != ActivityDownloadManager.ActivityDownloadStatus.CurrentlyDownloading && AssociatedActivityDownloadManager.DownloadStatus != ActivityDownloadManager.ActivityDownloadStatus.FullyDownloaded)
                {
                    // The restart-count flag and the streamable asset choice of this run are
                    // passed on to the base activity download.
                    AssociatedActivityDownloadManager.DownloadActivity(doResetRestartCount, DoIncludeStreamableAsset);
                }
                if (AssociatedUserPreExamDownloadManager != null && AssociatedUserPreExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading && AssociatedUserPreExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedUserPreExamDownloadManager.DownloadUserExam(true, true);
                }
                if (AssociatedUserPostExamDownloadManager != null && AssociatedUserPostExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading && AssociatedUserPostExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                {
                    AssociatedUserPostExamDownloadManager.DownloadUserExam(true, true);
                }
                if (AssociatedUserAssessmentExamDownloadManager != null && AssociatedUserAssessmentExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading && AssociatedUserAssessmentExamDownloadManager.DownloadStatus != UserExamDownloadManager.UserExamDownloadStatus.FullyDownloaded)
                {
                    // The assessment exam is started with false as its second argument, where the
                    // pre and post exams pass true.
                    AssociatedUserAssessmentExamDownloadManager.DownloadUserExam(true, false);
                }
            }
            catch (Exception exception)
            {
                // Exceptions from a cancelled run, including the OperationCanceledException thrown
                // at the checkpoints, are only logged at debug level. Any other exception counts
                // as a failure without restart.
                if (!_startDownloadCancellationToken.IsCancellationRequested)
                {
                    AppLogger.Error(exception.ToString());
                    HandleDownloadFailure(false);
                }
                else
                {
                    AppLogger.Debug("Exception caught from cancelled start download task");
                }
            }
        }

        /// <summary>
        /// Collects waiting managers and bumps their restart counts under the list lock. It then
        /// restarts them outside the lock, so the removals made by DownloadUserActivity cannot
        /// change the list while it is being scanned.
        /// </summary>
        public static void RestartFailedActivityDownload()
        {
            AppLogger.Debug("Attempting to check if there are any failed user activity downloads");
            List<UserActivityDownloadManager> failedActivityDownloadList = new List<UserActivityDownloadManager>();
            Monitor.Enter(UserActivityDownloadManager.m_downloadFailedManagerList);
            for (int i = 0; i < UserActivityDownloadManager.m_downloadFailedManagerList.Count; i++)
            {
                UserActivityDownloadManager currentDownloadManager = UserActivityDownloadManager.m_downloadFailedManagerList[i];
                // A manager in the failed list that is not WaitingToRestart has used up its
                // restarts or was cancelled, and is skipped.
                if (currentDownloadManager.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.WaitingToRestart)
                {
                    failedActivityDownloadList.Add(currentDownloadManager);
                    currentDownloadManager.UserActivityDownloadAutoRestartAttempt++;
                }
            }
            Monitor.Exit(UserActivityDownloadManager.m_downloadFailedManagerList);

            int numberOfFailedTasks = failedActivityDownloadList.Count;
            if (numberOfFailedTasks > 0)
            {
                AppLogger.Debug(string.Format("Found {0} failed user activity download, attempting to redownload them", numberOfFailedTasks));
                for (int i = 0; i < failedActivityDownloadList.Count; i++)
                {
                    UserActivityDownloadManager currentDownloadManager = failedActivityDownloadList[i];
                    AppLogger.Debug("Restarting user activity download for activity with MainSystemID " + currentDownloadManager.AssociatedActivity.MainSystemID.ToString() + ", this is restart attempt " + currentDownloadManager.UserActivityDownloadAutoRestartAttempt.ToString());
                    // Passing false keeps the incremented restart count, and the previous
                    // streamable asset choice is reused.
                    currentDownloadManager.DownloadUserActivity(false, currentDownloadManager.DoIncludeStreamableAsset);
                }
            }
            else
            {
                AppLogger.Debug("No activity download needed to be restarted");
            }
        }

        /// <summary>
        /// Returns a snapshot list, taken under the list lock, of cached managers for one activity.
        /// Later changes to the cache do not affect the returned list.
        /// </summary>
        public static List<UserActivityDownloadManager> GetExistingUserActivityDownloadManagerByActivityID(int aLearningActivityID)
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);
            List<UserActivityDownloadManager> foundManagerList;
            try
            {
                foundManagerList = UserActivityDownloadManager.m_instanceList.Where(x => x.AssociatedActivity.LearningActivityID == aLearningActivityID).ToList();
                return foundManagerList;
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
                throw e;
            }
            finally
            {
                Monitor.Exit(UserActivityDownloadManager.m_instanceList);
            }
        }

        /// <summary>
        /// Same snapshot lookup, by user. The constructor uses it to share one User object among a
        /// user's managers.
        /// </summary>
        public static List<UserActivityDownloadManager> GetExistingUserActivityDownloadManagerByUserID(int aUserID)
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);
            List<UserActivityDownloadManager> foundManagerList;
            try
            {
                foundManagerList = UserActivityDownloadManager.m_instanceList.Where(x => x.AssociatedUser.UserID == aUserID).ToList();
                return foundManagerList;
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
                throw e;
            }
            finally
            {
                Monitor.Exit(UserActivityDownloadManager.m_instanceList);
            }
        }

        /// <summary>
        /// Looks up or creates a manager under the list lock, so concurrent callers get the same
        /// manager for an activity-and-user pair. If the constructor throws, the error is logged,
        /// nothing is cached and null is returned.
        /// </summary>
        public static UserActivityDownloadManager GetUserActivityDownloadManager(int aActivityID, int aUserID)
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);
            UserActivityDownloadManager foundInstance = null;
            try
            {
                foundInstance = UserActivityDownloadManager.m_instanceList.Where(x => x.AssociatedActivity.LearningActivityID == aActivityID && x.AssociatedUser.UserID == aUserID).FirstOrDefault();

                if (foundInstance == null)
                {
                    foundInstance = new UserActivityDownloadManager(aActivityID, aUserID);
                    UserActivityDownloadManager.m_instanceList.Add(foundInstance);
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
            }
            finally
            {
                Monitor.Exit(UserActivityDownloadManager.m_instanceList);
            }
            return foundInstance;
        }

        /// <summary>
        /// Drops idle managers (fully downloaded or not downloaded) from the cache. Active and
        /// waiting ones stay, so their runs and automatic restarts continue.
        /// </summary>
        public static void ClearManagerCache()
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);

            List<UserActivityDownloadManager> disposedManagerList = UserActivityDownloadManager.m_instanceList.Where(x => x.DownloadStatus == UserActivityDownloadStatus.FullyDownloaded || x.DownloadStatus == UserActivityDownloadStatus.NotDownloaded).ToList();
            for (int i = 0; i < disposedManagerList.Count; i++)
            {
                UserActivityDownloadManager.m_instanceList.Remove(disposedManagerList[i]);
            }
            Monitor.Exit(UserActivityDownloadManager.m_instanceList);
        }

        /// <summary>
        /// Removes one manager and the cached child managers it uses, cancelling its run first if
        /// active. The exam IDs' Value is read only for exam managers that exist, and the
        /// constructor created those only when the IDs had values.
        /// </summary>
        public static void RemoveManagerCache(int aUserID, int aLearningActivityID)
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);

            UserActivityDownloadManager managerFound = UserActivityDownloadManager.m_instanceList.Where(x => x.AssociatedUser.UserID == aUserID && x.AssociatedActivity.LearningActivityID == aLearningActivityID).FirstOrDefault();
            if (managerFound != null)
            {
                // CancelDownload takes the shared mutex while the cache lock is still held.
                if (managerFound.DownloadStatus == UserActivityDownloadStatus.CurrentlyDownloading)
                {
                    managerFound.CancelDownload();
                }

                if (managerFound.AssociatedActivityDownloadManager != null)
                {
                    ActivityDownloadManager.RemoveManagerCache(managerFound.AssociatedActivity.LearningActivityID);
                }

                if (managerFound.AssociatedUserPreExamDownloadManager != null)
                {
                    UserExamDownloadManager.RemoveManagerCache(managerFound.AssociatedUser.UserID, managerFound.AssociatedActivity.PreExamID.Value);
                }

                if (managerFound.AssociatedUserPostExamDownloadManager != null)
                {
                    UserExamDownloadManager.RemoveManagerCache(managerFound.AssociatedUser.UserID, managerFound.AssociatedActivity.PostExamID.Value);
                }

                if (managerFound.AssociatedUserAssessmentExamDownloadManager != null)
                {
                    UserExamDownloadManager.RemoveManagerCache(managerFound.AssociatedUser.UserID, managerFound.AssociatedActivity.AssessmentExamID.Value);
                }

                UserActivityDownloadManager.m_instanceList.Remove(managerFound);
            }
            Monitor.Exit(UserActivityDownloadManager.m_instanceList);
        }

        /// <summary>
        /// Resolves the platform implementation from the Unity container on first use and wires its
        /// three events to this manager. Wiring happens once, because the instance is kept in the
        /// field.
        /// </summary>
        private void EnsureManagerInstanceIsConstucted()
        {
            if (m_managerImplementationInstance == null)
            {
                m_managerImplementationInstance = UnityDependencyInjector.Container.Resolve<IPlatformUserActivityDownloadManager>();

                m_managerImplementationInstance.DownloadPartCompleted += (object sender, UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs e) =>
                {
                    // Platform completions pass the downloaded file's location, which is moved to
                    // the part's temp path before processing.
                    this.ProcessActivityComponentFinishedDownloading(e.DownloadPart, e.DownloadLocation);
                };

                m_managerImplementationInstance.DownloadPartProgressUpdated += (object sender, UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs e) =>
                {
                    // Progress arriving before the part map is rebuilt is dropped, since indexing
                    // the map earlier could miss the part's key.
                    if (m_isDownloadTaskCreationComplete)
                    {
                        // The increment goes to the speed tracker, while the running totals
                        // replace the stored values for the part.
                        ManagerDownloadSpeedTracker.IncrementBytesDownloaded(e.NewBytesWritten);
                        DownloadPartMap[e.DownloadPart].BytesDownloaded = e.DownloadedBytes;
                        DownloadPartMap[e.DownloadPart].TotalPartSizeInBytes = e.TotalPartSizeBytes;
                        this.CalculateAndUpdateProgress();
                        if (this.DownloadProgressUpdated != null)
                        {
                            UserActivityDownloadManager.DownloadProgressUpdatedEventArgs eventArgs = new UserActivityDownloadManager.DownloadProgressUpdatedEventArgs();
                            eventArgs.LearningActivityID = this.AssociatedActivity.LearningActivityID;
                            eventArgs.UserID = AssociatedUser.UserID;
                            eventArgs.DownloadProgress = DownloadProgress;
                            this.DownloadProgressUpdated(this, eventArgs);
                        }
                    }
                };

                m_managerImplementationInstance.DownloadPartFailed += (object sender, UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs e) =>
                {
                    // The platform's recommendation decides whether this failure may schedule an
                    // automatic restart.
                    HandleDownloadFailure(e.IsRestartRecommended);
                };

            }
        }

        /// <summary>
        /// Marks a part as completed and moves on to processing. Platform parts arrive with the
        /// path of the downloaded file. Managed parts arrive from the child handlers with a null
        /// path, which is read only on the data package and unmanaged branches. A part already
        /// completed is ignored, so a repeated completion event does nothing.
        /// </summary>
        private void ProcessActivityComponentFinishedDownloading(UserActivityDownloadManager.UserActivityDownloadPart aCompletedPart, string aDownloadedFileLocation)
        {
            UserActivityDownloadManager.UserActivityDownloadPartMetadata _finishedPartMetadata;
            try
            {
                // Nested acquisition: the child-completion handlers already hold the mutex on this
                // thread when they call this method.
                AcquireMutex();
                AppLogger.Debug("Process Activity Component Finished Downloading" + aCompletedPart.ToString() + "DownloadPartMap user activity for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                _finishedPartMetadata = DownloadPartMap[aCompletedPart];
                if (!_finishedPartMetadata.IsCompleted)
                {
                    // Data packages are completed here but processed later on a background task;
                    // other parts are processed straight away below.
                    if (_finishedPartMetadata.IsDataPackage)
                    {
                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " file for activity, moving zip file out of cache for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());

                        _finishedPartMetadata.IsCompleted = true;

                        //Move data package out of system cache to our file system for later processing
                        if (File.Exists(_finishedPartMetadata.TempFilePath))
                        {
                            // File.Move fails when the destination exists, so an old file at the
                            // temp path is deleted first.
                            File.Delete(_finishedPartMetadata.TempFilePath);
                        }
                        File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);

                        // Extraction runs on a background task, so the mutex is not held during
                        // the unzip. That task takes the mutex again before continuing with
                        // ProcessActivityDownloadedData. IsCompleted was set beforehand, so a
                        // second completion event cannot start a second extraction.
                        Utility.RunBackgroundTask(async () =>
                        {
                            try
                            {
                                DateTime _timeBeforeUnzipping = DateTime.Now;
                                string destinationDirectoryFullPath = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);
                                FileUtility.EnsureDirectoryExist(destinationDirectoryFullPath, true);
                                await Utility.ExtractToDirectoryAsync(_finishedPartMetadata.TempFilePath, destinationDirectoryFullPath, true);
                                AppLogger.Debug(string.Format("{0} files successfully unzipped for activity with MainSystemID {1}, \n                                process took {2} seconds", _finishedPartMetadata.PartName, AssociatedActivity.MainSystemID, (DateTime.Now - _timeBeforeUnzipping).TotalSeconds.ToString("0.00")));

                                //Deleting File after extracting
                                File.Delete(_finishedPartMetadata.TempFilePath);
                                // Set only after extraction and deletion succeed. On failure,
                                // HandleDownloadFailure runs instead and the part stays
                                // unprocessed.
                                _finishedPartMetadata.IsProcessed = true;
                                AppLogger.Debug(string.Format("Finished processing {0} file for activity with MainSystemID {1}", _finishedPartMetadata.PartName, AssociatedActivity.MainSystemID));

                                try
                                {
                                    AcquireMutex();

                                    //Continue
                                    ProcessActivityDownloadedData();
                                }
                                finally
                                {
                                    ReleaseMutex();
                                }
                            }
                            catch (Exception e)
                            {
                                AppLogger.Error(e.ToString());
                                HandleDownloadFailure(false);
                            }

                        });
                    }
                    else
                    {

                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                        if (!_finishedPartMetadata.IsManaged)
                        {
                            // The comparison ignores case, so a file already at its temp path is
                            // left in place. Otherwise the directory is created and any old file
                            // replaced before the move.
                            if (aDownloadedFileLocation.ToLower() != _finishedPartMetadata.TempFilePath.ToLower())
                            {
                                FileUtility.EnsureDirectoryExist(System.IO.Path.GetDirectoryName(_finishedPartMetadata.TempFilePath), true);
                                if (File.Exists(_finishedPartMetadata.TempFilePath))
                                {
                                    File.Delete(_finishedPartMetadata.TempFilePath);
                                }
                                File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);
                            }
                        }
                        // Set after the move, so processing below reads the file from
                        // TempFilePath.
                        _finishedPartMetadata.IsCompleted = true;

                        // Called with the mutex still held, so the shared mutex also covers
                        // applying this part's data.
                        ProcessActivityDownloadedData();
                    }
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Applies finished parts in dependency order. Managed parts only need marking, user
        /// activity data waits for the base activity, and assignment data waits for the user
        /// activity data, because it is applied to the record that step reloads. The last step
        /// completes the run once every part in the map is processed.
        /// </summary>
        private void ProcessActivityDownloadedData()
        {
            Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> partMap;
            try
            {
                AcquireMutex();
                // The return still passes through finally, so the mutex is released on this early
                // exit.
                if (!m_isDownloadTaskCreationComplete)
                {
                    // It's best to wait till all the downloading tasks have been created before processing the complete data.
                    // This will always set the overall progress to 100% when the first download finish, since the previously finished download has a value 1 and the rest has a value zero
                    return;
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();
            }
            // The rest takes no lock of its own here; both callers in this file already hold the
            // shared mutex.
            partMap = DownloadPartMap;
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData].IsProcessed)
            {
                //Mark it as processed as activity download manager will call process for itself (in activity download complete)
                partMap[UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData].IsProcessed = true;
            }
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam].IsProcessed)
            {
                // Mark it as processed as the exam download manager will call process for itself (in exam download complete)
                partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam].IsProcessed = true;
            }
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam].IsProcessed)
            {
                // Mark it as processed as the exam download manager will call process for itself (in exam download complete)
                partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam].IsProcessed = true;
            }
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam].IsProcessed)
            {
                // Mark it as processed as the exam download manager will call process for itself (in exam download complete)
                partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam].IsProcessed = true;
            }
            // Example: with the base part processed and the user activity data completed, this
            // block applies the user activity data. If the assignment data finished earlier, the
            // next block applies it within the same call, because its condition is checked after
            // this one marks the activity data processed.
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData].IsProcessed && partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData].IsProcessed)
            {
                UserActivityDownloadManager.UserActivityDownloadPartMetadata currentDownloadPartMetadata = partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData];
                try
                {
                    AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                    string completeUserActivityDataFilePath = currentDownloadPartMetadata.TempFilePath;
                    // The downloaded text is JSON, handed whole to SyncManager.
                    string readUserActivityDataJSON = File.ReadAllText(completeUserActivityDataFilePath);

                    // The shared program event map lets SyncManager translate remote program event
                    // IDs to local ones. A false result fails the run without restart.
                    bool processResult = SyncManager.ProcessUserActivityCompleteData(readUserActivityDataJSON, AssociatedUser, AssociatedActivity, m_remoteToLocalProgramEventIDMap);
                    if (!processResult)
                    {
                        AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                        HandleDownloadFailure(false);
                        return;
                    }
                    // The file is deleted only after a successful apply. A failed run leaves it at
                    // the temp path, where the next run's move replaces it.
                    File.Delete(completeUserActivityDataFilePath);
                    currentDownloadPartMetadata.IsProcessed = true;
                    // Reloaded because processing can create or change the local record, and the
                    // assignment step below uses it.
                    ManagedUserActivity = UserLearningActivity.GetFirstUserLearningActivityByUserIDAndLearningActivityID(AssociatedUser.UserID, AssociatedActivity.LearningActivityID);
                    AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                }
                catch (Exception e)
                {
                    AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID, e.ToString()));
                    HandleDownloadFailure(false);
                    return;
                }
            }
            if (partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData].IsProcessed && partMap.ContainsKey(UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData) && partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData].IsCompleted && !partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData].IsProcessed)
            {
                UserActivityDownloadManager.UserActivityDownloadPartMetadata currentDownloadPartMetadata = partMap[UserActivityDownloadManager.UserActivityDownloadPart.UserAssignmentData];
                try
                {
                    AppLogger.Debug(string.Format("Processing {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                    string completeUserAssignmentDataFilePath = currentDownloadPartMetadata.TempFilePath;
                    string readUserAssignmentDataJSON = File.ReadAllText(completeUserAssignmentDataFilePath);

                    // Applied to the just-reloaded ManagedUserActivity only.
                    bool processResult = SyncManager.ProcessUserAssignmentData(readUserAssignmentDataJSON, new List<UserLearningActivity> { ManagedUserActivity }, false);
                    if (!processResult)
                    {
                        AppLogger.Debug(string.Format("Failed to process {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                        HandleDownloadFailure(false);
                        return;
                    }
                    File.Delete(completeUserAssignmentDataFilePath);
                    currentDownloadPartMetadata.IsProcessed = true;
                    AppLogger.Debug(string.Format("Finished processing {0} for activity with MainSystemID {1}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID));
                }
                catch (Exception e)
                {
                    AppLogger.Error(string.Format("Failure in processing {0} for activity with MainSystemID {1} with error: {2}", currentDownloadPartMetadata.PartName, AssociatedActivity.MainSystemID, e.ToString()));
                    HandleDownloadFailure(false);
                    return;
                }
            }
            // allProcessed is true when any part is still unprocessed. The block below therefore
            // runs only once every part is processed and the run has not already completed, for
            // example right after the last exam manager finishes.
            bool allProcessed = partMap.Values.Where(x => x.IsProcessed == false).Any();
            if (!allProcessed && DownloadStatus != UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded)
            {
                // While the run is CurrentlyDownloading, RefreshState only reloads
                // ManagedUserActivity, which is then flagged downloaded and saved before the
                // status changes.
                RefreshState();
                ManagedUserActivity.IsDownloaded = true;
                ManagedUserActivity.Save();
                DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.FullyDownloaded;
                AppLogger.Debug("User Activity Download fully complete for activity with MainSystemID " + AssociatedActivity.MainSystemID.ToString());
                DoShowTimeLeft = false;
                if (DownloadCompleted != null)
                {
                    UserActivityDownloadManager.DownloadCompletedEventArgs eventArgs = new UserActivityDownloadManager.DownloadCompletedEventArgs();
                    eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                    DownloadCompleted(this, eventArgs);
                }

                // A local notification is shown only when the app is in the background and not in
                // event kiosk mode.
                if (Utility.CheckIsAppBackgrounded() && !AppSettings.IsEventKioskMode)
                {
                    AppNotificationManager.ShowLocalDeviceNotificationActivityDownloaded(AssociatedActivity, LanguageManager.LocalizedInstruction.LocalNotificationActivityDownloaded);
                }
            }
        }

        /// <summary>
        /// Measures this manager's own byte rate from the platform's progress increments.
        /// </summary>
        private DownloadSpeedTracker ManagerDownloadSpeedTracker;

        private void HandleDownloadSpeedUpdated(object sender, EventArgs e)
        {
            CalculateAndUpdateTimeLeft();
        }

        /// <summary>
        /// Combines this manager's estimate with the base activity manager's. Example: samples of
        /// 200 and 100 bytes per second average to 150, and 3000 bytes left give 20 seconds. Adding
        /// 10 seconds from the base manager yields 30 seconds. With no usable speed and no base
        /// estimate, the previous EstimatedTimeLeft is kept and returned.
        /// </summary>
        public TimeSpan? CalculateAndUpdateTimeLeft()
        {
            double averageSpeed = -1;

            // The speed is the mean of the short and long term samples when both exist, otherwise
            // whichever one exists.
            if (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.HasValue && ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.HasValue)
            {
                averageSpeed = (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.Value + ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.Value) / 2;
            }
            else if (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.HasValue)
            {
                averageSpeed = ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.Value;
            }
            else if (ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.HasValue)
            {
                averageSpeed = ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.Value;
            }

            double? newTimeLeft = null;
            // A zero or negative speed, including the -1 default, contributes nothing, which
            // avoids a division by zero.
            if (averageSpeed > 0)
            {
                newTimeLeft = EstimatedBytesLeft / averageSpeed;
            }
            // The base activity's own estimate is added even when this manager has no speed yet,
            // so time left can still be shown.
            if (AssociatedActivityDownloadManager.EstimatedTimeLeft != null)
            {
                if (newTimeLeft != null)
                {
                    newTimeLeft += AssociatedActivityDownloadManager.EstimatedTimeLeft.Value.TotalSeconds;
                }
                else
                {
                    newTimeLeft = AssociatedActivityDownloadManager.EstimatedTimeLeft.Value.TotalSeconds;
                }
            }
            if (newTimeLeft != null)
            {
                // The estimate and the event change only when some value was computed.
                EstimatedTimeLeft = TimeSpan.FromSeconds(newTimeLeft.Value);
                if (DownloadTimeLeftUpdated != null)
                {
                    DownloadTimeLeftUpdatedEventArgs eventArgs = new DownloadTimeLeftUpdatedEventArgs();
                    eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                    eventArgs.UserID = AssociatedUser.UserID;
                    eventArgs.DownloadTimeLeft = EstimatedTimeLeft;
                    DownloadTimeLeftUpdated(this, eventArgs);
                }
            }

            return EstimatedTimeLeft;
        }

        /// <summary>
        /// Weights the whole job. The base activity gets m_baseActivityProgressMultiplier, and the
        /// rest is divided evenly among the other parts in the map. Example with the base not
        /// downloaded and one exam: 0.95 for the base, then 0.05 / 3 ≈ 0.0167 for each of the user
        /// activity data, assignment data and exam. With the base already downloaded, its weight is
        /// 0 and each part gets 1 / 3.
        /// </summary>
        public double CalculateAndUpdateProgress()
        {
            double newProgress = 0;

            // Before the map is rebuilt for a run, this list is empty. The division below then
            // gives a non-finite value that is never used, leaving only the base activity term.
            List<UserActivityDownloadManager.UserActivityDownloadPartMetadata> activityAndExamPartList = DownloadPartMap.Where(x => x.Key != UserActivityDownloadPart.BaseActivityData).Select(x => x.Value).ToList();

            double activityDownloadProgress = m_baseActivityProgressMultiplier;
            double remainingProgress = 1 - activityDownloadProgress;
            double progressDivision = remainingProgress / activityAndExamPartList.Count;

            foreach (UserActivityDownloadManager.UserActivityDownloadPartMetadata partMetadata in activityAndExamPartList)
            {
                // Only platform-downloaded parts count by bytes; managed parts add their manager's
                // progress below.
                if (!partMetadata.IsManaged)
                {
                    if (partMetadata.TotalPartSizeInBytes > 0)
                    {
                        // Example: 500 of 2000 bytes with a part weight of 0.05 / 3 adds 0.25 ×
                        // 0.0167 ≈ 0.0042.
                        double partProgress = (double)partMetadata.BytesDownloaded / (double)partMetadata.TotalPartSizeInBytes * progressDivision;
                        newProgress += partProgress;
                    }
                }
            }

            
            // Each exam part adds its manager's DownloadProgress times the part weight, whether or
            // not the part is already marked completed in the map.
            if (DownloadPartMap.ContainsKey(UserActivityDownloadPart.UserPreExam))
            {
                newProgress += AssociatedUserPreExamDownloadManager.DownloadProgress * progressDivision;
            }
            if (DownloadPartMap.ContainsKey(UserActivityDownloadPart.UserPostExam))
            {
                newProgress += AssociatedUserPostExamDownloadManager.DownloadProgress * progressDivision;
            }
            if (DownloadPartMap.ContainsKey(UserActivityDownloadPart.UserAssessmentExam))
            {
                newProgress += AssociatedUserAssessmentExamDownloadManager.DownloadProgress * progressDivision;
            }

            // Skipped when the base activity was already downloaded at the start of the run,
            // because its weight is then 0.
            if (activityDownloadProgress > 0)
            {
                newProgress += AssociatedActivityDownloadManager.DownloadProgress * activityDownloadProgress;
            }

            DownloadProgress = newProgress;
            return newProgress;
        }

        /// <summary>
        /// Turns base activity completion into completion of the BaseActivityData part, but only
        /// during an active run whose map is built. Earlier events are ignored; a base already
        /// downloaded when the map is created starts completed anyway.
        /// </summary>
        private void HandleBaseActivityDownloadComplete(object sender, ActivityDownloadManager.DownloadCompletedEventArgs e)
        {
            try
            {
                AcquireMutex();
                if (DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading && m_isDownloadTaskCreationComplete)
                {
                    ProcessActivityComponentFinishedDownloading(UserActivityDownloadManager.UserActivityDownloadPart.BaseActivityData, null);
                }
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// On each base activity update during an active run, recomputes the combined progress and
        /// forwards it.
        /// </summary>
        private void HandleBaseActivityDownloadProgressUpdated(object sender, ActivityDownloadManager.DownloadProgressUpdatedEventArgs e)
        {
            if (DownloadStatus == UserActivityDownloadStatus.CurrentlyDownloading)
            {
                UserActivityDownloadManager.DownloadProgressUpdatedEventArgs eventArgs = new UserActivityDownloadManager.DownloadProgressUpdatedEventArgs();
                eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                eventArgs.UserID = AssociatedUser.UserID;
                eventArgs.DownloadProgress = this.CalculateAndUpdateProgress(); ;
                if (DownloadProgressUpdated != null)
                {
                    DownloadProgressUpdated(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// The recompute may itself raise DownloadTimeLeftUpdated. This handler then raises it
        /// again with the same estimate, so subscribers can see one value twice.
        /// </summary>
        private void HandleBaseActivityDownloadTimeLeftUpdated(object sender, ActivityDownloadManager.DownloadTimeLeftUpdatedEventArgs e)
        {
            if (DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading)
            {
                CalculateAndUpdateTimeLeft();
                if (EstimatedTimeLeft != null)
                {
                    if (DownloadTimeLeftUpdated != null)
                    {
                        UserActivityDownloadManager.DownloadTimeLeftUpdatedEventArgs eventArgs = new UserActivityDownloadManager.DownloadTimeLeftUpdatedEventArgs();
                        eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                        eventArgs.UserID = AssociatedUser.UserID;
                        eventArgs.DownloadTimeLeft = EstimatedTimeLeft;
                        DownloadTimeLeftUpdated(this, eventArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Only a base activity manager that ended in NotDownloaded fails this run; in any other
        /// state its failure is left to that manager.
        /// </summary>
        private void HandleBaseActivityDownloadFailed(object sender, ActivityDownloadManager.DownloadFailedEventArgs e)
        {
            if (DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading)
            {
                ActivityDownloadManager aManager = (ActivityDownloadManager)sender;
                if (aManager.DownloadStatus == ActivityDownloadManager.ActivityDownloadStatus.NotDownloaded)
                {
                    HandleDownloadFailure(false);
                }
            }
        }

        /// <summary>
        /// Same forwarding as for base activity progress, recomputing across all parts.
        /// </summary>
        private void HandleUserExamDownloadProgressUpdated(object sender, UserExamDownloadManager.DownloadProgressUpdatedEventArgs e)
        {
            if (DownloadStatus == UserActivityDownloadStatus.CurrentlyDownloading)
            {
                UserActivityDownloadManager.DownloadProgressUpdatedEventArgs eventArgs = new UserActivityDownloadManager.DownloadProgressUpdatedEventArgs();
                eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                eventArgs.UserID = AssociatedUser.UserID;
                eventArgs.DownloadProgress = this.CalculateAndUpdateProgress(); ;
                if (DownloadProgressUpdated != null)
                {
                    DownloadProgressUpdated(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// As with the base activity, only an exam manager left in NotDownloaded fails this run.
        /// </summary>
        private void HandleUserExamDownloadFailed(object sender, UserExamDownloadManager.DownloadFailedEventArgs e)
        {
            if (DownloadStatus == UserActivityDownloadStatus.CurrentlyDownloading)
            {
                UserExamDownloadManager aManager = (UserExamDownloadManager)sender;
                if (aManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.NotDownloaded)
                {
                    HandleDownloadFailure(false);
                }
            }
        }

        /// <summary>
        /// The sender identifies which exam part finished. The reference comparison works because
        /// each exam field holds the instance this manager subscribed to.
        /// </summary>
        private void HandleUserExamDownloadCompleted(object sender, UserExamDownloadManager.DownloadCompletedEventArgs e)
        {
            try
            {
                AcquireMutex();
                if (DownloadStatus == UserActivityDownloadStatus.CurrentlyDownloading && m_isDownloadTaskCreationComplete)
                {
                    if (sender == AssociatedUserPreExamDownloadManager)
                    {
                        ProcessActivityComponentFinishedDownloading(UserActivityDownloadManager.UserActivityDownloadPart.UserPreExam, null);
                    }
                    else if (sender == AssociatedUserPostExamDownloadManager)
                    {
                        ProcessActivityComponentFinishedDownloading(UserActivityDownloadManager.UserActivityDownloadPart.UserPostExam, null);
                    }
                    else if (sender == AssociatedUserAssessmentExamDownloadManager)
                    {
                        ProcessActivityComponentFinishedDownloading(UserActivityDownloadManager.UserActivityDownloadPart.UserAssessmentExam, null);
                    }
                }
            }
            finally
            {
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Cancels an active run and records it as failed. Every call in this file passes false,
        /// except the platform failure handler, which passes IsRestartRecommended. A manager
        /// already in the failed list is not re-added, and its status stays as CancelDownload set
        /// it. DownloadFailed is raised for every handled failure, with or without a restart;
        /// exceptions are only logged.
        /// </summary>
        public void HandleDownloadFailure(bool aDoAttemptToRestart = true)
        {
            try
            {
                AppLogger.Warn(string.Format("User activity download for activity with MainSystemID {0} has failed", AssociatedActivity.MainSystemID));
                try
                {
                    AcquireMutex();
                    // A second failure report for the same run, or one after cancellation, returns
                    // here; the finally block still releases the mutex.
                    if (DownloadStatus != UserActivityDownloadStatus.CurrentlyDownloading)
                    {
                        return;
                    }
                    // CancelDownload takes the mutex again on this thread and sets the status to
                    // NotDownloaded.
                    CancelDownload();
                }
                finally
                {
                    ReleaseMutex();
                }

                Monitor.Enter(m_downloadFailedManagerList);
                if (!m_downloadFailedManagerList.Contains(this))
                {
                    m_downloadFailedManagerList.Add(this);
                    // Example: restart counts 0, 1 and 2 allow WaitingToRestart. At 3 the manager
                    // stays NotDownloaded in the failed list, and RestartFailedActivityDownload
                    // skips it.
                    if (UserActivityDownloadAutoRestartAttempt <= 2 & aDoAttemptToRestart)
                    {
                        DownloadStatus = UserActivityDownloadStatus.WaitingToRestart;
                        DownloadProgress = 0;
                    }
                }
                Monitor.Exit(m_downloadFailedManagerList);
                if (this.DownloadFailed != null)
                {
                    UserActivityDownloadManager.DownloadFailedEventArgs eventArgs = new UserActivityDownloadManager.DownloadFailedEventArgs();
                    eventArgs.LearningActivityID = AssociatedActivity.LearningActivityID;
                    this.DownloadFailed(this, eventArgs);
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
            }
        }

        private CancellationTokenSource m_startDownloadCancellationSource;
        private bool m_isDownloadTaskCreationComplete;

        /// <summary>
        /// Stops an active or waiting run; an idle manager is only removed from the failed list.
        /// Otherwise the status becomes NotDownloaded and the creation token is cancelled. The
        /// platform download and any currently downloading child managers are cancelled only when
        /// the base activity is not fully downloaded.
        /// </summary>
        public void CancelDownload()
        {
            AppLogger.Warn(string.Format("Attempting to cancel user activity download with MainSystemID {0}", AssociatedActivity.MainSystemID));
            AcquireMutex();
            if (DownloadStatus != UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading && DownloadStatus != UserActivityDownloadStatus.WaitingToRestart)
            {
                // The mutex is released before the list lock is taken, so the two are not held
                // together on this path.
                ReleaseMutex();
                Monitor.Enter(m_downloadFailedManagerList);
                if (m_downloadFailedManagerList.Contains(this))
                {
                    m_downloadFailedManagerList.Remove(this);
                }
                Monitor.Exit(m_downloadFailedManagerList);
                AppLogger.Warn(string.Format("User Activity download with MainSystemID {0} is not running, skipping cancellation", AssociatedActivity.MainSystemID));
                return;
            }
            // Set first, so handlers guarded by CurrentlyDownloading stop reacting while
            // cancellation proceeds.
            DownloadStatus = UserActivityDownloadManager.UserActivityDownloadStatus.NotDownloaded;
            if (m_startDownloadCancellationSource != null)
            {
                // Stops CreateAndStartDownloadTasks at its next cancellation check if it is still
                // building the map.
                m_startDownloadCancellationSource.Cancel();
            }
            if (AssociatedActivityDownloadManager.DownloadStatus != ActivityDownloadManager.ActivityDownloadStatus.FullyDownloaded)
            {
                ManagerImplementationInstance.CancelDownload();

                if (AssociatedActivityDownloadManager != null && AssociatedActivityDownloadManager.DownloadStatus == ActivityDownloadManager.ActivityDownloadStatus.CurrentlyDownloading)
                {
                    AssociatedActivityDownloadManager.CancelDownload();
                }
                if (AssociatedUserPreExamDownloadManager != null && AssociatedUserPreExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading)
                {
                    AssociatedUserPreExamDownloadManager.CancelDownload();
                }
                if (AssociatedUserPostExamDownloadManager != null && AssociatedUserPostExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading)
                {
                    AssociatedUserPostExamDownloadManager.CancelDownload();
                }
                if (AssociatedUserAssessmentExamDownloadManager != null && AssociatedUserAssessmentExamDownloadManager.DownloadStatus == UserExamDownloadManager.UserExamDownloadStatus.CurrentlyDownloading)
                {
                    AssociatedUserAssessmentExamDownloadManager.CancelDownload();
                }
            }
            ReleaseMutex();
            AppLogger.Warn(string.Format("Successfully cancelled user activity download with MainSystemID {0}", AssociatedActivity.MainSystemID));
        }

        /// <summary>
        /// On reconnection, interrupted downloads are resumed first. Then failed ones waiting to
        /// restart are started again.
        /// </summary>
        public static void HandleConnectionStateChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                UserActivityDownloadManager.ResumePendingDownloadTask();
                UserActivityDownloadManager.RestartFailedActivityDownload();
            }
        }

        /// <summary>
        /// Runs under the cache lock for every cached manager, and ResumePendingDownloadParts
        /// ignores idle ones. An exception ends the loop for the remaining managers and is only
        /// logged.
        /// </summary>
        public static void ResumePendingDownloadTask()
        {
            Monitor.Enter(UserActivityDownloadManager.m_instanceList);
            try
            {
                for (int i = 0; i < UserActivityDownloadManager.m_instanceList.Count; i++)
                {
                    UserActivityDownloadManager currentInstance = UserActivityDownloadManager.m_instanceList[i];
                    currentInstance.ResumePendingDownloadParts();
                }
            }
            catch (Exception e)
            {
                AppLogger.Error(e.ToString());
            }
            finally
            {
                Monitor.Exit(UserActivityDownloadManager.m_instanceList);
            }
        }

        /// <summary>
        /// True when any cached manager is CurrentlyDownloading; WaitingToRestart does not count,
        /// and managers outside the cache are not seen. An exception during the scan is logged, and
        /// the value found so far is returned.
        /// </summary>
        public static bool IsCurrentlyDownloadingActivity
        {
            get
            {
                bool isCurrentlyDownloadingActivity = false;
                Monitor.Enter(UserActivityDownloadManager.m_instanceList);
                try
                {
                    if (UserActivityDownloadManager.m_instanceList != null && UserActivityDownloadManager.m_instanceList.Count > 0)
                    {
                        for (int i = 0; i < UserActivityDownloadManager.m_instanceList.Count; i++)
                        {
                            UserActivityDownloadManager currentInstance = UserActivityDownloadManager.m_instanceList[i];
                            if (currentInstance.DownloadStatus == UserActivityDownloadManager.UserActivityDownloadStatus.CurrentlyDownloading)
                            {
                                isCurrentlyDownloadingActivity = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    AppLogger.Error(e.ToString());
                }
                finally
                {
                    Monitor.Exit(UserActivityDownloadManager.m_instanceList);
                }
                return isCurrentlyDownloadingActivity;
            }
        }

        /// <summary>
        /// Raised with the combined fraction from CalculateAndUpdateProgress.
        /// </summary>
        public class DownloadProgressUpdatedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public int UserID;
            public double DownloadProgress;
        }

        /// <summary>
        /// DownloadTimeLeft is null when a run starts while the base activity manager is showing
        /// time left.
        /// </summary>
        public class DownloadTimeLeftUpdatedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public int UserID;
            public TimeSpan? DownloadTimeLeft;
        }

        public class DownloadCompletedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public int UserID;
        }

        public class DownloadFailedEventArgs : EventArgs
        {
            public int LearningActivityID;
            public int UserID;
        }
    }
}
