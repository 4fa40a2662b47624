/*
 * Binds the activity parts that the detail screen's view model marks as visible to rows of a list
 * control, one row per part. The constructor reads the part list from the screen's view model and
 * prepares two tinted cloud icons that every row shares. GetView inflates a row or reuses a
 * recycled one, finds its child views and passes them with the row's data to updateView.
 * updateView sets the title, radial progress, status icon, download icon, subtitle and credit
 * labels. UpdateData swaps in a new list and asks the control to rebind.
 */
using System;
using System.Linq;
using Android.Widget;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using Android.Content.Res;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.App;
using MelviTec.BusinessModel;
using View = Android.Views.View;
using Android.Util;

namespace MelviTec.DroidCore
{
    public class DetailActivityListAdapter : BaseAdapter
    {
        ActivityDetailView m_activityDetailList;
        ActivityDetailViewModel m_viewModel;
        /// <summary>
        /// Count, Item and GetView all index into this list, so positions always refer to the list
        /// last set by the constructor or by UpdateData.
        /// </summary>
        System.Collections.Generic.List<ActivityPartDetailListData> m_sourceData;

        /// <summary>
        /// Loaded and tinted once and then shared by every Label row, so a rebind does not reload
        /// or retint them.
        /// </summary>
        Android.Graphics.Drawables.Drawable _drawableNotDownloadedIcon;
        Android.Graphics.Drawables.Drawable _drawableDownloadedIcon;

        public DetailActivityListAdapter(ActivityDetailView activity)
        {
            m_activityDetailList = activity;
            m_viewModel = m_activityDetailList.ViewModel;
            m_sourceData = m_viewModel.VisibleActivityPartDataList;

            _drawableNotDownloadedIcon = m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
            // SrcIn keeps the icon's alpha shape and replaces its colour. Both icons get the same
            // tint.
            _drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);

            _drawableDownloadedIcon = m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
            _drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
        }

        public override int Count
        {
            get
            {
                return m_sourceData.Count;
            }
        }

        /// <summary>
        /// Returns null for every position, so code that needs a row's data calls Item instead.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        /// <summary>
        /// The id is the position itself, so an id does not follow a part after UpdateData reorders
        /// the list.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// The List indexer throws ArgumentOutOfRangeException for a position outside 0 to Count-1.
        /// </summary>
        public ActivityPartDetailListData Item(int position)
        {
            return m_sourceData[position];
        }

        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {

            // A recycled row is reused when the control supplies one. Inflating with attachToRoot
            // false leaves attaching the row to the list control.
            View view = convertView ?? m_activityDetailList.LayoutInflater.Inflate(Resource.Layout.ActivityDetailCell, parent, false);


            // A new holder is built on every call and is not kept on the view, so all six
            // FindViewById lookups run for each bound row.
            DetailActivityViewHolder holder = new DetailActivityViewHolder();
            holder.activityPartProgressBar = view.FindViewById<CustomRadialProgressView>(Resource.Id.activity_progress);
            holder.activityPartTitleTV = view.FindViewById<TextView>(Resource.Id.activity_title_tv);
            holder.activityActionTV = view.FindViewById<TextView>(Resource.Id.activity_action_tv);
            holder.downloadIconIV = view.FindViewById<ImageView>(Resource.Id.download_icon_iv);
            holder.activitySubtitleTV = view.FindViewById<TextView>(Resource.Id.activity_subtitle_tv);
            holder.activityCreditList = view.FindViewById<CustomListLabelInBox>(Resource.Id.credit_list_box);


            ActivityPartDetailListData activityPartDetail = m_sourceData[position];


            updateView(position, activityPartDetail, holder);
            return view;
        }


