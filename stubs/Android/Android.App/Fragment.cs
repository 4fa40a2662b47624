// Stand-in for the Android platform (no Android here): Android.App.Fragment, FragmentManager and
// FragmentTransaction. Transactions are carried out after the current message, as on Android.
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        public Activity Activity { get; private set; }

        public Bundle Arguments { get; set; }

        public View View { get; private set; }

        public Resources Resources
        {
            get
            {
                if (Activity == null)
                {
                    throw new Java.Lang.IllegalStateException("Fragment " + GetType().Name + " not attached to an activity.");
                }
                return Activity.Resources;
            }
        }

        public bool IsVisible
        {
            get { return View != null && View.IsAttachedToWindow && View.Visibility == ViewStates.Visible; }
        }

        public virtual void OnAttach(Context context)
        {
            if (context is Activity lActivity)
            {
                OnAttach(lActivity);
            }
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        string IHostedFragment.FragmentTag { get; set; }

        int IHostedFragment.ContainerId { get; set; }

        View IHostedFragment.FragmentView
        {
            get { return View; }
            set { View = value; }
        }

        int IHostedFragment.FragmentState { get; set; } = -1;

        void IHostedFragment.PerformAttach(Activity host)
        {
            Activity = host;
            OnAttach((Context)host);
        }

        void IHostedFragment.PerformCreate()
        {
            // Saved state is always null here. Android passes the saved bundle when the fragment
            // is recreated.
            OnCreate(null);
        }

        View IHostedFragment.PerformCreateView(LayoutInflater inflater, ViewGroup container)
        {
            return OnCreateView(inflater, container, null);
        }

        void IHostedFragment.PerformViewCreated(View view)
        {
            OnViewCreated(view, null);
        }

        void IHostedFragment.PerformStart()
        {
            OnStart();
        }

        void IHostedFragment.PerformResume()
        {
            OnResume();
        }

        void IHostedFragment.PerformPause()
        {
            OnPause();
        }

        /// <summary>
        /// Nothing runs on stop in this stub. Android calls the fragment's OnStop.
        /// </summary>
        void IHostedFragment.PerformStop()
        {
        }

        void IHostedFragment.PerformDestroyView()
        {
            OnDestroyView();
        }

        void IHostedFragment.PerformDestroy()
        {
            OnDestroy();
        }

        void IHostedFragment.PerformDetach()
        {
            OnDetach();
            Activity = null;
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentController controller)
        {
            Controller = controller;
        }

        internal FragmentController Controller { get; }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(Controller);
        }

        public Fragment FindFragmentByTag(string tag)
        {
            return Controller.FindByTag(tag) as Fragment;
        }

        public T FindFragmentByTag<T>(string tag) where T : Fragment
        {
            return Controller.FindByTag(tag) as T;
        }

        public interface IOnBackStackChangedListener : IJavaObject
        {
            void OnBackStackChanged();
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentController m_controller;
        private readonly List<System.Action> m_operations = new List<System.Action>();

        internal FragmentTransaction(FragmentController controller)
        {
            m_controller = controller;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            m_operations.Add(() => m_controller.Add(fragment, containerViewId, null));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return Replace(containerViewId, fragment, null);
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            m_operations.Add(() => m_controller.Replace(containerViewId, fragment, tag));
            return this;
        }

        // Not added to a back stack: the result is -1, as on Android.
        public int Commit()
        {
            m_controller.Enqueue(m_operations);
            return -1;
        }
    }
}
