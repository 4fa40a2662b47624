/*
 * Downloads one exam's content from the web service into local storage and tracks its status,
 * progress and time left, keeping one cached manager per exam in a static list. DownloadExam marks
 * the manager as downloading and queues CreateAndStartDownloadTasks, which gets package URLs,
 * sizes them with HEAD requests, builds DownloadPartMap and hands it to a platform downloader
 * resolved from the Unity container. That downloader's completion, progress and failure events
 * lead into ProcessExamComponentFinishedDownloading, CalculateAndUpdateProgress and
 * HandleDownloadFailure. ProcessExamDownloadedData runs after every arrival and applies each part
 * once its prerequisites are done, under one static Mutex shared by all managers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Unity;

namespace MelviTec
{
    /// <summary>
    /// Instances are normally obtained through GetExamDownloadManager so that each exam has a
    /// single manager; one built directly with the constructor is not in the static cache that
    /// ResumePendingDownloadTask, ClearManagerCache and IsCurrentlyDownloadingExam walk.
    /// </summary>
    public class ExamDownloadManager
    {
        /// <summary>
        /// Each media kind comes as a pair: a Record part, a JSON text file fetched from a web
        /// service endpoint, and a Data part, a zip package fetched from a URL the server reports.
        /// BaseExam and ExamEvaluation are single JSON parts that every run requests.
        /// </summary>
        public enum ExamDownloadPart
        {
            BaseExam,
            ExamQuestionSeriesDocumentRecord,
            ExamQuestionSeriesDocumentData,
            ExamEvaluation,
            ExamImageRecord,
            ExamImageData,
            ExamVideoRecord,
            ExamVideoData,
            ExamAudioRecord,
            ExamAudioData
        }

        /// <summary>
        /// Describes one finished part; DownloadLocation is where the platform downloader left the
        /// file, which ProcessExamComponentFinishedDownloading moves to the part's TempFilePath
        /// unless it already sits there.
        /// </summary>
        public class ExamPartDownloadCompletedEventArgs : EventArgs
        {
            public ExamPartDownloadCompletedEventArgs(ExamDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }
            public ExamDownloadPart DownloadPart { get; set; }
            public string DownloadLocation { get; set; }
        }

        /// <summary>
        /// NewBytesWritten is used as the increment since the previous report and fed to the speed
        /// tracker, while DownloadedBytes and TotalPartSizeBytes are stored as the part's running
        /// totals; passing cumulative counts in NewBytesWritten would inflate the measured speed.
        /// </summary>
        public class ExamPartDownloadProgressUpdatedEventArgs : EventArgs
        {
            public ExamPartDownloadProgressUpdatedEventArgs(ExamDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }
            public ExamDownloadPart DownloadPart { get; set; }
            public long NewBytesWritten { get; set; }
            public long DownloadedBytes { get; set; }
            public long TotalPartSizeBytes { get; set; }
        }

        /// <summary>
        /// IsRestartRecommended is passed straight to HandleDownloadFailure and decides whether the
        /// manager may move to WaitingToRestart; the failure handler here does not read
        /// DownloadLocation.
        /// </summary>
        public class ExamPartDownloadProgressFailedEventArgs : EventArgs
        {
            public ExamPartDownloadProgressFailedEventArgs(ExamDownloadPart aDownloadPart) : base()
            {
                DownloadPart = aDownloadPart;
            }
            public ExamDownloadPart DownloadPart { get; set; }
            public bool IsRestartRecommended { get; set; }
            public string DownloadLocation { get; set; }
        }

        /// <summary>
        /// Per-part state kept in DownloadPartMap for the current run. IsCompleted means the file
        /// has arrived and sits at TempFilePath; IsProcessed means its content has been applied, by
        /// extraction for a data package or by handing the JSON to SyncManager otherwise. The exam
        /// counts as finished only when every entry has IsProcessed set.
        /// </summary>
        public class ExamDownloadPartMetadata
        {
            public ExamDownloadPart DownloadPart { get; set; }
            public string TempFilePath { get; set; }
            public string DownloadURL { get; set; }
            /// <summary>
            /// True for the zip parts; it selects the extraction path on completion and places the
            /// part in the 0.8 weight group in CalculateAndUpdateProgress.
            /// </summary>
            public bool IsDataPackage { get; set; }
            /// <summary>
            /// When set, a finished non-package file is left where the downloader reported it
            /// instead of being moved to TempFilePath.
            /// </summary>
            public bool IsManaged { get; set; }
            public bool IsCompleted { get; set; }
            public bool IsProcessed { get; set; }
            /// <summary>
            /// Filled from progress events; divided by TotalPartSizeInBytes it gives the part's
            /// completed fraction.
            /// </summary>
            public long BytesDownloaded { get; set; }
            public long TotalPartSizeInBytes { get; set; }
            /// <summary>
            /// Readable label used in log messages; an enum value outside the ten declared members,
            /// such as a cast integer, throws.
            /// </summary>
            public string PartName
            {
                get
                {
                    switch (DownloadPart)
                    {
                        case ExamDownloadPart.BaseExam:
                            return "Base Exam";
                        case ExamDownloadPart.ExamQuestionSeriesDocumentRecord:
                            return "Series Document Record";
                        case ExamDownloadPart.ExamQuestionSeriesDocumentData:
                            return "Series Document Data";
                        case ExamDownloadPart.ExamEvaluation:
                            return "Exam Evaluation";
                        case ExamDownloadPart.ExamImageRecord:
                            return "Exam Image Record";
                        case ExamDownloadPart.ExamImageData:
                            return "Exam Image Data";
                        case ExamDownloadPart.ExamVideoRecord:
                            return "Exam Video Record";
                        case ExamDownloadPart.ExamVideoData:
                            return "Exam Video Data";
                        case ExamDownloadPart.ExamAudioRecord:
                            return "Exam Audio Record";
                        case ExamDownloadPart.ExamAudioData:
                            return "Exam Audio Data";
                        default:
                            throw new Exception("Unhandled Exam Download Part Type");
                    }
                }
            }

            public ExamDownloadPartMetadata(ExamDownloadPart newDownloadPart)
            {
                DownloadPart = newDownloadPart;
                TempFilePath = null;
                DownloadURL = null;
            }

            /// <summary>
            /// Clears the completion flags and byte counters but keeps DownloadURL and
            /// TempFilePath, so the same part could be fetched again into the same staging file.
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
        /// DownloadExam moves to CurrentlyDownloading; applying every part moves to
        /// FullyDownloaded; CancelDownload, which HandleDownloadFailure also calls, moves back to
        /// NotDownloaded, and a failure that allows a restart then sets WaitingToRestart, which
        /// RestartFailedExamDownload turns back into CurrentlyDownloading.
        /// </summary>
        public enum ExamDownloadStatus
        {
            NotDownloaded,
            CurrentlyDownloading,
            FullyDownloaded,
            WaitingToRestart,
        }

        /// <summary>
        /// Public payloads carry the local ExamID of ManagedExam, not the MainSystemID used for
        /// server URLs; DownloadProgress is the weighted fraction from CalculateAndUpdateProgress.
        /// </summary>
        public class DownloadProgressUpdatedEventArgs : EventArgs
        {
            public int ExamID;
            public double DownloadProgress;
        }
        public class DownloadTimeLeftUpdatedEventArgs : EventArgs
        {
            public int ExamID;
            /// <summary>
            /// Non-null whenever the event is raised, because CalculateAndUpdateTimeLeft raises it
            /// only right after assigning a value.
            /// </summary>
            public TimeSpan? DownloadTimeLeft;
        }
        public class DownloadCompletedEventArgs : EventArgs
        {
            public int ExamID;
        }
        public class DownloadFailedEventArgs : EventArgs
        {
            public int ExamID;
        }

        /// <summary>
        /// Cache of managers, at most one per exam ID; every access locks the list itself, and only
        /// managers with a non-null ManagedExam are added.
        /// </summary>
        private static List<ExamDownloadManager> m_instanceList = new List<ExamDownloadManager>();
        /// <summary>
        /// Shared by every manager, so part bookkeeping for different exams never runs at the same
        /// time. A Mutex belongs to the thread that acquired it and that thread may acquire it
        /// again, which the nested AcquireMutex calls in this class rely on.
        /// </summary>
        private static Mutex m_dataProcessingMutex = new Mutex();
        private static Mutex m_examDownloadTriggerMutex = new Mutex();

        /// <summary>
        /// Static, so once the category sync succeeds for any exam, later runs in the process skip
        /// it; until then BaseExam processing is held back in ProcessExamDownloadedData.
        /// </summary>
        private static bool m_categoryDownloadIsProcessed = false;

        /// <summary>
        /// Created lazily by EnsureManagerInstanceIsConstucted; read it through
        /// ManagerImplementationInstance so the event handlers are attached before first use.
        /// </summary>
        private IPlatformExamDownloadManager m_managerImplementationInstance = null;

        /// <summary>
        /// Counts automatic restarts: RestartFailedExamDownload increments it and
        /// HandleDownloadFailure stops offering restarts once it exceeds 2. A DownloadExam call
        /// with the default first argument sets it back to zero.
        /// </summary>
        private int ExamDownloadAutoRestartAttempt = 0;

        /// <summary>
        /// Managers whose last run failed. HandleDownloadFailure adds a manager once per run,
        /// DownloadExam removes it when a new run starts, and CancelDownload removes it when
        /// nothing is running.
        /// </summary>
        private static List<ExamDownloadManager> m_downloadFailedManagerList = new List<ExamDownloadManager>();
        /// <summary>
        /// Receives byte increments from progress events and raises DownloadSpeedUpdated, which
        /// drives CalculateAndUpdateTimeLeft.
        /// </summary>
        private DownloadSpeedTracker ExamDownloadSpeedTracker = null;

        /// <summary>
        /// Kept per manager so an automatic restart repeats the same choice of skipping the package
        /// URL queries and the multimedia parts.
        /// </summary>
        private bool DoSkipMultimediaRecordAndData = false;
        /// <summary>
        /// Set false by DownloadExam and true only after every part has been added to
        /// DownloadPartMap and no cancellation was seen; progress events and
        /// ProcessExamDownloadedData do nothing while it is false, so they never act on a
        /// half-built map.
        /// </summary>
        private bool m_isDownloadTaskCreationComplete = false;
        /// <summary>
        /// Replaced by each DownloadExam; CancelDownload cancels it to stop
        /// CreateAndStartDownloadTasks at its next ThrowIfCancellationRequested check.
        /// </summary>
        private CancellationTokenSource m_startDownloadCancellationSource = null;

        /// <summary>
        /// Blocks until the shared mutex is free. Each call must be matched by ReleaseMutex on the
        /// same thread, so no await may sit between the two; releasing from a thread that does not
        /// own it throws.
        /// </summary>
        private static void AcquireMutex()
        {
            AppLogger.Debug("Obtaining mutex lock");
            m_dataProcessingMutex.WaitOne();
            AppLogger.Debug("Obtained mutex lock");
        }
        /// <summary>
        /// Releases one level of ownership; after nested acquires on the same thread the mutex
        /// stays held until the matching number of releases.
        /// </summary>
        private static void ReleaseMutex()
        {
            m_dataProcessingMutex.ReleaseMutex();
            AppLogger.Debug("Released mutex lock");
        }

        /// <summary>
        /// Drops idle managers, fully downloaded or not downloaded, so the next
        /// GetExamDownloadManager builds a fresh one from the database. Managers that are
        /// downloading or waiting to restart stay cached so resume and restart requests still reach
        /// them.
        /// </summary>
        public static void ClearManagerCache()
        {
            lock (m_instanceList)
            {
                // ToList takes a snapshot first; removing items from m_instanceList while
                // enumerating the lazy Where query would throw.
                List<ExamDownloadManager> ListToRemove = m_instanceList.Where(x => x.DownloadStatus == ExamDownloadStatus.FullyDownloaded || x.DownloadStatus == ExamDownloadStatus.NotDownloaded).ToList();
                foreach (ExamDownloadManager item in ListToRemove)
                {
                    m_instanceList.Remove(item);
                }
            }
        }

        /// <summary>
        /// Removes the cached manager for the exam whatever its status; no cancellation is issued,
        /// so a running download continues on the removed instance.
        /// </summary>
        public static void RemoveManagerCache(int aExamID)
        {
            lock (m_instanceList)
            {
                // Only managers whose exam was found in the database are cached.
                ExamDownloadManager existingManager = m_instanceList.Where(x => x.ManagedExam.ExamID == aExamID).FirstOrDefault();

                if(existingManager != null)
                {
                    m_instanceList.Remove(existingManager);
                }
            }
        }

        /// <summary>
        /// The lookup compares the local ExamID, and the whole check-then-create runs under the
        /// list lock, so concurrent callers asking for the same exam receive the same cached
        /// instance.
        /// </summary>
        public static ExamDownloadManager GetExamDownloadManager(int aExamID)
        {
            lock(m_instanceList)
            {
                ExamDownloadManager returnValue = null;

                try
                {
                    // A manager is created and cached on first request; one for an exam that is not
                    // in the database is returned but not cached. If the lookup or constructor throws,
                    // null is returned.
                    returnValue = m_instanceList.Where(x => x.ManagedExam.ExamID == aExamID).FirstOrDefault();

                    if (returnValue == null)
                    {
                        returnValue = new ExamDownloadManager(aExamID);
                        if (returnValue.ManagedExam != null)
                        {
                            m_instanceList.Add(returnValue);
                        }
                    }
                }
                catch(Exception ex)
                {
                    AppLogger.Error(ex.ToString());
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Asks every cached manager to hand pending parts back to the platform downloader; only
        /// managers that are downloading or waiting to restart pass the request on. An exception
        /// from one manager is logged and ends the loop, so managers after it are not resumed in
        /// that call.
        /// </summary>
        public static void ResumePendingDownloadTask()
        {
            lock(m_instanceList)
            {
                try
                {
                    foreach (ExamDownloadManager manager in m_instanceList)
                    {
                        manager.ResumePendingDownloadParts();
                    }
                }
                catch(Exception ex)
                {
                    AppLogger.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// True when any cached manager is CurrentlyDownloading; WaitingToRestart does not count,
        /// and managers outside the cache are not seen.
        /// </summary>
        public static bool IsCurrentlyDownloadingExam
        {
            get
            {
                bool returnValue = false;

                lock (m_instanceList)
                {
                    try
                    {
                        if (m_instanceList != null && m_instanceList.Count > 0)
                        {
                            foreach (ExamDownloadManager downloadManager in m_instanceList)
                            {
                                if (downloadManager.DownloadStatus == ExamDownloadStatus.CurrentlyDownloading)
                                {
                                    returnValue = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        AppLogger.Error(ex.ToString());
                    }
                }

                return returnValue;
            }
        }

        /// <summary>
        /// Stays null until the speed tracker reports a positive speed during a run; DownloadExam
        /// resets it to null, as does RefreshState when no run is active.
        /// </summary>
        public TimeSpan? EstimatedTimeLeft { get; private set; }

        public bool DoShowTimeLeft { get; private set; }

        /// <summary>
        /// Sum of the HEAD Content-Length values of the package URLs, reset to zero at the start of
        /// each run; the JSON record parts are not included.
        /// </summary>
        public long EstimatedBytesLeft { get; private set; }

        /// <summary>
        /// Weighted fraction from CalculateAndUpdateProgress; set to zero when a run starts, when
        /// RefreshState runs while idle, and when a failure leads to WaitingToRestart.
        /// </summary>
        public double DownloadProgress { get; private set; }

        public ExamDownloadStatus DownloadStatus { get; private set; }

        /// <summary>
        /// These are raised from download callbacks, the category sync callback and background
        /// tasks, so a handler may run on a thread other than the one that called DownloadExam.
        /// </summary>
        public event EventHandler<DownloadTimeLeftUpdatedEventArgs> DownloadTimeLeftUpdated;
        public event EventHandler<DownloadProgressUpdatedEventArgs> DownloadProgressUpdated;
        public event EventHandler<DownloadCompletedEventArgs> DownloadCompleted;
        public event EventHandler<DownloadFailedEventArgs> DownloadFailed;

        /// <summary>
        /// Null when the exam ID was not found in the database, in which case
        /// GetExamDownloadManager does not cache the manager. MainSystemID builds server URLs and
        /// staging file names; ExamID identifies the exam in events and in the cache.
        /// </summary>
        public BusinessModel.Exam ManagedExam { get; private set; }

        /// <summary>
        /// Resolves the platform downloader and attaches its handlers on first access.
        /// </summary>
        private IPlatformExamDownloadManager ManagerImplementationInstance
        {
            get
            {
                EnsureManagerInstanceIsConstucted();

                return m_managerImplementationInstance;
            }
        }

        /// <summary>
        /// Rebuilt on each run: cleared in DownloadExam and filled in CreateAndStartDownloadTasks.
        /// A missing key means the part is not requested in this run, which the dependency checks
        /// in ProcessExamDownloadedData treat as already satisfied.
        /// </summary>
        private Dictionary<ExamDownloadPart, ExamDownloadPartMetadata> DownloadPartMap { get; set; }

        /// <summary>
        /// The initial status follows the stored IsDownloaded flag; a missing exam is only logged,
        /// leaving a NotDownloaded manager with a null ManagedExam. The speed tracker is created
        /// and subscribed here once for the life of the manager.
        /// </summary>
        public ExamDownloadManager(int aExamID)
        {
            ManagedExam = BusinessModel.Exam.GetExamByExamID(aExamID);

            if (ManagedExam == null)
            {
                AppLogger.Error(string.Format("The exam with ID {0} handled by this user exam download manager is not found in the database", aExamID));
            }

            if (ManagedExam != null && ManagedExam.IsDownloaded)
            {
                DownloadStatus = ExamDownloadStatus.FullyDownloaded;
            }
            else
            {
                DownloadStatus = ExamDownloadStatus.NotDownloaded;
            }
            DownloadPartMap = new Dictionary<ExamDownloadPart, ExamDownloadPartMetadata>();
            DoShowTimeLeft = false;
            DownloadProgress = 0;

            ExamDownloadSpeedTracker = new DownloadSpeedTracker();
            ExamDownloadSpeedTracker.DownloadSpeedUpdated += HandleDownloadSpeedUpdated;
        }

        /// <summary>
        /// Re-reads the exam by its ExamID, so ManagedExam must be non-null on entry. Status,
        /// progress and time left are recomputed only when no run is active or waiting to restart,
        /// so a refresh during a download leaves that run's state alone.
        /// </summary>
        public void RefreshState()
        {
            ManagedExam = BusinessModel.Exam.GetExamByExamID(ManagedExam.ExamID);

            if (DownloadStatus != ExamDownloadStatus.CurrentlyDownloading && DownloadStatus != ExamDownloadStatus.WaitingToRestart)
            {
                if (ManagedExam != null && ManagedExam.IsDownloaded)
                {
                    DownloadStatus = ExamDownloadStatus.FullyDownloaded;
                }
                else
                {
                    DownloadStatus = ExamDownloadStatus.NotDownloaded;
                }
                DownloadProgress = 0;
                EstimatedTimeLeft = null;
            }
        }

        /// <summary>
        /// Forwards to the platform downloader only while a run is active or waiting to restart;
        /// idle managers ignore the call.
        /// </summary>
        public void ResumePendingDownloadParts()
        {
            if (DownloadStatus == ExamDownloadStatus.CurrentlyDownloading || DownloadStatus == ExamDownloadStatus.WaitingToRestart)
            {
                ManagerImplementationInstance.ResumePendingDownloadParts();
            }
        }

        /// <summary>
        /// Starts a run unless one is already active. aDoResetRestartCount is false only for
        /// automatic restarts, which keep counting toward the restart limit;
        /// aSkipMultimediaRecordAndData limits the run to BaseExam and ExamEvaluation. The call
        /// returns once the background task is queued; the result arrives through DownloadCompleted
        /// or DownloadFailed.
        /// </summary>
        public void DownloadExam(bool aDoResetRestartCount = true, bool aSkipMultimediaRecordAndData = false)
        {
            AppLogger.Debug("Starting to download base exam data for exam with MainSystemID " + ManagedExam.MainSystemID);

            lock ((object)DownloadStatus)
            {
                // The status test and the switch to CurrentlyDownloading happen under the shared
                // mutex, so of two concurrent calls only one starts a run. Each branch releases
                // the mutex exactly once.
                AcquireMutex();

                if (DownloadStatus != ExamDownloadStatus.CurrentlyDownloading)
                {
                    DownloadStatus = ExamDownloadStatus.CurrentlyDownloading;

                    // A fresh token source per run, so cancelling an earlier run does not reach
                    // this one.
                    m_startDownloadCancellationSource = new CancellationTokenSource();
                    // Cleared before the map is emptied, so progress and completion callbacks that
                    // arrive before the new map is built are ignored.
                    m_isDownloadTaskCreationComplete = false;

                    // Released before the remaining setup; the status already reads
                    // CurrentlyDownloading, so a concurrent DownloadExam takes the other branch.
                    ReleaseMutex();

                    AppLogger.Debug("Clearing DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                    // Drops every part of the previous run along with its IsProcessed flag, so a
                    // restart downloads and applies all parts again.
                    DownloadPartMap.Clear();

                    DoShowTimeLeft = false;
                    EstimatedBytesLeft = 0;
                    EstimatedTimeLeft = null;
                    DoSkipMultimediaRecordAndData = aSkipMultimediaRecordAndData;
                    DownloadProgress = 0;

                    if (aDoResetRestartCount)
                    {
                        ExamDownloadAutoRestartAttempt = 0;
                    }

                    // A new run takes the manager off the failed list, so a failure during this
                    // run can add it again.
                    lock (m_downloadFailedManagerList)
                    {
                        if (m_downloadFailedManagerList.Contains(this))
                        {
                            m_downloadFailedManagerList.Remove(this);
                        }
                    }
                    
                    // Requested until one sync succeeds in the process. On success the flag
                    // unblocks BaseExam processing and ProcessExamDownloadedData runs again, in
                    // case the BaseExam file arrived first.
                    if(!m_categoryDownloadIsProcessed)
                    {
                        SyncManager.CategorySync.Instance.EnsureCategoryIsDownloadedAsync(() => 
                        {
                            m_categoryDownloadIsProcessed = true;

                            // Checked because the run may have been cancelled or failed while the
                            // category sync was in progress.
                            if (DownloadStatus == ExamDownloadStatus.CurrentlyDownloading)
                            {
                                ProcessExamDownloadedData();
                            }
                        }
                        ,()=> 
                        {
                            // Uses the default argument, so a failed category sync allows an
                            // automatic restart, unlike the failures detected in
                            // CreateAndStartDownloadTasks and the processing code, which pass
                            // false.
                            HandleDownloadFailure();
                        });
                    }

                    CancellationToken _startDownloadCancellationToken = m_startDownloadCancellationSource.Token;

                    // The work runs on the thread pool; if the token is cancelled before the task
                    // starts, it never runs.
                    Task.Run(async () => { await CreateAndStartDownloadTasks(_startDownloadCancellationToken); }, _startDownloadCancellationToken);
                }
                else
                {
                    // A run is already active, so nothing changes.
                    ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Background half of DownloadExam. Unless multimedia is skipped, it gets the four package
        /// URLs and their sizes; then it builds DownloadPartMap under the mutex and hands it to the
        /// platform downloader. Every failure path calls HandleDownloadFailure with restart
        /// disabled, except a cancelled token, which returns quietly because CancelDownload has
        /// already reset the status.
        /// </summary>
        private async Task CreateAndStartDownloadTasks(CancellationToken cancellationToken)
        {
            // Both URLs use the server-side MainSystemID, not the local ExamID.
            string _baseExamDownloadURL = AppConfig.BaseWebserviceURL + string.Format("GetCompleteExamQuestionData/{0}", ManagedExam.MainSystemID);
            string _examEvaluationDownloadURL = AppConfig.BaseWebserviceURL + string.Format("GetCompleteExamEvaluationData/{0}", ManagedExam.MainSystemID);

            // An empty URL means the exam has no package of that kind; the matching record and
            // data parts are then left out of the map.
            string _questionSeriesDocPackageURL = "";
            string _imagePackageURL = "";
            string _videoPackageURL = "";
            string _audioPackageURL = "";

            var _startDownloadCancellationToken = cancellationToken;

            if (!DoSkipMultimediaRecordAndData)
            {
                try
                {
                    #region Get Package URL

                    AppLogger.Debug("Starting to query server for the url of the question series document package for exam with MainSystemID " + ManagedExam.MainSystemID);
                    string resultString = await WebserviceHelper.GetQuestionSeriesDocumentPackageURLByExamID(ManagedExam.MainSystemID);
                    // The endpoint's body is a JSON string literal, so it is deserialized rather
                    // than used raw; a JSON null yields null, which the IsNullOrEmpty checks treat
                    // like an empty URL.
                    _questionSeriesDocPackageURL = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(resultString);

                    AppLogger.Debug("Starting to query server for the url of the image package for exam with MainSystemID " + ManagedExam.MainSystemID);
                    resultString = await WebserviceHelper.GetImagePackageURLByExamID(ManagedExam.MainSystemID);
                    _imagePackageURL = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(resultString);

                    AppLogger.Debug("Starting to query server for the url of the video package for exam with MainSystemID " + ManagedExam.MainSystemID);
                    resultString = await WebserviceHelper.GetVideoPackageURLByExamID(ManagedExam.MainSystemID);
                    _videoPackageURL = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(resultString);

                    AppLogger.Debug("Starting to query server for the url of the audio package for exam with MainSystemID " + ManagedExam.MainSystemID);
                    resultString = await WebserviceHelper.GetAudioPackageURLByExamID(ManagedExam.MainSystemID);
                    _audioPackageURL = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(resultString);

                    // ThrowIfCancellationRequested throws OperationCanceledException, which the
                    // TaskCanceledException clause below does not catch; it reaches the general
                    // clause, where the cancelled token turns it into a quiet return.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    #endregion


                    #region  Get Estimated File Size From Package URL

                    // Each HEAD request only adds to EstimatedBytesLeft for the time-left
                    // estimate, but no response at all fails the whole run. Example: packages of
                    // 30,000,000 and 20,000,000 bytes leave EstimatedBytesLeft at 50,000,000.
                    if (!String.IsNullOrEmpty(_questionSeriesDocPackageURL))
                    {
                        AppLogger.Debug("Starting to query file size of question series document package url for exam with MainSystemID " + ManagedExam.MainSystemID);

                        var _response = await Utility.GetURLHeadResponse(_questionSeriesDocPackageURL);

                        if (_response != null)
                        {
                            EstimatedBytesLeft += _response.ContentLength;
                        }
                        else
                        {
                            HandleDownloadFailure(false);
                            return;
                        }
                    }

                    // Checked between requests so a cancel during a slow HEAD request stops the
                    // sequence before the next one.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    if (!String.IsNullOrEmpty(_imagePackageURL))
                    {
                        AppLogger.Debug("Starting to query file size of image package url for exam with MainSystemID " + ManagedExam.MainSystemID);

                        var _response = await Utility.GetURLHeadResponse(_imagePackageURL);

                        if (_response != null)
                        {
                            EstimatedBytesLeft += _response.ContentLength;
                        }
                        else
                        {
                            HandleDownloadFailure(false);
                            return;
                        }
                    }

                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    if (!String.IsNullOrEmpty(_videoPackageURL))
                    {
                        AppLogger.Debug("Starting to query file size of video package url for exam with MainSystemID " + ManagedExam.MainSystemID);

                        var _response = await Utility.GetURLHeadResponse(_videoPackageURL);

                        if (_response != null)
                        {
                            EstimatedBytesLeft += _response.ContentLength;
                        }
                        else
                        {
                            HandleDownloadFailure(false);
                            return;
                        }
                    }

                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    if (!String.IsNullOrEmpty(_audioPackageURL))
                    {
                        AppLogger.Debug("Starting to query file size of audio package url for exam with MainSystemID " + ManagedExam.MainSystemID);

                        var _response = await Utility.GetURLHeadResponse(_audioPackageURL);

                        if (_response != null)
                        {
                            EstimatedBytesLeft += _response.ContentLength;
                        }
                        else
                        {
                            HandleDownloadFailure(false);
                            return;
                        }
                    }
                    #endregion
                }
                catch(HttpClientExtension.HttpStatusCodeException ex)
                {
                    // Server or network errors from any URL query or HEAD request end the run
                    // without an automatic restart.
                    AppLogger.Warn(ex.ToString());
                    HandleDownloadFailure(false);
                    return;
                }
                catch(HttpRequestException ex)
                {
                    AppLogger.Warn(ex.ToString());
                    HandleDownloadFailure(false);
                    return;
                }
                catch(TaskCanceledException ex)
                {
                    // HttpClient reports its own timeouts as TaskCanceledException; one whose
                    // token is cancelled is logged at Info and any other as a warning, and both
                    // fail the run.
                    if (ex.CancellationToken.IsCancellationRequested)
                    {
                        AppLogger.Info("HttpClient TaskAutoCanceled/Timeout: " + ex.ToString());
                    }
                    else
                    {
                        AppLogger.Warn(ex.ToString());
                    }
                    
                    HandleDownloadFailure(false);
                    return;
                }
                catch (Exception ex)
                {
                    // Any other exception fails the run unless this run's token was cancelled, in
                    // which case CancelDownload has already reset the status and nothing more is
                    // done.
                    if (!_startDownloadCancellationToken.IsCancellationRequested)
                    {
                        AppLogger.Error(ex.ToString());
                        HandleDownloadFailure(false);
                        return;
                    }
                    else
                    {
                        AppLogger.Debug("Exception caught from cancelled start download task");
                        return;
                    }
                }
            }

            try
            {
                #region Create download parts

                try
                {
                    // Held for the whole map build so completion handlers and
                    // ProcessExamDownloadedData, which take the same mutex, cannot act on a partly
                    // filled map. Nothing inside awaits, so the finally releases on the acquiring
                    // thread.
                    AcquireMutex();
                    // Rechecked under the mutex so a CancelDownload issued after the HEAD requests
                    // stops the build before any part is added.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();

                    // All exams share this staging folder; the MainSystemID in each file name
                    // keeps their files apart.
                    string _stagingFolderPath = FileUtility.GetAbsoluteFilePath(System.IO.Path.Combine(AppConfig.AssetFolderRelativePath, "DownloadedFileToProcess"));
                    ExamDownloadPartMetadata _newDownloadPartMetadata;

                    AppLogger.Debug("Starting download part metadata creation for exam with MainSystemID " + ManagedExam.MainSystemID);

                    // BaseExam and ExamEvaluation are requested in every run, even when multimedia
                    // is skipped. Dictionary.Add throws on a duplicate key, which relies on
                    // DownloadExam having cleared DownloadPartMap before queuing this task.
                    _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.BaseExam);
                    _newDownloadPartMetadata.DownloadURL = _baseExamDownloadURL;
                    _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "BaseExam_" + ManagedExam.MainSystemID + ".txt");
                    AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                    DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                    _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamEvaluation);
                    _newDownloadPartMetadata.DownloadURL = _examEvaluationDownloadURL;
                    _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "ExamEvaluation_" + ManagedExam.MainSystemID + ".txt");
                    AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                    DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                    if (!DoSkipMultimediaRecordAndData)
                    {
                        // Each package brings two parts: the JSON record list from the web
                        // service, saved as .txt, and the zip from the reported URL, saved as .zip
                        // and flagged as a data package. Example: an exam with only an image
                        // package gets four entries, BaseExam, ExamEvaluation, ExamImageRecord and
                        // ExamImageData.
                        if (!String.IsNullOrEmpty(_questionSeriesDocPackageURL))
                        {
                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamQuestionSeriesDocumentRecord);
                            // The record list comes from a web service endpoint keyed by
                            // MainSystemID, separate from the package URL the server returned.
                            _newDownloadPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("QuestionSeriesDocumentsByExamID/{0}", ManagedExam.MainSystemID);
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "RemoteQuestionSeriesDocRecord_" + ManagedExam.MainSystemID + ".txt");
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamQuestionSeriesDocumentData);
                            _newDownloadPartMetadata.DownloadURL = _questionSeriesDocPackageURL;
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "RemoteQuestionSeriesDocPackage_" + ManagedExam.MainSystemID + ".zip");
                            _newDownloadPartMetadata.IsDataPackage = true;
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);
                        }

                        if (!String.IsNullOrEmpty(_imagePackageURL))
                        {
                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamImageRecord);
                            _newDownloadPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("ImagesByExamID/{0}", ManagedExam.MainSystemID);
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "RemoteImageRecord_" + ManagedExam.MainSystemID + ".txt");
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamImageData);
                            _newDownloadPartMetadata.DownloadURL = _imagePackageURL;
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "ImagePackage_" + ManagedExam.MainSystemID + ".zip");
                            _newDownloadPartMetadata.IsDataPackage = true;
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);
                        }

                        if (!String.IsNullOrEmpty(_videoPackageURL))
                        {
                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamVideoRecord);
                            _newDownloadPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("VideosByExamID/{0}", ManagedExam.MainSystemID);
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "RemoteVideoRecord_" + ManagedExam.MainSystemID + ".txt");
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamVideoData);
                            _newDownloadPartMetadata.DownloadURL = _videoPackageURL;
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "VideoPackage_" + ManagedExam.MainSystemID + ".zip");
                            _newDownloadPartMetadata.IsDataPackage = true;
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);
                        }

                        if (!String.IsNullOrEmpty(_audioPackageURL))
                        {
                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamAudioRecord);
                            _newDownloadPartMetadata.DownloadURL = AppConfig.BaseWebserviceURL + string.Format("AudiosByExamID/{0}", ManagedExam.MainSystemID);
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "RemoteAudioRecord_" + ManagedExam.MainSystemID + ".txt");
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);

                            _newDownloadPartMetadata = new ExamDownloadPartMetadata(ExamDownloadPart.ExamAudioData);
                            _newDownloadPartMetadata.DownloadURL = _audioPackageURL;
                            _newDownloadPartMetadata.TempFilePath = Path.Combine(_stagingFolderPath, "AudioPackage_" + ManagedExam.MainSystemID + ".zip");
                            _newDownloadPartMetadata.IsDataPackage = true;
                            AppLogger.Debug("Add" + _newDownloadPartMetadata.DownloadPart + "DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);
                            DownloadPartMap.Add(_newDownloadPartMetadata.DownloadPart, _newDownloadPartMetadata);
                        }
                    }
                    // A last cancellation check before the flag is set, so a run cancelled during
                    // the build never lets progress or processing act on its map.
                    _startDownloadCancellationToken.ThrowIfCancellationRequested();
                    m_isDownloadTaskCreationComplete = true;
                }
                finally
                {
                    // Runs even when a cancellation check or Add throws, before the outer catch
                    // decides whether that counts as a failure.
                    ReleaseMutex();
                }
                #endregion
                #region Running Download Parts

                // Speed tracking starts once the map exists; byte increments only reach the
                // tracker through progress events accepted after the creation flag is set.
                ExamDownloadSpeedTracker.StartTracking();

                AppLogger.Debug("Start Download DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);

                // The platform downloader receives the map and this manager; a false result means
                // it could not start the downloads, which fails the run without a restart.
                bool _downloadCreateTaskResult = await ManagerImplementationInstance.StartDownload(DownloadPartMap, this);

                if (!_downloadCreateTaskResult)
                {
                    HandleDownloadFailure(false);
                    return;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Exceptions from the map build or StartDownload are handled like those of the URL
                // phase: a failure, unless the run was cancelled.
                if (!_startDownloadCancellationToken.IsCancellationRequested)
                {
                    AppLogger.Error(ex.ToString());
                    HandleDownloadFailure(false);
                    return;
                }
                else
                {
                    AppLogger.Debug("Exception caught from cancelled start download task");
                    return;
                }
            }
        }

        /// <summary>
        /// Restarts every failed manager that is waiting to restart. The list is copied under its
        /// lock first because DownloadExam removes the manager from that same list, which would
        /// break an enumeration in progress. Managers that failed with restart disallowed stay on
        /// the list with a NotDownloaded status and are skipped.
        /// </summary>
        public static void RestartFailedExamDownload()
        {
            AppLogger.Debug("Attempting to check if there are any failed exam downloads");

            // Get a copy of list of the failed download, then clear the cache
            List<ExamDownloadManager> _downloadFailedManagerListCopy = new List<ExamDownloadManager>();

            lock (m_downloadFailedManagerList)
            {
                foreach (var failedManager in m_downloadFailedManagerList)
                {
                    if (failedManager.DownloadStatus == ExamDownloadStatus.WaitingToRestart)
                    {
                        _downloadFailedManagerListCopy.Add(failedManager);
                        // Incremented before the restart. With the limit in HandleDownloadFailure,
                        // counts 0, 1 and 2 allow WaitingToRestart and count 3 does not, so a run
                        // that keeps failing is restarted automatically at most three times until
                        // a manual DownloadExam resets the count.
                        failedManager.ExamDownloadAutoRestartAttempt++;
                    }

                }
            }

            int _restartAttemptCount = _downloadFailedManagerListCopy.Count;

            if (_restartAttemptCount > 0)
            {
                AppLogger.Debug(String.Format("Found {0} failed exam download, attempting to redownload them", _restartAttemptCount));
                // DownloadExam runs outside the failed-list lock; it takes that lock itself to
                // remove the manager.
                foreach (var failedManager in _downloadFailedManagerListCopy)
                {
                    AppLogger.Debug("Restarting exam download for exam with MainSystemID " + failedManager.ManagedExam.MainSystemID + ", this is restart attempt " + failedManager.ExamDownloadAutoRestartAttempt);
                    // Passing false keeps the attempt count, and the skip choice of the failed run
                    // is reused.
                    failedManager.DownloadExam(false, failedManager.DoSkipMultimediaRecordAndData);
                }
            }
            else
            {
                AppLogger.Debug("No exam download needed to be restarted");
            }
        }

        /// <summary>
        /// Stops an active or pending run: with the shared mutex held, the status becomes
        /// NotDownloaded, the start task's token is cancelled and the platform downloader is told
        /// to cancel. For an idle manager it only removes it from the failed list, so
        /// RestartFailedExamDownload no longer sees it.
        /// </summary>
        public void CancelDownload()
        {
            AppLogger.Warn(String.Format("Attempting to cancel exam download with MainSystemID {0}", ManagedExam.MainSystemID));
            AcquireMutex();

            if (DownloadStatus != ExamDownloadStatus.CurrentlyDownloading && DownloadStatus != ExamDownloadStatus.WaitingToRestart)
            {
                ReleaseMutex();

                lock (m_downloadFailedManagerList)
                {
                    if (m_downloadFailedManagerList.Contains(this))
                    {
                        m_downloadFailedManagerList.Remove(this);
                    }
                }

                AppLogger.Warn(String.Format("Exam download with MainSystemID {0} is not running, skipping cancellation", ManagedExam.MainSystemID));

                return;
            }

            // Set before cancelling so callbacks that check for CurrentlyDownloading, such as
            // HandleDownloadFailure and the category callback, treat the run as over.
            DownloadStatus = ExamDownloadStatus.NotDownloaded;

            if (m_startDownloadCancellationSource != null)
            {
                // Cancels only the start task's token; downloads already handed to the platform
                // downloader are stopped by the call that follows.
                m_startDownloadCancellationSource.Cancel();
            }

            // Constructs the platform downloader and attaches its handlers if that has not
            // happened yet.
            ManagerImplementationInstance.CancelDownload();

            ReleaseMutex();

            AppLogger.Warn(String.Format("Successfully cancelled exam download with MainSystemID {0}", ManagedExam.MainSystemID));

        }

        /// <summary>
        /// Resolves the platform downloader from the Unity container and attaches its three
        /// handlers once per manager. The instance and handlers are reused by later runs, so events
        /// always act on whichever DownloadPartMap and flags are current.
        /// </summary>
        private void EnsureManagerInstanceIsConstucted()
        {
            if (m_managerImplementationInstance == null)
            {
                // Resolve returns whatever implementation is registered for the interface in the
                // container.
                m_managerImplementationInstance = UnityDependencyInjector.Container.Resolve<IPlatformExamDownloadManager>();

                m_managerImplementationInstance.DownloadPartCompleted += (sender, e) =>
                {
                    // Completion goes straight to ProcessExamComponentFinishedDownloading without
                    // the creation-flag check that progress events use.
                    ProcessExamComponentFinishedDownloading(e.DownloadPart, e.DownloadLocation);
                };
                m_managerImplementationInstance.DownloadPartProgressUpdated += (sender, e) =>
                {
                    // Progress arriving before the map is ready is dropped. The reported part must
                    // be a key in DownloadPartMap, since the indexer throws KeyNotFoundException
                    // for a missing one.
                    if (m_isDownloadTaskCreationComplete)
                    {
                        // NewBytesWritten is the increment that drives the speed estimate; the
                        // per-part totals below drive the progress fraction.
                        ExamDownloadSpeedTracker.IncrementBytesDownloaded(e.NewBytesWritten);
                        
                        DownloadPartMap[e.DownloadPart].BytesDownloaded = e.DownloadedBytes;
                        DownloadPartMap[e.DownloadPart].TotalPartSizeInBytes = e.TotalPartSizeBytes;

                        CalculateAndUpdateProgress();

                        if (DownloadProgressUpdated != null)
                        {
                            DownloadProgressUpdatedEventArgs _eventArgs = new DownloadProgressUpdatedEventArgs();
                            _eventArgs.ExamID = ManagedExam.ExamID;
                            _eventArgs.DownloadProgress = DownloadProgress;
                            DownloadProgressUpdated(this, _eventArgs);
                        }
                    }
                };
                // Whether this failure may lead to an automatic restart is decided by the platform
                // downloader through IsRestartRecommended.
                m_managerImplementationInstance.DownloadPartFailed += (sender, e) =>
                {
                    HandleDownloadFailure(e.IsRestartRecommended);
                };
            }
        }


        /// <summary>
        /// Handles one finished part under the shared mutex. A part already marked completed is
        /// ignored, so a repeated completion event does nothing. Zip packages are moved to their
        /// staging path and extracted in a background task; JSON parts are moved into place and
        /// processed at once. Any exception fails the run without a restart.
        /// </summary>
        private void ProcessExamComponentFinishedDownloading(ExamDownloadPart aCompletedPart, string aDownloadedFileLocation)
        {
            try
            {
                AcquireMutex();

                AppLogger.Debug("Process Exam Component Finished Downloading " + aCompletedPart + " DownloadPartMap for Exam with MainSystemID " + ManagedExam.MainSystemID);

                // Throws KeyNotFoundException for a part that is not in the current map, which the
                // catch below turns into a failed run.
                ExamDownloadPartMetadata _finishedPartMetadata = DownloadPartMap[aCompletedPart];

                if (!_finishedPartMetadata.IsCompleted)
                {
                    if (_finishedPartMetadata.IsDataPackage)
                    {
                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " file for exam, moving zip file out of cache for exam with MainSystemID " + ManagedExam.MainSystemID);
                        // Marked completed before extraction starts, so a second completion event
                        // during extraction is ignored, while the exam is not finished until
                        // extraction sets IsProcessed.
                        _finishedPartMetadata.IsCompleted = true;

                        // File.Move throws when the destination exists, so a leftover file from an
                        // earlier run is deleted first.
                        if (File.Exists(_finishedPartMetadata.TempFilePath))
                        {
                            File.Delete(_finishedPartMetadata.TempFilePath);
                        }
                        File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);

                        #region Extract the zip file
                        // Passed to Utility.RunBackgroundTask; the lambda takes the mutex itself
                        // around ProcessExamDownloadedData after extraction instead of relying on
                        // the hold of this handler.
                        Utility.RunBackgroundTask(async () =>
                        {
                            try
                            {
                                // Used only to log how long extraction took.
                                DateTime _timeBeforeUnzipping = DateTime.Now;

                                // Packages are extracted straight into the asset folder, not into
                                // a per-exam folder.
                                string _extractToPath = FileUtility.GetAbsoluteFilePath(AppConfig.AssetFolderRelativePath);
                                FileUtility.EnsureDirectoryExist(_extractToPath, true);

                                await Utility.ExtractToDirectoryAsync(_finishedPartMetadata.TempFilePath, _extractToPath, true);

                                AppLogger.Debug(string.Format("{0} files successfully unzipped for exam with MainSystemID {1}, \n                                process took {2} seconds", _finishedPartMetadata.PartName, ManagedExam.MainSystemID, (DateTime.Now - _timeBeforeUnzipping).TotalSeconds.ToString("0.00")));

                                // The zip is deleted only after a successful extraction; on
                                // failure it stays in staging and the run fails.
                                File.Delete(_finishedPartMetadata.TempFilePath);
                                // Setting this unblocks BaseExam when this is the image package,
                                // and the matching record part in every case.
                                _finishedPartMetadata.IsProcessed = true;

                                AppLogger.Debug(string.Format("Finished processing {0} file for exam with MainSystemID {1}", _finishedPartMetadata.PartName, ManagedExam.MainSystemID));

                                // Acquired inside the lambda, since it may run on a different
                                // thread after the completion handler has released its own hold.
                                try
                                {
                                    AcquireMutex();

                                    ProcessExamDownloadedData();
                                }
                                finally
                                {
                                    ReleaseMutex();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors inside the lambda are handled here and fail the run
                                // without a restart.
                                AppLogger.Error(ex.ToString());
                                HandleDownloadFailure(false);
                            }
                        });
                        #endregion
                    }
                    else
                    {
                        AppLogger.Debug("Finished downloading " + _finishedPartMetadata.PartName + " for exam with MainSystemID " + ManagedExam.MainSystemID);
                        // A part flagged IsManaged, or one already at its TempFilePath compared
                        // without regard to case, is left in place; otherwise the staging folder
                        // is created if needed and any old file is replaced.
                        if (!_finishedPartMetadata.IsManaged && aDownloadedFileLocation.ToLower() != _finishedPartMetadata.TempFilePath.ToLower())
                        {
                            FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(_finishedPartMetadata.TempFilePath), true);
                            if (File.Exists(_finishedPartMetadata.TempFilePath))
                            {
                                File.Delete(_finishedPartMetadata.TempFilePath);
                            }
                            File.Move(aDownloadedFileLocation, _finishedPartMetadata.TempFilePath);
                        }
                        // Marked completed only after the file is in place, so
                        // ProcessExamDownloadedData reads it from TempFilePath. That call happens
                        // while this thread already holds the mutex; its own acquire succeeds
                        // because the owning thread may acquire again.
                        _finishedPartMetadata.IsCompleted = true;

                        ProcessExamDownloadedData();
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                AppLogger.Error(ex.ToString());
                HandleDownloadFailure(false);
                return;
            }
            finally
            {
                // Runs on every path, including the early return and the catch, matching the
                // acquire at the top of the try.
                ReleaseMutex();
            }
        }

        /// <summary>
        /// Applies whichever parts are ready, each at most once, and can be called any number of
        /// times: each completion, each finished extraction and the category callback call it.
        /// Order: BaseExam after the category sync and the image package; ExamEvaluation on its
        /// own; each record part after BaseExam and its own package. When nothing is left
        /// unprocessed, the exam is saved as downloaded and DownloadCompleted is raised.
        /// </summary>
        private void ProcessExamDownloadedData()
        {
            try
            {
                // The mutex guards only the creation flag check; the work below runs without it
                // unless the caller already holds it. Returning inside the try still runs the
                // finally, so the mutex is released.
                AcquireMutex();

                // A call made before the current map was built finds the flag false and processes
                // nothing.
                if (!m_isDownloadTaskCreationComplete)
                {
                    return;
                }
            }
            catch(Exception ex)
            {
                AppLogger.Error(ex.ToString());
                HandleDownloadFailure(false);
            }
            finally
            {
                ReleaseMutex();
            }

            // The same dictionary object as DownloadPartMap, not a copy, so IsProcessed flags set
            // below persist for later calls.
            Dictionary<ExamDownloadPart, ExamDownloadPartMetadata> downloadPartMapCopy = DownloadPartMap;

            // BaseExam waits for the category sync and, when the exam has an image package, for
            // its extraction. Example: if the BaseExam JSON arrives before the image zip is
            // extracted, this pass skips it; the pass triggered by the finished extraction then
            // applies BaseExam and, further down, ExamImageRecord.
            if (m_categoryDownloadIsProcessed && downloadPartMapCopy.ContainsKey(ExamDownloadPart.BaseExam))
            {
                if (downloadPartMapCopy[ExamDownloadPart.BaseExam].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.BaseExam].IsProcessed)
                {
                    if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamImageData) || downloadPartMapCopy[ExamDownloadPart.ExamImageData].IsProcessed)
                    {
                        ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.BaseExam];
                        try
                        {
                            AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                            #region process downloaded file
                            string _jsonFilePath = _targetMetadata.TempFilePath;
                            // The whole JSON file is read into memory and handed to SyncManager;
                            // the file is deleted and the part marked processed only when that
                            // returns true, so a false result or an exception fails the run with
                            // the part still unprocessed.
                            string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                            bool _processSuccess = SyncManager.ProcessDownloadedExamBaseData(_jsonFileContent, ManagedExam);

                            if (!_processSuccess)
                            {
                                AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                HandleDownloadFailure(false);
                                return;
                            }

                            // Deleting comes before setting IsProcessed, so if the delete throws
                            // the part stays unprocessed and the catch fails the run.
                            File.Delete(_jsonFilePath);
                            _targetMetadata.IsProcessed = true;
                            AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                            HandleDownloadFailure(false);
                            return;
                        }
                    }
                }
            }

            // ExamEvaluation has no prerequisite and can be applied before BaseExam.
            if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamEvaluation))
            {
                if (downloadPartMapCopy[ExamDownloadPart.ExamEvaluation].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.ExamEvaluation].IsProcessed)
                {
                    ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.ExamEvaluation];
                    try
                    {
                        AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                        #region process downloaded file
                        string _jsonFilePath = _targetMetadata.TempFilePath;
                        string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                        bool _processSuccess = SyncManager.ProcessCompleteEvaluationData(_jsonFileContent, ManagedExam);

                        if (!_processSuccess)
                        {
                            AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                            HandleDownloadFailure(false);
                            return;
                        }

                        File.Delete(_jsonFilePath);
                        _targetMetadata.IsProcessed = true;
                        AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                        HandleDownloadFailure(false);
                        return;
                    }
                }
            }

            // Record parts for series documents, images, video and audio follow one rule: BaseExam
            // must be processed and, if the run has the matching data package, that package must
            // be extracted before the record JSON is applied.
            if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.BaseExam) && downloadPartMapCopy[ExamDownloadPart.BaseExam].IsProcessed)
            {
                if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamQuestionSeriesDocumentData) || downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentData].IsProcessed)
                {
                    if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamQuestionSeriesDocumentRecord))
                    {
                        if (downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentRecord].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentRecord].IsProcessed)
                        {
                            // With no series document package in the map the record is marked
                            // processed without reading its file; otherwise it is applied once the
                            // package is extracted.
                            if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamQuestionSeriesDocumentData))
                            {
                                downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentRecord].IsProcessed = true;
                            }
                            else if (downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentData].IsProcessed)
                            {
                                ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.ExamQuestionSeriesDocumentRecord];
                                try
                                {
                                    AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                                    #region process downloaded file
                                    
                                    string _jsonFilePath = _targetMetadata.TempFilePath;
                                    string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                                    // The series document records go to SyncManager only after the
                                    // package files are extracted into the asset folder.
                                    bool _processSuccess = SyncManager.ProcessExamSeriesDocumentRecordData(_jsonFileContent, ManagedExam);

                                    if (!_processSuccess)
                                    {
                                        AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                        HandleDownloadFailure(false);
                                        return;
                                    }

                                    File.Delete(_jsonFilePath);
                                    _targetMetadata.IsProcessed = true;
                                    AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                                    HandleDownloadFailure(false);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Same rule for the image record, applied through
            // SyncManager.ProcessExamImageRecordData.
            if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.BaseExam) && downloadPartMapCopy[ExamDownloadPart.BaseExam].IsProcessed)
            {
                if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamImageData) || downloadPartMapCopy[ExamDownloadPart.ExamImageData].IsProcessed)
                {
                    if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamImageRecord))
                    {
                        if (downloadPartMapCopy[ExamDownloadPart.ExamImageRecord].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.ExamImageRecord].IsProcessed)
                        {
                            // With no image package in the map the record is marked processed
                            // without reading its file.
                            if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamImageData))
                            {
                                downloadPartMapCopy[ExamDownloadPart.ExamImageRecord].IsProcessed = true;
                            }
                            else if (downloadPartMapCopy[ExamDownloadPart.ExamImageData].IsProcessed)
                            {
                                ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.ExamImageRecord];
                                try
                                {
                                    AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                                    #region process downloaded file
                                    string _jsonFilePath = _targetMetadata.TempFilePath;
                                    string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                                    bool _processSuccess = SyncManager.ProcessExamImageRecordData(_jsonFileContent, ManagedExam);

                                    if (!_processSuccess)
                                    {
                                        AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                        HandleDownloadFailure(false);
                                        return;
                                    }

                                    File.Delete(_jsonFilePath);
                                    _targetMetadata.IsProcessed = true;
                                    AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                                    HandleDownloadFailure(false);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // Same rule for the video record, applied through
            // SyncManager.ProcessExamVideoRecordData once the video package is extracted.
            if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.BaseExam) && downloadPartMapCopy[ExamDownloadPart.BaseExam].IsProcessed)
            {
                if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamVideoData) || downloadPartMapCopy[ExamDownloadPart.ExamVideoData].IsProcessed)
                {
                    if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamVideoRecord))
                    {
                        if (downloadPartMapCopy[ExamDownloadPart.ExamVideoRecord].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.ExamVideoRecord].IsProcessed)
                        {
                            if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamVideoData))
                            {
                                downloadPartMapCopy[ExamDownloadPart.ExamVideoRecord].IsProcessed = true;
                            }
                            else if (downloadPartMapCopy[ExamDownloadPart.ExamVideoData].IsProcessed)
                            {
                                ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.ExamVideoRecord];
                                try
                                {
                                    AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                                    #region process downloaded file
                                    string _jsonFilePath = _targetMetadata.TempFilePath;
                                    string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                                    bool _processSuccess = SyncManager.ProcessExamVideoRecordData(_jsonFileContent, ManagedExam);

                                    if (!_processSuccess)
                                    {
                                        AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                        HandleDownloadFailure(false);
                                        return;
                                    }

                                    File.Delete(_jsonFilePath);
                                    _targetMetadata.IsProcessed = true;
                                    AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                                    HandleDownloadFailure(false);
                                    return;
                                }
                            }
                        }
                    }
                }

            }

            // Same rule for the audio record, applied through
            // SyncManager.ProcessExamAudioRecordData once the audio package is extracted.
            if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.BaseExam) && downloadPartMapCopy[ExamDownloadPart.BaseExam].IsProcessed)
            {
                if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamAudioData) || downloadPartMapCopy[ExamDownloadPart.ExamAudioData].IsProcessed)
                {
                    if (downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamAudioRecord))
                    {
                        if (downloadPartMapCopy[ExamDownloadPart.ExamAudioRecord].IsCompleted && !downloadPartMapCopy[ExamDownloadPart.ExamAudioRecord].IsProcessed)
                        {
                            if (!downloadPartMapCopy.ContainsKey(ExamDownloadPart.ExamAudioData))
                            {
                                downloadPartMapCopy[ExamDownloadPart.ExamAudioRecord].IsProcessed = true;
                            }
                            else if (downloadPartMapCopy[ExamDownloadPart.ExamAudioData].IsProcessed)
                            {
                                ExamDownloadPartMetadata _targetMetadata = downloadPartMapCopy[ExamDownloadPart.ExamAudioRecord];
                                try
                                {
                                    AppLogger.Debug(string.Format("Processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));

                                    #region process downloaded file
                                    string _jsonFilePath = _targetMetadata.TempFilePath;
                                    string _jsonFileContent = File.ReadAllText(_jsonFilePath);

                                    bool _processSuccess = SyncManager.ProcessExamAudioRecordData(_jsonFileContent, ManagedExam);

                                    if (!_processSuccess)
                                    {
                                        AppLogger.Debug(string.Format("Failed to process {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                        HandleDownloadFailure(false);
                                        return;
                                    }

                                    File.Delete(_jsonFilePath);
                                    _targetMetadata.IsProcessed = true;
                                    AppLogger.Debug(string.Format("Finished processing {0} for exam with MainSystemID {1}", _targetMetadata.PartName, ManagedExam.MainSystemID));
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    AppLogger.Error(String.Format("Failure in processing {0} for exam with MainSystemID {1} with error: {2}", _targetMetadata.PartName, ManagedExam.MainSystemID, ex.ToString()));
                                    HandleDownloadFailure(false);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // True while at least one entry is still unprocessed, so its negation below means
            // every part has been applied.
            bool _isAllProcessed = downloadPartMapCopy.Values.Where(x => !x.IsProcessed).Any();

            // The status check keeps later passes that also find everything processed from saving
            // again and raising DownloadCompleted twice. Example: an exam with only BaseExam and
            // ExamEvaluation finishes on the pass that applies the second of the two.
            if (!_isAllProcessed && DownloadStatus != ExamDownloadStatus.FullyDownloaded)
            {
                // IsDownloaded is persisted so a manager built later by the constructor, or
                // refreshed by RefreshState, starts as FullyDownloaded.
                ManagedExam.IsDownloaded = true;
                ManagedExam.Save();
                DownloadStatus = ExamDownloadStatus.FullyDownloaded;

                AppLogger.Debug("Exam Download fully complete for exam with MainSystemID " + ManagedExam.MainSystemID);

                DoShowTimeLeft = false;
                if (DownloadCompleted != null)
                {
                    DownloadCompletedEventArgs _eventArgs = new DownloadCompletedEventArgs();
                    _eventArgs.ExamID = ManagedExam.ExamID;
                    DownloadCompleted(this, _eventArgs);
                }
            }
        }

        /// <summary>
        /// Ends a failed run. Only the first failure of a run acts, because CancelDownload switches
        /// the status away from CurrentlyDownloading and later calls return at the status check.
        /// The manager then goes on the failed list and, if restarts remain and aDoAttemptToRestart
        /// is true, is marked WaitingToRestart for RestartFailedExamDownload. DownloadFailed is
        /// raised whether or not a restart is pending.
        /// </summary>
        private void HandleDownloadFailure(bool aDoAttemptToRestart = true)
        {
            try
            {
                AppLogger.Warn(string.Format("Exam download for exam with MainSystemID {0} has failed", ManagedExam.MainSystemID));

                try
                {
                    // CancelDownload acquires the same mutex again on this thread, which the
                    // owning thread is allowed to do.
                    AcquireMutex();

                    if(DownloadStatus != ExamDownloadStatus.CurrentlyDownloading)
                    {
                        return;
                    }

                    // Stops the start task and the platform downloads and sets NotDownloaded, so
                    // any later call for this run returns at the check above.
                    CancelDownload();
                }
                finally
                {
                    ReleaseMutex();
                }

                lock (m_downloadFailedManagerList)
                {
                    // DownloadExam removes the manager from this list when a run starts, so after
                    // a fresh run this check passes; a manager already on the list keeps its
                    // NotDownloaded status.
                    if (!m_downloadFailedManagerList.Contains(this))
                    {
                        m_downloadFailedManagerList.Add(this);

                        // Example: on the first failure of a manual run the count is 0, so the
                        // manager waits to restart; after three automatic restarts the count is 3
                        // and a failure leaves it at NotDownloaded.
                        if (ExamDownloadAutoRestartAttempt <= 2 && aDoAttemptToRestart)
                        {
                            DownloadStatus = ExamDownloadStatus.WaitingToRestart;
                            DownloadProgress = 0;
                        }
                    }
                }

                if (DownloadFailed != null)
                {
                    DownloadFailedEventArgs _eventArgs = new DownloadFailedEventArgs();
                    _eventArgs.ExamID = ManagedExam.ExamID;
                    DownloadFailed(this, _eventArgs);
                }
            }
            catch (Exception ex)
            {
                // Errors inside failure handling are only logged; no DownloadFailed event is
                // raised in that case.
                AppLogger.Error(ex.ToString());
                return;
            }

        }

        /// <summary>
        /// Called each time the tracker reports a new speed.
        /// </summary>
        private void HandleDownloadSpeedUpdated(object sender, EventArgs e)
        {
            CalculateAndUpdateTimeLeft();
        }

        /// <summary>
        /// Averages the short-term and long-term speeds when both exist, otherwise uses whichever
        /// one exists, and divides EstimatedBytesLeft by it to get seconds. Example: 50,000,000
        /// bytes left with speeds 1,500,000 and 2,500,000 gives an average of 2,000,000 and an
        /// estimate of 25 seconds. Without a positive speed the previous estimate is returned
        /// unchanged and no event is raised.
        /// </summary>
        public TimeSpan? CalculateAndUpdateTimeLeft()
        {
            double _averageDownloadSpeed = -1;
            if (ExamDownloadSpeedTracker.LastShortTermDownloadSpeed != null && ExamDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                _averageDownloadSpeed = ((double)ExamDownloadSpeedTracker.LastShortTermDownloadSpeed + (double)ExamDownloadSpeedTracker.LastLongTermDownloadSpeed) / 2;
            }
            else if (ExamDownloadSpeedTracker.LastShortTermDownloadSpeed != null)
            {
                _averageDownloadSpeed = (double)ExamDownloadSpeedTracker.LastShortTermDownloadSpeed;
            }
            else if (ExamDownloadSpeedTracker.LastLongTermDownloadSpeed != null)
            {
                _averageDownloadSpeed = (double)ExamDownloadSpeedTracker.LastLongTermDownloadSpeed;
            }

            // The -1 starting value and a zero speed both fail this test, which also keeps the
            // division below from using zero.
            if (_averageDownloadSpeed > 0)
            {
                // EstimatedBytesLeft is converted to double for the division, so the estimate
                // keeps fractional seconds.
                EstimatedTimeLeft = TimeSpan.FromSeconds(EstimatedBytesLeft / _averageDownloadSpeed);

                if (DownloadTimeLeftUpdated != null)
                {
                    DownloadTimeLeftUpdatedEventArgs _eventArgs = new DownloadTimeLeftUpdatedEventArgs();
                    _eventArgs.ExamID = ManagedExam.ExamID;
                    _eventArgs.DownloadTimeLeft = EstimatedTimeLeft;
                    DownloadTimeLeftUpdated(this, _eventArgs);
                }
            }

            return EstimatedTimeLeft;
        }

        /// <summary>
        /// Entries with IsDataPackage share a weight of 0.8 equally and the other entries share the
        /// rest equally; with no data packages the others share the whole 1.0. Each entry adds
        /// BytesDownloaded divided by TotalPartSizeInBytes times its share. Example: BaseExam,
        /// ExamEvaluation, ExamImageRecord and ExamImageData give the zip 0.8 and each JSON part
        /// about 0.0667; with the zip at 50 of 100 bytes and the rest unreported, progress is 0.4.
        /// </summary>
        public double CalculateAndUpdateProgress()
        {
            double _totalUpdateProgress = 0;

            List<ExamDownloadPartMetadata> _dataPackageMetadata = DownloadPartMap.Where(x => x.Value.IsDataPackage).Select(x => x.Value).ToList();
            List<ExamDownloadPartMetadata> _getRecordMetadata = DownloadPartMap.Where(x => !x.Value.IsDataPackage).Select(x => x.Value).ToList();

            // _recordDownloadWeight, 0.8 when any package exists, reaches the package list through
            // _individualRecordDownloadWeight; _dataDownloadWeight goes to the non-package list
            // through _individualDataDownloadWeight.
            double _recordDownloadWeight = _dataPackageMetadata.Count > 0 ? 0.8 : 0;
            double _dataDownloadWeight = 1 - _recordDownloadWeight;

            double _individualRecordDownloadWeight = _dataPackageMetadata.Count > 0 ? _recordDownloadWeight / _dataPackageMetadata.Count : 0;
            // With an empty map the divisor is zero and the double division gives infinity rather
            // than throwing, but neither loop runs and the result is 0.
            double _individualDataDownloadWeight = _dataDownloadWeight / _getRecordMetadata.Count;

            foreach (ExamDownloadPartMetadata recordMetadata in _dataPackageMetadata)
            {
                // Parts whose size has not been reported contribute nothing, so progress can jump
                // when a large part first reports its total.
                if (recordMetadata.TotalPartSizeInBytes > 0)
                {
                    double _progressFactor = ((double)recordMetadata.BytesDownloaded / (double)recordMetadata.TotalPartSizeInBytes) * _individualRecordDownloadWeight;

                    _totalUpdateProgress += _progressFactor;
                }
            }

            foreach (ExamDownloadPartMetadata dataMetadata in _getRecordMetadata)
            {
                if (dataMetadata.TotalPartSizeInBytes > 0)
                {
                    double _progressFactor = ((double)dataMetadata.BytesDownloaded / (double)dataMetadata.TotalPartSizeInBytes) * _individualDataDownloadWeight;

                    _totalUpdateProgress += _progressFactor;
                }
            }

            // Stored without raising an event; the progress handler raises DownloadProgressUpdated
            // after calling this method.
            DownloadProgress = _totalUpdateProgress;

            return _totalUpdateProgress;
        }
    }
}
