/*
 * Runs activity part downloads while an Android service is bound. StartDownload stores the part
 * map and parent manager, subscribes the handlers and requests a binding. When the connection
 * receives the binder, the service starts DownloadActivity on a thread-pool task. That method
 * downloads each non-managed part into a sibling "Temp" folder with the large-file client and
 * relays progress, completion and failure as per-part events. The binding is released when the
 * parent manager raises DownloadCompleted or DownloadFailed, or by CancelDownload, which also
 * cancels the token. The connection tracks bound managers so each manager binds and unbinds at
 * most once in turn.
 */
using AndroidX.Core.App;
using Android.Content;
using Android.App;
using Android.OS;
using Android.Util;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Java.IO;

using System.Net.Http;

namespace MelviTec.DroidXCore
{
    public class Implementation_PlatformActivityDownloadManager : IPlatformActivityDownloadManager
    {
        /// <summary>
        /// Created anew at the start of each DownloadActivity run. It is null until the first run,
        /// so a CancelDownload before the service connects cancels nothing.
        /// </summary>
        private CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// Created on the first StartDownload and reused by later calls on this manager.
        /// </summary>
        ActivityDownloadServiceConnection m_activityDownloadServiceConnection;

        /// <summary>
        /// The constructor's empty dictionary is replaced by the map passed to StartDownload;
        /// DownloadActivity iterates its values.
        /// </summary>
        public Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> m_downloadPartMap { get; set; }

        public event EventHandler<ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;
        public event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
        public event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;
        private string DownloaderSessionIdentifier { get; set; }
        private bool IsCurrentlyDownloading { get; set; }

        /// <summary>
        /// Null until OnServiceConnected stores an ActivityDownloadServiceBinder, and null again
        /// after OnServiceDisconnected.
        /// </summary>
        private ActivityDownloadService m_activityDownloadService
        {
            get
            {
                if (m_activityDownloadServiceConnection != null && m_activityDownloadServiceConnection.Binder != null)
                {
                    return m_activityDownloadServiceConnection.Binder.GetActivityDownloadService();
                }

                return null;
            }
        }

        public Implementation_PlatformActivityDownloadManager()
        {
            m_downloadPartMap = new Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata>();
        }

        /// <summary>
        /// Linear reverse lookup comparing values with ==, which is reference equality unless the
        /// metadata type overloads it. It throws when no entry matches, for example for metadata
        /// taken from a different map.
        /// </summary>
        private ActivityDownloadManager.ActivityDownloadPart GetPartFromMetaData(ActivityDownloadManager.ActivityDownloadPartMetadata aMetaData)
        {
            foreach (KeyValuePair<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> keyvaluepair in this.m_downloadPartMap)
            {
                if (keyvaluepair.Value == aMetaData)
                {
                    return keyvaluepair.Key;
                }
            }
            throw new Exception("Unrecognized Download Task passed in");
        }


        /// <summary>
        /// Cancelling the token stops the current part's read loop at its next cancellation check.
        /// The connection skips the unbind when this manager is not in its bound list.
        /// </summary>
        public void CancelDownload()
        {
            IsCurrentlyDownloading = false;

            if (m_cancellationToken != null)
                m_cancellationToken.Cancel();

            if (m_activityDownloadServiceConnection != null)
            {
                m_activityDownloadServiceConnection.UnbindService(this);

                AppLogger.Debug("PlatformActivityDownloadManager - CancelDownload - Service unbinded");
            }
        }


        /// <summary>
        /// Returns true as soon as binding is requested, not when downloads finish; the actual work
        /// starts later, in HandleServiceBindConnected. Each -= before += keeps exactly one
        /// subscription when this is called again with the same objects.
        /// </summary>
        public async Task<bool> StartDownload(Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> aDownloadPartMap, ActivityDownloadManager aActivityDownloadManager)
        {
            m_parentDownloadManager = aActivityDownloadManager;
            m_downloadPartMap = aDownloadPartMap;

            IsCurrentlyDownloading = true;

            if (m_activityDownloadServiceConnection == null)
            {
                m_activityDownloadServiceConnection = new ActivityDownloadServiceConnection();
            }

            m_activityDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_activityDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

            aActivityDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
            aActivityDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

            aActivityDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
            aActivityDownloadManager.DownloadFailed += HandleManagerDownloadFailed;

            // Skipped by the connection if this manager is still bound from an earlier call. In
            // that case no new OnServiceConnected comes from this call, so no new download run
            // starts.
            m_activityDownloadServiceConnection.BindService(this);

            AppLogger.Debug("PlatformActivityDownloadManager - StartDownload - Service binded");


            // Completes synchronously; the await returns at once.
            await Task.CompletedTask;
            return true;
        }

