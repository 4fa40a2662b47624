/*
 * Runs a SCORM package viewer for one user's learning activity. The constructor loads the user,
 * module, item and progress records and starts the package download if the package folder is
 * absent. StartWebserver serves the viewer page, jQuery, PDF viewer files and package files over a
 * local HTTP listener. The page calls back through HandleScriptMessage, which dispatches on a JSON
 * "action" to handlers that return SCO URLs and neighbours, build the CMI data tree for a SCO, or
 * write a committed CMI tree back to item, objective and interaction records. All handlers share
 * the item lists loaded once in the constructor, so a commit changes the objects that later reads
 * return.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Linq;
using System.Threading.Tasks;
using LocalWebServer;
using System.Web;
using MelviTec.BusinessModel;

namespace MelviTec.ViewModel
{
    public partial class SCORMViewerViewModel
    {
        #region Constants

        /// <summary>
        /// StartWebserver prepends LocalIPAddress to this value to build the listener prefix, so
        /// the address string must supply whatever comes before the port; the path part "/scorm/"
        /// is what HandleWebRequest expects every raw URL to start with.
        /// </summary>
        public const string ScormViewerDirectoryURL = ":8080/scorm/";
        /// <summary>
        /// The viewer page path under the same prefix; HandleWebRequest maps it, ignoring case, to
        /// ScormViewer.html in the bundle's WebPartResources folder.
        /// </summary>
        public const string ScormViewerPageURL = ":8080/scorm/ScormViewer.html";

        #endregion Constants

        public string Title { get; private set; }
        public WebServer Webserver { get; private set; }
        public User User { get; private set; }
        /// <summary>
        /// The module definition; its RelativePackageFolderPath is the root for every package file
        /// served and for the downloaded check in the constructor.
        /// </summary>
        public SCORMModule ScormModule { get; private set; }
        /// <summary>
        /// The user's progress row for this module, looked up by activity and module id; its
        /// UserSCORMModuleID keys the item rows, accessibility updates and the time total read on
        /// close.
        /// </summary>
        public UserSCORMModule UserScormModule { get; private set; }
        /// <summary>
        /// Per-user progress rows, one for each item of the module, assigned only in the
        /// constructor; handlers find rows by SCORMItemID and change and save them in place, so a
        /// later GetScoApiData call returns what a commit wrote without reloading.
        /// </summary>
        public List<UserSCORMItem> UserScormItemList { get; private set; }
        /// <summary>
        /// Item definitions (type, display order, parent, mastery score, file path); read but never
        /// changed here, and used to resolve SCO ids, ordering and the parent chain during roll-up.
        /// </summary>
        public List<SCORMItem> ScormItemList { get; private set; }
        public LearningActivityAsset AssociatedAsset { get; private set; }
        public UserLearningActivity AssociatedUserLearningActivity { get; private set; }

        /// <summary>
        /// First accessible SCO by DisplayOrder, set by InitializeScormCourse; it stays zero until
        /// that method runs.
        /// </summary>
        public int ScormItemId { get; private set; }
        /// <summary>
        /// True when InitializeScormCourse found more than one accessible SCO; it goes into the
        /// page's initialize call as a JavaScript boolean.
        /// </summary>
        public bool HasMultipleScos { get; private set; }
        public string LocalIPAddress { get; private set; }
        /// <summary>
        /// Reflects only whether the package folder existed when the constructor ran; the shown
        /// code sets it nowhere else.
        /// </summary>
        public bool IsScormModuleDownloaded { get; private set; }
        public event EventHandler<EventArgs> ScormModuleDownloadFinished;
        public event EventHandler<EventArgs> ScormModuleDownloadFailed;

        /// <summary>
        /// Loads records in dependency order: the user module row needs the activity and module
        /// ids, and its item rows need that row's id, so a UserSCORMModule for this activity and
        /// module must already exist before construction.
        /// </summary>
        public SCORMViewerViewModel(UserLearningActivity aUserLearningActivity, SCORMModule aScormModule, string aLocalIPAddress)
        {
            AssociatedUserLearningActivity = aUserLearningActivity;
            User = User.GetUserByUserID(aUserLearningActivity.UserID);
            ScormModule = aScormModule;
            ScormItemList = SCORMItem.GetSCORMItemsBySCORMModuleID(aScormModule.SCORMModuleID);
            UserScormModule = UserSCORMModule.GetUserSCORMModuleByUserLearningActivityIDAndSCORMModuleID(aUserLearningActivity.UserLearningActivityID, aScormModule.SCORMModuleID);
            UserScormItemList = UserSCORMItem.GetUserSCORMItemsByUserSCORMModuleID(UserScormModule.UserSCORMModuleID);
            AssociatedAsset = LearningActivityAsset.GetLearningActivityAssetByLearningActivityAssetID(ScormModule.LearningActivityAssetID);
            Title = AssociatedAsset.AssetName;
            LocalIPAddress = aLocalIPAddress;

            //test to see if the scorm module has already been downloaded
            if (!String.IsNullOrEmpty(ScormModule.RelativePackageFolderPath) && Directory.Exists(FileUtility.GetAbsoluteFilePath(ScormModule.RelativePackageFolderPath)))
            {
                // Both a recorded path and an existing folder are required; a path recorded but
                // deleted from disk counts as not downloaded and starts a new download in the else
                // branch.
                IsScormModuleDownloaded = true;
            }
            else
            {
                IsScormModuleDownloaded = false;
                StreamAssetManager.StreamAsset(AssociatedAsset); //start downloading the package zip
            }
        }

        #region Set up Webserver

        /// <summary>
        /// Creates the server only when none is held, so repeated calls start one listener; each
        /// request on the prefix is routed to HandleWebRequest.
        /// </summary>
        public void StartWebserver()
        {
            if (Webserver == null)
            {
                Webserver = new WebServer(HandleWebRequest, new string[] {LocalIPAddress + ScormViewerDirectoryURL});
                Webserver.Run();
            }
        }

        /// <summary>
        /// Clearing the reference after Close lets StartWebserver build a fresh server later; with
        /// no server held the call does nothing.
        /// </summary>
        public void StopWebserver()
        {
            if (Webserver != null)
            {
                Webserver.Close();
                Webserver = null;
            }
        }

        #endregion Set up Webserver

        #region Scorm logic

        /// <summary>
        /// Builds JavaScript that starts the page's controller on document ready with the first
        /// accessible SCO and a flag for whether several exist. It marks the module started on
        /// first launch, recomputes prerequisite accessibility, then keeps accessible items of SCO
        /// type ordered by DisplayOrder. At least one accessible SCO is required, since element 0
        /// is read without a check. Example: accessible SCOs 7 (order 2) and 3 (order 1) give
        /// ScormItemId 3 and "$(()=&gt;{LMSControl.initialize(3, true);});".
        /// </summary>
        public string InitializeScormCourse()
        {
            string _scormInitializeJavascriptRetVal = null;

            // Only a module with no StartDate is marked, so reopening the viewer leaves an
            // existing start untouched.
            if (UserScormModule.StartDate == null)
            {
                UserScormModule.MarkAsStarted();
            }

            //  Updates the UserSCORMItems in the module based on the Prerequisite logic.
            UserSCORMItem.CalculateAndUpdateIsAccessibleByUserModuleID(UserScormModule.UserSCORMModuleID);

            //  Get List of UserSCORMItemIDs based on what is Accessible
            List<int> _accessibleScormItemIDList = UserScormItemList.Where(x => x.IsAccessible == true).Select(x => x.SCORMItemID).ToList();

            //  Get list of actual SCOS (which are accessible)
            List<SCORMItem> _accessibleScoList = ScormItemList.Where((x) => _accessibleScormItemIDList.Contains(x.SCORMItemID) && x.SCORMItemTypeID == Constant.SCORMItemType.SCO).OrderBy(x => x.DisplayOrder).ToList();

            // The type filter drops aggregation items, so the launch point is always an item of
            // SCO type.
            ScormItemId = _accessibleScoList[0].SCORMItemID;
            HasMultipleScos = _accessibleScoList.Count > 1;
            // Doubled braces are literal braces in string.Format; bool.ToString gives "True" or
            // "False", which is lower-cased to be a valid JavaScript literal.
            _scormInitializeJavascriptRetVal = string.Format("$(()=>{{" +
                                            "LMSControl.initialize({0}, {1});" +
                                            "}});",
                                           ScormItemId,
                                           HasMultipleScos.ToString().ToLower());

            return _scormInitializeJavascriptRetVal;
        }

        #endregion Scorm logic

        #region Web Request Handling

        /// <summary>
        /// Maps each request under /scorm/ to a file: two fixed resources from the bundle's
        /// WebPartResources folder, PDF viewer files from the bundle's PdfWebView folder, and
        /// everything else from the SCORM package folder. The URL is percent-decoded before it is
        /// split, so an encoded slash becomes a path separator. Both file branches confine the
        /// resolved path to their root with IsPathInsideFolder and answer "Invalid URL" otherwise.
        /// </summary>
        private void HandleWebRequest(HttpListenerContext ctx)
        {
            //grab request url
            string _rawUrl = ctx.Request.RawUrl;
            // After decoding, sequences such as %2e%2e reach Path.Combine as "..", which is why
            // the containment checks below compare fully resolved paths.
            _rawUrl = HttpUtility.UrlDecode(_rawUrl);
            // Trimming both ends makes "scorm" the first segment, which the package branch skips.
            // Example: "/scorm/res/a.html" splits to ["scorm","res","a.html"].
            string[] _rawRequestSplit = _rawUrl.Trim('/').Split('/');

            // only valid paths are /scorm/ and beyond
            if (!_rawUrl.ToLower().StartsWith("/scorm/", StringComparison.OrdinalIgnoreCase))
            {
                WebServerUtility.WriteResponse(ctx.Response, "Invalid URL");
            }

            // ToLower makes these two exact paths case-insensitive; any other spelling falls
            // through to the later branches.
            if (_rawUrl.ToLower() == "/scorm/scormviewer.html")
            {
                var _filePathUrl = Path.Combine(FileUtility.MainBundleFolder, "WebPartResources", "ScormViewer.html");
                Console.WriteLine("ScormViewerViewModel ScormViewer: " + _filePathUrl);
                WebServerUtility.ProcessFileRequest(ctx, _filePathUrl);
            }
            else if (_rawUrl.ToLower() == "/scorm/jquery.min.js")
            {
                var _filePathUrl = Path.Combine(FileUtility.MainBundleFolder, "WebPartResources", "jquery.min.js");
                Console.WriteLine("ScormViewerViewModel JQuery: " + _filePathUrl);
                WebServerUtility.ProcessFileRequest(ctx, _filePathUrl);
            }
            else if (_rawUrl.StartsWith("/scorm/pdfviewer/"))
            {
                // Example: "/scorm/pdfviewer/web/viewer.html?file=/scorm/doc.pdf" leaves
                // "web/viewer.html?file=/scorm/doc.pdf".
                var _pdfViewerUrl = _rawUrl.Substring("/scorm/pdfviewer/".Length);
                var _requestedFileUrl = _pdfViewerUrl;
                if (_pdfViewerUrl.Contains("?file="))
                {
                    // Cuts at the last "?file=", so the example becomes "web/viewer.html"; the
                    // file parameter plays no part in choosing the served file.
                    _requestedFileUrl = _requestedFileUrl.Substring(0, _requestedFileUrl.LastIndexOf("?file="));
                }

                var _requestedFileUrlA = Regex.Replace(_pdfViewerUrl, @"\?.+", "");

                Console.WriteLine("_rawUrl: " + _rawUrl);
                Console.WriteLine("_pdfViewerUrl: " + _pdfViewerUrl);
                Console.WriteLine("_requestedFileUrl: " + _requestedFileUrl);
                Console.WriteLine("_requestedFileUrlA: " + _requestedFileUrlA);
                // PDF viewer files come from PdfWebView in the app bundle, separate from the SCORM
                // package folder.
                var _pdfViewerMainFolderPath = Path.Combine(FileUtility.MainBundleFolder, "PdfWebView");
                Console.WriteLine("_pdfViewerMainFolderPath: " + _pdfViewerMainFolderPath);
                // Path.Combine returns the second argument alone when it is rooted, so a request
                // such as "/scorm/pdfviewer//x" would point outside the folder; the containment
                // check below rejects both that and ".." segments.
                string _filePathUrl = Path.Combine(_pdfViewerMainFolderPath, _requestedFileUrl);
                Console.WriteLine("_filePathUrl: " + _filePathUrl);

                // The file is served only when both the folder check and File.Exists pass.
                if (IsPathInsideFolder(_filePathUrl, _pdfViewerMainFolderPath) && File.Exists(_filePathUrl))
                {
                    WebServerUtility.ProcessFileRequest(ctx, _filePathUrl);
                }
                else
                {
                    WebServerUtility.WriteResponse(ctx.Response, "Invalid URL");
                }
            }
            else
            {

                //test path
                string _relativeFilePath = ScormModule.RelativePackageFolderPath;
                // Starting at 1 drops the "scorm" segment, and each remaining segment is appended
                // under the package folder. Example: ["scorm","res","a.html?x=1"] with package
                // path "pkg/42" gives "pkg/42/res/a.html?x=1".
                for (int i = 1; i < _rawRequestSplit.Length; i++)
                {
                    _relativeFilePath = Path.Combine(_relativeFilePath, _rawRequestSplit[i]);
                }

                string _filePath = FileUtility.GetAbsoluteFilePath(_relativeFilePath);
                // RawUrl keeps the query string, so everything from the first "?" is cut here,
                // turning ".../res/a.html?x=1" into ".../res/a.html"; a path with no "?" is
                // unchanged.
                _filePath = Regex.Replace(_filePath, @"\?.+", "");
                // The package root is resolved the same way, so the containment check compares two
                // absolute paths.
                string _packageFolderPath = FileUtility.GetAbsoluteFilePath(ScormModule.RelativePackageFolderPath);

                if (IsPathInsideFolder(_filePath, _packageFolderPath) && File.Exists(_filePath))
                {
                    WebServerUtility.ProcessFileRequest(ctx, _filePath);
                }
                else
                {
                    WebServerUtility.WriteResponse(ctx.Response, "Invalid URL");
                }
            }
        }

        /// <summary>
        /// Normalises both paths with Path.GetFullPath, which resolves "." and "..", then checks
        /// that the file starts with the folder plus exactly one trailing separator. That separator
        /// stops a sibling such as "/data/pkg2/x" from matching folder "/data/pkg". The comparison
        /// is ordinal, so the case must match exactly.
        /// </summary>
        private static bool IsPathInsideFolder(string aFilePath, string aFolderPath)
        {
            string _folder = Path.GetFullPath(aFolderPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string _file = Path.GetFullPath(aFilePath);
            return _file.StartsWith(_folder, StringComparison.Ordinal);
        }

        #endregion Web Request Handling

        #region Message Handling

        /// <summary>
        /// Entry point for the messages being sent from the web view
        /// </summary>
        public string HandleScriptMessage(JObject aRequestJson)
        {
            // promiseId is optional; without it an empty id is echoed in the resolve script.
            string _promiseIdStr = "";
            if (aRequestJson["promiseId"] != null)
            {
                _promiseIdStr = aRequestJson.Value<string>("promiseId");
            }

            // A missing action gives null, which a string switch sends to the default case, so it
            // throws like an unknown action.
            string action = aRequestJson.Value<string>("action");

            JObject _jsonData = null;

            switch (action)
            {
                case "GetScoUrl":
                    _jsonData = ProcessGetScoUrl(aRequestJson);
                    break;

                case "GetScoApiData":
                    _jsonData = ProcessGetScoApiData(aRequestJson);
                    break;

                // Commit and close return no data, so no resolve script is produced for them and
                // the method returns null.
                case "CommitScoApiData":
                    ProcessCommitScoApiData(aRequestJson);
                    break;

                case "GetNextScoId":
                    _jsonData = ProcessGetNextScoId(aRequestJson);
                    break;

                case "GetPrevScoId":
                    _jsonData = ProcessGetPrevScoId(aRequestJson);
                    break;

                case "CloseViewer":
                    ProcessCloseViewer(aRequestJson);
                    break;

                default:
                    throw new Exception("Unrecognized SCORM Action");
            }

            // Only data-returning actions produce script. The JSON text is encoded without
            // surrounding quotes because the format string supplies them, and the promise id is
            // encoded the same way. Example: id "p1" and {"scoId":3} give
            // resolveScormBridgePromise("p1","{...}") with the inner quotes escaped as \" and the
            // newlines as \r\n.
            if (_jsonData != null)
            {
                var _jsonDataStr = _jsonData.ToString();
                _jsonDataStr = HttpUtility.JavaScriptStringEncode(_jsonDataStr, false);
                return string.Format("resolveScormBridgePromise(\"{0}\",\"{1}\");", HttpUtility.JavaScriptStringEncode(_promiseIdStr), _jsonDataStr);
            }

            return null;
        }

        /// <summary>
        /// When the SCO Runtime is requesting the GetUrl of a Sco
        /// Output is JSON like
        /// {
        ///     "scoId": 1, "scoUrl": "a3f0jiefjieosfjwefoij.html"
        /// }
        /// </summary>
        public JObject ProcessGetScoUrl(JObject requestJson)
        {
            Console.WriteLine("GetScoUrl Called");

            // An id absent from ScormItemList leaves _scormItem null, and reading RelativeFilePath
            // then throws.
            int _scoId = requestJson.Value<int>("scoId");
            var _scormItem = ScormItemList.Where(x => x.SCORMItemID == _scoId).FirstOrDefault();

            JObject result = new JObject();
            result["scoId"] = _scoId;
            // Returned as stored, relative to the package folder that HandleWebRequest serves
            // under /scorm/.
            result["scoUrl"] = _scormItem.RelativeFilePath;

            return result;
        }

        /// <summary>
        /// When the SCO Runtime asks which SCO follows the given one.
        /// Output is JSON like { "scoId": 4 }; scoId is null after the last accessible SCO.
        /// </summary>
        public JObject ProcessGetNextScoId(JObject requestJson)
        {
            return GetAdjacentScoId(requestJson.Value<int>("scoId"), 1);
        }

        /// <summary>
        /// When the SCO Runtime asks which SCO comes before the given one; scoId is null before the
        /// first accessible SCO.
        /// </summary>
        public JObject ProcessGetPrevScoId(JObject requestJson)
        {
            return GetAdjacentScoId(requestJson.Value<int>("scoId"), -1);
        }

        /// <summary>
        /// Steps through the accessible SCOs in DisplayOrder, as InitializeScormCourse orders them.
        /// Accessibility is read again from the database, since a commit can open further items.
        /// </summary>
        private JObject GetAdjacentScoId(int aScoId, int aStep)
        {
            List<int> _accessibleScormItemIDList = UserSCORMItem.GetUserSCORMItemsByUserSCORMModuleID(UserScormModule.UserSCORMModuleID).Where(x => x.IsAccessible).Select(x => x.SCORMItemID).ToList();
            List<SCORMItem> _accessibleScoList = ScormItemList.Where(x => _accessibleScormItemIDList.Contains(x.SCORMItemID) && x.SCORMItemTypeID == Constant.SCORMItemType.SCO).OrderBy(x => x.DisplayOrder).ToList();

            // FindIndex gives -1 for an id that is not in the list, so "next" from an unknown or
            // no longer accessible id returns the first SCO, and "previous" reaches -2 and null.
            // Example: accessible ids [3,7,9]; next of 7 is index 2, giving 9; next of 9 is index
            // 3, giving null; previous of 3 is -1, giving null.
            int _index = _accessibleScoList.FindIndex(x => x.SCORMItemID == aScoId) + aStep;

            JObject result = new JObject();
            // The cast to int? lets the conditional mix an id with null; a null id serialises as
            // JSON null.
            result["scoId"] = (_index >= 0 && _index < _accessibleScoList.Count) ? (int?)_accessibleScoList[_index].SCORMItemID : null;
            return result;
        }

        /// <summary>
        /// When the SCO Runtime is requesting the ApiData of a Sco
        /// </summary>
        public JObject ProcessGetScoApiData(JObject requestJson)
        {
            Console.WriteLine("GetScoData Called");

            //{"action":"GetScoApiData","isSco":true,"promiseId":"o9iuqayoa9eko","scoId":3}
            //{"action":"GetScoApiData","isSco":false,"promiseId":"o9it9dgat1obo","scoId":1}
            int _scoId = requestJson.Value<int>("scoId");

            // Both lookups assume scoId names an item of this module; a missing user row makes the
            // field reads below throw.
            var _userScormItem = UserScormItemList.Where(x => x.SCORMItemID == _scoId).FirstOrDefault();
            var _scormItem = ScormItemList.Where(x => x.SCORMItemID == _scoId).FirstOrDefault();

            CMIData _cmiData = new CMIData();

            //CORE
            _cmiData.core.student_id = User.UserID.ToString();
            _cmiData.core.student_name = User.UserName;
            _cmiData.core.lesson_location = _userScormItem.LessonLocationData;
            // Every launch reports "credit"; this value is not read from stored data.
            _cmiData.core.credit = "credit";
            _cmiData.core.lesson_status = UserSCORMItem.CMIVocabulary.LessonStatus.GetStringFromLessonStatusID(_userScormItem.SCORMLessonStatusID);

            // Completed or passed items open in review mode; every other status, including failed,
            // opens in normal mode.
            if (_userScormItem.SCORMLessonStatusID == Constant.SCORMLessonStatus.Completed || _userScormItem.SCORMLessonStatusID == Constant.SCORMLessonStatus.Passed)
            {
                _cmiData.core.lesson_mode = "review";
            }
            else
            {
                _cmiData.core.lesson_mode = "normal";
            }

            // The entry value is whatever the last commit stored: "resume", "ab-initio" or empty.
            _cmiData.core.entry = _userScormItem.EntryMode;
            // Null scores become empty strings. ToString uses the current culture, the same
            // culture double.Parse uses when a commit reads the values back.
            _cmiData.core.score.raw = _userScormItem.ScoreRaw?.ToString() ?? "";
            _cmiData.core.score.min = _userScormItem.ScoreMin?.ToString() ?? "";
            _cmiData.core.score.max = _userScormItem.ScoreMax?.ToString() ?? "";
            // Stored seconds become CMI timespan text through FormatTime. session_time starts at
            // zero each launch because a commit adds the reported session_time to the stored
            // total.
            _cmiData.core.total_time = UserSCORMItem.CMITimeSpan.FormatTime(TimeSpan.FromSeconds(_userScormItem.TotalTimeSpentInSeconds));
            _cmiData.core.session_time = UserSCORMItem.CMITimeSpan.FormatTime(TimeSpan.FromSeconds(0));

            _cmiData.suspend_data = _userScormItem.SuspendData;
            _cmiData.launch_data = _userScormItem.LaunchData;
            _cmiData.comments = _userScormItem.Comments;
            _cmiData.comments_from_lms = "";

            //OBJECTIVES
            var _objectives = UserSCORMItemObjective.GetUserSCORMItemObjectivesByUserSCORMItemID(_userScormItem.UserSCORMItemID);
            // Sorted by ObjectiveIndex so that list position i matches CMI key "i"; the commit
            // path sorts the same way before mapping keys back with ElementAtOrDefault.
            _objectives = _objectives.OrderBy(x => x.ObjectiveIndex).ToList();

            foreach (var _objective in _objectives)
            {
                CMIData.ObjectiveData _objectiveData = new CMIData.ObjectiveData();
                _objectiveData.id = _objective.ObjectiveIdentifier;
                _objectiveData.status = UserSCORMItem.CMIVocabulary.LessonStatus.GetStringFromLessonStatusID(_objective.SCORMLessonStatusID);
                _objectiveData.score.raw = _objective.ScoreRaw?.ToString() ?? "";
                _objectiveData.score.min = _objective.ScoreMin?.ToString() ?? "";
                _objectiveData.score.max = _objective.ScoreMax?.ToString() ?? "";

                _cmiData.objectives.Add(_objectiveData);
            }

            //STUDENT DATA
            _cmiData.student_data.mastery_score = _scormItem.MasteryScore == null ? "" : _scormItem.MasteryScore.Value.ToString();
            _cmiData.student_data.max_time_allowed = _scormItem.MaxTimeAllowedInSeconds == null ? "" : UserSCORMItem.CMITimeSpan.FormatTime(TimeSpan.FromSeconds(_scormItem.MaxTimeAllowedInSeconds.Value));
            _cmiData.student_data.time_limit_action = _scormItem.SCORMTimeLimitActionID == null ?
                "" : UserSCORMItem.CMIVocabulary.TimeLimitAction.GetStringFromTimeLimitActionID(_scormItem.SCORMTimeLimitActionID.Value);

            //INTERACTIONS
            var _interactions = UserSCORMItemInteraction.GetUserSCORMItemInteractionsByUserSCORMItemID(_userScormItem.UserSCORMItemID);
            // Sorted by InteractionIndex so the output position matches the stored index.
            _interactions = _interactions.OrderBy(x => x.InteractionIndex).ToList();
            foreach (var _interaction in _interactions)
            {
                CMIData.InteractionData _interactionData = new CMIData.InteractionData();

                // The stored InteractionIdentifier is sent as the interaction id. The
                // commit path below writes the page's id into InteractionIdentifier.
                _interactionData.id = _interaction.InteractionIdentifier;
                var _relatedInteractionObjectives = UserSCORMItemInteractionObjective.GetUserSCORMItemInteractionObjectivesByUserSCORMItemInteractionID(_interaction.UserSCORMItemInteractionID);
                foreach (var _relatedInteractionObjective in _relatedInteractionObjectives)
                {
                    CMIData.InteractionData.InteractionObjectiveData _interactionObjective = new CMIData.InteractionData.InteractionObjectiveData();
                    _interactionObjective.id = _relatedInteractionObjective.ObjectiveIdentifier;
                    _interactionData.objectives.Add(_interactionObjective);
                }

                // The stored completion date is sent as the interaction's CMI time.
                _interactionData.time = UserSCORMItem.CMITime.FormatTime(_interaction.CompletedDate);
                _interactionData.type = UserSCORMItem.CMIVocabulary.InteractionType.GetStringFromInteractionTypeID(_interaction.SCORMInteractionTypeID);
                // Correct-response patterns are stored as one string joined with "|||", the
                // separator ProcessCommitScoApiData joins with. Example: "a|||b" becomes two
                // entries, a and b. A null or empty string gives no entries.
                if (!String.IsNullOrEmpty(_interaction.ResponsePattern))
                {
                    var _responsePatternSplit = _interaction.ResponsePattern.Split(new string[] { "|||" }, StringSplitOptions.None);
                    foreach (var _codPattern in _responsePatternSplit)
                    {
                        CMIData.InteractionData.CorrectResponseData _correctReponsePattern = new CMIData.InteractionData.CorrectResponseData();
                        _correctReponsePattern.pattern = _codPattern;
                        _interactionData.correct_responses.Add(_correctReponsePattern);
                    }
                }
                _interactionData.weighting = _interaction.Weighting?.ToString() ?? "";
                _interactionData.student_response = _interaction.StudentResponse;
                // Seconds are formatted as a CMI timespan, and a null latency becomes an empty
                // string.
                _interactionData.latency = _interaction.LatencyInSeconds == null ? "" : UserSCORMItem.CMITimeSpan.FormatTime(TimeSpan.FromSeconds(_interaction.LatencyInSeconds.Value));

                _cmiData.interactions.Add(_interactionData);
            }

            //Return package
            JObject result = new JObject();
            // The SCO id is returned beside the cmi tree in the same result object.
            result.Add("ScormItemID", _scormItem.SCORMItemID);

            //We need to convert _cmiData into JObject, and also the arrays have to be converted to the sparsely filled CMI objects
            JObject _cmiJson = JObject.FromObject(_cmiData);

            //ps because _children fields cannot bet set to "" because there is internal Javascript that does this: + ",_myField"
            List<string> _cmiCoreDataChildrenList = typeof(CMIData.CMICoreData).GetProperties().Where(x => !x.Name.StartsWith("_")).Select(x => x.Name).ToList();
            // _children lists property names found by reflection in the order GetProperties
            // returns them, skipping names that start with "_"; for core it names all eleven
            // CMICoreData properties.
            _cmiJson["core"]["_children"] = new JValue(String.Join(",", _cmiCoreDataChildrenList));

            List<string> _cmiScoreDataChildrenList = typeof(CMIData.ScoreData).GetProperties().Where(x => !x.Name.StartsWith("_")).Select(x => x.Name).ToList();
            // The score object gets its own _children list, naming raw, max and min.
            _cmiJson["core"]["score"]["_children"] = new JValue(String.Join(",", _cmiScoreDataChildrenList));

            List<string> _cmiObjectiveDataChildrenList = typeof(CMIData.ObjectiveData).GetProperties().Where(x => !x.Name.StartsWith("_")).Select(x => x.Name).ToList();

            // Removing and re-adding the key replaces the array with an object holding _children,
            // _count and one child per index. Example: two objectives give keys _children, _count
            // = 2, "0" and "1".
            _cmiJson.Remove("objectives");
            _cmiJson["objectives"] = new JObject();
            _cmiJson["objectives"]["_children"] = new JValue(String.Join(",", _cmiObjectiveDataChildrenList));
            _cmiJson["objectives"]["_count"] = new JValue(_cmiData.objectives.Count);
            // The loop runs for i < Count, so with no objectives only _children and _count remain.
            for (int i = 0; i <= _cmiData.objectives.Count - 1; i++)
            {
                _cmiJson["objectives"][i.ToString()] = JObject.FromObject(_cmiData.objectives[i]);
            }

            List<string> _cmiStudentDataDataChildrenList = typeof(CMIData.StudentData).GetProperties().Where(x => !x.Name.StartsWith("_")).Select(x => x.Name).ToList();
            // student_data is a plain object, so it only gains a _children list.
            _cmiJson["student_data"]["_children"] = new JValue(String.Join(",", _cmiStudentDataDataChildrenList));

            List<string> _cmiInteractionDataChildrenList = typeof(CMIData.InteractionData).GetProperties().Where(x => !x.Name.StartsWith("_")).Select(x => x.Name).ToList();

            // Interactions are rewritten the same way as objectives, one index-keyed child each.
            _cmiJson.Remove("interactions");
            _cmiJson["interactions"] = new JObject();
            _cmiJson["interactions"]["_children"] = new JValue(String.Join(",", _cmiInteractionDataChildrenList));
            _cmiJson["interactions"]["_count"] = new JValue(_cmiData.interactions.Count);
            for (int i = 0; i <= _cmiData.interactions.Count - 1; i++)
            {
                _cmiJson["interactions"][i.ToString()] = JObject.FromObject(_cmiData.interactions[i]);

                // The cast is needed because indexing returns JToken. The nested objectives and
                // correct_responses arrays are then replaced by index-keyed objects that carry
                // _count but no _children.
                var _interactionJobject = (JObject)_cmiJson["interactions"][i.ToString()];

                _interactionJobject["objectives"] = new JObject();
                _interactionJobject["objectives"]["_count"] = new JValue(_cmiData.interactions[i].objectives.Count);
                for (int ii = 0; ii <= _cmiData.interactions[i].objectives.Count - 1; ii++)
                {
                    _interactionJobject["objectives"][ii.ToString()] = JObject.FromObject(_cmiData.interactions[i].objectives[ii]);
                }

                _interactionJobject["correct_responses"] = new JObject();
                _interactionJobject["correct_responses"]["_count"] = new JValue(_cmiData.interactions[i].correct_responses.Count);
                for (int ii = 0; ii <= _cmiData.interactions[i].correct_responses.Count - 1; ii++)
                {
                    _interactionJobject["correct_responses"][ii.ToString()] = JObject.FromObject(_cmiData.interactions[i].correct_responses[ii]);
                }
            }

            // The finished tree goes under "cmi", the key ProcessCommitScoApiData reads back from
            // apiData.
            result.Add("cmi", _cmiJson);

            return result;
        }

        /// <summary>
        /// JSON to catch the CMI Json, then Update our UserScormItem Object
        /// </summary>
        public void ProcessCommitScoApiData(JObject requestJson)
        {
            Console.WriteLine("CommitScoData Called");

            // The request must carry apiData.cmi with core, objectives and interactions objects.
            // Core fields are read without null checks, unlike objective fields, so the page must
            // send lesson_location, lesson_status, score, exit and session_time.
            int _scoId = requestJson.Value<int>("scoId");
            JObject _apiData = (JObject)requestJson["apiData"];
            JObject _cmiData = (JObject)_apiData["cmi"];

            // These are the same objects held in the shared lists, so every change below is
            // visible to later reads in this viewer.
            var _userScormItem = UserScormItemList.Where(x => x.SCORMItemID == _scoId).FirstOrDefault();
            var _scormItem = ScormItemList.Where(x => x.SCORMItemID == _scoId).FirstOrDefault();

            //CORE
            JObject _cmiCore = (JObject)_cmiData["core"];
            _userScormItem.LessonLocationData = _cmiCore["lesson_location"].Value<string>();
            int _lessonStatusId = UserSCORMItem.CMIVocabulary.LessonStatus.GetLessonStatusIDFromString(_cmiCore["lesson_status"].Value<string>());

            // The flag gates the parent roll-up, the module score and completion updates and the
            // accessibility recalculation at the end; it is set here or by the mastery-score
            // check.
            bool _meaningfulStatusChange = false;
            List<int> _reviewLessonStatusIDs = new List<int> { Constant.SCORMLessonStatus.Completed, Constant.SCORMLessonStatus.Passed };
            List<int> _completedOrFailedStatusIDs = new List<int> { Constant.SCORMLessonStatus.Completed, Constant.SCORMLessonStatus.Passed, Constant.SCORMLessonStatus.Failed };

            // A differing status is taken unless it would move the item out of completed or passed
            // into a status outside that pair. Example: stored Passed with incoming incomplete is
            // ignored; stored Passed with incoming Completed is taken; stored Failed or incomplete
            // takes any new status.
            if (_userScormItem.SCORMLessonStatusID != _lessonStatusId)
            {
                if (!_reviewLessonStatusIDs.Contains(_userScormItem.SCORMLessonStatusID) || _reviewLessonStatusIDs.Contains(_lessonStatusId))
                {
                    _meaningfulStatusChange = true;
                    _userScormItem.SCORMLessonStatusID = _lessonStatusId;
                }
            }

            // An empty raw, min or max clears that stored score to null. Non-numeric text makes
            // double.Parse throw before any Save in this method has run.
            string _scoreRawValueStr = _cmiCore["score"]["raw"].Value<string>();
            _userScormItem.ScoreRaw = String.IsNullOrEmpty(_scoreRawValueStr) ? (double?)null : double.Parse(_scoreRawValueStr);
            string _scoreMinValueStr = _cmiCore["score"]["min"].Value<string>();
            _userScormItem.ScoreMin = String.IsNullOrEmpty(_scoreMinValueStr) ? (double?)null : double.Parse(_scoreMinValueStr);
            string _scoreMaxValueStr = _cmiCore["score"]["max"].Value<string>();
            _userScormItem.ScoreMax = String.IsNullOrEmpty(_scoreMaxValueStr) ? (double?)null : double.Parse(_scoreMaxValueStr);

            string _exitString = _cmiCore["exit"].Value<string>();

            //From SCORM SPEC:
            //When detecting a "suspend" value for cmi.exit, the SCO Communications Adapter shall set cmi.entry to "resume".
            //If cmi.exit contains a "logout" value, the SCO Communications Adapter shall set the cmi.entry to "ab-initio".
            //For all other values of "cmi.exit" the SCO Communications Adapter shall set the cmi.entry value to an empty
            //string (implying a normal exit) to indicate how the SCO will start when it is launched.

            if (_exitString == "suspend")
            {
                _userScormItem.EntryMode = "resume";
            }
            else if (_userScormItem.SCORMLessonStatusID == Constant.SCORMLessonStatus.NotAttempted || _userScormItem.SCORMLessonStatusID == Constant.SCORMLessonStatus.Browsed)
            {
                // Without suspend, the choice depends on the status after the update above: not
                // attempted or browsed gives "ab-initio", and any other status gives an empty
                // entry. The value "logout" is not checked.
                _userScormItem.EntryMode = "ab-initio";
            }
            else
            {
                _userScormItem.EntryMode = "";
            }

            //Time tracking.
            string _sessionTimeString = _cmiCore["session_time"].Value<string>();

            // session_time is added rather than assigned, so each commit adds its reported time
            // again. Example: a stored total of 120 seconds and a 90-second session_time make 210
            // seconds.
            if (!String.IsNullOrEmpty(_sessionTimeString))
            {
                TimeSpan _sessionTimeSpan = UserSCORMItem.CMITimeSpan.ParseToTimeSpan(_sessionTimeString);
                _userScormItem.TotalTimeSpentInSeconds += _sessionTimeSpan.TotalSeconds;
                Console.WriteLine("Add Time :" + _sessionTimeSpan.TotalSeconds + " For Item " + _userScormItem.MainSystemID);
            }

            //MORE FIELD
            _userScormItem.SuspendData = _cmiData["suspend_data"].Value<string>();
            _userScormItem.Comments = _cmiData["comments"].Value<string>();

            //Objectives.
            var _userItemObjectiveModels = UserSCORMItemObjective.GetUserSCORMItemObjectivesByUserSCORMItemID(_userScormItem.UserSCORMItemID);
            // Sorting by ObjectiveIndex lets CMI key n pick the n-th stored objective through
            // ElementAtOrDefault; a key past the end yields null and a new row.
            _userItemObjectiveModels = _userItemObjectiveModels.OrderBy(x => x.ObjectiveIndex).ToList();
            JObject _cmiObjectives = (JObject)_cmiData["objectives"];

            // Keys starting with "_" (_children, _count) are metadata and skipped; every other key
            // must parse as an int or int.Parse throws.
            foreach (JProperty _cmiObjectiveProperty in _cmiObjectives.Properties())
            {
                if (!_cmiObjectiveProperty.Name.StartsWith("_"))
                {
                    var _objectiveIndex = int.Parse(_cmiObjectiveProperty.Name);
                    var _objectiveClass = (JObject)_cmiObjectiveProperty.Value;

                    var _currentObjective = _userItemObjectiveModels.ElementAtOrDefault(_objectiveIndex);

                    if (_currentObjective == null)
                    {
                        //Create it at this index, it didnt exist before for some reason.
                        _currentObjective = new UserSCORMItemObjective(_userScormItem.UserSCORMItemID, "", _objectiveIndex, null, null, null, Constant.SCORMLessonStatus.NotAttempted, null);
                    }

                    // Null-conditional reads mean a missing score object or field leaves that
                    // score null, not an exception.
                    string _objScoreRawValueStr = _objectiveClass["score"]?["raw"]?.Value<string>();
                    _currentObjective.ScoreRaw = String.IsNullOrEmpty(_objScoreRawValueStr) ? (double?)null : double.Parse(_objScoreRawValueStr);
                    string _objScoreMinValueStr = _objectiveClass["score"]?["min"]?.Value<string>();
                    _currentObjective.ScoreMin = String.IsNullOrEmpty(_objScoreMinValueStr) ? (double?)null : double.Parse(_objScoreMinValueStr);
                    string _objScoreMaxValueStr = _objectiveClass["score"]?["max"]?.Value<string>();
                    _currentObjective.ScoreMax = String.IsNullOrEmpty(_objScoreMaxValueStr) ? (double?)null : double.Parse(_objScoreMaxValueStr);
                    // The score fields, objective id and status are updated from the page.
                    _currentObjective.ObjectiveIdentifier = _objectiveClass["id"] != null ? _objectiveClass["id"].Value<string>() : "";
                    // An absent or empty status keeps the stored one, which for a newly created
                    // row is NotAttempted.
                    if (_objectiveClass["status"] != null && !String.IsNullOrEmpty(_objectiveClass["status"].Value<string>()))
                    {
                        _currentObjective.SCORMLessonStatusID = UserSCORMItem.CMIVocabulary.LessonStatus.GetLessonStatusIDFromString(_objectiveClass["status"].Value<string>());
                    }
                    // Each objective is saved as soon as it is processed, so a parse failure on a
                    // later key leaves earlier objectives saved.
                    _currentObjective.Save();
                }
            }

            //Interactions.
            var _userItemInteractionModels = UserSCORMItemInteraction.GetUserSCORMItemInteractionsByUserSCORMItemID(_userScormItem.UserSCORMItemID);
            JObject _cmiInteractions = (JObject)_cmiData["interactions"];

            foreach (JProperty _cmiInteractionProperty in _cmiInteractions.Properties())
            {
                if (!_cmiInteractionProperty.Name.StartsWith("_"))
                {
                    var _interactionIndex = int.Parse(_cmiInteractionProperty.Name);
                    var _interactionClass = (JObject)_cmiInteractionProperty.Value;

                    // CMI key n picks the n-th element of the fetched list; a missing position
                    // creates a new row typed Other with empty fields.
                    var _currentInteraction = _userItemInteractionModels.ElementAtOrDefault(_interactionIndex);
                    if (_currentInteraction == null)
                    {
                        // A new interaction takes its completion time from the CMI time field when
                        // one is given, otherwise the current local time.
                        var _completedDate = DateTime.Now;
                        if (_interactionClass["time"] != null && !String.IsNullOrEmpty(_interactionClass["time"].Value<string>()))
                        {
                            _completedDate = UserSCORMItem.CMITime.ParseToDate(_interactionClass["time"].Value<string>());
                        }
                        _currentInteraction = new UserSCORMItemInteraction(_userScormItem.UserSCORMItemID, "", _interactionIndex, _completedDate, (int)UserSCORMItem.CMIVocabulary.InteractionType.InteractionTypeType.Other, "", null, "", "", null, null);
                    }

                    // An empty or absent id is stored as null, while student_response and result
                    // below fall back to empty strings.
                    _currentInteraction.InteractionIdentifier = _interactionClass["id"] != null && !String.IsNullOrEmpty(_interactionClass["id"].Value<string>()) ? _interactionClass["id"].Value<string>() : null;

                    // An empty or absent type leaves the stored type unchanged.
                    if (_interactionClass["type"] != null && !String.IsNullOrEmpty(_interactionClass["type"].Value<string>()))
                    {
                        _currentInteraction.SCORMInteractionTypeID = UserSCORMItem.CMIVocabulary.InteractionType.GetInteractionTypeIDFromString(_interactionClass["type"].Value<string>());
                    }

                    // Weighting is parsed with double.Parse under the current culture; an empty
                    // value clears it to null.
                    _currentInteraction.Weighting = (_interactionClass["weighting"] != null && !String.IsNullOrEmpty(_interactionClass["weighting"].Value<string>()))
                        ? (double?)double.Parse(_interactionClass["weighting"].Value<string>())
                        : (double?)null;
                    _currentInteraction.StudentResponse = _interactionClass["student_response"] != null && !String.IsNullOrEmpty(_interactionClass["student_response"].Value<string>())
                        ? _interactionClass["student_response"].Value<string>()
                        : "";
                    _currentInteraction.Result = _interactionClass["result"] != null && !String.IsNullOrEmpty(_interactionClass["result"].Value<string>())
                        ? _interactionClass["result"].Value<string>()
                        : "";
                    // Latency text is parsed as a CMI timespan and stored as total seconds.
                    _currentInteraction.LatencyInSeconds = (_interactionClass["latency"] != null && !String.IsNullOrEmpty(_interactionClass["latency"].Value<string>()))
                        ? (double?)UserSCORMItem.CMITimeSpan.ParseToTimeSpan(_interactionClass["latency"].Value<string>()).TotalSeconds
                        : (double?)null;

                    // Without a correct_responses object the stored pattern is cleared. Otherwise
                    // patterns are joined with "|||" in property order. Example:
                    // {"_count":2,"0":{"pattern":"a"},"1":{"pattern":"b"}} stores "a|||b".
                    var _correctResponsePatterns = (JObject)_interactionClass["correct_responses"];
                    if (_correctResponsePatterns != null)
                    {
                        List<string> _correctResponsePatternList = new List<string>();

                        foreach (JProperty _cmiCorrectResponseProperty in _correctResponsePatterns.Properties())
                        {
                            if (!_cmiCorrectResponseProperty.Name.StartsWith("_"))
                            {
                                //For some dumb Scorm reason this is a key, and there could be multiple correct responses but we cant be sure of the order.
                                var _correctResponseIndex = int.Parse(_cmiCorrectResponseProperty.Name);
                                var _correctResponseClass = (JObject)_cmiCorrectResponseProperty.Value;

                                var _correctResponsePattern = _correctResponseClass["pattern"].Value<string>();

                                _correctResponsePatternList.Add(_correctResponsePattern);
                            }
                        }
                        _currentInteraction.ResponsePattern = String.Join("|||", _correctResponsePatternList);
                    }
                    else
                    {
                        _currentInteraction.ResponsePattern = "";
                    }

                    _currentInteraction.Save(); //Save the _currentInteraction, since the InteractionIndex has been updated (needed for the interaction object to save)

                    // Looked up by the interaction's id after the save above.
                    var _currentInteractionObjectives = UserSCORMItemInteractionObjective.GetUserSCORMItemInteractionObjectivesByUserSCORMItemInteractionID(_currentInteraction.UserSCORMItemInteractionID);

                    var _interactionObjectives = (JObject)_interactionClass["objectives"];
                    if (_interactionObjectives != null)
                    {
                        foreach (JProperty _cmiInteractionObjectiveProperty in _interactionObjectives.Properties())
                        {
                            if (!_cmiInteractionObjectiveProperty.Name.StartsWith("_"))
                            {
                                var _interactionObjectiveIndex = int.Parse(_cmiInteractionObjectiveProperty.Name);
                                var _cmiInteractionObjectiveClass = (JObject)_cmiInteractionObjectiveProperty.Value;

                                //Get objective id
                                string _interactionObjectiveId = _cmiInteractionObjectiveClass["id"].Value<string>();

                                // Interaction objectives are matched by their stored
                                // InteractionObjectiveIndex, not by list position; an index with
                                // no match creates a new row.
                                var _currentInteractionObjective = _currentInteractionObjectives.Where(x => x.InteractionObjectiveIndex == _interactionObjectiveIndex).FirstOrDefault();
                                if (_currentInteractionObjective == null)
                                {
                                    _currentInteractionObjective = new UserSCORMItemInteractionObjective(_currentInteraction.UserSCORMItemInteractionID, _interactionObjectiveId, _interactionObjectiveIndex, null);
                                }
                                // The id is rewritten on existing rows too, so a different id at
                                // the same index updates that row in place.
                                _currentInteractionObjective.ObjectiveIdentifier = _interactionObjectiveId;
                                _currentInteractionObjective.Save();
                            }
                        }
                    }
                }
            }

            //If the item has a score and a mastery score, update the LessonStatus on the UserItem to passed or failed
            if (_userScormItem.ScoreRaw != null && _scormItem.MasteryScore != null && _completedOrFailedStatusIDs.Contains(_userScormItem.SCORMLessonStatusID))
            {
                // Only items that have both a raw score and a mastery score and whose status is
                // completed, passed or failed are graded again: raw >= mastery gives Passed,
                // otherwise Failed. Example: mastery 80, raw 75 and status Completed becomes
                // Failed; raw 80 becomes Passed. This check runs after the guard above, so Passed
                // can turn into Failed here.
                var _passingLessonStatusID = -1;
                if (_userScormItem.ScoreRaw >= _scormItem.MasteryScore.Value)
                {
                    _passingLessonStatusID = Constant.SCORMLessonStatus.Passed;
                }
                else
                {
                    _passingLessonStatusID = Constant.SCORMLessonStatus.Failed;
                }

                if (_userScormItem.SCORMLessonStatusID != _passingLessonStatusID)
                {
                    _userScormItem.SCORMLessonStatusID = _passingLessonStatusID;
                    _meaningfulStatusChange = true;
                }
            }

            // The row is saved only when IsDirty reports a change, with DoSync set first.
            if (_userScormItem.IsDirty)
            {
                _userScormItem.DoSync = true;
                _userScormItem.Save();
            }


            //If there is a Meaninful Update, we must Update accessibility stuff (Including Prereqs), Update Module, and also Update the Parent Grouping
            if (_meaningfulStatusChange)
            {
                // Update the Lesson Status for all paths to the root of the scorm module
                //  start with the most recently updated, and keep changing until the end, or you reach an aggregation module where the status hasnt changed
                var _lastUpdatedUserItem = _userScormItem;
                var _lastUpdatedItem = ScormItemList.Where(x => x.SCORMItemID == _lastUpdatedUserItem.SCORMItemID).FirstOrDefault();
                int? _parentItemID = _lastUpdatedItem.ParentItemID;
                // Walks up the ParentItemID links, recalculating each parent's aggregate status,
                // and stops at the root or at the first parent whose status did not change.
                // Example: a SCO under section S under root R; if S and then R change, the loop
                // ends with _lastUpdatedItem = R and a null parent.
                while (_parentItemID != null)
                {
                    // Every parent id must have a matching user row in UserScormItemList, or the
                    // recalculation call throws.
                    var _parentUserScormItem = UserScormItemList.Where(x => x.SCORMItemID == (int)_parentItemID).FirstOrDefault();
                    var _parentStatusChanged = _parentUserScormItem.CalculateAndUpdateAggregationLessonStatus();
                    if (!_parentStatusChanged)
                    {
                        break;
                    }
                    _lastUpdatedUserItem = _parentUserScormItem;
                    _lastUpdatedItem = ScormItemList.Where(x => x.SCORMItemID == _lastUpdatedUserItem.SCORMItemID).FirstOrDefault();
                    _parentItemID = _lastUpdatedItem.ParentItemID;
                }

                // Statuses and Metrics
                if (_userScormItem.ScoreRaw != null)
                {
                    // The module score mirrors this item's score whenever the item has one,
                    // replacing any earlier module score.
                    UserScormModule.ScoreRaw = _userScormItem.ScoreRaw;
                    UserScormModule.ScoreMin = _userScormItem.ScoreMin;
                    UserScormModule.ScoreMax = _userScormItem.ScoreMax;
                    UserScormModule.DoSync = true;
                    UserScormModule.Save();
                }

                //If lastUpdatedUserItem is the last ScormItem (ParentItem = O), then update the UserScormModule status
                if (_lastUpdatedItem.ParentItemID == null && _completedOrFailedStatusIDs.Contains(_lastUpdatedUserItem.SCORMLessonStatusID))
                {
                    // Reached only when the roll-up reached the root and the root is completed,
                    // passed or failed; then every item row of the module, aggregations included,
                    // must be in one of those statuses for the module to complete.
                    var _numberOfIncompleteItems = UserScormItemList.Where(x => !_completedOrFailedStatusIDs.Contains(x.SCORMLessonStatusID)).Count();

                    //Complete the Scorm UNLESS YOU HAVE ALREADY DONE SO IN THE PAST (E.G. if user is now aiming high score.)
                    if (_numberOfIncompleteItems == 0)
                    {
                        if (UserScormModule.CompletionDate == null)
                        {
                            // The sync push runs on a thread-pool task that is not awaited, so the
                            // commit returns before the push ends and the push's exceptions are
                            // not observed here.
                            UserScormModule.MarkAsComplete();
                            Task.Run(async () => { await SyncManager.PushAllDoSyncData(); });
                        }
                    }
                }

                //Update the accessibility of the items in the Module
                UserSCORMItem.CalculateAndUpdateIsAccessibleByUserModuleID(UserScormModule.UserSCORMModuleID);
            }
        }

        /// <summary>
        /// {"action":"CloseViewer","promiseId":"o9b02h88cf974"}
        /// </summary>
        public void ProcessCloseViewer(JObject requestJson)
        {
            // The request's fields are not read; the module's summed time is passed as both time
            // values before the current screen is dismissed.
            var _totalTime = UserSCORMModule.GetTotalTimeSpentInSeconds(UserScormModule.UserSCORMModuleID);

            AssociatedUserLearningActivity.MarkAssetViewedTime(AssociatedAsset, _totalTime, _totalTime, true);

            NavigationUtility.DismissCurrentController(true, null);
        }

        #endregion Message Handling

        #region CMI responses

        /// <summary>
        /// Mirrors the CMI tree the SCO reads: property names are the CMI element names.
        /// ProcessGetScoApiData uses them both for serialisation and, through reflection, for the
        /// _children lists, so renaming or adding a public property changes what the page sees.
        /// </summary>
        public class CMIData
        {
            public CMICoreData core { get; set; }
            public string suspend_data { get; set; }
            public string launch_data { get; set; }
            public string comments { get; set; }
            public string comments_from_lms { get; set; }
            /// <summary>
            /// Sent as index-keyed objects, not arrays, after ProcessGetScoApiData rewrites them.
            /// </summary>
            public List<ObjectiveData> objectives { get; set; }
            public StudentData student_data { get; set; }
            public List<InteractionData> interactions { get; set; }

            /// <summary>
            /// Nested objects are created up front, so core, score and student_data serialise as
            /// objects and the _children assignments in ProcessGetScoApiData find an object to
            /// write into.
            /// </summary>
            public CMIData()
            {
                this.core = new CMICoreData();
                this.objectives = new List<ObjectiveData>();
                this.student_data = new StudentData();
                this.interactions = new List<InteractionData>();
            }

            /// <summary>
            /// The property list here is also the core _children list sent to the page.
            /// </summary>
            public class CMICoreData
            {
                public string student_id { get; set; }
                public string student_name { get; set; }
                public string lesson_location { get; set; }
                public string credit { get; set; }
                public string lesson_status { get; set; }
                public string entry { get; set; }
                public ScoreData score { get; set; }
                public string total_time { get; set; }
                public string lesson_mode { get; set; }
                public string exit { get; set; }
                public string session_time { get; set; }

                public CMICoreData()
                {
                    this.score = new ScoreData();
                }
            }

            /// <summary>
            /// Scores are strings so that an empty string can stand for an unset value, as the CMI
            /// model uses.
            /// </summary>
            public class ScoreData
            {
                public string raw { get; set; }
                public string max { get; set; }
                public string min { get; set; }
            }

            /// <summary>
            /// Each objective gets a ScoreData in its constructor, so objective scores serialise as
            /// objects even when empty.
            /// </summary>
            public class ObjectiveData
            {
                public string id { get; set; }
                public ScoreData score { get; set; }
                public string status { get; set; }

                public ObjectiveData()
                {
                    this.score = new ScoreData();
                }
            }

            public class StudentData
            {
                public string mastery_score { get; set; }
                public string max_time_allowed { get; set; }
                public string time_limit_action { get; set; }
            }

            public class StudentPreferenceData
            {
                public string audio { get; set; }
                public string language { get; set; }
                public string speed { get; set; }
                public string text { get; set; }
            }

            /// <summary>
            /// The objectives and correct_responses lists are replaced by index-keyed objects that
            /// carry only _count when sent.
            /// </summary>
            public class InteractionData
            {
                public string id { get; set; }
                public List<InteractionObjectiveData> objectives { get; set; }
                public string time { get; set; }
                public string type { get; set; }
                public List<CorrectResponseData> correct_responses { get; set; }
                public string weighting { get; set; }
                public string student_response { get; set; }
                public string result { get; set; }
                public string latency { get; set; }

                /// <summary>
                /// The lists start empty, so an interaction with no objectives or patterns still
                /// gets a _count of zero.
                /// </summary>
                public InteractionData()
                {
                    this.objectives = new List<InteractionObjectiveData>();
                    this.correct_responses = new List<CorrectResponseData>();
                }

                public class InteractionObjectiveData
                {
                    public string id { get; set; }
                }

                public class CorrectResponseData
                {
                    public string pattern { get; set; }
                }
            }
        }

        #endregion CMI responses
    }
}
