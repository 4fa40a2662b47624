// Stand-in for the Android platform (no Android here): Android.App.Application. The platform
// (ActivityThread) creates the app's subclass through its (IntPtr, JniHandleOwnership) constructor
// and calls OnCreate; activities report their lifecycle to the registered callbacks.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        private static Application s_current;
        private readonly List<IActivityLifecycleCallbacks> m_callbacks = new List<IActivityLifecycleCallbacks>();

        /// <summary>
        /// Both arguments are ignored here, whereas in Xamarin they hand over the Java peer; the
        /// base also gets the shared ContextImpl at once, where Android attaches the base context
        /// only after construction.
        /// </summary>
        public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(ActivityThread.AppContextImpl)
        {
            s_current = this;
        }

        // The application as a context, as Xamarin's Application.Context gives it.
        public static Context Context
        {
            get { return s_current; }
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            m_callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            m_callbacks.Remove(callback);
        }

        internal void DispatchActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityCreated(activity, savedInstanceState));
        }

        internal void DispatchActivityStarted(Activity activity)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityStarted(activity));
        }

        internal void DispatchActivityResumed(Activity activity)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityResumed(activity));
        }

        internal void DispatchActivityPaused(Activity activity)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityPaused(activity));
        }

        internal void DispatchActivityStopped(Activity activity)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityStopped(activity));
        }

        internal void DispatchActivityDestroyed(Activity activity)
        {
            m_callbacks.ToList().ForEach(c => c.OnActivityDestroyed(activity));
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);

            void OnActivityDestroyed(Activity activity);

            void OnActivityPaused(Activity activity);

            void OnActivityResumed(Activity activity);

            void OnActivitySaveInstanceState(Activity activity, Bundle outState);

            void OnActivityStarted(Activity activity);

            void OnActivityStopped(Activity activity);
        }
    }
}
