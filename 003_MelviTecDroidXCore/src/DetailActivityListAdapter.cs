/*
 * Fills an Android ListView on the activity detail screen with rows built from an
 * ActivityDetailViewModel, and the selected info tab decides what each row holds. The constructor
 * takes the owning ActivityDetailView, reads its view model and loads tinted icons. Count and
 * GetView read the model's tab selection and lists again on every call. GetView fills a
 * DetailActivityViewHolder from one inflated ActivityDetailCell layout and passes it to updateView
 * for course parts or to updateEventInfoView for live sessions, or it shows a no-content message.
 * UpdateData asks the list to redraw after the model changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using MelviTec.InterfaceModel;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidXCore
{
	/// <summary>
	/// Every row uses one layout that holds three alternative containers: course part, live session
	/// and no content. Only one of them is made visible for a given row.
	/// </summary>
	public class DetailActivityListAdapter : BaseAdapter
	{
		// Attributes
        public class DetailActivityViewHolder: Java.Lang.Object
        {
            /// <summary>
            /// These are the views of the course part container, which updateView fills.
            /// </summary>
            public FrameLayout activityDetailInfoCellContainer { get; set; }
            public CustomRadialProgressView activityPartProgressBar { get; set; }
            public TextView activityPartTitleTV { get; set; }
            public TextView activityActionTV { get; set; }
            public ImageView downloadIconIV { get; set; }
            public TextView activitySubtitleTV { get; set; }
            public CustomListLabelInBox activityCreditList { get; set; }

            /// <summary>
            /// These are the views of the live session container, which updateEventInfoView fills.
            /// Each info line has its own container, icon and text, so the whole line can be hidden
            /// at once.
            /// </summary>
            public LinearLayout activityEventInfoCellContainer { get; set; }
            public TextView eventRegistrationStatusTV { get; set; }
            public LinearLayout eventLocationInfoContainer { get; set; }
            public ImageView eventLocationIconIV { get; set; }
            public TextView eventLocationTV { get; set; }
            public LinearLayout eventDateInfoContainer { get; set; }
            public ImageView eventDateIconIV { get; set; }
            public TextView eventDateTV { get; set; }
            public LinearLayout eventPhoneInfoContainer { get; set; }
            public ImageView eventPhoneIconIV { get; set; }
            public TextView eventPhoneTV { get; set; }
            public LinearLayout eventAccessCodeInfoContainer { get; set; }
            public ImageView eventAccessCodeIconIV { get; set; }
            public TextView eventAccessCodeTV { get; set; }
            public LinearLayout eventMeetingIdInfoContainer { get; set; }
            public ImageView eventMeetingIdIconIV { get; set; }
            public TextView eventMeetingIdTV { get; set; }
            public TextView accessMeetingTV { get; set; }

            /// <summary>
            /// This message is shown alone when the NoContent tab is selected.
            /// </summary>
            public RelativeLayout noContentContainer { get; set; }
            public TextView noContentTV { get; set; }
        }

		/// <summary>
		/// The owning screen supplies Resources, LayoutInflater and the ApplicationContext used for
		/// dp conversion. Its ViewModel is read once, in the constructor.
		/// </summary>
		private ActivityDetailView m_activityDetailList;
        /// <summary>
        /// Count, Item and GetView read this on every call, so changes to its tab selection or
        /// lists appear after UpdateData.
        /// </summary>
        private ActivityDetailViewModel m_viewModel;
		/// <summary>
		/// This is set to the view model's VisibleActivityPartDataList reference when the adapter
		/// is built.
		/// </summary>
		private List<ActivityPartDetailListData> m_sourceData;

        /// <summary>
        /// These icons are loaded and tinted once in the constructor and shared by every row, so
        /// GetView does no resource loading for them.
        /// </summary>
        private Drawable _drawableNotDownloadedIcon;
        private Drawable _drawableDownloadedIcon;
        private Drawable _eventLocationIcon;
        private Drawable _eventDateIcon;
        private Drawable _eventPhoneIcon;
        private Drawable _eventAccessCodeIcon;
        private Drawable _eventMeetingIDIcon;

		// Methods
		public DetailActivityListAdapter(ActivityDetailView activity) : base()
		{
            this.m_activityDetailList = activity;
            // The as cast yields null when ViewModel is of another type, and the next statement
            // would then throw a NullReferenceException. The screen must therefore carry an
            // ActivityDetailViewModel before the adapter is built.
            this.m_viewModel = (this.m_activityDetailList.ViewModel as ActivityDetailViewModel);

            // Source data
            this.m_sourceData = m_viewModel.VisibleActivityPartDataList;

            //Drawable for icons
            _drawableNotDownloadedIcon = m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_cloud_download, null);
            // Every icon gets the same hex color with SrcIn, which keeps the icon's shape from its
            // alpha and replaces its colors with the tint.
            _drawableNotDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
            _drawableDownloadedIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_cloud_download_done, null);
            _drawableDownloadedIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);

            // These five event icons match the five optional info lines of a live session row.
            _eventLocationIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_location, null);
            _eventLocationIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
            _eventDateIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_activitytype_ondemand, null);
            _eventDateIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
            _eventPhoneIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_phone, null);
            _eventPhoneIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
            _eventAccessCodeIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_lock, null);
            _eventAccessCodeIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
            _eventMeetingIDIcon = this.m_activityDetailList.Resources.GetDrawable(Resource.Drawable.icon_tag, null);
            _eventMeetingIDIcon.SetColorFilter(AndroidUtility.ParseHexStringToColor("#5AADFF"), PorterDuff.Mode.SrcIn);
		}

		#region implemented abstract members of BaseAdapter
		/// <summary>
		/// The list reads this to size itself, so the count must match the list that GetView
		/// indexes for the same tab.
		/// </summary>
		public override int Count
		{
			get 
			{
                // The selected tab decides what the list shows. EventDetail gives one row per live
                // session, and Course gives one row per visible part. NoContent always
                // reports exactly 1 so that a single message row appears. Any other tab value
                // throws, so a new tab needs a case here and in GetView.
                switch (m_viewModel.ActivityInfoTabList[m_viewModel.SelectedActivityInfoTabIndex])
                {
                    case ActivityDetailViewModel.ActivityInfoTabs.EventDetail:
                        {
                            return m_viewModel.LiveCourseSessionDetailList.Count;
                        }
                        break;
                    case ActivityDetailViewModel.ActivityInfoTabs.Course:
                        {
                            return m_viewModel.VisibleActivityPartDataList.Count;
                        }
                        break;
                    case ActivityDetailViewModel.ActivityInfoTabs.NoContent:
                        {
                            return 1;
                        }
                        break;
                    default:
                        throw new Exception("Unhadled Tab type on GetCell");
                }
			}
		}
		#endregion
		#region implemented abstract members of BaseAdapter
		/// <summary>
		/// This returns no item. Callers that need row data use Item(position) instead.
		/// </summary>
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		#endregion
		#region implemented abstract members of BaseAdapter
		public override long GetItemId(int position)
		{
            // Ids follow row position, so an id shifts whenever rows are added or removed before
            // it.
            return position;
		}

		#endregion
		#region New Methods
        /// <summary>
        /// For both the EventDetail and Course tabs, this returns the entry at position from
        /// VisibleActivityPartDataList. NoContent and any other tab throw, and a position past the
        /// end of the list throws ArgumentOutOfRangeException.
        /// </summary>
        public ActivityPartDetailListData Item(int position)
        {
            switch (m_viewModel.ActivityInfoTabList[m_viewModel.SelectedActivityInfoTabIndex])
            {
                case ActivityDetailViewModel.ActivityInfoTabs.EventDetail:
                    {
                        return m_viewModel.VisibleActivityPartDataList[position];
                    }
                    break;
                case ActivityDetailViewModel.ActivityInfoTabs.Course:
                    {
                        return this.m_viewModel.VisibleActivityPartDataList[position];
                    }
                    break;
                default:
                    throw new Exception("Unhadled Tab type on GetCell");
            }
        }
		#endregion

        #region implemented abstract members of BaseAdapter
        public override Android.Views.View GetView(int position, Android.Views.View convertView, Android.Views.ViewGroup parent)
        {

            // A recycled row is reused as it is. Otherwise ActivityDetailCell is inflated with
            // attachToRoot false, so the parent only supplies layout parameters and the list adds
            // the row itself.
            var view = convertView ?? m_activityDetailList.LayoutInflater.Inflate(Resource.Layout.ActivityDetailCell, parent, false);
            // The holder is rebuilt and every view is looked up again on each call. It lives only
            // for this call and is passed to the update methods.
            DetailActivityViewHolder holder = new DetailActivityViewHolder();

            holder.activityDetailInfoCellContainer = view.FindViewById<FrameLayout>(Resource.Id.activity_detail_cell_container);
            holder.activityPartProgressBar = view.FindViewById<CustomRadialProgressView>(Resource.Id.activity_progress);
            holder.activityPartTitleTV = view.FindViewById<TextView>(Resource.Id.activity_title_tv);
            holder.activityActionTV = view.FindViewById<TextView>(Resource.Id.activity_action_tv);
            holder.downloadIconIV = view.FindViewById<ImageView>(Resource.Id.download_icon_iv);
            holder.activitySubtitleTV = view.FindViewById<TextView>(Resource.Id.activity_subtitle_tv);
            holder.activityCreditList = view.FindViewById<CustomListLabelInBox>(Resource.Id.credit_list_box); ;


            holder.activityEventInfoCellContainer = view.FindViewById<LinearLayout>(Resource.Id.activity_event_cell_container);
            holder.eventRegistrationStatusTV = view.FindViewById<TextView>(Resource.Id.registration_status_tv);

            holder.eventLocationInfoContainer = view.FindViewById<LinearLayout>(Resource.Id.event_location_container);
            holder.eventLocationIconIV = view.FindViewById<ImageView>(Resource.Id.event_location_icon_iv);
            holder.eventLocationTV = view.FindViewById<TextView>(Resource.Id.event_location_tv);
            holder.eventDateInfoContainer = view.FindViewById<LinearLayout>(Resource.Id.event_date_container);
            holder.eventDateIconIV = view.FindViewById<ImageView>(Resource.Id.event_date_icon_iv);
            holder.eventDateTV = view.FindViewById<TextView>(Resource.Id.event_date_tv);
            holder.eventPhoneInfoContainer = view.FindViewById<LinearLayout>(Resource.Id.event_phone_container);
            holder.eventPhoneIconIV = view.FindViewById<ImageView>(Resource.Id.event_phone_icon_iv);
            holder.eventPhoneTV = view.FindViewById<TextView>(Resource.Id.event_phone_tv);
            holder.eventAccessCodeInfoContainer = view.FindViewById<LinearLayout>(Resource.Id.access_code_container);
            holder.eventAccessCodeIconIV = view.FindViewById<ImageView>(Resource.Id.event_access_code_icon_iv);
            holder.eventAccessCodeTV = view.FindViewById<TextView>(Resource.Id.event_access_code_tv);

            holder.eventMeetingIdInfoContainer = view.FindViewById<LinearLayout>(Resource.Id.meeting_id_container);
            holder.eventMeetingIdIconIV = view.FindViewById<ImageView>(Resource.Id.event_meeting_id_icon_iv);
            holder.eventMeetingIdTV = view.FindViewById<TextView>(Resource.Id.event_meeting_id_tv);
            holder.accessMeetingTV = view.FindViewById<TextView>(Resource.Id.access_meeting_tv);

            holder.noContentContainer = view.FindViewById<RelativeLayout>(Resource.Id.activity_has_no_content_container);
            holder.noContentTV = view.FindViewById<TextView>(Resource.Id.no_content_tv);


            // This is the same tab switch as Count, so position falls within the list that the tab
            // reports. Each branch leaves exactly one of the three containers visible, because a
            // recycled row may still show another tab's content.
            switch (m_viewModel.ActivityInfoTabList[m_viewModel.SelectedActivityInfoTabIndex])
            {
                case ActivityDetailViewModel.ActivityInfoTabs.EventDetail:
                    {
                        // Live sessions are indexed in LiveCourseSessionDetailList, which is the
                        // list Count uses for this tab.
                        var data = m_viewModel.LiveCourseSessionDetailList[position];
                        updateEventInfoView(position, data, holder);
                    }
                    break;
                case ActivityDetailViewModel.ActivityInfoTabs.Course:
                    {
                        var data = this.m_viewModel.VisibleActivityPartDataList[position];
                        updateView(position, data, holder);
                    }
                    break;
                case ActivityDetailViewModel.ActivityInfoTabs.NoContent:
                    {
                        // Both data containers are hidden explicitly, because a recycled row may
                        // come from the Course or EventDetail tab.
                        holder.activityDetailInfoCellContainer.Visibility = Android.Views.ViewStates.Gone;
                        holder.activityEventInfoCellContainer.Visibility = Android.Views.ViewStates.Gone;

                        holder.noContentContainer.Visibility = Android.Views.ViewStates.Visible;
                        holder.noContentTV.Text = LanguageManager.LocalizedInstruction.CourseHasNoContent;
                    }
                    break;
                default:
                    throw new Exception("Unhadled Tab type on GetCell");
            }

            return view;
        }

        public void updateView(int position, ActivityPartDetailListData data, DetailActivityViewHolder holder)
        {
            // Detail assignments
            ActivityPartDetailListData cellData = data;
            // The three container visibilities are set first, so a recycled event row or
            // no-content row turns into a part row.
            holder.activityDetailInfoCellContainer.Visibility = Android.Views.ViewStates.Visible;
            holder.activityEventInfoCellContainer.Visibility = Android.Views.ViewStates.Gone;
            holder.noContentContainer.Visibility = Android.Views.ViewStates.Gone;

            // The island layout fills its parent, is centered, and has a 20 dp margin on each
            // side, converted to pixels through the application context.
            var layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.AddRule(LayoutRules.CenterInParent);
            layoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, (float)20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, (float)20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, (float)20), AndroidUtility.ConvertDpToPixels(m_activityDetailList.ApplicationContext, (float)20));

            // A fresh round background is loaded for each row and tinted with the part's island
            // color. Both the island background and the status icon view use it.
            var drawable = m_activityDetailList.Resources.GetDrawable(Resource.Drawable.background_round,null);

            holder.activityPartTitleTV.Text = cellData.PartName;

            // Progress is scaled by 100 and truncated by the int cast, so 0.456 gives 45.6 and
            // then 45.
            holder.activityPartProgressBar.CurrentProgress = (int)(cellData.Progress * 100);
            // The percentage text is hidden here and shown again only by the final status branch.
            holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Gone;
            drawable.SetColorFilter(AndroidUtility.ParseHexStringToColor(cellData.ProgressIslandColor), PorterDuff.Mode.SrcIn);
            holder.activityPartProgressBar.CenterIslandBackground.Background = drawable;
            holder.activityPartProgressBar.CenterIslandBackground.LayoutParameters = layoutParams;

            // The cast throws InvalidCastException unless the progress bar's drawable is a
            // LayerDrawable. Layer 1 is tinted with the part's bar color, and layer 0 is read but
            // left unchanged.
            LayerDrawable layerDrawable = (LayerDrawable)holder.activityPartProgressBar.ProgressBar.ProgressDrawable;
            Drawable background = layerDrawable.GetDrawable(0);
            Drawable progress = layerDrawable.GetDrawable(1);
            progress.SetColorFilter(AndroidUtility.ParseHexStringToColor(cellData.ProgressBarColor), PorterDuff.Mode.SrcIn);

            // Invisible, unlike Gone, keeps the action label's space, so rows with and without an
            // action line up.
            if (cellData.HasAction)
            {
                holder.activityActionTV.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                holder.activityActionTV.Visibility = Android.Views.ViewStates.Invisible;
            }

            holder.activityActionTV.Text = cellData.ActionButtonTitle;

            // Success, Failed and PartImage each show an icon over the island and hide the
            // percentage text. Every other status shows the percentage text and hides the icon.
            // Each branch sets both views because the row may be recycled from a different status.
            if (cellData.Status == ActivityPartDetailListData.PartStatus.Success)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                // The icon view gets the same tinted background and the same centered 20 dp layout
                // as the island, so the icon sits on the colored round background.
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);
                holder.activityPartProgressBar.CenterIslandImageView.Background = drawable;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = layoutParams;

            }
            else if (cellData.Status == ActivityPartDetailListData.PartStatus.Failed)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_failed);
                holder.activityPartProgressBar.CenterIslandImageView.Background = drawable;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = layoutParams;
            }
            else if (cellData.Status == ActivityPartDetailListData.PartStatus.PartImage)
            {
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Invisible;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_information_letter);
                holder.activityPartProgressBar.CenterIslandImageView.Background = drawable;
                holder.activityPartProgressBar.CenterIslandImageView.LayoutParameters = layoutParams;
            }
            else
            {
                // This branch also shows the island background again and hides the icon view,
                // which undoes a recycled Success, Failed or PartImage row.
                holder.activityPartProgressBar.ProgressTextLabel.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.CenterIslandBackground.Visibility = ViewStates.Visible;
                holder.activityPartProgressBar.ProgressTextLabel.Text = cellData.ProgressText;
                holder.activityPartProgressBar.CenterIslandBackground.Background = drawable;
                holder.activityPartProgressBar.CenterIslandImageView.Visibility = ViewStates.Invisible;


            }

            // Child activity parts show a download state icon. The old image is cleared first, so
            // if UserLearningActivity is null the icon stays visible but empty.
            if (cellData.PartType == LearningActivity.ActivityPart.ChildActivity)
            {
                holder.downloadIconIV.Visibility = ViewStates.Visible;
                if (holder.downloadIconIV.Drawable != null)
                {
                    holder.downloadIconIV.SetImageDrawable(null);
                }
                // PartChildActivityData must be non-null here, or reading its UserLearningActivity
                // throws.
                if (cellData.PartChildActivityData.UserLearningActivity != null)
                {
                    if (cellData.PartChildActivityData.UserLearningActivity.IsDownloaded)
                    {
                        holder.downloadIconIV.SetImageDrawable(_drawableDownloadedIcon);
                    }
                    else
                    {
                        holder.downloadIconIV.SetImageDrawable(_drawableNotDownloadedIcon);
                    }
                }
            }
            else
            {
                // For parts that are not child activities, the image is cleared and hidden. Invisible
                // keeps the space of the icon so titles stay aligned.
                holder.downloadIconIV.SetImageDrawable(null);
                holder.downloadIconIV.Visibility = ViewStates.Invisible;
            }

            // The subtitle is HTML and is converted to styled text in compact mode, which keeps
            // the vertical padding between its blocks small.
            if (!String.IsNullOrEmpty(cellData.PartSubtitle))
            {
                holder.activitySubtitleTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(cellData.PartSubtitle, Android.Text.FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                holder.activitySubtitleTV.SetTextColor(Android.Graphics.Color.Black);
                holder.activitySubtitleTV.Visibility = ViewStates.Visible;

            }
            else
            {
                // Gone removes the subtitle's space entirely, so the row shrinks when there is no
                // subtitle.
                holder.activitySubtitleTV.Visibility = ViewStates.Gone;
            }

            if (AppConfig.DoDisplayCredit && cellData.PartType == LearningActivity.ActivityPart.ChildActivity)
            {
                // The credits are one comma-separated string, and each piece is trimmed to become
                // one label. For example, "CME, CE" becomes "CME" and "CE". Credits are shown only
                // for child activity parts, and only when AppConfig.DoDisplayCredit is on.
                string[] creditStrings = cellData.ActivityCreditInfo.Split(",".ToCharArray());
                // If ActivityCreditInfo is empty, Split yields one empty string, so one empty
                // label is set. A null value would throw on Split.
                holder.activityCreditList.LabelStringList = creditStrings.Select(x => x.Trim()).ToList();
                holder.activityCreditList.Visibility = ViewStates.Visible;

            }
            else
            {
                // The credit box is hidden for other part types and whenever credit display is
                // turned off.
                holder.activityCreditList.Visibility = ViewStates.Gone;
            }

        }



        /// <summary>
        /// Fills the live session container. Each optional line follows one pattern: a null or
        /// empty value hides its whole container, and otherwise the container is shown and its icon
        /// and text are set. ActivitySession must be non-null for the phone, access code and
        /// meeting id lines.
        /// </summary>
        public void updateEventInfoView(int position, ActivityDetailViewModel.LiveCourseSessionDetail data, DetailActivityViewHolder holder)
        {
            var cellData = data;
            // Only the event container stays visible, which undoes a recycled part row or
            // no-content row.
            holder.activityDetailInfoCellContainer.Visibility = Android.Views.ViewStates.Gone;
            holder.activityEventInfoCellContainer.Visibility = Android.Views.ViewStates.Visible;
            holder.noContentContainer.Visibility = Android.Views.ViewStates.Gone;

            // The registration status is always written, even when it is null or empty.
            holder.eventRegistrationStatusTV.Text = cellData.RegistrationStatus;

            if (!String.IsNullOrEmpty(cellData.SessionLocationDisplay))
            {
                holder.eventLocationInfoContainer.Visibility = Android.Views.ViewStates.Visible;
                // The shared tinted icon from the constructor replaces whatever image the layout
                // holds.
                holder.eventLocationIconIV.SetImageDrawable(_eventLocationIcon);
                holder.eventLocationTV.Text = cellData.SessionLocationDisplay;
            }
            else
            {
                holder.eventLocationInfoContainer.Visibility = Android.Views.ViewStates.Gone;
            }

            if (!String.IsNullOrEmpty(cellData.SessionTimeDisplay))
            {
                holder.eventDateInfoContainer.Visibility = Android.Views.ViewStates.Visible;
                holder.eventDateIconIV.SetImageDrawable(_eventDateIcon);
                holder.eventDateTV.Text = cellData.SessionTimeDisplay;
            }
            else
            {
                holder.eventDateInfoContainer.Visibility = Android.Views.ViewStates.Gone;
            }

            // The phone number, access code and meeting id come from the nested ActivitySession
            // object, not from the session detail itself.
            if (!String.IsNullOrEmpty(cellData.ActivitySession.OnlineMeetingCallInNumber))
            {
                holder.eventPhoneInfoContainer.Visibility = Android.Views.ViewStates.Visible;
                holder.eventPhoneIconIV.SetImageDrawable(_eventPhoneIcon);
                holder.eventPhoneTV.Text = cellData.ActivitySession.OnlineMeetingCallInNumber;
            }
            else
            {
                holder.eventPhoneInfoContainer.Visibility = Android.Views.ViewStates.Gone;
            }

            if (!String.IsNullOrEmpty(cellData.ActivitySession.OnlineMeetingCallInAccessCode))
            {
                holder.eventAccessCodeInfoContainer.Visibility = Android.Views.ViewStates.Visible;
                holder.eventAccessCodeIconIV.SetImageDrawable(_eventAccessCodeIcon);
                holder.eventAccessCodeTV.Text = cellData.ActivitySession.OnlineMeetingCallInAccessCode;
            }
            else
            {
                holder.eventAccessCodeInfoContainer.Visibility = Android.Views.ViewStates.Gone;
            }

            if (!String.IsNullOrEmpty(cellData.ActivitySession.OnlineMeetingID))
            {
                holder.eventMeetingIdInfoContainer.Visibility = Android.Views.ViewStates.Visible;
                holder.eventMeetingIdIconIV.SetImageDrawable(_eventMeetingIDIcon);
                holder.eventMeetingIdTV.Text = cellData.ActivitySession.OnlineMeetingID;
            }
            else
            {
                holder.eventMeetingIdInfoContainer.Visibility = Android.Views.ViewStates.Gone;
            }

            // The access label text is taken from the localized words each time it is shown, and
            // the label is removed with Gone otherwise.
            if (cellData.DoDisplayAccessButton)
            {
                holder.accessMeetingTV.Text = LanguageManager.LocalizedWord.AccessMeeting;
                holder.accessMeetingTV.Visibility = Android.Views.ViewStates.Visible;
            }
            else
            {
                holder.accessMeetingTV.Visibility = Android.Views.ViewStates.Gone;
            }
        }
        #endregion


        #region class methods

        /// <summary>
        /// Call this after the view model's tab selection or lists change. NotifyDataSetChanged
        /// makes the list read Count again and redraw the visible rows through GetView.
        /// </summary>
        public void UpdateData()
        {
            this.NotifyDataSetChanged();
        }
        #endregion


    }
}
