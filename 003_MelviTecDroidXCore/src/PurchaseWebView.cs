/*
 * Runs a learning activity purchase in a WebView that loads the view model's purchase URL. The
 * page reports back through a JavaScript object registered as purchaseComplete. Its postMessage
 * parses the text as JSON and passes it to the view model's HandleScriptMessage. Page load
 * progress drives a full-screen progress overlay, shown below 100 and dismissed at 100. Leaving
 * goes through a Cancel entry that asks for confirmation first.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Android.Webkit;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using Java.Interop;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// The activity handles orientation and screen size changes itself, so rotation does not
    /// recreate it and reload the purchase page.
    /// </summary>
    [Activity(Label = "PurchaseWebView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/OasisTheme.Activity")]
    public class PurchaseWebView : OasisAppCompatActivityBase
    {
        AndroidX.AppCompat.Widget.Toolbar toolbar;

        WebView wvPurchaseView;

        User User;
        LearningActivity LearningActivity;

        const int m_cancelPurchaseMenuId = 99;
        public PurchaseWebViewModel ViewModel { get; private set; }

        IMenu m_menu;

        private CustomOverlayView vwOverlayView;

        private ProgressOverlayView vwProgressOverlayView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);

                wvPurchaseView = FindViewById<WebView>(Resource.Id.purchase_webview);

                wvPurchaseView.SetWebViewClient(new PurchaseWebViewClient());
                wvPurchaseView.SetWebChromeClient(new PurchaseWebChromeViewClient(this));
                wvPurchaseView.Settings.JavaScriptEnabled = true;
                // Exposes JSObjectHandle to page scripts as purchaseComplete. Only members marked
                // JavascriptInterface, here postMessage, can be called from the page.
                wvPurchaseView.AddJavascriptInterface(new JSObjectHandle(this), "purchaseComplete");

                // This static switch turns on web contents debugging for every WebView in the app
                // process, not only this one.
                WebView.SetWebContentsDebuggingEnabled(true);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);

                }


                // initialize the main area view if it isn't already shown
                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }

                // initialize the loading view if it isn't already shown
                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.SemiTransparentBackground);
                }
                FrameLayout.LayoutParams progressViewLayoutParams = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressViewLayoutParams;

                // The overlay is prepared but not shown here. UpdateProgressView shows and hides
                // it as the page loads.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Takes the user and learning activity from the shared hand-off and clears both so
            // they are not reused. If either is missing, creation aborts with an exception.
            if (AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.LearningActivity != null)
            {
                User = AndroidStateActivity.Instance.User;
                LearningActivity = AndroidStateActivity.Instance.LearningActivity;

                ViewModel = new PurchaseWebViewModel(User, LearningActivity);

                AndroidStateActivity.Instance.User = null;

                AndroidStateActivity.Instance.LearningActivity = null;
            }
            else
            {
                throw new Exception("Need User, and LearningActivity to create PurchaseWebViewModel");
            }
        }

        private void UpdateProgressView(int aNewProgress)
        {
            // Any progress below 100 shows the overlay, so reports of 30 or 99 keep it up and 100
            // dismisses it. Each report below 100 calls ShowOverlay again.
            if (aNewProgress < 100)
            {
                vwOverlayView.ShowOverlay(this, true);
            }
            else
            {
                vwOverlayView.DismissOverlay();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
   
            // The purchase URL is loaded only while the WebView has no page yet, so returning to
            // the screen does not restart a purchase in progress. After a recorded crash nothing
            // is loaded.
            if (!AndroidStateActivity.Instance.IsCrashEncounter && wvPurchaseView.Url == null)
            {
                wvPurchaseView.LoadUrl(ViewModel.PurchaseUrl);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_cancelPurchaseMenuId, 0, LanguageManager.LocalizedButton.Cancel).SetShowAsAction(ShowAsAction.IfRoom);
            var retVal = base.OnCreateOptionsMenu(menu);

            //this is the menu object required for dynamically changing the menu title and its visibility
            m_menu = menu;

            return retVal;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Cancel asks for confirmation first. Yes leaves through a back press, and No runs no
            // action.
            if (item.ItemId == m_cancelPurchaseMenuId)
            {
                DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.CancelPurchase, LanguageManager.LocalizedInstruction.NotCompletedPurchase, LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No, () =>
                {
                    OnBackPressed();
                }, null);

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }


        /// <summary>
        /// Bridge object handed to the WebView. It keeps the activity so that page messages can
        /// reach its view model.
        /// </summary>
        private class JSObjectHandle : Java.Lang.Object
        {
            PurchaseWebView m_parentActivity;

            public JSObjectHandle(PurchaseWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Page scripts call this as purchaseComplete.postMessage(text), and it runs on a
            /// WebView background thread rather than the UI thread. Text that is not a JSON object,
            /// such as an array or malformed input, makes JObject.Parse throw. That exception, like
            /// any error from the view model, is only logged.
            /// </summary>
            [JavascriptInterface]
            [Export("postMessage")]
            public void postMessage(string aReturn)
            {
                try
                {
                    var messageObject = JObject.Parse(aReturn);
                    m_parentActivity.ViewModel.HandleScriptMessage(messageObject);

                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("Error in purchase web view: " + ex.ToString());
                }
            }
        }

        public class PurchaseWebViewClient : WebViewClient
        {
            /// <summary>
            /// Loads each requested URL in this same WebView instead of handing it to another app.
            /// It returns false, which lets the WebView carry on with the request too.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }
        public class PurchaseWebChromeViewClient : WebChromeClient
        {
            PurchaseWebView m_parentActivity;
            public PurchaseWebChromeViewClient(PurchaseWebView aParentActivity)
            {
                this.m_parentActivity = aParentActivity;
            }

            /// <summary>
            /// Passes each progress report to UpdateProgressView, so the overlay follows the page
            /// load.
            /// </summary>
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                this.m_parentActivity.UpdateProgressView(newProgress);
            }
        }
    }
}
