/*
 * Lists the activities' downloaded assets from ActivityDownloadedAssetListViewModel in a
 * RecyclerView, where a row can be swiped left to remove it through
 * DownloadedActivityItemTouchHelper calling back onSwipe. When the view model reports an asset's
 * calculated size, only that row is redrawn on the main thread. Setup and the size subscription
 * are skipped when AndroidStateActivity has flagged a crash.
 */
using System;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Support.Design.Widget;

using MelviTec.ViewModel;
using Android.Support.V7.Widget.Helper;
using Android.Content;
using Android.Support.V4.Content;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// Handling screen size and orientation changes itself keeps the activity, its view model and
    /// adapter alive through a rotation instead of recreating them.
    /// </summary>
    [Activity(Label = "DownloadedActivityView", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation , Theme = "@style/OasisTheme.Activity")]
    public class DownloadedActivityView : OasisAppCompatActivityBase , DownloadedActivityItemTouchHelper.DownloadedActivityItemTouchHelperListener
    {
        public ActivityDownloadedAssetListViewModel ViewModel { get; private set; }
        RecyclerView m_downloadedActivityRecyclerView;
        private RecyclerView.LayoutManager m_downloadedActivityRecyclerViewLayoutManager;
        DownloadedActivityAdapter m_downloadedActivityRecyclerViewAdapter;
        Android.Support.V7.Widget.Toolbar toolbar;

        /// <summary>
        /// ViewModel is read for the toolbar title and adapter, so it must be set before this
        /// point; the layout's RecyclerView is looked up by its pdfviewer id.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if(AndroidStateActivity.Instance.IsCrashEncounter == false)
            {           
                SetContentView(Resource.Layout.PDFViewLayout);

                toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = ViewModel.Title;
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_downloadedActivityRecyclerView = FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.pdfviewer);

                m_downloadedActivityRecyclerViewLayoutManager = new LinearLayoutManager(this);
                m_downloadedActivityRecyclerView.SetLayoutManager(m_downloadedActivityRecyclerViewLayoutManager);


                m_downloadedActivityRecyclerView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
                m_downloadedActivityRecyclerViewAdapter = new DownloadedActivityAdapter(ViewModel);
                m_downloadedActivityRecyclerView.SetAdapter(m_downloadedActivityRecyclerViewAdapter);

                // Drag directions 0 and swipe direction Left: rows cannot be dragged and can only
                // be swiped to the left.
                ItemTouchHelper.SimpleCallback itemTouchHelperCallback = new DownloadedActivityItemTouchHelper(0, ItemTouchHelper.Left, this);
                new ItemTouchHelper(itemTouchHelperCallback).AttachToRecyclerView(m_downloadedActivityRecyclerView);
            }
        }

        protected override void CreateViewModel()
        {
            base.CreateViewModel();

            ViewModel = new ActivityDownloadedAssetListViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();

            if(AndroidStateActivity.Instance.IsCrashEncounter == false)
            {
                ViewModel.AssetSizeCalculated += HandleAssetSizeCalculated;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            ViewModel.AssetSizeCalculated -= HandleAssetSizeCalculated;
        }

        /// <summary>
        /// Finds the row of the activity whose size arrived and redraws just that row rather than
        /// the whole list.
        /// </summary>
        void HandleAssetSizeCalculated(object sender, ActivityDownloadedAssetListViewModel.ActivityLocalAssetSizeCalculatedEventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                int activityIndex = ViewModel.ActivityLocalAssetDetailList.IndexOf(e.Activity);
                m_downloadedActivityRecyclerViewAdapter.NotifyItemChanged(activityIndex);
            });
        }

        /// <summary>
        /// Home is the toolbar's up arrow enabled in OnCreate; it acts as the back button.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // handle up arrow click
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
        /// Acts only on holders whose exact type is DownloadedActivityHolder, and removes the row
        /// at the holder's current adapter position through the adapter.
        /// </summary>
        public void onSwipe(RecyclerView.ViewHolder aViewHolder, int aDirection, int aPosition)
        {
            if (aViewHolder.GetType() == typeof(DownloadedActivityAdapter.DownloadedActivityHolder))
            {
                String name = ViewModel.ActivityLocalAssetDetailList[aViewHolder.AdapterPosition].ActivityName;
                ActivityDownloadedAssetListViewModel.ActivityLocalAssetDetail deletedItem = ViewModel.ActivityLocalAssetDetailList[aViewHolder.AdapterPosition];
                int deletedIndex = aViewHolder.AdapterPosition;

                m_downloadedActivityRecyclerViewAdapter.removeItem(aViewHolder.AdapterPosition);

            }
        }
    }
}
