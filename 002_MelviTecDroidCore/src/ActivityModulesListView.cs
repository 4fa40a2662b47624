/*
 * Lists the modules of one learning activity and refreshes the list whenever the activity resumes
 * or a scheduled sync completes. CreateViewModel builds the view model from the
 * UserLearningActivity and LearningActivityModule handed over through AndroidStateActivity, then
 * clears both. OnResume loads the list and subscribes to sync completion, and OnPause
 * unsubscribes. After a sync, the list is reloaded if the learning activity still exists; if not,
 * the user is sent back to the course catalog. A tap on a row runs that module's first action, and
 * a Delete menu item can remove downloaded assets.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MobileBusinessModel;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.DataModel.AuditApp;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using Android.Support.V4.View;
using Android.Gms.Common.Apis;
using MelviTec.CommunicationModel;
using MelviTec.Abstractions;

namespace MelviTec.DroidCore
{
    [Activity(Label = "ActivityModulesListView", Theme = "@style/OasisTheme.Activity",
       ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class ActivityModulesListView : OasisAppCompatActivityBase
    {
        Android.Support.V7.Widget.Toolbar toolbar;

        ListView m_moduleListView;
        ModuleListAdapter m_moduleList_Adapter;

        /// <summary>
        /// Set to false by the first LoadActivityList; after that, each resume and each completed
        /// sync reloads the view model before updating the adapter.
        /// </summary>
        bool m_isFirstLoad = true;

        private static bool UserInterfaceIdiomIsPhone { get { return Utility.GetUserInterfaceIdiomIsPhone(); } }

        public ModuleListViewModel ViewModel { get; private set; }

        /// <summary>
        /// Id given to the Delete menu item and matched again in OnOptionsItemSelected.
        /// </summary>
        private const int m_deleteMenuId = 17301564;

        IMenu m_menu;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Clear the view if App crash and we are in the new instance.
            if (AndroidStateActivity.Instance.IsCrashEncounter) { return; }

            SetContentView(Resource.Layout.ActivityModuleList_Layout);
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = string.Empty;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            m_moduleListView = FindViewById<ListView>(Resource.Id.module_listview);
            // Removing before adding keeps exactly one subscription of HandleAssetClicked on the
            // list.
            m_moduleListView.ItemClick -= HandleAssetClicked;
            m_moduleListView.ItemClick += HandleAssetClicked;
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Without a handed-over UserLearningActivity this throws. When one is present, both
            // shared slots are cleared, so each new instance needs its own hand-over.
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                ViewModel = new ModuleListViewModel(AndroidStateActivity.Instance.UserLearningActivity, AndroidStateActivity.Instance.LearningActivityModule);
                AndroidStateActivity.Instance.UserLearningActivity = null;
                AndroidStateActivity.Instance.LearningActivityModule = null;
            }
            else { throw new Exception("Need UserID, LearningActivityID, LearningActivityModuleID (optional), and isModuleSection to create ModuleListViewModel"); }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Clear the view if App crash and we are in the new instance.
            if (AndroidStateActivity.Instance.IsCrashEncounter) { return; }

            LoadActivityList();

            // Subscribed here and removed in OnPause, so sync results refresh the list only while
            // this activity is in the foreground.
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;
        }
       
        protected override void OnPause()
        {
            base.OnPause();
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            // The work is run through Utility.InvokeOnMainThread because it updates the list and
            // may show a dialog.
            Utility.InvokeOnMainThread(() =>
            {
                // The learning activity is looked up again by id after the sync. If it is gone, an
                // alert reports that progress was reset, and OK goes to the course catalog instead
                // of reloading.
                UserLearningActivity learningActivity = UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.SelectedUserActivity.UserLearningActivityID);
                if (learningActivity != null)
                {
                    LoadActivityList();
                }
                else
                {
                    DialogUtility.ShowAlertDialog(
                       LanguageManager.LocalizedWord.ProgressReset,
                       LanguageManager.LocalizedInstruction.ProgressHasBeenReset,
                       LanguageManager.LocalizedButton.OK, () =>
                       { NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.CurrentUser, true); });
                }
            });
        }
        #region Handlers
        void HandleAssetClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Taps are ignored unless this activity is the current one.
            if (AppDelegateBase.CurrentActivity == this)
            {
                ModuleListViewModel.ModulePartDetail selectedModulePart = m_moduleList_Adapter.Item(e.Position);
                selectedModulePart.HandleActionButton1Clicked();
            }
        }
        #endregion

        #region Button Actions
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
        #endregion


        #region Toolbar Options Menu
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Example: with no credits for a manual request and 1 MB or more downloaded, a Delete
            // icon is always shown in the bar. With 0.5 MB, or with credits, no item is added.
            if (!ViewModel.SelectedUserActivity.HasCreditsForManualRequest && ViewModel.ActivityDownloadedSizeInMB >= 1)
            {
                menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete)
                       .SetIcon(Resource.Drawable.icon_delete)
                       .SetShowAsAction(ShowAsAction.Always);
            }

            m_menu = menu;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            if (item.ItemId == m_deleteMenuId)
            {
                // Deletion goes through the view model's confirmation step rather than running
                // here.
                ViewModel.DeleteLocalAssetsConfirmation();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region UI Functions
        private void LoadActivityList()
        {
            // Nothing loads without a logged-in user, and m_isFirstLoad then stays true.
            if (AppSession.LoggedInUser == null) { return; }

            // Refresh the module list
            // Checking if it's first attempt to viewing module list or not by checking m_isFirstLoad.
            // Since when the module ListView is already created, it shoud be something in it.
            if (!m_isFirstLoad) { ViewModel.ReloadViewModel(); }

            // The adapter is created once; later loads hand the new list to UpdateData instead of
            // replacing the adapter.
            if (m_moduleList_Adapter == null)
            {
                m_moduleList_Adapter = new ModuleListAdapter(this, ViewModel.CourseModulesList);
                m_moduleListView.Adapter = m_moduleList_Adapter;
            }
            else
            {
                m_moduleList_Adapter.UpdateData(ViewModel.CourseModulesList);
            }

            m_isFirstLoad = false;
        }
        #endregion

    }
}
