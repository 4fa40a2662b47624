/*
 * Base activity that builds a subclass's view model inside OnCreate and turns any exception from
 * it into a shared crash flag, a logged non-fatal report and an error screen or dialog. Start and
 * resume both call the shared state's CheckNonNullVariable, and destroy forces a garbage
 * collection.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using MelviTec.ViewModel;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Support.V4.Content;

using Fragment = Android.Support.V4.App.Fragment;

namespace MelviTec.DroidCore
{
    public class OasisAppCompatActivityBase : AppCompatActivity
    {
        public AndroidUtility.OasisDisplayMetrics CurrentDisplaySize
        {
            get
            {
                return AndroidUtility.GetCurrentDisplaySize(this);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            AndroidStateActivity.Instance.CheckNonNullVariable();
        }

        protected virtual void CreateViewModel()
        {

        }
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // The flag is reset on every create so an earlier failure does not block this
            // activity; subclasses read it after base.OnCreate returns.
            AndroidStateActivity.Instance.IsCrashEncounter = false;

            try
            {
                CreateViewModel();
            }
            catch (Exception e)
            {
                AndroidStateActivity.Instance.IsCrashEncounter = true;

                AppDelegateBase.Instance.SendExceptionLog(e, isFatal: false);

                // When the current activity is MainActivity, the app moves to the error view; any
                // other activity gets the navigation error dialog.
                if(AppDelegateBase.CurrentActivity.GetType() == typeof(MainActivity))
                {
                    NavigationUtility.NavigateToErrorView();
                }
                else
                {
                    AppDelegateBase.Instance.ShowNavigationErrorDialog();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            AndroidStateActivity.Instance.CheckNonNullVariable();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Forces a full collection each time an activity is destroyed.
            System.GC.Collect();
        }
    }
}
