// Stand-in for the AndroidX Fragment library of the Android platform (no Android here): Fragment,
// FragmentActivity, FragmentManager and FragmentStatePagerAdapter, on the platform's fragment machinery.
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.ViewPager.Widget;

namespace AndroidX.Fragment.App
{
    public class Fragment : Java.Lang.Object, IHostedFragment
    {
        public FragmentActivity Activity { get; private set; }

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

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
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
            Activity = (FragmentActivity)host;
        }

        void IHostedFragment.PerformCreate()
        {
            // Saved state is always null here, while the library passes a Bundle when the fragment
            // is recreated.
            OnCreate(null);
        }

        View IHostedFragment.PerformCreateView(LayoutInflater inflater, ViewGroup container)
        {
            return OnCreateView(inflater, container, null);
        }

        void IHostedFragment.PerformViewCreated(View view)
        {
        }

        void IHostedFragment.PerformStart()
        {
        }

        void IHostedFragment.PerformResume()
        {
        }

        void IHostedFragment.PerformPause()
        {
        }

        void IHostedFragment.PerformStop()
        {
        }

        void IHostedFragment.PerformDestroyView()
        {
        }

        void IHostedFragment.PerformDestroy()
        {
        }

        void IHostedFragment.PerformDetach()
        {
            Activity = null;
        }
    }

    public class FragmentActivity : ComponentActivity
    {
        private FragmentManager m_supportFragmentManager;

        public FragmentManager SupportFragmentManager
        {
            get { return m_supportFragmentManager ?? (m_supportFragmentManager = new FragmentManager(Fragments)); }
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentController controller)
        {
            Controller = controller;
        }

        internal FragmentController Controller { get; }
    }

    // Each page is a fragment from GetItem, added to the pager when the pager asks for the page and
    // removed when the pager lets it go.
    public abstract class FragmentStatePagerAdapter : PagerAdapter
    {
        private readonly FragmentManager m_fragmentManager;

        protected FragmentStatePagerAdapter(FragmentManager fm)
        {
            m_fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            // GetItem runs on every instantiate; the library first reuses a fragment it still
            // holds for the position.
            Fragment lFragment = GetItem(position);
            m_fragmentManager.Controller.Add(lFragment, container.Id, null, container);
            return lFragment;
        }

        /// <summary>
        /// Removed at once and with no saved state, whereas the library keeps each dropped page's
        /// state and commits the change in FinishUpdate.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            m_fragmentManager.Controller.Remove((Fragment)@object);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return ((Fragment)@object).View == view;
        }
    }
}
