using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Android.Util;
using MelviTec.BusinessModel;

namespace MelviTec.DroidCore
{
	/// <summary>
	/// NoHistory drops this splash activity from the back stack once it is left, so Back never
	/// returns to it.
	/// </summary>
	[Activity(MainLauncher = true, Theme = "@style/OasisTheme.Splash", NoHistory = true)]
	public class MainActivity : Activity
	{
		Dictionary<string, string> m_extrasDictionary;
		Bundle m_currentBundle;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		protected override void OnStart()
		{
			base.OnStart();

			// The notification channel is created only when Play Services reports success;
			// otherwise setup continues without one.
			ReturnMessage playServiceResultMessage = AppDelegateBase.CurrentApplication.CheckPlayServiceAvailability();
			if (playServiceResultMessage.IsSuccessful)
			{
				AppDelegateBase.CurrentApplication.CreateNotificationChannel();
			}

			m_currentBundle = Intent.Extras;
			if (m_currentBundle != null)
			{
				// Flattens every extra to a string; an extra whose value is null is kept as null.
				m_extrasDictionary = m_currentBundle.KeySet().ToDictionary(key => key, key => m_currentBundle.Get(key)?.ToString());
			}

			var performUpdate = true;
			// A "pn-type" extra means the launch came from a push notification, so setup runs
			// without the update step.
			if (m_currentBundle != null && m_extrasDictionary.ContainsKey("pn-type"))
			{
				performUpdate = false;
			}


			AppDelegateBase.CurrentApplication.PerformApplicationStartSetup(performUpdate);
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Wait until services started which may have been launched after the delegate run cycle
			if (m_currentBundle != null && m_extrasDictionary.ContainsKey("pn-type"))
			{
				// Rebuilds the dictionary from the saved bundle so OnResume sees the current
				// extras before routing the notification.
				m_extrasDictionary = m_currentBundle.KeySet().ToDictionary(key => key, key => m_currentBundle.Get(key)?.ToString());
				// Home is shown first so the screen opened by the notification sits on top of it.
				NavigationUtility.NavigateToHomeScreen(); //In this case, it is ok to place, even if user doesn't navigate to anything afterwards
				AppDelegateBase.Instance.HandlePushNotification(m_extrasDictionary);
			}
		}


		protected override void OnPause()
		{
			base.OnPause();

			// Zero animation resources turn off the exit transition as the splash goes away.
			OverridePendingTransition(0, 0);
		}


	}
}
