/*
 * Shows the detail screen for one assessment learning activity. The screen is a list whose header
 * holds a cover image, a title, a radial progress view, an action segmented control and an info
 * segmented control. CreateViewModel takes the activity out of the shared AndroidStateActivity
 * state. OnCreate builds the header and calls LoadAssessmentDetailScreen, which runs again on
 * later resumes, pull-to-refresh, completed syncs and ViewModel update events. Taps on rows and
 * action segments are passed to the ViewModel only while this activity is the current one. After
 * the first layout pass, a coach overlay is shown for the ViewModel's TutorialState.
 */
using System;
using System.IO;
using System.Linq;

namespace MelviTec.DroidCore
{
    using Android;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Graphics;
    using Android.Graphics.Drawables;
    using Android.Widget;
    using Android.Views;
    using Android.Support;
    using Android.Support.V4;
    using Android.Support.V7;
    using Android.Support.V7.Widget;
    using Android.Support.V4.Widget;
    using MelviTec.BusinessModel;
    using MelviTec.ViewModel;

    /// <summary>
    /// Keyboard-hidden and screen-size changes are declared as handled by the activity, so Android
    /// does not recreate it for them and the consumed UserLearningActivity is not needed a second
    /// time.
    /// </summary>
    [Activity(Label = "ActivityAssessmentDetailView", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.KeyboardHidden | global::Android.Content.PM.ConfigChanges.ScreenSize, Theme = "@style/OasisTheme.Activity")]
    public class ActivityAssessmentDetailView : OasisAppCompatActivityBase, ViewTreeObserver.IOnGlobalLayoutListener
    {

        private Android.Support.V7.Widget.Toolbar toolbar;
        /// <summary>
        /// Item id used both when adding the delete item in OnCreateOptionsMenu and when matching
        /// it in OnOptionsItemSelected; the two must stay the same value.
        /// </summary>
        private const int m_deleteMenuId = 0x0108003C;
        /// <summary>
        /// True until the first OnResume, so that resume skips a refresh that OnCreate has just
        /// done.
        /// </summary>
        private bool m_isFirstLoad = true;
        private IMenu m_menu;
        private ListView m_assessmentDetailListView;
        /// <summary>
        /// Created once on the first load and then only notified, except that an info segment
        /// change replaces it with a new instance.
        /// </summary>
        private AssessmentDetailActivityListAdapter m_assessmentDetailList_Adapter;
        private ListView m_assessmentDetailHeaderListView;
        private AssessmentDetailHeaderAdapter m_assessmentDetailHeaderList_Adapter;
        private ImageView m_activityCoverIV;
        private TextView m_activityTitleLbl;
        private CustomRadialProgressView assessmentProgressRadial;
        private CustomSegmentedControl actionSegmentedControl;
        private CustomSegmentedControl infoSegmentedControl;
        private SwipeRefreshLayout m_swipeRefreshAssessmentDetail;

        // Exam Tutorial
        private ExamDetail_CoachOverlay examDetailCoachOverlay;

        #region - Properties

        /// <summary>
        /// Built in CreateViewModel, and must be non-null before OnCreate reads it to fill the
        /// header.
        /// </summary>
        public ActivityAssessmentDetailViewModel ViewModel { get; private set; }
        /// <summary>
        /// Keeps the activity taken from the shared state, because CreateViewModel clears the
        /// shared slot after reading it.
        /// </summary>
        public UserLearningActivity m_userLearningActivity { get; private set; }

        #endregion

        #region - Lifecycle Methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // On a crash state the layout is never inflated and every view field stays null;
            // OnResume checks the same flag so it does not touch them.
            if (AndroidStateActivity.Instance.IsCrashEncounter)
                return;
            
            SetContentView(Resource.Layout.ActivityAssessmentDetailLayout);
            toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            if (toolbar != null)
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.Title = "";
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            m_assessmentDetailListView = FindViewById<ListView>(Resource.Id.assessmentdetail_listview);
            // Removing the handler before adding it keeps exactly one subscription, even if this
            // code runs again on the same view.
            m_assessmentDetailListView.ItemClick -= HandleAssetClicked;
            m_assessmentDetailListView.ItemClick += HandleAssetClicked;

