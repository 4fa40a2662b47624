/*
 * Shows the legal information for a learning activity passed in through AndroidStateActivity,
 * lists it with LegalInfoAdapter, and on accept marks it as read, saves it and opens that
 * activity. CreateViewModel takes the pending UserLearningActivity from the shared state and
 * clears it. OnCreate reads ViewModel.Title and the adapter reads ViewModel, so the view model has
 * to exist once base.OnCreate returns.
 */
using Android.OS;
using Android.Widget;
using Android.Util;
using Android.Text;
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    [Activity(Label = "ActivityLegalInfoView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityLegalInfoView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Kept from CreateViewModel so the accept handler can update and save the same object
        /// after the shared slot has been cleared.
        /// </summary>
        BusinessModel.UserLearningActivity TargetUserActivity = null;
        private ListView m_legalInfoListView;
        private LegalInfoAdapter m_legalInfo_Adapter;
        private Android.Support.V7.Widget.Toolbar toolbar;
        public ActivityLegalInfoViewModel ViewModel { get; private set; }
        private Button m_acceptBtn;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been flagged, no layout is set and no views or handlers are wired,
            // so the screen stays empty.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityLegalInfoLayout);

                //toolbar Start
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel must already be set here; a null view model would throw at this
                    // line.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                //toolbar End

                m_legalInfoListView = FindViewById<ListView>(Resource.Id.legalinfo_listview);
                m_legalInfo_Adapter = new LegalInfoAdapter(this);
                m_legalInfoListView.Adapter = m_legalInfo_Adapter;
                m_legalInfoListView.Clickable = false;

                m_acceptBtn = FindViewById<Button>(Resource.Id.accept_btn);
                // Removing before adding keeps at most one subscription of the handler on the
                // button.
                m_acceptBtn.Click -= HandleAcceptClicked;
                m_acceptBtn.Click += HandleAcceptClicked;
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                TargetUserActivity = AndroidStateActivity.Instance.UserLearningActivity;
                ViewModel = new ActivityLegalInfoViewModel(TargetUserActivity);
                // Clearing the shared slot means each handed-over activity is used once; creating
                // the view model again without a new value reaches the exception below.
                AndroidStateActivity.Instance.UserLearningActivity = null;
            }
            else
            {
                throw new Exception("Need TargetUserActivity to create ActivityLegalInfoViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        private void HandleAcceptClicked(object sender, EventArgs e)
        {
            // Clicks are ignored unless this instance is the current activity.
            if (AppDelegateBase.CurrentActivity == this)
            {
                TargetUserActivity.HasReadLegalInfo = true;
                TargetUserActivity.Save();
                // The activity is opened only after HasReadLegalInfo is set and saved.
                NavigationUtility.OpenActivity(TargetUserActivity, null, null, false, true);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow behaves the same as the back button.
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
