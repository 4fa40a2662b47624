/*
 * Shows the password recovery page in a WebView inside an activity that reuses the purchase-course
 * layout. A WebChromeClient reports load progress to UpdateProgressView, which keeps a dimmed
 * progress overlay over the page until progress reaches 100. The page is loaded on the first
 * resume only. The Done menu item and the back button both lead to the login screen. When the app
 * state records a crash, both the setup and the page load are skipped.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Because the activity handles size and orientation changes itself, it is not recreated on
    /// rotation, so the loaded page in the WebView is kept.
    /// </summary>
    [Activity(Label = "ForgotPasswordView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class ForgotPasswordView : OasisAppCompatActivityBase
    {
        Android.Support.V7.Widget.Toolbar toolbar;
        WebView m_forgotPasswordWebView;
        /// <summary>
        /// Id of the Done menu item, matched in OnOptionsItemSelected.
        /// </summary>
        const int m_purchaseMenuId = 99;
        IMenu m_menu;

        CustomOverlayView vwOverlayView;
        ProgressOverlayView vwProgressOverlayView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Setup runs only when no crash is recorded; OnResume checks the same flag, because
            // the WebView field would otherwise be null there.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Set our view from the "main" layout resource
                SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

                m_forgotPasswordWebView = FindViewById<WebView>(Resource.Id.purchase_webview);
                m_forgotPasswordWebView.SetWebViewClient(new ForgotPasswordWebViewClient());
                m_forgotPasswordWebView.SetWebChromeClient(new ForgotPasswordWebChromeViewClient(this));

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = LanguageManager.LocalizedWord.RecoverPassword;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                // Prepare the loading progress dialogs
                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }

                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(
                        this,
                        DialogUtility.LoadingProgressOverlayStyle.LoadingWithCaptionAndIndeterminateBar,
                        null, null);
                }

                var overlayIslandParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = overlayIslandParams;
                // The progress view becomes the overlay's single island and fills the overlay.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        private void UpdateProgressView(int aNewProgress)
        {
            // Every progress value below 100 calls ShowOverlay again; because the overlay stays in
            // the same parent, a repeated call only resets its background, fade and timer state. A
            // value of 100 fades the overlay out.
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
                // Url stays null until the first load, so resuming after the page has loaded does
                // not reload it.
                if (m_forgotPasswordWebView.Url == null)
                {
                    m_forgotPasswordWebView.LoadUrl(AppConfig.PasswordRecoveryURL);
                }
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_purchaseMenuId, 0, LanguageManager.LocalizedWord.Done).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Goes through OnBackPressed, so Done and the back button lead to the same login
            // screen.
            if (item.ItemId == m_purchaseMenuId)
            {
                // This is only to dismiss the Forgot Password page. The user name / email is not filled in
                OnBackPressed();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // The base method is not called, so back never just closes this activity and always
            // navigates to the login screen instead.
            NavigationUtility.NavigateToLoginScreen(true, true);
        }

        /// <summary>
        /// Prevent this webview to load site specific by site.
        /// </summary>
        public class ForgotPasswordWebViewClient : WebViewClient
        {
            /// <summary>
            /// Loads every requested link into this same WebView, so navigation stays on this
            /// page's view instead of being handed to another app.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }

        public class ForgotPasswordWebChromeViewClient : WebChromeClient
        {
            private ForgotPasswordView m_parentActivity;

            public ForgotPasswordWebChromeViewClient(ForgotPasswordView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            public override void OnProgressChanged(WebView view, int newProgress)
            {
                // Called on each progress update from 0 to 100; each value is forwarded to
                // UpdateProgressView.
                base.OnProgressChanged(view, newProgress);
                m_parentActivity.UpdateProgressView(newProgress);
            }
        }

    }
}