            m_swipeRefreshAssessmentDetail = FindViewById<SwipeRefreshLayout>(Resource.Id.assessment_swiperefresh);
            m_swipeRefreshAssessmentDetail.Refresh -= HandleSwipeToRefresh;
            m_swipeRefreshAssessmentDetail.Refresh += HandleSwipeToRefresh;

            // Inflated with the list as parent so it gets the right layout params, but not
            // attached, because AddHeaderView attaches it below.
            var headerView = LayoutInflater.Inflate(Resource.Layout.ActivityAssessmentDetailCellHeader, m_assessmentDetailListView, false);
            m_activityCoverIV = headerView.FindViewById<ImageView>(Resource.Id.activity_cover_iv);
            m_activityTitleLbl = headerView.FindViewById<TextView>(Resource.Id.activity_title_iv);
            assessmentProgressRadial = headerView.FindViewById<CustomRadialProgressView>(Resource.Id.assessment_progress);

            actionSegmentedControl = headerView.FindViewById<CustomSegmentedControl>(Resource.Id.action_customsegmentedcontrol);
            infoSegmentedControl = headerView.FindViewById<CustomSegmentedControl>(Resource.Id.info_customsegmentedcontrol);

            m_assessmentDetailHeaderListView = headerView.FindViewById<ListView>(Resource.Id.assessmentdetail_headerlistview);

            m_activityTitleLbl.Text = ViewModel.CourseTitle;

