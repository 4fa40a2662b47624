/*
 * Fetches the unmanaged parts of a user activity in a bound Android service and raises per-part
 * progress, completion and failure events. StartDownload records the part map and the
 * UserActivityDownloadManager and binds UserActivityDownloadService. Android's OnServiceConnected
 * raises ServiceBinderConnected, whose handler asks the service to run DownloadActivity on a
 * Task.Run task. DownloadActivity downloads parts one at a time into in-between files; a part that
 * throws is logged and reported while the loop moves on. Completion or failure of the
 * UserActivityDownloadManager, or CancelDownload, unbinds the service.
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
    public class Implementation_PlatformUserActivityDownloadManager
        : IPlatformUserActivityDownloadManager
    {
        /// <summary>
        /// Null until DownloadActivity first runs; each run makes a new source, and CancelDownload
        /// cancels the one belonging to the current run.
        /// </summary>
        private CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// Raised with the DownloadPart of the part concerned, from the HTTP client's callbacks and
        /// from DownloadActivity's own catch; DownloadPartFailed can also come from the service's
        /// catch.
        /// </summary>
        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;
        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;


        private string DownloaderSessionIdentifier { get; set; }
        private bool IsCurrentlyDownloading { get; set; }

        /// <summary>
        /// Replaced in StartDownload by the caller's dictionary itself; DownloadActivity enumerates
        /// its Values on the background task.
        /// </summary>
        public Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> m_downloadPartMap { get; set; }

        /// <summary>
        /// Made on the first StartDownload and then reused, together with its list of bound
        /// managers.
        /// </summary>
        private UserActivityDownloadServiceConnection m_userActivityDownloadServiceConnection;
        private UserActivityDownloadManager m_userActivityDownloadManager;


        UserActivityDownloadService m_userActivityDownloadService
        {
            get
            {
                // Reads Binder without a null check, so it is only valid after OnServiceConnected
                // has stored a binder and before OnServiceDisconnected clears it; otherwise it
                // throws NullReferenceException.
                return m_userActivityDownloadServiceConnection.Binder.GetUserActivityDownloadService();
            }
        }

        public Implementation_PlatformUserActivityDownloadManager()
        {
            m_downloadPartMap = new Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata>();
        }

        /// <summary>
        /// Linear search by == over the map's values; an unknown metadata object throws instead of
        /// returning a part.
        /// </summary>
        private UserActivityDownloadManager.UserActivityDownloadPart GetPartFromMetaData(UserActivityDownloadManager.UserActivityDownloadPartMetadata aMetaData)
        {
            foreach(KeyValuePair<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> kv in m_downloadPartMap)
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

            // Before the first DownloadActivity run there is no token source, so cancelling before
            // the connection arrives relies only on the unbind below.
            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
            }

            if(m_userActivityDownloadServiceConnection != null)
            {
                // If this manager is not recorded as bound, UnbindService just logs, so repeated
                // cancels make no second unbind call.
                m_userActivityDownloadServiceConnection.UnbindService(this);

                AppLogger.Debug("PlatformUserActivityDownloadManager - CancelDownload - Service unbinded");
            }
        }

        //Return true if started successfully, false if not
        //Download is done in background thread, please subscribe to events to get the status of the download (progress, completion and failure)
        public async Task<bool> StartDownload(Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> aDownloadPartMap, UserActivityDownloadManager aUserActivityDownloadManager)
        {
            m_userActivityDownloadManager = aUserActivityDownloadManager;

            // Held by reference; later changes to the caller's dictionary before the loop starts
            // are seen by DownloadActivity.
            m_downloadPartMap = aDownloadPartMap;

            IsCurrentlyDownloading = true;

            if(m_userActivityDownloadServiceConnection == null)
            {
                m_userActivityDownloadServiceConnection = new UserActivityDownloadServiceConnection();
            }

            // Unsubscribing before subscribing means repeated StartDownload calls leave exactly
            // one subscription per handler, so each event triggers each handler once.
            m_userActivityDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_userActivityDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

            m_userActivityDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
            m_userActivityDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

            m_userActivityDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
            m_userActivityDownloadManager.DownloadFailed += HandleManagerDownloadFailed;

            // The download starts only after Android calls back OnServiceConnected; if this
            // manager is already in the connection's list, no bind happens and no new download
            // starts.
            m_userActivityDownloadServiceConnection.BindService(this);

            AppLogger.Debug("PlatformUserActivityDownloadManager - StartDownload - Service binded");

            // Returns true unconditionally and before the service connects; results come only
            // through the events.
            await System.Threading.Tasks.Task.CompletedTask;
            return true;
        }

        private void HandleServiceBindConnected(object sender, UserActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            // Called from the connection callback, which has just set Binder, so the property
            // above can read it here.
            m_userActivityDownloadService.StartDownloadFromService(this);
        }

        private void HandleManagerDownloadCompleted(object sender, UserActivityDownloadManager.DownloadCompletedEventArgs e)
        {
            // Ends the binding once the overall download completes; a manager already unbound by
            // CancelDownload only produces a log line.
            m_userActivityDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformUserActivityDownloadManager - HandleManagerDownloadCompleted - Service unbinded");
        }

        private void HandleManagerDownloadFailed(object sender, UserActivityDownloadManager.DownloadFailedEventArgs e)
        {
            m_userActivityDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformUserActivityDownloadManager - HandleManagerDownloadFailed - Service unbinded");
        }

        /// <summary>
        /// Bound-only service created by Bind.AutoCreate; its only work is running a manager's
        /// DownloadActivity on request.
        /// </summary>
        [Service(Label = "UserActivityDownloadService")]
        public class UserActivityDownloadService : Service
        {
            UserActivityDownloadServiceBinder m_binder;

            public override void OnCreate()
            {
                base.OnCreate();
            }

            public override IBinder OnBind(Intent intent)
            {
                // The binder is created lazily once per service instance and the same one is
                // returned to each binding client.
                if(m_binder == null)
                    m_binder = new UserActivityDownloadServiceBinder(this);

                return m_binder;
            }

            public void StartDownloadFromService(Implementation_PlatformUserActivityDownloadManager aImplementation_PlatformUserActivityDownloadManager)
            {
                // The work runs on a thread-pool task and this method returns immediately;
                // exceptions thrown by DownloadActivity are caught within the task.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        await aImplementation_PlatformUserActivityDownloadManager.DownloadActivity();
                    }
                    catch(Exception e)
                    {
                        AppLogger.Error("Failed to start user activity download with error " + e.ToString());

                        if (aImplementation_PlatformUserActivityDownloadManager.DownloadPartFailed != null)
                        {
                            // Errors escaping DownloadActivity are reported under the DataPackage
                            // part regardless of which part was active; per-part errors are
                            // normally caught earlier inside DownloadActivity.
                            aImplementation_PlatformUserActivityDownloadManager.DownloadPartFailed(aImplementation_PlatformUserActivityDownloadManager, new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(UserActivityDownloadManager.UserActivityDownloadPart.DataPackage));
                        }
                    }
                    
                });
            }
        }

        /// <summary>
        /// Gives an in-process client direct access to the service object that created it.
        /// </summary>
        public class UserActivityDownloadServiceBinder : Binder
        {
            readonly UserActivityDownloadService service;

            public UserActivityDownloadServiceBinder(UserActivityDownloadService service)
            {
                this.service = service;
            }

            public UserActivityDownloadService GetUserActivityDownloadService()
            {
                return service;
            }
        }


        /// <summary>
        /// Handles Android's connection callbacks and tracks which managers have bound, pairing one
        /// bind with one unbind per manager.
        /// </summary>
        public class UserActivityDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            List<Implementation_PlatformUserActivityDownloadManager> m_downloadManagerList;

            public UserActivityDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformUserActivityDownloadManager>();
            }

            public UserActivityDownloadServiceBinder Binder { get; private set; }

            public bool IsConnected { get; private set; }

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // Any binder of another type casts to null, leaving IsConnected false and
                // ServiceBinderConnected unraised, so nothing is downloaded.
                Binder = service as UserActivityDownloadServiceBinder;
                IsConnected = this.Binder != null;

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // After this the manager's m_userActivityDownloadService property cannot be read
                // until a new connection arrives.
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformUserActivityDownloadManager downloadManager)
            {
                // Managers already listed are skipped, so a manager is bound once until it
                // unbinds.
                if (m_downloadManagerList.Contains(downloadManager) == false)
                {
                    m_downloadManagerList.Add(downloadManager);

                    Intent serviceToStart = new Intent(Application.Context, typeof(UserActivityDownloadService));
                    // Bind.AutoCreate has Android create the service if it is not already running.
                    Application.Context.BindService(serviceToStart, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserActivityDownloadServiceConnection - Service already binded, skipping binding");
                }
            }

            public void UnbindService(Implementation_PlatformUserActivityDownloadManager downloadManager)
            {
                if (m_downloadManagerList.Contains(downloadManager) == true)
                {
                    // Removing the manager before unbinding lets the same manager bind again on a
                    // later StartDownload.
                    m_downloadManagerList.Remove(downloadManager);

                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("UserActivityDownloadServiceConnection - Service already unbinded, skipping unbinding");
                }
            }

            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public UserActivityDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(UserActivityDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
        }

        /// <summary>
        /// Runs on the service's background task; parts are downloaded sequentially in the order
        /// the map's Values enumerate, each awaited before the next.
        /// </summary>
        async Task DownloadActivity()
        {
    
            HttpContentHeaders fileHeader = null;

            // A fresh source for each run ties CancelDownload to the downloads of this run only.
            m_cancellationToken = new CancellationTokenSource();

            foreach (UserActivityDownloadManager.UserActivityDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                // Parts flagged IsManaged are skipped and raise no events here.
                if (_partMetadata.IsManaged == false)
                {
                    AndroidLargeFileProgressHttpClient httpClient = null;
                    // Data package parts get the client from
                    // CreateUnsecureProgressHttpClientInstance; all other parts get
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
                    // For example, TempFilePath /data/act/parts/b.json yields the in-between file
                    // /data/act/partsTemp/b.json, because Temp is appended to the directory name,
                    // making a sibling directory.
                    string inBetweenFileDirectoryPath = Path.GetDirectoryName(inBetweenFilePath);
                    FileUtility.EnsureDirectoryExist(inBetweenFileDirectoryPath, true);

                    // Removes a file left over from an earlier attempt so the client writes to an
                    // empty path.
                    if (File.Exists(inBetweenFilePath))
                    {
                        File.Delete(inBetweenFilePath);
                    }

                    // The callbacks capture _partMetadata, a new variable per iteration in C#, so
                    // each event carries the DownloadPart of its own download.
                    try
                    {
                        //Process the downloads
                        fileHeader = await httpClient.DownloadFileAsync(_partMetadata.DownloadURL,
                            inBetweenFilePath,
                            (object sender, ProgressHttpClient.HttpClientDownloadProgressChangedArgs e) =>
                            {
                                if (DownloadPartProgressUpdated != null)
                                {
                                    // Reports both the bytes of this chunk and the running total
                                    // received for the part.
                                    UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs args = new UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                    args.NewBytesWritten = e.NewBytesReceived;
                                    args.DownloadedBytes = e.TotalBytesReceived;
                                    // When the response gives no total length, the part size
                                    // is reported as zero.
                                    args.TotalPartSizeBytes = e.TotalBytesToReceive.GetValueOrDefault();

                                    DownloadPartProgressUpdated(this, args);
                                }
                            },
                            (object sender, ProgressHttpClient.HttpClientDownloadCompletionArgs e) =>
                            {
                                if (DownloadPartCompleted != null)
                                {
                                    UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs args = new UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                    args.DownloadLocation = e.SavedFilePath;
                                    DownloadPartCompleted(this, args);
                                }
                            },
                            (object sender, ProgressHttpClient.HttpClientDownloadFailedArgs e) =>
                            {
                                if (DownloadPartFailed != null)
                                {
                                    UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs args = new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                    args.DownloadLocation = e.SavedFilePath;
                                    // Client-reported failures are flagged as not recommending a
                                    // restart.
                                    args.IsRestartRecommended = false;
                                    DownloadPartFailed(this, args);
                                }
                            }, ProgressHttpClient.DownloadCompletionOption.ResponseContentRead, m_cancellationToken.Token);

                    }
                    catch (Exception ex)
                    {
                        // Unlike a rethrow, catching here lets the loop continue, so one failing
                        // part does not stop the parts after it.
                        AppLogger.Error("Failed to download user activity part with error " + ex.ToString());

                        if (DownloadPartFailed != null)
                        {
                            // This failure carries only the part; DownloadLocation and
                            // IsRestartRecommended are not set here.
                            DownloadPartFailed(this, new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart));
                        }
                    }

                }
            }
        }

        public void ResumePendingDownloadParts()
        {
        }
    }
}
