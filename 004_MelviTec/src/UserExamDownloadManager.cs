using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelviTec.BusinessModel;
using Plugin.Connectivity.Abstractions;
using Unity;

namespace MelviTec
{
    public class UserExamDownloadManager
    {
        // An overall static list of instances of this class
        private static List<UserExamDownloadManager> m_instanceList = new List<UserExamDownloadManager>();
        /// <summary>
        /// This counts the automatic restarts since the last user-started download.
        /// HandleDownloadFailure stops restarting once it exceeds 2.
        /// </summary>
        private int UserExamDownloadAutoRestartAttempt = 0;

        // A static list of all exam download managers that failed to download / sync 
        private static List<UserExamDownloadManager> m_downloadFailedManagerList = new List<UserExamDownloadManager>();

        // A mutex that protects exam data processing and status updating from concurrent handling
        private static Mutex m_dataProcessingMutex = new Mutex();

        private static Mutex m_examDownloadTriggerMutex = new Mutex();

        // The amount of progress that the base exam portion of this user exam download manager will take, with the remaining 5% being assigned for the user exam data portion
        // 0 means that the base exam has already been successfully downloaded, no need for further progress updates from it
        private double m_baseExamProgressMultiplier = 0;

        // The platform specific user exam download manager instance
        private IPlatformUserExamDownloadManager m_managerImplementationInstance;

        // The cancellation source for the task that creates and starts the download parts
        private CancellationTokenSource m_startDownloadCancellationSource;

