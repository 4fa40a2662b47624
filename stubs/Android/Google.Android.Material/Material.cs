// Stand-in for the Material Components library of the Android platform (no Android here):
// NavigationView (a menu from its app:menu resource), TabLayout and FloatingActionButton.
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Navigation
{
    public class NavigationView : FrameLayout, IMenuHost
    {
        private readonly global::Android.Views.Menu m_menu = new global::Android.Views.Menu();
        private IOnNavigationItemSelectedListener m_listener;

        public NavigationView(Context context) : base(context)
        {
        }

        public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            string lMenu = attrs?.GetAttributeValue(null, "menu");
            if (lMenu != null)
            {
                m_menu.AddFromResource(lMenu.Substring(lMenu.IndexOf('/') + 1));
            }
        }

        public IMenu Menu
        {
            get { return m_menu; }
        }

        /// <summary>
        /// Only stored here; Material's NavigationView tints its item icons with this list.
        /// </summary>
        public ColorStateList ItemIconTintList { get; set; }

        public ColorStateList ItemTextColor { get; set; }

        IMenu IMenuHost.HostedMenu
        {
            get { return m_menu; }
        }

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener)
        {
            m_listener = listener;
        }

        void IMenuHost.OnHostedItemSelected(IMenuItem item)
        {
            m_listener?.OnNavigationItemSelected(item);
        }

        public interface IOnNavigationItemSelectedListener : IJavaObject
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }
}

namespace Google.Android.Material.Tabs
{
    // The tabs are the pages' titles of the pager it is set up with.
    public class TabLayout : HorizontalScrollView
    {
        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        internal ViewPager Pager { get; private set; }

        /// <summary>
        /// Only keeps the pager; Material's TabLayout also makes a tab per page title and keeps the
        /// selected tab in step with the pager.
        /// </summary>
        public void SetupWithViewPager(ViewPager viewPager)
        {
            Pager = viewPager;
        }

        /// <summary>
        /// Empty here, where Material's TabLayout recolors its selected-tab indicator.
        /// </summary>
        public void SetSelectedTabIndicatorColor(int color)
        {
        }

        public void SetTabTextColors(int normalColor, int selectedColor)
        {
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context)
        {
        }

        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    // The app imports this namespace without using a type from it.
    internal sealed class NamespaceMarker
    {
    }
}
