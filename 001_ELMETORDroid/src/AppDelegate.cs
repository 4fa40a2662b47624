/*
 * Android application class that, during startup dependency setup, adds one registration to the
 * Unity container: IAppConfig maps to Implementation_AppConfig and resolves as one shared
 * instance.
 */
using System;
using Android.App;
using Android.Runtime;
using MelviTec.DroidXCore;
using Unity;
using Unity.Lifetime;
using static MelviTec.AppConfig;
using ELMETOR.Droid;

namespace ELMETOR.Droid
{
    [Application(Debuggable = false)]
    public class AppDelegate : AppDelegateBase
    {
        /// <summary>
        /// Xamarin.Android needs this constructor to wrap the existing Java object.
        /// </summary>
        public AppDelegate(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        protected override void InjectUnityDependency()
        {
            base.InjectUnityDependency();

            MelviTec.UnityDependencyInjector.Container.RegisterType<IAppConfig, Implementation_AppConfig>(new ContainerControlledLifetimeManager());
        }
    }
}