        private async Task CreateAndStartDownloadTasks(CancellationToken cancellationToken)
        {
            CancellationToken _startDownloadCancellationToken = cancellationToken;



            try
            {
                // Create the temp file path for the downloaded file to be decompressed (if needed)
                string _downloadedFileToProcessFolderPath = FileUtility.GetAbsoluteFilePath(Path.Combine(AppConfig.AssetFolderRelativePath, "DownloadedFileToProcess"));


                AppLogger.Debug("Starting download task creation for exam with MainSystemID " + AssociatedExam.MainSystemID);


                // Send an event to force the UI to skip showing estimated download time remaining
                if (AssociatedExamDownloadManager.DoShowTimeLeft && DownloadTimeLeftUpdated != null)
                {
                    var e = new DownloadTimeLeftUpdatedEventArgs();

                    e.ExamID = AssociatedExam.ExamID;
                    e.UserID = AssociatedUser.UserID;

                    e.DownloadTimeLeft = null;

                    DownloadTimeLeftUpdated(this, e);
                }

                try
                {
                    AcquireMutex();

                    // Create the task for downloading the base exam data and exam record if applicable and needed
                    {
                        var _downloadPartMetadata = new UserExamDownloadPartMetadata(UserExamDownloadPart.BaseExamData);

                        _downloadPartMetadata.DownloadURL = null;
                        _downloadPartMetadata.TempFilePath = null;
                        // The base exam part is managed by the ExamDownloadManager. It has no URL
                        // or temp file and is excluded from this manager's own progress
                        // calculation.
                        _downloadPartMetadata.IsManaged = true;


                        // If base exam is already fully downloaded, mark this task as complete
                        if (AssociatedExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
                        {
                            _downloadPartMetadata.IsCompleted = true;
                            _downloadPartMetadata.IsProcessed = true;
                        }


                        AppLogger.Debug("Add" + _downloadPartMetadata.DownloadPart.ToString() + "DownloadPartMap user exam for Exam with MainSystemID " + AssociatedExam.MainSystemID);

                        DownloadPartMap.Add(_downloadPartMetadata.DownloadPart, _downloadPartMetadata);
                    }

                    // Create the task for downloading the user exam data
                    {
                        var _downloadPartMetadata = new UserExamDownloadPartMetadata(UserExamDownloadPart.UserExamData);

                        _downloadPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("GetCompleteUserExamData/{0}/{1}", AssociatedUser.MainSystemID, AssociatedExam.MainSystemID);
                        _downloadPartMetadata.TempFilePath = Path.Combine(_downloadedFileToProcessFolderPath, "UserExam_" + AssociatedExam.MainSystemID + ".txt");

                        AppLogger.Debug("Add" + _downloadPartMetadata.DownloadPart.ToString() + "DownloadPartMap user exam for Exam with MainSystemID " + AssociatedExam.MainSystemID);

                        DownloadPartMap.Add(_downloadPartMetadata.DownloadPart, _downloadPartMetadata);
                    }


                    // Stop if the download task was cancelled
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    // This flag is set under the mutex only after both parts are in the map.
                    // Progress and completion handlers check it before touching DownloadPartMap.
                    m_isDownloadTaskCreationComplete = true;
                }
                finally
                {
                    ReleaseMutex();
                }

                ManagerDownloadSpeedTracker.StartTracking();

                AppLogger.Debug("Start Download DownloadPartMap user exam for Exam with MainSystemID " + AssociatedExam.MainSystemID);

                bool _didCreateAndStartDownloadPartsSuccessfully = await ManagerImplementationInstance.StartDownload(DownloadPartMap, this);

                if (!_didCreateAndStartDownloadPartsSuccessfully)
                {
                    HandleDownloadFailure(false);
                }

                // The base exam download is started only if it is neither running nor finished.
                // That way an in-progress base download is not restarted and a finished one is not
                // repeated.
                if ((AssociatedExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading) &&
                    (AssociatedExamDownloadManager.DownloadStatus != ExamDownloadManager.ExamDownloadStatus.FullyDownloaded))
                {
                    AssociatedExamDownloadManager.DownloadExam(true, DoSkipMultimediaRecordAndData);
                }
            }
            catch (Exception _e)
            {
                // Cancelling through CancelDownload surfaces here as an exception. The status has
                // already been reset in that case, so the exception is not treated as a failure.
                if (_startDownloadCancellationToken.IsCancellationRequested)
                {
                    AppLogger.Debug("Exception caught from cancelled start download task");
                    return;
                }

                AppLogger.Error(_e.ToString());
                HandleDownloadFailure(false);
            }
        }

        // Public read only property that stores the associated user exam
        //============================================================
        public BusinessModel.UserExam ManagedUserExam { get; private set; }

        // Public read only property that stores the associated base exam
        //============================================================
        public BusinessModel.Exam AssociatedExam { get; private set; }

        // Public read only property that stores the associated user
        //============================================================
        public BusinessModel.User AssociatedUser { get; private set; }


        // Public read only property that stores the associated base exam download manger
        //============================================================
        public ExamDownloadManager AssociatedExamDownloadManager { get; private set; }

        // Private read only property for creating a platform download manager service
        //============================================================
        private IPlatformUserExamDownloadManager ManagerImplementationInstance
        {
            get
            {
                EnsureManagerInstanceIsConstucted();

                return m_managerImplementationInstance;
            }
        }

        /// <summary>
        /// This is remembered so that automatic restarts repeat the same choice about multimedia.
        /// </summary>
        private bool DoSkipMultimediaRecordAndData = false;

        // Stores the exam data download progress
        //============================================================
        public UserExamDownloadStatus DownloadStatus { get; private set; }

        // Stores the download mapping that defines which download component still needs to be downloaded and the component associated metadata info
        //============================================================
        private Dictionary<UserExamDownloadPart, UserExamDownloadPartMetadata> DownloadPartMap { get; set; }


        // Stores the estimated time left information 
        //============================================================
        public TimeSpan? EstimatedTimeLeft { get; private set; }

        // Determines whether to hide the time left and simply showing the bar        
        //============================================================
        public bool DoShowTimeLeft { get; private set; }

        // Stores the estimated byte left information 
        //============================================================
        public long EstimatedBytesLeft { get; private set; }

        // Variable that indicate if the download manager task creation has completed or not 
        //============================================================
        private bool m_isDownloadTaskCreationComplete;

        // Stores the download progress
        //============================================================
        public double DownloadProgress { get; private set; }


        // Private field that stores the download speed tracker instance
        //============================================================
        private DownloadSpeedTracker ManagerDownloadSpeedTracker;


        // Public event declaration for allowing interested entities to subscribe to download state updates
        //============================================================
        public event EventHandler<DownloadTimeLeftUpdatedEventArgs> DownloadTimeLeftUpdated;

        public event EventHandler<DownloadProgressUpdatedEventArgs> DownloadProgressUpdated;

        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;

        public event EventHandler<DownloadFailedEventArgs> DownloadFailed;


        // Acquire the mutex to guarantee thread safety
        private static void AcquireMutex()
        {
            AppLogger.Debug("Obtaining mutex lock");

            m_dataProcessingMutex.WaitOne();

            AppLogger.Debug("Obtained mutex lock");
        }

        // Release the mutex after performing thread safe operations
        private static void ReleaseMutex()
        {
            m_dataProcessingMutex.ReleaseMutex();

            AppLogger.Debug("Released mutex lock");
        }


        #region Constructor and base singleton retrieval methods

        // Public static method to retrieve the instance of the managers, lazily constructed if needed
        //============================================================
        public static UserExamDownloadManager GetUserExamDownloadManager(int aExamID, int aUserID)
        {
            Monitor.Enter(m_instanceList);

            UserExamDownloadManager _foundDownloadManagerInstance = null;

            try
            {
                // There is at most one manager per exam and user pair. If construction throws, the
                // error is logged and null is returned.
                _foundDownloadManagerInstance = m_instanceList.Where(x => x.AssociatedExam.ExamID == aExamID && x.AssociatedUser.UserID == aUserID).FirstOrDefault();


                if (_foundDownloadManagerInstance == null)
                {
                    _foundDownloadManagerInstance = new UserExamDownloadManager(aExamID, aUserID);
                    // One for an exam that is not in the database is returned but not cached.
                    if (_foundDownloadManagerInstance.AssociatedExam != null)
                    {
                        m_instanceList.Add(_foundDownloadManagerInstance);
                    }
                }
            }
            catch (Exception _e)
            {
                AppLogger.Error(_e.ToString());
            }
            finally
            {
                Monitor.Exit(m_instanceList);
            }


            return _foundDownloadManagerInstance;
        }

        // Public static method to remove the instance of the managers
        //============================================================
        public static void RemoveManagerCache(int aUserID, int aExamID)
        {
            Monitor.Enter(m_instanceList);

            var _foundDownloadManagerInstance = m_instanceList.Where(x => (x.AssociatedUser.UserID == aUserID && x.AssociatedExam.ExamID == aExamID)).FirstOrDefault();


            if (_foundDownloadManagerInstance != null)
            {
                // Cancel the download if there is any undergoing download
                if (_foundDownloadManagerInstance.DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
                {
                    _foundDownloadManagerInstance.CancelDownload();
                }

                // Delete the instance of base exam download manager if it still survives
                if (_foundDownloadManagerInstance.AssociatedExamDownloadManager != null)
                {
                    // The cached base exam manager for this exam is removed too, so a later lookup
                    // builds fresh managers.
                    ExamDownloadManager.RemoveManagerCache(aExamID);
                }

                m_instanceList.Remove(_foundDownloadManagerInstance);
            }


            Monitor.Exit(m_instanceList);
        }

        // Public static method to clear the instance of the managers, should ONLY be called when user log out is called
        //============================================================
        public static void ClearManagerCache()
        {
            Monitor.Enter(m_instanceList);

            // Only clear the managers that are fully downloaded or not downloaded, leaving those that are downloading or waiting to restart
            var _downloadManagerListToClear = m_instanceList.Where(x => x.DownloadStatus == UserExamDownloadStatus.FullyDownloaded || x.DownloadStatus == UserExamDownloadStatus.NotDownloaded).ToList();

            foreach (var _downloadManagerInstance in _downloadManagerListToClear)
            {
                m_instanceList.Remove(_downloadManagerInstance);
            }


            Monitor.Exit(m_instanceList);
        }

        // Public static method to resume all pending download task
        //============================================================
        public static void HandleConnectionStateChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // On reconnect, in-flight parts are resumed first, and then managers waiting after a
            // failure are restarted.
            if (e.IsConnected)
            {
                ResumePendingDownloadTask();
                RestartFailedExamDownload();
            }
        }

        public static void ResumePendingDownloadTask()
        {
            Monitor.Enter(m_instanceList);

            try
            {
                foreach (var _downloadManagerInstance in m_instanceList)
                {
                    // Only managers that are downloading or waiting to restart pass this call on
                    // to the platform manager.
                    _downloadManagerInstance.ResumePendingDownloadParts();
                }
            }
            catch (Exception _e)
            {
                AppLogger.Error(_e.ToString());
            }
            finally
            {
                Monitor.Exit(m_instanceList);
            }
        }

        // Public static method to return if the downloader is currently downloading an exam
        //============================================================
        public static bool IsCurrentlyDownloadingExam
        {
            get
            {
                bool _doHaveAnyDownload = false;

                Monitor.Enter(m_instanceList);

                try
                {
                    if (m_instanceList != null && m_instanceList.Count > 0)
                    {
                        foreach (var _downloadManagerInstance in m_instanceList)
                        {
                            {
                                // Managers in WaitingToRestart do not count as downloading here.
                                if (_downloadManagerInstance.DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
                                {
                                    _doHaveAnyDownload = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception _e)
                {
                    AppLogger.Error(_e.ToString());
                }
                finally
                {
                    Monitor.Exit(m_instanceList);
                }


                return _doHaveAnyDownload;
            }
        }


        // Public constructor that sets up the download manager for the given exam and user
        //============================================================
        public UserExamDownloadManager(int aExamID, int aUserID)
        {
            // Retrieve the base exam download manager and behind the scene, a hidden base exam will be loaded if it doesnt' exist
            AssociatedExamDownloadManager = ExamDownloadManager.GetExamDownloadManager(aExamID);

            // Register to get notified when another download manager is completed and failed and trigger download data handling when applicable
            AssociatedExamDownloadManager.DownloadCompleted += HandleBaseExamDownloadComplete;
            AssociatedExamDownloadManager.DownloadFailed += HandleBaseExamDownloadFailed;

            // Register to get notified when another download manager is has any download progress update
            AssociatedExamDownloadManager.DownloadProgressUpdated += HandleBaseExamDownloadProgressUpdated;

            // Register to get notified when another download manager has any time left update
            AssociatedExamDownloadManager.DownloadTimeLeftUpdated += HandleBaseExamDownloadTimeLeftUpdated;


            // Get the first already downloaded user exam associated with this user and exam
            var _foundUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(aUserID, aExamID);
            this.ManagedUserExam = _foundUserExam;


            // Store the base exam and user for further reference
            this.AssociatedExam = AssociatedExamDownloadManager.ManagedExam;
            this.AssociatedUser = User.GetUserByUserID(aUserID);

            if (this.AssociatedUser == null)
            {
                AppLogger.Error(string.Format("The user with ID {0} handled by this user exam download manager is not found in the database", aUserID));
            }


            // If there is no downloaded user exam found in the database, then this user need to download this exam
            if (_foundUserExam != null && _foundUserExam.IsDownloaded)
            {
                DownloadStatus = UserExamDownloadStatus.FullyDownloaded;
            }
            else
            {
                DownloadStatus = UserExamDownloadStatus.NotDownloaded;
            }

            // Construct an empty download progress map
            DownloadPartMap = new Dictionary<UserExamDownloadPart, UserExamDownloadPartMetadata>();

            DoShowTimeLeft = false;

            DownloadProgress = 0;

            ManagerDownloadSpeedTracker = new DownloadSpeedTracker();
            ManagerDownloadSpeedTracker.DownloadSpeedUpdated += HandleDownloadSpeedUpdated;
        }

        // Public method that refreshes the download state from the database
        //============================================================
        public void RefreshState()
        {
            this.ManagedUserExam = UserExam.GetFirstUserExamByUserIDAndExamID(this.AssociatedUser.UserID, this.AssociatedExam.ExamID);

            if ((DownloadStatus != UserExamDownloadStatus.CurrentlyDownloading) && (DownloadStatus != UserExamDownloadStatus.WaitingToRestart))
            {
                if (this.ManagedUserExam != null && this.ManagedUserExam.IsDownloaded)
                {
                    DownloadStatus = UserExamDownloadStatus.FullyDownloaded;
                }
                else
                {
                    DownloadStatus = UserExamDownloadStatus.NotDownloaded;

                    // Force refresh the base exam download manager as well
                    if (AssociatedExamDownloadManager != null)
                    {
                        AssociatedExamDownloadManager.RefreshState();
                    }
                }


                DownloadProgress = 0;

                EstimatedTimeLeft = null;
            }
        }
        #endregion

        #region Download Methods
        // Public method that resume pending downloads, usually called when connection is re-established
        //============================================================
        public void ResumePendingDownloadParts()
        {
            if (DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading || DownloadStatus == UserExamDownloadStatus.WaitingToRestart)
            {
                ManagerImplementationInstance.ResumePendingDownloadParts();
            }
        }

        // Public method that external objects can call to trigger a download for the pending parts as listed in member variable
        //============================================================
        public void DownloadUserExam(bool aDoResetRestartCount = true, bool aSkipMultimediaRecordAndData = false)
        {
            AppLogger.Debug("Starting to download user exam for exam with MainSystemID " + AssociatedExam.MainSystemID);
            Monitor.Enter(DownloadStatus);
            AcquireMutex();

            // Determine how much progress that this download will take
            if (AssociatedExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.FullyDownloaded)
            {
                m_baseExamProgressMultiplier = 0;
            }
            else
            {
                m_baseExamProgressMultiplier = 0.95;
            }


            // Reset the data if we are starting the download
            if (DownloadStatus != UserExamDownloadStatus.CurrentlyDownloading)
            {
                DownloadStatus = UserExamDownloadStatus.CurrentlyDownloading;

                m_startDownloadCancellationSource = new CancellationTokenSource();
                m_isDownloadTaskCreationComplete = false;


                // The mutex is released before the creation task starts, because
                // CreateAndStartDownloadTasks acquires it again.
                ReleaseMutex();


                // Clear the download part map
                AppLogger.Debug("Clearing DownloadPartMap user exam for Exam with MainSystemID " + AssociatedExam.MainSystemID);

                DownloadPartMap.Clear();

                DoShowTimeLeft = false;
                EstimatedBytesLeft = 0;
                EstimatedTimeLeft = null;

                DoSkipMultimediaRecordAndData = aSkipMultimediaRecordAndData;

                DownloadProgress = 0;

                // Automatic restarts pass false, so the attempt count keeps growing across
                // retries. A user-started download resets it.
                if (aDoResetRestartCount)
                {
                    UserExamDownloadAutoRestartAttempt = 0;
                }

                // Remove this download manager from the download failed list since we are already restarting it
                Monitor.Enter(m_downloadFailedManagerList);
                // A manager that is being restarted must not stay in the failed list. Otherwise a
                // later reconnect would restart it a second time.
                if (m_downloadFailedManagerList.Contains(this))
                {
                    m_downloadFailedManagerList.Remove(this);
                }
                Monitor.Exit(m_downloadFailedManagerList);


                CancellationToken _startDownloadCancellationToken = m_startDownloadCancellationSource.Token;

                // Task creation runs on the thread pool, so this method returns immediately. If
                // the token is cancelled before the task starts, the task never runs.
                var _dummyTask = Task.Run(async () =>
                {
                    // Start by creating and starting all the download tasks
                    await CreateAndStartDownloadTasks(_startDownloadCancellationToken);

                }, _startDownloadCancellationToken);
            }
            else
            {
               ReleaseMutex();
            }
        }

        // Public method that automatically restart download that failed for all registered download managers if there is any left over
        public static void RestartFailedExamDownload()
        {
            AppLogger.Debug("Attempting to check if there are any failed user exam downloads");


            var _downloadManagerToRestartList = new List<UserExamDownloadManager>();


            Monitor.Enter(m_downloadFailedManagerList);

            foreach (var _downloadManager in m_downloadFailedManagerList)
            {
                if (_downloadManager.DownloadStatus == UserExamDownloadStatus.WaitingToRestart)
                {
                    _downloadManagerToRestartList.Add(_downloadManager);
                    // The attempt counter is raised while the failed list is locked, before the
                    // restart itself happens.
                    _downloadManager.UserExamDownloadAutoRestartAttempt += 1;
                }
            }

            Monitor.Exit(m_downloadFailedManagerList);


            int _numberOfFailedDownloads = _downloadManagerToRestartList.Count;

            if (_numberOfFailedDownloads > 0)
            {
                AppLogger.Debug(string.Format("Found {0} failed user exam download, attempting to redownload them", _numberOfFailedDownloads));


                foreach (var _downloadManager in _downloadManagerToRestartList)
                {
                    AppLogger.Debug("Restarting user exam download for exam with MainSystemID " + _downloadManager.AssociatedExam.MainSystemID +
                                    ", this is restart attempt " + _downloadManager.UserExamDownloadAutoRestartAttempt);
                    // False keeps the attempt count. The earlier multimedia choice is reused so
                    // the retry downloads the same content.
                    _downloadManager.DownloadUserExam(false, _downloadManager.DoSkipMultimediaRecordAndData);
                }
            }
            else
            {
                AppLogger.Debug("No exam download needed to be restarted");
            }


            return;
        }


        // Public method that cancels all undergoing downloading task
        //============================================================
        public void CancelDownload()
        {
            AppLogger.Warn(string.Format("Attempting to cancel user exam download with MainSystemID {0}", AssociatedExam.MainSystemID));

            AcquireMutex();

            // Check if we actually have any download task at all
            if ((DownloadStatus != UserExamDownloadStatus.CurrentlyDownloading) && (DownloadStatus != UserExamDownloadStatus.WaitingToRestart))
            {
                // Not yet start downloading, cancel all scheduled work
                ReleaseMutex();

                // Do additional check if this download manager is in the failed list for auto restart, if it is, then remove it from the download failed manager list
                Monitor.Enter(m_downloadFailedManagerList);

                if (m_downloadFailedManagerList.Contains(this))
                {
                    m_downloadFailedManagerList.Remove(this);
                }

                Monitor.Exit(m_downloadFailedManagerList);


                AppLogger.Warn(string.Format("User Exam download with MainSystemID {0} is not running, skipping cancellation", AssociatedExam.MainSystemID));

                return;
            }
            
            
            // The status is set before anything is cancelled. Progress, completion and failure
            // handlers that check CurrentlyDownloading then ignore events arriving during
            // cancellation.
            DownloadStatus = UserExamDownloadStatus.NotDownloaded;


            // Cancel the parts download
            if (m_startDownloadCancellationSource != null)
            {
                m_startDownloadCancellationSource.Cancel();
            }

            ManagerImplementationInstance.CancelDownload();

            // The base exam download is only cancelled while it is actively running.
            if (AssociatedExamDownloadManager != null && AssociatedExamDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.CurrentlyDownloading)
            {
                AssociatedExamDownloadManager.CancelDownload();
            }

            ReleaseMutex();


            AppLogger.Warn(string.Format("Successfully cancelled user exam download with MainSystemID {0}", AssociatedExam.MainSystemID));
        }
        #endregion


        // Internal method that creates the platform download manager instance if not yet constructed
        //============================================================
        private void EnsureManagerInstanceIsConstucted()
        {
            if (this.m_managerImplementationInstance == null)
            {
                // The platform implementation is resolved once per manager from the Unity
                // container. Its part events are wired here exactly once.
                this.m_managerImplementationInstance = UnityDependencyInjector.Container.Resolve<IPlatformUserExamDownloadManager>();


                // Handle any download part completed event
                this.m_managerImplementationInstance.DownloadPartCompleted += ((object sender, UserExamPartDownloadCompletedEventArgs e) =>
                {
                    this.ProcessExamComponentFinishedDownloading(e.DownloadPart, e.DownloadLocation);
                });

                // Handle any download part progress updated event
                this.m_managerImplementationInstance.DownloadPartProgressUpdated += ((object sender, UserExamPartDownloadProgressUpdatedEventArgs e) =>
                {
                    // Do nothing if we haven't finished creating the download tasks yet, since we haven't decided the download part map yet
                    if (!m_isDownloadTaskCreationComplete)
                    {
                        return;
                    }


                    // Every written byte feeds the speed tracker, which raises
                    // DownloadSpeedUpdated and in turn recomputes the time left.
                    ManagerDownloadSpeedTracker.IncrementBytesDownloaded(e.NewBytesWritten);


                    // Update the DownloadPartMap to keep track of in progress task's progress
                    DownloadPartMap[e.DownloadPart].BytesDownloaded = e.DownloadedBytes;
                    DownloadPartMap[e.DownloadPart].TotalPartSizeInBytes = e.TotalPartSizeBytes;


                    // Recalculate the up to date progress
                    this.CalculateAndUpdateProgress();


                    // Send an event to the UI
                    if (DownloadProgressUpdated != null)
                    {
                        var _e = new DownloadProgressUpdatedEventArgs();

                        _e.ExamID = AssociatedExam.ExamID;
                        _e.UserID = AssociatedUser.UserID;

                        _e.DownloadProgress = this.DownloadProgress;

                        DownloadProgressUpdated(this, _e);
                    }
                });

                // Handle any download part failure event
                this.m_managerImplementationInstance.DownloadPartFailed += ((object sender, UserExamPartDownloadProgressFailedEventArgs e) =>
                {
                    HandleDownloadFailure(e.IsRestartRecommended);
                });
            }
        }


        #region Exam Data Processing methods
        // Use the given exam unzipped file path to decompress the needed component and call the subsequent processing method
        //============================================================
        private void ProcessExamComponentFinishedDownloading(UserExamDownloadPart aCompletedPart, string aDownloadedFileLocation)
        {
            UserExamDownloadPartMetadata _finishedPartMetadata = null;


            try
            {
                AcquireMutex();


                AppLogger.Debug("Process Exam Component Finished Downloading DownloadPartMap user exam for exam with MainSystemID " + AssociatedExam.MainSystemID);

                _finishedPartMetadata = DownloadPartMap[aCompletedPart];


                // A part that is already completed is skipped, so a duplicate completion event
                // does nothing.
                if (!_finishedPartMetadata.IsCompleted)
                {
                    // Process the downloaded file
                    if (_finishedPartMetadata.IsDataPackage)
                    {
                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " file for exam, moving zip file out of cache for exam with MainSystemID " + AssociatedExam.MainSystemID);

                        _finishedPartMetadata.IsCompleted = true;

                        // Move the file to the correct destination first for handling later
                        if (File.Exists(_finishedPartMetadata.TempFilePath))
                        {
                            File.Delete(_finishedPartMetadata.TempFilePath);
                        }


                        File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);


                        // The following work will be done in a separate process to allow the download task to continue
                        Utility.RunBackgroundTask(async () =>
                        {
                            try
                            {
                                // Unzip the images for this exam to the normal destination folder
                                DateTime _timeBeforeUnzipping = DateTime.Now;

                                string _unzipTargetFolder = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);


                                // Make sure the target folder exists
                                FileUtility.EnsureDirectoryExist(_unzipTargetFolder, true);

                                await Utility.ExtractToDirectoryAsync(_finishedPartMetadata.TempFilePath, _unzipTargetFolder, true, null);


                                AppLogger.Debug(string.Format("{0} files successfully unzipped for exam with MainSystemID {1}, \n                                process took {2} seconds", _finishedPartMetadata.PartName, AssociatedExam.MainSystemID, (DateTime.Now - _timeBeforeUnzipping).TotalSeconds.ToString("0.00")));


                                // Delete the file from the temp location
                                File.Delete(_finishedPartMetadata.TempFilePath);

                                // The part is marked processed only after extraction and temp file
                                // removal succeed. A failure along the way leaves it unprocessed.
                                _finishedPartMetadata.IsProcessed = true;


                                AppLogger.Debug(string.Format("Finished processing {0} file for exam with MainSystemID {1}", _finishedPartMetadata.PartName, AssociatedExam.MainSystemID));


                                // Entering critical section
                                try
                                {
                                    AcquireMutex();
                                    ProcessExamDownloadedData();
                                }
                                finally
                                {
                                    // Exiting critical section
                                    ReleaseMutex();
                                }
                            }
                            catch (Exception _e)
                            {
                                AppLogger.Error(_e.ToString());
                                HandleDownloadFailure(false);
                            }
                        });
                    }
                    // If this is not an archive, we just need to store it to the local storage location for database creation operation later
                    else
                    {
                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " for exam with MainSystemID " + AssociatedExam.MainSystemID);


                        // Managed parts have no temp path and may report a null location, so they
                        // skip the move. The comparison ignores case, so a file already at its
                        // destination is not moved onto itself.
                        if (!_finishedPartMetadata.IsManaged && aDownloadedFileLocation.ToLower() != _finishedPartMetadata.TempFilePath.ToLower())
                        {
                            FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(_finishedPartMetadata.TempFilePath), true);

                            if (File.Exists(_finishedPartMetadata.TempFilePath))
                            {
                                File.Delete(_finishedPartMetadata.TempFilePath);
                            }

                            File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);
                        }


                        _finishedPartMetadata.IsCompleted = true;


                        ProcessExamDownloadedData();
                    }
                }
            }
            catch (Exception _e)
            {
                AppLogger.Error(_e.ToString());
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();

                AppLogger.Debug("Released mutex lock");
            }
        }
                
