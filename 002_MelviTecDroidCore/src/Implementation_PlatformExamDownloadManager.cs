/*
 * Downloads the unmanaged parts of an exam through an Android bound service and reports each
 * part's progress, completion and failure as events. StartDownload stores the part map and the
 * ExamDownloadManager, then binds ExamDownloadService through an ExamDownloadServiceConnection.
 * When Android reports the connection, the service is asked to run DownloadExam on a thread-pool
 * task. DownloadExam fetches each part in turn into an in-between file and turns the HTTP client's
 * callbacks into the DownloadPart events. The service is unbound again when the
 * ExamDownloadManager raises DownloadCompleted or DownloadFailed, or when CancelDownload is
 * called.
 */
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.OS;
using Android.App.Job;

namespace MelviTec.DroidCore
{
    public class Implementation_PlatformExamDownloadManager
        : IPlatformExamDownloadManager
    {
        /// <summary>
        /// Created anew at the start of each DownloadExam run, so it stays null until the service
        /// has connected and the first run has begun; CancelDownload cancels whichever source is
        /// current.
        /// </summary>
        private CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// Each of these three events is raised with the DownloadPart of the part concerned, from
        /// the HTTP client's callbacks inside DownloadExam; DownloadPartFailed is also raised from
        /// the service's catch when DownloadExam throws.
        /// </summary>
        public event EventHandler<ExamDownloadManager.ExamPartDownloadCompletedEventArgs> DownloadPartCompleted;
        public event EventHandler<ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
        public event EventHandler<ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;


        private string DownloaderSessionIdentifier { get; set; }
        private bool IsCurrentlyDownloading { get; set; }

        /// <summary>
        /// StartDownload replaces this map with the caller's own dictionary object, so DownloadExam
        /// reads whatever entries that dictionary holds when its loop begins.
        /// </summary>
        public Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> m_downloadPartMap { get; set; }

        /// <summary>
        /// Created on the first StartDownload and kept afterwards, so later calls reuse the same
        /// connection and its record of bound managers.
        /// </summary>
        private ExamDownloadServiceConnection m_examDownloadServiceConnection;
        private ExamDownloadManager m_examDownloadManager;


        /// <summary>
        /// Yields null until OnServiceConnected has stored a binder, and again after
        /// OnServiceDisconnected clears it.
        /// </summary>
        ExamDownloadService m_examDownloadService
        {
            get
            {
                if(m_examDownloadServiceConnection != null && m_examDownloadServiceConnection.Binder != null)
                {
                    return m_examDownloadServiceConnection.Binder.GetExamDownloadService();
                }
                else
                {
                    return null;
                }
                    
            }
        }

        public Implementation_PlatformExamDownloadManager()
        {
            m_downloadPartMap = new Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata>();
        }

        /// <summary>
        /// Scans the map linearly and returns the key whose value matches aMetaData by ==; with no
        /// match it throws rather than returning a default part.
        /// </summary>
        private ExamDownloadManager.ExamDownloadPart GetPartFromMetaData(ExamDownloadManager.ExamDownloadPartMetadata aMetaData)
        {
            foreach(KeyValuePair<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> kv in m_downloadPartMap)
            {
                if (kv.Value == aMetaData)
                    return kv.Key;
            }

            throw new System.Exception("Unrecognized Download Task passed in");
        }

        //Stop and clear downloads
        public void CancelDownload()
        {
            IsCurrentlyDownloading = false;

            // The token source only exists once DownloadExam has started, so a cancel before the
            // service connects skips this and relies on the unbind below.
            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
            }

            if(m_examDownloadServiceConnection != null)
            {
                // UnbindService skips and only logs when this manager is not recorded as bound, so
                // a second CancelDownload, or one after a completion handler has already unbound,
                // makes no further unbind call.
                m_examDownloadServiceConnection.UnbindService(this);

                AppLogger.Debug("PlatformExamDownloadManager - CancelDownload - Service unbinded");
            }
        }

        //Return true if started successfully, false if not
        //Download is done in background thread, please subscribe to events to get the status of the download (progress, completion and failure)
        public async Task<bool> StartDownload(Dictionary<ExamDownloadManager.ExamDownloadPart, ExamDownloadManager.ExamDownloadPartMetadata> aDownloadPartMap, ExamDownloadManager aExamDownloadManager)
        {
            m_examDownloadManager = aExamDownloadManager;

            // The dictionary is held by reference, not copied, and is read later on the background
            // task.
            m_downloadPartMap = aDownloadPartMap;

            IsCurrentlyDownloading = true;

            if(m_examDownloadServiceConnection == null)
            {
                m_examDownloadServiceConnection = new ExamDownloadServiceConnection();
            }

            // Removing before adding keeps one subscription per handler however many times
            // StartDownload runs on this instance, so each connection or manager event calls each
            // handler once.
            m_examDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_examDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

            m_examDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
            m_examDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

            m_examDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
            m_examDownloadManager.DownloadFailed += HandleManagerDownloadFailed;

            // Binding is asynchronous: the download begins only when Android calls
            // OnServiceConnected, which raises ServiceBinderConnected and reaches
            // HandleServiceBindConnected. If this manager is already recorded as bound, no new
            // bind is made and no new download begins.
            m_examDownloadServiceConnection.BindService(this);

            AppLogger.Debug("PlatformExamDownloadManager - StartDownload - Service binded");

            // The method returns true in every case, before the service has connected; outcomes
            // arrive only through the events.
            await Task.CompletedTask;
            return true;
        }