        private ActivityDownloadManager m_parentDownloadManager;

        /// <summary>
        /// Raised only when the connection holds a non-null binder, so the service property
        /// resolves to the bound service here.
        /// </summary>
        private void HandleServiceBindConnected(object sender, ActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            m_activityDownloadService.StartDownloadFromService(this);
        }

        private void HandleManagerDownloadCompleted(object sender, ActivityDownloadManager.DownloadCompletedEventArgs e)
        {
            // The parent's completion ends the need for the service, so this manager's binding is
            // released.
            m_activityDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformActivityDownloadManager - HandleManagerDownloadCompleted - Service unbinded");

        }


        private void HandleManagerDownloadFailed(object sender, ActivityDownloadManager.DownloadFailedEventArgs e)
        {
            // Failure releases the binding the same way as completion does.
            m_activityDownloadServiceConnection.UnbindService(this);

            AppLogger.Debug("PlatformActivityDownloadManager - HandleManagerDownloadFailed - Service unbinded");

        }



        /// <summary>
        /// Parts are downloaded one after another, each awaited before the next starts. Client
        /// creation and folder setup sit outside the try block, so their exceptions (such as the
        /// secure factory's missing-token errors) end the whole run and reach the catch in
        /// StartDownloadFromService.
        /// </summary>
        private async Task DownloadActivity()
        {
            this.m_cancellationToken = new CancellationTokenSource();

            foreach (ActivityDownloadManager.ActivityDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                // do not download managed parts (which includes media and bundled media)
                if (!_partMetadata.IsManaged)
                {
                    AndroidLargeFileProgressHttpClient _httpClient = null;

                    // for data package we don't need to attached json
                    if (_partMetadata.IsDataPackage)
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }
                    else
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }




                    // create temp path with temp folder
                    string _tempFolder = Path.GetDirectoryName(_partMetadata.TempFilePath); // gets path before the file name
                    string _fileName = Path.GetFileName(_partMetadata.TempFilePath);

                    FileUtility.EnsureDirectoryExist(_tempFolder, true);

                    // The folder name is concatenated without a separator: a TempFilePath of
                    // "/data/x/parts/a.zip" gives "/data/x/partsTemp/a.zip". The original folder
                    // is still created above.
                    string _tempPath = Path.Combine(_tempFolder + "Temp", _fileName);

                    FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(_tempPath), true);

                    // Clears a leftover file from an earlier attempt before the new download
                    // writes to the same path.
                    if (System.IO.File.Exists(_tempPath))
                    {
                        System.IO.File.Delete(_tempPath);
                    }

