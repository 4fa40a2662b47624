/*
 * Shows the child activities of one parent activity record in a RecyclerView, with a toolbar
 * filter button. CreateViewModel takes the user ID and parent activity data handed over through
 * the shared AndroidStateActivity singleton and clears them once read. OnCreate relies on
 * ViewModel already being set, and builds the toolbar and list from its filtered list and progress
 * data. Tapping a row passes the matching child item to the view model. The filter button opens a
 * filter screen; its result returns through OnActivityResult, is applied to the view model and
 * redrawn in the adapter. While resumed, completed scheduled syncs refresh the list on the main
 * thread.
 */
using System;
using Android.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using MelviTec.ViewModel;
using MelviTec.InterfaceModel.ActivitySectionAndListData;
using MelviTec.Constant;
using Android.Content.PM;
using Newtonsoft.Json;


namespace MelviTec.DroidCore
{
    /// <summary>
    /// Orientation and screen size changes are handled by this instance instead of recreating it,
    /// so a rotation keeps the current view model and filter.
    /// </summary>
    [Activity(Label = "ActivityChildContentListView", Theme = "@style/OasisTheme.Activity",ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize )]
    public class ActivityChildContentListView : OasisAppCompatActivityBase
    {

        //------------
        // View 
        //------------
        RecyclerView m_childContentRV = null;
        RecyclerView.LayoutManager m_childContentRVLayoutManager = null;
        /// <summary>
        /// Created in OnCreate and later fed new data through UpdateData by both RefreshView and
        /// HandleCourseFilterApplied.
        /// </summary>
        CourseListRVAdapter        m_childContentRVAdapter       = null;
        Android.Support.V7.Widget.Toolbar toolbar                = null;

        // ----------------
        // Menu
        // ----------------
        const   int      m_filterMenuId     = 99;


        //------------
        // variables
        //-------------
        int                     m_userID                           = 0;
        /// <summary>
        /// Kept from the handoff in CreateViewModel; the shared state copy is cleared right after.
        /// </summary>
        ActivityData            m_parentActivityData               = null;
        /// <summary>
        /// Lets OnResume skip the refresh that would directly follow OnCreate, since the adapter
        /// was just built from fresh view model data.
        /// </summary>
        bool                    m_isFirstLoad                      = true;

        //filter options
        CourseCatalogFilterType m_selectedFilter                   = CourseCatalogFilterType.None;

        // Action bar Menu reference
        IMenu                   m_menu                             = null;

        static bool   UserInterfaceIdiomIsPhone
        {
            get { return Utility.GetUserInterfaceIdiomIsPhone(); }
        }
        //------------
        //View Model
        //------------
        public ActivityChildContentListViewModel ViewModel { get; private set; }


        //Property
        public RecyclerView ChildContentRV { get { return m_childContentRV; } }

        //------------
        // methods
        //-------------
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // When the shared state reports a crash, no layout is inflated and the view fields
            // stay null.
            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.ActivityChildContentLayout);  
              
                //init variables.
                m_selectedFilter = CourseCatalogFilterType.None;

