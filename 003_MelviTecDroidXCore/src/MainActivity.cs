/*
 * Launcher activity shown with the splash theme and kept out of the back stack. Each time it
 * starts, it creates the notification channel when play services are available, copies the intent
 * extras into a string dictionary, and starts app setup. A "pn-type" extra marks a
 * push-notification launch. That launch skips the initial setup, and on resume it navigates home
 * and passes the extras to the push handler.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System.Collections.Generic;
using System.Linq;
using MelviTec.ViewModel;
using AndroidX.AppCompat.App;

namespace MelviTec.DroidXCore
{
    [Activity(MainLauncher = true, Theme = "@style/OasisTheme.Splash", NoHistory = true)]
    public class MainActivity : Activity
    {
        Dictionary<string,string> m_extrasDictionary;
        Bundle m_currentBundle;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnStart()
        {
            base.OnStart();
			//Create your application here
			if (AppDelegateBase.CurrentApplication.CheckPlayServiceAvailability().IsSuccessful)
			{
				//Create Notification Channel
				AppDelegateBase.CurrentApplication.CreateNotificationChannel();
			}

			m_currentBundle = this.Intent.Extras;

			if (m_currentBundle != null)
			{
				// Every extra is turned into a string; an extra holding null is kept as null.
				m_extrasDictionary = m_currentBundle.KeySet().ToDictionary(key => key, key => m_currentBundle.Get(key)?.ToString());
			}

			// A normal launch gets full setup; a notification launch passes false.
			bool _InitializeSetup = true;

			if (m_currentBundle != null && m_extrasDictionary.ContainsKey("pn-type"))
			{
				_InitializeSetup = false;
			}

			AppDelegateBase.CurrentApplication.PerformApplicationStartSetup(_InitializeSetup);
        }

        protected override void OnResume()
        {
            base.OnResume();
            
			// OnStart runs before OnResume, so the dictionary exists whenever the bundle does; the
			// && skips the lookup when there is no bundle.
			if (m_currentBundle != null && m_extrasDictionary.ContainsKey("pn-type"))
			{
				m_extrasDictionary = m_currentBundle.KeySet().ToDictionary(key => key, key => m_currentBundle.Get(key)?.ToString());
				NavigationUtility.NavigateToHomeScreen();
				MelviTec.AppDelegateBase.Instance.HandlePushNotification(m_extrasDictionary);
			}
        }

        protected override void OnPause()
        {
            base.OnPause();

            //Remove animation on activity pause
            OverridePendingTransition (0, 0);
        }
    }
}
