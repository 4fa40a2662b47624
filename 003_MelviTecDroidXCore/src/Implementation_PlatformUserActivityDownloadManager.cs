/*
 * Fetches the parts of a user activity on Android through a bound local service, following the
 * same bind-then-download sequence as the exam downloader. StartDownload stores the part map and
 * the UserActivityDownloadManager, wires the connection and manager events, and requests a bind.
 * OnServiceConnected raises ServiceBinderConnected, whose handler asks the service to run
 * DownloadActivity on a thread-pool task. DownloadActivity downloads each unmanaged part in order
 * into a sibling "Temp" folder and reports progress, completion and failure as per-part events.
 * Unlike the exam version, a part whose transfer throws is logged and reported on its own, and the
 * loop moves on to the next part. The binding is dropped when the manager reports completion or
 * failure, or when CancelDownload is called.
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
    /// All session state is kept in instance fields, so calling StartDownload again overwrites the
    /// part map and manager of the previous call.
    /// </summary>
    public class Implementation_PlatformUserActivityDownloadManager : IPlatformUserActivityDownloadManager
    {
        #region Private Member Variables

        private string DownloaderSessionIdentifier { get; set; }

        /// <summary>
        /// Written by StartDownload (true) and CancelDownload (false) and read nowhere in
        /// DownloadActivity, so a running transfer is stopped only through the token source.
        /// </summary>
        private bool IsCurrentlyDownloading { get; set; }

        /// <summary>
        /// Replaced at the start of every DownloadActivity run and null before the first one, so
        /// cancelling before the service connects only unbinds.
        /// </summary>
        CancellationTokenSource m_cancellationToken;

        /// <summary>
        /// StartDownload creates this when it is null and the instance keeps it afterwards, so
        /// every session shares one connection and its manager list.
        /// </summary>
        UserActivityDownloadServiceConnection m_userActivityDownloadServiceConnection;
        
        /// <summary>
        /// The manager given to StartDownload; the unbind runs when it raises DownloadCompleted or
        /// DownloadFailed.
        /// </summary>
        UserActivityDownloadManager m_userActivityDownloadManager;

        #endregion

        #region Public Member Variables

        /// <summary>
        /// Each event carries the DownloadPart of the metadata being fetched and is raised from the
        /// HTTP client callbacks or from the catch blocks in DownloadActivity and
        /// StartDownloadFromService.
        /// </summary>
        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;

        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;

        public event EventHandler<UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;
        
        /// <summary>
        /// StartDownload assigns the caller's dictionary reference here, not a copy, and
        /// DownloadActivity enumerates it once the service has connected.
        /// </summary>
        public Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> m_downloadPartMap { get; set; }
        
        #endregion

        #region Private Properties

        /// <summary>
        /// Reads the connection and its Binder without checking either, so it requires a connected
        /// binder, as is the case when it is read from HandleServiceBindConnected.
        /// </summary>
        private UserActivityDownloadService m_userActivityDownloadService
        {
            get
            {
                return m_userActivityDownloadServiceConnection.Binder.GetUserActivityDownloadService();
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// The initial empty map lets the object be enumerated before StartDownload supplies the
        /// real map.
        /// </summary>
        public Implementation_PlatformUserActivityDownloadManager()
        {
            m_downloadPartMap = new Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata>();
        }

        /// <summary>
        /// Finds the part whose metadata equals aMetaData under ==, scanning the map from the
        /// start; when no entry matches it throws instead of returning a default part.
        /// </summary>
        private UserActivityDownloadManager.UserActivityDownloadPart GetPartFromMetaData(UserActivityDownloadManager.UserActivityDownloadPartMetadata aMetaData)
        {
            foreach (KeyValuePair<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> _partKeyPair in m_downloadPartMap)
            {
                if (_partKeyPair.Value == aMetaData)
                {
                    return _partKeyPair.Key;
                }
            }

            throw new Exception("Unrecognized Download Task passed in");
        }

        /// <summary>
        /// Cancels the token of the current DownloadActivity run, which the HTTP client holds for
        /// the part in progress, and then unbinds; the connection's list makes a second unbind,
        /// from the completion or failure handler, a logged no-op.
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

            if (m_userActivityDownloadServiceConnection != null)
            {
                m_userActivityDownloadServiceConnection.UnbindService(this);
                AppLogger.Debug("PlatformUserActivityDownloadManager - CancelDownload - Service unbinded", "CancelDownload");
            }
        }

        /// <summary>
        /// Completes synchronously with true after wiring the events and requesting the bind. The
        /// download starts only when the service connects, so a true result does not mean any part
        /// was fetched.
        /// </summary>
        public async Task<bool> StartDownload(Dictionary<UserActivityDownloadManager.UserActivityDownloadPart, UserActivityDownloadManager.UserActivityDownloadPartMetadata> aDownloadPartMap, UserActivityDownloadManager aUserActivityDownloadManager)
        {
            m_userActivityDownloadManager = aUserActivityDownloadManager;

            m_downloadPartMap = aDownloadPartMap;

            IsCurrentlyDownloading = true;

            if (m_userActivityDownloadServiceConnection == null)
            {
                m_userActivityDownloadServiceConnection = new UserActivityDownloadServiceConnection();
            }

            // Removing each handler before adding it keeps one subscription when StartDownload is
            // called more than once, since delegates for the same method on the same instance
            // compare equal.
            m_userActivityDownloadServiceConnection.ServiceBinderConnected -= new EventHandler<UserActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs>(HandleServiceBindConnected);
            m_userActivityDownloadServiceConnection.ServiceBinderConnected += new EventHandler<UserActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs>(HandleServiceBindConnected);

            m_userActivityDownloadManager.DownloadCompleted -= new EventHandler<UserActivityDownloadManager.DownloadCompletedEventArgs>(HandleManagerDownloadCompleted);
            m_userActivityDownloadManager.DownloadCompleted += new EventHandler<UserActivityDownloadManager.DownloadCompletedEventArgs>(HandleManagerDownloadCompleted);

            m_userActivityDownloadManager.DownloadFailed -= new EventHandler<UserActivityDownloadManager.DownloadFailedEventArgs>(HandleManagerDownloadFailed);
            m_userActivityDownloadManager.DownloadFailed += new EventHandler<UserActivityDownloadManager.DownloadFailedEventArgs>(HandleManagerDownloadFailed);

            // This manager is added to the connection's list here; a repeat call while it is still
            // listed is skipped.
            m_userActivityDownloadServiceConnection.BindService(this);

            AppLogger.Debug("PlatformUserActivityDownloadManager - StartDownload - Service binded", "StartDownload");

            await Task.CompletedTask;

            return true;
            
        }

        /// <summary>
        /// Invoked by OnServiceConnected, only after a binder of the expected type has been stored,
        /// which satisfies the precondition of the service property.
        /// </summary>
        void HandleServiceBindConnected(object sender, UserActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            m_userActivityDownloadService.StartDownloadFromService( this );
        }

        /// <summary>
        /// Releases the binding when the manager reports that every part is done.
        /// </summary>
        void HandleManagerDownloadCompleted(object sender, UserActivityDownloadManager.DownloadCompletedEventArgs e)
        {
            m_userActivityDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserActivityDownloadManager - HandleManagerDownloadCompleted - Service unbinded", "HandleManagerDownloadCompleted");
        }

        /// <summary>
        /// Releases the binding in the same way when the manager reports failure.
        /// </summary>
        void HandleManagerDownloadFailed(object sender, UserActivityDownloadManager.DownloadFailedEventArgs e)
        {
            m_userActivityDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserActivityDownloadManager - HandleManagerDownloadFailed - Service unbinded", "HandleManagerDownloadFailed");
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each part whose IsManaged is false is fetched in map order, and each transfer is awaited
        /// before the next begins; managed parts produce no events.
        /// </summary>
        private async Task DownloadActivity()
        {
            // Because a new source is created per run, CancelDownload affects only the run in
            // progress.
            m_cancellationToken = new CancellationTokenSource();

            foreach (UserActivityDownloadManager.UserActivityDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                if (_partMetadata.IsManaged == false)
                {
                    AndroidLargeFileProgressHttpClient _httpClient = null;
                    if( _partMetadata.IsDataPackage == true )
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }                
                    else
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }

                    // The directory and the file name are split out of TempFilePath so the file
                    // can be written to a parallel temp folder first.
                    string _nonTempFileFolder = Path.GetDirectoryName(_partMetadata.TempFilePath);
                    string _partitionedFileName = Path.GetFileName(_partMetadata.TempFilePath);

                    FileUtility.EnsureDirectoryExist(_nonTempFileFolder, true);

                    // The string "Temp" is appended to the folder path rather than combined with
                    // it: for a TempFilePath of /store/act/data.bin the file is written to
                    // /store/actTemp/data.bin.
                    var tempFolderTempFilePath = Path.Combine(_nonTempFileFolder + "Temp", _partitionedFileName);
                    FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(tempFolderTempFilePath), true);
                    // Removing an old temp file makes each run download the part from the
                    // beginning rather than reuse leftover bytes.
                    if (File.Exists(tempFolderTempFilePath)) File.Delete(tempFolderTempFilePath);

                    try
                    {
                        // The callbacks capture _partMetadata, so progress, completion and failure
                        // are each tagged with the current part.
                        await _httpClient.DownloadFileAsync(_partMetadata.DownloadURL,
                                                                tempFolderTempFilePath,
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartProgressUpdated != null)
                                                                    {
                                                                        UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs _userActvityDownloadProgressUpdatedEventArgs = new UserActivityDownloadManager.UserActivityPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                                                        _userActvityDownloadProgressUpdatedEventArgs.NewBytesWritten = e.NewBytesReceived;
                                                                        _userActvityDownloadProgressUpdatedEventArgs.DownloadedBytes = e.TotalBytesReceived;
                                                                        // Left unset if the server sends no content length,
                                                                        // because TotalBytesToReceive is nullable.
                                                                        if (e.TotalBytesToReceive.HasValue)
                                                                        {
                                                                            _userActvityDownloadProgressUpdatedEventArgs.TotalPartSizeBytes = e.TotalBytesToReceive.Value;
                                                                        }

                                                                        DownloadPartProgressUpdated(this, _userActvityDownloadProgressUpdatedEventArgs);
                                                                    }
                                                                },
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartCompleted != null)
                                                                    {
                                                                        UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs _userActvityDownloadCompletedEventArgs = new UserActivityDownloadManager.UserActivityPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                                                        _userActvityDownloadCompletedEventArgs.DownloadLocation = e.SavedFilePath;

                                                                        DownloadPartCompleted(this, _userActvityDownloadCompletedEventArgs);
                                                                    }
                                                                },
                                                                (sender, e) =>
                                                                {
                                                                    if (DownloadPartFailed != null)
                                                                    {
                                                                        UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs _userActvityDownloadProgressFailedEventArgs = new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                                                        _userActvityDownloadProgressFailedEventArgs.DownloadLocation = e.SavedFilePath;
                                                                        // Failures reported by the client's callback are
                                                                        // marked as not worth restarting.
                                                                        _userActvityDownloadProgressFailedEventArgs.IsRestartRecommended = false;

                                                                        DownloadPartFailed(this, _userActvityDownloadProgressFailedEventArgs);
                                                                    }
                                                                },
                                                                ProgressHttpClient.DownloadCompletionOption.ContentRetrieved,
                                                                m_cancellationToken.Token);
                    }
                    catch (Exception _ex)
                    {
                        // A throwing transfer is caught per part, so only that part is reported
                        // failed, with no location set, and the loop continues with the remaining
                        // parts. Exceptions from the folder and file steps above the try are not
                        // caught here and escape to StartDownloadFromService.
                        AppLogger.Error("User activity part download failed with error " + _ex, "DownloadActivity");
                        if (DownloadPartFailed != null)
                        {
                            DownloadPartFailed(this, new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart));
                        }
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
        /// An Android service created on demand by binding with Bind.AutoCreate; its binder gives
        /// callers in the same process direct access to this object.
        /// </summary>
        [ServiceAttribute(Label = "UserActivityDownloadService")]
        public class UserActivityDownloadService : Service
        {
            #region Private Properties 

            UserActivityDownloadServiceBinder m_binder;

            #endregion

            #region Public Methods
            public override void OnCreate()
            {
                base.OnCreate();
            }

            /// <summary>
            /// The binder is created on the first bind and the same one is returned for every later
            /// bind to this service instance.
            /// </summary>
            public override IBinder OnBind(Intent intent)
            {
                if (m_binder == null)
                {
                    m_binder = new UserActivityDownloadServiceBinder(this);
                }

                return m_binder;
            }

            /// <summary>
            /// The download runs inside an unawaited Task.Run, so this returns at once and any
            /// escaping exception is only logged and raised as an event.
            /// </summary>
            public void StartDownloadFromService( Implementation_PlatformUserActivityDownloadManager aImplementation_PlatformUserActivityDownloadManager )
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await aImplementation_PlatformUserActivityDownloadManager.DownloadActivity();
                    }
                    catch (Exception _ex)
                    {
                        AppLogger.Error("Failed to start user activity download with error " + _ex, "StartDownloadFromService");
                        if (aImplementation_PlatformUserActivityDownloadManager.DownloadPartFailed != null)
                        {
                            // A failure to run the loop at all is reported as a UserActivityData part
                            // failure, with no location set.
                            aImplementation_PlatformUserActivityDownloadManager.DownloadPartFailed(aImplementation_PlatformUserActivityDownloadManager, new UserActivityDownloadManager.UserActivityPartDownloadProgressFailedEventArgs(UserActivityDownloadManager.UserActivityDownloadPart.UserActivityData));
                        }

                    }
                });
            }
            #endregion
        }

        /// <summary>
        /// Wraps the service so that the connection can get the service object back from the
        /// IBinder that Android passes in.
        /// </summary>
        public class UserActivityDownloadServiceBinder : Binder
        {
            #region Private Properties 
            readonly UserActivityDownloadService service;

            #endregion

            #region Public Methods

            public UserActivityDownloadServiceBinder(UserActivityDownloadService service)
            {
                this.service = service;
            }

            public UserActivityDownloadService GetUserActivityDownloadService()
            {
                return service;
            }

            #endregion
        }

        /// <summary>
        /// Turns Android's connect callback into ServiceBinderConnected. BindService and
        /// UnbindService call Android only when the manager list says the manager is unbound or
        /// bound respectively, so a duplicate request just logs.
        /// </summary>
        public class UserActivityDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            #region Public Properties 
            public UserActivityDownloadServiceBinder Binder { get; private set; }

            public bool IsConnected { get; private set; }

            #endregion

            // index the set of connections
            List<Implementation_PlatformUserActivityDownloadManager> m_downloadManagerList;

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public UserActivityDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformUserActivityDownloadManager>();    
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // If the IBinder is not a UserActivityDownloadServiceBinder, the as cast gives
                // null, IsConnected becomes false and no event is raised.
                Binder = service as UserActivityDownloadServiceBinder;
                IsConnected = this.Binder != null;

                if (IsConnected && ServiceBinderConnected != null)
                {
                    ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(this.Binder));
                }
            }

            /// <summary>
            /// Clearing Binder here means the manager's service property would fail if it were read
            /// after a disconnect.
            /// </summary>
            public void OnServiceDisconnected(ComponentName name)
            {
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformUserActivityDownloadManager downloadManager)
            {
                if (!m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Add(downloadManager);

                    var intent = new Intent(Application.Context, typeof(UserActivityDownloadService));
                    // Binding with Bind.AutoCreate starts the service if needed; the binder comes
                    // back later through OnServiceConnected.
                    Application.Context.BindService(intent, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserActivityDownloadServiceConnection - Service already binded, skipping binding", "BindService");
                }
            }

            public void UnbindService(Implementation_PlatformUserActivityDownloadManager downloadManager)
            {
                if (m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Remove(downloadManager);

                    // The unbind applies to this connection object as a whole, regardless of which
                    // manager triggered it.
                    Application.Context.UnbindService(this);
                }
                else
                {
                    AppLogger.Debug("UserActivityDownloadServiceConnection - Service already unbinded, skipping unbinding", "UnbindService");
                }
            }

            /// <summary>
            /// Event data holding the connected binder; HandleServiceBindConnected does not read it
            /// and goes through the connection instead.
            /// </summary>
            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public UserActivityDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(UserActivityDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
        }
        #endregion
    }
}