        private void HandleServiceBindConnected(object sender, ExamDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            // Runs from the connection callback, so the binder is set at this point; the service
            // then starts DownloadExam on a background task.
            m_examDownloadService.StartDownloadFromService(this);
        }

        private void HandleManagerDownloadCompleted(object sender, ExamDownloadManager.DownloadCompletedEventArgs e)
        {
            // Unbinds once the overall download reports completion; if CancelDownload already
            // unbound, this only logs.
            m_examDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformExamDownloadManager - HandleManagerDownloadCompleted - Service unbinded");
        }

        private void HandleManagerDownloadFailed(object sender, ExamDownloadManager.DownloadFailedEventArgs e)
        {
            m_examDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformExamDownloadManager - HandleManagerDownloadFailed - Service unbinded");
        }

        /// <summary>
        /// Bound-only service: it is created by BindService with Bind.AutoCreate and does no work
        /// of its own beyond running a manager's DownloadExam when asked.
        /// </summary>
        [Service(Label = "ExamDownloadService")]
        public class ExamDownloadService : Service
        {
            ExamDownloadServiceBinder m_binder;

            public override void OnCreate()
            {
                base.OnCreate();
            }

            public override IBinder OnBind(Intent intent)
            {
                // One binder is made per service instance and returned to every client that binds.
                if(m_binder == null)
                    m_binder = new ExamDownloadServiceBinder(this);

                return m_binder;
            }

