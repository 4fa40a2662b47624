/*
 * Downloads a URL into a new local file, streaming the body in 4 KB chunks and reporting throttled
 * progress, completion or failure through caller-supplied delegates. DownloadFileAsync fetches
 * only the headers first, checks the status, then starts RetrieveAndSaveContent. Depending on the
 * completion option, it either awaits that body download or returns the content headers at once
 * while the body keeps downloading. A continuation attached in the finally block waits for the
 * last started task, reports a fault to the failure handler and disposes the shared response. A
 * failed body download deletes the partial file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace MelviTec
{
    public class ProgressHttpClient
    {
		private HttpClient m_baseHttpClient;
		private HttpClientHandler m_basehttpClientHandler;
		public ProgressHttpClient()
        {
            m_basehttpClientHandler = new HttpClientHandler();
            // Proxy use is switched off on the handler, so requests go direct regardless of system
            // proxy settings.
            m_basehttpClientHandler.Proxy = null;
            m_basehttpClientHandler.UseProxy = false;
            m_baseHttpClient = new HttpClient(m_basehttpClientHandler);
            // By default, progress callbacks fire at most once per 125 ms, apart from the final
            // report.
            MinimumUpdateInterval = 125;
        }

        public int MinimumUpdateInterval { get; set; }
        public HttpClient BaseClient { get { return m_baseHttpClient; } }

		public async Task<HttpContentHeaders> DownloadFileAsync(string url, string targetSavePath, DownloadProgressChangeHandler progressHandler = null,
			DownloadCompletionHandler completionHandler = null, DownloadFailedHandler failedHandler = null, DownloadCompletionOption completionOption = DownloadCompletionOption.ContentRetrieved, CancellationToken cancelToken = default(CancellationToken))
		{
			// An existing file is rejected before any request is sent, so the download never
			// writes over it.
			if (File.Exists(targetSavePath))
				throw new System.Exception("A file exist at the specified path");

			HttpResponseMessage _response = null;
			Task _contentRetrievalTask = null;
			Task<HttpResponseMessage> _headerRetrievalTask = null;

			try
			{
				// ResponseHeadersRead completes as soon as the headers arrive and leaves the body
				// unread, so it can be streamed to disk.
				_headerRetrievalTask = m_baseHttpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancelToken);
				_response = await _headerRetrievalTask.ConfigureAwait(false);
				_response.EnsureSuccessStatusCodeCustom();

				// Under HeaderRetrieved this task is not awaited, so it keeps running after the
				// method returns and still needs the response.
				_contentRetrievalTask = RetrieveAndSaveContent(_response, targetSavePath, progressHandler, completionHandler, cancelToken);

				if (completionOption == DownloadCompletionOption.ContentRetrieved)
					await _contentRetrievalTask.ConfigureAwait(false);

				// Under HeaderRetrieved these headers are returned while the content may still be
				// downloading; the response is disposed only by the continuations below.
				return _response.Content.Headers;
			}
			catch (HttpClientExtension.HttpStatusCodeException y)
			{
				AppLogger.Warn(string.Format("Download failed with web error {0}", y.ToString()));
				throw;
			}
			catch (WebException x)
			{
				AppLogger.Warn(string.Format("Download failed with web error {0}", x.ToString()));
				throw;
			}
			catch (Exception ex)
			{
				AppLogger.Error(ex.ToString());
				throw;
			}
			finally
			{
				//Request flow is complete,  try to do dispose of response on success/fail/cancel.
				if (_contentRetrievalTask != null)
				{
					// Disposal waits until the content task ends, whether it succeeded, faulted or
					// was cancelled; disposing directly here would cut off a download still
					// running under HeaderRetrieved.
					_contentRetrievalTask.ContinueWith(task => {
						//When faulted status issue --> do not canceled status
						if (task.IsFaulted && !task.IsCanceled)
						{
							failedHandler?.Invoke(this, new HttpClientDownloadFailedArgs(targetSavePath, task.Exception));
						}
						if (_response != null)
						{
							_response.Dispose();
							_response = null;
						}
					}).Forget();
				}
				else if (_headerRetrievalTask != null)
				{
					// A non-success status leaves the header task itself successful, so this
					// continuation only disposes the response, and the failure reaches the caller
					// as the rethrown exception.
					_headerRetrievalTask.ContinueWith(task => {
						if (task.IsFaulted && !task.IsCanceled)
						{
							failedHandler?.Invoke(this, new HttpClientDownloadFailedArgs(targetSavePath, task.Exception));
						}
						if (_response != null)
						{
							_response.Dispose();
							_response = null;
						}
					}).Forget();
				}
			}

		}

		protected virtual async Task RetrieveAndSaveContent(HttpResponseMessage response, string targetSavePath,
			DownloadProgressChangeHandler progressHandler, DownloadCompletionHandler completionHandler, CancellationToken cancelToken)
		{
			// ContentLength is null when the server sends no length, so every progress report then
			// carries a null total.
			long? _totalSize = response.Content.Headers.ContentLength;
			int _bufferSize = 4096;
			DateTime _lastUpdateTime = DateTime.UtcNow;

			try
			{
				using (var stream = await response.Content.ReadAsStreamAsync())
				{
					long _bytesReadSinceLastUpdate = 0;
					long _totalRead = 0;
					var buffer = new byte[_bufferSize];
					var isMoreToRead = true;

					using (FileStream _fileStream = System.IO.File.OpenWrite(targetSavePath))
					{
						do
						{
							cancelToken.ThrowIfCancellationRequested();

							var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, cancelToken);

							// A zero-byte read marks the end of the stream; the pass still falls
							// through to report progress once more with the final totals.
							if (bytesRead == 0)
							{
								isMoreToRead = false;
							}
							else
							{
								_fileStream.Write(buffer, 0, bytesRead);

								_bytesReadSinceLastUpdate += bytesRead;
								_totalRead += bytesRead;
							}

							if (progressHandler != null)
							{
								DateTime now = DateTime.UtcNow;

								// Example: with the 125 ms default, chunks arriving every 10 ms
								// are summed into about one report per 13 chunks. The
								// end-of-stream pass always reports, even with zero new bytes.
								if (isMoreToRead == false || (now - _lastUpdateTime).TotalMilliseconds >= MinimumUpdateInterval)
								{
									_lastUpdateTime = now;
									progressHandler(this, new HttpClientDownloadProgressChangedArgs(_bytesReadSinceLastUpdate, _totalRead, _totalSize));
									_bytesReadSinceLastUpdate = 0;
								}
							}
						}
						while (isMoreToRead);
					}
				}
			}
			catch (Exception ex)
			{
				AppLogger.Debug(ex.ToString());
				// Any failure, including cancellation, removes the partial file before rethrowing,
				// so the continuation in DownloadFileAsync sees this task as faulted or cancelled.
				if (File.Exists(targetSavePath))
					File.Delete(targetSavePath);
				throw;
			}

            // Completion is signalled only after the file stream has been closed, so the handler
            // can open the saved file.
            if (completionHandler != null)
                completionHandler(this, new HttpClientDownloadCompletionArgs(targetSavePath));
		}

		public delegate void DownloadProgressChangeHandler(object sender, HttpClientDownloadProgressChangedArgs e);
		public class HttpClientDownloadProgressChangedArgs : EventArgs
        {
            public HttpClientDownloadProgressChangedArgs(long newBytesReceived, long totalBytesReceived, long? totalBytesToReceive)
            {
                this.NewBytesReceived = newBytesReceived;
                this.TotalBytesReceived = totalBytesReceived;
                this.TotalBytesToReceive = totalBytesToReceive;
            }
            public long NewBytesReceived { get; private set; }
            public long TotalBytesReceived { get; private set; }
            public long? TotalBytesToReceive { get; private set; }
        }

		public delegate void DownloadCompletionHandler(object sender, HttpClientDownloadCompletionArgs e);
		public class HttpClientDownloadCompletionArgs : EventArgs
        {
            public HttpClientDownloadCompletionArgs(string savedFilePath)
            {
                SavedFilePath = savedFilePath;
            }
            public string SavedFilePath { get; private set; }
        }

        public delegate void DownloadFailedHandler(object sender, HttpClientDownloadFailedArgs e);
        public class HttpClientDownloadFailedArgs : EventArgs
        {
            public HttpClientDownloadFailedArgs(string savedFilePath, Exception error)
            {
                SavedFilePath = savedFilePath;
                Error = error;
            }
            public string SavedFilePath { get; private set; }
            public Exception Error { get; private set; }
        }

        public enum DownloadCompletionOption
        {
            HeaderRetrieved,
            ContentRetrieved
        }
    }
}
