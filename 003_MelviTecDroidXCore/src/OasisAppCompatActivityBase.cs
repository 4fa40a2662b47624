/*
 * Base activity that wraps view-model creation in error handling and logs the shared
 * AndroidStateActivity values each time a screen starts or resumes. Its OnCreate clears
 * IsCrashEncounter and calls the virtual CreateViewModel. If that throws, it sets the flag and
 * sends the exception log without waiting. It then either navigates to the error view when the
 * current activity is MainActivity, or shows an error dialog otherwise. Subclasses override
 * CreateViewModel and call base.OnCreate before touching their view model.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using Java.Lang;
using MelviTec.BusinessModel;
using MelviTec.Constant;
using MelviTec.InterfaceModel;
using Trace = System.Diagnostics.Trace;

namespace MelviTec.DroidXCore
{
    public class OasisAppCompatActivityBase : AndroidX.AppCompat.App.AppCompatActivity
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
            // The flag is cleared first so that a failure in an earlier activity does not make
            // this one skip its setup.
            AndroidStateActivity.Instance.IsCrashEncounter = false;

            try
            {
                CreateViewModel();
            }
            catch (System.Exception ex)
            {
                AndroidStateActivity.Instance.IsCrashEncounter = true;
                MelviTec.AppDelegateBase.Instance.SendExceptionLog(ex, waitSendLogFinish: false);

                // This compares the type of AppDelegateBase.CurrentActivity, which need not be the
                // activity running this OnCreate.
                if (AppDelegateBase.CurrentActivity.GetType() == typeof(MainActivity))
                {
                    NavigationUtility.NavigateToErrorView();
                }
                else // If anywhere else, only show the error dialog since the NavigateToErrorView function will not work
                {
                    MelviTec.AppDelegateBase.Instance.ShowNavigationErrorDialog();
                }
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            AndroidStateActivity.Instance.CheckNonNullVariable();
        }

        //This Function is executed when you GoTo Home Screen of device.
        protected override void OnStop()
        {
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Forces a garbage collection after each activity is destroyed.
            System.GC.Collect();
        }
    }
}