        /// <summary>
        /// Rows are recycled, so every view touched here is set on both sides of each branch.
        /// Otherwise state from the row's previous part would show through.
        /// </summary>
        public void updateView(int position, ActivityPartDetailListData data, DetailActivityViewHolder holder)
        {
            var activityPartDetail = data;

            // These params fill the parent, centre the view and add a 20 dp margin on each side.
            // The centre background and, for finished statuses, the centre image both use the same
            // object.
            var centerLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            centerLayoutParams.AddRule(LayoutRules.CenterInParent);
            centerLayoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, 20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, 20));


            // A background is fetched for each bind and then tinted with this row's island colour.
            Android.Graphics.Drawables.Drawable centerIslandBackground = m_activityDetailList.Resources.GetDrawable(Resource.Drawable.background_round, null);

            holder.activityPartTitleTV.Text = activityPartDetail.PartName;

            // Init Progress view
            holder.activityPartProgressBar.CurrentProgress = (int)(activityPartDetail.Progress * 100);
            // The label is first set to Gone here. Each status branch below then makes it either
            // Invisible or Visible.
            holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Gone;

            centerIslandBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor(activityPartDetail.ProgressIslandColor), PorterDuff.Mode.SrcIn);
            holder.activityPartProgressBar.CenterIslandBackground.Background = centerIslandBackground;
            holder.activityPartProgressBar.CenterIslandBackground.LayoutParameters = centerLayoutParams;

            // The cast assumes the bar's progress drawable is a LayerDrawable. Only layer 1, the
            // foreground, gets the row's bar colour, and layer 0 is read but left unchanged.
            LayerDrawable layerDrawable = (LayerDrawable)holder.activityPartProgressBar.ProgressBar.ProgressDrawable;
            Android.Graphics.Drawables.Drawable backgroundProgress = layerDrawable.GetDrawable(0);
            Android.Graphics.Drawables.Drawable progressForeground = layerDrawable.GetDrawable(1);

            progressForeground.SetColorFilter(AndroidUtility.ParseHexStringToColor(activityPartDetail.ProgressBarColor), PorterDuff.Mode.SrcIn);

            // Invisible rather than Gone keeps the action text's space in the row, so the other
            // views do not shift. The text is set either way.
            if (activityPartDetail.HasAction)
            {
                holder.activityActionTV.Visibility = ViewStates.Visible;
            }
            else
            {
                holder.activityActionTV.Visibility = ViewStates.Invisible;
            }
            holder.activityActionTV.Text = activityPartDetail.ActionButtonTitle;



            // Reset elements if the part is passed, failed or consulted
            if (activityPartDetail.Status == ActivityPartDetailListData.PartStatus.Passed)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);
                holder.activityPartProgressBar.CenterIslandImageView.Background = centerIslandBackground;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = centerLayoutParams;
            }
            else if (activityPartDetail.Status == ActivityPartDetailListData.PartStatus.Failed)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_failed);
                holder.activityPartProgressBar.CenterIslandImageView.Background = centerIslandBackground;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = centerLayoutParams;
            }
            else if (activityPartDetail.Status == ActivityPartDetailListData.PartStatus.Consulted)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_informationa_letter);
                holder.activityPartProgressBar.CenterIslandImageView.Background = centerIslandBackground;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = centerLayoutParams;

            }
            else
            {
                // Any other status shows ProgressText in the centre and hides the status icon.
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandBackground.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.ProgressTextLabel.Text = activityPartDetail.ProgressText;
                holder.activityPartProgressBar.CenterIslandBackground.Background = centerIslandBackground;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Invisible;
            }

            //Download button for label activity part
            if ((activityPartDetail.PartType == LearningActivity.ActivityPart.Label))
            {
                holder.downloadIconIV.Visibility = ViewStates.Visible;

                // The previous row's icon is cleared before the correct one is set below.
                if (holder.downloadIconIV.Drawable != null)
                {
                    holder.downloadIconIV.SetImageDrawable(null);
                }

                // The downloaded icon appears only when the child's user activity exists and
                // IsDownloaded is true. A null UserLearningActivity falls through to the
                // not-downloaded icon, but PartChildActivityData itself is dereferenced without a
                // check.
                if (activityPartDetail.PartChildActivityData.UserLearningActivity != null &&
                    activityPartDetail.PartChildActivityData.UserLearningActivity.IsDownloaded == true)
                {
                    holder.downloadIconIV.SetImageDrawable(_drawableDownloadedIcon);
                }
                else
                {
                    holder.downloadIconIV.SetImageDrawable(_drawableNotDownloadedIcon);
                }
            }
            else
            {
                // Non-Label rows drop any icon left from a recycled Label row.
                holder.downloadIconIV.SetImageDrawable(null);
                holder.downloadIconIV.Visibility = ViewStates.Invisible;
            }

            // A null or empty subtitle collapses its view with Gone, so the row closes up the
            // space.
            if (!string.IsNullOrEmpty(activityPartDetail.PartSubtitle))
            {
                holder.activitySubtitleTV.Visibility = ViewStates.Visible;
                holder.activitySubtitleTV.Text = activityPartDetail.PartSubtitle;
            }
            else
            {
                holder.activitySubtitleTV.Visibility = ViewStates.Gone;
            }

            // Credits are shown only when the config flag is on and the part is a Label. The
            // credit text is split on commas and each piece trimmed, so "A, B ,C" gives A, B and
            // C. An empty piece such as the middle of "A,,B" stays in the list as an empty label.
            if (AppConfig.DoDisplayCredit && (activityPartDetail.PartType == LearningActivity.ActivityPart.Label))
            {
                holder.activityCreditList.Visibility = ViewStates.Visible;
                var activityInfo = activityPartDetail.ActivityCreditInfo.Split(",".ToCharArray());
                holder.activityCreditList.LabelStringList = activityInfo.Select(x => x.Trim()).ToList();
            }
            else
            {
                holder.activityCreditList.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// The list is replaced by reference. NotifyDataSetChanged makes the control read Count
        /// again and rebind the rows it shows.
        /// </summary>
        public void UpdateData(System.Collections.Generic.List<ActivityPartDetailListData> aActivityPartDetailList)
        {
            m_sourceData = aActivityPartDetailList;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Derives from Java.Lang.Object, the type a view tag accepts. In this adapter it is only a
        /// local inside GetView.
        /// </summary>
        public class DetailActivityViewHolder : Java.Lang.Object
        {
            public CustomRadialProgressView activityPartProgressBar { get; set; }
            public TextView activityPartTitleTV { get; set; }
            public TextView activityActionTV { get; set; }
            public ImageView downloadIconIV { get; set; }
            public TextView activitySubtitleTV { get; set; }
            public CustomListLabelInBox activityCreditList { get; set; }
        }
    }
}