            // Banner Setup and Appearance
            if (string.IsNullOrEmpty(ViewModel.ActivityCoverImageRelativeFilePath) == false)
            {
                string fileName = FileUtility.GetAbsoluteFilePath(ViewModel.ActivityCoverImageRelativeFilePath);
                if (File.Exists(fileName))
                {
                    Bitmap bitmap = BitmapFactory.DecodeFile(fileName);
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

            // The header is added before LoadAssessmentDetailScreen assigns the adapter. Because
            // of the header, every list position is shifted by one, which HandleAssetClicked
            // corrects.
            m_assessmentDetailListView.AddHeaderView(headerView);

            LoadAssessmentDetailScreen();

            // OnGlobalLayout needs the action control's measured width and position, so the
            // tutorial waits for layout instead of being placed here.
            var vto = actionSegmentedControl.ViewTreeObserver;
            vto.AddOnGlobalLayoutListener(this);
        }

        /// <summary>
        /// Moves the selected activity from the shared AndroidStateActivity slot into the ViewModel
        /// and then sets the slot to null, so each stored activity is used once. If the slot is
        /// empty it throws, since the screen cannot be built without it.
        /// </summary>
        protected override void CreateViewModel()
        {
            base.CreateViewModel();
            if (AndroidStateActivity.Instance.UserLearningActivity != null)
            {
                m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
                ViewModel = new ActivityAssessmentDetailViewModel(m_userLearningActivity);
                // Every ActivityDetailUpdated raised by the ViewModel reloads the whole screen
                // through ViewModel_ActivityDetailUpdated.
                ViewModel.ActivityDetailUpdated += ViewModel_ActivityDetailUpdated;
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
            if (AndroidStateActivity.Instance.IsCrashEncounter)
                return;
            
            // The first resume comes right after OnCreate has loaded the screen, so only later
            // resumes, such as returning from another screen, refresh the data.
            if (!m_isFirstLoad)
            {
                RefreshView();
            }
            m_isFirstLoad = false;
            // The subscription is added in OnResume and removed in OnPause, so sync results only
            // reach this screen while it is in the foreground, and each pair stays balanced.
            SyncManager.ScheduledDataSyncCompleted += HandleScheduledDataSyncCompleted;
        }

        protected override void OnPause()
        {
            base.OnPause();
            SyncManager.ScheduledDataSyncCompleted -= HandleScheduledDataSyncCompleted;
        }

        #endregion

        #region - Private Methods

        /// <summary>
        /// Reloads the ViewModel data first and then redraws, so the adapters and header read the
        /// new values.
        /// </summary>
        private void RefreshView()
        {
            ViewModel.RefreshData();
            LoadAssessmentDetailScreen();
        }

        /// <summary>
        /// Sync events can arrive off the UI thread, so all work is moved to the main thread. The
        /// activity is looked up again by id: if it still exists the screen refreshes; if it is
        /// gone, the user is told their progress was reset and is sent to the course catalog. In
        /// both cases the pull-to-refresh spinner is stopped here.
        /// </summary>
        private void HandleScheduledDataSyncCompleted(object sender, EventArgs e)
        {
            Utility.InvokeOnMainThread(() =>
            {
                if (!m_isFirstLoad)
                {
                    var userLearningActivity = MelviTec.BusinessModel.UserLearningActivity.GetUserLearningActivityByUserLearningActivityID(ViewModel.CurrentUserLearningActivity.UserLearningActivityID);
                    if (userLearningActivity != null)
                    {
                        RefreshView();
                    }
                    else
                    {
                        DialogUtility.ShowAlertDialog(
                            LanguageManager.LocalizedWord.ProgressReset,
                            LanguageManager.LocalizedInstruction.ProgressHasBeenReset,
                            LanguageManager.LocalizedButton.OK,
                            () =>
                        {
                            NavigationUtility.NavigateToActivityCourseCatalogScreen(this.ViewModel.CurrentUser, true);
                        });
                    }
                    m_swipeRefreshAssessmentDetail.Refreshing = false;
                }
            });
        }

        /// <summary>
        /// Waits for a forced sync and then refreshes. The spinner is not cleared in this method;
        /// HandleScheduledDataSyncCompleted clears it.
        /// </summary>
        private async void HandleSwipeToRefresh(object sender, EventArgs e)
        {
            await SyncManager.PerformScheduledDataSync(ViewModel.CurrentUser, true);

            // Completely refresh information
            RefreshView();
        }

        /// <summary>
        /// Used for the first draw and for every refresh. Adapters are created on the first call
        /// and only notified after that. The method then sets the progress ring, the center
        /// display, both segmented controls and their handlers from the current ViewModel state.
        /// </summary>
        private void LoadAssessmentDetailScreen()
        {
            // A&P List
            if (m_assessmentDetailList_Adapter == null)
            {
                m_assessmentDetailList_Adapter = new AssessmentDetailActivityListAdapter(this);
                m_assessmentDetailListView.Adapter = m_assessmentDetailList_Adapter;
            }
            else
            {
                m_assessmentDetailList_Adapter.NotifyDataSetChanged();
            }

            if (m_assessmentDetailHeaderListView != null)
            {
                // Content List
                if (m_assessmentDetailHeaderList_Adapter == null)
                {
                    m_assessmentDetailHeaderList_Adapter = new AssessmentDetailHeaderAdapter(this);
                    m_assessmentDetailHeaderListView.Adapter = m_assessmentDetailHeaderList_Adapter;
                }
                else
                {
                    m_assessmentDetailHeaderList_Adapter.NotifyDataSetChanged();
                }
            }

            // ActivityProgress is a fraction scaled to a whole percent and truncated; for example
            // 0.756 gives 75.6 and then 75.
            assessmentProgressRadial.CurrentProgress = (int)(ViewModel.ActivityProgress * 100.0F);

            // One params object, filling the parent with a 20 dp margin on each side, is shared by
            // the center background and the center image so both sit in the same place.
            RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.AddRule(LayoutRules.CenterInParent);
            layoutParams.SetMargins(AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20), AndroidUtility.ConvertDpToPixels(this, 20));

            Drawable roundBackground = Resources.GetDrawable(Resource.Drawable.background_round, null);
            // The round background is tinted with the ViewModel's hex color using SrcIn, which
            // keeps the drawable's shape and replaces its color.
            roundBackground.SetColorFilter(AndroidUtility.ParseHexStringToColor(ViewModel.ActivityProgressCenterDisplayBackgroundColor), PorterDuff.Mode.SrcIn);

            assessmentProgressRadial.CenterIslandBackground.Background = roundBackground;
            assessmentProgressRadial.CenterIslandBackground.LayoutParameters = layoutParams;
            assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;

            // A check mark, a failure icon or the percent text is shown in the center. If the
            // display type matches none of these three, the visibilities from the previous load
            // stay as they were.
            if (ViewModel.ActivityProgressCenterDisplay == ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.ActivityCompletedSuccessCheckMark)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Visible;
                assessmentProgressRadial.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_checkmark);
                assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Invisible;
            }
            else if (ViewModel.ActivityProgressCenterDisplay == ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.ActivityFailedOutsideResubmitDateRange)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Visible;
                assessmentProgressRadial.CenterIslandImageView.SetImageResource(Resource.Drawable.icon_failed);
                assessmentProgressRadial.CenterIslandImageView.LayoutParameters = layoutParams;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Invisible;
            }
            else if (ViewModel.ActivityProgressCenterDisplay == ActivityAssessmentDetailViewModel.ActivityProgressDisplayType.ActivityPercentProgress)
            {
                assessmentProgressRadial.CenterIslandImageView.Visibility = ViewStates.Invisible;
                assessmentProgressRadial.ProgressTextLabel.Visibility = ViewStates.Visible;
                assessmentProgressRadial.ProgressTextLabel.Text = ViewModel.ActivityProgressText;
            }

