/*
 * Shows a full-screen coaching overlay for the question toolbar. It holds a view pager of coach
 * pages with a page indicator near the bottom, and it places itself over the activity's content as
 * soon as it is constructed. The pager's adapter is given the overlay itself and reports item
 * clicks back through ItemClicked. A click records, once per logged-in user, that the toolbar
 * tutorial was seen, then hides and detaches the overlay. While the overlay is visible it swallows
 * touches, so the screen beneath cannot be used.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using System.Collections.Generic;

#pragma warning disable CA1416 // Validate platform compatibility
namespace MelviTec.DroidXCore
{
	public class Question_CoachOverlay : FrameLayout, ViewPager.IOnPageChangeListener
	{
		Context m_context;

		RelativeLayout layoutPageContainer;

		ViewPager questionCoachViewPager;
		QuestionCoachAdapter questionCoachViewPagerAdapter;

		CustomPageControl pageControl;

        public List<ExamQuestionDetailFragment.ToolbarButton> parentToolbarButtonList;

        public Question_CoachOverlayModel ViewModel
		{
            get; private set;
		}

		/// <summary>
		/// ConstructObject reads colors and the page count from the view model, so the view model
		/// is created first. The activity provides the pager's context and the content view that
		/// the overlay joins.
		/// </summary>
		public Question_CoachOverlay(Context context, Android.App.Activity activity, List<ExamQuestionDetailFragment.ToolbarButton> aParentToolbarButtonList) : base(context)
		{
			m_context = context;
            parentToolbarButtonList = aParentToolbarButtonList;
			ViewModel = new Question_CoachOverlayModel();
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

			// The indicator counts pages from 1 while the pager counts from 0, so page 1 is
			// selected to match the pager's starting position 0.
			pageControl = new CustomPageControl(ViewModel.PageCount, activity);
			pageControl.SetSelectedPage(1);
			RelativeLayout.LayoutParams pageControlLayoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
			pageControlLayoutParams.AddRule(LayoutRules.CenterHorizontal);
			pageControlLayoutParams.AddRule(LayoutRules.AlignParentBottom);
			pageControlLayoutParams.BottomMargin = AndroidUtility.ConvertDpToPixels(m_context, 20);
			pageControl.LayoutParameters = pageControlLayoutParams;
			layoutPageContainer.AddView(pageControl);

			// The pager is added after the indicator, so it is drawn above it in the shared
			// container.
			questionCoachViewPager = new ViewPager(activity);
			questionCoachViewPagerAdapter = new QuestionCoachAdapter(this);
			questionCoachViewPager.Adapter = questionCoachViewPagerAdapter;
			LinearLayout.LayoutParams questionCoachViewPagerLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
			questionCoachViewPagerLayoutParams.Weight = 1;
			questionCoachViewPager.LayoutParameters = questionCoachViewPagerLayoutParams;
			layoutPageContainer.AddView(questionCoachViewPager);
			questionCoachViewPager.AddOnPageChangeListener(this);

			// A click on any adapter item closes the overlay.
			questionCoachViewPagerAdapter.ItemClicked += CloseCoachQuestion;

			// When this runs from the constructor the overlay has no parent yet, so it is appended
			// as the last child of the activity's content view and drawn above everything else
			// there.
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
		/// The tutorial record is written only when none exists for this user, so closing the
		/// overlay again creates no duplicate.
		/// </summary>
		private void CloseCoachQuestion(object sender, System.EventArgs e)
		{
			Tutorial tutorial = Tutorial.GetTutorialByTutorialCode((int)UserTutorial.TutorialCodeE.Toolbar);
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

			// Alpha is zeroed before removal; if there is no parent the overlay stays attached but
			// invisible.
			Alpha = 0f;
			if (Parent != null) ((ViewGroup)Parent).RemoveView(this);
		}

		public void OnPageScrollStateChanged(int state)
		{

		}

		public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
		{

		}

		/// <summary>
		/// Converts the pager's 0-based position to the indicator's 1-based page; for example,
		/// position 2 selects page 3.
		/// </summary>
		public void OnPageSelected(int position)
		{
			pageControl.SetSelectedPage(position + 1);
		}

		/// <summary>
		/// Returning true while visible consumes the touches that reach the overlay, so they do not
		/// pass to the views behind it.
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
