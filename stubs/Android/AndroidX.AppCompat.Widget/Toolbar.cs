// Stand-in for the AndroidX AppCompat library of the Android platform (no Android here): Toolbar.
// It has a title, a navigation button and a menu; set as an activity's action bar, its menu is the
// options menu and a chosen item goes to the activity unless the app listens to MenuItemClick. The
// navigation icon is shown as an image button, as on Android; a tap on it goes to the navigation
// listener (or NavigationClick).
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup, IMenuHost
    {
        private readonly Android.Views.Menu m_menu = new Android.Views.Menu();
        private Android.Widget.ImageButton m_navButton;
        private EventHandler<NavigationClickEventArgs> m_navigationClick;

        public Toolbar(Context context) : base(context)
        {
        }

        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public string Title { get; set; }

        public IMenu Menu
        {
            get { return m_menu; }
        }

        public Drawable NavigationIcon { get; set; }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        internal IOnClickListener NavigationClickListener { get; private set; }

        public event EventHandler<NavigationClickEventArgs> NavigationClick
        {
            add
            {
                m_navigationClick += value;
                SetNavigationOnClickListener(new NavigationClickRaiser(this));
            }
            remove
            {
                m_navigationClick -= value;
                if (m_navigationClick == null)
                {
                    SetNavigationOnClickListener(null);
                }
            }
        }

        internal AndroidX.AppCompat.App.AppCompatActivity ActionBarOf { get; set; }

        IMenu IMenuHost.HostedMenu
        {
            get { return m_menu; }
        }

        public void SetNavigationIcon(int resId)
        {
            NavigationIcon = Resources.GetDrawable(resId, null);
            if (m_navButton == null)
            {
                m_navButton = new Android.Widget.ImageButton(Context);
                m_navButton.Click += (sender, e) => NavigationClickListener?.OnClick(this);
                AddView(m_navButton, 0);
            }
            m_navButton.SetImageDrawable(NavigationIcon);
        }

        public void SetNavigationOnClickListener(IOnClickListener listener)
        {
            NavigationClickListener = listener;
        }

        void IMenuHost.OnHostedItemSelected(IMenuItem item)
        {
            SelectItem(item);
        }

        internal void SelectItem(IMenuItem item)
        {
            if (MenuItemClick != null)
            {
                MenuItemClick(this, new MenuItemClickEventArgs(true, item));
            }
            else
            {
                ActionBarOf?.OnOptionsItemSelected(item);
            }
        }

        public class NavigationClickEventArgs : EventArgs
        {
        }

        private sealed class NavigationClickRaiser : Java.Lang.Object, IOnClickListener
        {
            private readonly Toolbar m_toolbar;

            public NavigationClickRaiser(Toolbar toolbar)
            {
                m_toolbar = toolbar;
            }

            public void OnClick(View v)
            {
                m_toolbar.m_navigationClick?.Invoke(m_toolbar, new NavigationClickEventArgs());
            }
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item)
            {
                Handled = handled;
                Item = item;
            }

            public bool Handled { get; set; }

            public IMenuItem Item { get; }
        }
    }
}
