/*
 * Hosts the exam question detail fragment on phones inside a full-screen RelativeLayout, and takes
 * its view model from the shared AndroidStateActivity slot. The fragment reads that view model
 * back through DetailViewModel, which is part of the fragment interface the activity implements.
 */
using System;

using Android.Widget;
using Android.App;
using Android.Views;
using Android.Content;
using Android.OS;
using MelviTec.ViewModel;

namespace MelviTec.DroidCore
{

	/// <summary>
	/// Rotation and screen-size changes are declared as handled, so they do not recreate the
	/// activity. AdjustResize shrinks the window when the soft keyboard opens.
	/// </summary>
	[Activity(Label = "Exam Question Detail", Theme = "@style/OasisTheme.Activity", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize))]
	public class ExamQuestionDetailActivity_Phone : OasisAppCompatActivityBase, ExamQuestionDetailFragment.IExamQuestionDetailFragmentActivity
	{	
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			//Prevent Crash while the app is long killed on Android
			if(!AndroidStateActivity.Instance.IsCrashEncounter){
				// This runs only when IsCrashEncounter is false; otherwise no layout or fragment
				// is created.
				layoutMainLayout = new RelativeLayout (this);
				layoutMainLayout.Id = View.GenerateViewId();
				layoutMainLayout.SetBackgroundColor(Android.Graphics.Color.Rgb(245, 245, 245));
				layoutMainLayout.LayoutParameters = new ViewGroup.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				this.SetContentView(layoutMainLayout);

				// create layout container for the exam question detail fragment in the layout
				layoutExamQuestionDetailPlaceholder = new FrameLayout (this);
				// A generated ID gives the placeholder an identity that the fragment transaction
				// can target.
				layoutExamQuestionDetailPlaceholder.Id = View.GenerateViewId();
				layoutExamQuestionDetailPlaceholder.LayoutParameters = new RelativeLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				layoutMainLayout.AddView (layoutExamQuestionDetailPlaceholder);

				// add fragment
				m_examQuestionDetailFragment = new ExamQuestionDetailFragment ();
				FragmentTransaction transaction = this.FragmentManager.BeginTransaction ();
				// Replace swaps out any fragment already held in the placeholder.
				transaction.Replace (layoutExamQuestionDetailPlaceholder.Id, m_examQuestionDetailFragment);
				transaction.Commit ();
			}
		}
			
		protected override void CreateViewModel()
		{
			base.CreateViewModel();
			// The view model is taken from the shared handoff slot, and the slot is then cleared,
			// so each handed-over view model is consumed once.
			ViewModel = AndroidStateActivity.Instance.ExamQuestionDetailViewModel;
			AndroidStateActivity.Instance.ExamQuestionDetailViewModel = null;
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		/// <summary>
		/// These interface callbacks are accepted but do nothing.
		/// </summary>
		public void HandleQuestionUpdated(object sender, EventArgs e)
		{
		}

		public void HandleViewedQuestionChanged(object sender, ExamQuestionDetailFragment.ViewedQuestionChangedEventArgs e)
		{
		}
		

		public ExamQuestionDetailViewModel DetailViewModel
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

		public ExamQuestionDetailViewModel ViewModel { get; private set; }

		private RelativeLayout layoutMainLayout;
		private FrameLayout layoutExamQuestionDetailPlaceholder;
		private ExamQuestionDetailFragment m_examQuestionDetailFragment;
	}
}
