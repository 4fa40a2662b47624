using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Webkit;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Plugin.Connectivity.Abstractions;
using Unity;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;
using AndroidX.AppCompat.Widget;
using Android.Runtime;
using Java.Interop;
using Newtonsoft.Json.Linq;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "UpdateUserInfoView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class UpdateUserInfoView : OasisAppCompatActivityBase
    {
        public UpdateUserInfoViewModel ViewModel { get; private set; }
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private WebView wvUpdateUserInfoView;

        private User User;
        private string InterceptUpdateUserDataURL;
        private bool AfterLogin;

        private const int m_purchaseMenuId = 99;
        private IMenu m_menu;

        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;

        private volatile string m_currentPageUrl;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Set our view from the layout resource
                this.SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

                // Set our view 
                wvUpdateUserInfoView = this.FindViewById<WebView>(Resource.Id.purchase_webview);
                wvUpdateUserInfoView.SetWebViewClient(new PurchaseWebViewClient());
                wvUpdateUserInfoView.SetWebChromeClient(new PurchaseWebChromeViewClient(this));
                wvUpdateUserInfoView.Settings.JavaScriptEnabled = true;
                wvUpdateUserInfoView.AddJavascriptInterface(new JSObjectHandle(this), "interceptComplete");
                ViewModel.NewInterceptURLEvent += HandleNewInterceptURL;

#if DEBUG
                WebView.SetWebContentsDebuggingEnabled(true);
#endif

                // Set our view with the modal toolbar
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }

                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground);
                }

                FrameLayout.LayoutParams progressViewLayoutParams = new FrameLayout.LayoutParams(ActionBar.LayoutParams.MatchParent, ActionBar.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressViewLayoutParams;
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            if (AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.InterceptUpdateUserDataURL != null)
            {
                User = AndroidStateActivity.Instance.User;
                InterceptUpdateUserDataURL = AndroidStateActivity.Instance.InterceptUpdateUserDataURL;
                AfterLogin = AndroidStateActivity.Instance.AfterLogin;
                ViewModel = new UpdateUserInfoViewModel(User, InterceptUpdateUserDataURL, AfterLogin);

                AndroidStateActivity.Instance.User = null;
                AndroidStateActivity.Instance.InterceptUpdateUserDataURL = null;
            }
            else
            {
                throw new Exception("Need User, and LearningActivity to create PurchaseWebViewModel");
            }
        }

        private void UpdateProgressView(int aNewProgress)
        {
            if (aNewProgress < 100)
                vwOverlayView.ShowOverlay(this);
            else
                vwOverlayView.DismissOverlay();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                if (wvUpdateUserInfoView.Url == null)
                {
                    wvUpdateUserInfoView.LoadUrl(ViewModel.InterceptURL);
                }
            }
        }

        // Raised off the UI thread; an empty answer (no page pending, or the request failed) keeps the shown page.
        private void HandleNewInterceptURL(object sender, UpdateUserInfoViewModel.NewInterceptURLEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewInterceptURL))
            {
                Utility.InvokeOnMainThread(() => wvUpdateUserInfoView.LoadUrl(e.NewInterceptURL));
            }
        }

        public override void OnBackPressed()
        {
            //dont do anything
        }

        private static bool IsSameOrigin(string aUrl, string aOtherUrl)
        {
            if (!System.Uri.TryCreate(aUrl, UriKind.Absolute, out System.Uri first)
                || !System.Uri.TryCreate(aOtherUrl, UriKind.Absolute, out System.Uri second))
                return false;

            return System.Uri.Compare(first, second, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
        }

        class JSObjectHandle : Java.Lang.Object
        {
            private UpdateUserInfoView m_parentActivity;

            public JSObjectHandle(UpdateUserInfoView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            [JavascriptInterface]
            [Export("postMessage")]
            public void postMessage(string aReturn)
            {
                try
                {
                    if (!IsSameOrigin(m_parentActivity.m_currentPageUrl, m_parentActivity.ViewModel.InterceptURL))
                        return;

                    JObject o = JObject.Parse(aReturn);
                    m_parentActivity.ViewModel.HandleScriptMessage(o);
                }
                catch(Exception z) {
                    System.Console.WriteLine("Error in UpdateUserInfo web view: " + z);
                }
            }
        }

        public class PurchaseWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                base.OnPageStarted(view, url, favicon);

                if (view.Context is UpdateUserInfoView parentActivity)
                {
                    parentActivity.m_currentPageUrl = url;
                }
            }
        }

        public class PurchaseWebChromeViewClient : WebChromeClient
        {
            private UpdateUserInfoView m_parentActivity;

            public PurchaseWebChromeViewClient(UpdateUserInfoView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);

                m_parentActivity.UpdateProgressView(newProgress);
            }
        }
    }
}
