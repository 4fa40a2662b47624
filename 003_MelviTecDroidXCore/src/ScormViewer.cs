/*
 * Shows a downloaded SCORM course in a WebView served from a local web server, and links the
 * page's script bridge to the view model. CreateViewModel takes the learning activity and module
 * from shared state. OnCreate configures the main WebView and its clients. OnResume either starts
 * the server and loads the course or waits behind an overlay for the download events. Course
 * scripts send JSON through the bridge, and any script the view model returns is run in the main
 * view. Popup windows opened by the course are stacked in PopupWebviewList, and the Close button,
 * back key and toolbar all act on the most recent popup first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using AndroidX.Core.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.WebKit;

using Java.Interop;
using Java.Lang;
using Newtonsoft.Json;
using Exception = System.Exception;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Handling orientation and screen size changes here stops rotation from recreating the
    /// activity, so the course page and its popups stay loaded.
    /// </summary>
    [Activity(Label = "ScormViewer", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ScormViewer : OasisAppCompatActivityBase
    {
        AndroidX.AppCompat.Widget.Toolbar toolbar = null;
        WebView wvScormViewer = null;

        BusinessModel.UserLearningActivity m_userLearningActivity = null;
        BusinessModel.SCORMModule m_scormModule = null;

        public ViewModel.SCORMViewerViewModel ViewModel { get; private set; }

        /// <summary>
        /// Item id for the Close action added in OnCreateOptionsMenu and matched in
        /// OnOptionsItemSelected.
        /// </summary>
        const int m_closeMenuId = 99;
        IMenu m_menu = null;

        CustomOverlayView vwOverlayView;
        ProgressOverlayView vwProgressOverlayView;

        ScormWebViewClient m_scormWebViewClient;
        ScormWebChromeViewClient m_scormWebChromeViewClient;

        /// <summary>
        /// Open popup WebViews in the order they were created; the last entry is the one the Close
        /// button shuts first.
        /// </summary>
        private List<WebView> PopupWebviewList { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            PopupWebviewList = new List<WebView>();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Reuses the purchase screen's layout; the WebView and toolbar come from its ids.
                SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

                wvScormViewer = FindViewById<WebView>(Resource.Id.purchase_webview);

                m_scormWebViewClient = new ScormWebViewClient(this);
                m_scormWebChromeViewClient = new ScormWebChromeViewClient(this);

                wvScormViewer.SetWebViewClient(m_scormWebViewClient);
                wvScormViewer.SetWebChromeClient(m_scormWebChromeViewClient);

                // Remote debugging of page content is turned on only when the app is built as
                // debuggable.
                WebView.SetWebContentsDebuggingEnabled((ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0);
                wvScormViewer.Settings.JavaScriptEnabled = true;
                wvScormViewer.Settings.DomStorageEnabled = true;
                wvScormViewer.Settings.DatabaseEnabled = true;
                wvScormViewer.Settings.AllowContentAccess = true;
                wvScormViewer.Settings.AllowFileAccess = true;
                // Passing true also clears disk-cached files, so no earlier copy of a course page
                // is served.
                wvScormViewer.ClearCache(true);
                wvScormViewer.Settings.UseWideViewPort = true;
                wvScormViewer.ClearHistory();

                // Course pages call native code through the "scormBridge" object. Popups register
                // the same name for local server pages only, so they can send messages too.
                wvScormViewer.AddJavascriptInterface(new JSObjectHandle(this), "scormBridge");
                wvScormViewer.Settings.SetPluginState(WebSettings.PluginState.On);
                // File URLs may not read other files or cross-origin content, while
                // AllowFileAccess still lets the view open local files directly.
                wvScormViewer.Settings.AllowFileAccessFromFileURLs = false;
                wvScormViewer.Settings.AllowUniversalAccessFromFileURLs = false;
                wvScormViewer.Settings.SaveFormData = true;
                // Together with multiple-window support, this lets window.open in course scripts
                // reach OnCreateWindow instead of navigating the main view.
                wvScormViewer.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                wvScormViewer.Settings.SetSupportMultipleWindows(true);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    // Sets the Toolbar to act as the ActionBar for this Activity window.
                    // Make sure the toolbar exists in the activity and is not null
                    SetSupportActionBar(toolbar);

                    // Get the ActionBar here to configure the way it behaves.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                // The overlay objects are built once and reused; OnResume performs the same null
                // checks.
                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }
                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, null, null);
                }

                FrameLayout.LayoutParams layoutparams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = layoutparams;

                // The progress view is the overlay's content, so each ShowOverlay call displays
                // the loading indicator.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        /// <summary>
        /// Takes the activity and module from shared state, builds the view model around the
        /// loopback address, and then clears both slots so each hand-over is used only once. If
        /// either slot is empty, it throws.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserLearningActivity != null && AndroidStateActivity.Instance.SCORMModule != null)
            {
                m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
                m_scormModule = AndroidStateActivity.Instance.SCORMModule;
                string _localIPAddress = GetLocalIPAddress();
                ViewModel = new MelviTec.ViewModel.SCORMViewerViewModel(m_userLearningActivity, m_scormModule, _localIPAddress);
                AndroidStateActivity.Instance.UserLearningActivity = null;
                AndroidStateActivity.Instance.SCORMModule = null;
            }
            else
            {
                throw new Exception("Need UserLearningActivity, and SCORMModule to create SCORMViewerViewModel");
            }
        }

        /// <summary>
        /// Receives JSON messages from course pages, either through the main view's JavaScript
        /// interface or through a popup's web message listener, and passes them to the view model.
        /// </summary>
        private class JSObjectHandle : Java.Lang.Object, WebViewCompat.IWebMessageListener
        {
            ScormViewer m_parentActivity = null;
            public JSObjectHandle(ScormViewer aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Android calls JavaScript interface methods on a background thread, so the returned
            /// script has to be marshalled to the main thread before EvaluateJavascript runs.
            /// Malformed JSON or any error in the view model is logged and ignored, and nothing is
            /// sent back to the page. The script always runs in the main course view, even when the
            /// message came from a popup.
            /// </summary>
            [Export("postMessage")]
            [JavascriptInterface]
            public void postMessage(string aReturn)
            {
                string _javascriptToExecute;

                try
                {
                    Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(aReturn);

                    _javascriptToExecute = m_parentActivity.ViewModel.HandleScriptMessage(o);
                    if (!string.IsNullOrEmpty(_javascriptToExecute))
                    {
                        Utility.InvokeOnMainThread(delegate
                        {
                            m_parentActivity.wvScormViewer.EvaluateJavascript(_javascriptToExecute, null);
                        });
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error in scormviewer: " + e.ToString());
                }
            }

            /// <summary>
            /// A popup's scormBridge.postMessage, received on the main thread from an allowed origin.
            /// </summary>
            public void OnPostMessage(WebView view, WebMessageCompat message, Android.Net.Uri sourceOrigin, bool isMainFrame, JavaScriptReplyProxy replyProxy)
            {
                // Only the message text is forwarded; replyProxy is not used, so the popup gets no
                // direct reply.
                postMessage(message.Data);
            }

            /// <summary>
            /// Same handling as postMessage, exposed under the name scormBridge so pages can call
            /// either method on the bridge object.
            /// </summary>
            [Export("scormBridge")]
            [JavascriptInterface]
            public void scormBridge(string aReturn)
            {
                string _javascriptToExecute;

                try
                {
                    Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.Linq.JObject.Parse(aReturn);

                    _javascriptToExecute = m_parentActivity.ViewModel.HandleScriptMessage(o);
                    if (!string.IsNullOrEmpty(_javascriptToExecute))
                    {
                        Utility.InvokeOnMainThread(delegate
                        {
                            m_parentActivity.wvScormViewer.EvaluateJavascript(_javascriptToExecute, null);
                        });
                    }
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error in scormviewer: " + e.ToString());
                }
            }
        }

        /// <summary>
        /// One instance is shared by the main view and every popup, so each callback compares the
        /// view with wvScormViewer to decide which rules apply.
        /// </summary>
        public class ScormWebViewClient : WebViewClient
        {
            ScormViewer m_parentActivity = null;
            public ScormWebViewClient(ScormViewer aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                System.Console.WriteLine("ShouldOverrideUrlLoading " + view.ToString() + " - " + request.ToString());

                if (view != m_parentActivity.wvScormViewer)
                {
                    if (!string.IsNullOrEmpty(request.Url?.ToString()) && request.Url.ToString().Contains(".pdf"))
                    {
                        view.LoadUrl(m_parentActivity.ViewModel.LocalIPAddress + MelviTec.ViewModel.SCORMViewerViewModel.ScormViewerDirectoryURL + "pdfviewer/web/viewer.html?file=" + request.Url?.ToString());
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Same popup PDF redirect for older WebView versions that call the string-URL
            /// overload.
            /// </summary>
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                System.Console.WriteLine("ShouldOverrideUrlLoading " + view.ToString() + " - " + url);

                if (view != m_parentActivity.wvScormViewer)
                {
                    if (!string.IsNullOrEmpty(url) && url.Contains(".pdf"))
                    {
                        view.LoadUrl(m_parentActivity.ViewModel.LocalIPAddress + MelviTec.ViewModel.SCORMViewerViewModel.ScormViewerDirectoryURL + "pdfviewer/web/viewer.html?file=" + url);
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Every page that finishes loading in the main view, reloads included, runs the course
            /// initialisation script. Pages finishing in popups are ignored.
            /// </summary>
            public override void OnPageFinished(WebView view, string url)
            {
                base.OnPageFinished(view, url);

                if (view == m_parentActivity.wvScormViewer)
                {
                    m_parentActivity.InitializeScormCourse();
                }
            }

            /// <summary>
            /// These error callbacks only log details to the console and do not change what the
            /// view shows.
            /// </summary>
            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                base.OnReceivedError(view, request, error);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
                System.Console.WriteLine("view.Title: " + view.Title);
                System.Console.WriteLine("view.Url: " + view.Url);
                System.Console.WriteLine("request.Url: " + request.Url?.ToString());
                System.Console.WriteLine("request.Method: " + request.Method);
                System.Console.WriteLine("error: " + error.ErrorCode);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
            }

            public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
            {
                base.OnReceivedHttpError(view, request, errorResponse);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedHttpError =-=-=-=-=-=-");
                System.Console.WriteLine("view.Title: " + view.Title);
                System.Console.WriteLine("view.Url: " + view.Url);
                System.Console.WriteLine("request.Url: " + request.Url?.ToString());
                System.Console.WriteLine("request.Method: " + request.Method);
                System.Console.WriteLine("error: " + errorResponse.ReasonPhrase);
                System.Console.WriteLine("error: " + errorResponse.StatusCode);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedHttpError =-=-=-=-=-=-");
            }

            public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
            {
                base.OnReceivedError(view, errorCode, description, failingUrl);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
                System.Console.WriteLine("view.Title: " + view.Title);
                System.Console.WriteLine("view.Url: " + view.Url);
                System.Console.WriteLine("errorCode: " + errorCode);
                System.Console.WriteLine("description: " + description);
                System.Console.WriteLine("failingUrl: " + failingUrl);
                System.Console.WriteLine("-=-=-=-=-= ScormViewer WebViewClient OnReceivedError =-=-=-=-=-=-");
            }
        }

        /// <summary>
        /// Shared by the main view and all popups. It drives the loading overlay and creates and
        /// removes popup windows.
        /// </summary>
        public class ScormWebChromeViewClient : WebChromeClient
        {
            ScormViewer m_parentActivity = null;
            public ScormWebChromeViewClient(ScormViewer aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Progress from any view, popups included, shows or hides the same overlay.
            /// </summary>
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                m_parentActivity.UpdateProgressView(newProgress);
            }

            /// <summary>
            /// Runs when a page calls window.close. Only views tracked in PopupWebviewList are
            /// detached, and the toolbar is re-evaluated afterwards.
            /// </summary>
            public override void OnCloseWindow(WebView window)
            {
                base.OnCloseWindow(window);
                if (m_parentActivity.PopupWebviewList.Contains(window))
                {
                    m_parentActivity.PopupWebviewList.Remove(window);
                    (window.Parent as ViewGroup)?.RemoveView(window);
                    m_parentActivity.ToggleToolbarVisibility();
                }
            }

            public override bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Message resultMsg)
            {
                // Each popup copies the main view's settings and bridge, so course scripts behave
                // the same inside it; its bridge answers local server pages only.
                WebView newWebView = new WebView(view.Context);

                newWebView.SetBackgroundColor(Color.White);
                newWebView.Settings.JavaScriptEnabled = true;
                newWebView.Settings.DomStorageEnabled = true;
                newWebView.Settings.DatabaseEnabled = true;
                newWebView.Settings.AllowContentAccess = true;
                newWebView.Settings.AllowFileAccess = true;
                newWebView.ClearCache(true);
                newWebView.Settings.UseWideViewPort = true;
                newWebView.ClearHistory();

                if (WebViewFeature.IsFeatureSupported(WebViewFeature.WebMessageListener))
                {
                    WebViewCompat.AddWebMessageListener(newWebView, "scormBridge", new HashSet<string> { m_parentActivity.ViewModel.LocalIPAddress + ":8080" }, new JSObjectHandle(m_parentActivity));
                }
                newWebView.Settings.SetPluginState(WebSettings.PluginState.On);
                newWebView.Settings.AllowFileAccessFromFileURLs = false;
                newWebView.Settings.AllowUniversalAccessFromFileURLs = false;
                newWebView.Settings.SaveFormData = true;
                newWebView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                newWebView.Settings.SetSupportMultipleWindows(true);

                // A WebView is a ViewGroup, so the popup is added as a full-size child of the view
                // that opened it and covers it. A popup opened from a popup nests inside that
                // popup.
                Android.Views.ViewGroup parentWebView = (Android.Views.ViewGroup)view;
                parentWebView.AddView(newWebView, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));

                // The transport in resultMsg gives the new view back to the WebView, which then
                // loads the requested window content into it once the message is sent.
                WebView.WebViewTransport target = (WebView.WebViewTransport)resultMsg.Obj;

                target.WebView = newWebView;
                resultMsg.SendToTarget();

                // Clients are attached after the hand-off, so PDF redirects, progress and further
                // popups behave the same as in the main view.
                newWebView.SetWebViewClient(m_parentActivity.m_scormWebViewClient);
                newWebView.SetWebChromeClient(m_parentActivity.m_scormWebChromeViewClient);

                m_parentActivity.PopupWebviewList.Add(newWebView);
                m_parentActivity.ToggleToolbarVisibility();

                return true;
            }
        }

        /// <summary>
        /// The overlay stays up while progress is below 100 and is dismissed at 100; for example,
        /// 40 shows it and 100 hides it.
        /// </summary>
        void UpdateProgressView(int aNewProgress)
        {
            if (aNewProgress < 100)
            {
                vwOverlayView.ShowOverlay(this, true, null);
            }
            else
            {
                vwOverlayView.DismissOverlay();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // These events are subscribed to on the type, so they are removed before being
                // added again to keep one subscription per handler across repeated resumes.
                StreamAssetManager.AssetDownloadFinished -= HandleScormModuleDownloadFinished;
                StreamAssetManager.AssetDownloadFailed -= HandleScormModuleDownloadFailed;
                StreamAssetManager.AssetDownloadFinished += HandleScormModuleDownloadFinished;
                StreamAssetManager.AssetDownloadFailed += HandleScormModuleDownloadFailed;

                // OnPause stops the server, so each resume restarts it here. If the module has not
                // been downloaded, the overlay stays up until one of the download handlers fires.
                if (ViewModel.IsScormModuleDownloaded)
                {
                    StartWebserverAndLoadScormCourse();
                }
                else
                {
                    if (vwOverlayView == null)
                    {
                        vwOverlayView = new CustomOverlayView(this);
                    }
                    if (vwProgressOverlayView == null)
                    {
                        vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, null, null);
                    }

                    FrameLayout.LayoutParams layoutparams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                    vwProgressOverlayView.LayoutParameters = layoutparams;

                    vwOverlayView.OverlayIsland = vwProgressOverlayView;
                    vwOverlayView.ShowOverlay(this, true, null);
                }

                ToggleToolbarVisibility();
            }
        }

        /// <summary>
        /// The toolbar carries the Close action, so it is shown while any popup is open or when the
        /// module requires an exit button from the LMS. Otherwise it is hidden.
        /// </summary>
        void ToggleToolbarVisibility()
        {
            if (PopupWebviewList.Count > 0 || ViewModel.ScormModule.RequiresExitButtonFromLMS)
            {
                toolbar.Visibility = ViewStates.Visible;
            }
            else
            {
                toolbar.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The download events report every streamed asset, so only the one whose asset id matches
        /// this view model's asset is handled. UI work is moved to the main thread.
        /// </summary>
        void HandleScormModuleDownloadFinished(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            if (e.AssetToStream.LearningActivityAssetID == ViewModel.AssociatedAsset.LearningActivityAssetID)
            {
                Utility.InvokeOnMainThread(delegate
                {
                    vwOverlayView.DismissOverlay();
                    StartWebserverAndLoadScormCourse();
                });
            }
        }

        /// <summary>
        /// The URL is loaded only while the main view has none, so after a resume the server
        /// restarts under the existing page without reloading it.
        /// </summary>
        void StartWebserverAndLoadScormCourse()
        {
            ViewModel.StartWebserver();
            if (wvScormViewer.Url == null)
            {
                wvScormViewer.LoadUrl(ViewModel.LocalIPAddress + MelviTec.ViewModel.SCORMViewerViewModel.ScormViewerPageURL);
            }
        }

        /// <summary>
        /// A failed download of this module shows an alert, and pressing OK dismisses the viewer.
        /// </summary>
        void HandleScormModuleDownloadFailed(object sender, StreamAssetManager.AssetDownloadEventArgs e)
        {
            if (e.AssetToStream.LearningActivityAssetID == ViewModel.AssociatedAsset.LearningActivityAssetID)
            {
                DialogUtility.ShowAlertDialog(
                    LanguageManager.LocalizedWord.StreamFailed,
                    LanguageManager.LocalizedInstruction.ProblemOnDownloading,
                    LanguageManager.LocalizedButton.OK,
                    delegate
                    {
                        NavigationUtility.DismissCurrentController(true, null);
                    });
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            ViewModel.StopWebserver();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_closeMenuId, 0, LanguageManager.LocalizedWord.Close).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_closeMenuId)
            {
                HandleCloseButtonClicked();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            HandleCloseButtonClicked();
        }

        /// <summary>
        /// With popups open, the most recent one receives a synthetic unload event so its scripts
        /// can react. After 500 ms it is detached on the main thread, unless OnCloseWindow already
        /// removed it because the page closed itself. With no popups, a downloaded course is asked
        /// to return to the LMS through its own script; otherwise the screen is dismissed directly.
        /// </summary>
        void HandleCloseButtonClicked()
        {
            if (PopupWebviewList.Count > 0)
            {
                WebView _webViewToClose = PopupWebviewList.Last();
                _webViewToClose.EvaluateJavascript("window.dispatchEvent(new Event('unload'));", null);

                Task.Run(async () =>
                {
                    await Task.Delay(500);
                    Utility.InvokeOnMainThread(() =>
                    {
                        if (_webViewToClose != null && PopupWebviewList.Contains(_webViewToClose))
                        {
                            PopupWebviewList.Remove(_webViewToClose);
                            ((ViewGroup)_webViewToClose.Parent).RemoveView(_webViewToClose);
                            ToggleToolbarVisibility();
                        }
                    });
                });
            }
            else
            {
                if (ViewModel.IsScormModuleDownloaded)
                {
                    wvScormViewer.EvaluateJavascript("LMSControl.returnToLMS();", null);
                }
                else
                {
                    NavigationUtility.DismissCurrentController(false, null);
                }
            }
        }

        void InitializeScormCourse()
        {
            string _javascriptToExecute = ViewModel.InitializeScormCourse();

            wvScormViewer.EvaluateJavascript(_javascriptToExecute, null);
        }

        static string GetLocalIPAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            try
            {
                listener.Start();
                var localEp = (IPEndPoint)listener.LocalEndpoint;

                return "http://" + localEp.Address.ToString();
            }
            finally
            {
                listener.Stop();
            }
        }

        /// <summary>
        /// The download handlers are removed here as well, because the events outlive this
        /// activity.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            DestroyWebView();

            StreamAssetManager.AssetDownloadFinished -= HandleScormModuleDownloadFinished;
            StreamAssetManager.AssetDownloadFailed -= HandleScormModuleDownloadFailed;
        }

        void DestroyWebView()
        {
        }
    }
}