            // segmentedControl
            ///  - action
            actionSegmentedControl.NumberOfSegments = ViewModel.AssessmentExamActionButtonSegmentList.Count;

            for (int i = 0; i < actionSegmentedControl.NumberOfSegments; ++i)
            {
                var assessmentExamActionButtonSegment = ViewModel.AssessmentExamActionButtonSegmentList[i];              
                actionSegmentedControl.SegmentButtonList[i].SetPadding(0, 0, 0, 0);
                actionSegmentedControl.SegmentButtonList[i].Enabled = assessmentExamActionButtonSegment.IsEnabled;
                Drawable drawable = GetDrawableFromButtonAction(assessmentExamActionButtonSegment.ButtonAction);
                // Each action icon is scaled to a 70 by 48 dp box, so every segment has the same
                // size whatever the source image size.
                drawable = AndroidUtility.ScaleBitmapToScreenDensity(BaseContext, drawable, AndroidUtility.ConvertDpToPixels(this, 70), AndroidUtility.ConvertDpToPixels(this, 48));
                // Disabled segments get one tint color and enabled ones get another, so the state
                // can be seen as well as enforced through Enabled.
                if (assessmentExamActionButtonSegment.IsEnabled == false)
                {
                    drawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#CACACA"), PorterDuff.Mode.SrcIn);
                }
                else
                {
                    drawable.SetColorFilter(AndroidUtility.ParseHexStringToColor("#0088FF"), PorterDuff.Mode.SrcIn);
                }
                actionSegmentedControl.SegmentButtonList[i].SetButtonDrawable(drawable);
            }
            actionSegmentedControl.Invalidate();

            // LoadAssessmentDetailScreen runs many times, so the handler is removed before it is
            // added to avoid firing it more than once per change.
            actionSegmentedControl.CheckedChange -= ActionSegmentedControl_CheckedChange; 
            actionSegmentedControl.CheckedChange += ActionSegmentedControl_CheckedChange;

            ///  - info
            infoSegmentedControl.NumberOfSegments = ViewModel.AssessmentExamInfoTypeButtonSegmentList.Count;

            for (int i = 0; i < infoSegmentedControl.NumberOfSegments; ++i)
            {
                var assessmentExamActionInfoTypeButtonSegment = ViewModel.AssessmentExamInfoTypeButtonSegmentList[i];
                infoSegmentedControl.SegmentButtonList[i].Text = assessmentExamActionInfoTypeButtonSegment.ButtonTitle;
            }

            // The stored selection index is checked again on every load; it must be less than the
            // number of info segments.
            infoSegmentedControl.SegmentButtonList[ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex].Checked = true;
            infoSegmentedControl.Invalidate();

