/*
 * Downloads the unmanaged parts of a user exam inside a bound Android service and reports per-part
 * progress, completion and failure through three events. StartDownload stores the part map and the
 * shared UserExamDownloadManager, subscribes to that manager's completion and failure events, and
 * asks for UserExamDownloadService to be bound. When the connection delivers the binder,
 * HandleServiceBindConnected has the service run DownloadExam on a background task, fetching the
 * parts one after another. The binding is released when the manager reports DownloadCompleted or
 * DownloadFailed, or on CancelDownload, which also cancels the current transfer.
 */
using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using Android.App;
using Android.Content;
using Android.OS;
using MelviTec.Core;
using Plugin.Connectivity;
using System.IO;

namespace MelviTec.DroidCore
{

    public class Implementation_PlatformUserExamDownloadManager : IPlatformUserExamDownloadManager
    {
        /// <summary>
        /// A new source is created each time DownloadExam starts. Until then it is null, which is
        /// why CancelDownload checks it.
        /// </summary>
        CancellationTokenSource m_cancellationToken;

      
        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadCompletedEventArgs> DownloadPartCompleted;
        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;

        string DownloaderSessionIdentifier { get; set; }
        bool IsCurrentlyDownloading { get; set; }

        private UserExamDownloadServiceConnection m_userExamDownloadServiceConnection;
        private UserExamDownloadManager m_userExamDownloadManager;

        /// <summary>
        /// StartDownload replaces this map. DownloadExam walks its values in the dictionary's
        /// enumeration order.
        /// </summary>
        public Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> m_downloadPartMap { get; set; }
        /// <summary>
        /// Resolved through the connection's binder on every access. It works only after
        /// OnServiceConnected has set Binder. Before that, or after a disconnect clears it, the
        /// access throws.
        /// </summary>
        private UserExamDownloadService m_userExamDownloadService
        {
            get { return m_userExamDownloadServiceConnection.Binder.GetUserExamDownloadService(); }
        }

        public Implementation_PlatformUserExamDownloadManager()
        {
            m_downloadPartMap = new Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata>();
        }

        /// <summary>
        /// Reverse lookup by a linear scan of the map, comparing metadata with ==. Metadata that is
        /// not in the map throws.
        /// </summary>
        UserExamDownloadManager.UserExamDownloadPart GetPartFromMetaData(UserExamDownloadManager.UserExamDownloadPartMetadata aMetaData)
        {
            foreach (KeyValuePair<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> _entry in m_downloadPartMap)
            {
                if (_entry.Value == aMetaData)
                {
                    return _entry.Key;
                }
            }

            throw new Exception("Unrecognized Download Task passed in");
        }

        public void CancelDownload()
        {
            IsCurrentlyDownloading = false;
            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
            }

            // The connection exists only after a StartDownload. UnbindService skips a manager that
            // is no longer registered, so cancelling twice, or after completion, only logs.
            if (m_userExamDownloadServiceConnection != null) 
            {
                m_userExamDownloadServiceConnection.UnbindService(this); 
                AppLogger.Debug("PlatformUserExamDownloadManager - CancelDownload - Service unbinded");
            }
        }

        public async Task<bool> StartDownload(Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> aDownloadPartMap, UserExamDownloadManager aUserExamDownloadManager)
        {
            m_userExamDownloadManager = aUserExamDownloadManager;
            m_downloadPartMap = aDownloadPartMap;
            IsCurrentlyDownloading = true;

            // The connection is created once and kept, so a later StartDownload reuses the same
            // object and its list of bound managers.
            if (m_userExamDownloadServiceConnection == null)
            {
                m_userExamDownloadServiceConnection = new UserExamDownloadServiceConnection();
            }
            // Removing before adding leaves exactly one subscription per handler, even when
            // StartDownload runs several times. Otherwise each bind would start the download once
            // per subscription.
            m_userExamDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_userExamDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

            m_userExamDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
            m_userExamDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

            m_userExamDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
            m_userExamDownloadManager.DownloadFailed += HandleManagerDownloadFailed;


            // Binding is asynchronous. The transfer begins later in HandleServiceBindConnected. If
            // this manager is already registered on the connection, no new bind is issued.
            m_userExamDownloadServiceConnection.BindService(this);
            AppLogger.Debug("PlatformExamDownloadManager - StartDownload - Service binded");

            // There is no real awaited work, so true means only that a bind was requested, not
            // that anything downloaded.
            await Task.CompletedTask;

            return true;
        }