                    try
                    {
                        // Each lambda captures the foreach variable, which C# scopes per
                        // iteration, so every callback reports its own part. Any exception from
                        // the download is swallowed here and the loop moves on to the next part.
                        await _httpClient.DownloadFileAsync(_partMetadata.DownloadURL, _tempPath,
                                (sender, e) =>
                                {
                                    if (DownloadPartProgressUpdated != null)
                                    {
                                        ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs _activityPartProgressUpdatedEventArgs = new ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                        // NewBytesWritten is the count since the previous report,
                                        // while DownloadedBytes is the running total.
                                        _activityPartProgressUpdatedEventArgs.NewBytesWritten = e.NewBytesReceived;
                                        _activityPartProgressUpdatedEventArgs.DownloadedBytes = e.TotalBytesReceived;
                                        // The total is left unset when the response carries no
                                        // Content-Length.
                                        if (e.TotalBytesToReceive.HasValue)
                                            _activityPartProgressUpdatedEventArgs.TotalPartSizeBytes = e.TotalBytesToReceive.Value;

                                        DownloadPartProgressUpdated(this, _activityPartProgressUpdatedEventArgs);
                                    }
                                },
                                (sender, e) =>
                                {
                                    if (DownloadPartCompleted != null)
                                    {
                                        ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs _activityPartDownloadCompletedEventArgs = new ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                        // Carries the saved path reported by the client, which for
                                        // this call is the "Temp" path passed in above.
                                        _activityPartDownloadCompletedEventArgs.DownloadLocation = e.SavedFilePath;

                                        DownloadPartCompleted(this, _activityPartDownloadCompletedEventArgs);

                                    }
                                },
                                (sender, e) =>
                                {
                                    if (DownloadPartFailed != null)
                                    {
                                        ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs _activityPartFailedEventArgs = new ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                        _activityPartFailedEventArgs.DownloadLocation = e.SavedFilePath;
                                        // Failures from this client are reported with no restart
                                        // recommendation.
                                        _activityPartFailedEventArgs.IsRestartRecommended = false;

                                        DownloadPartFailed(this, _activityPartFailedEventArgs);
                                    }
                                }, ProgressHttpClient.DownloadCompletionOption.HeaderRetrieved, m_cancellationToken.Token);

                    }
                    catch (Exception)
                    {
                    }
                }
            }

        }


        public void ResumePendingDownloadParts()
        {

        }

        /// <summary>
        /// The binder is created on the first bind and the same instance is returned on later binds
        /// to this service.
        /// </summary>
        [Service(Label = "ActivityDownloadService")]
        public class ActivityDownloadService : Service
        {
            ActivityDownloadServiceBinder m_binder;

            public override void OnCreate()
            {
                base.OnCreate();
            }

            public override IBinder OnBind(Intent intent)
            {
                if (m_binder == null)
                {
                    m_binder = new ActivityDownloadServiceBinder(this);
                }

                return m_binder;
            }

            /// <summary>
            /// Returns immediately; the download runs as a fire-and-forget task. An exception
            /// escaping DownloadActivity is logged and raised as a failure of the BaseActivity
            /// part. For example, with no stored access token the secure factory throws, and the
            /// remaining parts are never attempted.
            /// </summary>
            public void StartDownloadFromService(Implementation_PlatformActivityDownloadManager aImplementationActivityDownloadManager)
            {
                Task.Run(
                    async () =>
                    {
                        try
                        {
                            await aImplementationActivityDownloadManager.DownloadActivity();
                        }
                        catch (Exception e)
                        {
                            AppLogger.Error("Failed to start activity download with error " + e.ToString());

                            if (aImplementationActivityDownloadManager.DownloadPartFailed != null)
                            {
                                // A failure at this level is not tied to any one part, so it is
                                // reported as the BaseActivity part.
                                aImplementationActivityDownloadManager.DownloadPartFailed(aImplementationActivityDownloadManager, new ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs(ActivityDownloadManager.ActivityDownloadPart.BaseActivity));
                            }
                        }


                    });


            }

        }


        /// <summary>
        /// Holds the service object, so an in-process client can reach it directly through
        /// GetActivityDownloadService.
        /// </summary>
        public class ActivityDownloadServiceBinder : Binder
        {
            readonly ActivityDownloadService service;

            public ActivityDownloadServiceBinder(ActivityDownloadService service)
            {
                this.service = service;
            }

            public ActivityDownloadService GetActivityDownloadService()
            {
                return service;
            }

        }


        public class ActivityDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            /// <summary>
            /// Managers currently bound through this connection; it blocks a second bind or unbind
            /// for the same manager.
            /// </summary>
            List<Implementation_PlatformActivityDownloadManager> m_downloadManagerList;

            public ActivityDownloadServiceBinder Binder { get; private set; }
            public bool IsConnected { get; private set; }

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public ActivityDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(ActivityDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }

           public ActivityDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformActivityDownloadManager>();
            }

            /// <summary>
            /// The cast yields null for any other binder type, leaving IsConnected false and
            /// raising no event.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                Binder = service as ActivityDownloadServiceBinder;
                IsConnected = Binder != null;

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
                }

            }

            /// <summary>
            /// Clears only the binder. The manager list is unchanged, so a later UnbindService for
            /// a listed manager still calls Context.UnbindService.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformActivityDownloadManager downloadManager)
            {
                if (!m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Add(downloadManager);

                    Intent serviceBindIntent = new Intent(global::Android.App.Application.Context, typeof(ActivityDownloadService));
                    // Binds through the application context; Bind.AutoCreate creates the service
                    // if it is not already running.
                    global::Android.App.Application.Context.BindService(serviceBindIntent, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("ActivityDownloadServiceConnection - Service already binded, skipping binding");
                }
            }

            public void UnbindService(Implementation_PlatformActivityDownloadManager downloadManager)
            {
                if (m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Remove(downloadManager);

                    // The manager is removed first, so a repeated call for it only logs.
                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("ActivityDownloadServiceConnection - Service already unbinded, skipping unbinding");
                }
            }
        }
    }


}
