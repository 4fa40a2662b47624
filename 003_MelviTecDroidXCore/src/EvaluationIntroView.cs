/*
 * Shows a toolbar title, an HTML prompt and a button, all taken from an EvaluationIntroViewModel.
 * The button's click goes to that view model's handler. CreateViewModel builds the view model from
 * a UserLearningActivity or UserExam handed over through AndroidStateActivity.Instance, and clears
 * the hand-off field once read. Because the hand-off is consumed, an instance recreated from saved
 * state gets no view model and finishes itself immediately.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using System;
using MelviTec.BusinessModel;
using MelviTec.ViewModel;
using AndroidX.AppCompat.Widget;

namespace MelviTec.DroidXCore
{
	[Activity(Label = "EvaluationIntroView", Theme = "@style/OasisTheme.Activity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class EvaluationIntroView : OasisAppCompatActivityBase
    {

		protected override void OnCreate(Bundle savedInstanceState)
		{
			// An instance recreated from saved state finds the hand-off objects already cleared.
			m_isRecreated = savedInstanceState != null;
			// The flag is set before this call so it is ready whenever CreateViewModel reads it to
			// choose between throwing and leaving the view model null.
			base.OnCreate(savedInstanceState);

			// When the state singleton reports a crash encounter, this method sets no layout and
			// wires no views.
			if (!AndroidStateActivity.Instance.IsCrashEncounter)
			{
				// A recreated instance has no view model and nothing to show.
				if (ViewModel == null)
				{
					Finish();
					return;
				}

				SetContentView(Resource.Layout.EvaluationIntroLayout);

				toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
				if (toolbar != null)
				{
					SetSupportActionBar(toolbar);
					this.SupportActionBar.Title = ViewModel.Title;
					this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
				}

				m_evaluationLogoIV = FindViewById<Android.Widget.ImageView>(Resource.Id.evaluationIntroLogo_iv);
				m_evaluationPromptTV = FindViewById<Android.Widget.TextView>(Resource.Id.evaluationPrompt_tv);
				// The prompt is HTML and is converted to styled text in legacy mode before
				// display.
				m_evaluationPromptTV.SetText(AndroidUtility.ConvertHTMLtoSpanned(ViewModel.EvaluationPrompt, Android.Text.FromHtmlOptions.ModeLegacy), TextView.BufferType.Normal);

				m_goToEvaluationBtn = FindViewById<Android.Widget.Button>(Resource.Id.gotoEvaluation_btn);
				m_goToEvaluationBtn.Text = ViewModel.BtnGoToEvaluationTitle;
				// The activity does nothing itself on click; the view model's handler receives the
				// event directly.
				m_goToEvaluationBtn.Click += this.ViewModel.BtnGoToEvaluationClicked;
			}
		}

		protected override void CreateViewModel()
		{
			base.CreateViewModel();


			// A learning activity takes precedence when both objects are set. Only the one used is
			// nulled, so a later screen cannot pick it up again; the other is left in place.
			if (AndroidStateActivity.Instance.UserLearningActivity != null)
			{
				m_userLearningActivity = AndroidStateActivity.Instance.UserLearningActivity;
				ViewModel = new EvaluationIntroViewModel(m_userLearningActivity);
				AndroidStateActivity.Instance.UserLearningActivity = null;
			}
			else if (AndroidStateActivity.Instance.UserExam != null)
			{
				m_userExam = AndroidStateActivity.Instance.UserExam;
				ViewModel = new EvaluationIntroViewModel(m_userExam);
				AndroidStateActivity.Instance.UserExam = null;
			}
			else if (!m_isRecreated)
			{
				// Opening this screen without either object set ends in this exception; a
				// recreated instance is left without a view model, and OnCreate closes it.
				throw new Exception("Need UserLearningActivity or UserExam  to create EvaluationIntroViewModel");
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// The toolbar's up arrow acts like the back button.
			if (item.ItemId == global::Android.Resource.Id.Home)
			{
				OnBackPressed();
				return true;
			}
			else
			{
				return base.OnOptionsItemSelected(item);
			}
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
		}

		protected override void OnResume()
		{
			base.OnResume();
		}

		#region view model
		public MelviTec.ViewModel.EvaluationIntroViewModel ViewModel { get; private set; }

		/// <summary>
		/// References to the object the view model was built from; at most one of the two is set.
		/// </summary>
		private UserLearningActivity m_userLearningActivity { get; set; }
		private UserExam m_userExam { get; set; }
		private bool m_isRecreated;

		#endregion view model

		#region componenet in storyline


		private Android.Widget.ImageView m_evaluationLogoIV;
		private Android.Widget.TextView m_evaluationPromptTV;

		private Android.Widget.Button m_goToEvaluationBtn;


		private AndroidX.AppCompat.Widget.Toolbar toolbar;
		#endregion componenet in storyline
	}
}
