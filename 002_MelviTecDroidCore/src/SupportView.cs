/*
 * Support screen with a navigation drawer and a feedback form. OnCreate binds the layout's views,
 * wires the submit button, points the toolbar's navigation icon at the drawer and listens for
 * drawer item selections. Submitting passes the entered text to the view model, which
 * CreateViewModel builds fresh without reading any shared state.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    [Activity(Label = "SupportView", Theme = "@style/OasisTheme.Activity"
        , ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class SupportView : OasisAppCompatActivityBase, Android.Views.View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener
    {
        private DrawerLayout m_drawerLayout;
        private Android.Support.V7.Widget.Toolbar toolbar;
        private NavigationView m_NavView;

        private TextView m_supportTV;
        private EditText m_feedbackET;
        private Button m_submitBtn;
        private TextView m_versionTV;
        private ImageView m_logoIV;

        public SupportViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(MelviTec.DroidCore.Resource.Layout.SupportLayout);

                m_drawerLayout = FindViewById<DrawerLayout>(MelviTec.DroidCore.Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(MelviTec.DroidCore.Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(MelviTec.DroidCore.Resource.Id.coursecatalog_NavView);

                m_supportTV = FindViewById<TextView>(MelviTec.DroidCore.Resource.Id.support_tv);
                m_feedbackET = FindViewById<EditText>(MelviTec.DroidCore.Resource.Id.feedback_et);
                m_submitBtn = FindViewById<Button>(MelviTec.DroidCore.Resource.Id.submit_btn);
                m_versionTV = FindViewById<TextView>(MelviTec.DroidCore.Resource.Id.version_tv);
                m_logoIV = FindViewById<ImageView>(MelviTec.DroidCore.Resource.Id.icon_oasis);

                // Removing the handler before adding it keeps it attached only once even if this
                // code runs again.
                m_submitBtn.Click -= btnSubmit_TouchUpInside;
                m_submitBtn.Click += btnSubmit_TouchUpInside;

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel must exist here, as it is read right after base.OnCreate.
                    SupportActionBar.Title = ViewModel.Title;
                    toolbar.SetNavigationIcon(MelviTec.DroidCore.Resource.Drawable.icon_menu);
                    // A click on the navigation icon goes to this activity's
                    // IOnClickListener.OnClick, which opens the drawer.
                    toolbar.SetNavigationOnClickListener(this);
                }

                toolbar.SetNavigationOnClickListener(this);
                m_NavView.SetNavigationItemSelectedListener(this);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            ViewModel = new SupportViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }

        void Android.Views.View.IOnClickListener.OnClick(View v)
        {
            // Opens the drawer from the start edge, the left one in left-to-right layouts.
            m_drawerLayout.OpenDrawer((int)Android.Views.GravityFlags.Start);
        }

        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            // For every item, the chosen item is marked checked and the drawer closed before the
            // id is examined.
            menuItem.SetChecked(true);
            int itemID = menuItem.ItemId;
            m_drawerLayout.CloseDrawers();
            // My activities, settings and support are accepted as handled with no further action;
            // only log off does any work.
            if (itemID == Resource.Id.action_myactivities)
            {
                return true;
            }
            else if (itemID == Resource.Id.action_settings)
            {
                return true;
            }
            else if (itemID == Resource.Id.action_support)
            {
                return true;
            }
            else if (itemID == Resource.Id.action_logoff)
            {
                NavigationUtility.Logout();
                return true;
            }

            // Unknown ids return false, telling the navigation view the selection was not handled.
            return false;
        }


        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        private void btnSubmit_TouchUpInside(object sender, EventArgs e)
        {
            string userFeedback = m_feedbackET.Text;
            // The text is passed as entered, empty included; the view model decides what to do
            // with it.
            ViewModel.HandleSubmit(userFeedback);
        }
    }
}
