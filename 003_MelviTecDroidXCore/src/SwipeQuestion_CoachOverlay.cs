/*
 * Shows a one-screen coaching overlay that teaches swiping between questions. It has a centered
 * instruction text with a left and a right arrow image beside it and an OK button near the bottom,
 * all in a transparent relative layout over the view model's background color. The overlay
 * attaches itself to the activity's content view during construction. Pressing OK records, once
 * per logged-in user, that the gesture tutorial was completed, then hides and detaches the
 * overlay. While visible it consumes touches, so the question underneath cannot be swiped.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;

#pragma warning disable CA1416 // Validate platform compatibility
namespace MelviTec.DroidXCore
{
    public class SwipeQuestion_CoachOverlay : FrameLayout
    {
        Context m_context;

        RelativeLayout layoutPageContainer;

        ImageView ivSwipeLeftArrow;
        ImageView ivSwipeRightArrow;
        TextView lblQuestionNavDescription;
        Button btnCompleteCoaching;

        /// <summary>
        /// The color is static, so every instance shares the same instruction text color.
        /// </summary>
        private static Color m_coachTextColor = Color.Rgb(234, 0, 0);

        public SwipeQuestion_CoachOverlayModel ViewModel
        {
            get; private set;
        }

        /// <summary>
        /// The view model is created before ConstructObject because every text and color used there
        /// comes from it.
        /// </summary>
        public SwipeQuestion_CoachOverlay(Context context, Android.App.Activity activity) : base(context)
        {
            m_context = context;
            ViewModel = new SwipeQuestion_CoachOverlayModel();
            ConstructObject(activity);
        }

        private void ConstructObject(Android.App.Activity activity)
        {
            SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

            layoutPageContainer = new RelativeLayout(m_context);
            layoutPageContainer.Id = View.GenerateViewId();
            layoutPageContainer.SetBackgroundColor(Android.Graphics.Color.Transparent);
            LayoutParams layoutParamsPageContainer = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            layoutPageContainer.LayoutParameters = layoutParamsPageContainer;
            AddView(layoutPageContainer);

            // The label gets a generated id before the arrows are built because both arrows are
            // positioned relative to that id. The label is centered in the container with 20 sp
            // text.
            lblQuestionNavDescription = new TextView(m_context);
            lblQuestionNavDescription.Id = View.GenerateViewId();
            lblQuestionNavDescription.SetTextColor(m_coachTextColor);
            lblQuestionNavDescription.TextAlignment = TextAlignment.Center;
            lblQuestionNavDescription.Gravity = GravityFlags.Center;
            lblQuestionNavDescription.SetText(ViewModel.SwipeToNavigateText, TextView.BufferType.Normal);
            lblQuestionNavDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);
            RelativeLayout.LayoutParams layoutParamsLblQuestionNavDescription = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParamsLblQuestionNavDescription.AddRule(LayoutRules.CenterInParent);
            lblQuestionNavDescription.LayoutParameters = layoutParamsLblQuestionNavDescription;
            layoutPageContainer.AddView(lblQuestionNavDescription);

            // The left arrow sits to the label's left and is vertically centered, with its 20 dp
            // right margin as the gap. The right arrow below mirrors this on the other side with a
            // left margin.
            ivSwipeLeftArrow = new ImageView(m_context);
            ivSwipeLeftArrow.Id = View.GenerateViewId();
            ivSwipeLeftArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivSwipeLeftArrow.SetImageResource(Resource.Drawable.coaching_swipe_left);
            RelativeLayout.LayoutParams layoutParamsIvSwipeLeftArrow = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParamsIvSwipeLeftArrow.RightMargin = AndroidUtility.ConvertDpToPixels(m_context, 20);
            layoutParamsIvSwipeLeftArrow.AddRule(LayoutRules.CenterVertical);
            layoutParamsIvSwipeLeftArrow.AddRule(LayoutRules.LeftOf, lblQuestionNavDescription.Id);
            ivSwipeLeftArrow.LayoutParameters = layoutParamsIvSwipeLeftArrow;
            layoutPageContainer.AddView(ivSwipeLeftArrow);

            ivSwipeRightArrow = new ImageView(m_context);
            ivSwipeRightArrow.Id = View.GenerateViewId();
            ivSwipeRightArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivSwipeRightArrow.SetImageResource(Resource.Drawable.coaching_swipe_right);
            RelativeLayout.LayoutParams layoutParamsIvSwipeRightArrow = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParamsIvSwipeRightArrow.LeftMargin = AndroidUtility.ConvertDpToPixels(m_context, 20);
            layoutParamsIvSwipeRightArrow.AddRule(LayoutRules.CenterVertical);
            layoutParamsIvSwipeRightArrow.AddRule(LayoutRules.RightOf, lblQuestionNavDescription.Id);
            ivSwipeRightArrow.LayoutParameters = layoutParamsIvSwipeRightArrow;
            layoutPageContainer.AddView(ivSwipeRightArrow);

            btnCompleteCoaching = new Button(m_context);
            btnCompleteCoaching.Id = View.GenerateViewId();
            btnCompleteCoaching.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
            btnCompleteCoaching.SetTextColor(Android.Graphics.Color.White);
            btnCompleteCoaching.Text = ViewModel.OkText;
            // Removing before adding keeps exactly one subscription; on this newly created button
            // the removal finds nothing and leaves the button unchanged.
            btnCompleteCoaching.Click -= btnCompleteCoaching_Click;
            btnCompleteCoaching.Click += btnCompleteCoaching_Click;
            // The button has a fixed size of 300 by 40 dp, converted to pixels for the current
            // density, and is centered 20 dp above the container's bottom edge.
            RelativeLayout.LayoutParams layoutParamsBtnCloseCoaching = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 300), AndroidUtility.ConvertDpToPixels(m_context, 40));
            layoutParamsBtnCloseCoaching.BottomMargin = AndroidUtility.ConvertDpToPixels(m_context, 20);
            layoutParamsBtnCloseCoaching.AddRule(LayoutRules.AlignParentBottom);
            layoutParamsBtnCloseCoaching.AddRule(LayoutRules.CenterHorizontal);
            btnCompleteCoaching.LayoutParameters = layoutParamsBtnCloseCoaching;
            layoutPageContainer.AddView(btnCompleteCoaching);

            // When this runs from the constructor the overlay has no parent yet, so it is appended
            // as the last child of the activity's content view and covers the existing screen.
            ViewGroup container = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);
            if (Parent == null || Parent != container)
            {
                if (this.Parent != null)
                {
                    ((ViewGroup)this.Parent).RemoveView(this);
                }
                container.AddView(this);
            }
        }

        /// <summary>
        /// Uses the gesture submit answer tutorial code rather than the toolbar one. The record is
        /// saved only if this user has none yet, so repeated taps add no duplicate.
        /// </summary>
        private void btnCompleteCoaching_Click(object sender, System.EventArgs e)
        {
            Tutorial tutorial = Tutorial.GetTutorialByTutorialCode((int)UserTutorial.TutorialCodeE.GestureSubmitAnswer);
            UserTutorial userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialID(AppSession.LoggedInUser.UserID, tutorial.TutorialID);
            if (userTutorial == null)
            {
                userTutorial = new UserTutorial()
                {
                    UserID = AppSession.LoggedInUser.UserID,
                    TutorialID = tutorial.TutorialID
                };
                userTutorial.Save();
            }

            // The overlay is made transparent and then removed from its parent; if there is no
            // parent it simply stays invisible.
            Alpha = 0f;
            if (Parent != null) ((ViewGroup)Parent).RemoveView(this);
        }

        /// <summary>
        /// While visible, the overlay consumes every touch that reaches it, which blocks the swipe
        /// gestures it describes on the views beneath.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (Visibility == ViewStates.Visible)
                return true;

            return base.OnTouchEvent(e);
        }
    }
}
#pragma warning restore CA1416 // Validate platform compatibility
