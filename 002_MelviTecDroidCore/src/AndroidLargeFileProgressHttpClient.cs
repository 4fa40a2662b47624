/*
 * Downloads an HTTP response body to a file in 4 KB chunks. It reports progress at most once per
 * MinimumUpdateInterval, plus once more at the end, and then signals completion. On any failure it
 * removes the partial file and rethrows the exception. Three static factories hand out lazily
 * created shared instances: a JSON client that gets the current authorization header on every
 * call, an unsecured JSON client and a plain client. One static mutex serializes all three
 * factories.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using System.Diagnostics;

namespace MelviTec.DroidCore
{
	public class AndroidLargeFileProgressHttpClient : ProgressHttpClient
	{
		/// <summary>
		/// Shared by all three factories, so only one of them can build or update a cached instance
		/// at a time.
		/// </summary>
		private static Mutex m_clientMutex = new Mutex ();
		private static AndroidLargeFileProgressHttpClient m_secureProgressJsonHttpClient;
		private static AndroidLargeFileProgressHttpClient m_unsecureProgressJsonHttpClient;
		private static AndroidLargeFileProgressHttpClient m_unsecureProgressHttpClient;

		public AndroidLargeFileProgressHttpClient() : base()
		{
		}

		protected override async Task RetrieveAndSaveContent (HttpResponseMessage response, string targetSavePath, ProgressHttpClient.DownloadProgressChangeHandler progressHandler, ProgressHttpClient.DownloadCompletionHandler completionHandler, CancellationToken cancelToken)
		{
			// Null when the server sends no Content-Length; it is passed unchanged into every
			// progress report.
			long? _totalSize = response.Content.Headers.ContentLength;
			int _bufferSize = 4096;

			try 
			{
				using (var stream = await response.Content.ReadAsStreamAsync ()) {
					long _bytesReadSinceLastUpdate = 0;
					long _totalRead = 0;
					var _buffer = new byte [_bufferSize];
					var _isMoreToRead = true;

					using (var _fileOutputStream = new Java.IO.FileOutputStream(targetSavePath))
					{
						var _stopwatch = new Stopwatch ();
						_stopwatch.Start ();

						do 
						{
							// Checked before each read as well as passed to ReadAsync, so
							// cancellation is seen between chunks. The resulting exception goes
							// through the catch below and removes the partial file.
							cancelToken.ThrowIfCancellationRequested ();

							var _bytesRead = await  stream.ReadAsync(_buffer, 0, _buffer.Length, cancelToken);

							// A zero-byte read marks the end of the stream; that pass still
							// reaches the progress check, so a final report is sent.
							if (_bytesRead == 0) {
								_isMoreToRead = false;
							} else {
								_fileOutputStream.Write (_buffer, 0, _bytesRead);
								_bytesReadSinceLastUpdate += _bytesRead;
								_totalRead += _bytesRead;
							}

							if (progressHandler != null) {
								var _nowTime = DateTime.UtcNow;

								// The stopwatch throttles reports, and the final pass always
								// reports. Example: three 4096-byte reads inside one interval make
								// one report carrying 12288 bytes since the last update and the
								// running total.
								if (!_isMoreToRead || _stopwatch.ElapsedMilliseconds >= MinimumUpdateInterval) {
									_stopwatch.Restart ();

									progressHandler (this, new HttpClientDownloadProgressChangedArgs(_bytesReadSinceLastUpdate, _totalRead, _totalSize));

									_bytesReadSinceLastUpdate = 0;
								}
							}
						} while (_isMoreToRead);

						_stopwatch.Stop ();
					}
				}
			}
			catch (Exception _exception) {
				// The using blocks have already closed both streams by this point, so the
				// half-written target file can be deleted before the exception is rethrown to the
				// caller.
				AppLogger.Debug (_exception.ToString ());

				if (File.Exists (targetSavePath)) {
					File.Delete (targetSavePath);
				}

				throw;
			}

			// Reached only after the whole body was written without error.
			if (completionHandler != null) {
				completionHandler (this, new HttpClientDownloadCompletionArgs(targetSavePath));
			}
		}

		public static AndroidLargeFileProgressHttpClient CreateSecureProgressJsonHttpClientInstance ()
		{
			try
			{
				m_clientMutex.WaitOne ();

				// Accept and charset headers are added once, when the instance is created; later
				// calls reuse it as it is.
				if (m_secureProgressJsonHttpClient == null) {
					m_secureProgressJsonHttpClient = new AndroidLargeFileProgressHttpClient ();
					m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
					m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.AcceptCharset.Add (new StringWithQualityHeaderValue ("utf-8"));
				}

				// Blocks on the async lookup while holding the mutex. The instance above is
				// already cached, so a failure here throws but leaves that instance for the next
				// call.
				var authorizeHeader = AuthManager.GetServiceAuthorizationHeader ().Result;

				if (authorizeHeader == null)
				{
					if (string.IsNullOrEmpty(AppSettings.ServiceAccessToken)) {
						throw new Exception ("No Access Token to Create Secure Json Http Client Instance ");
					} else {
						throw new Exception ("Unable to get a valid authorization header to create secure webclient (Access Token might be expired)");
					}
				}

				// Replaced on every call, so each caller gets the shared instance with the latest
				// header.
				m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Authorization = authorizeHeader;
				return m_secureProgressJsonHttpClient;
			}
			finally
			{
				m_clientMutex.ReleaseMutex ();
			}
		}

		public static AndroidLargeFileProgressHttpClient CreateUnsecureProgressJsonHttpClientInstance ()
		{
			try
			{
				m_clientMutex.WaitOne ();

				if (m_unsecureProgressJsonHttpClient == null) {
					m_unsecureProgressJsonHttpClient = new AndroidLargeFileProgressHttpClient ();
					m_unsecureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
					m_unsecureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.AcceptCharset.Add (new StringWithQualityHeaderValue ("utf-8"));
				}

				return m_unsecureProgressJsonHttpClient;
			}
			finally
			{
				m_clientMutex.ReleaseMutex ();
			}
		}

		public static AndroidLargeFileProgressHttpClient CreateUnsecureProgressHttpClientInstance ()
		{
			try
			{
				m_clientMutex.WaitOne ();

				// No default headers are added to this instance.
				if (m_unsecureProgressHttpClient == null) {
					m_unsecureProgressHttpClient = new AndroidLargeFileProgressHttpClient ();
				}

				return m_unsecureProgressHttpClient;
			}
			finally
			{
				m_clientMutex.ReleaseMutex ();
			}
		}
	}
}