                //----------------------------------
                //Setup toolbar
                //----------------------------------
                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // Needs ViewModel to be set before this point.
                    SupportActionBar.Title = ViewModel.Title;

                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                //----------------------------------
                //setup search result listview
                //----------------------------------
                m_childContentRV = FindViewById<RecyclerView>(Resource.Id.search_result_rv);
                m_childContentRV.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));

                m_childContentRVLayoutManager = new LinearLayoutManager(this);
                m_childContentRV.SetLayoutManager(m_childContentRVLayoutManager);

                // The adapter shows only the filtered list; the full list is handed to the filter
                // screen instead.
                m_childContentRVAdapter = new CourseListRVAdapter(this, ViewModel.FilteredChildActivityList,ViewModel.ActivityProgressDataList);
                m_childContentRV.SetAdapter(m_childContentRVAdapter);

                //pass information to course details view
                if (m_childContentRVAdapter != null)
                {
                    // Removing before adding keeps HandleAssetClicked attached at most once.
                    m_childContentRVAdapter.ItemClicked -= HandleAssetClicked;
                    m_childContentRVAdapter.ItemClicked += HandleAssetClicked;
                }
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            // Both handoff values must be present; otherwise the view model cannot be built and an
            // exception is thrown.
            if (   AndroidStateActivity.Instance.UserID.HasValue 
                && (AndroidStateActivity.Instance.ActivityData != null))
            {
                m_userID = AndroidStateActivity.Instance.UserID.Value;
                m_parentActivityData = AndroidStateActivity.Instance.ActivityData;

                this.ViewModel  = new ActivityChildContentListViewModel(m_userID, m_parentActivityData);

                // Clearing the handoff means these values are consumed by one screen only.
                AndroidStateActivity.Instance.UserID       = null;
                AndroidStateActivity.Instance.ActivityData = null;
            }
            else
            {
                throw new Exception("Need UserID, ParentActivityData to create ActivityChildContentListViewModel");
            }
        }

        protected override void OnResume()
        {
            base.OnResume();


            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Only refresh view if it is not initial load
                if (!m_isFirstLoad)
                {
                    RefreshView();
                }

                // Subscribed on every resume and removed in OnPause, so sync events are only
                // handled while the screen is in the foreground and the handler is not stacked.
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
            // RefreshView updates the adapter, so the work is moved onto the main thread whichever
            // thread raised the sync event.
            Utility.InvokeOnMainThread(() =>
            {
                RefreshView();
            });
        }

        void RefreshView()
        {
            // The view model reloads its data first, then the adapter receives both the filtered
            // list and the progress list again.
            this.ViewModel.RefreshData();
            m_childContentRVAdapter.UpdateData(this.ViewModel.FilteredChildActivityList,this.ViewModel.ActivityProgressDataList);
        }

        void HandleAssetClicked(object sender, CourseListRVAdapter.ItemClickedEventArgs e)
        {
            //directly return since current activity is no longer this 
            if (AppDelegateBase.CurrentActivity != this)
            {
                return;
            }

            var layoutManager = (LinearLayoutManager)m_childContentRV.GetLayoutManager();
            // The holder's adapter position selects the child item that is passed to the view
            // model.
            ActivityChildContentListViewModel.ChildActivity cc = m_childContentRVAdapter.Item(m_childContentRV.GetChildAdapterPosition(e.Holder));
            ViewModel.HandleItemClicked(cc);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // The filter item id also serves as the request code for the filter screen and is
            // checked again in OnActivityResult.
            menu.Add(0, m_filterMenuId, 0, LanguageManager.LocalizedWord.Filter)
              .SetIcon(Resource.Drawable.icon_filter)
              .SetShowAsAction(ShowAsAction.Always);

            m_menu = menu;

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The Home id comes from the up arrow enabled in OnCreate and acts like the back
            // button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            if (item.ItemId == m_filterMenuId)
            {
                // Passes the full child list and the current filter so the filter screen starts
                // from the active choice.
                NavigationUtility.PresentActivityCourseListFilterView(ViewModel.AllChildActivityList, m_selectedFilter, m_filterMenuId, false);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only an OK result with a selectedFilter extra changes the filter; a cancelled screen
            // leaves the current filter and list unchanged.
            if (requestCode == m_filterMenuId && resultCode == Android.App.Result.Ok && data != null && data.HasExtra("selectedFilter"))
            {
                // The extra carries the filter enum as a JSON string.
                CourseCatalogFilterType selectedFilter = JsonConvert.DeserializeObject<CourseCatalogFilterType>(data.GetStringExtra("selectedFilter"));

                m_selectedFilter = selectedFilter;
                HandleCourseFilterApplied(selectedFilter);
            }
        }

        public void HandleCourseFilterApplied(CourseCatalogFilterType aSelectedFilter)
        {
            // The view model is filtered first, so the adapter update below reads the new filtered
            // list.
            ViewModel.ApplyCourseListFilter(aSelectedFilter);
            UpdateFilterIcon(aSelectedFilter);
            m_childContentRVAdapter.UpdateData(this.ViewModel.FilteredChildActivityList, this.ViewModel.ActivityProgressDataList);
        }

        // Update filter icon to solid filter if user selected a filter
        void UpdateFilterIcon(CourseCatalogFilterType aSelectedFilter)
        {
            // Uses the menu stored in OnCreateOptionsMenu, so the options menu must already exist;
            // None shows the outline icon and any other value shows the solid one.
            if (aSelectedFilter == CourseCatalogFilterType.None)
            {
                m_menu.FindItem(m_filterMenuId).SetIcon(Resource.Drawable.icon_filter).SetShowAsAction(ShowAsAction.Always);
            }
            else {
                m_menu.FindItem(m_filterMenuId).SetIcon(Resource.Drawable.icon_filter_solid).SetShowAsAction(ShowAsAction.Always);
            }
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
        }
    }

}