            infoSegmentedControl.CheckedChange -= InfoSegmentedControl_CheckedChange;
            infoSegmentedControl.CheckedChange += InfoSegmentedControl_CheckedChange;
         }

        /// <summary>
        /// Makes the action control act like a row of push buttons. The checked segment's index is
        /// read, for example 2 for the third segment. The segment is then unchecked with the
        /// handler detached, so unchecking does not call the handler again and no segment stays
        /// selected. After that, the index is passed to the ViewModel.
        /// </summary>
        private void ActionSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
			// only respond to user selected events from the control
			if (this == AppDelegateBase.CurrentActivity)
			{
				int checkedId = actionSegmentedControl.IndexOfChild(FindViewById(actionSegmentedControl.CheckedRadioButtonId));
				actionSegmentedControl.CheckedChange -= ActionSegmentedControl_CheckedChange;
				actionSegmentedControl.SegmentButtonList[checkedId].Checked = false;
				actionSegmentedControl.CheckedChange += ActionSegmentedControl_CheckedChange;
				ViewModel.HandleDetailActionSegment(checkedId);
			}
		}

        private void InfoSegmentedControl_CheckedChange(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            // A&P Section: assuming we're on show Progress section states:
            int indexOfASupProgressSection = ViewModel.ActivityDetailTableViewSectionList.IndexOf(ActivityAssessmentDetailViewModel.ActivityDetailTableViewSection.ActivityAssessmentProgressDetail); 

            // The selected info segment is saved in the ViewModel, so later loads recheck the same
            // segment and the list shows that type of content.
            ViewModel.AssessmentExamInfoTypeButtonSegmentSelectedIndex = infoSegmentedControl.IndexOfChild(FindViewById(infoSegmentedControl.CheckedRadioButtonId));

            // A new adapter is assigned instead of calling NotifyDataSetChanged, which rebuilds
            // the list for the newly chosen info type.
            m_assessmentDetailList_Adapter = new AssessmentDetailActivityListAdapter(this);
            m_assessmentDetailListView.Adapter = m_assessmentDetailList_Adapter;
        }

        #endregion

        #region - Navigation Bar Options and Actions

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // A single delete item with a localized title is always shown in the toolbar; the menu
            // is kept in m_menu.
            menu.Add(0, m_deleteMenuId, 0, LanguageManager.LocalizedWord.Delete)
                .SetIcon(Resource.Drawable.icon_delete)
                .SetShowAsAction(ShowAsAction.Always);
            m_menu = menu;
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar up arrow, turned on in OnCreate, behaves like the back button.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }
            if (item.ItemId == m_deleteMenuId)
            {
                // The confirmation and the deletion itself are left to the ViewModel; this screen
                // only starts them.
                ViewModel.DeleteLocalAssetsConfirmation();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        #endregion

        #region - Button Image Helpers

        /// <summary>
        /// Maps each exam action to its button image. Any action value without a case throws, so a
        /// new AssessmentExamAction needs a matching case here before it can appear in the action
        /// list.
        /// </summary>
        private Drawable GetDrawableFromButtonAction(ActivityAssessmentDetailViewModel.AssessmentExamAction action)
        {
            Drawable drawable = null;

            switch (action)
            {
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Start:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_start, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Continue:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_continue, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Review:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_review, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Report:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_report, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Reset:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_reset, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Submit:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_submit, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.Evaluation:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_evaluation, null);
                    break;
                case ActivityAssessmentDetailViewModel.AssessmentExamAction.RequestCredit:
                    drawable = Resources.GetDrawable(Resource.Drawable.button_image_requestcredit, null);
                    break;
                default:
                    throw new Exception("Unrecognized exam action type");
            }

            return drawable;
        }

        #endregion

        #region - List Row Selection Handling

        /// <summary>
        /// List positions include the header view at position 0, so a tap on the first data row
        /// arrives as position 1 and is passed on as index 0.
        /// </summary>
        private void HandleAssetClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
			// As with the action control, taps are ignored unless this activity is the current
			// one.
			if (this == AppDelegateBase.CurrentActivity)
			{
				ViewModel.HandleDetailInfoTypeRowSelection(e.Position - 1); // Account for header
			}
        }

        #endregion

        #region - ActivityDetail Updated Callback Trigger Show A&P / Content evaluation

        /// <summary>
        /// Raised by the ViewModel after it changes what should be shown, for example after a row
        /// selection or an action has been handled.
        /// </summary>
        private void ViewModel_ActivityDetailUpdated(object sender, EventArgs e)
        {
            LoadAssessmentDetailScreen();
        }

		#endregion

		#region - Tutorial

        /// <summary>
        /// Called on every global layout pass of the view tree. Once the overlay has been created,
        /// ShowTutorial does nothing, so only the first pass shows a tutorial. The control's width
        /// and its X and Y within its parent are passed on.
        /// </summary>
        public void OnGlobalLayout()
        {
            int[] location = new int[5];
            int[] location2 = new int[5];
            actionSegmentedControl.GetLocationOnScreen(location);
            actionSegmentedControl.GetLocationInWindow(location2);

            ShowTutorial(actionSegmentedControl.Width, actionSegmentedControl.GetY(), actionSegmentedControl.GetX());
        }

        /// <summary>
        /// Creates the coach overlay once and points it at the matching action segment. Segments
        /// are treated as equal in width. With a width of 300 and 3 segments, each is 100 wide; if
        /// Report is at index 1, its center is (1 + 0.5) × 100 = 150, and the control's X is added
        /// to that. The delete tutorial needs no position, NotNeeded dismisses any current
        /// tutorial, and an unknown state throws.
        /// </summary>
        private void ShowTutorial(int actionSegmentedControlWidth, float actionSegmentedControlY, float actionSegmentedControlX)
        {
            Utility.InvokeOnMainThread(() =>
            {
                if(examDetailCoachOverlay == null)
                {
                    examDetailCoachOverlay = new ExamDetail_CoachOverlay(this, this);

                    int actionControlIndex = -1;
                    int actionSegments = ViewModel.AssessmentExamActionButtonSegmentList.Count();
                    // The count is cast to float so the width is divided as a real number, not
                    // rounded down as in integer division.
                    float eachActionSegmentWidth = actionSegmentedControlWidth / (float) actionSegments;
                    float xPositionOffset = 0;

                    switch(ViewModel.TutorialState)
                    {
                        case ActivityAssessmentDetailViewModel.TutorialDisplayState.TutorialForReviewing:
                            actionControlIndex = ViewModel.AssessmentExamActionButtonSegmentList.FindIndex(x => x.ButtonAction == ActivityAssessmentDetailViewModel.AssessmentExamAction.Report);
                            xPositionOffset = ((float)actionControlIndex + 0.5f) * eachActionSegmentWidth;
                            examDetailCoachOverlay.DisplayExamReportTutorial( xPositionOffset + actionSegmentedControlX, actionSegmentedControlY);
                            break;   
                        case ActivityAssessmentDetailViewModel.TutorialDisplayState.TutorialForSubmit:
                            actionControlIndex = ViewModel.AssessmentExamActionButtonSegmentList.FindIndex(x => x.ButtonAction == ActivityAssessmentDetailViewModel.AssessmentExamAction.Submit);
                            xPositionOffset = ((float)actionControlIndex + 0.5f) * eachActionSegmentWidth;
                            examDetailCoachOverlay.DisplayExamSubmissionTutorial( xPositionOffset + actionSegmentedControlX, actionSegmentedControlY);
                            break;   
                        case ActivityAssessmentDetailViewModel.TutorialDisplayState.TutorialForDelete:
                            examDetailCoachOverlay.DisplayDeleteAssetOverlay();
                            break;   
                        case ActivityAssessmentDetailViewModel.TutorialDisplayState.NotNeeded:
                            examDetailCoachOverlay.DismissCurrentTutorial();
                            break;
                        default:
                            throw new Exception("Unrecognized tutorial state");
                    }
                }
            });
        }

        #endregion
    }
}
