/*
 * Screen that lists downloaded activities and lets the user delete one by swiping its row left.
 * OnCreate wires a RecyclerView with DownloadedActivityAdapter over the ViewModel and attaches a
 * left-swipe DownloadedActivityItemTouchHelper that reports back through onSwipe. The ViewModel
 * raises AssetSizeCalculated when a row's size is ready, and the handler refreshes that row on the
 * main thread. Setup, and the size-event subscription in OnResume, are skipped when
 * AndroidStateActivity reports a crash.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Java.Util.Zip;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
    [Activity(Label = "DownloadedActivityView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class DownloadedActivityView : OasisAppCompatActivityBase , DownloadedActivityItemTouchHelper.DownloadedActivityItemTouchHelperListener
    {
        #region VariablesProperties
        public ActivityDownloadedAssetListViewModel ViewModel { get; private set; }
        #endregion

        #region Private Variable and Access Method

        private RecyclerView m_downloadedActivityRecyclerView;
        private RecyclerView.LayoutManager m_downloadedActivityRecyclerViewLayoutManager;
        private DownloadedActivityAdapter m_downloadedActivityRecyclerViewAdapter;

        private AndroidX.AppCompat.Widget.Toolbar toolbar;
        #endregion

        #region OverrideMethod

        #region Activity Events
        /// <summary>
        /// The whole UI setup is skipped when a crash has been flagged, so the recycler view,
        /// adapter and toolbar stay unset in that case.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                SetContentView(Resource.Layout.PDFViewLayout);
                toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    // Reads ViewModel here, so the ViewModel must already exist when this line
                    // runs.
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_downloadedActivityRecyclerView = FindViewById<RecyclerView>(Resource.Id.pdfviewer);
                m_downloadedActivityRecyclerViewLayoutManager = new LinearLayoutManager(this);
                m_downloadedActivityRecyclerView.SetLayoutManager(m_downloadedActivityRecyclerViewLayoutManager);
                m_downloadedActivityRecyclerView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));

                m_downloadedActivityRecyclerViewAdapter = new DownloadedActivityAdapter(ViewModel);
                m_downloadedActivityRecyclerView.SetAdapter(m_downloadedActivityRecyclerViewAdapter);

                // 0 means no drag; ItemTouchHelper.Left allows only left swipes, and this activity
                // is the listener that receives them.
                ItemTouchHelper.SimpleCallback itemTouchHelperCallback = new DownloadedActivityItemTouchHelper(0, ItemTouchHelper.Left, this);

                new ItemTouchHelper(itemTouchHelperCallback).AttachToRecyclerView(m_downloadedActivityRecyclerView);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            this.ViewModel = new ActivityDownloadedAssetListViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (!AndroidStateActivity.Instance.IsCrashEncounter)
            {
                // Subscribed in OnResume and unsubscribed in OnDestroy.
                this.ViewModel.AssetSizeCalculated += HandleAssetSizeCalculated;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.ViewModel.AssetSizeCalculated -= HandleAssetSizeCalculated;
        }
        #endregion

        /// <summary>
        /// The event may arrive off the UI thread, so the row refresh is posted to the main thread.
        /// The row is found by reference in the list, and NotifyItemChanged rebinds it with the new
        /// size text.
        /// </summary>
        private void HandleAssetSizeCalculated(object sender, ActivityDownloadedAssetListViewModel.ActivityLocalAssetSizeCalculatedEventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                int _itemIndex = this.ViewModel.ActivityLocalAssetDetailList.IndexOf(e.Activity);
                m_downloadedActivityRecyclerViewAdapter.NotifyItemChanged(_itemIndex);
            });
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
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

        /// <summary>
        /// Only rows of the adapter's holder type are handled. The row is removed by the holder's
        /// current AdapterPosition, and removeItem both updates the list and deletes the local
        /// data.
        /// </summary>
        public void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition)
        {
            if (aViewHolder.GetType() == typeof(DownloadedActivityAdapter.DownloadedActivityHolder))
            {
                string name = ViewModel.ActivityLocalAssetDetailList[aViewHolder.AdapterPosition].ActivityName;
                var localActivity = ViewModel.ActivityLocalAssetDetailList[aViewHolder.AdapterPosition];
                var index = aViewHolder.AdapterPosition;

                this.m_downloadedActivityRecyclerViewAdapter.removeItem(aViewHolder.AdapterPosition);
            }
        }        
        #endregion
    }
}
