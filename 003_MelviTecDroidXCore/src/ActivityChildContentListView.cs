/*
 * Shows the child activities of one parent activity as a vertical, divider-separated list whose
 * rows are handed to the view model when tapped. The view model is built once from a user ID and
 * parent activity data that another screen leaves in AndroidStateActivity.Instance, and OnCreate
 * then binds the toolbar title and the list adapter to it. The list is reloaded from the view
 * model on every resume after the first, and whenever a scheduled sync completes while the screen
 * is resumed. A filter menu item opens a separate filter screen. Its result comes back through
 * OnActivityResult, narrows the view model's filtered list and switches the menu icon between
 * outline and solid.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;

using MelviTec.Constant;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel;
using Newtonsoft.Json;

namespace MelviTec.DroidXCore
{
	/// <summary>
	/// Declaring orientation, screen size, screen layout and smallest screen size changes here means the activity is not
	/// recreated for them, so the view model built in CreateViewModel survives those changes.
	/// </summary>
	[Activity (Label = "ActivityChildContentListView", Theme = "@style/OasisTheme.Activity",ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenLayout|
		Android.Content.PM.ConfigChanges.SmallestScreenSize|Android.Content.PM.ConfigChanges.Orientation|Android.Content.PM.ConfigChanges.ScreenSize)]			
	public class ActivityChildContentListView : OasisAppCompatActivityBase
    {
        /// <summary>
        /// Copied from AndroidStateActivity.Instance in CreateViewModel and passed to the view
        /// model constructor.
        /// </summary>
        int m_userID;
        MelviTec.InterfaceModel.ActivitySectionAndListData.ActivityData m_parentActivityData;
        /// <summary>
        /// The last filter chosen on the filter screen, passed back to that screen when it is
        /// reopened so it starts from the current choice; reset to AllCourse in OnCreate.
        /// </summary>
        private CourseCatalogFilterType m_selectedFilter;

        /// <summary>
        /// Serves both as the menu item ID of the filter button and as the request code for the
        /// filter screen, which lets OnActivityResult recognise that screen's result.
        /// </summary>
        const int m_filterMenuId = 99;
        /// <summary>
        /// Kept from OnCreateOptionsMenu so UpdateFilterIcon can find the filter item later; it is
        /// null until the menu has been created.
        /// </summary>
        private IMenu m_menu;
        /// <summary>
        /// True until the first OnResume. That first resume skips the refresh because OnCreate has
        /// just bound the adapter to fresh data.
        /// </summary>
        private bool m_isFirstLoad = true;
        AndroidX.AppCompat.Widget.Toolbar toolbar;

        private static bool UserInterfaceIdiomIsPhone
        {
            get
            {
                return Utility.GetUserInterfaceIdiomIsPhone();
            }
        }

        public ActivityChildContentListViewModel ViewModel { get; private set; }

        private RecyclerView m_childContentRV;
        public RecyclerView ChildContentRV
        {
            get
            {
                return m_childContentRV;
            }
        }
        private RecyclerView.LayoutManager m_childContentRVLayoutManager;
        private CourseListRVAdapter m_childContentRVAdapter;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When a crash has been recorded, no layout, toolbar or adapter is set up, so the
            // fields below stay null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityChildContentLayout);

                m_selectedFilter = CourseCatalogFilterType.AllCourse;

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // ViewModel is assigned only in CreateViewModel, so that method must already
                    // have run by this point or this line throws.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                    //Toolbar will now take on default actionbar characteristics
                }

                m_childContentRV = FindViewById<RecyclerView>(Resource.Id.search_result_rv);
                m_childContentRV.AddItemDecoration(new DividerItemDecoration(this,LinearLayoutManager.Vertical));

                m_childContentRVLayoutManager =  new LinearLayoutManager(this);
                m_childContentRV.SetLayoutManager(m_childContentRVLayoutManager);

                // The adapter is created once with the view model's filtered list. Every later
                // change reaches it through UpdateData with the same two lists rather than through
                // a new adapter.
                m_childContentRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredChildActivityList, ViewModel.ActivityProgressDataList);
                m_childContentRV.SetAdapter(m_childContentRVAdapter);

                if (m_childContentRVAdapter != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription, even
                    // if this block runs again on the same adapter.
                    m_childContentRVAdapter.ItemClicked -= HandleAssetClicked;
                    m_childContentRVAdapter.ItemClicked += HandleAssetClicked;
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both values are one-shot hand-offs that are read here and then cleared. A later
            // CreateViewModel with nothing newly stored therefore reaches the throw below.
            if (AndroidStateActivity.Instance.UserID != null && AndroidStateActivity.Instance.ActivityData != null)
            {
                m_userID = (int)AndroidStateActivity.Instance.UserID;
                m_parentActivityData = AndroidStateActivity.Instance.ActivityData;

                ViewModel = new ActivityChildContentListViewModel(m_userID, m_parentActivityData);

                AndroidStateActivity.Instance.UserID = null;
                AndroidStateActivity.Instance.ActivityData = null;

            }
            else
            {
                throw new System.Exception("Need UserID, ParentActivityData to create ActivityChildContentListViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // For example, opening the screen runs OnCreate to bind the data, and the first
                // OnResume only subscribes. Returning from another screen runs a second OnResume,
                // which calls RefreshView.
                if (m_isFirstLoad == false)
                {
                    RefreshView();
                }

                // Paired with the unsubscribe in OnPause, so sync completions are handled only
                // while this activity is resumed.
                SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

                m_isFirstLoad = false;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            // RefreshView updates the adapter, so it is run on the main thread whatever thread
            // raised the event.
            Utility.InvokeOnMainThread(() =>
            {
                RefreshView();
            });
        }

        private void RefreshView()
        {
            // The data is reloaded first so the adapter receives the refreshed lists rather than
            // the previous ones.
            ViewModel.RefreshData();
            m_childContentRVAdapter.UpdateData(ViewModel.FilteredChildActivityList, ViewModel.ActivityProgressDataList);
        }

        void HandleAssetClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            // Clicks are ignored unless this activity is the current one, so a tap that arrives
            // after another screen has come to the front is not passed to the view model.
            if (AppDelegateBase.CurrentActivity == this)
            {
                LinearLayoutManager layoutManager = (LinearLayoutManager)m_childContentRV.GetLayoutManager();
                // Translates the tapped row back to its adapter position and fetches the item
                // shown there.
                var item = m_childContentRVAdapter.Item(m_childContentRV.GetChildAdapterPosition(e.Holder));
                ViewModel.HandleItemClicked(item);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, m_filterMenuId, 0, LanguageManager.LocalizedWord.Filter)
                .SetIcon(Resource.Drawable.icon_filter)
                .SetShowAsAction(ShowAsAction.Always);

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
            else if (item.ItemId == m_filterMenuId)
            {
                // Passes the full child list and the current filter, and uses m_filterMenuId as
                // the request code so the choice is delivered to OnActivityResult below.
                NavigationUtility.PresentActivityCourseListFilterView(ViewModel.AllChildActivityList, m_selectedFilter, m_filterMenuId, false);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
            
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Check which request we're responding to
            if (requestCode == m_filterMenuId)
            {
                // Make sure the request was successful
                if (resultCode == Result.Ok)
                {
                    if (data != null)
                    {
                        if (data.HasExtra("selectedFilter"))
                        {                            
                            // The filter screen returns its choice as a JSON string in the
                            // "selectedFilter" extra, which is deserialized back into the enum
                            // here. A cancelled result, or one without this extra, leaves the
                            // current filter unchanged.
                            var filter = JsonConvert.DeserializeObject<CourseCatalogFilterType>(data.GetStringExtra("selectedFilter"));
                            m_selectedFilter = filter;
                            HandleCourseFilterApplied(filter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The view model must be filtered before the adapter update, otherwise the adapter would
        /// be handed the previous filtered list.
        /// </summary>
        public void HandleCourseFilterApplied(CourseCatalogFilterType aSelectedFilter)
        {
            ViewModel.ApplyCourseListFilter(aSelectedFilter);
            UpdateFilterIcon(aSelectedFilter);
            m_childContentRVAdapter.UpdateData(ViewModel.FilteredChildActivityList, ViewModel.ActivityProgressDataList);
        }
            
        private void UpdateFilterIcon(CourseCatalogFilterType aSelectedFilter)
        {
            // The outline icon means no filter is active, and any other filter value gets the
            // solid icon.
            if (aSelectedFilter == CourseCatalogFilterType.AllCourse)
            {
                m_menu.FindItem(m_filterMenuId)
                    .SetIcon(Resource.Drawable.icon_filter)
                    .SetShowAsAction(ShowAsAction.Always);
            }
            else
            {
                m_menu.FindItem(m_filterMenuId)
                    .SetIcon(Resource.Drawable.icon_filter_solid)
                    .SetShowAsAction(ShowAsAction.Always);
            }
        }

        // React to the user tapping the back button in the title bar.
        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }
}
