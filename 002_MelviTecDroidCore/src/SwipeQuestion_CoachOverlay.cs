/*
 * Builds a full-screen coaching overlay that attaches itself to the activity's content view and
 * explains swiping between questions. It shows centred text flanked by left and right arrow
 * images, with a confirm button at the bottom. The constructor creates the view model before
 * ConstructObject runs, because the background colour, button colour and both texts come from it.
 * Tapping the button saves a record for the ICACSwipeQuestionBundle tutorial code for the
 * logged-in user, if none exists yet, and then removes the overlay. While the overlay is visible
 * it consumes touches, so the screen underneath cannot be used until the button is pressed.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Runtime;
using Java.Lang;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using static Android.Views.View;
using MelviTec.ViewModel;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
    public class SwipeQuestion_CoachOverlay : FrameLayout
    {
        private Context m_context;

        private RelativeLayout layoutPageContainer;
        private ImageView ivSwipeLeftArrow;
        private ImageView ivSwipeRightArrow;
        private TextView lblQuestionNavDescription;
        private Button btnCompleteCoaching;

        public SwipeQuestion_CoachOverlayModel ViewModel { get; private set; }

        /// <summary>
        /// A red text colour for the coaching label, shared by all instances as a static field.
        /// </summary>
        private static Color m_coachTextColor = Color.Rgb(234, 0, 0);

        public SwipeQuestion_CoachOverlay(Context context, Activity activity) : base(context)
        {
            m_context = context;

            ViewModel = new SwipeQuestion_CoachOverlayModel();

            ConstructObject(activity);
        }

        private void ConstructObject(Activity activity)
        {
            this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

            layoutPageContainer = new RelativeLayout(m_context);
            layoutPageContainer.Id = View.GenerateViewId();
            layoutPageContainer.SetBackgroundColor(Color.Transparent);

            FrameLayout.LayoutParams layoutPageContainerLayoutParams = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            layoutPageContainer.LayoutParameters = layoutPageContainerLayoutParams;
            this.AddView(layoutPageContainer);

            // The label gets its generated id before the arrows are built, because the arrows'
            // LeftOf and RightOf rules refer to that id. If the rules used an unset id, the arrows
            // would not be placed beside the text.
            lblQuestionNavDescription = new TextView(m_context);
            lblQuestionNavDescription.Id = View.GenerateViewId();
            lblQuestionNavDescription.SetTextColor(m_coachTextColor);
            lblQuestionNavDescription.TextAlignment = TextAlignment.Center;
            lblQuestionNavDescription.Gravity = GravityFlags.Center;
            lblQuestionNavDescription.SetText(ViewModel.SwipeToNavigateText, TextView.BufferType.Normal);
            // The size is given in sp, so it scales with the user's font size setting.
            lblQuestionNavDescription.SetTextSize(Android.Util.ComplexUnitType.Sp, 20);

            RelativeLayout.LayoutParams lblQuestionNavDescriptionLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            lblQuestionNavDescriptionLayoutParams.AddRule(LayoutRules.CenterInParent);
            lblQuestionNavDescription.LayoutParameters = lblQuestionNavDescriptionLayoutParams;
            layoutPageContainer.AddView(lblQuestionNavDescription);

            ivSwipeLeftArrow = new ImageView(m_context);
            ivSwipeLeftArrow.Id = View.GenerateViewId();
            ivSwipeLeftArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivSwipeLeftArrow.SetImageResource(Resource.Drawable.coaching_swipe_left);
            RelativeLayout.LayoutParams ivSwipeLeftArrowLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            // The left arrow sits to the left of the label with a 20 dp gap. The right arrow
            // mirrors this with a left margin, and both are centred vertically.
            ivSwipeLeftArrowLayoutParams.RightMargin = AndroidUtility.ConvertDpToPixels(m_context, 20.0f);
            ivSwipeLeftArrowLayoutParams.AddRule(LayoutRules.CenterVertical);
            ivSwipeLeftArrowLayoutParams.AddRule(LayoutRules.LeftOf, lblQuestionNavDescription.Id);
            ivSwipeLeftArrow.LayoutParameters = ivSwipeLeftArrowLayoutParams;
            layoutPageContainer.AddView(ivSwipeLeftArrow);

            ivSwipeRightArrow = new ImageView(m_context);
            ivSwipeRightArrow.Id = View.GenerateViewId();
            ivSwipeRightArrow.SetScaleType(ImageView.ScaleType.FitCenter);
            ivSwipeRightArrow.SetImageResource(Resource.Drawable.coaching_swipe_right);
            RelativeLayout.LayoutParams ivSwipeRightArrowLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            ivSwipeRightArrowLayoutParams.LeftMargin = AndroidUtility.ConvertDpToPixels(m_context, 20.0f);
            ivSwipeRightArrowLayoutParams.AddRule(LayoutRules.CenterVertical);
            ivSwipeRightArrowLayoutParams.AddRule(LayoutRules.RightOf, lblQuestionNavDescription.Id);
            ivSwipeRightArrow.LayoutParameters = ivSwipeRightArrowLayoutParams;
            layoutPageContainer.AddView(ivSwipeRightArrow);

            btnCompleteCoaching = new Button(m_context);
            btnCompleteCoaching.Id = View.GenerateViewId();
            btnCompleteCoaching.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BlueColor));
            btnCompleteCoaching.SetTextColor(Color.White);
            btnCompleteCoaching.Text = ViewModel.OkText;
            // Removing the handler before adding it keeps it subscribed only once. On a newly
            // created button the removal finds nothing to remove.
            btnCompleteCoaching.Click -= btnCompleteCoaching_Click;
            btnCompleteCoaching.Click += btnCompleteCoaching_Click;
            // The button has a fixed size of 300 by 40 dp, converted to pixels, and sits centred
            // 20 dp above the container's bottom.
            RelativeLayout.LayoutParams btnCompleteCoachingLayoutParams = new RelativeLayout.LayoutParams(AndroidUtility.ConvertDpToPixels(m_context, 300.0f), AndroidUtility.ConvertDpToPixels(m_context, 40.0f));
            btnCompleteCoachingLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(m_context, 20.0f);
            btnCompleteCoachingLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            btnCompleteCoachingLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            btnCompleteCoaching.LayoutParameters = btnCompleteCoachingLayoutParams;
            layoutPageContainer.AddView(btnCompleteCoaching);

            // Android.Resource.Id.Content is the activity's root content view. During construction
            // Parent is still null, so the overlay is added there directly. A view may have only
            // one parent, which is why any other parent is detached first.
            var vg = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);

            if (Parent == null || Parent != vg)
            {
                if (Parent != null)
                {
                    ((ViewGroup)Parent).RemoveView(this);
                }
                vg.AddView(this);
            }
        }

        /// <summary>
        /// Saves a user-tutorial record for this tutorial only when the lookup finds none, so
        /// pressing the button again adds no duplicate. It then sets the overlay's alpha to zero
        /// and detaches it from its parent.
        /// </summary>
        private void btnCompleteCoaching_Click(object sender, EventArgs e)
        {
            Tutorial tutorial = Tutorial.GetTutorialByTutorialCode(TutorialCode.ICACSwipeQuestionBundle);
            var userTutorial = UserTutorial.GetUserTutorialByUserIDAndTutorialID(AppSession.LoggedInUser.UserID, tutorial.TutorialID);
            if (userTutorial == null)
            {
                UserTutorial newUserTutorial = new UserTutorial();
                newUserTutorial.UserID = AppSession.LoggedInUser.UserID;
                newUserTutorial.TutorialID = tutorial.TutorialID;
                newUserTutorial.Save();
            }
            Action destroyMethodAction = new Action(() =>
            {
                this.Alpha = 0.0f;
                if (Parent != null)
                {
                    ((ViewGroup)Parent).RemoveView(this);
                }
            });

            destroyMethodAction.Invoke();
        }

        /// <summary>
        /// Returning true claims the whole gesture while the overlay is Visible. When it is hidden
        /// or gone, the default handling applies.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (this.Visibility == ViewStates.Visible)
            {
                // don't let touch go through overlay
                return true;
            }

            return base.OnTouchEvent(e);
        }
    }
}
