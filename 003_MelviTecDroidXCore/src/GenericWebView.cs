/*
 * Hosts a full-screen browser activity built in code: a vertical layout with a toolbar above a
 * WebView that has JavaScript and DOM storage enabled. OnCreate reads the target url, title and a
 * close-from-JavaScript flag from the starting Intent, falling back to the Intent's data string.
 * OnResume loads the url only while the WebView has none. A WebChromeClient forwards load progress
 * to UpdateProgressView, which shows an overlay until progress reaches 100. When the flag is set,
 * page script can call a bridge object that parses a JSON result, dismisses this screen and shows
 * an alert with the result's title and message.
 */
using System;
using Android.Widget;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Webkit;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Newtonsoft.Json.Linq;
using Android;
using AuditApp.Android;
using Android.Content.PM;
using AndroidX.Core.App;
using Android.Net;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Rotation and screen size changes keep the activity and its loaded page instead of recreating
    /// them.
    /// </summary>
    [Activity (
        Label = "GenericWebView", 
        Theme = "@style/OasisTheme.Activity",
        ConfigurationChanges=ConfigChanges.Orientation|ConfigChanges.ScreenSize
    )]
    public class GenericWebView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Root of the layout built in code; the toolbar and the WebView container are stacked
        /// vertically inside it.
        /// </summary>
        private LinearLayout layoutMainLayout;

        //Webview Layout
        private RelativeLayout layoutWebView;
        private global::AndroidX.AppCompat.Widget.Toolbar toolbar;
        private WebView wvGeneric;      

        private String m_webViewUrl;
        private String m_title;
        private bool m_doSupportCloseFromJavascript;

        //Overlayview
        CustomOverlayView vwOverlayView;
        ProgressOverlayView vwProgressOverlayView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            //View is destroyed when there is uncaught exception resulting in crash of the app
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                layoutMainLayout = new LinearLayout(this);
                layoutMainLayout.Id = View.GenerateViewId();
                layoutMainLayout.Orientation = Orientation.Vertical;
                SetContentView(layoutMainLayout);

                //=====================================================================================
                //Initialize Toolbar
                //=====================================================================================
                toolbar = new global::AndroidX.AppCompat.Widget.Toolbar(this);
                toolbar.Id = Resource.Id.toolbar;
                layoutMainLayout.AddView(toolbar);
                SetSupportActionBar(toolbar);
                // TargetUrl and Title are optional extras, and DoSupportCloseFromJavascript is
                // false when absent.
                m_webViewUrl = Intent.GetStringExtra ("TargetUrl");
                m_title = Intent.GetStringExtra("Title");
                m_doSupportCloseFromJavascript = Intent.GetBooleanExtra("DoSupportCloseFromJavascript", false);
                Console.WriteLine("GenericWebView datastring:" + Intent.DataString);
                // An Intent with no TargetUrl but a data Uri loads that Uri under the fixed title
                // Overview; with neither, m_webViewUrl stays null or empty.
                if ((string.IsNullOrEmpty(m_webViewUrl)) && (!string.IsNullOrEmpty(Intent.DataString)))
                {
                    m_webViewUrl = Intent.DataString;
                    m_title = "Overview";

                }

                SupportActionBar.Title = m_title;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);

                //=====================================================================================
                //Initialize Webkit
                //=====================================================================================
                layoutWebView = new RelativeLayout(this);
                layoutWebView.Id = View.GenerateViewId();
                // The container fills the space left below the toolbar, and the WebView in turn
                // fills the container.
                layoutWebView.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                layoutMainLayout.AddView(layoutWebView);

                wvGeneric = new WebView(this);
                wvGeneric.Id = View.GenerateViewId();
                wvGeneric.Settings.JavaScriptEnabled = true;
                // This static setting turns on remote content debugging for every WebView in the
                // app process, not just this one.
                WebView.SetWebContentsDebuggingEnabled(true);
                wvGeneric.Settings.DomStorageEnabled = true;
                if (m_doSupportCloseFromJavascript)
                {
                    // Page script reaches the bridge as window.closeMobileAppBrowser and can call
                    // either exported method on it, e.g. closeMobileAppBrowser.postMessage(json);
                    // the object is added only when the Intent flag is true.
                    wvGeneric.AddJavascriptInterface(new JSObjectHandle(this), "closeMobileAppBrowser");
                }
                wvGeneric.SetWebViewClient(new GenericWebViewClient());
                wvGeneric.SetWebChromeClient(new GenericWebChromeViewClient(this));
                wvGeneric.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                layoutWebView.AddView(wvGeneric);

                //Enable WebKit cookie for version 21 and above
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    // Third-party cookies are accepted for this WebView only.
                    global::Android.Webkit.CookieManager.Instance.SetAcceptThirdPartyCookies(wvGeneric, true);
                }

                //Initialize Overlay
                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }
               
                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this,DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground, null, null);
                }
                ViewGroup.LayoutParams overlayParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = overlayParams;
                // The progress view becomes the island content of the overlay that
                // UpdateProgressView shows and dismisses.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        //Update progress overlay view, will be invoked by onProgressChange in webclient
        private void UpdateProgressView (int aNewProgress)
        {
            // Every value below 100 shows the overlay, e.g. 10, 40 and 80 each call ShowOverlay,
            // and only 100 dismisses it.
            if (aNewProgress == 100)
                vwOverlayView.DismissOverlay();
            else
                vwOverlayView.ShowOverlay(this);
        }

        protected override void OnResume()
        {
            base.OnResume();

            //If this is the first time resume is called, load the url
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Url is null only before the first load, so coming back from the background does
                // not reload the page; the crash check matters because wvGeneric is created only
                // when no crash was flagged.
                if (wvGeneric.Url == null)
                {
                    wvGeneric.LoadUrl(m_webViewUrl);
                }
            }
        }

        #region Handling Android Toolbar Items
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                // The up arrow enabled in OnCreate is handled as a back press.
                this.OnBackPressed();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region Javascript Object Handle for WebView to interface with Android Methods
        private class JSObjectHandle : Java.Lang.Object
        {
            GenericWebView m_parentActivity;
            public JSObjectHandle(GenericWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }


            /// <summary>
            /// The WebView calls JavascriptInterface methods on a background thread, not the UI
            /// thread.
            /// </summary>
            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("postMessage")]
            public void postMessage(string aReturn)
            {
                try
                {
                    // The argument must be a JSON object string such as
                    // {"returnValue":"success","returnTitle":"...","returnMessage":"..."}; invalid
                    // JSON throws here and is only logged, so the screen stays open.
                    var jObj = JObject.Parse(aReturn);
                    // A missing key yields null for that value rather than throwing.
                    string _returnValue = jObj.Value<string>("returnValue");
                    string _returnTitle = jObj.Value<string>("returnTitle");
                    string _returnMessage = jObj.Value<string>("returnMessage");

                    //Display Alert and dismiss this view
                    NavigationUtility.DismissCurrentController(true, new Action(() =>
                    {
                        if (_returnValue.ToLower() == "success")
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, LanguageManager.LocalizedButton.OK);
                        }
                    }));

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in GenericWebView: " + ex.ToString());
                }
            }

            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("closeMobileAppBrowser")]
            public void closeMobileAppBrowser(string aReturn)
            {
                try
                {
                    var jObj = JObject.Parse(aReturn);
                    string _returnValue = jObj.Value<string>("returnValue");
                    string _returnTitle = jObj.Value<string>("returnTitle");
                    string _returnMessage = jObj.Value<string>("returnMessage");

                    //Display Alert and dismiss this view
                    NavigationUtility.DismissCurrentController(true, new Action(() =>
                    {
                        if (_returnValue.ToLower() == "success")
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, LanguageManager.LocalizedButton.OK);
                        }
                        else
                        {
                            DialogUtility.ShowAlertDialog(_returnTitle, _returnMessage, LanguageManager.LocalizedButton.OK);
                        }
                    }));

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in GenericWebView: " + ex.ToString());
                }
            }

        }
        #endregion

        #region GenericWebViewClient
        public class GenericWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Links followed in the page are loaded in this same WebView instead of going to
                // another app.
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }
        #endregion

        #region WebChromeViewClient
        public class GenericWebChromeViewClient : WebChromeClient
        {
            private GenericWebView m_parentActivity;

            public GenericWebChromeViewClient(GenericWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            //Handle process change and pass progress to parent activity to update progress view
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                // Progress runs from 0 to 100, and each reported value reaches UpdateProgressView,
                // which dismisses the overlay only at 100.
                m_parentActivity.UpdateProgressView(newProgress);
            }

        }
        #endregion

    }
}
