/*
 * Runs exam part downloads on Android inside a bound service. StartDownload stores the part map
 * and the shared UserExamDownloadManager, hooks that manager's completion and failure events, and
 * binds UserExamDownloadService through a UserExamDownloadServiceConnection. When Android reports
 * the connection, the handler asks the service to run DownloadExam on a thread-pool task.
 * DownloadExam fetches each unmanaged part in turn into a sibling "Temp" folder and relays
 * progress, completion and failure as part events. The manager's overall completion or failure, or
 * CancelDownload, unbinds the service, and the connection's list of bound managers keeps each bind
 * matched by at most one real unbind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Java.Interop;
using Newtonsoft.Json;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Holds one session's state: the part map, the cancellation source made by each DownloadExam
    /// run, and a connection reused across StartDownload calls.
    /// </summary>
    public class Implementation_PlatformUserExamDownloadManager : IPlatformUserExamDownloadManager
    {
        /// <summary>
        /// Created fresh at the start of each DownloadExam run and null before the first run, so a
        /// CancelDownload before then only unbinds.
        /// </summary>
        CancellationTokenSource m_cancellationToken;
        /// <summary>
        /// Created by the first StartDownload and kept afterwards, so later calls rebind through
        /// the same connection object.
        /// </summary>
        UserExamDownloadServiceConnection m_userExamDownloadServiceConnection;
        UserExamDownloadManager m_userExamDownloadManager;

        private string DownloaderSessionIdentifier { get; set; }
        private bool IsCurrentlyDownloading { get; set; }

        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadCompletedEventArgs> DownloadPartCompleted;
        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;
        public event EventHandler<UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs> DownloadPartFailed;

        /// <summary>
        /// Replaced wholesale by StartDownload; DownloadExam and GetPartFromMetaData read whichever
        /// map is current when they run.
        /// </summary>
        public Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> m_downloadPartMap { get; set; }
        /// <summary>
        /// Reaches the service through the connection's Binder, which is null until
        /// OnServiceConnected accepts a UserExamDownloadServiceBinder and again after a disconnect,
        /// so reading this before binding completes throws a NullReferenceException.
        /// </summary>
        UserExamDownloadService m_userExamDownloadService { get { return m_userExamDownloadServiceConnection.Binder.GetUserExamDownloadService(); } }

        public Implementation_PlatformUserExamDownloadManager()
        {
            m_downloadPartMap = new Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata>();
        }

        /// <summary>
        /// Reverse lookup over the part map by value, comparing with ==; it is linear in the number
        /// of parts, and metadata absent from the map raises a plain Exception instead of returning
        /// a default.
        /// </summary>
        UserExamDownloadManager.UserExamDownloadPart GetPartFromMetaData(UserExamDownloadManager.UserExamDownloadPartMetadata aMetaData)
        {
            foreach (KeyValuePair<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> _keyPair in m_downloadPartMap)
            {
                if (_keyPair.Value == aMetaData)
                {
                    return _keyPair.Key;
                }
            }
            throw new Exception("Unrecognized Download Task passed in");
        }


        /// <summary>
        /// Signals the token so an in-flight DownloadFileAsync can stop, then releases this
        /// manager's binding; the connection skips the unbind if this manager is not in its list,
        /// so a repeated call only logs.
        /// </summary>
        public void CancelDownload()
        {
            IsCurrentlyDownloading = false;

            if (m_cancellationToken != null)
            {
                m_cancellationToken.Cancel();
            }

            if (m_userExamDownloadServiceConnection != null)
            {
                m_userExamDownloadServiceConnection.UnbindService(this);
                AppLogger.Debug("PlatformUserExamDownloadManager - CancelDownload - Service unbinded");
            }
        }

        /// <summary>
        /// Returns true as soon as binding is requested; the download starts later, when Android
        /// calls OnServiceConnected, so the result says nothing about download success.
        /// </summary>
        public async Task<bool> StartDownload(Dictionary<UserExamDownloadManager.UserExamDownloadPart, UserExamDownloadManager.UserExamDownloadPartMetadata> aDownloadPartMap, UserExamDownloadManager aUserExamDownloadManager)
        {
            m_userExamDownloadManager = aUserExamDownloadManager;
            m_downloadPartMap = aDownloadPartMap;
            IsCurrentlyDownloading = true;

            if (m_userExamDownloadServiceConnection == null)
            {
                m_userExamDownloadServiceConnection = new UserExamDownloadServiceConnection();
            }

            // Removing before adding leaves exactly one subscription per handler even when
            // StartDownload runs more than once on the same connection or manager.
            m_userExamDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
            m_userExamDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

            m_userExamDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
            m_userExamDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

            m_userExamDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
            m_userExamDownloadManager.DownloadFailed += HandleManagerDownloadFailed;

            // If this manager is already in the connection's list no bind happens, so no new
            // OnServiceConnected arrives and this call starts no new download.
            m_userExamDownloadServiceConnection.BindService(this);
            AppLogger.Debug("PlatformExamDownloadManager - StartDownload - Service binded");

            // Completes synchronously; the await only fits the async signature.
            await Task.CompletedTask;
            return true;
        }

        /// <summary>
        /// Runs once the connection has accepted a valid binder; the binder yields the service
        /// instance, which starts DownloadExam in the background.
        /// </summary>
        private void HandleServiceBindConnected(object sender, UserExamDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
        {
            m_userExamDownloadService.StartDownloadFromService(this);
        }

        /// <summary>
        /// The manager's overall completion ends this manager's use of the service, so its binding
        /// is released here.
        /// </summary>
        private void HandleManagerDownloadCompleted(object sender, UserExamDownloadManager.DownloadCompletedEventArgs e)
        {
            m_userExamDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserExamDownloadManager - HandleManagerDownloadCompleted - Service unbinded");

        }

        /// <summary>
        /// Same release as on completion; the connection's list keeps this from unbinding twice if
        /// CancelDownload also runs.
        /// </summary>
        private void HandleManagerDownloadFailed(object sender, UserExamDownloadManager.DownloadFailedEventArgs e)
        {
            m_userExamDownloadServiceConnection.UnbindService(this);
            AppLogger.Debug("PlatformUserExamDownloadManager - HandleManagerDownloadFailed - Service unbinded");

        }

        /// <summary>
        /// Downloads parts one after another in the map's enumeration order, awaiting each before
        /// the next, and skips parts marked IsManaged. A part whose download throws is logged and
        /// reported through DownloadPartFailed, then the loop continues, so one failed part does
        /// not stop the rest.
        /// </summary>
        async Task DownloadExam()
        {
            // A new source per run means an earlier cancel does not cancel this run; the field is
            // overwritten, so CancelDownload reaches only the latest run.
            m_cancellationToken = new CancellationTokenSource();

            foreach (UserExamDownloadManager.UserExamDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
            {
                if (!_partMetadata.IsManaged)
                {
                    AndroidLargeFileProgressHttpClient _httpClient = null;
                    // Data packages use the unsecure client factory and every other part the
                    // secure JSON one.
                    if (_partMetadata.IsDataPackage)
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
                    }
                    else
                    {
                        _httpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
                    }

                    var _directoryName = System.IO.Path.GetDirectoryName(_partMetadata.TempFilePath);
                    var _fileName = System.IO.Path.GetFileName(_partMetadata.TempFilePath);
                    FileUtility.EnsureDirectoryExist(_directoryName, true);

                    // The download goes into a sibling folder named after the target folder plus
                    // "Temp": for TempFilePath "/d/exams/p.zip" the directory is "/d/exams" and
                    // the file is written to "/d/examsTemp/p.zip".
                    var _tempFilePath = System.IO.Path.Combine(_directoryName + "Temp", _fileName);
                    FileUtility.EnsureDirectoryExist(System.IO.Path.GetDirectoryName(_tempFilePath), true);

                    // Removing a leftover file from an earlier attempt means each download starts
                    // with nothing at that path.
                    if (System.IO.File.Exists(_tempFilePath))
                    {
                        System.IO.File.Delete(_tempFilePath);
                    }

                    try
                    {
                        // Each callback captures this iteration's _partMetadata, since a foreach
                        // variable is fresh per iteration, so every event carries the part
                        // actually being downloaded.
                        await _httpClient.DownloadFileAsync(_partMetadata.DownloadURL, _tempFilePath, (object sender, ProgressHttpClient.HttpClientDownloadProgressChangedArgs e) =>
                        {
                            if (DownloadPartProgressUpdated != null)
                            {
                                var _downloadProgResult = new UserExamDownloadManager.UserExamPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
                                _downloadProgResult.NewBytesWritten = e.NewBytesReceived;
                                _downloadProgResult.DownloadedBytes = e.TotalBytesReceived;
                                // TotalBytesToReceive falls back to its default when the
                                // response gave no total length.
                                _downloadProgResult.TotalPartSizeBytes = e.TotalBytesToReceive.GetValueOrDefault();


                                DownloadPartProgressUpdated(this, _downloadProgResult);
                            }
                        }, (object sender, ProgressHttpClient.HttpClientDownloadCompletionArgs e) =>
                        {
                            if (DownloadPartCompleted != null)
                            {
                                var _eventArgs = new UserExamDownloadManager.UserExamPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
                                // The location comes from the client's completion args, not from
                                // _partMetadata.TempFilePath.
                                _eventArgs.DownloadLocation = e.SavedFilePath;
                                DownloadPartCompleted(this, _eventArgs);
                            }
                        }, (object sender, ProgressHttpClient.HttpClientDownloadFailedArgs e) =>
                        {
                            if (DownloadPartFailed != null)
                            {
                                var _eventArgs = new UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                                _eventArgs.DownloadLocation = e.SavedFilePath;
                                // Both this callback and the catch below report failures with
                                // IsRestartRecommended set to false.
                                _eventArgs.IsRestartRecommended = false;
                                DownloadPartFailed(this, _eventArgs);
                            }
                        }, ProgressHttpClient.DownloadCompletionOption.ContentRetrieved, m_cancellationToken.Token);

                    }
                    catch (Exception ex)
                    {
                        AppLogger.Error("Failed to download user exam part " + _partMetadata.DownloadPart + " with error " + ex.ToString());
                        if (DownloadPartFailed != null)
                        {
                            var _failedArgs = new UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
                            _failedArgs.IsRestartRecommended = false;
                            DownloadPartFailed(this, _failedArgs);
                        }
                    }
                }
            }
        }

        public void ResumePendingDownloadParts()
        {
        }

        /// <summary>
        /// Android service the manager binds to; it keeps no download state, only hands out one
        /// binder and runs a manager's DownloadExam.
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
            /// The binder is created on the first bind and the same instance, wrapping this
            /// service, is returned to later binds.
            /// </summary>
            public override IBinder OnBind(Intent intent)
            {
                if (m_binder == null)
                {
                    m_binder = new UserExamDownloadServiceBinder(this);
                }
                return m_binder;
            }

            /// <summary>
            /// Returns at once; DownloadExam starts on a thread-pool thread, and this code does not
            /// marshal its part events to the UI thread.
            /// </summary>
            public void StartDownloadFromService(Implementation_PlatformUserExamDownloadManager aImplementation_PlatformUserExamDownloadManager)
            {
                // An exception escaping DownloadExam is logged and reported as a failure of the
                // UserExamData part, whatever part was actually running.
                Task.Run(async () =>
                {
                    try
                    {
                        await aImplementation_PlatformUserExamDownloadManager.DownloadExam();
                    }
                    catch (Exception e)
                    {
                        AppLogger.Error(e.ToString());
                        AppLogger.Error("Failed to start user exam download with error " + e.ToString());
                        if (aImplementation_PlatformUserExamDownloadManager.DownloadPartFailed != null)
                        {
                            aImplementation_PlatformUserExamDownloadManager.DownloadPartFailed(aImplementation_PlatformUserExamDownloadManager,
                            new UserExamDownloadManager.UserExamPartDownloadProgressFailedEventArgs(UserExamDownloadManager.UserExamDownloadPart.UserExamData));
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Handed to in-process clients; the connection casts the IBinder back to this type to
        /// reach the service object directly.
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
        /// Tracks which managers currently hold a binding through this connection; adding a manager
        /// binds, removing it unbinds.
        /// </summary>
        public class UserExamDownloadServiceConnection : Java.Lang.Object, IServiceConnection
        {
            List<Implementation_PlatformUserExamDownloadManager> m_downloadManagerList;

            public UserExamDownloadServiceBinder Binder { get; private set; }
            public bool IsConnected { get; private set; }

            public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

            public UserExamDownloadServiceConnection()
            {
                m_downloadManagerList = new List<Implementation_PlatformUserExamDownloadManager>();
            }

            public void OnServiceConnected(ComponentName name, IBinder service)
            {
                // The as-cast yields null for a binder of any other type; then IsConnected is
                // false, no event fires and no download starts.
                Binder = service as UserExamDownloadServiceBinder;
                IsConnected = this.Binder != null;


                if (IsConnected)
                {
                    if (ServiceBinderConnected != null)
                        ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
                }
            }

            public void OnServiceDisconnected(ComponentName name)
            {
                // Clearing Binder makes m_userExamDownloadService throw until a new connection
                // arrives.
                Binder = null;
                IsConnected = false;
            }

            public void BindService(Implementation_PlatformUserExamDownloadManager downloadManager)
            {
                // Contains stops a manager from binding twice; each Add is paired with a
                // BindService call.
                if (!m_downloadManagerList.Contains(downloadManager))
                {
                    m_downloadManagerList.Add(downloadManager);
                    var _intent = new Intent(Application.Context, typeof(UserExamDownloadService));
                    // Bind.AutoCreate creates the service if it is not running, so binding alone
                    // brings it up.
                    Application.Context.BindService(_intent, this, Bind.AutoCreate);
                }
                else
                {
                    AppLogger.Debug("UserExamDownloadServiceConnection - Service already binded, skipping binding");
                }
            }

            public void UnbindService(Implementation_PlatformUserExamDownloadManager downloadManager)
            {
                // Only listed managers cause a real unbind, so the completion handler, the failure
                // handler and CancelDownload can all call this for one bind without unbinding
                // twice.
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

            /// <summary>
            /// Carries the binder just connected; HandleServiceBindConnected ignores it and reads
            /// the binder through the connection instead.
            /// </summary>
            public class ServiceBinderConnectedEventArgs : EventArgs
            {
                public UserExamDownloadServiceBinder BinderConnected { get; set; }

                public ServiceBinderConnectedEventArgs(UserExamDownloadServiceBinder aBinderConnected)
                {
                    BinderConnected = aBinderConnected;
                }
            }
        }
    }
}
