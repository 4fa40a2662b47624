/*
 * Runs the support screen. Unless a crash was flagged, it inflates the support layout, looks up
 * its views, wires the submit button and sets up the same toolbar-and-drawer navigation as the
 * settings screen. Pressing submit hands the feedback box's current text to the view model's
 * HandleSubmit. OnCreate reads ViewModel.Title, so CreateViewModel must already have assigned the
 * view model when that code runs.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.DrawerLayout.Widget;
using Google.Android.Material.Navigation;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Android.Content.PM;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "SupportView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class SupportView : OasisAppCompatActivityBase, View.IOnClickListener, NavigationView.IOnNavigationItemSelectedListener
    {
        private DrawerLayout m_drawerLayout;
        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        private NavigationView m_NavView;
        private TextView m_supportTV;
        private EditText m_feedbackET;
        private Button m_submitBtn;
        private TextView m_versionTV;
        private ImageView m_logoIV;

        public MelviTec.ViewModel.SupportViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // With a crash flagged nothing is inflated and every view field stays null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.SupportLayout);

                m_drawerLayout = FindViewById<DrawerLayout>(Resource.Id.CourseCatalog_DrawerLayout);
                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                m_NavView = FindViewById<NavigationView>(Resource.Id.coursecatalog_NavView);
                m_supportTV = FindViewById<TextView>(Resource.Id.support_tv);
                m_feedbackET = FindViewById<EditText>(Resource.Id.feedback_et);
                m_submitBtn = FindViewById<Button>(Resource.Id.submit_btn);
                m_versionTV = FindViewById<TextView>(Resource.Id.version_tv);
                m_logoIV = FindViewById<ImageView>(Resource.Id.icon_oasis);

                // Detaching then attaching keeps one Click subscription even if this setup runs
                // again on the same instance.
                m_submitBtn.Click -= btnSubmit_TouchUpInside;
                m_submitBtn.Click += btnSubmit_TouchUpInside;
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);

                    SupportActionBar.Title = ViewModel.Title;
                    toolbar.SetNavigationIcon(Resource.Drawable.icon_menu);

                    toolbar.SetNavigationOnClickListener(this);
                }

                toolbar.SetNavigationOnClickListener(this);
                m_NavView.SetNavigationItemSelectedListener(this);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            ViewModel = new MelviTec.ViewModel.SupportViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            return base.OnOptionsItemSelected(item);
        }

        #region IOnClickListener Impl
        /// <summary>
        /// Only the toolbar's navigation icon uses this listener, so a click opens the drawer from
        /// the start edge.
        /// </summary>
        void View.IOnClickListener.OnClick(View v)
        {
            m_drawerLayout.OpenDrawer((int)GravityFlags.Start);
        }
        #endregion
        #region IOnNavigationItemSelectedListener Impl
        /// <summary>
        /// Marks the item and closes the drawer. The activity, settings and support items are
        /// consumed without navigating, log off calls NavigationUtility.Logout(false), and unknown
        /// items return false.
        /// </summary>
        bool NavigationView.IOnNavigationItemSelectedListener.OnNavigationItemSelected(IMenuItem menuItem)
        {
            menuItem.SetChecked(true);

            //closing drawer on item click
            int _itemSelectedID = menuItem.ItemId;
            m_drawerLayout.CloseDrawers();

            //Check to see which item was being clicked and perform appropriate action
            if (_itemSelectedID == Resource.Id.action_myactivities)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_settings)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_support)
            {
                return true;
            }
            else if (_itemSelectedID == Resource.Id.action_logoff)
            {
                NavigationUtility.Logout(false);
                return true;
            }
            return false;
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        #endregion

        /// <summary>
        /// Passes the text exactly as the EditText holds it at click time, with no check here for
        /// empty input.
        /// </summary>
        private void btnSubmit_TouchUpInside(object sender, System.EventArgs e)
        {
            ViewModel.HandleSubmit(m_feedbackET.Text);
        }

    }
}
