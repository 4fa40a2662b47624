/*
 * Downloads reference data from the web service and stores it locally. CategorySync fetches the
 * categories and processes the response. Under a shared lock it then records the download status
 * and runs and clears the pending completion or failure handler. ProgramAndEventSync is a lazily
 * created singleton whose PerformSync runs the program sync and, only if that succeeds, the event
 * sync, folding their progress into one 0–1 figure and raising a completed or failed event at the
 * end. Both syncs upsert local rows keyed by the server's MainSystemID and download images whose
 * flattened local path has changed; the event sync also retires local events the server no longer
 * lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using SQLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;

namespace MelviTec
{
    public static partial class SyncManager
    {
        //Sequence of the syncs in this enum shouldn't be changed. In the docs we mention that the syncs follow this particular sequence
        //1. There are no dependencies between the syncs
        //2. There could be one UserExam amongst multiple users on the device
        public enum TableSyncType
        {
            Exam,
            UserExam,
            Activity,
            UserActivity,
            QuestionSeriesAndDocument,
            QuestionAnswerAndMultimedia
        }

        public partial class CategorySync
        {
            /// <summary>
            /// A single lock object shared by every CategorySync instance, since it is static.
            /// Status changes and the calling and clearing of deferred handlers happen under it, so
            /// they do not interleave across threads.
            /// </summary>
            static object m_locker = new object();
            /// <summary>
            /// Download state of the categories; the code below sets FullyDownloaded after a
            /// successful download and NotDownloaded after any caught failure.
            /// </summary>
            enum CategoryDownloadStatus
            {
                NotDownloaded,
                CurrentlyDownloading,
                FullyDownloaded,
            }

            /// <summary>
            /// Fetches the categories, hands the raw response to ProcessDownloadedCategoryData and
            /// marks the download complete. Every caught exception ends in TriggerFailureHandler,
            /// so a caller waiting on a deferred handler hears back on both paths. The typed
            /// catches differ only in how they log.
            /// </summary>
            async Task InternalDownloadCategory()
            {
                try
                {
                    string response = await WebserviceHelper.GetCategories();

                    ProcessDownloadedCategoryData(response);

                    // The status is set before the handler runs, so a handler that checks it
                    // already sees FullyDownloaded.
                    lock (m_locker)
                    {
                        m_downloadStatus = CategoryDownloadStatus.FullyDownloaded;

                        if (m_defferedCompletionHandler != null)
                            m_defferedCompletionHandler();

                        // Cleared after the call so a later download does not invoke the same
                        // handler again.
                        m_defferedCompletionHandler = null;
                    }
                }
                catch (HttpClientExtension.HttpStatusCodeException ex)
                {
                    HandleWebException(ex, nameof(InternalDownloadCategory));

                    TriggerFailureHandler();
                }
                catch (WebException ex)
                {
                    AppLogger.Warn(ex.ToString(), nameof(InternalDownloadCategory));

                    TriggerFailureHandler();
                }
                catch (TaskCanceledException ex)
                {
                    // A requested cancellation on the token is treated as an expected cancel or
                    // timeout and logged as information; any other cancellation is logged as a
                    // warning.
                    if (ex.CancellationToken.IsCancellationRequested)
                    {
                        AppLogger.Info("HttpClient TaskAutoCanceled/Timeout: " + ex.ToString(), nameof(InternalDownloadCategory));
                    }
                    else
                    {
                        AppLogger.Warn(ex.ToString(), nameof(InternalDownloadCategory));
                    }

                    TriggerFailureHandler();
                }
                catch (TimeoutException ex)
                {
                    AppLogger.Warn(ex.ToString(), nameof(InternalDownloadCategory));

                    TriggerFailureHandler();
                }
                catch (HttpRequestException ex)
                {
                    AppLogger.Warn("System.Net.Http.HttpRequestException: " + ex.ToString(), nameof(InternalDownloadCategory));

                    TriggerFailureHandler();
                }
                catch (Exception ex)
                {
                    // Any other error, including one thrown while processing the response, is
                    // logged as an error and passed to the shared sync error handling before the
                    // failure handler runs.
                    AppLogger.Error("Failed when downloading Category: " + ex.ToString(), nameof(InternalDownloadCategory));

                    await SyncManager.HandleSyncError();

                    TriggerFailureHandler();
                }
            }


            /// <summary>
            /// Resets the status so the categories count as not downloaded, then runs and clears
            /// the pending failure handler under the same lock as the success path.
            /// </summary>
            void TriggerFailureHandler()
            {
                lock (m_locker)
                {
                    m_downloadStatus = CategoryDownloadStatus.NotDownloaded;

                    if (m_defferedFailureHandler != null)
                        m_defferedFailureHandler();

                    m_defferedFailureHandler = null;
                }
            }
        }

        /// <summary>
        /// Synchronises programs and their events from the web service into local storage and
        /// reports progress and outcome through events.
        /// </summary>
        public class ProgramAndEventSync
        {
            #region Singleton Instance

            static ProgramAndEventSync m_instance;
            /// <summary>
            /// Created on first access and reused afterwards.
            /// </summary>
            public static ProgramAndEventSync Instance
            {
                get
                {
                    if (m_instance == null)
                        m_instance = new ProgramAndEventSync();

                    return m_instance;
                }
            }

            /// <summary>
            /// Private so instances come only from Instance; starts idle with no recorded sync.
            /// </summary>
            private ProgramAndEventSync()
            {
                IsSyncing = false;
                LastSyncTime = null;
            }

            #endregion

            #region Properties

            /// <summary>
            /// True from the start of PerformSync until its finally block runs.
            /// </summary>
            public bool IsSyncing { get; set; }
            /// <summary>
            /// UTC time of the last sync in which both the program and the event parts succeeded;
            /// null until then.
            /// </summary>
            public DateTime? LastSyncTime { get; set; }
            /// <summary>
            /// Overall progress from 0 to 1, with programs filling 0–0.4 and events 0.4–1.
            /// </summary>
            public float SyncProgress { get; set; }

            #endregion

            #region Public Event

            /// <summary>
            /// Handlers read SyncProgress, because EventArgs.Empty carries no data.
            /// </summary>
            public event EventHandler<EventArgs> SyncProgressUpdated;
            /// <summary>
            /// Exactly one of these two is raised at the end of each PerformSync.
            /// </summary>
            public event EventHandler<EventArgs> SyncCompleted;
            public event EventHandler<EventArgs> SyncFailed;

            #endregion

            /// <summary>
            /// Stores the value before raising the event so subscribers read the new figure.
            /// </summary>
            void UpdateAndReportProgress(float aProgress)
            {
                SyncProgress = aProgress;

                if (SyncProgressUpdated != null)
                    SyncProgressUpdated(this, EventArgs.Empty);
            }

            /// <summary>
            /// Returns the value that SyncManager.WrapSyncTryCatch reports for the combined sync.
            /// The two flags are captured by the lambda and read again in finally, so the outcome
            /// events depend on them and not on the returned value.
            /// </summary>
            public async Task<bool> PerformSync()
            {
                bool _programSyncSuccessful = false;
                bool _eventSyncSuccessful = false;

                IsSyncing = true;

                try
                {
                    //Trying to download the program data
                    var programSyncResult = await SyncManager.WrapSyncTryCatch(
                        $"{nameof(ProgramAndEventSync)}.{nameof(PerformSync)}",
                        async () =>
                        {
                            //Adding an arbitrary estimated weight there
                            _programSyncSuccessful = await SyncProgramData((float aProgress) =>
                            {
                                // Program progress is scaled into 0–0.4; for example, 0.5 within
                                // the program sync gives 0.2 overall.
                                UpdateAndReportProgress(aProgress * 0.4f);
                            });

                            //Trying to download the event data only after the program sync does not have any errors
                            if (_programSyncSuccessful)
                            {
                                _eventSyncSuccessful = await SyncEventData((float aProgress) =>
                                {
                                    // Event progress fills 0.4–1; for example, 0.5 within the
                                    // event sync gives 0.4 + 0.3 = 0.7 overall.
                                    UpdateAndReportProgress(0.4f + aProgress * 0.6f);
                                });
                            }

                            // The sync succeeds only when both parts do; the finally block judges
                            // the events from the same two flags.
                            return _programSyncSuccessful && _eventSyncSuccessful;
                        });
                    return programSyncResult;
                }
                finally
                {
                    // Both flags start false. If the program sync fails, the event sync is
                    // skipped, or an exception escapes before the flags are set, SyncFailed is
                    // raised.
                    if (_programSyncSuccessful && _eventSyncSuccessful)
                    {
                        LastSyncTime = DateTime.UtcNow;

                        if (SyncCompleted != null)
                            SyncCompleted(this, EventArgs.Empty);
                    }
                    else
                    {
                        if (SyncFailed != null)
                            SyncFailed(this, EventArgs.Empty);
                    }

                    // Reset last, after the outcome event handlers have run.
                    IsSyncing = false;
                }
            }


            #region Private Function

            /// <summary>
            /// Upserts programs from the server list and downloads logos whose local path changed.
            /// It reports 0.1 before the downloads and climbs to 1. Returns false when the response
            /// is null, empty or not a JSON array.
            /// </summary>
            private async Task<bool> SyncProgramData(Action<float> ProgressChangedHandler)
            {
                var syncProgramDataResult = await SyncManager.WrapSyncTryCatch(
                    $"{nameof(ProgramAndEventSync)}.{nameof(SyncProgramData)}",
                    async () =>
                    {
                        AppLogger.Debug("Syncing Program Data", nameof(SyncProgramData));

                        //1. Get All the programs from Web Service
                        float _totalProgress;

                        // Remote program ID to local relative logo path, or an empty string when
                        // the server gives no logo path.
                        var _mainSystemIDToLogoPathMap = new Dictionary<int, string>();
                        // Remote program ID to logo download URL; it is read only for programs
                        // queued for download.
                        var _mainSystemIDToDownloadURLMap = new Dictionary<int, string>();
                        // Holds the stored rows plus any new programs added below; all are saved
                        // together after the loop.
                        var _localProgramList = Program.GetAllPrograms();
                        var _logoToDownloadProgramList = new List<Program>();

                        string programListFromServer = await WebserviceHelper.GetProgramList();

                        if (programListFromServer != null && programListFromServer != "")
                        {
                            if (!Utility.TryParseJsonArray($"{nameof(ProgramAndEventSync)}.{nameof(SyncProgramData)}", programListFromServer, out JArray programListFromServerJsonArray))
                                return false;

                            foreach (JObject programJson in programListFromServerJsonArray)
                            {
                                int _remoteProgramID = programJson.Value<int>("ProgramID");
                                // Matched by the server ID kept in MainSystemID, not by the local
                                // ProgramID.
                                Program _matchingLocalProgram = _localProgramList.Where(x => x.MainSystemID == _remoteProgramID).FirstOrDefault();

                                // A new program starts with an empty logo path, so any non-empty
                                // server logo path queues a download for it.
                                if (_matchingLocalProgram == null)
                                {
                                    _matchingLocalProgram = new Program();
                                    _matchingLocalProgram.MainSystemID = _remoteProgramID;
                                    _matchingLocalProgram.LogoImagePath = "";
                                    _localProgramList.Add(_matchingLocalProgram);
                                }

                                // Dictionary.Add throws ArgumentException when the server lists
                                // the same ProgramID twice.
                                _mainSystemIDToDownloadURLMap.Add(_remoteProgramID, programJson.Value<string>("LogoImageDownloadURL"));

                                string _serverLogoPath = programJson.Value<string>("LogoImageFilePath");
                                if (!string.IsNullOrEmpty(_serverLogoPath))
                                {
                                    // Runs of slashes or backslashes become one underscore, so the
                                    // file sits directly in the asset folder; for example,
                                    // "logos//a/b.png" becomes "logos_a_b.png" under
                                    // AppConfig.AssetFolderRelativePath.
                                    string _localLogoPath = Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(_serverLogoPath, @"[/\\]+", "_"));

                                    _mainSystemIDToLogoPathMap.Add(_remoteProgramID, _localLogoPath);

                                    // A logo is downloaded only when the computed path differs
                                    // from the stored one, so an unchanged server path skips the
                                    // download.
                                    if (_matchingLocalProgram.LogoImagePath != _localLogoPath)
                                    {
                                        _logoToDownloadProgramList.Add(_matchingLocalProgram);
                                    }
                                }
                                else
                                {
                                    // With no server logo path the program is not queued, and its
                                    // stored LogoImagePath is left as it is.
                                    _mainSystemIDToLogoPathMap.Add(_remoteProgramID, "");
                                }

                                _matchingLocalProgram.ProgramName = programJson.Value<string>("ProgramName");
                                _matchingLocalProgram.ProgramCode = programJson.Value<string>("ProgramCode");
                            }

                            // Saved before any logo download, so names, codes and new rows persist
                            // even if a download later fails. LogoImagePath is set per program
                            // only after its file arrives.
                            Program.SaveAll(_localProgramList);
                        }
                        else
                        {
                            // A null or empty list saves nothing and fails the program sync, which
                            // in turn keeps PerformSync from starting the event sync.
                            return false;
                        }

                        int _logoToDownloadProgramCount = _logoToDownloadProgramList.Count;

                        // Reporting 0.1 marks the list as processed; the remaining 0.9 is shared
                        // equally among the logo files.
                        if (_logoToDownloadProgramCount > 0)
                        {
                            (ProgressChangedHandler)?.Invoke(0.1f);

                            _totalProgress = 0.1f;
                            int _downloadCompletedCount = 0;

                            foreach (Program _logoProgram in _logoToDownloadProgramList)
                            {
                                AppLogger.Debug($"Downloading program logo for program {_logoProgram.ProgramName}", nameof(SyncProgramData));

                                string _serverDownloadURL = _mainSystemIDToDownloadURLMap[_logoProgram.MainSystemID];
                                string _programLogoRelativePath = _mainSystemIDToLogoPathMap[_logoProgram.MainSystemID];
                                string _logoAbsolutePath = FileUtility.GetAbsoluteFilePath(_programLogoRelativePath);
                                string _logoDirectory = Path.GetDirectoryName(_logoAbsolutePath);

                                // Any existing file at the target path is removed before the
                                // download writes it again.
                                if (File.Exists(_logoAbsolutePath))
                                    File.Delete(_logoAbsolutePath);

                                FileUtility.EnsureDirectoryExist(_logoDirectory, true);

                                var downloader = new ProgressHttpClient();

                                await downloader.DownloadFileAsync(_serverDownloadURL, _logoAbsolutePath, (sender, e) =>
                                {
                                    if (ProgressChangedHandler != null)
                                    {
                                        // When the total size is unknown the nullable division
                                        // gives null, which is reported as no progress within the
                                        // current file.
                                        var _partialProgress = e.TotalBytesReceived / (double?)e.TotalBytesToReceive;
                                        var _currentFileProgress = (float)(_partialProgress ?? 0);
                                        // Completed files plus the fraction of the current file,
                                        // divided by the file count. For example, with 3 logos, 1
                                        // done and the current one half received: 0.1 + 0.9 * 1.5
                                        // / 3 = 0.55.
                                        _totalProgress = 0.1f + 0.9f * (_downloadCompletedCount + _currentFileProgress) / _logoToDownloadProgramCount;
                                        ProgressChangedHandler(_totalProgress);
                                    }
                                });

                                // Incremented only after the await returns, so progress for the
                                // next file starts from the new count.
                                _downloadCompletedCount++;

                                // The path is recorded only after the file has downloaded, so an
                                // interrupted download keeps the old path and the logo is queued
                                // again on the next sync.
                                _logoProgram.LogoImagePath = _programLogoRelativePath;
                                _logoProgram.Save();

                                AppLogger.Debug($"Finished downloading and saving program logo for program {_logoProgram.ProgramName}", nameof(SyncProgramData));
                            }

                            // Reports completion even if the last callback stopped short, for
                            // example when file sizes were unknown.
                            if (ProgressChangedHandler != null)
                                ProgressChangedHandler(1.0f);
                        }
                        else
                        {
                            // With nothing to download, the program part jumps straight to full
                            // progress.
                            if (ProgressChangedHandler != null)
                                ProgressChangedHandler(1.0f);
                        }

                        return true;
                    });
                return syncProgramDataResult;
            }

            /// <summary>
            /// Upserts published events from the server, links each one to its local program and
            /// downloads changed cover images. Events missing from the response are marked as
            /// retired. Returns false on a null, empty or non-array response.
            /// </summary>
            private async Task<bool> SyncEventData(Action<float> ProgressChangedHandler)
            {
                var syncEventDataResult = await SyncManager.WrapSyncTryCatch(
                    $"{nameof(ProgramAndEventSync)}.{nameof(SyncEventData)}",
                    async () =>
                    {
                        AppLogger.Debug("Syncing Event Data", nameof(SyncEventData));

                        //1. Get All the published program events from Web Service
                        float _totalProgress;

                        var _localEventList = ProgramEvent.GetAllProgramEvents();
                        var _localProgramList = Program.GetAllPrograms();
                        var _mainSystemIDToCoverPathMap = new Dictionary<int, string>();
                        var _mainSystemIDToDownloadURLMap = new Dictionary<int, string>();
                        var _coverToDownloadEventList = new List<ProgramEvent>();
                        var _remoteEventIDList = new List<int>();

                        // Maps the server program ID to the local ProgramID. The map is built from
                        // stored programs, so the program sync must have saved them first.
                        var _remoteToLocalProgramIDMap = _localProgramList.ToDictionary(x => x.MainSystemID, x => x.ProgramID);

                        string eventListFromServer = await WebserviceHelper.GetPublishedProgramEventList();

                        if (eventListFromServer != null && eventListFromServer != "")
                        {
                            if (!Utility.TryParseJsonArray($"{nameof(ProgramAndEventSync)}.{nameof(SyncEventData)}", eventListFromServer, out JArray eventListFromServerJsonArray))
                                return false;

                            foreach (JObject eventJson in eventListFromServerJsonArray)
                            {
                                int _remoteEventID = eventJson.Value<int>("ProgramEventID");
                                ProgramEvent _matchingLocalProgram = _localEventList.Where(x => x.MainSystemID == _remoteEventID).FirstOrDefault();

                                if (_matchingLocalProgram == null)
                                {
                                    _matchingLocalProgram = new ProgramEvent();
                                    _matchingLocalProgram.MainSystemID = _remoteEventID;
                                    _matchingLocalProgram.CoverImageFilePath = "";
                                    _localEventList.Add(_matchingLocalProgram);
                                }

                                _matchingLocalProgram.EventName = eventJson.Value<string>("EventName");
                                // The indexer throws KeyNotFoundException when an event refers to
                                // a program that is not stored locally.
                                _matchingLocalProgram.ProgramID = _remoteToLocalProgramIDMap[eventJson.Value<int>("ProgramID")];
                                _matchingLocalProgram.EventStartDate = eventJson.Value<DateTime>("EventStartDate");
                                _matchingLocalProgram.EventEndDate = eventJson.Value<DateTime>("EventEndDate");
                                _matchingLocalProgram.AccessCode = eventJson.Value<string>("AccessCode");
                                _matchingLocalProgram.BadgeDigitCount = eventJson.Value<int>("BadgeDigitCount");
                                // Every event the server lists is made active again, even if an
                                // earlier sync retired it.
                                _matchingLocalProgram.IsRetired = false;

                                // As with programs, Add throws if an event ID repeats in the
                                // response.
                                _mainSystemIDToDownloadURLMap.Add(_remoteEventID, eventJson.Value<string>("CoverImageDownloadURL"));

                                string _serverLogoPath = eventJson.Value<string>("CoverImageRelativePath");
                                if (!string.IsNullOrEmpty(_serverLogoPath))
                                {
                                    string _localLogoPath = Path.Combine(AppConfig.AssetFolderRelativePath, Regex.Replace(_serverLogoPath, @"[/\\]+", "_"));

                                    _mainSystemIDToCoverPathMap.Add(_remoteEventID, _localLogoPath);

                                    // The same rule as for logos applies: a cover is downloaded
                                    // only when its flattened local path differs from the stored
                                    // one, and an empty server path leaves the stored cover path
                                    // untouched.
                                    if (_matchingLocalProgram.CoverImageFilePath != _localLogoPath)
                                    {
                                        _coverToDownloadEventList.Add(_matchingLocalProgram);
                                    }
                                }
                                else
                                {
                                    _mainSystemIDToCoverPathMap.Add(_remoteEventID, "");
                                }

                                // Collected so that retirement can be decided after the downloads.
                                _remoteEventIDList.Add(_remoteEventID);
                            }

                            int _coverToDownloadEventCount = _coverToDownloadEventList.Count;

                            if (_coverToDownloadEventCount > 0)
                            {
                                (ProgressChangedHandler)?.Invoke(0.1f);

                                _totalProgress = 0.1f;
                                int _downloadCompletedCount = 0;

                                foreach (ProgramEvent _coverEvent in _coverToDownloadEventList)
                                {
                                    AppLogger.Debug($"Downloading event cover for event {_coverEvent.EventName}", nameof(SyncEventData));

                                    string _serverDownloadURL = _mainSystemIDToDownloadURLMap[_coverEvent.MainSystemID];
                                    string _eventCoverRelativePath = _mainSystemIDToCoverPathMap[_coverEvent.MainSystemID];
                                    string _coverAbsolutePath = FileUtility.GetAbsoluteFilePath(_eventCoverRelativePath);
                                    string _coverDirectory = Path.GetDirectoryName(_coverAbsolutePath);

                                    if (File.Exists(_coverAbsolutePath))
                                        File.Delete(_coverAbsolutePath);

                                    FileUtility.EnsureDirectoryExist(_coverDirectory, true);

                                    var downloader = new ProgressHttpClient();

                                    await downloader.DownloadFileAsync(_serverDownloadURL, _coverAbsolutePath, (sender, e) =>
                                    {
                                        if (ProgressChangedHandler != null)
                                        {
                                            var _partialProgress = e.TotalBytesReceived / (double?)e.TotalBytesToReceive;
                                            var _currentFileProgress = (float)(_partialProgress ?? 0);
                                            // Uses the same weighting as program logos: 0.1 plus
                                            // 0.9 times the completed share of cover files.
                                            _totalProgress = 0.1f + 0.9f * (_downloadCompletedCount + _currentFileProgress) / _coverToDownloadEventCount;
                                            ProgressChangedHandler(_totalProgress);
                                        }
                                    });

                                    _downloadCompletedCount++;

                                    // Each event with a new cover is saved as soon as its file
                                    // arrives; all events are saved again with SaveAll below.
                                    _coverEvent.CoverImageFilePath = _eventCoverRelativePath;
                                    _coverEvent.Save();

                                    AppLogger.Debug($"Finished downloading and saving event cover for event {_coverEvent.EventName}", nameof(SyncEventData));
                                }

                                if (ProgressChangedHandler != null)
                                    ProgressChangedHandler(1.0f);
                            }
                            else
                            {
                                if (ProgressChangedHandler != null)
                                    ProgressChangedHandler(1.0f);
                            }

                            //If a certain event that existed in the local database is no longer included in the remote database, retire it.
                            List<ProgramEvent> retiredEventList = _localEventList.Where(x => !_remoteEventIDList.Contains(x.MainSystemID)).ToList();
                            // Local events whose MainSystemID did not appear in the response are
                            // kept but flagged, not deleted.
                            foreach (ProgramEvent retiredEvent in retiredEventList)
                            {
                                retiredEvent.IsRetired = true;
                            }

                            // Writes all local events, whether new, updated or retired, in one
                            // call after every cover is downloaded.
                            ProgramEvent.SaveAll(_localEventList);
                        }
                        else
                        {
                            // A null or empty response leaves local events unchanged and fails the
                            // event sync.
                            return false;
                        }

                        return true;
                    });
                return syncEventDataResult;
            }

            #endregion
        }
    }
}