        // Use the given processed exam data and processing it
        //============================================================
        private void ProcessExamDownloadedData()
        {
            // This method should only be entered when all download tasks have completed and all exam data files have been decompressed
            try
            {
                AcquireMutex();

                // Completion events can arrive before CreateAndStartDownloadTasks has filled the
                // part map. Processing waits until the map is complete, and the last part to
                // finish drives the final steps.
                if (!m_isDownloadTaskCreationComplete)
                {
                    return;
                }
            }
            catch (Exception _e)
            {
                AppLogger.Error(_e.ToString());
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();
            }


            // Make a local reference copy to the download part map initially because some download tasks might fail (even though very unlikely) and mark tasks as cancelled during the processing section, which is not desired
            var _downloadPartMap = DownloadPartMap;

            // Mark the base exam portion as processed after confirming it was downloaded
            if (_downloadPartMap.ContainsKey(UserExamDownloadPart.BaseExamData) && _downloadPartMap[UserExamDownloadPart.BaseExamData].IsCompleted && !_downloadPartMap[UserExamDownloadPart.BaseExamData].IsProcessed)
            {
                _downloadPartMap[UserExamDownloadPart.BaseExamData].IsProcessed = true;
            }


            // After processing all previous stuff, it's time to create the pages if pending user exam data is already available
            if (_downloadPartMap.ContainsKey(UserExamDownloadPart.BaseExamData) && _downloadPartMap[UserExamDownloadPart.BaseExamData].IsProcessed && 
                _downloadPartMap.ContainsKey(UserExamDownloadPart.UserExamData) && _downloadPartMap[UserExamDownloadPart.UserExamData].IsCompleted && !_downloadPartMap[UserExamDownloadPart.UserExamData].IsProcessed)
            {
                var _partMetadata = _downloadPartMap[UserExamDownloadPart.UserExamData];


                try
                {
                    AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _partMetadata.PartName, AssociatedExam.MainSystemID));


                    // Get the file path for the full user exam data and make a call to the SyncManager to process it
                    string _userExamFilePath = _partMetadata.TempFilePath;

                    string _userExamJsonData = File.ReadAllText(_userExamFilePath);
                    
                    // On a false result the temp file is kept and the download is failed. The data
                    // is never marked processed, so a later successful restart is the only path to
                    // completion.
                    bool _didProcessUserExamCompleteDataSuccessfully = SyncManager.ProcessUserExamCompleteData(_userExamJsonData, AssociatedUser, AssociatedExam);
                    
                    
                    if (!_didProcessUserExamCompleteDataSuccessfully)
                    {
                        AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _partMetadata.PartName, AssociatedExam.MainSystemID));

