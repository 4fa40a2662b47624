/*
 * Shows a learning activity's overview as a single HTML page in a WebView under an app toolbar.
 * CreateViewModel takes the UserLearningActivity handed over through
 * AndroidStateActivity.Instance, builds the view model from it and clears the handoff. OnCreate
 * then loads the view model's SingleHTMLInformation into the WebView, so ViewModel must be set by
 * that point. Links in the page that start with http or www go to another app, and the toolbar's
 * up arrow acts as the back button.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.App;
using Android.Content.PM;

using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Android.Net;
using Java.Lang;


namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Orientation and screen size changes are handled without recreating the activity, so the
    /// one-time handoff consumed in CreateViewModel is not needed again on rotation.
    /// </summary>
    [Activity (
        Label = "ActivityOverviewView", 
        Theme = "@style/OasisTheme.Activity",
        ConfigurationChanges=ConfigChanges.Orientation|ConfigChanges.ScreenSize)]
    public class ActivityOverviewView : OasisAppCompatActivityBase
    {
        private BusinessModel.UserLearningActivity m_userLearningActivity;

        //ActivityOverview
        private WebView m_activityOverviewWV;

        private global::AndroidX.AppCompat.Widget.Toolbar toolbar;

        public ViewModel.ActivityOverviewViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been flagged, no layout is set and nothing is loaded.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView (Resource.Layout.ActivityOverviewLayout);

                toolbar = FindViewById<global::AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar (toolbar);

                    // The title is blanked so only the up arrow shows in the toolbar.
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled (true);
                }

                m_activityOverviewWV = FindViewById<WebView>(Resource.Id.activityOverviewContentWV);
                // The client's link handling is set before LoadData so it covers links in the
                // first page.
                m_activityOverviewWV.SetWebViewClient (new OverviewContentWebViewClient (this));

                //Get the Single HTML Information from ViewModel and display it in WebView
                m_activityOverviewWV.LoadData (ViewModel.SingleHTMLInformation, "text/html; charset=utf-8", "UTF-8");


            }
        }

        #region Handle Incoming Bundle Parameters
        protected override void CreateViewModel()
        {
            base.CreateViewModel();


            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;



                ViewModel = new ViewModel.ActivityOverviewViewModel(m_userLearningActivity)
                {
                };
                // The handoff is cleared once consumed, so a later creation with no new
                // UserLearningActivity reaches the exception below.
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                throw new System.Exception("Need UserLearningActivity to create ActivityOverviewViewModel");
            }
        }
        #endregion

        protected override void OnResume()
        {
            base.OnResume();
        }

        #region Handling Android Toolbar Items
        public override bool OnOptionsItemSelected (IMenuItem item)
        {
            // Home is the up arrow enabled in OnCreate; routing it through OnBackPressed makes
            // both exits behave the same.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed ();

                return true;
            }

            return base.OnOptionsItemSelected (item);
        }

        public override void OnBackPressed ()
        {
            base.OnBackPressed ();
        }
        #endregion

        #region Implements WebView Client 
        public class OverviewContentWebViewClient : WebViewClient
        {
            private ActivityOverviewView m_parentActivity;

            public OverviewContentWebViewClient(ActivityOverviewView aParentActivity)
            {
                m_parentActivity = aParentActivity;
            }


            public override bool ShouldOverrideUrlLoading (WebView view, string url)
            {
                // StartsWith http also matches https; a null or empty url, or any other form,
                // falls through to false.
                if (!string.IsNullOrEmpty (url) &&
                    (url.StartsWith ("http") || url.StartsWith ("www")))
                {
                    // The link opens in whichever app handles ACTION_VIEW for that Uri, and
                    // returning true stops this WebView from loading it as well.
                    view.Context.StartActivity (new Intent (
                            Intent.ActionView, 
                            Android.Net.Uri.Parse (url)));
                    return true;

                }

                // Returning false lets the WebView load the url itself.
                return false;
            }
        }
        #endregion

    }
}
