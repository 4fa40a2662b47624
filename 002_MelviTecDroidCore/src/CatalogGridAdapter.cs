/*
 * Shows the course catalog activity's view-model entries as grid tiles. Each position maps to one
 * entry of CatalogGridDataList. GetView inflates a tile, or reuses a recycled one, and updateView
 * fills it with the entry's background color, title and an icon picked by catalog type. The
 * adapter keeps no copy of the data: Count, Item and GetView all read the activity's view model at
 * the time of each call.
 */
using System;
using MelviTec.ViewModel;
using Android.Views;
using Android.Widget;
using Android.App;

namespace MelviTec.DroidCore
{
    public class CatalogGridAdapter : BaseAdapter {
        private ActivityCourseCatalogView m_currentActivity;
         
        public CatalogGridAdapter(ActivityCourseCatalogView activity)
        {
            m_currentActivity = activity;
        }

        /// <summary>
        /// Read live from the view model on every call, so an empty list gives a grid with no
        /// tiles.
        /// </summary>
        public override int Count { get { return m_currentActivity.ViewModel.CatalogGridDataList.Count; } }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }
         
        public override long GetItemId(int position)
        {
            // The row index is used as the id, so an id names a slot in the list rather than a
            // particular catalog entry.
            return position;
        }

        /// <summary>
        /// Typed access to the entry at a position, for callers that need the view-model object
        /// rather than the Java object GetItem returns.
        /// </summary>
        public ActivityCourseCatalogViewModel.CourseCatalogGrid Item(int position)
        {
            return m_currentActivity.ViewModel.CatalogGridDataList[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent) 
        {
            // A recycled tile offered by the grid is reused as is. Otherwise a new CatalogTile is
            // inflated using the parent's layout parameters, but it is not attached (false)
            // because the grid adds the returned view itself.
            var view = convertView ?? m_currentActivity.LayoutInflater.Inflate(Resource.Layout.CatalogTile,parent,false);

            // The holder is rebuilt on each call and passed straight to updateView. It is not
            // stored on the view.
            CatalogGridViewHolder viewholder = new CatalogGridViewHolder();
            viewholder.catalogTitleTV = view.FindViewById<TextView>(Resource.Id.catalogtile_title_tv);
            viewholder.catalogIconIV = view.FindViewById<ImageView>(Resource.Id.catalogtile_icon_iv);
            viewholder.catalogTitle_CardView = view.FindViewById<Android.Support.V7.Widget.CardView>(Resource.Id.catalogtile_cardview);
            ActivityCourseCatalogViewModel.CourseCatalogGrid item = m_currentActivity.ViewModel.CatalogGridDataList[position];
            updateView(position, item, viewholder);

            return view;
        }

        public void updateView(int position, ActivityCourseCatalogViewModel.CourseCatalogGrid data, CatalogGridViewHolder holder)
        {
            // The view model keeps the color as a hex string, which AndroidUtility converts before
            // it is applied to the card.
            holder.catalogTitle_CardView.SetCardBackgroundColor(AndroidUtility.ParseHexStringToColor(data.BackgroundColor));
            holder.catalogTitleTV.Text = data.Title;

            // Each of the six known catalog types maps to its own drawable. Any other value
            // throws, so a new catalog type needs its own case here before its tile can be drawn.
            switch (data.CatalogType)
            {
                case ActivityCourseCatalogViewModel.CourseCatalogType.Featured:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_featured);
                    break;
                case ActivityCourseCatalogViewModel.CourseCatalogType.Browse:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_browse);
                    break;
                case ActivityCourseCatalogViewModel.CourseCatalogType.MyCourses:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_mycourse);
                    break;
                case ActivityCourseCatalogViewModel.CourseCatalogType.Favorites:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_favorites);
                    break;
                case ActivityCourseCatalogViewModel.CourseCatalogType.Recommended:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recommended);
                    break;
                case ActivityCourseCatalogViewModel.CourseCatalogType.Recent:
                    holder.catalogIconIV.SetImageResource(Resource.Drawable.icon_catalog_recent);
                    break;
                default:
                    throw new Exception("Unrecognized Activity Part");
            }
        }

        /// <summary>
        /// Groups the three child views of one tile that updateView writes to.
        /// </summary>
        public class CatalogGridViewHolder : Java.Lang.Object
        {
            public Android.Support.V7.Widget.CardView catalogTitle_CardView { get; set;}
            public TextView catalogTitleTV { get; set;}
            public ImageView catalogIconIV { get; set;}
        }
    }
}
