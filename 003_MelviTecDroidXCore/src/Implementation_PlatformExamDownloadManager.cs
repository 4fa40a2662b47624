/*
 * Downloads the parts of an exam on Android by binding to a local service and running the transfer
 * from that service. StartDownload stores the part map and the ExamDownloadManager, subscribes to
 * the manager's completion and failure events, and asks the connection to bind. When Android
 * delivers the binder, OnServiceConnected raises ServiceBinderConnected, and the handler calls the
 * service, which runs DownloadExam on a thread-pool task. DownloadExam fetches each unmanaged part
 * in turn into a sibling "Temp" folder and turns the HTTP client's callbacks into this class's
 * per-part events. The binding is released when the manager reports the whole download completed
 * or failed, or when CancelDownload is called; the connection's manager list turns an extra bind
 * or unbind into a logged no-op.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Util;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Session state lives in fields that are reused across calls, so a second StartDownload
    /// replaces the map and the manager stored by the first.
    /// </summary>
    public class Implementation_PlatformExamDownloadManager : IPlatformExamDownloadManager
    {
        #region Private Member Variables

        private string DownloaderSessionIdentifier { get; set; }

        /// <summary>
        /// StartDownload sets this to true and CancelDownload sets it to false; DownloadExam never
        /// reads it, so stopping a transfer depends on the token source instead.
        /// </summary>
        private bool IsCurrentlyDownloading { get; set; }

        /// <summary>
        /// DownloadExam creates a new token source at the start of each run, so this stays null
        /// until the first run begins; a CancelDownload issued before then has nothing to cancel,
        /// although it still unbinds.
        /// </summary>
        CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// StartDownload creates this only when it is null and then keeps it, so later sessions
        /// reuse the same connection and its manager list.
        /// </summary>
        ExamDownloadServiceConnection m_examDownloadServiceConnection;
        
        /// <summary>
        /// The manager passed to StartDownload; its DownloadCompleted and DownloadFailed events
        /// trigger the unbind.
        /// </summary>
        ExamDownloadManager m_examDownloadManager;

        #endregion

        #region Public Member Variables

        /// <summary>
        /// Raised from the HTTP client's callbacks in DownloadExam, each carrying the DownloadPart
        /// of the part being fetched; a failure that escapes DownloadExam is also sent through
        /// DownloadPartFailed, as BaseExam.
        /// </summary>
        public event EventHandler<ExamDownloadManager.ExamPartDownloadCompletedEventArgs> DownloadPartCompleted;

        public event EventHandler<ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;

        public event EventHandler<ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;
        
        /// <summary>
        /// Maps each part to its metadata. StartDownload stores the caller's dictionary reference,
        /// not a copy, so DownloadExam iterates whatever that dictionary holds when the service
        /// connects.
        /// </summary>
        public Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> m_downloadPartMap { get; set; }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// Yields null until the connection exists and OnServiceConnected has stored a binder of
        /// the expected type, and yields null again after OnServiceDisconnected clears that binder.
        /// </summary>
        private ExamDownloadService m_examDownloadService
        {
            get
            {
                if (m_examDownloadServiceConnection != null
                && m_examDownloadServiceConnection.Binder != null)
                {
                    return m_examDownloadServiceConnection.Binder.GetExamDownloadService();
                }

                return null;
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Starting with an empty map means the object can be enumerated before StartDownload
        /// replaces it.
        /// </summary>
        public Implementation_PlatformExamDownloadManager()
        {
            m_downloadPartMap = new Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata>();
        }

        /// <summary>
        /// Reverse lookup by a linear scan that compares each value with ==. For a map of 3 parts
        /// it checks at most 3 entries, and metadata that is not in the map throws instead of
        /// returning a default part.
        /// </summary>
        private ExamDownloadManager.ExamDownloadPart GetPartFromMetaData(ExamDownloadManager.ExamDownloadPartMetadata aMetaData)
        {
            foreach (KeyValuePair<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> _partKeyPair in m_downloadPartMap)
            {
                if (_partKeyPair.Value == aMetaData)
                {
                    return _partKeyPair.Key;
                }
            }

            throw new Exception("Unrecognized Download Task passed in");
        }

        /// <summary>
        /// Cancelling signals the token of the current DownloadExam run, which was handed to the
        /// HTTP client for the part in flight. Unbinding removes this manager from the connection's
        /// list, so a later completion or failure handler only logs.
        /// </summary>
        public void CancelDownload()
        {
            // Reset download progress
            IsCurrentlyDownloading = false;

            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
            }
            

            // Begin cancelling the Android service

            if( m_examDownloadServiceConnection != null )
            {
                m_examDownloadServiceConnection.UnbindService(this);
                AppLogger.Debug("PlatformExamDownloadManager - CancelDownload - Service unbinded", "CancelDownload");
            }
        }

        /// <summary>
        /// Only sets up the download: it wires the events, requests the bind and then completes
        /// synchronously with true. The return value therefore says nothing about whether any part
        /// arrives; the transfer begins only once Android connects the service.
        /// </summary>
        public async Task<bool> StartDownload(Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> aDownloadPartMap, ExamDownloadManager aExamDownloadManager)
        {
            m_examDownloadManager = aExamDownloadManager;

            m_downloadPartMap = aDownloadPartMap;

            IsCurrentlyDownloading = true;

            if( m_examDownloadServiceConnection == null )
            {
                m_examDownloadServiceConnection = new ExamDownloadServiceConnection();
            }

            // Removing before adding leaves exactly one subscription when StartDownload runs
            // again, because delegates built from the same instance method compare equal.
            m_examDownloadServiceConnection.ServiceBinderConnected -= new EventHandler<ExamDownloadServiceConnection.ServiceBinderConnectedEventArgs>( HandleServiceBindConnected );
            m_examDownloadServiceConnection.ServiceBinderConnected += new EventHandler<ExamDownloadServiceConnection.ServiceBinderConnectedEventArgs>( HandleServiceBindConnected );

            m_examDownloadManager.DownloadCompleted -= new EventHandler<ExamDownloadManager.DownloadCompletedEventArgs>(HandleManagerDownloadCompleted);
            m_examDownloadManager.DownloadCompleted += new EventHandler<ExamDownloadManager.DownloadCompletedEventArgs>(HandleManagerDownloadCompleted);

            m_examDownloadManager.DownloadFailed -= new EventHandler<ExamDownloadManager.DownloadFailedEventArgs>(HandleManagerDownloadFailed);
            m_examDownloadManager.DownloadFailed += new EventHandler<ExamDownloadManager.DownloadFailedEventArgs>(HandleManagerDownloadFailed);

            // If this manager is already in the connection's list, the bind is skipped with a log,
            // so Android is asked to bind once per session.
            m_examDownloadServiceConnection.BindService(this);

            AppLogger.Debug("PlatformExamDownloadManager - StartDownload - Service binded", "StartDownload");


            await Task.CompletedTask;

            return true;
            
        }

        /// <summary>
        /// Runs from OnServiceConnected and hands this object to the service, so the download runs
        /// in the service's own task.
        /// </summary>
        void HandleServiceBindConnected(object sender, ExamDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            // The service is non-null here, because the connection raises the event only after it
            // has stored a binder.
            m_examDownloadService.StartDownloadFromService( this );
        }

        /// <summary>
        /// Releases the binding once the manager reports the whole download finished; if
        /// CancelDownload has already unbound, the connection only logs.
        /// </summary>
        void HandleManagerDownloadCompleted(object sender, ExamDownloadManager.DownloadCompletedEventArgs e)
        {
            m_examDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformExamDownloadManager - HandleManagerDownloadCompleted - Service unbinded", "HandleManagerDownloadCompleted");
        }

        /// <summary>
        /// Failure releases the binding in the same way, so a failed session does not leave the
        /// service bound.
        /// </summary>
        void HandleManagerDownloadFailed(object sender, ExamDownloadManager.DownloadFailedEventArgs e)
        {
            m_examDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformExamDownloadManager - HandleManagerDownloadFailed - Service unbinded", "HandleManagerDownloadFailed");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Downloads each part whose IsManaged is false, one after another, awaiting each part
        /// before starting the next; managed parts are skipped and raise no event.
        /// </summary>
        private async Task DownloadExam()
        {
            // A new source for each run means a cancel applies only to the run in progress.
            m_cancellationToken = new CancellationTokenSource();

            foreach (ExamDownloadManager.ExamDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                if (_partMetadata.IsManaged == false)
                {
                    AndroidLargeFileProgressHttpClient _httpClient = null;
                    if (_partMetadata.IsDataPackage == true)
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }
                    else
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }

                    string _nonTempFileFolder = Path.GetDirectoryName(_partMetadata.TempFilePath);
                    string _partitionedFileName = Path.GetFileName(_partMetadata.TempFilePath);

                    FileUtility.EnsureDirectoryExist(_nonTempFileFolder, true);

                    // The temp file goes in a sibling folder named after the target folder plus
                    // "Temp": for a TempFilePath of /data/exam/part.bin the file is written to
                    // /data/examTemp/part.bin. Appending to the folder string instead of combining
                    // paths is what makes it a sibling rather than a subfolder.
                    var tempFolderTempFilePath = Path.Combine(_nonTempFileFolder + "Temp", _partitionedFileName);
                    FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(tempFolderTempFilePath), true);
                    // Deleting any leftover from an earlier attempt means each run fetches the
                    // part from the start.
                    if (File.Exists(tempFolderTempFilePath)) File.Delete(tempFolderTempFilePath);

                    try
                    {
                        // The three lambdas capture _partMetadata, so every event names the part
                        // being fetched; awaiting the call keeps the parts sequential.
                        await _httpClient.DownloadFileAsync(_partMetadata.DownloadURL,
                                                                tempFolderTempFilePath,
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartProgressUpdated != null)
                                                                    {
                                                                        ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs _examDownloadProgressUpdatedEventArgs = new ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                                                        _examDownloadProgressUpdatedEventArgs.NewBytesWritten = e.NewBytesReceived;
                                                                        _examDownloadProgressUpdatedEventArgs.DownloadedBytes = e.TotalBytesReceived;
                                                                        // When the response gives no total length, the
                                                                        // total is reported as the default value.
                                                                        _examDownloadProgressUpdatedEventArgs.TotalPartSizeBytes = e.TotalBytesToReceive.GetValueOrDefault();

                                                                        DownloadPartProgressUpdated(this, _examDownloadProgressUpdatedEventArgs);
                                                                    }
                                                                },
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartCompleted != null)
                                                                    {
                                                                        ExamDownloadManager.ExamPartDownloadCompletedEventArgs _examDownloadCompletedEventArgs = new ExamDownloadManager.ExamPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                                                        _examDownloadCompletedEventArgs.DownloadLocation = e.SavedFilePath;

                                                                        DownloadPartCompleted(this, _examDownloadCompletedEventArgs);
                                                                    }
                                                                },
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartFailed != null)
                                                                    {
                                                                        ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs _examDownloadProgressFailedEventArgs = new ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                                                        _examDownloadProgressFailedEventArgs.DownloadLocation = e.SavedFilePath;
                                                                        // Failures reported through the client's callback
                                                                        // are always flagged as not worth restarting.
                                                                        _examDownloadProgressFailedEventArgs.IsRestartRecommended = false;

                                                                        DownloadPartFailed(this, _examDownloadProgressFailedEventArgs);
                                                                    }
                                                                },
                                                                ProgressHttpClient.DownloadCompletionOption.ContentRetrieved,
                                                                m_cancellationToken.Token);
                    }
                    catch (Exception)
                    {
                        // Rethrowing ends the loop, so later parts are not attempted, and passes
                        // the exception to StartDownloadFromService, which reports it as a
                        // BaseExam failure.
                        throw;
                    }
                }
            }
        }

        public void ResumePendingDownloadParts()
        {
        }
        #endregion
        #region Service Binding

        /// <summary>
        /// An Android service that hosts the download. Binding with Bind.AutoCreate brings it up,
        /// and its binder exposes the service object itself to callers in the same process.
        /// </summary>
        [ServiceAttribute(Label = "ExamDownloadService")]
        public class ExamDownloadService : Service
        {
            #region Private Properties 

            ExamDownloadServiceBinder m_binder;

            #endregion

            #region Public Methods
            public override void OnCreate()
            {
                base.OnCreate();
            }

            /// <summary>
            /// Creates one binder per service instance the first time it is needed and returns that
            /// same binder on every later bind.
            /// </summary>
            public override IBinder OnBind(Intent intent)
            {
                if (m_binder == null)
                {
                    m_binder = new ExamDownloadServiceBinder(this);
                }

                return m_binder;
            }

            /// <summary>
            /// Returns at once because the Task.Run is not awaited, so failures reach callers only
            /// through the log and the DownloadPartFailed event, never as an exception.
            /// </summary>
            public void StartDownloadFromService( Implementation_PlatformExamDownloadManager aImplementation_PlatformExamDownloadManager )
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await aImplementation_PlatformExamDownloadManager.DownloadExam();
                    }
                    catch (Exception _ex)
                    {
                        AppLogger.Error("Failed to start activity download with error " + _ex, "StartDownloadFromService");
                        if (aImplementation_PlatformExamDownloadManager.DownloadPartFailed != null)
                        {
                            // Failures escaping DownloadExam, such as a null part map, are
                            // reported as a BaseExam part failure without a download
                            // location.
                            aImplementation_PlatformExamDownloadManager.DownloadPartFailed(aImplementation_PlatformExamDownloadManager, new ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs(ExamDownloadManager.ExamDownloadPart.BaseExam));
                        }

                    }
                });
            }
            #endregion
        }

        /// <summary>
        /// Holds a reference to the service so the connection can reach it after the bind
        /// completes.
        /// </summary>
        public class ExamDownloadServiceBinder : Binder
        {
            #region Private Properties 
            readonly ExamDownloadService service;

            #endregion

            #region Public Methods

            public ExamDownloadServiceBinder(ExamDownloadService service)
            {
                this.service = service;
            }

            public ExamDownloadService GetExamDownloadService()
            {
                return service;
            }

            #endregion
        }

        /// <summary>
        /// Receives Android's bind callbacks and turns a successful connection into
        /// ServiceBinderConnected. The manager list, not IsConnected, decides whether BindService
        /// and UnbindService actually call Android, so binding twice or unbinding twice for the
        /// same manager only logs.
        /// </summary>
        public class ExamDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            #region Public Properties 
            public ExamDownloadServiceBinder Binder { get; private set; }

            public bool IsConnected { get; private set; }

            #endregion

            // index the set of connections
            List<Implementation_PlatformExamDownloadManager> m_downloadManagerList;

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public ExamDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformExamDownloadManager>();    
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The as cast leaves Binder null if the service returns a binder of another type;
                // IsConnected is then false and no event is raised.
                Binder = service as ExamDownloadServiceBinder;
                IsConnected = this.Binder != null;

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(this.Binder));
                }
            }

            /// <summary>
            /// Clears the binder when the service goes away, after which the manager's service
            /// property yields null.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformExamDownloadManager downloadManager)
            {
                if (!m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Add(downloadManager);

                    var intent = new Intent(Application.Context, typeof(ExamDownloadService));
                    // Bind.AutoCreate creates the service if it is not running; the binder from
                    // OnBind arrives later through OnServiceConnected.
                    Application.Context.BindService(intent, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already binded, skipping binding", "BindService");
                }
            }

            public void UnbindService(Implementation_PlatformExamDownloadManager downloadManager)
            {
                if (m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Remove(downloadManager);

                    // Android unbinds this connection object as a whole, not one manager at a
                    // time.
                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already unbinded, skipping unbinding", "UnbindService");
                }
            }

            /// <summary>
            /// Event data carrying the connected binder; the manager's handler reaches the service
            /// through the connection rather than through this object.
            /// </summary>
            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public ExamDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(ExamDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
        }
        #endregion
    }
}
