/*
 * Shows the detail screen for one assessment activity. OnCreate builds a list whose inflated
 * header holds the cover image, title, message banner, radial progress and two segmented controls,
 * and LoadAssessmentDetailScreen fills them from the view model. CreateViewModel builds that view
 * model from a learning activity handed over through the shared AndroidStateActivity singleton,
 * and clears it once taken. OnResume subscribes to view-model, sync and submit events and starts
 * exam time tracking, and OnPause undoes each of these. Taps are forwarded to the view model,
 * whose update events redraw the screen, and a coach overlay waits for a layout pass before
 * pointing at an action segment.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Webkit;
using Android.Text;
using Android.Text.Method;
using Android.Content.Res;

using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using AndroidX.SwipeRefreshLayout.Widget;


namespace MelviTec.DroidXCore
{
	/// <summary>
	/// Declaring orientation and screen size changes means the activity is not recreated on
	/// rotation, so the inflated header views, the first-load flag and the measured control
	/// position all survive it.
	/// </summary>
	[Activity (Label = "ActivityAssessmentDetailView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class ActivityAssessmentDetailView : OasisAppCompatActivityBase, ViewTreeObserver.IOnGlobalLayoutListener
	{
		/// <summary>
		/// Assigned only in CreateViewModel. OnCreate reads it straight after base.OnCreate, so it
		/// must already be set by then.
		/// </summary>
		public MelviTec.ViewModel.ActivityAssessmentDetailViewModel ViewModel { get; private set; }
		private AndroidX.AppCompat.Widget.Toolbar toolbar;

		//Instance variable
		private const int m_deleteMenuId = 17301564;
		private IMenu m_menu;
		/// <summary>
		/// Stays true until the end of the first OnResume. That first resume therefore skips
		/// RefreshView, because OnCreate has just loaded the screen, and sync completions that
		/// arrive before it are ignored.
		/// </summary>
		private bool m_isFirstLoad = true;
		/// <summary>
		/// Taken from the shared state in CreateViewModel; it is the same object the view model is
		/// constructed with.
		/// </summary>
		public MelviTec.BusinessModel.UserLearningActivity m_userLearningActivity { get; private set;} //Received from calling Activity

		/// <summary>
		/// The first row of this list is the inflated header, so adapter rows start at position 1
		/// and HandleAssetClicked subtracts one.
		/// </summary>
		private ListView m_assessmentDetailListView; //The activity list view, unilateral
		public ListView AssessmentDetailListView { get { return m_assessmentDetailListView; } }
		/// <summary>
		/// Created on first use in CreateOrUpdateExamInfoDisplay, then refreshed there, but
		/// replaced by a fresh instance on every info segment change.
		/// </summary>
		private AssessmentDetailActivityListAdapter m_assessmentDetailList_Adapter;

		/// <summary>
		/// Lives inside the list header layout and is null-checked before use.
		/// </summary>
		private ListView m_assessmentDetailHeaderListView;
		private AssessmentDetailHeaderAdapter m_assessmentDetailHeaderList_Adapter;

		private View m_activityListViewHeader;
        private ImageView m_activityCoverIV;
        private TextView m_activityTitleLbl;
        private TextView tvActivityMessageBanner;
        private CustomRadialProgressView assessmentProgressRadial;
        private CustomSegmentedControl actionSegmentedControl;
		private CustomSegmentedControl infoSegmentedControl;

		private SwipeRefreshLayout m_swipeRefreshAssessmentDetail;

		private ExamDetail_CoachOverlay examDetailCoachOverlay;

		/// <summary>
		/// These stay null until the first global layout pass records the action control's width
		/// and position. While any of them is null, ShowTutorial registers for a layout pass
		/// instead of placing the overlay.
		/// </summary>
		private int? m_actionSegmentedControlWidth;
		private float? m_actionSegmentedControlX;
		private float? m_actionSegmentedControlY;

		//instance variable
		bool m_submitInProgress;
		

		protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			// While the shared crash flag is set, nothing is inflated or loaded here, and OnResume
			// skips its work as well.
			if (AndroidStateActivity.Instance.IsCrashEncounter == false) {
				SetContentView (Resource.Layout.ActivityAssessmentDetailLayout);

                toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
                if (toolbar != null)
                {
                    SetSupportActionBar(toolbar);
                    SupportActionBar.Title = "";
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }

                m_assessmentDetailListView = FindViewById<ListView>(Resource.Id.assessmentdetail_listview);
				// Removing before adding leaves exactly one subscription, even if this code runs
				// more than once for the same view.
				m_assessmentDetailListView.ItemClick -= HandleAssetClicked;
				m_assessmentDetailListView.ItemClick += HandleAssetClicked;

				m_swipeRefreshAssessmentDetail = FindViewById<SwipeRefreshLayout>(Resource.Id.assessment_swiperefresh);
        		m_swipeRefreshAssessmentDetail.Refresh -= HandleSwipeToRefresh;
        		m_swipeRefreshAssessmentDetail.Refresh += HandleSwipeToRefresh;

				// add listview header layout
				m_activityListViewHeader = LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentDetailCellHeader, m_assessmentDetailListView, false);
				// These views are looked up on the inflated header rather than on the activity,
				// because the header is only added to the list further below.
				m_activityCoverIV = m_activityListViewHeader.FindViewById<ImageView>(Resource.Id.activity_cover_iv);
				m_activityTitleLbl = m_activityListViewHeader.FindViewById<TextView>(Resource.Id.activity_title_iv);
                tvActivityMessageBanner = m_activityListViewHeader.FindViewById<TextView>(Resource.Id.assessmentdetail_tvmessagebanner);
                assessmentProgressRadial = m_activityListViewHeader.FindViewById<CustomRadialProgressView>(Resource.Id.assessment_progress);
				actionSegmentedControl = m_activityListViewHeader.FindViewById<CustomSegmentedControl>(Resource.Id.action_customsegmentedcontrol);
				infoSegmentedControl = m_activityListViewHeader.FindViewById<CustomSegmentedControl>(Resource.Id.info_customsegmentedcontrol);
				m_assessmentDetailHeaderListView = m_activityListViewHeader.FindViewById<ListView>(Resource.Id.assessmentdetail_headerlistview);

                // Both segmented controls get the same palette. The control background and
                // BackColor share one color, the border and the pressed and disabled backgrounds
                // are transparent, and the selected segment gets a white background, with black
                // text in every state.
                actionSegmentedControl.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#EEEEEE"));
                actionSegmentedControl.TextColor = Android.Graphics.Color.Black;
				actionSegmentedControl.BackColor = AndroidUtility.ParseHexStringToColor("#EEEEEE");
				actionSegmentedControl.BorderColor = Android.Graphics.Color.Transparent;
                actionSegmentedControl.SelectedTextColor = Android.Graphics.Color.Black;
                actionSegmentedControl.SelectedBackColor = Android.Graphics.Color.White;
                actionSegmentedControl.PressedTextColor = Android.Graphics.Color.Black;
                actionSegmentedControl.PressedBackColor = Android.Graphics.Color.Transparent;
                actionSegmentedControl.DisableTextColor = Android.Graphics.Color.Black;
                actionSegmentedControl.DisableBackColor = Android.Graphics.Color.Transparent;

				// Uses the same palette as the action control, so the two controls match.
				infoSegmentedControl.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#EEEEEE"));
				infoSegmentedControl.TextColor = Android.Graphics.Color.Black;
				infoSegmentedControl.BackColor = AndroidUtility.ParseHexStringToColor("#EEEEEE");
				infoSegmentedControl.BorderColor = Android.Graphics.Color.Transparent;
				infoSegmentedControl.SelectedTextColor = Android.Graphics.Color.Black;
				infoSegmentedControl.SelectedBackColor = Android.Graphics.Color.White;
				infoSegmentedControl.PressedTextColor = Android.Graphics.Color.Black;
				infoSegmentedControl.PressedBackColor = Android.Graphics.Color.Transparent;
				infoSegmentedControl.DisableTextColor = Android.Graphics.Color.Black;
				infoSegmentedControl.DisableBackColor = Android.Graphics.Color.Transparent;

				m_activityTitleLbl.Text = ViewModel.CourseTitle;

                // The stored path is relative and is resolved to an absolute path first. An empty
                // path and a path whose file is missing both fall back to the bundled default
                // cover.
                if (!string.IsNullOrEmpty(ViewModel.ActivityCoverImageRelativeFilePath))
                {
                    var fileAbsolutePath = FileUtility.GetAbsoluteFilePath(ViewModel.ActivityCoverImageRelativeFilePath);
                    if (System.IO.File.Exists(fileAbsolutePath))
                    {
                        var bitmap = BitmapFactory.DecodeFile(fileAbsolutePath);
                        m_activityCoverIV.SetImageBitmap(bitmap);
                    }
                    else
                    {
                        m_activityCoverIV.SetImageResource(Resource.Drawable.defaultactivitycover);
                    }
                }
                else
                {
                    m_activityCoverIV.SetImageResource(Resource.Drawable.defaultactivitycover);
                }

				// The header is added before LoadAssessmentDetailScreen binds the adapter, so it
				// occupies position 0 of the list.
				m_assessmentDetailListView.AddHeaderView (m_activityListViewHeader);

                // load header information for the exam
                LoadAssessmentDetailScreen();
            }
        }

		/// <summary>
		/// Takes the learning activity that the calling screen left in the shared state and wraps
		/// it in a new view model. It throws when nothing was left, so this screen can only open
		/// after the caller has set that value.
		/// </summary>
		protected override void CreateViewModel()
		{
			base.CreateViewModel();
			if (AndroidStateActivity.Instance.UserLearningActivity != null) {
				m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
				ViewModel = new MelviTec.ViewModel.ActivityAssessmentDetailViewModel(m_userLearningActivity);

				// Clearing the value consumes it, so a later creation without the caller setting
				// it again would hit the exception below.
				AndroidStateActivity.Instance.UserLearningActivity = null;
			}
			else
			{
				throw new Exception("Need UserLearningActivity to create ActivityDetailViewModel");
			}
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (AndroidStateActivity.Instance.IsCrashEncounter == false) {
				// Only resumes after the first one reload, for example when the user returns from
				// the exam, because the data may have changed while the screen was hidden.
				if (m_isFirstLoad == false) {
					RefreshView ();
				}
				m_isFirstLoad = false;

				// Each subscription here has a matching removal in OnPause, which keeps exactly
				// one subscription per period in which the screen is in the foreground.
				SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;

				ViewModel.ActivityDetailUpdated += HandleViewModelDataUpdated;
				ViewModel.ExamDetailInfoUpdated += HandleExamDetailInfoUpdated;

				ActivityHelper.SubmitProgressStarted += HandleSubmitProgressStarted;
				ActivityHelper.SubmitProgressFinish += HandleSubmitProgressFinish;

				// Exam time is tracked only while the screen is resumed; OnPause stops it.
				ViewModel.StartExamTimeTracking ();

                // Any tutorial state other than NoTutorial triggers the coach overlay on every
                // resume.
                if (ViewModel.TutorialState != MelviTec.ViewModel.ActivityAssessmentDetailViewModel.TutorialDisplayState.NoTutorial)
                {
                    ShowTutorial();
                }
            }
        }

		protected override void OnPause() 
		{
			base.OnPause();

			SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;

			ViewModel.ActivityDetailUpdated -= HandleViewModelDataUpdated;
			ViewModel.ExamDetailInfoUpdated -= HandleExamDetailInfoUpdated;

			ActivityHelper.SubmitProgressStarted -= HandleSubmitProgressStarted;
			ActivityHelper.SubmitProgressFinish -= HandleSubmitProgressFinish;

			ViewModel.StopExamTimeTracking ();
		}

		/// <summary>
		/// Reloads the view model's data and then redraws everything from it. It is used on later
		/// resumes, after a scheduled sync and after a swipe refresh.
		/// </summary>
		private void RefreshView()
		{
            ViewModel.RefreshData();
            LoadAssessmentDetailScreen();
        }

        /// <summary>
        /// Redraws the banner, both lists, the progress radial and both segmented controls from the
        /// current view model. It is safe to call repeatedly, because adapters are reused and event
        /// handlers are detached before being attached again.
        /// </summary>
        private void LoadAssessmentDetailScreen()
        {
            // An empty message hides the banner as Gone, so it takes no space. Otherwise the
            // Successful style gets one background color and any other style gets the other.
            if (!string.IsNullOrEmpty(ViewModel.ActivityBannerMessageHtml))
            {
                tvActivityMessageBanner.Visibility = ViewStates.Visible;
                if (ViewModel.ActivityBannerStyle == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.BannerStyle.Successful)
                {
                    tvActivityMessageBanner.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#a6e6a6"));
                }
                else
                {
                    tvActivityMessageBanner.SetBackgroundColor(AndroidUtility.ParseHexStringToColor("#e6afaf"));
                }

                // The HTML is converted to spanned text, and the link movement method makes links
                // inside the message tappable.
                tvActivityMessageBanner.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.ActivityBannerMessageHtml, FromHtmlOptions.ModeCompact), TextView.BufferType.Normal);
                tvActivityMessageBanner.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;
                // The banner borrows the title label's typeface so that the two match.
                tvActivityMessageBanner.SetTypeface(m_activityTitleLbl.Typeface, TypefaceStyle.Normal);
                tvActivityMessageBanner.SetTextColor(Color.Black);
            }
            else
            {
                tvActivityMessageBanner.Visibility = ViewStates.Gone;
            }

            CreateOrUpdateExamInfoDisplay();

			// The progress is scaled by 100 and truncated by the cast, so 0.756 becomes 75.
			assessmentProgressRadial.CurrentProgress = ((int) (ViewModel.ActivityProgress * 100));
			// One set of layout parameters fills the parent, centres in it and keeps a 20 dp
			// margin on every side. It is shared by the centre background and the centre image.
			RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent);
			layoutParams.AddRule(LayoutRules.CenterInParent);
			layoutParams.SetMargins (AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20));
			Drawable backgroundDrawable = this.Resources.GetDrawable(Resource.Drawable.background_round, null);
			// SrcIn keeps the rounded drawable's shape and replaces its color with the one the
			// view model supplies.
			backgroundDrawable.SetColorFilter (AndroidUtility.ParseHexStringToColor(ViewModel.ActivityProgressCenterDisplayBackgroundColor), PorterDuff.Mode.SrcIn);
			assessmentProgressRadial.CenterIslandBackground.Background = backgroundDrawable;
			assessmentProgressRadial.CenterIslandBackground.LayoutParameters = layoutParams;
            assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;

            // Passed shows the checkmark and Failed shows the failed icon, with the text label
            // made Invisible so it keeps its space. Text hides the image and shows the view
            // model's text. Any other value leaves the centre as it was.
            if (ViewModel.ActivityProgressCenterDisplay == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.Passed)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Visible;
                assessmentProgressRadial.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);
                assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Invisible;
            }
            else if (ViewModel.ActivityProgressCenterDisplay == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.Failed)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Visible;
                assessmentProgressRadial.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_failed);
                assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Invisible;
            }
            else if (ViewModel.ActivityProgressCenterDisplay == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.Text)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Invisible;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Visible;
                assessmentProgressRadial.ProgressTextLabel.Text = ViewModel.ActivityProgressText;
            }

			// The loop indexes SegmentButtonList up to NumberOfSegments, so setting the count
			// first must give the control that many buttons.
			actionSegmentedControl.NumberOfSegments = ViewModel.AssessmentExamActionButtonSegmentList.Count;
			actionSegmentedControl.ViewCornerRadius = AndroidUtility.ConvertDpToPixels(this, 10);
			for(int i=0;i<actionSegmentedControl.NumberOfSegments;i++)
			{
				var segmentInfo = ViewModel.AssessmentExamActionButtonSegmentList[i];
				actionSegmentedControl.SegmentButtonList[i].SetPadding(0,0,0,0);
                actionSegmentedControl.SegmentButtonList[i].Enabled = segmentInfo.IsEnabled;

                // Each action's icon is scaled using 70 dp and 48 dp sizes and tinted with SrcIn:
                // grey when the segment is disabled, black when it is enabled.
                Drawable drawable = GetDrawableFromButtonAction(segmentInfo.ButtonAction);
                drawable = AndroidUtility.ScaleBitmapToScreenDensity(this.BaseContext, drawable, AndroidUtility.ConvertDpToPixels(this, 70), AndroidUtility.ConvertDpToPixels(this, 48));
				if (segmentInfo.IsEnabled == false) {
					drawable.SetColorFilter (AndroidUtility.ParseHexStringToColor ("#888888"),PorterDuff.Mode.SrcIn);	
				} else {
					drawable.SetColorFilter (AndroidUtility.ParseHexStringToColor ("#000000"),PorterDuff.Mode.SrcIn);
				}
				actionSegmentedControl.SegmentButtonList[i].SetButtonDrawable(drawable);

			}
			actionSegmentedControl.Invalidate();

			// Detaching first keeps exactly one handler across repeated loads.
			actionSegmentedControl.CheckedChange -= ActionSegmentedControl_CheckedChange;
			actionSegmentedControl.CheckedChange += ActionSegmentedControl_CheckedChange;

			infoSegmentedControl.NumberOfSegments = ViewModel.AssessmentExamInfoTypeButtonSegmentList.Count;
			infoSegmentedControl.ViewCornerRadius = AndroidUtility.ConvertDpToPixels(this, 10);
			for(int i=0;i<infoSegmentedControl.NumberOfSegments;i++)
			{
				var segmentInfo = ViewModel.AssessmentExamInfoTypeButtonSegmentList[i];
				infoSegmentedControl.SegmentButtonList[i].Text = segmentInfo.ButtonTitle;
			}
			// A negative index means no info type was chosen yet. For example, -1 becomes 0, and
			// the value is written back so later loads and the adapters agree on it.
			if (ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex < 0) {
				ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex = 0;
			}
			// On the first load the change handler is only attached after this line, so the
			// initial selection does not run it.
			infoSegmentedControl.SegmentButtonList [ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex].Checked = true;
			infoSegmentedControl.Invalidate();

			infoSegmentedControl.CheckedChange -= InfoSegmentedControl_CheckedChange;
			infoSegmentedControl.CheckedChange += InfoSegmentedControl_CheckedChange;
        }

		/// <summary>
		/// With the default false, both adapters are created or refreshed. With true, which comes
		/// from the exam-info event, the main list is only touched on phone idiom, while the header
		/// list is always refreshed.
		/// </summary>
		private void CreateOrUpdateExamInfoDisplay(bool aOnlyUpdateInfoListView = false)
        {
            if (!aOnlyUpdateInfoListView || Utility.GetUserInterfaceIdiomIsPhone())
            {
                // The first call creates the adapter and binds it; later calls notify it so that
                // it re-reads the view model.
                if (m_assessmentDetailList_Adapter == null)
                {
                    m_assessmentDetailList_Adapter = new AssessmentDetailActivityListAdapter(this);
                    m_assessmentDetailListView.Adapter = m_assessmentDetailList_Adapter;
                }
                else
                {
                    m_assessmentDetailList_Adapter.NotifyDataSetChanged();
                }
            }

			// FindViewById returns null when the header layout lacks this list, so the header
			// adapter is then skipped.
			if (m_assessmentDetailHeaderListView != null) {
				if (m_assessmentDetailHeaderList_Adapter == null) {
					m_assessmentDetailHeaderList_Adapter = new AssessmentDetailHeaderAdapter (this);
					m_assessmentDetailHeaderListView.Adapter = m_assessmentDetailHeaderList_Adapter;
				} else {
					m_assessmentDetailHeaderList_Adapter.NotifyDataSetChanged ();
				}
			}
        }

		/// <summary>
		/// A general update from the view model redraws the whole screen.
		/// </summary>
		private void HandleViewModelDataUpdated(object sender, EventArgs e)
        {
            LoadAssessmentDetailScreen();
        }

		/// <summary>
		/// An exam-info update only refreshes the lists, not the banner, the progress radial or the
		/// segmented controls.
		/// </summary>
		private void HandleExamDetailInfoUpdated(object sender, EventArgs e)
        {
			CreateOrUpdateExamInfoDisplay(true);
        }

		/// <summary>
		/// The work runs through the main-thread helper because it touches views. It is ignored
		/// before the first resume. If the activity's record can no longer be looked up after the
		/// sync, an alert says that progress was reset and OK returns to the course catalog;
		/// otherwise the screen is refreshed. In both cases the swipe spinner is stopped.
		/// </summary>
		private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
		{
			Utility.InvokeOnMainThread (() => {
				if (m_isFirstLoad == false) {
					if (BusinessModel.UserLearningActivity.GetUserLearningActivityByUserLearningActivityID (ViewModel.CurrentUserLearningActivity.UserLearningActivityID) != null) {
						RefreshView ();
					} else {
						DialogUtility.ShowAlertDialog (LanguageManager.LocalizedWord.ProgressReset, LanguageManager.LocalizedInstruction.ProgressHasBeenReset, LanguageManager.LocalizedButton.OK, () => {
							NavigationUtility.NavigateToActivityCourseCatalogScreen(ViewModel.CurrentUser, true);
						});
					}
					m_swipeRefreshAssessmentDetail.Refreshing = false;
				}
			});
		}

		/// <summary>
		/// Raised around a submission by ActivityHelper.
		/// </summary>
		private void HandleSubmitProgressStarted(object sender, EventArgs e)
		{
			m_submitInProgress = true;
		}

		private void HandleSubmitProgressFinish(object sender, EventArgs e)
		{
			m_submitInProgress = false;
            // Once a submission ends, the tutorial is shown again so that it reflects the view
            // model's current tutorial state.
            ShowTutorial();
		}

		/// <summary>
		/// Waits for a scheduled sync for the current user, passing true, and then reloads the
		/// screen.
		/// </summary>
		private async void HandleSwipeToRefresh(object sender, EventArgs e)
        {
			await SyncManager.PerformScheduledDataSync (ViewModel.CurrentUser, true);
			RefreshView ();
        }

		private void ActionSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			// Unchecking the chosen segment first lets a tap on the same segment raise a change
			// again; the handler is detached meanwhile so the uncheck does not dispatch the action twice.
			if (AppDelegateBase.CurrentActivity == this) {
				// Maps the checked radio button id back to its view and takes that view's position
				// in the control; for example, the third segment gives 2. The handler runs only
				// while this activity is the current one.
				int checkedIndex = actionSegmentedControl.IndexOfChild(FindViewById(actionSegmentedControl.CheckedRadioButtonId));
				//This is to handle the scenario where the user can resync the Exam by clicking on the last segment control button, and press back and come back in, then clicking on the same segment control button.
				//In this case, the app will trigger the checkchange event even through the checkedIndex does not change.
				actionSegmentedControl.CheckedChange -= ActionSegmentedControl_CheckedChange;
				actionSegmentedControl.SegmentButtonList[checkedIndex].Checked = false;
				actionSegmentedControl.CheckedChange += ActionSegmentedControl_CheckedChange;
				// The index is then handed to the view model, which decides what that segment
				// does.
				ViewModel.HandleDetailActionSegment(checkedIndex);
			}
		}

		private void InfoSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
		{
			ViewModel.ActivityDetailTableViewSectionList.IndexOf (MelviTec.ViewModel.ActivityAssessmentDetailViewModel.ActivityDetailTableViewSection.ActivityInfo);

			// Stores the chosen info type's index in the view model and binds a fresh adapter, so
			// the main list is rebuilt for that type.
			ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex = infoSegmentedControl.IndexOfChild(FindViewById(infoSegmentedControl.CheckedRadioButtonId));
			m_assessmentDetailList_Adapter = new AssessmentDetailActivityListAdapter(this);
			m_assessmentDetailListView.Adapter = m_assessmentDetailList_Adapter;
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			// The delete entry shows its icon in the toolbar when there is room.
			// OnOptionsItemSelected recognises it by the same id, so the two must stay equal.
			menu.Add (0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete).SetIcon(Resource.Drawable.icon_delete).SetShowAsAction(ShowAsAction.IfRoom);

			m_menu = menu;

			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The up arrow enabled in OnCreate behaves exactly like the back button.
			if (item.ItemId == Android.Resource.Id.Home) { //The option menu id for Back navigation
				this.OnBackPressed ();

				return true;
			}
			else if (item.ItemId == m_deleteMenuId)
			{
				// Deletion is not done here; the view model first asks the user to confirm.
				this.ViewModel.DeleteLocalAssetsConfirmation();

				return true;
			}

			return base.OnOptionsItemSelected (item);
		}

		/// <summary>
		/// Maps each exam action to its button image. An action without a case here throws, so a
		/// new action fails when the screen loads rather than showing a blank segment.
		/// </summary>
		private Drawable GetDrawableFromButtonAction(MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction action)
		{
			Drawable drawable = null;

			switch(action)
			{
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Start:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_start, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Continue:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_continue, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Review:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_review, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Report:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_report, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Reset:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_reset, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Submit:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_submit, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Evaluation:
					drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_evaluation, null);
					break;
				case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.RequestCredit:
                    drawable = this.Resources.GetDrawable(Resource.Drawable.button_image_requestcredit, null);
                    break;
				default:
					throw new Exception("Unrecognized exam action type");
			}

			return drawable;
		}

		/// <summary>
		/// The tap is forwarded only while this activity is current. Because of the header row, a
		/// tap on the first adapter row at position 1 reaches the view model as 0.
		/// </summary>
		private void HandleAssetClicked(object sender, AdapterView.ItemClickEventArgs e)
		{
			if (AppDelegateBase.CurrentActivity == this) {
				//The first index will be activity listview header
				ViewModel.HandleDetailInfoTypeRowSelection (e.Position - 1);
			}
		}

		/// <summary>
		/// Records the action control's width and its X and Y relative to its parent, then removes
		/// itself so it runs once per registration, and retries ShowTutorial now that the values
		/// exist.
		/// </summary>
		public void OnGlobalLayout()
		{
			int[] location = new int[5];
			int[] location2 = new int[5];

			actionSegmentedControl.GetLocationOnScreen(location);
			actionSegmentedControl.GetLocationInWindow(location2);
			m_actionSegmentedControlWidth = actionSegmentedControl.Width;
			m_actionSegmentedControlX = actionSegmentedControl.GetX();
			m_actionSegmentedControlY = actionSegmentedControl.GetY();

			actionSegmentedControl.ViewTreeObserver.RemoveOnGlobalLayoutListener(this);

            ShowTutorial();
		}

        /// <summary>
        /// Without measured values, this registers for a layout pass and returns; OnGlobalLayout
        /// then calls back here. The overlay is created once and reused. A target segment's centre
        /// is (index + 0.5) × (width ÷ segment count) plus the control's X. For example, a width of
        /// 600 with 4 segments gives cells of 150, so a Report segment at index 2 lands at 375 plus
        /// X.
        /// </summary>
        private void ShowTutorial()
        {
            if (!m_actionSegmentedControlWidth.HasValue || !m_actionSegmentedControlX.HasValue || !m_actionSegmentedControlY.HasValue)
            {
                actionSegmentedControl.ViewTreeObserver.AddOnGlobalLayoutListener(this);
                return;
            }

            var actionSegmentedControlWidth = m_actionSegmentedControlWidth.Value;
            var actionSegmentedControlY = m_actionSegmentedControlY.Value;
            var actionSegmentedControlX = m_actionSegmentedControlX.Value;
            Utility.InvokeOnMainThread(() =>
            {
                if (examDetailCoachOverlay == null)
                {
                    examDetailCoachOverlay = new ExamDetail_CoachOverlay(this, this);
                }

                var actionSegmentCellCount = ViewModel.AssessmentExamActionButtonSegmentList.Count();
                var actionSegmentCellWidth = ((float)actionSegmentedControlWidth) / ((float)actionSegmentCellCount);
                var x = 0f;

                // Report and Submit point at their segment's centre, DeleteLocalAssets needs no
                // position, NoTutorial dismisses whatever is showing, and any other state throws.
                switch (ViewModel.TutorialState)
                {
                    case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamReportTutorial:
                        x = ((ViewModel.AssessmentExamActionButtonSegmentList.FindIndex(xx => xx.ButtonAction == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Report)) + 0.5f) * actionSegmentCellWidth;
                        examDetailCoachOverlay.DisplayExamReportTutorial(x + actionSegmentedControlX, actionSegmentedControlY);
                        break;
                    case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamSubmissionTutorial:
                        x = ((ViewModel.AssessmentExamActionButtonSegmentList.FindIndex(xx => xx.ButtonAction == MelviTec.ViewModel.ActivityAssessmentDetailViewModel.AssessmentExamAction.Submit)) + 0.5f) * actionSegmentCellWidth;
                        examDetailCoachOverlay.DisplayExamSubmissionTutorial(x + actionSegmentedControlX, actionSegmentedControlY);
                        break;
                    case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.TutorialDisplayState.DeleteLocalAssetsTutorial:
                        examDetailCoachOverlay.DisplayDeleteAssetOverlay();
                        break;
                    case MelviTec.ViewModel.ActivityAssessmentDetailViewModel.TutorialDisplayState.NoTutorial:
                        examDetailCoachOverlay.DismissCurrentTutorial();
                        break;
                    default:
                        throw new Exception("Unrecognized tutorial state");
                }
            });
        }
	}
}
