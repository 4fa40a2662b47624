/*
 * Activity that hosts a WebView for single sign-on. On its first resume it loads the logout URL
 * when the view model provides one and, once that page reports 100% progress, loads the login URL;
 * otherwise it loads the login URL directly. The chrome client records the current page URL and
 * drives the loading overlay on each progress update. Page script calls a bridge named
 * loginComplete, whose postMessage hands JSON to the view model only while the current page has
 * the same scheme and host as the login URL. The activity also follows the static
 * PreventViewDimChanged events of both login view models to keep the screen on or let it dim.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Android.Net;
using Java.Interop;
using Android.Graphics.Drawables;
using Newtonsoft.Json.Linq;
using Android.Net.Http;
using Android.Util;
using Android.Content.Res;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    [Activity(Label = "Login", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SSOLoginWebView : OasisAppCompatActivityBase
    {
        #region Variables

        Android.Support.V7.Widget.Toolbar toolbar;
        WebView wvLoginView;

        const int m_purchaseMenuId = 99;
        IMenu m_menu;

        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        /// <summary>
        /// Set while the logout page loads, and cleared when it finishes and the login page is
        /// requested.
        /// </summary>
        private bool m_isNavigatingToLogoutPage = false;

        /// <summary>
        /// The chrome client writes this on the UI thread, and postMessage reads it from the thread
        /// the WebView uses for JavaScript calls; volatile makes the latest write visible there.
        /// </summary>
        private volatile string m_currentPageUrl;


        #endregion

        #region Properties

        public SSOLoginViewModel ViewModel { get; private set; }
        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);
                // The screen stays on from the start; PreventViewDim events can change this later.
                Window.AddFlags(WindowManagerFlags.KeepScreenOn);

                wvLoginView = FindViewById<WebView>(Resource.Id.purchase_webview);
                wvLoginView.SetWebViewClient(new SSOLoginWebViewClient());
                wvLoginView.SetWebChromeClient(new SSOLoginWebChromeViewClient(this));
                wvLoginView.Settings.JavaScriptEnabled = true;

                // Remote debugging of web contents is on only for debuggable builds.
                WebView.SetWebContentsDebuggingEnabled((ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Login;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(wvLoginView.Context);
                }
                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(wvLoginView.Context, DialogUtility.LoadingProgressOverlayStyle.Normal, null, null);
                }

                // The progress overlay fills its parent and becomes the island shown inside the
                // overlay view.
                FrameLayout.LayoutParams distortLayoutParams = new FrameLayout.LayoutParams(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = distortLayoutParams;

                vwOverlayView.OverlayIsland = vwProgressOverlayView;

            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            this.ViewModel = new SSOLoginViewModel();
        }

        /// <summary>
        /// True when aUrl has the same scheme and host as SSOLoginUrl, ignoring case, path and
        /// query. A page on the same host under another path matches, while the same host over a
        /// different scheme does not. A null or empty URL, a missing view model, an empty login URL
        /// or an empty page host gives false.
        /// </summary>
        private bool IsLoginPage(string aUrl)
        {
            if (string.IsNullOrEmpty(aUrl) || ViewModel == null || string.IsNullOrEmpty(ViewModel.SSOLoginUrl))
            {
                return false;
            }
            Android.Net.Uri pageUri = Android.Net.Uri.Parse(aUrl);
            Android.Net.Uri loginUri = Android.Net.Uri.Parse(ViewModel.SSOLoginUrl);
            return string.Equals(pageUri.Scheme, loginUri.Scheme, StringComparison.OrdinalIgnoreCase)
                && !string.IsNullOrEmpty(pageUri.Host)
                && string.Equals(pageUri.Host, loginUri.Host, StringComparison.OrdinalIgnoreCase);
        }

        private void UpdateProgressView(int aNewProgress)
        {
            // The overlay stays up while a page is still loading.
            if (aNewProgress < 100)
            {
                vwOverlayView.ShowOverlay(this, true);
            }
            else
            {
                // When the logout page reaches 100%, the login page is started instead of
                // dismissing the overlay, so the overlay stays up across both loads.
                if (m_isNavigatingToLogoutPage)
                {
                    m_isNavigatingToLogoutPage = false;
                    wvLoginView.LoadUrl(ViewModel.SSOLoginUrl);
                }
                else
                {
                    vwOverlayView.DismissOverlay();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Exposed to page script as loginComplete; OnDestroy removes it again.
                wvLoginView.AddJavascriptInterface(new JSObjectHandle(this), "loginComplete");
            }

            // Runs only while the WebView has no page yet, so returning to the activity does not
            // restart the sign-in flow.
            if (!AndroidStateActivity.Instance.IsCrashEncounter && wvLoginView.Url == null)
            {
                if (!string.IsNullOrEmpty(ViewModel.SSOLogoutUrl))
                {
                    m_isNavigatingToLogoutPage = true;
                    wvLoginView.LoadUrl(ViewModel.SSOLogoutUrl);
                }
                else
                {
                    wvLoginView.LoadUrl(ViewModel.SSOLoginUrl);
                }
            }

            // These events are static, so handlers are removed before being added to avoid
            // duplicates, and removed again in OnDestroy so the view models do not keep this
            // activity alive.
            LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            LoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged += HandlePreventViewDimStatusChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            wvLoginView?.RemoveJavascriptInterface("loginComplete");

            LoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
            SSOLoginViewModel.PreventViewDimChanged -= HandlePreventViewDimStatusChanged;
        }

        void PreventViewDim(bool aPreventDim)
        {
            // Window flags are changed on the main thread, so the work is marshalled there.
            Utility.InvokeOnMainThread(() =>
            {
                if (aPreventDim)
                {
                    Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }
                System.Console.WriteLine(string.Format("#SSOLoginView PreventViewDim: {0}", aPreventDim));
            });
        }

        /// <summary>
        /// Two overloads handle the event-args types of LoginViewModel and SSOLoginViewModel; both
        /// forward to PreventViewDim.
        /// </summary>
        void HandlePreventViewDimStatusChanged(object sender, LoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            System.Console.WriteLine(string.Format("#SSOLoginView HandlePreventViewDimStatusChanged PreventDim: {0}", e.PreventDim));
        }

        void HandlePreventViewDimStatusChanged(object sender, SSOLoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            System.Console.WriteLine(string.Format("#SSOLoginView HandlePreventViewDimStatusChanged PreventDim: {0}", e.PreventDim));
        }
        #endregion

        #region ToolbarControl
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The Close item always shows in the toolbar, and selecting it acts as back.
            menu.Add(0, m_purchaseMenuId, 0, "Close").SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_purchaseMenuId)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        #endregion

        #region JSObjectHandle

        /// <summary>
        /// Object exposed to page script; only methods marked JavascriptInterface can be called
        /// from JavaScript.
        /// </summary>
        private class JSObjectHandle : Java.Lang.Object
        {
            SSOLoginWebView m_parentActivity;
            public JSObjectHandle(SSOLoginWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            [Android.Webkit.JavascriptInterface]
            [Export("postMessage")]
            public void postMessage(string aReturn)
            {
                try
                {
                    // Messages are dropped unless the page last reported by the chrome client is
                    // on the login URL's scheme and host.
                    if (!m_parentActivity.IsLoginPage(m_parentActivity.m_currentPageUrl))
                    {
                        System.Console.WriteLine("SSO Login View ignored message from a page outside the login site");
                        return;
                    }

                    string result = aReturn;
                    // Invalid JSON throws here; the catch below only logs it, along with any error
                    // from the view model.
                    var jsonObject = JObject.Parse(aReturn);

                    m_parentActivity.ViewModel.HandleLoginSuccessScriptMessage(jsonObject);
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("Error in SSO Login View handling: " + e.ToString());
                }
            }
        }
        #endregion

        public class SSOLoginWebViewClient : WebViewClient
        {
            /// <summary>
            /// Keeps link navigation inside this WebView instead of handing it to another app.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }

        public class SSOLoginWebChromeViewClient : WebChromeClient
        {
            private SSOLoginWebView m_parentActivity;

            public SSOLoginWebChromeViewClient(SSOLoginWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Called repeatedly during a load. The URL is recorded before the overlay update so
            /// that postMessage checks the page currently loading.
            /// </summary>
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);

                m_parentActivity.m_currentPageUrl = view.Url;
                m_parentActivity.UpdateProgressView(newProgress);
            }
        }
    }
}
