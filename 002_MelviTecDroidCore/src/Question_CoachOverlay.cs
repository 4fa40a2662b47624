/*
 * Builds a full-screen coaching overlay that attaches itself to the activity's content view as
 * soon as it is constructed, and shows swipeable pages from a view pager with a page indicator
 * below them. The constructor creates the view model before ConstructObject runs, because
 * ConstructObject reads the background colour and page count from it. Swiping moves the indicator
 * through OnPageSelected. A click raised by the pager adapter marks the notebook coaching tutorial
 * as done for the logged-in user and detaches the overlay. While the overlay is visible it
 * consumes touches, so nothing underneath reacts to them.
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
    public class Question_CoachOverlay : FrameLayout, ViewPager.IOnPageChangeListener
    {
        private Context m_context;

        private RelativeLayout layoutPageContainer;
        private ViewPager questionCoachViewPager;
        private QuestionCoachAdapter questionCoachViewPagerAdapter;
        private CustomPageControl pageControl;

        public Question_CoachOverlayModel ViewModel { get; private set; }

        public System.Collections.Generic.List<ExamQuestionDetailFragment.ToolbarButton> parentToolbarButtonList;

        public Question_CoachOverlay(Context context, Activity activity, System.Collections.Generic.List<ExamQuestionDetailFragment.ToolbarButton> aParentToolbarButtonList) : base(context)
        {
            m_context = context;
            parentToolbarButtonList = aParentToolbarButtonList;

            ViewModel = new Question_CoachOverlayModel();

            ConstructObject(activity);
        }

        /// <summary>
        /// Children of the relative container are drawn in the order they are added, so the pager,
        /// added last and filling the container, lies above the page control. The overlay is
        /// attached to the activity only after all children are in place.
        /// </summary>
        private void ConstructObject(Activity activity)
        {
            this.SetBackgroundColor(AndroidUtility.ParseHexStringToColor(ViewModel.BackgroundColor));

            layoutPageContainer = new RelativeLayout(m_context);
            layoutPageContainer.Id = View.GenerateViewId();
            layoutPageContainer.SetBackgroundColor(Color.Transparent);

            FrameLayout.LayoutParams layoutPageContainerLayoutParams = new FrameLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            layoutPageContainer.LayoutParameters = layoutPageContainerLayoutParams;
            this.AddView(layoutPageContainer);

            pageControl = new CustomPageControl(ViewModel.PageCount, activity);
            // The indicator counts pages from 1 while the pager counts from 0, so the first page
            // is selected as 1 here and OnPageSelected adds 1 to each position.
            pageControl.SetSelectedPage(1);

            RelativeLayout.LayoutParams pageControlLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            pageControlLayoutParams.AddRule(LayoutRules.CenterHorizontal);
            pageControlLayoutParams.AddRule(LayoutRules.AlignParentBottom);
            pageControlLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(m_context, 20.0f);
            pageControl.LayoutParameters = pageControlLayoutParams;
            layoutPageContainer.AddView(pageControl);

            questionCoachViewPager = new ViewPager(activity);
            // The adapter is given this overlay, and its ItemClicked event is wired to
            // CloseCoachQuestion a few lines below.
            questionCoachViewPagerAdapter = new QuestionCoachAdapter(this);
            questionCoachViewPager.Adapter = questionCoachViewPagerAdapter;
            LinearLayout.LayoutParams questionViewPagerLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            questionViewPagerLayoutParams.Weight = 1f;
            questionCoachViewPager.LayoutParameters = questionViewPagerLayoutParams;
            layoutPageContainer.AddView(questionCoachViewPager);
            questionCoachViewPager.AddOnPageChangeListener(this);
            questionCoachViewPagerAdapter.ItemClicked += CloseCoachQuestion;

            // Android.Resource.Id.Content is the activity's root content view, so the overlay is
            // drawn above the activity's layout. During construction Parent is still null, so the
            // overlay is simply added there. A view can have only one parent, which is why any
            // other parent is detached first.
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
        /// Looks up the notebook coaching tutorial by its code and saves a user-tutorial record
        /// only if none exists for this user, so repeated closes do not create duplicates. It then
        /// sets the overlay's alpha to zero and removes it from its parent.
        /// </summary>
        private void CloseCoachQuestion(object sender, EventArgs e)
        {
            Tutorial tutorial = Tutorial.GetTutorialByTutorialCode(TutorialCode.NotebookCoaching);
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

        #region ViewPager Delegates
        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        /// <summary>
        /// Maps the zero-based pager position to the one-based indicator, for example position 2
        /// selects indicator page 3.
        /// </summary>
        public void OnPageSelected(int position)
        {
            pageControl.SetSelectedPage(position + 1);
        }

        #endregion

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
