// Stand-in for the AndroidX AppCompat library of the Android platform (no Android here):
// AppCompatActivity and its action bar. A toolbar set as the action bar carries the options menu;
// without one the activity has a plain action bar, as its theme would give it.
using Android.App;
using Android.Views;
using AndroidX.Fragment.App;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : FragmentActivity
    {
        private readonly ActionBarImpl m_actionBar;

        public AppCompatActivity()
        {
            m_actionBar = new ActionBarImpl(this);
        }

        public ActionBar SupportActionBar
        {
            get { return m_actionBar; }
        }

        internal AndroidX.AppCompat.Widget.Toolbar SupportToolbar
        {
            get { return m_actionBar.Toolbar; }
        }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            m_actionBar.Toolbar = toolbar;
            if (toolbar != null)
            {
                toolbar.ActionBarOf = this;
            }
        }

        internal override IMenu OptionsMenuHolder()
        {
            return SupportToolbar != null ? SupportToolbar.Menu : base.OptionsMenuHolder();
        }

        internal override bool ShowsHomeAsUp
        {
            get { return m_actionBar.DisplayHomeAsUp || SupportToolbar?.NavigationClickListener != null; }
        }

        // The up button: the toolbar's own navigation listener when it has one, else the home item.
        internal override void NavigateUp()
        {
            if (SupportToolbar?.NavigationClickListener != null)
            {
                SupportToolbar.NavigationClickListener.OnClick(SupportToolbar);
            }
            else
            {
                base.NavigateUp();
            }
        }

        internal override void PerformOptionsItemSelected(IMenuItem item)
        {
            if (SupportToolbar != null)
            {
                SupportToolbar.SelectItem(item);
            }
            else
            {
                base.PerformOptionsItemSelected(item);
            }
        }

        // The action bar shows the activity's title until the app sets its own.
        private sealed class ActionBarImpl : ActionBar
        {
            private readonly Activity m_activity;
            private string m_title;

            internal ActionBarImpl(Activity activity)
            {
                m_activity = activity;
            }

            internal AndroidX.AppCompat.Widget.Toolbar Toolbar { get; set; }

            public override string Title
            {
                get { return m_title ?? m_activity.Title; }
                set
                {
                    m_title = value;
                    if (Toolbar != null)
                    {
                        Toolbar.Title = value;
                    }
                }
            }
        }
    }

    public abstract class ActionBar : Java.Lang.Object
    {
        internal bool DisplayHomeAsUp { get; private set; }

        public abstract string Title { get; set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
            DisplayHomeAsUp = showHomeAsUp;
        }

        public void SetHomeButtonEnabled(bool enabled)
        {
        }
    }
}