        void HandleServiceBindConnected(object sender, UserExamDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            // Runs in the connection callback. The service moves the download onto the thread
            // pool, so this returns at once.
            m_userExamDownloadService.StartDownloadFromService(this);
        }

        void HandleManagerDownloadCompleted(object sender, UserExamDownloadManager.DownloadCompletedEventArgs e)
        {
            // Balances the bind made in StartDownload once the manager reports that the whole exam
            // has finished.
            m_userExamDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserExamDownloadManager - HandleManagerDownloadCompleted - Service unbinded");
        }

        void HandleManagerDownloadFailed(object sender, UserExamDownloadManager.DownloadFailedEventArgs e)
        {
            m_userExamDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserExamDownloadManager - HandleManagerDownloadFailed - Service unbinded");
        }

        async Task DownloadExam()
        {
            HttpContentHeaders headers = null;

            m_cancellationToken = new CancellationTokenSource();
            
            // Parts are fetched sequentially: each download is awaited before the next part is
            // considered.
            foreach (UserExamDownloadManager.UserExamDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                // Managed parts are skipped here, and data packages use a different client factory
                // from the other parts.
                if (!_partMetadata.IsManaged)
                {
                    AndroidLargeFileProgressHttpClient httpClient = null;
                    if (_partMetadata.IsDataPackage) 
                    {
                        httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }
                    else 
                    {
                        httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }

                    // Example: a TempFilePath of "/data/app/exam/part.bin" gives directory
                    // "/data/app/exam" and file "part.bin". The download then goes to
                    // "/data/app/examTemp/part.bin", because "Temp" is appended to the directory
                    // name itself rather than added as a subfolder.
                    var directory = System.IO.Path.GetDirectoryName(_partMetadata.TempFilePath);
                    var fileName = System.IO.Path.GetFileName(_partMetadata.TempFilePath);
                    FileUtility.EnsureDirectoryExist(directory, true);

                    //New change, because Android xamarin was not able to download to document folder.
                    var networkPath = System.IO.Path.Combine(directory+"Temp", fileName);
                    var networkPathDirectory = System.IO.Path.GetDirectoryName(networkPath);
                    FileUtility.EnsureDirectoryExist(networkPathDirectory, true);
                    // A file left by an earlier attempt is removed so the new download starts from
                    // nothing.
                    if(File.Exists(networkPath))
                    {
                        File.Delete(networkPath);
                    }

                    try
                    {
                        // The three callbacks turn the HTTP client's notifications into this
                        // manager's events, tagged with the part being fetched. Each event is
                        // raised only if someone has subscribed. The shared token lets
                        // CancelDownload stop the transfer.
                        headers = await httpClient.DownloadFileAsync(_partMetadata.DownloadURL, networkPath, (object sender, ProgressHttpClient.HttpClientDownloadProgressChangedArgs e) =>
                        {
                            //For some reason the progress from the platform client always give better progress report 
                            if (DownloadPartProgressUpdated != null)
                            {
                                var args = new UserExamDownloadManager.UserExamPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                args.NewBytesWritten = e.NewBytesReceived;
                                args.DownloadedBytes = e.TotalBytesReceived;
                                args.TotalPartSizeBytes = (long)e.TotalBytesToReceive;
                                DownloadPartProgressUpdated(this, args);
                            }
                        }, (object sender, ProgressHttpClient.HttpClientDownloadCompletionArgs e) =>
                        {
                            if (DownloadPartCompleted != null)
                            {
                                var args = new UserExamDownloadManager.UserExamPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                // SavedFilePath is the Temp path the file was written to, not the
                                // part's TempFilePath.
                                args.DownloadLocation = e.SavedFilePath;
                                DownloadPartCompleted(this, args);
                            }
                        }, (object sender, ProgressHttpClient.HttpClientDownloadFailedArgs e) =>
                        {
                            if (DownloadPartFailed != null)
                            {
                                var args = new UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                args.DownloadLocation = e.SavedFilePath;
                                // Failures from the HTTP client are reported with no restart
                                // recommended.
                                args.IsRestartRecommended = false;
                                DownloadPartFailed(this, args);
                            }
                        }, ProgressHttpClient.DownloadCompletionOption.ResponseContentRead, m_cancellationToken.Token);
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
        /// A bound service that hosts the download work, so it runs in a service context rather
        /// than inside an activity.
        /// </summary>
        [Service(Label = "UserExamDownloadService")]
        public class UserExamDownloadService : Service
        {
            UserExamDownloadServiceBinder m_binder;
            
            public override void OnCreate()
            {
                base.OnCreate();
            }

            /// <summary>
            /// The binder is created on the first bind and returned to every later client, so all
            /// of them reach this same service instance.
            /// </summary>
            public override IBinder OnBind(Intent intent)
            {
                if (m_binder == null)
                {
                    m_binder = new Implementation_PlatformUserExamDownloadManager.UserExamDownloadServiceBinder(this);
                }

                return m_binder;
            }

            /// <summary>
            /// Returns immediately. An exception escaping DownloadExam is logged twice and then
            /// reported to DownloadPartFailed subscribers.
            /// </summary>
            public void StartDownloadFromService(Implementation_PlatformUserExamDownloadManager aImplementation_PlatformUserExamDownloadManager)
            {
                Task.Run(async () =>
                {
                        try
                         { 
                             await aImplementation_PlatformUserExamDownloadManager.DownloadExam(); 
                            }
                         catch (Exception ex)
                         { 
                             AppLogger.Error(ex.ToString());
                              AppLogger.Error ("Failed to start user exam download with error " + ex.ToString ());
                              if (aImplementation_PlatformUserExamDownloadManager.DownloadPartFailed != null) 
                              {
                                 aImplementation_PlatformUserExamDownloadManager.DownloadPartFailed (aImplementation_PlatformUserExamDownloadManager, new UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs (UserExamDownloadManager.UserExamDownloadPart.Video)); 
                              }
                          }
                }); 
            }
        }

        /// <summary>
        /// Hands local clients a direct reference to the service. OnServiceConnected casts the
        /// IBinder back to this type, so it only serves clients in the same process.
        /// </summary>
        public class UserExamDownloadServiceBinder : Binder
        {
            readonly UserExamDownloadService service;

            public UserExamDownloadServiceBinder(UserExamDownloadService service)
            {
                this.service = service;
            }

            public UserExamDownloadService GetUserExamDownloadService()
            {
                return service;
            }

        }

        /// <summary>
        /// Tracks which managers currently hold a binding, so each manager issues at most one bind
        /// and one matching unbind on this connection.
        /// </summary>
        public class UserExamDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            List<Implementation_PlatformUserExamDownloadManager> m_downloadManagerList;

            public UserExamDownloadServiceBinder Binder { get; private set; }
            public bool IsConnected { get; private set; }

            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public UserExamDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(UserExamDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public UserExamDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformUserExamDownloadManager>();
            }

            /// <summary>
            /// If the IBinder is not this process's binder type, IsConnected stays false and no
            /// event is raised, so the download never starts.
            /// </summary>
            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                Binder = service as UserExamDownloadServiceBinder;
                IsConnected = (Binder != null);

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
                }
            }

            /// <summary>
            /// After this, Binder is null, so m_userExamDownloadService cannot be read until the
            /// service connects again.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformUserExamDownloadManager downloadManager)
            {
                // A manager already in the list is not bound again, so repeated StartDownload
                // calls issue no extra bind requests.
                if (!m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Add(downloadManager);
                    var intent = new Intent(Application.Context, typeof(UserExamDownloadService));
                    // AutoCreate starts the service if it is not running. The application context
                    // is used, so the binding is not tied to any single activity.
                    Application.Context.BindService(intent, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already binded, skipping binding");
                }
            }

            public void UnbindService(Implementation_PlatformUserExamDownloadManager downloadManager)
            {
                // Only a manager that bound through this connection triggers an unbind, which
                // keeps the platform unbind calls matched one-for-one with the binds above.
                if (m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Remove(downloadManager);
                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already unbinded, skipping unbinding");
                }
            }



        }
    }
}
