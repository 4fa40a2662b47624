/*
 * Binds module parts to rows showing a title and a radial progress view. GetView looks up the
 * row's child views and passes them to updateView, which draws either a checkmark or a percent
 * label. UpdateData swaps in a new list and asks the list to rebind. The adapter holds the
 * caller's list reference rather than a copy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    /// <summary>
    /// "Modules List Page" Table View Adapter, 
    /// </summary>
    public class ModuleListAdapter : BaseAdapter
    {
        ActivityModulesListView m_modulesListActivity;
        /// <summary>
        /// Holds the list passed in by the caller, so changes the caller makes to it show up on the
        /// next bind.
        /// </summary>
        private List<ModuleListViewModel.ModulePartDetail> m_sourceData;
        public class ModulesListViewHolder : Java.Lang.Object
        {
            public CustomRadialProgressView moduleProgressBar { get; set; }
            public TextView moduleTitleTV { get; set; }
            public TextView actionButtonTV { get; set; }
        }

        public ModuleListAdapter(ActivityModulesListView activity, List<ModuleListViewModel.ModulePartDetail> aModulePartDetail)
        {
            m_modulesListActivity = activity;
            m_sourceData = aModulePartDetail;
        }

        public override int Count
        {
            get
            {
                return m_sourceData.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// Typed access to a row's data, since GetItem returns null.
        /// </summary>
        public ModuleListViewModel.ModulePartDetail Item(int position)
        {
            return m_sourceData[position];
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView ?? ((Activity)m_modulesListActivity).LayoutInflater.Inflate(Resource.Layout.ModulesCell, parent, false);

            var holder = new ModulesListViewHolder();
            holder.moduleProgressBar = view.FindViewById<CustomRadialProgressView>(Resource.Id.module_progress);
            holder.moduleTitleTV = view.FindViewById<TextView>(Resource.Id.module_title_tv);
            holder.actionButtonTV = view.FindViewById<TextView>(Resource.Id.module_status_tv);
     
            var data = m_sourceData[position];
            updateView(position, data, holder);

            return view;
        }

        public void updateView(int position, ModuleListViewModel.ModulePartDetail data, ModulesListViewHolder holder)
        {
            var partDetail = data;

            // Centered, match-parent params with 20 dp margins on each side, which inset the
            // center island inside the radial progress view.
            var l_lp1 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            l_lp1.AddRule(LayoutRules.CenterInParent);
            l_lp1.SetMargins( AndroidUtility.ConvertDpToPixels( m_modulesListActivity.ApplicationContext , 20 ),
                AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20),
                AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20),
                AndroidUtility.ConvertDpToPixels(m_modulesListActivity.ApplicationContext, 20));

            // A drawable is fetched on every bind. In the completed case the same instance becomes
            // the background of both the island and the image view, so both share its tint.
            Drawable l_circleBackgroundDrawable = ((Context)m_modulesListActivity).Resources.GetDrawable(Resource.Drawable.background_round, null);

            holder.moduleTitleTV.Text = partDetail.PartName; //Title of Part
            // PercentageFinishAsset is scaled by 100 and truncated. Example: 0.456 gives progress
            // 45, while the "p0" label below rounds the same value and shows 46 percent.
            holder.moduleProgressBar.CurrentProgress = (int)(partDetail.PercentageFinishAsset * 100);

            //Checkmark & Progress
            l_circleBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor(partDetail.PartProgressViewCenterIslandImageViewColor), PorterDuff.Mode.SrcIn);
            holder.moduleProgressBar.CenterIslandBackground.SetBackgroundDrawable(l_circleBackgroundDrawable);
            holder.moduleProgressBar.CenterIslandBackground.LayoutParameters = l_lp1;
            // Both branches set the visibility of the image and the label, so a recycled row never
            // keeps the state of the previous part.
            if (partDetail.PartStatus == ModuleListViewModel.PartActionButtonImageType.CompletedCheckmark)
            {
                holder.moduleProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.moduleProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);

                l_circleBackgroundDrawable.SetColorFilter(AndroidUtility.ParseHexStringToColor(partDetail.PartProgressViewCenterIslandImageViewColor), PorterDuff.Mode.SrcIn);
                holder.moduleProgressBar.CenterIslandImageView.SetBackgroundDrawable(l_circleBackgroundDrawable);
                holder.moduleProgressBar.CenterIslandImageView.LayoutParameters = l_lp1;

                holder.moduleProgressBar.ProgressTextLabel.Visibility = ViewStates.Gone;
            }
            else
            {
                holder.moduleProgressBar.CenterIslandImageView.Visibility = ViewStates.Gone;
                holder.moduleProgressBar.ProgressTextLabel.Visibility = ViewStates.Visible;

                // "p0" formats the fraction as a whole percent in the current culture's style.
                holder.moduleProgressBar.ProgressTextLabel.Text = partDetail.PercentageFinishAsset.ToString("p0");
            }
        }
        /// <summary>
        /// NotifyDataSetChanged makes the list query Count and call GetView again against the new
        /// list.
        /// </summary>
        public void UpdateData(List<ModuleListViewModel.ModulePartDetail> aModulePartDetail)
        {
            m_sourceData = aModulePartDetail;
            this.NotifyDataSetChanged();
        }
    }
}
