/*
 * Runs activity part downloads inside a bound Android service and passes their progress,
 * completion and failure on as events. StartDownload stores the part map and the parent manager,
 * subscribes to the parent's completion and failure events, and asks the service connection to
 * bind. The download begins only when the system reports the connection; the service then runs
 * DownloadActivity on a thread pool task. DownloadActivity fetches each part not marked as
 * managed, one after another, into a sibling "Temp" directory, and raises the three part events
 * from the client's callbacks. The binding is released when the parent reports completion or
 * failure, or by CancelDownload, which also cancels the shared token source.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util.Zip;
using MelviTec.Resources;
using StandardCore;
using System;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace MelviTec.DroidCore
{
	/// <summary>
	/// Each StartDownload call replaces the stored part map and parent manager, so an instance
	/// tracks one download set at a time.
	/// </summary>
	public class Implementation_PlatformActivityDownloadManager : IPlatformActivityDownloadManager
	{
		private string DownloaderSessionIdentifier { get; set; }
		/// <summary>
		/// DownloadActivity creates a new source on each run and CancelDownload cancels it. It
		/// stays null until the first run, which is why CancelDownload checks it before cancelling.
		/// </summary>
		private CancellationTokenSource m_cancellationToken;
		/// <summary>
		/// The first StartDownload creates this connection and later calls reuse it, so repeated
		/// starts share one connection and its list of bound managers.
		/// </summary>
		private ActivityDownloadServiceConnection m_activityDownloadServiceConnection;
		private ActivityDownloadManager m_parentDownloadManager;
		private bool IsCurrentlyDownloading { get; set; }

		/// <summary>
		/// The Activity Download Service
		/// </summary>
		/// <value>The m activity download service.</value>
		private ActivityDownloadService m_activityDownloadService
		{
			// Returns null until the system has called OnServiceConnected with a binder of the
			// expected type, and again after OnServiceDisconnected clears it.
			get
			{
				if (m_activityDownloadServiceConnection != null && m_activityDownloadServiceConnection.Binder != null)
				{
					return m_activityDownloadServiceConnection.Binder.GetActivityDownloadService();
				}
				else
				{
					return null;
				}
			}
		}

		#region Public Callback Properties

		/// <summary>
		/// Called when each downloads of part of an activity had been completed.
		/// </summary>
		public event EventHandler<ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs> DownloadPartCompleted;

		/// <summary>
		/// Called when each downloads had its progress updated
		/// </summary>
		public event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs> DownloadPartProgressUpdated;

		/// <summary>
		/// Called when each downloads parts failed to download. 
		/// </summary>
		public event EventHandler<ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs> DownloadPartFailed;

		#endregion

		/// <summary>
		/// The dictionary describing the data files to download from the server.
		/// The key is the download part, and the value, the metadata of that part.
		/// </summary>
		/// <value>The m download part map.</value>
		public System.Collections.Generic.Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> m_downloadPartMap { get; set; }

		public Implementation_PlatformActivityDownloadManager()
		{
			m_downloadPartMap = new System.Collections.Generic.Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata>();
		}

		#region Common Utility Functions

		/// <summary>
		/// Scans the map for the entry whose value matches the given metadata by ==, and returns
		/// that entry's key. Metadata that is not in the current map throws rather than yielding a
		/// default part.
		/// </summary>
		private ActivityDownloadManager.ActivityDownloadPart GetPartFromMetaData(ActivityDownloadManager.ActivityDownloadPartMetadata aMetaData)
		{
			foreach (var downloadPart in m_downloadPartMap)
			{
				if (downloadPart.Value == aMetaData)
				{
					return downloadPart.Key;
				}
			}

			throw new Exception("Unrecognized Download Task passed in");
		}

		#endregion

		#region IPlatformActivityDownloadManager Implementation

		/// <summary>
		/// Cancelling the token stops an in-flight DownloadFileAsync call. Unbinding goes through
		/// the connection, which skips the call when this manager was never bound or a completion
		/// or failure handler already unbound it.
		/// </summary>
		public void CancelDownload()
		{
			IsCurrentlyDownloading = false;
			if (m_cancellationToken != null)
			{
				m_cancellationToken.Cancel();
			}


			if (m_activityDownloadServiceConnection != null)
			{
				m_activityDownloadServiceConnection.UnbindService(this);
				AppLogger.Debug("PlatformActivityDownloadManager - CancelDownload - Service unbinded");
			}
		}

		/// <summary>
		/// Returns true as soon as binding has been requested. The download itself starts later
		/// from HandleServiceBindConnected, so the result says nothing about whether any part
		/// succeeded.
		/// </summary>
		public async Task<bool> StartDownload(System.Collections.Generic.Dictionary<ActivityDownloadManager.ActivityDownloadPart, ActivityDownloadManager.ActivityDownloadPartMetadata> aDownloadPartMap, ActivityDownloadManager aActivityDownloadManager)
		{
			m_parentDownloadManager = aActivityDownloadManager;
			m_downloadPartMap = aDownloadPartMap;
			IsCurrentlyDownloading = true;

			if (m_activityDownloadServiceConnection == null)
			{
				m_activityDownloadServiceConnection = new ActivityDownloadServiceConnection();
			}

			// Removing each handler before adding it keeps a single subscription per handler, even
			// when StartDownload is called again on the same instance.
			m_activityDownloadServiceConnection.ServiceBinderConnected -= HandleServiceBindConnected;
			m_activityDownloadServiceConnection.ServiceBinderConnected += HandleServiceBindConnected;

			aActivityDownloadManager.DownloadCompleted -= HandleManagerDownloadCompleted;
			aActivityDownloadManager.DownloadCompleted += HandleManagerDownloadCompleted;

			aActivityDownloadManager.DownloadFailed -= HandleManagerDownloadFailed;
			aActivityDownloadManager.DownloadFailed += HandleManagerDownloadFailed;

			// With Bind.AutoCreate the system creates the service if needed and later calls
			// OnServiceConnected, which raises ServiceBinderConnected.
			m_activityDownloadServiceConnection.BindService(this);
			AppLogger.Debug("PlatformActivityDownloadManager - StartDownload - Service binded");

			// Awaits an already finished task only so the method can be async; it never yields.
			await Task.CompletedTask;
			return true;
		}

		/// <summary>
		/// The connection raises this event only once it holds a non-null binder, so the service
		/// property is not null here. This is where the download actually begins.
		/// </summary>
		void HandleServiceBindConnected(object sender, ActivityDownloadServiceConnection.ServiceBinderConnectedEventArgs e)
		{
			m_activityDownloadService.StartDownloadFromService(this);
		}

		/// <summary>
		/// Releases the service binding once the parent manager reports that the whole download has
		/// finished.
		/// </summary>
		void HandleManagerDownloadCompleted(object sender, ActivityDownloadManager.DownloadCompletedEventArgs e)
		{
			m_activityDownloadServiceConnection.UnbindService(this);
			AppLogger.Debug("PlatformActivityDownloadManager - HandleManagerDownloadCompleted - Service unbinded");
		}

		/// <summary>
		/// Releases the service binding once the parent manager reports that the download has
		/// failed.
		/// </summary>
		void HandleManagerDownloadFailed(object sender, ActivityDownloadManager.DownloadFailedEventArgs e)
		{
			m_activityDownloadServiceConnection.UnbindService(this);
			AppLogger.Debug("PlatformActivityDownloadManager - HandleManagerDownloadFailed - Service unbinded");
		}

		/// <summary>
		/// Each DownloadFileAsync is awaited before the loop moves on, so parts are downloaded in
		/// turn. A failing part does not stop the remaining parts, because its exception is caught
		/// inside the loop.
		/// </summary>
		private async Task DownloadActivity()
		{
			HttpContentHeaders getResult = null;
			m_cancellationToken = new CancellationTokenSource();

			foreach (ActivityDownloadManager.ActivityDownloadPartMetadata _partMetadata in m_downloadPartMap.Values)
			{
				// Parts flagged IsManaged are skipped entirely and raise no events from this
				// method.
				if (!_partMetadata.IsManaged)
				{
					var progressHttpClient = default(AndroidLargeFileProgressHttpClient);
					// Data packages use the unsecure client factory; every other part uses the
					// secure JSON client factory.
					if (_partMetadata.IsDataPackage)
					{
						progressHttpClient = AndroidLargeFileProgressHttpClient.CreateUnsecureProgressHttpClientInstance();
					}
					else
					{
						progressHttpClient = AndroidLargeFileProgressHttpClient.CreateSecureProgressJsonHttpClientInstance();
					}

					//Set temporary path
					string tempDirName = Path.GetDirectoryName(_partMetadata.TempFilePath);
					string tempFileName = Path.GetFileName(_partMetadata.TempFilePath);
					FileUtility.EnsureDirectoryExist(tempDirName);
					// The file is written to a sibling directory named after the target directory
					// plus "Temp". For example, a TempFilePath of /a/parts/doc.zip downloads to
					// /a/partsTemp/doc.zip.
					string tempDownloadFilePath = Path.Combine(tempDirName + "Temp", tempFileName);
					string newDirName = Path.GetDirectoryName(tempDownloadFilePath);
					FileUtility.EnsureDirectoryExist(newDirName);
					// Deletes any file left from an earlier attempt, so the new download starts
					// from an empty file.
					if (File.Exists(tempDownloadFilePath))
					{
						File.Delete(tempDownloadFilePath);
					}

					try
					{
						getResult = await progressHttpClient.DownloadFileAsync(_partMetadata.DownloadURL, tempDownloadFilePath
						, (sender, e) =>
						 { //Download Progress Handler
							if (DownloadPartProgressUpdated != null)
							{
								// The lambda captures the foreach variable, which C# creates fresh
								// for each iteration, so every callback reports its own part.
								var progressArgs = new ActivityDownloadManager.ActivityPartDownloadProgressUpdatedEventArgs(_partMetadata.DownloadPart);
								progressArgs.NewBytesWritten = e.NewBytesReceived;
								progressArgs.DownloadedBytes = e.TotalBytesReceived;
								// A response without a known total length reports a total of zero.
								progressArgs.TotalPartSizeBytes = e.TotalBytesToReceive.GetValueOrDefault();

								DownloadPartProgressUpdated(this, progressArgs);
							}
						}, (sender, e) =>
						 { //Download Completion Handler
							if (DownloadPartCompleted != null)
							{
								var downloadArgs = new ActivityDownloadManager.ActivityPartDownloadCompletedEventArgs(_partMetadata.DownloadPart);
								downloadArgs.DownloadLocation = e.SavedFilePath;

								DownloadPartCompleted(this, downloadArgs);
							}
						}, (sender, e) =>
						 { //Download Failure Handler
							 if (DownloadPartFailed != null)
							 {
								 var downloadArgs = new ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs(_partMetadata.DownloadPart);
								 downloadArgs.DownloadLocation = e.SavedFilePath;
								 // Failures reported through this handler always tell the parent
								 // not to restart.
								 downloadArgs.IsRestartRecommended = false;
								 DownloadPartFailed(this, downloadArgs);
							 }
						 }, ProgressHttpClient.DownloadCompletionOption.ResponseHeadersRead, m_cancellationToken.Token);
					}
					catch (Exception)
					{
						//AndroidLargeFileProgressHttpClient calls the DownloadFailed Event already
					}
				}
			}
		}

		public void ResumePendingDownloadParts()
		{
		}
		#endregion
		#region ActivityDownloadService Connection

		/// <summary>
		/// The ActivityDownloadService, where the actual implementation of the download function happens.
		/// In this case, android background services.
		/// </summary>
		[Service(Label = "ActivityDownloadService")]
		public class ActivityDownloadService : Service
		{
			private ActivityDownloadServiceBinder m_binder;

			public override void OnCreate()
			{
				base.OnCreate();
			}

			/// <summary>
			/// Function that is called every time something wants to bind itself with this service.
			/// We want to enforce singleton behavior so that all the pages can retrieve the same instance
			/// of the activity download manager.
			/// </summary>
			/// <returns>The bind.</returns>
			/// <param name="intent">Intent.</param>
			public override IBinder OnBind(Intent intent)
			{
				// The binder is created on the first bind and returned for every later bind of
				// this service instance, so all connections reach the same service object.
				if (m_binder == null)
				{
					m_binder = new ActivityDownloadServiceBinder(this);
				}

				return m_binder;
			}

			/// <summary>
			/// This function initiates the download.
			/// </summary>
			/// <param name="aImplementationActivityDownloadManager">A implementation activity download manager.</param>
			public void StartDownloadFromService(Implementation_PlatformActivityDownloadManager aImplementationActivityDownloadManager)
			{
				// Runs the download on a thread pool task and returns at once. Any exception that
				// escapes DownloadActivity is logged and reported as a failure of the Document
				// part, with no download location set.
				Task.Run(async () =>
				{
					try
					{
						await aImplementationActivityDownloadManager.DownloadActivity();
					}
					catch (Exception ex)
					{
						AppLogger.Error("Failed to start activity download with error " + ex.ToString());
						if (aImplementationActivityDownloadManager.DownloadPartFailed != null)
						{
							aImplementationActivityDownloadManager.DownloadPartFailed(aImplementationActivityDownloadManager, new ActivityDownloadManager.ActivityPartDownloadProgressFailedEventArgs(ActivityDownloadManager.ActivityDownloadPart.Document));
						}
					}
				});
			}
		}

		public class ActivityDownloadServiceBinder : Binder
		{
			private readonly ActivityDownloadService service;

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
			/// Holds the managers currently bound through this connection. It stops the same
			/// manager from binding twice and keeps a manager that is not bound from unbinding.
			/// </summary>
			private System.Collections.Generic.List<Implementation_PlatformActivityDownloadManager> m_downloadManagerList;

			public ActivityDownloadServiceBinder Binder { get; private set; }

			public bool IsConnected { get; private set; }

			public ActivityDownloadServiceConnection()
			{
				m_downloadManagerList = new System.Collections.Generic.List<Implementation_PlatformActivityDownloadManager>();
			}

			public event EventHandler<ServiceBinderConnectedEventArgs> ServiceBinderConnected;

			public class ServiceBinderConnectedEventArgs : EventArgs
			{
				public ActivityDownloadServiceBinder BinderConnected { get; set; }

				public ServiceBinderConnectedEventArgs(ActivityDownloadServiceBinder aBinderConnected)
				{
					this.BinderConnected = aBinderConnected;
				}
			}
			public void OnServiceConnected(ComponentName name, IBinder service)
			{
				// The cast yields null for a binder of another type; IsConnected then stays false
				// and no event is raised.
				Binder = service as ActivityDownloadServiceBinder;
				this.IsConnected = this.Binder != null;

				if (IsConnected && ServiceBinderConnected != null)
				{
					ServiceBinderConnected(this, new ServiceBinderConnectedEventArgs(Binder));
				}
			}

			public void OnServiceDisconnected(ComponentName name)
			{
				// Clearing the binder makes m_activityDownloadService return null until the next
				// connection.
				Binder = null;
				IsConnected = false;
			}

			public void BindService(Implementation_PlatformActivityDownloadManager downloadManager)
			{
				if (!(m_downloadManagerList.Contains(downloadManager)))
				{
					m_downloadManagerList.Add(downloadManager);
					var intent = new Intent(Application.Context, typeof(ActivityDownloadService));
					// Each newly added manager issues its own BindService call using this
					// connection.
					Application.Context.BindService(intent, this, Bind.AutoCreate);
				}
				else { AppLogger.Debug("ActivityDownloadServiceConnection - Service already binded, skipping binding"); }
			}

			public void UnbindService(Implementation_PlatformActivityDownloadManager downloadManager)
			{
				// Only a manager that bound through this connection triggers UnbindService, so
				// completion, failure and cancel together unbind it once.
				if (m_downloadManagerList.Contains(downloadManager))
				{
					m_downloadManagerList.Remove(downloadManager);
					Application.Context.UnbindService(this);
				}
				else { AppLogger.Debug("ActivityDownloadServiceConnection - Service already unbinded, skipping unbinding"); }
			}
		}

		#endregion
	}
}
