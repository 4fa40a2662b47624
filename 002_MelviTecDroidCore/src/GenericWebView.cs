/*
 * A full-screen in-app browser built in code: a vertical layout holds a toolbar titled from the
 * intent and a WebView with JavaScript and DOM storage on. The URL comes from the TargetUrl extra,
 * or else from the intent's data string, and loading waits until OnResume. Page progress from the
 * chrome client drives a dimming overlay with a loading island, shown below 100 and dismissed at
 * 100. When DoSupportCloseFromJavascript is set, the page can send a JSON result that closes this
 * screen and shows that result in an alert. All setup and loading are skipped once a crash has
 * been recorded.
 */
using System;
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Webkit;
using Android.Widget;
using Android.Views;
using MelviTec.DroidCore;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so rotating keeps the loaded page
    /// instead of recreating the activity.
    /// </summary>
    [Activity(Label = "GenericWebView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class GenericWebView : OasisAppCompatActivityBase
    {
        private LinearLayout layoutMainLayout;
        private RelativeLayout layoutWebView;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private WebView wvGeneric;
        private string m_webViewUrl;
        private string m_title;
		/// <summary>
		/// Read from the intent; the JavaScript bridge is added only when this is true.
		/// </summary>
		private bool m_doSupportCloseFromJavascript;
        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When a crash has been recorded nothing is built, and OnResume checks the same flag
            // before touching the WebView.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {	
                layoutMainLayout = new LinearLayout(this);
                layoutMainLayout.Id = View.GenerateViewId();
                layoutMainLayout.Orientation = Orientation.Vertical;
                SetContentView(layoutMainLayout);

                //ToolBar
                toolbar = new Android.Support.V7.Widget.Toolbar(this);
                toolbar.Id = Resource.Id.toolbar;
                layoutMainLayout.AddView(toolbar);
                SetSupportActionBar(toolbar);
                m_webViewUrl = Intent.GetStringExtra("TargetUrl");
                m_title = Intent.GetStringExtra("Title");
                m_doSupportCloseFromJavascript = Intent.GetBooleanExtra("DoSupportCloseFromJavascript", false);
                Console.WriteLine("GenericWebView datastring:" + Intent.DataString);
                // Fallback for intents that carry the address as data; the title then defaults to
                // Overview.
                if(string.IsNullOrEmpty(m_webViewUrl) && !string.IsNullOrEmpty(Intent.DataString)){
                    m_webViewUrl = Intent.DataString;
                    m_title = "Overview"; //default title
                }
                SupportActionBar.Title = m_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                //WebView
                layoutWebView = new RelativeLayout(this);
                layoutWebView.Id = View.GenerateViewId();
                layoutWebView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                layoutMainLayout.AddView(layoutWebView);

                //webview inside webview_layout
                wvGeneric = new WebView(this);
                wvGeneric.Id = View.GenerateViewId();
                wvGeneric.Settings.JavaScriptEnabled = true;
                // A static setting, so it enables remote debugging for every WebView in the app
                // process, not just this one.
                WebView.SetWebContentsDebuggingEnabled(true);
                wvGeneric.Settings.DomStorageEnabled = true;
				if (m_doSupportCloseFromJavascript) 
				{
					// Exposed to page scripts as window.closeMobileAppBrowser, whose exported
					// postMessage and closeMobileAppBrowser methods each take a JSON string.
					wvGeneric.AddJavascriptInterface (new JSObjectHandle (this), "closeMobileAppBrowser");
				}
                wvGeneric.SetWebViewClient(new GenericWebViewClient());
                wvGeneric.SetWebChromeClient(new GenericWebChromeViewClient(this));
                wvGeneric.LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
                layoutWebView.AddView(wvGeneric);

                //CookieManager
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    CookieManager cookieManager = CookieManager.Instance;
                    cookieManager.SetAcceptThirdPartyCookies(wvGeneric, true);
                }

                //Prepare Progress Overlay View
                if (vwOverlayView == null) {
                    vwOverlayView = new CustomOverlayView (this);
                }
                if (vwProgressOverlayView == null) {
                    vwProgressOverlayView = new ProgressOverlayView (this, DialogUtility.LoadingProgressOverlayStyle.DialogLoadingProgressWithBackground, null, null);
                }
                Android.Widget.FrameLayout.LayoutParams _overlayParameters = new Android.Widget.FrameLayout.LayoutParams (Android.Widget.FrameLayout.LayoutParams.MatchParent, Android.Widget.FrameLayout.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = _overlayParameters;
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        /// <summary>
        /// Any value below 100, including 0, shows the overlay, and exactly 100 dismisses it, so
        /// the overlay stays up until the page reports full progress.
        /// </summary>
        private void UpdateProgressView(int aNewProgress) {
            if (aNewProgress == 100) {
                vwOverlayView.DismissOverlay ();
            }
            else {
                vwOverlayView.ShowOverlay ((Activity)this, true);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter) {
                // Loads only when nothing is loaded yet, so returning to this screen keeps the
                // current page and its history.
                if (wvGeneric.Url == null) {
                    //Load WebView
                    wvGeneric.LoadUrl(m_webViewUrl);
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int _itemId = item.ItemId;
            // The toolbar's up arrow behaves like the back button.
            if (_itemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        //WebView Class
        public class GenericWebViewClient : WebViewClient
        {
            /// <summary>
            /// Navigation stays in this WebView: the requested URL is loaded here, and returning
            /// false lets the WebView go on handling it instead of passing it to another app.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }

        public class GenericWebChromeViewClient : WebChromeClient {
            private GenericWebView m_parentActivity;

            public GenericWebChromeViewClient (GenericWebView aParentActivity) : base() {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Forwards each progress value, 0 to 100, to the parent activity's overlay handling.
            /// </summary>
            public override void OnProgressChanged (WebView view, int newProgress) {
                base.OnProgressChanged (view, newProgress);

                m_parentActivity.UpdateProgressView (newProgress);
            }
        }

        /// <summary>
        /// The bridge object added to the WebView; it holds the activity it was created for.
        /// </summary>
        private class JSObjectHandle : Java.Lang.Object
        {
            private GenericWebView m_parentActivity;

            public JSObjectHandle(GenericWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// These two attributes make the method callable from page JavaScript under the
            /// exported name.
            /// </summary>
            [JavascriptInterface]
            [Java.Interop.Export("postMessage")]
            public void postMessage(string aReturn)
            {
                try
                {
                    // Expects a JSON object with returnValue, returnTitle and returnMessage. A
                    // parse failure is caught and only logged, leaving the screen open.
                    Newtonsoft.Json.Linq.JObject _data = Newtonsoft.Json.Linq.JObject.Parse(aReturn);
                    string _returnValue = _data.Value<string>("returnValue");
                    string _returnTitle = _data.Value<string>("returnTitle");
                    string _returnMessage = _data.Value<string>("returnMessage");

                    // Closes this screen first; the callback then shows returnTitle and
                    // returnMessage in an alert with an OK button.
                    NavigationUtility.DismissCurrentController(true, () => {
                        if(_returnValue.ToLower() == "success")
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, DroidCore.LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, DroidCore.LanguageManager.LocalizedButton.OK);
                        }
                    });
                }
                catch (Exception exception)
                {
                    Console.WriteLine("Error in GenericWebView: " + exception.ToString());
                }
            }

			[JavascriptInterface]
			[Java.Interop.Export("closeMobileAppBrowser")]
			public void closeMobileAppBrowser(string aReturn)
			{
				// Same handling as postMessage, reached under the closeMobileAppBrowser method
				// name.
				try
				{
					Newtonsoft.Json.Linq.JObject _data = Newtonsoft.Json.Linq.JObject.Parse(aReturn);
					string _returnValue = _data.Value<string>("returnValue");
					string _returnTitle = _data.Value<string>("returnTitle");
					string _returnMessage = _data.Value<string>("returnMessage");

					NavigationUtility.DismissCurrentController(true, () => {
						if(_returnValue.ToLower() == "success")
						{
							DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, DroidCore.LanguageManager.LocalizedButton.OK);
						}
						else
						{
							DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, DroidCore.LanguageManager.LocalizedButton.OK);
						}
					});
				}
				catch (Exception exception)
				{
					Console.WriteLine("Error in GenericWebView: " + exception.ToString());
				}
			}
        }
    }
}
