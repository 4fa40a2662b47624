/*
 * Manages the webservice bearer tokens kept in AppSettings: it gets them with user credentials or
 * a kiosk event access code, refreshes them shortly before they expire, revokes them, and hands
 * out a cached Authorization header. Each entry point runs its work through one of two
 * WrapSyncTryCatch overloads, which turn exceptions into an AuthReturnObj status or a false result
 * so callers never see them. One static semaphore covers AuthenticateUser, RevokeToken and the
 * expiry check in EnsureLiveToken, so two callers cannot replace the shared token fields at the
 * same time. GetServiceAuthorizationHeader is the usual way in: it calls EnsureLiveToken, which
 * may call RefreshAccessToken while the lock is held.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;

using Newtonsoft.Json.Linq;

namespace MelviTec
{
    public class AuthManager
    {
        /// <summary>
        /// Binary lock with an initial and maximum count of one, shared by every caller in the
        /// process. SemaphoreSlim is not reentrant, so code that already holds it must not take it
        /// again.
        /// </summary>
        private static SemaphoreSlim m_locker = new SemaphoreSlim(1, 1);

        /// <summary>
        /// ServerUnreachable is the first member and so the default value: a freshly created
        /// AuthReturnObj reports ServerUnreachable until a status is set.
        /// </summary>
        public enum AuthResultCode
        {
            ServerUnreachable,
            BadRequest,
            NotAuthenticated,
            Successful
        }

        /// <summary>
        /// Result handed back to callers. AuthErrorMessage holds the server's error_description or
        /// a fixed text chosen in WrapSyncTryCatch.
        /// </summary>
        public class AuthReturnObj
        {
            public AuthResultCode AuthResultStatus { get; set; }
            public string AuthErrorMessage { get; set; }
        }

        /// <summary>
        /// The caller file and line are filled in at each call site by the Caller attributes, so
        /// the debug log shows who is waiting when the lock is contended.
        /// </summary>
        private static async Task AcquireLock([CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "", [CallerLineNumber] int aCallerLineNumber = 0)
        {
            AppLogger.Debug($"Attempting to acquire AuthenticationLock from {aCallerFilePath} ({aCallerLineNumber})");
            await m_locker.WaitAsync();
            AppLogger.Debug($"Successfully acquired AuthenticationLock");
        }
        /// <summary>
        /// Must be called exactly once for each successful AcquireLock, which is why every use sits
        /// in a finally block.
        /// </summary>
        private static void ReleaseLock()
        {
            try
            {
                // Releasing a SemaphoreSlim that is already at its maximum count throws
                // SemaphoreFullException. Catching it here keeps the finally blocks that call this
                // from replacing the original exception.
                m_locker.Release();
            }
            catch (Exception ex)
            {
                AppLogger.Debug($"Exception in attempting to release lock: {ex.ToString()}");
            }
            AppLogger.Debug($"Released AuthenticationLock");
        }

        /// <summary>
        /// Logs in with a username and password, stores the new tokens, and by default revokes the
        /// refresh token held before the login. The whole exchange runs under the lock, so a
        /// refresh in EnsureLiveToken cannot overlap it.
        /// </summary>
        public static async Task<AuthReturnObj> AuthenticateUser(string aUserName, string aPassword, bool aRevokeOldToken = true)
        {
            return await WrapSyncTryCatch("AuthManager AuthenticateUser", async () =>
            {
                try
                {
                    // AcquireLock sits inside the try, so ReleaseLock in the finally runs on every
                    // exit path, including a failed login or a parse error.
                    await AcquireLock();
                    //Get old token
                    string _existingRefreshToken = AppSettings.ServiceRefreshToken;

                    string _responseString = "";

                    AuthReturnObj _returnObj = new AuthReturnObj();
                    _returnObj.AuthErrorMessage = "";

                    AppLogger.Info("Attempting to get webservice token by authenticating user credential");
                    //Authenticate
                    _responseString = await WebserviceHelper.AuthenticateUser(aUserName, aPassword);

                    // A missing access_token or refresh_token is stored as null, while a missing
                    // expires_in makes the int cast throw, and WrapSyncTryCatch turns that into
                    // ServerUnreachable with "Unhandled exception".
                    var _responseObj = JObject.Parse(_responseString);
                    AppSettings.ServiceAccessToken = (string)_responseObj["access_token"];
                    AppSettings.ServiceRefreshToken = (string)_responseObj["refresh_token"];
                    var _expireSeconds = (int)_responseObj["expires_in"];
                    // Stored as an absolute UTC time: expires_in 3600 gives now plus one hour, and
                    // EnsureLiveToken compares against that value.
                    AppSettings.ServiceAccessTokenExpiryDate = DateTime.UtcNow.AddSeconds(_expireSeconds);

                    AppLogger.Info("Successfully received a webservice token for the authenticated user");

                    _returnObj.AuthResultStatus = AuthResultCode.Successful;

                    // Only a refresh token that is not empty is revoked. This runs after the new
                    // tokens are saved, so a failed revoke cannot undo the login.
                    if (aRevokeOldToken && !String.IsNullOrEmpty(_existingRefreshToken))
                    {
                        try
                        {
                            await WebserviceHelper.RevokeToken(_existingRefreshToken);
                        }
                        catch (Exception ex)
                        {
                            // A revoke failure is only logged, and the method still reports
                            // Successful because the new login already worked.
                            AppLogger.Warn($"Failed to revoke existing token: {ex.ToString()}");
                        }
                    }

                    return _returnObj;
                }
                finally
                {
                    ReleaseLock();
                }
            });
        }
        /// <summary>
        /// Exchanges an event ID and access code for tokens and stores them the same way
        /// AuthenticateUser does. Unlike AuthenticateUser, it neither takes the lock nor revokes
        /// the refresh token held before.
        /// </summary>
        public static async Task<AuthReturnObj> AuthenticateKioskAdmin(int aProgramEventMainSystemID, string aAccessCode)
        {
            return await WrapSyncTryCatch("AuthManager AuthenticateKioskAdmin", async () =>
            {
                string _responseString = "";

                AuthReturnObj _returnObj = new AuthReturnObj();
                _returnObj.AuthErrorMessage = "";

                AppLogger.Info("Attempting to get webservice token by authenticating admin event access code");
                //Authenticate
                _responseString = await WebserviceHelper.AuthenticateKioskEventAdmin(aProgramEventMainSystemID, aAccessCode);

                var _responseObj = JObject.Parse(_responseString);
                AppSettings.ServiceAccessToken = (string)_responseObj["access_token"];
                AppSettings.ServiceRefreshToken = (string)_responseObj["refresh_token"];
                var _expireSeconds = (int)_responseObj["expires_in"];
                AppSettings.ServiceAccessTokenExpiryDate = DateTime.UtcNow.AddSeconds(_expireSeconds);

                AppLogger.Info("Successfully received a webservice token for the authenticated event admin");

                _returnObj.AuthResultStatus = AuthResultCode.Successful;

                return _returnObj;
            });
        }
        /// <summary>
        /// Swaps the stored refresh token for a new token pair. It does not take the lock itself,
        /// because its only caller, EnsureLiveToken, already holds it, and taking it again here
        /// would wait forever.
        /// </summary>
        private static async Task<AuthReturnObj> RefreshAccessToken()
        {
            return await WrapSyncTryCatch("AuthManager RefreshAccessToken", async () =>
            {
                string _responseString = "";

                AuthReturnObj _returnObj = new AuthReturnObj();
                _returnObj.AuthErrorMessage = "";

                AppLogger.Info("Attempting to refresh user token with refresh token");

                // Failures from the server, such as an expired or revoked refresh token, come back
                // as exceptions and are turned into NotAuthenticated or BadRequest by
                // WrapSyncTryCatch.
                _responseString = await WebserviceHelper.RefreshAccessToken(AppSettings.ServiceRefreshToken);
            
                var _responseObj = JObject.Parse(_responseString);

                AppSettings.ServiceAccessToken = (string)_responseObj["access_token"];
                // The server returns a new refresh token along with the access token, so the
                // stored one is replaced on every refresh.
                AppSettings.ServiceRefreshToken = (string)_responseObj["refresh_token"];
                var _expireSeconds = (int)_responseObj["expires_in"];
                AppSettings.ServiceAccessTokenExpiryDate = DateTime.UtcNow.AddSeconds(_expireSeconds);

                AppLogger.Info("Successfully refreshed user token");

                _returnObj.AuthResultStatus = AuthResultCode.Successful;

                return _returnObj;
            });
        }
        /// <summary>
        /// Revokes the current refresh token on the server and then clears all stored token state,
        /// including StoredTokenEventMainID.
        /// </summary>
        public static async Task<AuthReturnObj> RevokeToken()
        {
            return await WrapSyncTryCatch("AuthManager RevokeToken", async () =>
            {
                AuthReturnObj _returnObj = new AuthReturnObj();
                _returnObj.AuthErrorMessage = "";

                try
                {
                    AppLogger.Info("Attempting to revoke user token");
                    // Unlike AuthenticateUser, the lock is taken after the log line but still
                    // inside the try, so the finally releases it on every exit path.
                    await AcquireLock();

                    await WebserviceHelper.RevokeToken(AppSettings.ServiceRefreshToken);
                    // Local tokens are cleared only after the server call returns. If RevokeToken
                    // throws, these lines are skipped and the old tokens stay stored.
                    AppSettings.ServiceAccessToken = "";
                    AppSettings.ServiceRefreshToken = "";
                    AppSettings.ServiceAccessTokenExpiryDate = null;
                    AppSettings.StoredTokenEventMainID = null;

                    AppLogger.Info("Successfully revoked user token");

                    _returnObj.AuthResultStatus = AuthResultCode.Successful;

                    return _returnObj;
                }
                finally
                {
                    ReleaseLock();
                }
            });
        }


        /// <summary>
        /// Returns true when a usable access token is stored, refreshing it first if it expires
        /// within ten minutes. It returns false when no token exists or the refresh fails. Every
        /// exception becomes false through the bool overload of WrapSyncTryCatch.
        /// </summary>
        public static async Task<bool> EnsureLiveToken()
        {
            return await WrapSyncTryCatch("AuthManager EnsureLiveToken", async () =>
            {
                String _accessToken = AppSettings.ServiceAccessToken;
                // An empty access token means no login has happened or the tokens were cleared by
                // RevokeToken or by an invalid_token response.
                if (!String.IsNullOrEmpty(_accessToken))
                {
                    AuthReturnObj _authResult = null;
                    try
                    {
                        // The lock covers both the expiry check and the refresh, so concurrent
                        // callers refresh only once: a second caller waits, then sees the new
                        // expiry and skips the refresh.
                        await AcquireLock();
                        // Refreshes early, with a ten-minute margin. For example, a token expiring
                        // in 300 seconds is before now plus 600 seconds, so it is renewed, while
                        // one expiring in 3600 seconds is left alone.
                        if (AppSettings.ServiceAccessTokenExpiryDate.Value < (DateTime.UtcNow.AddMinutes(10)))
                        {
                            AppLogger.Info($"Token is expiring in {(AppSettings.ServiceAccessTokenExpiryDate.Value - DateTime.UtcNow).TotalSeconds} seconds, renewing token now");
                            _authResult = await RefreshAccessToken();
                        }
                    }
                    finally
                    {
                        ReleaseLock();
                    }

                    // A null result means no refresh was needed. The result is checked after the
                    // lock is released, because only reading it needs no lock.
                    if (_authResult != null)
                    {
                        if (_authResult.AuthResultStatus == AuthResultCode.Successful)
                        {
                            // Only the local copy is updated, and the method returns true below.
                            // Callers read the new token from AppSettings themselves.
                            _accessToken = AppSettings.ServiceAccessToken;
                        }
                        else if ((_authResult.AuthResultStatus == AuthResultCode.NotAuthenticated) || (_authResult.AuthResultStatus == AuthResultCode.BadRequest))
                        {
                            AppLogger.Error($"Token refresh not authenticated");
                            return false;
                        }
                        else
                        {
                            AppLogger.Warn($"Token refresh failed");
                            return false;
                        }
                    }

                }
                else
                {
                    AppLogger.Error($"No token is available to create secure webclient, the secured request using this webclient will fail");
                    return false;
                }

                return true;
            });
        }
        /// <summary>
        /// Last header built, reused while the stored access token string stays the same.
        /// </summary>
        private static AuthenticationHeaderValue m_httpAuthorizationHeaderCache = null;
        /// <summary>
        /// Returns a Bearer header for the current access token, or null when EnsureLiveToken
        /// reports no usable token. Callers must handle null.
        /// </summary>
        public static async Task<AuthenticationHeaderValue> GetServiceAuthorizationHeader()
        {
            var _liveToken = await EnsureLiveToken().ConfigureAwait(false);
            if (_liveToken)
            {
                // Rebuilt only when the stored token no longer matches the cached header's
                // parameter. After a refresh the token string differs, so a new header is made.
                if ((m_httpAuthorizationHeaderCache == null) || (m_httpAuthorizationHeaderCache.Parameter != AppSettings.ServiceAccessToken))
                {
                    m_httpAuthorizationHeaderCache = new AuthenticationHeaderValue("Bearer", AppSettings.ServiceAccessToken);
                }
            }
            else
            {
                // The cache is cleared on failure, so a header for a stale token is never returned
                // after a failed check.
                m_httpAuthorizationHeaderCache = null;
            }

            return m_httpAuthorizationHeaderCache;
        }

        /// <summary>
        /// Runs an authentication call and maps every exception to an AuthReturnObj status, so the
        /// public methods never throw. Rejected grants map to NotAuthenticated, other server errors
        /// to BadRequest, and transport problems, timeouts and unknown errors to ServerUnreachable.
        /// </summary>
        private static async Task<AuthReturnObj> WrapSyncTryCatch(string functionIdentifier, Func<Task<AuthReturnObj>> functionToExecute)
        {
            AuthReturnObj _returnObj = new AuthReturnObj();
            try
            {
                return await functionToExecute();
            }
            catch (HttpClientExtension.HttpStatusCodeException webEx)
            {
                try
                {
                    string _responseString = await webEx.Response.Content.ReadAsStringAsync();
                    var _responseObj = JObject.Parse(_responseString);
                    // An error of invalid_grant means the credentials or refresh token were
                    // rejected. For example, a body with error "invalid_grant" and
                    // error_description "expired" gives NotAuthenticated with the message
                    // "expired".
                    if ((_responseObj["error"] != null) && ((string)_responseObj["error"] == "invalid_grant"))
                    {
                        AppLogger.Warn($"{functionIdentifier} failed with web error (NotAuthenticated) {webEx.ToString()}");
                        _returnObj.AuthResultStatus = AuthResultCode.NotAuthenticated;
                        _returnObj.AuthErrorMessage = (string)_responseObj["error_description"];
                        return _returnObj;
                    }
                    else
                    {
                        AppLogger.Warn($"{functionIdentifier} failed with web error (malformed request likely) {webEx.ToString()}");
                        _returnObj.AuthResultStatus = AuthResultCode.BadRequest;
                        _returnObj.AuthErrorMessage = (string)_responseObj["error_description"];
                        return _returnObj;
                    }
                }
                catch(Exception ex)
                {
                    // Reached when the body is not valid JSON. The request is still reported as
                    // BadRequest, with a fixed message.
                    AppLogger.Warn($"{functionIdentifier} Failed to Parse Web Exception Response: {ex.ToString()} \nFor web error: {webEx.ToString()}");
                    _returnObj.AuthResultStatus = AuthResultCode.BadRequest;
                    _returnObj.AuthErrorMessage = "Cannot parse json return object from response string";
                    return _returnObj;
                }
            }
            catch (WebException webEx)
            {
                // Bad token causes unknown exception on web service side
                if (webEx.Status == WebExceptionStatus.UnknownError)
                {
                    var _wwwAuthenticateHeader = webEx.Response?.Headers["WWW-Authenticate"];
                    // An invalid_token challenge in WWW-Authenticate means the stored tokens are
                    // no longer accepted, so they are cleared below and EnsureLiveToken then
                    // reports no token until the user logs in again.
                    if (!String.IsNullOrEmpty(_wwwAuthenticateHeader) && _wwwAuthenticateHeader.Contains("error=\"invalid_token\""))
                    {
                        AppLogger.Warn($"{functionIdentifier} failed with web error (NotAuthenticated) {webEx.ToString()}");
                        _returnObj.AuthResultStatus = AuthResultCode.NotAuthenticated;
                        _returnObj.AuthErrorMessage = "invalid refresh token";

                        //Invalidate tokens
                        AppSettings.ServiceAccessToken = "";
                        AppSettings.ServiceRefreshToken = "";
                        AppSettings.ServiceAccessTokenExpiryDate = null;
                        AppSettings.StoredTokenEventMainID = null;

                        return _returnObj;
                    }
                    else
                    {
                        // Without a response there is no stream and the string stays null, so the
                        // parse below fails into the inner catch and the result is BadRequest.
                        var responseStream = webEx.Response?.GetResponseStream();

                        string _exceptionResponseString = null; 
                        if (responseStream != null)
                        {
                            // Disposing the reader also closes the response stream.
                            using (var reader = new StreamReader(responseStream))
                            {
                                _exceptionResponseString = reader.ReadToEnd();
                            }
                        }

                        try
                        {
                            var _responseObj = JObject.Parse(_exceptionResponseString);
                            if ((_responseObj["error"] != null) && ((string)_responseObj["error"] == "invalid_grant"))
                            {
                                AppLogger.Warn($"{functionIdentifier} failed with web error (NotAuthenticated) {webEx.ToString()}");
                                _returnObj.AuthResultStatus = AuthResultCode.NotAuthenticated;
                                _returnObj.AuthErrorMessage = (string)_responseObj["error_description"];
                                return _returnObj;
                            }
                            else
                            {
                                AppLogger.Warn($"{functionIdentifier} failed with web error (malformed request likely) {webEx.ToString()}");
                                _returnObj.AuthResultStatus = AuthResultCode.BadRequest;
                                _returnObj.AuthErrorMessage = (string)_responseObj["error_description"];
                                return _returnObj;
                            }
                        }
                        catch (Exception ex)
                        {
                            AppLogger.Warn($"{functionIdentifier} Failed to Parse Web Exception Response: {ex.ToString()} \nFor web error: {webEx.ToString()} - \n With Web Exception Response: {_exceptionResponseString}");
                            _returnObj.AuthResultStatus = AuthResultCode.BadRequest;
                            _returnObj.AuthErrorMessage = "Cannot parse json return object from response string";
                            return _returnObj;
                        }
                    }
                }
                else
                {
                    // Any WebException status other than UnknownError, such as a connection
                    // failure, is treated as the server being unreachable.
                    AppLogger.Debug("Error in revoking token : " + webEx.ToString());
                    _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                    return _returnObj;
                }
            }
            catch (TaskCanceledException ex)
            {
                CancellationToken ct = ex.CancellationToken;
                // The log level depends on whether the token reports a cancellation request, but
                // the result is ServerUnreachable either way.
                if (ct.IsCancellationRequested)
                {
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {ex.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {ex.ToString()}");
                }
                _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                return _returnObj;
            }
            catch (TimeoutException ex)
            {
                AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {ex.ToString()}");
                _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                return _returnObj;
            }
            catch (HttpRequestException ex)
            {
                AppLogger.Warn($"{functionIdentifier} HttpRequestException {ex.ToString()}");
                _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                return _returnObj;
            }
            catch (AggregateException ex)
            {
                LogInnerException(functionIdentifier, ex);
                _returnObj.AuthErrorMessage = "Aggregate Exception";
                _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                return _returnObj;
            }
            catch (Exception ex)
            {
                // Exceptions are told apart here only by their message text. For the App Transport
                // Security text, the result is ServerUnreachable with a dedicated message.
                if (ex.Message.Contains("The resource could not be loaded because the App Transport Security"))
                {
                    AppLogger.Warn($"{functionIdentifier} App Transport Security Policy Exception {ex.ToString()}");
                    _returnObj.AuthErrorMessage = "App Transport Security Policy Exception";
                    _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                    return _returnObj;
                }
                else if (ex.Message == "Token refresh not authenticated")
                {
                    AppLogger.Warn($"{functionIdentifier} Invalid Authentication Token {ex.ToString()}");
                    _returnObj.AuthResultStatus = AuthResultCode.NotAuthenticated;
                    _returnObj.AuthErrorMessage = "Invalid Authentication Token";
                    return _returnObj;
                }
                else //unhandled exception
                {
                    AppLogger.Error($"{functionIdentifier} failed with error {ex.ToString()}");
                    _returnObj.AuthErrorMessage = "Unhandled exception";
                    _returnObj.AuthResultStatus = AuthResultCode.ServerUnreachable;
                    return _returnObj;
                }
            }
        }

        /// <summary>
        /// Same exception handling as the overload above, but for bool results: every caught
        /// exception yields false, and the exception type only sets the log level and wording.
        /// </summary>
        private static async Task<bool> WrapSyncTryCatch(string functionIdentifier, Func<Task<bool>> functionToExecute)
        {
            try
            {
                return await functionToExecute();
            }
            catch (HttpClientExtension.HttpStatusCodeException webEx)
            {
                AppLogger.Warn($"{functionIdentifier} failed with web error {webEx.ToString()}");
                return false;
            }
            catch (WebException webEx)
            {
                // Unlike the AuthReturnObj overload, WebException is not inspected here, so an
                // invalid_token response does not clear the stored tokens on this path.
                AppLogger.Warn($"{functionIdentifier} - {webEx.ToString()}");
                return false;
            }
            catch (TaskCanceledException ex)
            {
                CancellationToken ct = ex.CancellationToken;
                if (ct.IsCancellationRequested)
                {
                    AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {ex.ToString()}");
                }
                else
                {
                    AppLogger.Warn($"{functionIdentifier} - {ex.ToString()}");
                }
                return false;
            }
            catch (TimeoutException ex)
            {
                AppLogger.Info($"{functionIdentifier} - HttpClient TaskAutoCanceled/Timeout: {ex.ToString()}");
                return false;
            }
            catch (HttpRequestException ex)
            {
                AppLogger.Warn($"{functionIdentifier} - {ex.ToString()}");
                return false;
            }
            catch (AggregateException ex)
            {
                LogInnerException(functionIdentifier, ex);
                return false;
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("The resource could not be loaded because the App Transport Security"))
                {
                    AppLogger.Warn($"{functionIdentifier} - {ex.ToString()}");
                }
                else
                {
                    AppLogger.Error($"{functionIdentifier} failed with error {ex.ToString()}");
                }

                return false;
            }
        }

        /// <summary>
        /// Flatten unwraps nested AggregateExceptions, so each inner exception is logged once, at a
        /// level chosen by its type, matching the handling in the WrapSyncTryCatch catch blocks.
        /// </summary>
        private static void LogInnerException(string functionIdentifier, AggregateException ex)
        {
            foreach (var innerEx in ex.Flatten().InnerExceptions)
            {
                if (innerEx is HttpClientExtension.HttpStatusCodeException)
                {
                    AppLogger.Warn($"HttpStatusCodeException - {functionIdentifier} failed with error {innerEx.ToString()}");
                }
                else if (innerEx is WebException)
                {
                    AppLogger.Warn($"WebException - {functionIdentifier} failed with error {innerEx.ToString()}");
                }
                else if (innerEx is TaskCanceledException)
                {
                    AppLogger.Warn($"TaskCanceledException - {functionIdentifier} failed with error {innerEx.ToString()}");
                }
                else if (innerEx is TimeoutException)
                {
                    AppLogger.Info($"TimeoutException - {functionIdentifier} failed with error {innerEx.ToString()}");
                }
                else if (innerEx is HttpRequestException)
                {
                    AppLogger.Warn($"HttpRequestException - {functionIdentifier} failed with error {innerEx.ToString()}");
                }
                else if (innerEx != null)
                {
                    // Matches the App Transport Security check in the wrappers: such failures are
                    // logged as warnings, and any other exception as an error.
                    if (innerEx.Message.Contains("The resource could not be loaded because the App Transport Security"))
                    {
                        AppLogger.Warn($"Exception - {functionIdentifier} failed with error {innerEx.ToString()}");
                    }
                    else
                    {
                        AppLogger.Error($"Exception - {functionIdentifier} failed with error {innerEx.ToString()}");
                    }
                }
                else
                {
                    AppLogger.Error($"Unknown Inner Exception - {functionIdentifier} failed with error {innerEx.ToString()} - {innerEx.Message}");
                }
            }
        }
    }
}
