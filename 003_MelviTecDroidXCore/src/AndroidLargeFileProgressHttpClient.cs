/*
 * Streams an HTTP response body to a file in 4096-byte chunks through a Java file output stream.
 * It reports progress through a throttled callback and fires a completion callback once the
 * streams are closed. On any exception it deletes the partial file and rethrows. Three static
 * factories lazily create and hand out shared instances, all serialized by one mutex: a JSON
 * client whose Authorization header is refreshed on every request for it, an anonymous JSON
 * client, and a plain client with no default headers.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Net;
using Java.IO;

namespace MelviTec.DroidXCore
{
    public class AndroidLargeFileProgressHttpClient : ProgressHttpClient
    {
        // have different clients because might accessing with different user id from different platform - iOS always anonymous, Android Anonnymous & User
        static AndroidLargeFileProgressHttpClient m_secureProgressJsonHttpClient;
        static AndroidLargeFileProgressHttpClient m_unsecureProgressJsonHttpClient;

        /// <summary>
        /// Plain shared instance with no Accept or Accept-Charset defaults, handed out by
        /// CreateUnsecureProgressHttpClientInstance.
        /// </summary>
        static AndroidLargeFileProgressHttpClient m_unsecureProgressHttpClient;

        /// <summary>
        /// One mutex guards all three factories, so each lazy field is created at most once even
        /// under concurrent calls. Each factory acquires and releases it within a single
        /// synchronous call, which a Mutex requires because the thread that acquired it owns it.
        /// </summary>
        static Mutex m_clientMutex = new Mutex();

        public AndroidLargeFileProgressHttpClient() : base()
        {
        }

        // using HttpClient.GetByteArrayAsync to retreive big_file results in Java.Lang.OutOfMemoryError
        protected override async Task RetrieveAndSaveContent(HttpResponseMessage response, string targetSavePath,
                    DownloadProgressChangeHandler progressHandler, DownloadCompletionHandler completionHandler,
                    CancellationToken cancelToken)
        {

            // get the total file size
            long? _totalSize = response.Content.Headers.ContentLength;

            // Memory per download stays at one buffer whatever the file size; for example, a 100
            // MiB body (104,857,600 bytes) takes at least 25,600 full reads.
            int _bufferSize = 4096;

            try
            {
                // The body is read as a stream and copied chunk by chunk instead of being
                // materialized as one byte array.
                using (Stream _responseContentStream = await response.Content.ReadAsStreamAsync())
                {
                    // init for progress report
                    long _bytesReadSinceLastUpdate = 0;
                    long _totalRead = 0;

                    byte[] _buffer = new byte[_bufferSize];

                    // for read data
                    bool isMoreToRead = true;

                    // to save the result
                    using (Java.IO.FileOutputStream _fileOutputStream = new Java.IO.FileOutputStream(targetSavePath))
                    {
                        // Measures the time since the last progress report and is restarted each
                        // time a report is sent.
                        var sw = new Stopwatch();
                        sw.Start();

                        // Each pass checks cancellation, reads one chunk and writes it. The final
                        // pass reads zero bytes, and it still runs the progress block below.
                        do
                        {
                            // throw if cancelled
                            cancelToken.ThrowIfCancellationRequested();

                            // read from source
                            int bytesRead = await _responseContentStream.ReadAsync(_buffer, 0, _buffer.Length, cancelToken);

                            // if read nothing
                            if (bytesRead == 0)
                            {
                                // finish reading
                                isMoreToRead = false;
                            }
                            else // if got result
                            {
                                // save result at byte 0 to bytesRead
                                _fileOutputStream.Write(_buffer, 0, bytesRead);

                                // update temporary progress count
                                _bytesReadSinceLastUpdate += bytesRead;

                                // update total progress count
                                _totalRead += bytesRead;
                            }

                            // execute progress callback when needed
                            if (progressHandler != null)
                            {
                                // A report is sent when the interval has elapsed or the end of the
                                // stream is reached, so the last report always carries the final
                                // total. That last report can carry zero new bytes: if a report is
                                // sent at the last data chunk, the following empty read reports
                                // again with 0 new bytes and the same total.
                                if (!isMoreToRead || sw.ElapsedMilliseconds >= MinimumUpdateInterval)
                                {
                                    sw.Restart();

                                    progressHandler.Invoke(this,
                                        new HttpClientDownloadProgressChangedArgs(_bytesReadSinceLastUpdate, _totalRead, _totalSize));
                                    // Reset so that each report's new-byte count covers only the
                                    // bytes since the previous report.
                                    _bytesReadSinceLastUpdate = 0;
                                }
                            }
                        }
                        while (isMoreToRead); // repeat if theres more to read

                        sw.Stop();

                    } // dispose file stream
                } // dispose response stream
            }
            catch (Exception ex)
            {

                // The using blocks have already disposed the file stream by this point, so the
                // file can be deleted. Cancellation also lands here because
                // ThrowIfCancellationRequested throws, so a cancelled download leaves no truncated
                // file. The bare throw rethrows with the original stack.
                AppLogger.Debug(ex.ToString());

                if (System.IO.File.Exists(targetSavePath))
                {
                    System.IO.File.Delete(targetSavePath);
                }
                throw;
            }

            // execute completion callback
            if (completionHandler != null)
            {
                // Runs only after both streams are disposed, so the file is closed and complete
                // when the handler sees the path.
                completionHandler.Invoke(this, new HttpClientDownloadCompletionArgs(targetSavePath));
            }
        }


        /// <summary>
        /// Creates the instance with JSON headers on the first call only, then on every call blocks
        /// on .Result to fetch an authorization header while still holding the mutex, so the other
        /// factories wait too. A null header throws: a plain Exception when no access token is
        /// stored, or a WebException when a token exists but yields no header.
        /// </summary>
        public static AndroidLargeFileProgressHttpClient CreateSecureProgressJsonHttpClientInstance()
        {
            try
            {
                m_clientMutex.WaitOne();

                if (m_secureProgressJsonHttpClient == null)
                {
                    m_secureProgressJsonHttpClient = new AndroidLargeFileProgressHttpClient();

                    m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                }

                AuthenticationHeaderValue _authenticationHeaderValue = AuthManager.GetServiceAuthorizationHeader().Result;

                if (_authenticationHeaderValue == null)
                {
                    if (string.IsNullOrEmpty(AppSettings.ServiceAccessToken))
                    {
                        throw new Exception("No Access Token to Create Secure Json Http Client Instance ");
                    }
                    else
                    {
                        throw new WebException("Unable to get a valid authorization header to create secure webclient (Access Token might be expired)");
                    }
                }

                m_secureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Authorization = _authenticationHeaderValue;

                return m_secureProgressJsonHttpClient;

            }
            finally
            {
                m_clientMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same lazy pattern without authorization; the JSON headers are added once at creation.
        /// </summary>
        public static AndroidLargeFileProgressHttpClient CreateUnsecureProgressJsonHttpClientInstance()
        {
            try
            {
                m_clientMutex.WaitOne();

                if (m_unsecureProgressJsonHttpClient == null)
                {
                    m_unsecureProgressJsonHttpClient = new AndroidLargeFileProgressHttpClient();

                    m_unsecureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    m_unsecureProgressJsonHttpClient.BaseClient.DefaultRequestHeaders.AcceptCharset.Add(new StringWithQualityHeaderValue("utf-8"));
                }

                return m_unsecureProgressJsonHttpClient;

            }
            finally
            {
                m_clientMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Used for data packages, where no JSON headers or authorization are attached.
        /// </summary>
        public static AndroidLargeFileProgressHttpClient CreateUnsecureProgressHttpClientInstance()
        {
            try
            {
                m_clientMutex.WaitOne();

                if (m_unsecureProgressHttpClient == null)
                {
                    m_unsecureProgressHttpClient = new AndroidLargeFileProgressHttpClient();
                }

                return m_unsecureProgressHttpClient;

            }
            finally
            {
                m_clientMutex.ReleaseMutex();
            }
        }
    }
}
