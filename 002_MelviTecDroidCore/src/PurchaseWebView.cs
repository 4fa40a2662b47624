/*
 * Hosts a purchase page in a WebView with JavaScript enabled. The page reports back by calling
 * postMessage on the object registered as "purchaseComplete", which parses the string as JSON and
 * passes it to the view model. The user and learning activity are taken from AndroidStateActivity
 * in CreateViewModel and then cleared. OnResume loads the view model's purchase URL once. The
 * chrome client feeds page load progress to a loading overlay. Leaving the screen goes through a
 * toolbar Cancel item that asks for confirmation before acting like the back button.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Android.Support.V7.Widget;
using Newtonsoft.Json.Linq;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    [Activity(Label = "PurchaseWebView", ConfigurationChanges = ConfigChanges.ScreenLayout | ConfigChanges.Orientation, Theme = "@style/OasisTheme.Activity")]
    public class PurchaseWebView : OasisAppCompatActivityBase
    {
        Android.Support.V7.Widget.Toolbar toolbar;

        /// <summary>
        /// This stays null when the crash flag stops OnCreate, and OnResume checks the same flag
        /// before using it.
        /// </summary>
        WebView wvPurchaseView;
        User User;
        LearningActivity LearningActivity;

        /// <summary>
        /// A custom menu item id, compared in OnOptionsItemSelected to detect the Cancel item.
        /// </summary>
        private const int m_cancelPurchaseMenuId = 99;
        IMenu m_menu;

        CustomOverlayView vwOverlayView;
        ProgressOverlayView vwProgressOverlayView;


        public PurchaseWebViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityPurchaseCourseLayout);
                wvPurchaseView = FindViewById<WebView>(Resource.Id.purchase_webview);
                // The chrome client gets the activity so that progress callbacks can drive
                // UpdateProgressView.
                wvPurchaseView.SetWebViewClient(new PurchaseWebViewClient());
                wvPurchaseView.SetWebChromeClient(new PurchaseWebChromeViewClient(this));
                wvPurchaseView.Settings.JavaScriptEnabled = true;
                // The script on the page reaches JSObjectHandle under the name "purchaseComplete",
                // so it calls purchaseComplete.postMessage with a JSON string.
                wvPurchaseView.AddJavascriptInterface(new JSObjectHandle(this), "purchaseComplete");
                // Remote debugging of the page is turned on only when the app is built as
                // debuggable.
                WebView.SetWebContentsDebuggingEnabled((ApplicationInfo.Flags & ApplicationInfoFlags.Debuggable) != 0);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    // Both the up arrow and the home button are turned off, so the only toolbar
                    // route out is the confirmed Cancel item.
                    SupportActionBar.SetDisplayHomeAsUpEnabled(false);
                    SupportActionBar.SetHomeButtonEnabled(false);
                }

                // The overlays are created only when absent, so a second run of this code keeps
                // the existing instances.
                if (vwOverlayView == null)
                {
                    vwOverlayView = new CustomOverlayView(this);
                }
                if (vwProgressOverlayView == null)
                {
                    vwProgressOverlayView = new ProgressOverlayView(this, DialogUtility.LoadingProgressOverlayStyle.LoadingIndicator);
                }
                Android.Widget.FrameLayout.LayoutParams progressOverlayViewLayoutParams =
                    new Android.Widget.FrameLayout.LayoutParams(Android.Widget.RelativeLayout.LayoutParams.MatchParent, Android.Widget.RelativeLayout.LayoutParams.MatchParent);
                vwProgressOverlayView.LayoutParameters = progressOverlayViewLayoutParams;
                // The full-size progress view becomes the content shown whenever vwOverlayView is
                // displayed.
                vwOverlayView.OverlayIsland = vwProgressOverlayView;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Both values must be present in the shared state. They are cleared right after the
            // view model is built, and a missing value throws.
            if (AndroidStateActivity.Instance.User != null && AndroidStateActivity.Instance.LearningActivity != null)
            {
                User = AndroidStateActivity.Instance.User;
                LearningActivity = AndroidStateActivity.Instance.LearningActivity;

                ViewModel = new PurchaseWebViewModel(User, LearningActivity);
                // Reset state activity since the state activity might end up being stored longer than
                // necessary.
                AndroidStateActivity.Instance.User = null;
                AndroidStateActivity.Instance.LearningActivity = null;
            }
            else
            {
                throw new Exception("Need User, and LearningActivity to create PurchaseWebViewModel");
            }
        }

        /// <summary>
        /// Shows the overlay for any progress below 100 and dismisses it at 100. For example, a
        /// callback with 40 shows it, and the later callback with 100 removes it.
        /// </summary>
        void UpdateProgressView(int aNewProgress)
        {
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

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // The page is loaded only while the WebView has no URL, so resuming the activity
                // keeps the page and any purchase in progress instead of reloading it.
                if (wvPurchaseView.Url == null)
                    wvPurchaseView.LoadUrl(ViewModel.PurchaseUrl);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The Cancel text is always shown as a toolbar action rather than being placed in the
            // overflow menu.
            menu.Add(0, m_cancelPurchaseMenuId, 0, LanguageManager.LocalizedButton.Cancel).SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == m_cancelPurchaseMenuId)
            {
                //Unified cancel dialog code for all screens
                DialogUtility.ShowAlertDialogWithDestructiveButton(LanguageManager.LocalizedWord.CancelPurchase, LanguageManager.LocalizedInstruction.NotCompletedPurchase, LanguageManager.LocalizedButton.Yes, LanguageManager.LocalizedButton.No,
                    delegate
                    {
                        // The callback given here leaves the screen through OnBackPressed. The
                        // other callback is null, so that choice only closes the dialog.
                        OnBackPressed();
                    }, null);
                return true;
            }
            else
            {
                // Other menu ids are passed to the base class.
                return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }


        private class JSObjectHandle : Java.Lang.Object
        {
            PurchaseWebView m_parentActivity;
            public JSObjectHandle(PurchaseWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }
            /// <summary>
            /// The JavascriptInterface attribute is what exposes the method to page script on
            /// current Android versions. Export gives it the Java name postMessage. Android calls
            /// such methods on a WebView background thread, not the UI thread.
            /// </summary>
            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("postMessage")]
            public void postMessage(String aReturn)
            {
                try
                {
                    // A message that is not valid JSON, or an exception thrown by
                    // HandleScriptMessage, is caught and written to the console. Nothing is
                    // rethrown to the page.
                    var jobject = JObject.Parse(aReturn);
                    m_parentActivity.ViewModel.HandleScriptMessage(jobject);
                }catch (Exception ex)
                {
                    System.Console.WriteLine("Error in purchase web view: " + ex);
                }
            }
        }

        public class PurchaseWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // The requested URL is loaded in this same WebView, so links do not open in
                // another app.
                view.LoadUrl(request.Url.ToString());
                return false;
            }
        }

        public class PurchaseWebChromeViewClient : WebChromeClient
        {
            PurchaseWebView m_parentActivity;
            public PurchaseWebChromeViewClient(PurchaseWebView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }
            public override void OnProgressChanged(WebView view, int newProgress)
            {
                base.OnProgressChanged(view, newProgress);
                // Forwards each progress value (0 to 100) to the activity, which shows or hides
                // the loading overlay.
                m_parentActivity.UpdateProgressView(newProgress);
            }
        }
    }
}
