/*
 * Hosts the exam question list fragment on phones and owns the quiz timer: tracking starts on each
 * resume and stops when the activity is destroyed. The list view model arrives through the same
 * AndroidStateActivity handoff and is exposed to the fragment as ListViewModel. When a question is
 * selected, it seeds a new detail view model. Results for request code 99 close the list after a
 * timeout or a submit.
 */
using System;

using Android.App;
using Android.Widget;
using MelviTec.ViewModel;
using Android.OS;
using Android.Views;
using Android.Content;

namespace MelviTec.DroidCore
{
	[Activity(Label = "Exam Question List", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize))]
	public class ExamQuestionListActivity_Phone : OasisAppCompatActivityBase, ExamQuestionListFragment.IExamQuestionListFragmentActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			//Prevent Crash while the app is long killed on Android
			if(!AndroidStateActivity.Instance.IsCrashEncounter){
				// This is skipped entirely when IsCrashEncounter is set.
				layoutMainLayout = new FrameLayout (this);
				layoutMainLayout.Id = View.GenerateViewId();
				layoutMainLayout.SetBackgroundColor(Android.Graphics.Color.Rgb(245, 245, 245));
				layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				this.SetContentView(layoutMainLayout);

				m_examQuestionListFragment = new ExamQuestionListFragment ();
				// The fragment's up button closes this activity directly.
				m_examQuestionListFragment.UpNavigationButtonClicked += (object sender, EventArgs e) => {
					this.Finish ();
				};

				FragmentTransaction t = this.FragmentManager.BeginTransaction ();
				// The fragment is added straight into the root frame, which serves as its
				// container.
				t.Add (layoutMainLayout.Id, m_examQuestionListFragment);
				t.Commit ();
			}
		}

		protected override void CreateViewModel()
		{
			base.CreateViewModel();
			ViewModel = AndroidStateActivity.Instance.ExamQuestionListViewModel;
			AndroidStateActivity.Instance.ExamQuestionListViewModel = null;
		}

		protected override void OnResume()
		{
			// After the base resume, time tracking restarts on every resume unless
			// IsCrashEncounter is set.
			base.OnResume();

			//Starts Quiz Time Tracking
			//Prevent Crash while the app is long killed on Android
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
				this.ViewModel.StartQuizTimeTracking();
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// Only request code 99 is handled. A true quiztimeout extra closes the list, while a
			// false one keeps it open. An aftersubmit extra closes the list whatever its value,
			// and it is checked only when quiztimeout is absent.
			if (requestCode == 99)
			{
				if (resultCode == Result.Ok && data != null)
				{
					if (data.HasExtra("quiztimeout"))
					{
						bool isQuizRanOut = data.GetBooleanExtra("quiztimeout", false);
						if (isQuizRanOut)
						{
							Finish();
						}

					}
					else if (data.HasExtra("aftersubmit")) { Finish(); }
				}
			}
		}

		/// <summary>
		/// Tracking is stopped here only when CreateViewModel handed over a view model; the crash
		/// branch may leave it unset.
		/// </summary>
		protected  override void OnDestroy()
		{
			base.OnDestroy();
			//End Quiz Time Tracking
			if (this.ViewModel != null)
				this.ViewModel.StopQuizTimeTracking();
		}

		void ExamQuestionListFragment.IExamQuestionListFragmentActivity.OnQuestionSelected (object sender, ExamQuestionListFragment.ExamQuestionSelectedEventArgs e)
		{
			// The detail view model is built from the list view model and handed to
			// NavigationUtility for the detail screen.
			var viewModel = new ExamQuestionDetailViewModel (this.ViewModel);
			NavigationUtility.NavigateToExamQuestionDetail_iPhoneScreen (viewModel, false);
		}

		/// <summary>
		/// Filter changes are accepted but not acted on here.
		/// </summary>
		void ExamQuestionListFragment.IExamQuestionListFragmentActivity.HandleQuestionFilterApplied (object sender, ExamQuestionListFilterViewModel.QuestionFilterChangedEventArgs e)
		{
		}

		public ExamQuestionListViewModel ViewModel
		{ 
			get; 
			private set;
		}

		ExamQuestionListViewModel ExamQuestionListFragment.IExamQuestionListFragmentActivity.ListViewModel
		{ 
			get 
			{
				return this.ViewModel;
			}
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The Home (up) button behaves the same as Back.
			if(item.ItemId == Android.Resource.Id.Home)
			{
				OnBackPressed ();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		private FrameLayout layoutMainLayout;
		private ExamQuestionListFragment m_examQuestionListFragment;
	}

}
