/*
 * Shows the support screen, with a feedback box, the app version and the device ID. Submit hides
 * the keyboard and passes the typed text to SupportViewModel. Tapping the logo opens the store
 * rating prompt. Tapping the version text seven times opens the developer tools, and the tap count
 * starts over each time the fragment resumes.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Java.IO;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Graphics;
using MelviTec.DroidXCore;
using AuditApp.Android;

using MelviTec.Constant;
using MelviTec.ViewModel;

namespace MelviTec.DroidXCore
{
	public class SupportFragment : Fragment
	{
		TextView m_supportTV;
		EditText m_feedbackET;
		Button m_submitBtn;
		TextView m_versionTV;
		TextView m_deviceIDTV;
		ImageView m_logoIV;

		/// <summary>
		/// Counts taps on the version text since the last resume.
		/// </summary>
		int m_countVersionClick;

		/// <summary>
		/// Kept so the submit handler can get the window token it needs to hide the keyboard.
		/// </summary>
		View m_currentView;

		public SupportViewModel ViewModel
		{
			get;
			private set;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ViewModel = new SupportViewModel();
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			m_currentView = inflater.Inflate(Resource.Layout.SupportFragmentLayout, container, false);

			m_supportTV = m_currentView.FindViewById<TextView>(Resource.Id.support_tv);
			m_feedbackET = m_currentView.FindViewById<EditText>(Resource.Id.feedback_et);
			m_submitBtn = m_currentView.FindViewById<Button>(Resource.Id.submit_btn);
			m_versionTV = m_currentView.FindViewById<TextView>(Resource.Id.version_tv);
			m_logoIV = m_currentView.FindViewById<ImageView>(Resource.Id.icon_oasis);
			m_deviceIDTV = m_currentView.FindViewById<TextView>(Resource.Id.deviceid_tv);

			m_submitBtn.Click -= btnSubmit_TouchUpInside;
			m_submitBtn.Click += btnSubmit_TouchUpInside;

			m_logoIV.Click -= rateApp;
			m_logoIV.Click += rateApp;

			// Labels come from the view model and are joined directly to their values, with no
			// separator added here.
			m_versionTV.Text = ViewModel.VersionText + AppConfig.Version;

            m_deviceIDTV.Text = ViewModel.DeviceIDText + ViewModel.DeviceID;
            
			m_versionTV.Click -= versionText_Clicked;
			m_versionTV.Click += versionText_Clicked;

			m_supportTV.Text = ViewModel.SupportPrompt;
			m_submitBtn.Text = ViewModel.Submit;

			GradientDrawable edittextBGDrawable = new GradientDrawable();
			edittextBGDrawable.SetColor(Color.White.ToArgb());

			m_feedbackET.Background = edittextBGDrawable;

			return m_currentView;
		}

		public override void OnResume()
		{
			base.OnResume();

			// The count restarts on every resume, so the seven taps must all happen in one visible
			// stretch.
			m_countVersionClick = 0;
		}

		void versionText_Clicked(object sender, EventArgs e)
		{
			m_countVersionClick += 1;

			// The check is for equality, so only the seventh tap navigates. Further taps do
			// nothing until OnResume resets the count.
			if (m_countVersionClick == 7)
			{
				NavigationUtility.NavigateToDeveloperToolsView(false);
			}
		}

		void btnSubmit_TouchUpInside(object sender, EventArgs e)
		{
			string feedback = m_feedbackET.Text;

			// The keyboard is hidden before the feedback is handed on, whatever the view model
			// then does with it.
			InputMethodManager imm = Activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
			imm.HideSoftInputFromWindow(m_currentView.WindowToken, 0);

			ViewModel.HandleSubmit(feedback);
		}

		void rateApp(object sender, EventArgs e)
		{
            AndroidPlaystoreAudit.Instance.ShowPrompt(Activity);
        }
	}
}
