/*
 * Shows the modules of one learning activity as a list, each row holding a radial progress view
 * and a title, and runs a module's action when its row is tapped. CreateViewModel builds the view
 * model from the shared AndroidStateActivity hand-off. LoadActivityList then feeds the view
 * model's CourseModulesList into a ModuleListAdapter, creating the adapter once and refreshing it
 * on later loads. While the screen is resumed it listens for completed scheduled syncs and either
 * reloads or, if the progression is gone, sends the user back to the course catalog. A delete
 * entry in the options menu asks the view model to confirm removal of downloaded assets.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using AndroidX.AppCompat.Widget;
using Android.Widget;
using MelviTec.ViewModel;
using Android.Views;
using Android.Graphics.Drawables;
using Android.Graphics;
using System.Collections.Generic;

namespace MelviTec.DroidXCore
{
	/// <summary>
	/// The activity declares orientation and screen size changes as handled by itself, so rotating
	/// does not recreate it.
	/// </summary>
	[Activity(Label = "ActivityModulesListView", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, Theme = "@style/OasisTheme.Activity")]
	public class ActivityModulesListView : OasisAppCompatActivityBase
	{
        AndroidX.AppCompat.Widget.Toolbar toolbar;
        /// <summary>
        /// Stays true until the first LoadActivityList that passes the logged-in check. While it is
        /// true, the view model is used as it was built instead of being reloaded.
        /// </summary>
        private bool m_isFirstLoad = true;
        ListView m_moduleListView;
        /// <summary>
        /// Created on the first list load and reused afterwards. HandleAssetClicked also reads rows
        /// through it.
        /// </summary>
        ModuleListAdapter m_moduleList_Adapter;
        /// <summary>
        /// Item id given to the delete menu entry and matched in OnOptionsItemSelected, so the two
        /// uses must stay equal.
        /// </summary>
        const int m_deleteMenuId = 17301564;

        static bool UserInterfaceIdiomIsPhone
        {
            get { return Utility.GetUserInterfaceIdiomIsPhone(); }
        }

        /// <summary>
        /// Set only in CreateViewModel. The menu, load and sync code read it without a null check,
        /// so it must be assigned before they run.
        /// </summary>
        public ModuleListViewModel ViewModel { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // When a crash was recorded, the layout and list are not set up at all, and OnResume
            // skips loading for the same flag.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityModuleList_Layout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                // The toolbar is optional in the layout. When present it becomes the action bar
                // with an empty title and an up arrow, which OnOptionsItemSelected turns into a
                // back press.
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_moduleListView = FindViewById<ListView>(Resource.Id.module_listview);
                // Removing before adding leaves one subscription of HandleAssetClicked even if
                // this code runs again.
                m_moduleListView.ItemClick -= HandleAssetClicked;
                m_moduleListView.ItemClick += HandleAssetClicked;
            }
        }
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            // Consumes the values left on the shared AndroidStateActivity and clears both, so a
            // later screen cannot pick them up again. The module is passed as it is and may be
            // null, but a missing learning activity aborts with an exception.
            if(AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                ViewModel = new ModuleListViewModel(AndroidStateActivity.Instance.UserLearningActivity, AndroidStateActivity.Instance.LearningActivityModule);

                AndroidStateActivity.Instance.UserLearningActivity = null;
                AndroidStateActivity.Instance.LearningActivityModule = null;
            }
            else
            {
                throw new Exception("Need UserID, LearningActivityID, LearningActivityModuleID (optional), and isModuleSection to create ModuleListViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                LoadActivityList();
                // Subscribed here and removed in OnPause, so sync completions reach this screen
                // only while it is in the foreground.
                SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;
            }
        }


        protected override void OnPause()
        {
            base.OnPause();
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            // Handling is posted to the main thread because it refreshes the list adapter or shows
            // a dialog.
            Utility.InvokeOnMainThread(() =>
            {
                MelviTec.BusinessModel.UserLearningActivity progression = MelviTec.BusinessModel.UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.SelectedUserActivity.UserLearningActivityID);

                // If the progression is still found by its id after the sync, the list is simply
                // reloaded. A null lookup means it no longer exists: the user is told, and after
                // OK is sent to the course catalog.
                if (progression != null)
                {
                    LoadActivityList();
                }
                else
                {
                    DialogUtility.ShowAlertDialog(LanguageManager.LocalizedWord.ProgressReset, LanguageManager.LocalizedInstruction.ProgressHasBeenReset, LanguageManager.LocalizedButton.OK, () =>
                    {
                        NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.CurrentUser, true);
                    });
                }
            });
        }
        private void HandleAssetClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Taps are ignored unless this activity is the current one. Otherwise the tapped row's
            // ModulePartDetail runs its first action.
            if (AppDelegateBase.CurrentActivity == this)
            {
                m_moduleList_Adapter.Item(e.Position).HandleActionButton1Clicked();
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Delete is offered only when the activity has no credits for a manual request and at
            // least 1 MB is downloaded. For example, 0.4 MB hides the entry and 1.0 MB shows it.
            if (!ViewModel.SelectedUserActivity.HasCreditsForManualRequest && ViewModel.ActivityDownloadedSizeInMB >= 1)
            {
                menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete).SetIcon(Resource.Drawable.icon_delete).SetShowAsAction(ShowAsAction.IfRoom);
            }

            var retVal = base.OnCreateOptionsMenu(menu);

            //this is the menu object required for dynamically changing the menu title and its visibility
            m_menu = menu;

            return retVal;
        }
        private IMenu m_menu;
        /// <summary>
        /// The up arrow acts as a back press. The delete entry only asks the view model for
        /// confirmation and leaves the deletion to it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            //Handle Delete Button
            if (item.ItemId == m_deleteMenuId)
            {
                ViewModel.DeleteLocalAssetsConfirmation();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// This method will load modeules
        /// </summary>
        void LoadActivityList()
        {
            if (AppSession.LoggedInUser == null)
            {
                return; //this check prevents rare race conditions where LogoutUser is called while we're loading data (probably in the preview phase)
            }

            // Every load after the first, such as a later OnResume or a sync, rebuilds the view
            // model's data before the list is refreshed.
            if (!m_isFirstLoad)
            {
                ViewModel.ReloadViewModel();
            }

            // The adapter is attached to the ListView once. Later loads pass it the new list, so
            // the ListView keeps the same adapter.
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
    }

    /// <summary>
    /// Binds ModulePartDetail rows to the ModulesCell layout. It holds the list reference directly,
    /// so Count, Item and GetView all index whatever list UpdateData last installed.
    /// </summary>
    public class ModuleListAdapter : BaseAdapter
    {
		/// <summary>
		/// Groups the three views of one row as GetView finds them.
		/// </summary>
		public class ModulesListViewHolder : Java.Lang.Object
		{
			public CustomRadialProgressView moduleProgressBar { get; set; }
			public TextView moduleTitleTV { get; set; }

            public TextView actionButtonTV { get; set; }
		}

		ActivityModulesListView m_modulesListActivity;

        List<ModuleListViewModel.ModulePartDetail> m_sourceData;

        public ModuleListAdapter(ActivityModulesListView activity, List<ModuleListViewModel.ModulePartDetail> aModulePartDetail	)
        {
            this.m_modulesListActivity = activity;

            this.m_sourceData = aModulePartDetail;
        }

        public override int Count
        {
            get { return m_sourceData.Count; }
        }

        /// <summary>
        /// Returns null for every position. Row data is read through Item instead, which is what
        /// the activity's click handler uses.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The position doubles as the row id.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Indexes the current list directly, so an out-of-range position throws instead of
        /// returning null.
        /// </summary>
        public ModuleListViewModel.ModulePartDetail Item(int position)
        {
            return this.m_sourceData[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
		{
			ModuleListViewModel.ModulePartDetail data = m_sourceData[position];

				// Reuses the recycled row when the ListView supplies one and inflates ModulesCell
				// only otherwise. The parent supplies layout parameters but the view is not
				// attached to it.
				View itemLayout = convertView ?? m_modulesListActivity.LayoutInflater.Inflate(Resource.Layout.ModulesCell, parent, false);

				// The views are looked up again on every call, so binding always targets the row
				// that is returned.
				ModulesListViewHolder holder = new ModulesListViewHolder();
				holder.moduleProgressBar = itemLayout.FindViewById<CustomRadialProgressView>(Resource.Id.module_progress);
                holder.moduleTitleTV = itemLayout.FindViewById<TextView>(Resource.Id.module_title_tv);

                holder.actionButtonTV = itemLayout.FindViewById<TextView>(Resource.Id.module_status_tv);

				updateView(position, data, holder);

           return itemLayout;
        }

        public void updateView(int position, ModuleListViewModel.ModulePartDetail data, ModulesListViewHolder holder)
        {
            ModuleListViewModel.ModulePartDetail cellData = data as ModuleListViewModel.ModulePartDetail;

            // Full-size, centered parameters with a 20 dp margin on each side are shared by the
            // island background and, for finished parts, the checkmark image. This keeps both
            // inset inside the progress ring.
            var iconLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            iconLayoutParams.AddRule(LayoutRules.CenterInParent);
            iconLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20));

            // A new background_round drawable is fetched on each bind. It is tinted with the
            // part's hex color in SrcIn mode, which paints the color only where the shape is
            // drawn.
            var centerIslandBackgroundShape = m_modulesListActivity.Resources.GetDrawable(Resource.Drawable.background_round, null);


            holder.moduleTitleTV.Text = cellData.PartName;

            // The fraction is scaled to whole percent and truncated: 0.456 gives 45. The label
            // below formats the same value with p0, which rounds it to 46 percent.
            holder.moduleProgressBar.CurrentProgress = (int)(cellData.PercentageFinishAsset * 100.0f);

            centerIslandBackgroundShape.SetColorFilter(AndroidUtility.ParseHexStringToColor((cellData as ModuleListViewModel.ModulePartDetail).PartProgressViewCenterIslandImageViewColor), PorterDuff.Mode.SrcIn);
            holder.moduleProgressBar.CenterIslandBackground.SetBackgroundDrawable(centerIslandBackgroundShape);
            holder.moduleProgressBar.CenterIslandBackground.LayoutParameters = iconLayoutParams;
            
            // A finished part shows a checkmark and hides the percent label; any other status does
            // the reverse. Setting both visibilities in each branch stops a recycled row from
            // keeping the other state.
            if (cellData.PartStatus == MelviTec.ViewModel.ModuleListViewModel.PartActionButtonImageType.Icon_Finish)
            {
                holder.moduleProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.moduleProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);

                // The same tinted drawable is set on the checkmark image as well as on the island
                // background.
                centerIslandBackgroundShape.SetColorFilter(AndroidUtility.ParseHexStringToColor(cellData.PartProgressViewCenterIslandImageViewColor), PorterDuff.Mode.SrcIn);
                holder.moduleProgressBar.CenterIslandImageView.SetBackgroundDrawable(centerIslandBackgroundShape);
                holder.moduleProgressBar.CenterIslandImageView.LayoutParameters = iconLayoutParams;

                holder.moduleProgressBar.ProgressTextLabel.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.moduleProgressBar.CenterIslandImageView.Visibility = ViewStates.Gone;
                holder.moduleProgressBar.ProgressTextLabel.Visibility = ViewStates.Visible;
                holder.moduleProgressBar.ProgressTextLabel.Text = (cellData.PercentageFinishAsset).ToString("p0");
            }
        }

        /// <summary>
        /// Replaces the list reference and notifies the ListView, so it re-reads Count and rebinds
        /// the visible rows.
        /// </summary>
        public void UpdateData(List<ModuleListViewModel.ModulePartDetail> aModulePartDetail)
        {
            m_sourceData = aModulePartDetail;
            this.NotifyDataSetChanged();
        }
    }
}
