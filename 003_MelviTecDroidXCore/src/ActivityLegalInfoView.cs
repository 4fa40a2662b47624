/*
 * Shows a learning activity's legal text in a WebView with an accept button; accepting marks the
 * user learning activity as having read the legal info, saves it and opens the activity.
 * CreateViewModel takes the user learning activity handed over through
 * AndroidStateActivity.Instance and clears it. OnCreate then reads the view model for the toolbar
 * title, the HTML and the button text, while web links in the page are handed to an outside
 * viewer.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.ConstraintLayout.Widget;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.FloatingActionButton;
using Java.Lang;
using MelviTec.BusinessModel;
using MelviTec.DroidXCore;
using AuditApp.Android;
using Android.Webkit;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    /// <summary>
    /// Rotation and size changes do not recreate this activity, whose user learning activity
    /// handoff is cleared after first use in CreateViewModel.
    /// </summary>
    [Activity(Label = "ActivityLegalInfoView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class ActivityLegalInfoView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// The user learning activity taken from the handoff; HandleAcceptClicked updates, saves
        /// and opens it.
        /// </summary>
        private UserLearningActivity TargetUserActivity;
        private WebView m_legalInfoWV;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private Android.Widget.Button m_acceptBtn;

        public class LegalInfoContentWebViewClient : Android.Webkit.WebViewClient
        {
            ActivityLegalInfoView m_parentActivity;
            public LegalInfoContentWebViewClient(ActivityLegalInfoView aParentActivity)
            { 
                this.m_parentActivity = aParentActivity; 
            }
            /// <summary>
            /// URLs starting with http or www open through an ACTION_VIEW intent and return true,
            /// so the WebView does not load them. Anything else, including null or empty, returns
            /// false and the WebView loads it itself.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                if(!string.IsNullOrEmpty(url))
                {
                    if (url.StartsWith("http") || url.StartsWith("www"))
                    {
                        view.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView,
                        Android.Net.Uri.Parse(url)));

                        return true;
                    }
                }

                return false;
            }
        }
        //Properties

        public ActivityLegalInfoViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Nothing is set up once a crash has been flagged.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityLegalInfoLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                // When the layout has no toolbar, the title and up arrow are left unset.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = this.ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_legalInfoWV = FindViewById<WebView>(Resource.Id.legalinfo_webview);
                m_legalInfoWV.SetWebViewClient(new LegalInfoContentWebViewClient(this));
                // LoadDataWithBaseURL takes an inline HTML string as is, so a % or # in it is not
                // read as URL encoding; the charset in the mime type keeps non-ASCII text readable.
                m_legalInfoWV.LoadDataWithBaseURL(null, this.ViewModel.SingleHTMLLegalInfo, "text/html; charset=utf-8", "UTF-8", null);

                m_acceptBtn = FindViewById<Android.Widget.Button>(Resource.Id.accept_btn);
                m_acceptBtn.Text = this.ViewModel.AcceptAndContinueText;
                m_acceptBtn.Click -= HandleAcceptClicked;
                m_acceptBtn.Click += HandleAcceptClicked; 
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Throws when no user learning activity was handed over; clearing it afterwards stops
            // a later screen from picking up the same one.
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                this.TargetUserActivity = AndroidStateActivity.Instance.UserLearningActivity;

                this.ViewModel = new ActivityLegalInfoViewModel(this.TargetUserActivity);

                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                throw new System.Exception("Need TargetUserActivity to create ActivityLegalInfoViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void HandleAcceptClicked(object sender, EventArgs e)
        {
            // Ignores the tap unless this is the app's current activity.
            if(AppDelegateBase.CurrentActivity == this)
            {
                this.TargetUserActivity.HasReadLegalInfo = true;
                this.TargetUserActivity.Save();
                NavigationUtility.OpenActivity(this.TargetUserActivity, null, null, false, true);
            }
        }

        /// <summary>
        /// The toolbar's up arrow (Home) behaves like the back button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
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
    }
}