                        HandleDownloadFailure(false);
                        return;
                    }


                    // Delete the processed temp file after finishing processing it
                    File.Delete(_userExamFilePath);

                    _partMetadata.IsProcessed = true;


                    AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _partMetadata.PartName, AssociatedExam.MainSystemID));
                }
                catch (Exception _e)
                {
                    AppLogger.Error(string.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _partMetadata.PartName, AssociatedExam.MainSystemID, _e.ToString()));

                    HandleDownloadFailure(false);
                    return;
                }
            }
            

            // Complete the download once every part has been processed
            {
                var _pendingProcessPartList = from x in _downloadPartMap.Values where x.IsProcessed == false select x;

                // The FullyDownloaded check keeps completion, the database save and the
                // DownloadCompleted event from happening twice when several paths reach this
                // point.
                if (!_pendingProcessPartList.Any() && DownloadStatus != UserExamDownloadStatus.FullyDownloaded)
                {
                    // Update the user exam's downloaded status
                    {
                        // The status is still CurrentlyDownloading here, so RefreshState only
                        // reloads ManagedUserExam from the database. This picks up the record the
                        // sync step may have just written.
                        this.RefreshState();


                        this.ManagedUserExam.IsDownloaded = true;
                        this.ManagedUserExam.Save();

                        DownloadStatus = UserExamDownloadStatus.FullyDownloaded;
                    }


                    AppLogger.Debug("User Exam Download fully complete for exam with MainSystemID " + AssociatedExam.MainSystemID);

                    
                    DoShowTimeLeft = false;


                    // Send an event to notify about the completed action
                    if (DownloadCompleted != null)
                    {
                        var _e = new DownloadCompletedEventArgs();

                        _e.ExamID = AssociatedExam.ExamID;

                        DownloadCompleted(this, _e);
                    }
                }
            }

        }
        #endregion

        // Use the given results to process time left for a download part
        //============================================================
        private void HandleDownloadSpeedUpdated(System.Object sender, EventArgs e)
        {
            CalculateAndUpdateTimeLeft();
        }

        // Public method that calculate current time left that all parts will need for their download and send an update to all listeners
        //============================================================
        public TimeSpan? CalculateAndUpdateTimeLeft()
        {
            // -1 marks that no speed sample exists yet. The check below then skips the user exam
            // estimate rather than dividing by a non-positive speed.
            double _estimatedSpeedInBytesPerSec = -1;


            if (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed != null && ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                // When both samples exist, their average is used. For example, 200000 and 100000
                // bytes/s give 150000 bytes/s, so 3000000 bytes left becomes 20 seconds.
                _estimatedSpeedInBytesPerSec = (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.Value + ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.Value) / 2;
            }
            else if (ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed != null)
            {
                _estimatedSpeedInBytesPerSec = ManagerDownloadSpeedTracker.LastShortTermDownloadSpeed.Value;
            }
            else if (ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                _estimatedSpeedInBytesPerSec = ManagerDownloadSpeedTracker.LastLongTermDownloadSpeed.Value;
            }


            // Calculate the remaining number of seconds for user exam download parts
            double? _additionalExamDownloadSecondsLeft = null;
            if (_estimatedSpeedInBytesPerSec > 0)
            {
                _additionalExamDownloadSecondsLeft = EstimatedBytesLeft / _estimatedSpeedInBytesPerSec;
            }


            // Add this together with the estimated time left that the exam part need, and update the estimated time left
            if (AssociatedExamDownloadManager.EstimatedTimeLeft != null)
            {
                if (_additionalExamDownloadSecondsLeft != null)
                {
                    _additionalExamDownloadSecondsLeft += AssociatedExamDownloadManager.EstimatedTimeLeft.Value.TotalSeconds;
                }
                else
                {
                    _additionalExamDownloadSecondsLeft = AssociatedExamDownloadManager.EstimatedTimeLeft.Value.TotalSeconds;
                }
            }

            // When neither estimate is available, EstimatedTimeLeft keeps its previous value and
            // no event is raised.
            if (_additionalExamDownloadSecondsLeft != null)
            {
                EstimatedTimeLeft = TimeSpan.FromSeconds(_additionalExamDownloadSecondsLeft.Value);


                if (DownloadTimeLeftUpdated != null)
                {
                    var e = new DownloadTimeLeftUpdatedEventArgs();

                    e.ExamID = AssociatedExam.ExamID;
                    e.UserID = AssociatedUser.UserID;

                    e.DownloadTimeLeft = EstimatedTimeLeft;

                    DownloadTimeLeftUpdated(this, e);
                }
            }

            return EstimatedTimeLeft;
        }

        // Use the given results to process exam download process calculation
        //============================================================
        public double CalculateAndUpdateProgress()
        {
            double _totalCumulativeProgress = 0;

            var _downloadPartList = (from x in DownloadPartMap where x.Value.IsManaged == false select x.Value).ToList();




            // Calculate amount of progress that each single part will account for in the future completion calculation
            double _baseExamProgressMultiplier = m_baseExamProgressMultiplier;

            // The two portions always add up to 1.0, so the overall progress is a fraction of the
            // whole download.
            double _userExamProgressMultiplier = 1.0 - _baseExamProgressMultiplier;




            // Each part that this manager downloads itself gets an equal share of the user exam
            // portion. The base exam part is excluded because it is managed. With only
            // UserExamData unmanaged and the base exam still pending, that one part gets 0.05. If
            // no unmanaged part exists, the loop below never runs, so the division result is not
            // used.
            double _individualPartMaximumProgessMultiplier = _userExamProgressMultiplier / _downloadPartList.Count;
            
            
            foreach (var partMetadata in _downloadPartList)
            {
                // Avoid dividing by zero
                if (partMetadata.TotalPartSizeInBytes > 0)
                {
                    // Worked example: the base exam is pending (multiplier 0.95) and 500 of 1000
                    // user exam bytes have arrived. That gives 0.5 * 0.05 = 0.025. If the base
                    // exam reports 0.4, it adds 0.4 * 0.95 = 0.38, for a total of 0.405. The
                    // result stays within 0..1 as long as the base exam progress does.
                    double _calculatedPartProgress = (((double)partMetadata.BytesDownloaded) / ((double)partMetadata.TotalPartSizeInBytes)) * _individualPartMaximumProgessMultiplier;

                    _totalCumulativeProgress += _calculatedPartProgress;
                }
            }

            // Include the base exam progress contribution
            if (_baseExamProgressMultiplier > 0)
            {
                _totalCumulativeProgress += AssociatedExamDownloadManager.DownloadProgress * _baseExamProgressMultiplier;
            }



            // Update the overall download progress
            DownloadProgress = _totalCumulativeProgress;


            return _totalCumulativeProgress;
        }

        #region External Event Handlers
        // Use the given results to process when the base exam download manager download is complete
        //============================================================
        private void HandleBaseExamDownloadComplete(System.Object sender, ExamDownloadManager.DownloadCompletedEventArgs e)
        {
            // Treat this as a special part download complete event
            AcquireMutex();
            
            try
            {
                // Base exam completion is ignored unless this manager is downloading and its part
                // map is ready.
                if (DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
                {
                    if (m_isDownloadTaskCreationComplete)
                    {
                        // A null location is fine here because the base exam part is managed and
                        // never has its file moved.
                        ProcessExamComponentFinishedDownloading(UserExamDownloadPart.BaseExamData, null);
                    }
                }
            }
            finally
            {
                ReleaseMutex();
            }
        }

        // Use the given results to process when the base exam download manager download progress is updated
        //============================================================
        private void HandleBaseExamDownloadProgressUpdated(System.Object sender, ExamDownloadManager.DownloadProgressUpdatedEventArgs e)
        {
            // Base exam progress is only relayed while this download is running, so stale events
            // after cancel or completion are not passed on.
            if (DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
            {
                var _calculatedProgress = this.CalculateAndUpdateProgress();

                var _eventArgs = new DownloadProgressUpdatedEventArgs();

                _eventArgs.ExamID = AssociatedExam.ExamID;
                _eventArgs.UserID = AssociatedUser.UserID;

                _eventArgs.DownloadProgress = _calculatedProgress;

                if (DownloadProgressUpdated != null)
                {
                    DownloadProgressUpdated(this, _eventArgs);
                }
            }
        }

        // Use the given results to process when the base exam download manager download time left is updated
        //============================================================
        private void HandleBaseExamDownloadTimeLeftUpdated(System.Object sender, ExamDownloadManager.DownloadTimeLeftUpdatedEventArgs e)
        {
            // The time left is recomputed so the base exam estimate is combined with the user exam
            // part.
            if (DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
            {
                this.CalculateAndUpdateTimeLeft();

                if (EstimatedTimeLeft != null && DownloadTimeLeftUpdated != null)
                {
                    var _eventArgs = new DownloadTimeLeftUpdatedEventArgs();

                    _eventArgs.ExamID = AssociatedExam.ExamID;
                    _eventArgs.UserID = AssociatedUser.UserID;

                    _eventArgs.DownloadTimeLeft = EstimatedTimeLeft;

                    DownloadTimeLeftUpdated(this, _eventArgs);
                }
            }
        }

        // Use the given results and relay the failure info
        //============================================================
        private void HandleBaseExamDownloadFailed(System.Object sender, ExamDownloadManager.DownloadFailedEventArgs e)
        {
            if (DownloadStatus == UserExamDownloadStatus.CurrentlyDownloading)
            {
                var _examDownloadManager = (ExamDownloadManager)sender;

                // A base exam failure is only relayed once the base exam manager has settled in
                // NotDownloaded. Other failure reports from it do not stop this download.
                if (_examDownloadManager.DownloadStatus == ExamDownloadManager.ExamDownloadStatus.NotDownloaded)
                {
                    HandleDownloadFailure(false);
                }
            }
        }

        // Use the given results and update the components accordingly if there is download failure
        //============================================================
        private void HandleDownloadFailure(bool aDoAttemptToRestart = true)
        {
            try
            {
                AppLogger.Warn(string.Format("User exam download for exam with MainSystemID {0} has failed", AssociatedExam.MainSystemID));


                AcquireMutex();


                // Early exit if the download manager is already not in download state
                try
                {
                    AcquireMutex();

                    // A failure reported after the download has already stopped is ignored.
                    // Repeated failure events from several parts therefore cancel and enqueue the
                    // manager only once.
                    if (DownloadStatus != UserExamDownloadStatus.CurrentlyDownloading)
                    {
                        return;
                    }

                    // CancelDownload sets the status to NotDownloaded and stops both the user exam
                    // and the base exam transfers. The WaitingToRestart status, if any, is applied
                    // after this.
                    CancelDownload();
                }
                finally
                {
                    ReleaseMutex();
                }


                // Add this manager to a global list of download manager that failed to be able to record it for automatically restarting
                Monitor.Enter(m_downloadFailedManagerList);

                // The Contains check keeps each manager in the failed list at most once.
                if (!m_downloadFailedManagerList.Contains(this))
                {
                    m_downloadFailedManagerList.Add(this);

                    // Attempt to restart download if this is the first few attempts
                    if ((UserExamDownloadAutoRestartAttempt <= 2) & aDoAttemptToRestart)
                    {
                        DownloadStatus = UserExamDownloadStatus.WaitingToRestart;
                        DownloadProgress = 0;
                    }
                }

                Monitor.Exit(m_downloadFailedManagerList);


                // Listeners are told about the failure whether or not an automatic restart is
                // scheduled.
                if (DownloadFailed != null)
                {
                    var _e = new DownloadFailedEventArgs();

                    _e.ExamID = AssociatedExam.ExamID;

                    DownloadFailed(this, _e);
                }
            }
            catch (Exception _e)
            {
                AppLogger.Error(_e.ToString());
            }
            finally
            {
                ReleaseMutex();
            }
        }
        #endregion

        // Public enum that describes all potential status of exam download
        //============================================================
        public enum UserExamDownloadStatus
        {
            NotDownloaded,
            CurrentlyDownloading,
            FullyDownloaded,
            WaitingToRestart
        }


        // Public enum that describes all potential status of download parts
        //============================================================
        public enum UserExamDownloadPart
        {
            UserExamData,
            BaseExamData
        }
        public static HashSet<UserExamDownloadPart> DataTypePartSet = new HashSet<UserExamDownloadPart>();

        public class UserExamDownloadPartMetadata
        {
            // Returns the download part value
            public UserExamDownloadPart DownloadPart { get; set; }

            // Returns the temp file path if the part is a compressed file
            public string TempFilePath { get; set; }

            // Returns the URL to download the content
            public string DownloadURL { get; set; }

            // Returns whether the web service returns a archive or just data and the file doesn't need to be decompressed
            public bool IsDataPackage { get; set; }

            // Returns whether the part is a managed part (by base exam) and doesn't need manual management
            public bool IsManaged { get; set; }

            // Returns whether it is completed or not
            public bool IsCompleted { get; set; }

            // Returns whether the stuff has been processed or not
            public bool IsProcessed { get; set; }



            // Return the bytes downloaded
            public long BytesDownloaded { get; set; }

            // Return the total file size
            public long TotalPartSizeInBytes { get; set; }


            // Return the part name
            public string PartName
            {
                get
                {
                    switch (DownloadPart)
                    {
                        case UserExamDownloadPart.UserExamData:
                            return "User Exam Data";

                        case UserExamDownloadPart.BaseExamData:
                            return "Base Exam";
                    }


                    // Any new part value must be added to this switch. Otherwise reading PartName
                    // throws.
                    throw new Exception("Unhandled Exam Download Part Type");
                }
            }


            // Constructor that sets up this part metadata from a newly allocated data part
            public UserExamDownloadPartMetadata(UserExamDownloadPart newDownloadPart)
            {
                this.DownloadPart = newDownloadPart;

                // New parts default to unmanaged, with no URL and no temp path, until the caller
                // fills these in.
                IsManaged = false;
                TempFilePath = null;
                DownloadURL = null;
            }


            // Method that resets all progress data
            public void ResetProgress()
            {
                IsCompleted = false;
                IsProcessed = false;

                BytesDownloaded = 0;
                TotalPartSizeInBytes = 0;
            }
        }

        public class UserExamPartDownloadCompletedEventArgs : System.EventArgs
        {
            public UserExamPartDownloadCompletedEventArgs(UserExamDownloadPart aDownloadPart)
            {
                DownloadPart = aDownloadPart;
            }


            public UserExamDownloadPart DownloadPart { get; set; }

            public string DownloadLocation { get; set; }
        }

        public class UserExamPartDownloadProgressUpdatedEventArgs : System.EventArgs
        {
            public UserExamPartDownloadProgressUpdatedEventArgs(UserExamDownloadPart aDownloadPart)
            {
                DownloadPart = aDownloadPart;
            }


            public UserExamDownloadPart DownloadPart { get; set; }

            public long NewBytesWritten { get; set; }

            public long DownloadedBytes { get; set; }

            public long TotalPartSizeBytes { get; set; }
        }

        public class UserExamPartDownloadProgressFailedEventArgs : System.EventArgs
        {
            public UserExamPartDownloadProgressFailedEventArgs(UserExamDownloadPart aDownloadPart)
            {
                DownloadPart = aDownloadPart;
            }


            public UserExamDownloadPart DownloadPart { get; set; }

            public bool IsRestartRecommended { get; set; }

            public string DownloadLocation { get; set; }
        }




        // Public Event argument class in regards to download progress update method
        //============================================================
        public class DownloadProgressUpdatedEventArgs : EventArgs
        {
            public int ExamID;
            public int UserID;

            public double DownloadProgress;
        }


        // Public Event argument class in regards to download time left update method
        //============================================================
        public class DownloadTimeLeftUpdatedEventArgs : EventArgs
        {
            public int ExamID;
            public int UserID;

            public TimeSpan? DownloadTimeLeft;
        }


        // Public Event argument class in regards to download completion
        //============================================================
        public class DownloadCompletedEventArgs : EventArgs
        {
            public int ExamID;
            public int UserID;
        }

        // Public Event argument class in regards to download failure
        //============================================================
        public class DownloadFailedEventArgs : EventArgs
        {
            public int ExamID;
            public int UserID;
        }
    }
}
