using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using static MelviTec.DialogUtility;
using Java.Interop;
using Newtonsoft.Json.Linq;
using MelviTec.Constant;
using MelviTec.ViewModel;
using System;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "Login", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SSOLoginWebView : OasisAppCompatActivityBase
    {
        private AndroidX.AppCompat.Widget.Toolbar toolbar;

        public SSOLoginViewModel ViewModel { get; private set; }

        private Android.Webkit.WebView wvLoginView;

        private const int m_closeMenuId = 99;

        private IMenu m_menu;
        private CustomOverlayView vwOverlayView;
        private ProgressOverlayView vwProgressOverlayView;
        private bool m_isNavigatingToLogoutPage;
        private bool m_isLoginPageLoaded;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                this.SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

                this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);

                wvLoginView = FindViewById<Android.Webkit.WebView>(Resource.Id.purchase_webview);

                wvLoginView.SetWebViewClient(new SSOLoginWebViewClient());
                wvLoginView.SetWebChromeClient(new SSOLoginWebChromeViewClient(this));

                wvLoginView.Settings.JavaScriptEnabled = true;
                wvLoginView.Settings.DomStorageEnabled = true;

#if DEBUG
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
#endif
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    // Make the ToolBar be our App Bar
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = LanguageManager.LocalizedWord.Login;
                    //Make sure not showing the Back/Home button on the ToolBar and disable so that user can't click
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(wvLoginView.Context);
                }

                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(wvLoginView.Context, LoadingProgressOverlayStyle.SemiTransparentBackground, null, null);
                }

                var layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = layoutParams;

                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            ViewModel = new SSOLoginViewModel();
        }

        private void UpdateProgressView(int aNewProgress)
        {
            if (aNewProgress < 100)
            {
                vwOverlayView.ShowOverlay(this, true);
            }
            else if (m_isNavigatingToLogoutPage)
            {
                m_isNavigatingToLogoutPage = false;
                wvLoginView.LoadUrl(ViewModel.SSOLoginUrl);
            }
            else
            {
                vwOverlayView.DismissOverlay();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            wvLoginView?.AddJavascriptInterface(new JSObjectHandle(this), "loginComplete");

            if (!AndroidStateActivity.Instance.IsCrashEncounter && !m_isLoginPageLoaded)
            {
                m_isLoginPageLoaded = true;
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

        private void PreventViewDim(bool aPreventDim)
        {
            Utility.InvokeOnMainThread(() =>
            {
                if (aPreventDim)
                {
                    this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                }
                else
                {
                    this.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                }

                Console.WriteLine($"#SSOLoginView PreventViewDim: {aPreventDim}");
            });
        }

        private void HandlePreventViewDimStatusChanged(object sender, LoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            Console.WriteLine($"#SSOLoginView HandlePreventViewDimStatusChanged PreventDim: {e.PreventDim}");
        }

        private void HandlePreventViewDimStatusChanged(object sender, SSOLoginViewModel.PreventViewDimChangedEventArgs e)
        {
            PreventViewDim(e.PreventDim);
            Console.WriteLine($"#SSOLoginView HandlePreventViewDimStatusChanged PreventDim: {e.PreventDim}");
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_closeMenuId, 0, "Close").SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_closeMenuId)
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

        private class JSObjectHandle : Java.Lang.Object
        {
            private SSOLoginWebView m_parentActivity;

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
                    var scriptMessage = JObject.Parse(aReturn);

                    m_parentActivity.ViewModel.HandleLoginSuccessScriptMessage(scriptMessage);
                }
                catch (Exception aException)
                {
                    Console.WriteLine("Error in SSO Login View handling: " + aException.ToString());
                }
            }
        }

        public class SSOLoginWebViewClient : Android.Webkit.WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());

                return false;
            }
        }

        public class SSOLoginWebChromeViewClient : Android.Webkit.WebChromeClient
        {
            private SSOLoginWebView m_parentActivity;

            public SSOLoginWebChromeViewClient(SSOLoginWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                m_parentActivity.UpdateProgressView(newProgress);
            }
        }
    }
}