            public void StartDownloadFromService(Implementation_PlatformExamDownloadManager aImplementation_PlatformExamDownloadManager)
            {
                // Task.Run moves DownloadExam off the caller's thread and this method returns at
                // once; any exception DownloadExam throws is caught inside the task.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await aImplementation_PlatformExamDownloadManager.DownloadExam();
                    }
                    catch(Exception e)
                    {
                        AppLogger.Error("Failed to start activity download with error " + e.ToString());

                        if (aImplementation_PlatformExamDownloadManager.DownloadPartFailed != null)
                        {
                            // A failure that escapes DownloadExam is reported as the DataPackage
                            // part, whichever part was being fetched, with only that part passed
                            // to the arguments' constructor.
                            aImplementation_PlatformExamDownloadManager.DownloadPartFailed(aImplementation_PlatformExamDownloadManager, new ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs(ExamDownloadManager.ExamDownloadPart.DataPackage));
                        }
                    }
                    
                });
            }
        }

        /// <summary>
        /// Returned from OnBind; holding a direct reference to the service lets the connection
        /// reach it in-process through GetExamDownloadService.
        /// </summary>
        public class ExamDownloadServiceBinder : Binder
        {
            readonly ExamDownloadService service;

            public ExamDownloadServiceBinder(ExamDownloadService service)
            {
                this.service = service;
            }

            public ExamDownloadService GetExamDownloadService()
            {
                return service;
            }
        }


        /// <summary>
        /// Receives Android's connection callbacks and keeps the list of managers that asked to
        /// bind, so each manager binds and unbinds at most once per bind cycle.
        /// </summary>
        public class ExamDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            List<Implementation_PlatformExamDownloadManager> m_downloadManagerList;

            public ExamDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformExamDownloadManager>();
            }

            public ExamDownloadServiceBinder Binder { get; private set; }

            public bool IsConnected { get; private set; }

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The cast yields null for any binder that is not an ExamDownloadServiceBinder;
                // then IsConnected is false and ServiceBinderConnected is not raised, so no
                // download starts.
                Binder = service as ExamDownloadServiceBinder;
                IsConnected = this.Binder != null;

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clearing the binder makes the manager's m_examDownloadService return null until
                // the next connection.
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformExamDownloadManager downloadManager)
            {
                // A manager already in the list is not bound a second time, which keeps one bind
                // call per recorded manager, matched by the single unbind below.
                if (m_downloadManagerList.Contains(downloadManager) == false)
                {
                    m_downloadManagerList.Add(downloadManager);

                    Intent serviceToStart = new Intent(Application.Context, typeof(ExamDownloadService));
                    // Bind.AutoCreate makes Android create the service if it is not already
                    // running.
                    Application.Context.BindService(serviceToStart, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already binded, skipping binding");
                }
            }

            public void UnbindService(Implementation_PlatformExamDownloadManager downloadManager)
            {
                if (m_downloadManagerList.Contains(downloadManager) == true)
                {
                    m_downloadManagerList.Remove(downloadManager);

                    // The manager is removed first, so a later StartDownload from it binds again.
                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already unbinded, skipping unbinding");
                }
            }

            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public ExamDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(ExamDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
        }

        /// <summary>
        /// Runs on the service's background task. Parts are fetched one after another, each awaited
        /// before the next starts, in the order the map's Values enumerate.
        /// </summary>
        async Task DownloadExam()
        {
    
            HttpContentHeaders fileHeader = null;

            // A new source per run means CancelDownload affects only the current run's downloads.
            m_cancellationToken = new CancellationTokenSource();

            foreach (ExamDownloadManager.ExamDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                // Parts marked IsManaged are skipped here and get no events from this loop.
                if (_partMetadata.IsManaged == false)
                {
                    AndroidLargeFileProgressHttpClient httpClient = null;
                    // Data package parts use the client from
                    // CreateUnsecureProgressHttpClientInstance; every other part uses
                    // CreateSecureProgressJsonHttpClientInstance.
                    if (_partMetadata.IsDataPackage)
                    {
                        httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }
                    else
                    {
                        httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }

                    //Before this file is complete, we work with the temp file instead
                    string tempFileDirectoryPath = Path.GetDirectoryName(_partMetadata.TempFilePath);
                    string tempFileName = Path.GetFileName(_partMetadata.TempFilePath);
                    FileUtility.EnsureDirectoryExist(tempFileDirectoryPath, true);

                    //In between file is a temp file downloaded by httpclient before its complete
                    string inBetweenFilePath = Path.Combine(tempFileDirectoryPath + "Temp", tempFileName);
                    // For example, a TempFilePath of /data/exams/parts/a.zip gives the in-between
                    // file /data/exams/partsTemp/a.zip: Temp is appended to the directory name,
                    // forming a sibling directory rather than a subdirectory.
                    string inBetweenFileDirectoryPath = Path.GetDirectoryName(inBetweenFilePath);
                    FileUtility.EnsureDirectoryExist(inBetweenFileDirectoryPath, true);

                    // Deleting any file left by an earlier attempt makes the download start from
                    // an empty path.
                    if (File.Exists(inBetweenFilePath))
                    {
                        File.Delete(inBetweenFilePath);
                    }

                    // The three callbacks capture _partMetadata, which C# declares anew for each
                    // iteration, so every event names the part its own download belongs to.
                    try
                    {
                        //Process the downloads
                        fileHeader = await httpClient.DownloadFileAsync(_partMetadata.DownloadURL,
                            inBetweenFilePath,
                            (object sender, ProgressHttpClient.HttpClientDownloadProgressChangedArgs e) =>
                            {
                                if (DownloadPartProgressUpdated != null)
                                {
                                    ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs args = new ExamDownloadManager.ExamPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                    args.NewBytesWritten = e.NewBytesReceived;
                                    args.DownloadedBytes = e.TotalBytesReceived;
                                    // A response that gives no total size is reported with the
                                    // default total instead.
                                    args.TotalPartSizeBytes = e.TotalBytesToReceive.GetValueOrDefault();

                                    DownloadPartProgressUpdated(this, args);
                                }
                            },
                            (object sender, ProgressHttpClient.HttpClientDownloadCompletionArgs e) =>
                            {
                                if (DownloadPartCompleted != null)
                                {
                                    ExamDownloadManager.ExamPartDownloadCompletedEventArgs args = new ExamDownloadManager.ExamPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                    args.DownloadLocation = e.SavedFilePath;
                                    DownloadPartCompleted(this, args);
                                }
                            },
                            (object sender, ProgressHttpClient.HttpClientDownloadFailedArgs e) =>
                            {
                                if (DownloadPartFailed != null)
                                {
                                    ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs args = new ExamDownloadManager.ExamPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                    args.DownloadLocation = e.SavedFilePath;
                                    // Failures reported through the client's callback are marked
                                    // as not recommending a restart.
                                    args.IsRestartRecommended = false;
                                    DownloadPartFailed(this, args);
                                }
                            }, ProgressHttpClient.DownloadCompletionOption.ResponseContentRead, m_cancellationToken.Token);

                    }
                    catch (Exception)
                    {
                        // Rethrowing ends the loop, so later parts are not fetched, and hands the
                        // exception to the catch in StartDownloadFromService.
                        throw;
                    }

                }
            }
        }

        public void ResumePendingDownloadParts()
        {
        }
    }
}
