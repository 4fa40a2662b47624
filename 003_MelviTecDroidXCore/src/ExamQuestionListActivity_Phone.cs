/*
 * Hosts the exam question list on a phone. The view model handed over through
 * AndroidStateActivity.Instance is taken once. A full-screen frame is built in code, and an
 * ExamQuestionListFragment is added into it; the fragment reads the view model through the
 * interface property. Exam time tracking runs between resume and pause. The activity closes on Up,
 * on a detail result reporting a timeout or submission, or when no view model arrives.
 */
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
	[Activity(Label = "Exam Question List", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class ExamQuestionListActivity_Phone : OasisAppCompatActivityBase, ExamQuestionListFragment.IExamQuestionListFragmentActivity
	{
		/// <summary>
		/// Set only in CreateViewModel; a null value makes OnCreate close the activity.
		/// </summary>
		public ExamQuestionListViewModel ViewModel { get; private set; }

		private FrameLayout layoutMainLayout = null;

		private ExamQuestionListFragment m_examQuestionListFragment = null;


		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// A recreated activity finds no handed-over view model; it closes before the fragment,
			// which reads the view model, is added.
			if (ViewModel == null)
			{
				Finish();
				return;
			}

			// While IsCrashEncounter is set, no content view is set and no fragment is added;
			// OnResume checks the same flag before it starts time tracking.
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				layoutMainLayout = new FrameLayout(this);
				// The frame needs a generated id because the transaction below places the fragment
				// by container id.
				layoutMainLayout.Id = FrameLayout.GenerateViewId();
				layoutMainLayout.SetBackgroundColor(Android.Graphics.Color.Rgb(245, 245, 245));
				layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				SetContentView(layoutMainLayout);

				m_examQuestionListFragment = new ExamQuestionListFragment();
				m_examQuestionListFragment.UpNavigationButtonClicked += delegate
				{
					Finish();
				};
				FragmentTransaction fragTransaction = FragmentManager.BeginTransaction();
				fragTransaction.Add(layoutMainLayout.Id, m_examQuestionListFragment);
				fragTransaction.Commit();
			}
		}

		protected override void CreateViewModel()
		{
			base.CreateViewModel();

			// Takes the model and clears the shared slot, so each handed-over model reaches one
			// activity instance only.
			ViewModel = AndroidStateActivity.Instance.ExamQuestionListViewModel;
			AndroidStateActivity.Instance.ExamQuestionListViewModel = null;
		}

		protected override void OnResume()
		{
			base.OnResume();

			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				ViewModel.StartExamTimeTracking();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
			// Needed because OnCreate may have finished without a view model.
			if (ViewModel != null)
				ViewModel.StopExamTimeTracking();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Only an OK result from the question detail screen that carries data is handled. A
			// quiztimeout extra takes precedence over aftersubmit: if quiztimeout is present but
			// false, the activity stays open even when aftersubmit is also set.
			if (requestCode == Implementation_NavigationUtility.ActivityForResultRequestCode.ExamQuestionDetailActivity_Phone && resultCode == Result.Ok && data != null)
			{
				if (data.HasExtra("quiztimeout"))
				{
					bool quizTimedOut = data.GetBooleanExtra("quiztimeout", false);
					if (quizTimedOut) Finish();
				}
				else if (data.HasExtra("aftersubmit"))
				{
					Finish();
				}
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		#region ExamQuestionListFragment.IExamQuestionListFragmentActivity methods
		void ExamQuestionListFragment.IExamQuestionListFragmentActivity.OnQuestionSelected(object sender, ExamQuestionListFragment.ExamQuestionSelectedEventArgs e)
		{
			// Each selection builds a new ExamQuestionDetailViewModel from the list view model.
			NavigationUtility.NavigateToExamQuestionDetail_iPhoneScreen(new ExamQuestionDetailViewModel(ViewModel), false);
		}

		void ExamQuestionListFragment.IExamQuestionListFragmentActivity.HandleQuestionFilterApplied(object sender, ExamQuestionListFilterViewModel.QuestionFilterChangedEventArgs e)
		{
			
		}

		ExamQuestionListViewModel ExamQuestionListFragment.IExamQuestionListFragmentActivity.ListViewModel { get { return ViewModel; } }
		#endregion // ExamQuestionListFragment.IExamQuestionListFragmentActivity methods

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch(item.ItemId)
			{
				// Home is routed to OnBackPressed and reported as handled; any other item goes to
				// the base class.
				case Android.Resource.Id.Home:
				{
					// Respond to the action bar's Up/Home button.
					OnBackPressed();
					return true;
				}
			}

			return base.OnOptionsItemSelected (item);
		}
	}
}
