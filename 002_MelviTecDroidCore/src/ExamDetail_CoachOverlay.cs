/*
 * Draws a full-screen coach-mark overlay with a tinted background above an activity's content and
 * shows tutorial hints on it: a delete-asset hint, an exam-submission arrow or an exam-report
 * arrow. The constructor builds a ConstraintLayout container with two percentage guidelines and
 * one shared ConstraintSet, then attaches the overlay to the activity's content view. Each Display
 * method creates its views, records their constraints in the shared set and calls
 * ShowDismissButton, which adds a button and applies the set to the container; the method then
 * records its tutorial mode in the view model. The dismiss button notifies the view model and
 * detaches the overlay, and while the overlay is visible it consumes every touch.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.Constraints;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{
    public class ExamDetail_CoachOverlay : FrameLayout
    {
        /// <summary>
        /// Supplies the colours, texts and tutorial-state property that the overlay reads and
        /// writes.
        /// </summary>
        public ExamDetail_CoachOverlayModel ViewModel { get; private set; }
        private Context m_context;

        private ConstraintLayout constraintLayoutPageContainer;
        private Android.Support.Constraints.Guideline guidelineCenterHorizontal;
        private Android.Support.Constraints.Guideline guidelineCenterVertical;

        /// <summary>
        /// A single set collects the constraints from every Display call and is applied only in
        /// ShowDismissButton. Constraints recorded by earlier calls stay in it and are applied
        /// again each time.
        /// </summary>
        ConstraintSet _constraintSet;
        private Android.Support.Constraints.Guideline guidelineSubmitExamArrowY;
        private Android.Support.Constraints.Guideline guidelineSubmitExamArrowX;


        ActivityAssessmentDetailView parentActivity;

        private ImageView ivDeleteLocalAssetArrow;
        private TextView lblDeleteLocalAssetDescriptionHeader;
        private TextView lblDeleteLocalAssetDescription;
        private ImageView ivSubmitExamArrow;
        private TextView lblSubmitExamDescription;
        private ImageView ivExamReportArrow;
        private TextView lblExamReportDescription;
        private Button btnDismiss;

        public ExamDetail_CoachOverlay(Context context, Activity activity) : base(context)
        {
            m_context = context;
            // The activity is kept only when it is an ActivityAssessmentDetailView;
            // AddToParentView uses this field to find the content view to attach to.
            parentActivity = activity as ActivityAssessmentDetailView;
            // The view model is created before ConstructObject runs, because ConstructObject reads
            // the background colour from it.
            ViewModel = new ExamDetail_CoachOverlayModel();
            ConstructObject(activity);
        }

        void ConstructObject(Activity activity)
        {

            this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.CoachmarkBGColor));
            constraintLayoutPageContainer = new ConstraintLayout(m_context);
            constraintLayoutPageContainer.Id = View.GenerateViewId();
            constraintLayoutPageContainer.SetBackgroundColor(Color.Transparent);
            // The container fills the whole overlay, so the percentage guidelines below are
            // measured against the full overlay size.
            FrameLayout.LayoutParams parentLayout = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            constraintLayoutPageContainer.LayoutParameters = parentLayout;
            AddView(constraintLayoutPageContainer);

            guidelineCenterHorizontal = new Android.Support.Constraints.Guideline(m_context);
            guidelineCenterHorizontal.Id = View.GenerateViewId();
            var guidelineCenterHParam = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineCenterHParam.Orientation = ConstraintLayout.LayoutParams.Horizontal;
            guidelineCenterHParam.GuidePercent = 0.4f;
            guidelineCenterHorizontal.LayoutParameters = guidelineCenterHParam;
            constraintLayoutPageContainer.AddView(guidelineCenterHorizontal);



            guidelineCenterVertical = new Android.Support.Constraints.Guideline(m_context);
            guidelineCenterVertical.Id = View.GenerateViewId();
            var guidelineCenterVParam = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineCenterVParam.Orientation = ConstraintLayout.LayoutParams.Vertical;
            // This vertical line sits at half the width; the delete-asset arrow's left edge is
            // tied to it, which keeps the arrow in the right half.
            guidelineCenterVParam.GuidePercent = 0.5f;
            guidelineCenterVertical.LayoutParameters = guidelineCenterVParam;
            constraintLayoutPageContainer.AddView(guidelineCenterVertical);

            _constraintSet = new ConstraintSet();

            // Attaching happens during construction, so the overlay covers the screen as soon as
            // it exists, before any Display method adds content.
            AddToParentView();

        }

        /// <summary>
        /// Lays out a stack from the bottom up: the description's bottom sits on the 40% guideline,
        /// the header sits 10 dp above the description, and the arrow spans from 40 dp below the
        /// container top down to the header's top. Both labels are inset 20 dp from each side.
        /// </summary>
        public void DisplayDeleteAssetOverlay()
        {
            lblDeleteLocalAssetDescription = new TextView(m_context);
            lblDeleteLocalAssetDescription.Id = View.GenerateViewId();
            lblDeleteLocalAssetDescription.TextAlignment = TextAlignment.Center;
            lblDeleteLocalAssetDescription.Gravity = GravityFlags.CenterHorizontal;
            lblDeleteLocalAssetDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
            lblDeleteLocalAssetDescription.TextAlignment = TextAlignment.Center;
            lblDeleteLocalAssetDescription.SetText(ViewModel.DeleteLocalAssetDescription, TextView.BufferType.Normal);

            _constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Bottom, guidelineCenterHorizontal.Id, ConstraintSet.Bottom, 0);
            _constraintSet.ConstrainDefaultWidth(lblDeleteLocalAssetDescription.Id, 1);
            _constraintSet.ConstrainDefaultHeight(lblDeleteLocalAssetDescription.Id, 1);
            _constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 20));
            _constraintSet.Connect(lblDeleteLocalAssetDescription.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 20));
            // Constraints are recorded by id, so adding the view after Connect is fine; they take
            // effect only when ShowDismissButton applies the set to the children present at that
            // moment.
            constraintLayoutPageContainer.AddView(lblDeleteLocalAssetDescription);

            lblDeleteLocalAssetDescriptionHeader = new TextView(m_context);
            lblDeleteLocalAssetDescriptionHeader.Id = View.GenerateViewId();
            lblDeleteLocalAssetDescriptionHeader.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
            lblDeleteLocalAssetDescriptionHeader.TextAlignment = TextAlignment.Center;
            lblDeleteLocalAssetDescriptionHeader.SetText(ViewModel.DeleteLocalAssetDescriptionHeader, TextView.BufferType.Normal);
            _constraintSet.ConstrainDefaultWidth(lblDeleteLocalAssetDescriptionHeader.Id, 1);
            _constraintSet.ConstrainDefaultHeight(lblDeleteLocalAssetDescriptionHeader.Id, 1);
            // The header is positioned only relative to the description, so moving the description
            // moves the header with it.
            _constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Bottom,
                                  lblDeleteLocalAssetDescription.Id, ConstraintSet.Top,
                                  AndroidUtility.ConvertDpToPixels(m_context, 10));
            _constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 20));
            _constraintSet.Connect(lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 20));
            constraintLayoutPageContainer.AddView(lblDeleteLocalAssetDescriptionHeader);


            ivDeleteLocalAssetArrow = new ImageView(m_context);
            ivDeleteLocalAssetArrow.Id = View.GenerateViewId();
            ivDeleteLocalAssetArrow.SetScaleType(ImageView.ScaleType.FitXy);
            // FitXy stretches the image to whatever bounds the constraints give it, so its
            // proportions follow the gap between the 40 dp top margin and the header.
            ivDeleteLocalAssetArrow.SetImageResource(Resource.Drawable.coaching_delete_local_asset_arrow);

            _constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Top, constraintLayoutPageContainer.Id, ConstraintSet.Top, AndroidUtility.ConvertDpToPixels(m_context, 40));
            _constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Bottom,
                                   lblDeleteLocalAssetDescriptionHeader.Id, ConstraintSet.Top,
                                   0);
            _constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Left, guidelineCenterVertical.Id, ConstraintSet.Left, 0);
            _constraintSet.Connect(ivDeleteLocalAssetArrow.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 10));
            constraintLayoutPageContainer.AddView(ivDeleteLocalAssetArrow);

            // Phones get 14 sp and 24 sp text; any other idiom gets 20 sp and 36 sp.
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                lblDeleteLocalAssetDescription.SetTextSize(ComplexUnitType.Sp, 14);
                lblDeleteLocalAssetDescriptionHeader.SetTextSize(ComplexUnitType.Sp, 24);
            }
            else
            {
                lblDeleteLocalAssetDescription.SetTextSize(ComplexUnitType.Sp, 20);
                lblDeleteLocalAssetDescriptionHeader.SetTextSize(ComplexUnitType.Sp, 36);
            }

            // This call has to come after all views are added and constrained, because it applies
            // the set; a view added after it would get no constraints until the set is applied
            // again.
            ShowDismissButton();
            ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.DeleteAssetCoachMark;

        }

        /// <summary>
        /// The two coordinates are used as pixel offsets from the container's left and top edges to
        /// position the arrow near the action segmented control.
        /// </summary>
        public void DisplayExamSubmissionTutorial(float actionSegmentedControlX, float actionSegmentedControlY)
        {
            guidelineSubmitExamArrowY = new Android.Support.Constraints.Guideline(m_context);
            guidelineSubmitExamArrowY.Id = View.GenerateViewId();
            var guidelineSubmitExamParamY = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineSubmitExamParamY.Orientation = ConstraintLayout.LayoutParams.Horizontal;
            guidelineSubmitExamParamY.GuideBegin = (int)actionSegmentedControlY + AndroidUtility.ConvertDpToPixels(m_context, 56);
            guidelineSubmitExamArrowY.LayoutParameters = guidelineSubmitExamParamY;
            constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowY);

            guidelineSubmitExamArrowX = new Android.Support.Constraints.Guideline(m_context);
            guidelineSubmitExamArrowX.Id = View.GenerateViewId();
            var guidelineSubmitExamParamX = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineSubmitExamParamX.Orientation = ConstraintLayout.LayoutParams.Vertical;
            // The cast truncates, so an X of 150.7 places the line at 150 px.
            guidelineSubmitExamParamX.GuideBegin = (int)actionSegmentedControlX;
            guidelineSubmitExamArrowX.LayoutParameters = guidelineSubmitExamParamX;
            constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowX);

            ivSubmitExamArrow = new ImageView(m_context);
            ivSubmitExamArrow.Id = View.GenerateViewId();
            ivSubmitExamArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivSubmitExamArrow.SetImageResource(Resource.Drawable.coaching_submit_exam_arrow);

            // The arrow's bottom-left corner is pinned where the two guidelines cross, so the
            // image extends up and to the right from that point.
            _constraintSet.Connect(ivSubmitExamArrow.Id, ConstraintSet.Left, guidelineSubmitExamArrowX.Id, ConstraintSet.Left, 0);
            _constraintSet.Connect(ivSubmitExamArrow.Id, ConstraintSet.Bottom, guidelineSubmitExamArrowY.Id, ConstraintSet.Top, 0);
            _constraintSet.ConstrainDefaultWidth(ivSubmitExamArrow.Id, 1);
            _constraintSet.ConstrainDefaultHeight(ivSubmitExamArrow.Id, 1);
            constraintLayoutPageContainer.AddView(ivSubmitExamArrow);


            lblSubmitExamDescription = new TextView(m_context);
            lblSubmitExamDescription.Id = View.GenerateViewId();
            lblSubmitExamDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
            lblSubmitExamDescription.TextAlignment = TextAlignment.Gravity;
            lblSubmitExamDescription.Gravity = GravityFlags.Right;
            lblSubmitExamDescription.SetText(ViewModel.SubmitExamWhenDoneReviewing, TextView.BufferType.Normal);
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                lblSubmitExamDescription.SetTextSize(ComplexUnitType.Sp, 14);
            }
            else
            {
                lblSubmitExamDescription.SetTextSize(ComplexUnitType.Sp, 20);
            }

            _constraintSet.ConstrainDefaultWidth(lblSubmitExamDescription.Id, 1);
            _constraintSet.ConstrainDefaultHeight(lblSubmitExamDescription.Id, 1);
            // The label's right edge lines up with the arrow's right edge and the label sits 5 dp
            // above the arrow; right gravity aligns wrapped lines to that edge.
            _constraintSet.Connect(lblSubmitExamDescription.Id, ConstraintSet.Right, ivSubmitExamArrow.Id, ConstraintSet.Right, 0);
            _constraintSet.Connect(lblSubmitExamDescription.Id, ConstraintSet.Bottom,
                                  ivSubmitExamArrow.Id, ConstraintSet.Top,
                                   AndroidUtility.ConvertDpToPixels(m_context, 5));
            constraintLayoutPageContainer.AddView(lblSubmitExamDescription);


            ShowDismissButton();
            ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.SubmitExamCoachMark;
        }

        public void DisplayExamReportTutorial(float actionSegmentedControlX, float actionSegmentedControlY)
        {
            // The guideline setup matches DisplayExamSubmissionTutorial and reuses the same
            // fields. If both methods run on one overlay, the fields point to the newest
            // guidelines while the earlier ones stay in the container.
            guidelineSubmitExamArrowY = new Android.Support.Constraints.Guideline(m_context);
            guidelineSubmitExamArrowY.Id = View.GenerateViewId();
            var guidelineSubmitExamParamY = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineSubmitExamParamY.Orientation = ConstraintLayout.LayoutParams.Horizontal;
            guidelineSubmitExamParamY.GuideBegin = (int)actionSegmentedControlY + AndroidUtility.ConvertDpToPixels(m_context, 56);
            guidelineSubmitExamArrowY.LayoutParameters = guidelineSubmitExamParamY;
            constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowY);

            guidelineSubmitExamArrowX = new Android.Support.Constraints.Guideline(m_context);
            guidelineSubmitExamArrowX.Id = View.GenerateViewId();
            var guidelineSubmitExamParamX = new ConstraintLayout.LayoutParams(ConstraintLayout.LayoutParams.WrapContent,
                                                                    ConstraintLayout.LayoutParams.WrapContent);
            guidelineSubmitExamParamX.Orientation = ConstraintLayout.LayoutParams.Vertical;
            guidelineSubmitExamParamX.GuideBegin = (int)actionSegmentedControlX;
            guidelineSubmitExamArrowX.LayoutParameters = guidelineSubmitExamParamX;
            constraintLayoutPageContainer.AddView(guidelineSubmitExamArrowX);

            ivExamReportArrow = new ImageView(m_context);
            ivExamReportArrow.Id = View.GenerateViewId();
            ivExamReportArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivExamReportArrow.SetImageResource(Resource.Drawable.coaching_exam_report_arrow);

            _constraintSet.Connect(ivExamReportArrow.Id, ConstraintSet.Left, guidelineSubmitExamArrowX.Id, ConstraintSet.Left, 0);
            _constraintSet.Connect(ivExamReportArrow.Id, ConstraintSet.Bottom, guidelineSubmitExamArrowY.Id, ConstraintSet.Top, 0);
            _constraintSet.ConstrainDefaultWidth(ivExamReportArrow.Id, 1);
            _constraintSet.ConstrainDefaultHeight(ivExamReportArrow.Id, 1);
            constraintLayoutPageContainer.AddView(ivExamReportArrow);


            lblExamReportDescription = new TextView(m_context);
            lblExamReportDescription.Id = View.GenerateViewId();
            lblExamReportDescription.SetTextColor(AndroidUtility.ParseHexStringToColor(ViewModel.RedColor));
            lblExamReportDescription.TextAlignment = TextAlignment.Gravity;
            lblExamReportDescription.Gravity = GravityFlags.Right;

            lblExamReportDescription.SetText(ViewModel.SeeYourPerformanceHere, TextView.BufferType.Normal);
            lblExamReportDescription.SetTextSize(ComplexUnitType.Sp, 20);
            if (Utility.GetUserInterfaceIdiomIsPhone())
            {
                lblExamReportDescription.SetTextSize(ComplexUnitType.Sp, 14);
            }
            else
            {
                lblExamReportDescription.SetTextSize(ComplexUnitType.Sp, 20);
            }

            _constraintSet.ConstrainDefaultWidth(lblExamReportDescription.Id, 1);
            _constraintSet.ConstrainDefaultHeight(lblExamReportDescription.Id, 1);
            // Unlike the submission label, this label is tied to both container edges, so it spans
            // the width above the arrow and its text aligns right through gravity.
            _constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, 0);
            _constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, 0);
            _constraintSet.Connect(lblExamReportDescription.Id, ConstraintSet.Bottom,
                                   ivExamReportArrow.Id, ConstraintSet.Top,
                                   AndroidUtility.ConvertDpToPixels(m_context, 5));
            constraintLayoutPageContainer.AddView(lblExamReportDescription);

            ShowDismissButton();
            ViewModel.CurrentTutorialMode = ActivityAssessmentDetailViewModel.TutorialDisplayState.ExamReportCoachMark;
        }

        /// <summary>
        /// Each call creates a new button, so every Display call on the same overlay adds another
        /// one. The button spans the width minus 10 dp on each side, sits 10 dp above the bottom
        /// and is 48 dp tall.
        /// </summary>
        void ShowDismissButton()
        {
            btnDismiss = new Button(m_context);
            btnDismiss.Id = View.GenerateViewId();
            btnDismiss.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
            btnDismiss.SetTextColor(Color.White);
            btnDismiss.Text = ViewModel.DismissButtonText;
            // Removing the handler before adding it leaves exactly one subscription on this
            // button.
            btnDismiss.Click -= btnDismissCoaching_Click;
            btnDismiss.Click += btnDismissCoaching_Click;
            btnDismiss.Elevation = 0;
            _constraintSet.Connect(btnDismiss.Id, ConstraintSet.Left, constraintLayoutPageContainer.Id, ConstraintSet.Left, AndroidUtility.ConvertDpToPixels(m_context, 10));
            _constraintSet.Connect(btnDismiss.Id, ConstraintSet.Right, constraintLayoutPageContainer.Id, ConstraintSet.Right, AndroidUtility.ConvertDpToPixels(m_context, 10));
            _constraintSet.Connect(btnDismiss.Id, ConstraintSet.Bottom, constraintLayoutPageContainer.Id, ConstraintSet.Bottom, AndroidUtility.ConvertDpToPixels(m_context, 10));

            _constraintSet.ConstrainHeight(btnDismiss.Id, AndroidUtility.ConvertDpToPixels(m_context, 48));
            constraintLayoutPageContainer.AddView(btnDismiss);
            // Applying here also re-applies every constraint recorded by earlier Display calls,
            // because the set accumulates them.
            _constraintSet.ApplyTo(constraintLayoutPageContainer);
        }

        /// <summary>
        /// Puts the overlay into the activity's content frame so it draws over the activity's
        /// layout. If it is already there nothing changes; if it has another parent it is removed
        /// first, because Android allows a view only one parent.
        /// </summary>
        void AddToParentView()
        {
            var contentView = parentActivity.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            if (Parent == null || Parent != contentView)
            {
                if (Parent != null)
                {
                    (Parent as ViewGroup).RemoveView(this);
                }

                contentView.AddView(this);
            }
        }


        /// <summary>
        /// The view model is notified first, then the overlay is taken off the screen.
        /// </summary>
        void btnDismissCoaching_Click(object sender, EventArgs e)
        {
            ViewModel.HandleDismissClicked();
            DismissCurrentTutorial();
        }

        /// <summary>
        /// Sets alpha to zero and detaches the overlay from its parent; the lambda runs at once on
        /// the calling thread.
        /// </summary>
        public void DismissCurrentTutorial()
        {
            Action action = () =>
            {
                this.Alpha = 0;
                if (Parent != null)
                {
                    (Parent as ViewGroup).RemoveView(this);
                }
            };
            action();
        }


        /// <summary>
        /// While visible, every touch returns true, so views underneath receive none; in any other
        /// visibility state the default handling applies.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {

            if (this.Visibility == ViewStates.Visible)
            {
                return true;
            }

            return base.OnTouchEvent(e);
        }
    }
}
