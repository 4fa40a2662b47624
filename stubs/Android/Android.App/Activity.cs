// Stand-in for the Android platform (no Android here): Android.App.Activity. The platform
// (ActivityThread) creates it for an intent and runs its lifecycle; its window holds the content
// view under a FrameLayout with the framework id "content"; menus are plain item lists.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Imitates an Android Activity for a host with no device. Attach sets it up, ActivityThread
    /// drives the Perform* lifecycle steps, and results from finished activities wait in a queue
    /// until the next resume. The options menu is built on the UI thread after the first resume or
    /// after an invalidation.
    /// </summary>
    public class Activity : ContextThemeWrapper
    {
        private readonly List<Action> m_pendingResults = new List<Action>();
        private Window m_window;
        private FragmentManager m_fragmentManager;
        private Menu m_ownMenu;
        private IMenu m_optionsMenu;
        private bool m_optionsMenuCreated;

        public Activity() : base(null)
        {
        }

        public Application Application { get; private set; }

        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        public bool IsDestroyed { get; private set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public string Title { get; set; }

        public Window Window
        {
            get { return m_window; }
        }

        public IWindowManager WindowManager { get; } = new WindowManagerImpl();

        public View CurrentFocus
        {
            get { return m_window?.FocusedView; }
        }

        public LayoutInflater LayoutInflater
        {
            get { return LayoutInflater.From(this); }
        }

        public FragmentManager FragmentManager
        {
            get { return m_fragmentManager ?? (m_fragmentManager = new FragmentManager(Fragments)); }
        }

        internal FragmentController Fragments { get; private set; }

        internal bool NoHistory { get; private set; }

        internal Activity ResultTo { get; private set; }

        internal int RequestCode { get; private set; }

        internal Result ResultCode { get; private set; }

        internal Intent ResultData { get; private set; }

        internal IMenu OptionsMenu
        {
            get { return m_optionsMenu; }
        }

        internal void Attach(Application application, Intent intent, Activity resultTo, int requestCode, bool noHistory)
        {
            AttachBaseContext(application.BaseContext);
            Application = application;
            Intent = intent;
            ResultTo = resultTo;
            RequestCode = requestCode;
            NoHistory = noHistory;
            ResultCode = Result.Canceled;
            Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            m_window = new PhoneWindow(this);
            Fragments = new FragmentController(this);
        }

        public override void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(this, intent, -1);
        }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityThread.StartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            ActivityThread.FinishActivity(this);
        }

        public void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.Inflate(layoutResID, null, false));
        }

        public void SetContentView(View view)
        {
            m_window.Decor.RemoveAllViews();
            m_window.Decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        public T FindViewById<T>(int id) where T : View
        {
            return m_window.Decor.FindViewById<T>(id);
        }

        public View FindViewById(int id)
        {
            return m_window.Decor.FindViewById(id);
        }

        // On the UI thread the action runs at once, from any other thread after the current message.
        public void RunOnUiThread(Action action)
        {
            Looper.MainLooper.Run(action);
        }

        public void InvalidateOptionsMenu()
        {
            Looper.MainLooper.Post(CreateOptionsMenu);
        }

        /// <summary>
        /// Its empty body plays no animation, unlike Android, where it sets the enter and exit
        /// animations of the transition.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// It only forwards the event to the decor view; Android also calls OnUserInteraction on a
        /// down event and falls back to OnTouchEvent when no view handles it.
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            return m_window.Decor.DispatchTouchEvent(ev);
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        /// <summary>
        /// Nothing checks that an override calls this base method, unlike Android, which throws
        /// SuperNotCalledException; without the call, the Application's lifecycle callbacks are not
        /// dispatched.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
            Application?.DispatchActivityCreated(this, savedInstanceState);
        }

        protected virtual void OnStart()
        {
            Application?.DispatchActivityStarted(this);
        }

        protected virtual void OnResume()
        {
            Application?.DispatchActivityResumed(this);
        }

        protected virtual void OnPause()
        {
            Application?.DispatchActivityPaused(this);
        }

        protected virtual void OnStop()
        {
            Application?.DispatchActivityStopped(this);
        }

        protected virtual void OnDestroy()
        {
            Application?.DispatchActivityDestroyed(this);
        }

        /// <summary>
        /// Its empty body stores no view state, and this stub never calls it itself, unlike
        /// Android, which calls it before stopping an activity that may be recreated and saves the
        /// view hierarchy's state by default.
        /// </summary>
        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        internal int State { get; private set; }

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = 1;
            Fragments.DispatchState(1);
        }

        internal void PerformStart()
        {
            if (State >= 2)
            {
                return;
            }
            Fragments.ExecutePendingActions();
            OnStart();
            State = 2;
            Fragments.DispatchState(2);
        }

        internal void PerformResume()
        {
            if (State >= 3)
            {
                return;
            }
            foreach (Action lResult in m_pendingResults.ToList())
            {
                lResult();
            }
            m_pendingResults.Clear();
            OnResume();
            State = 3;
            Fragments.DispatchState(3);
            m_window.AttachToDisplay();
            if (!m_optionsMenuCreated)
            {
                m_optionsMenuCreated = true;
                Looper.MainLooper.Post(CreateOptionsMenu);
            }
        }

        internal void PerformPause()
        {
            if (State < 3)
            {
                return;
            }
            Fragments.DispatchState(2);
            OnPause();
            State = 2;
        }

        internal void PerformStop()
        {
            if (State < 2)
            {
                return;
            }
            Fragments.DispatchState(1);
            OnStop();
            State = 1;
        }

        internal void PerformDestroy()
        {
            if (IsDestroyed)
            {
                return;
            }
            Fragments.DispatchState(0);
            OnDestroy();
            State = 0;
            IsDestroyed = true;
            m_window.DetachFromDisplay();
        }

        internal void AddPendingResult(int requestCode, Result resultCode, Intent data)
        {
            m_pendingResults.Add(() => OnActivityResult(requestCode, resultCode, data));
        }

        // The options menu object: the activity's own, or the toolbar's when one is the action bar.
        internal virtual IMenu OptionsMenuHolder()
        {
            return m_ownMenu ?? (m_ownMenu = new Menu());
        }

        private void CreateOptionsMenu()
        {
            if (IsDestroyed)
            {
                return;
            }
            IMenu lMenu = OptionsMenuHolder();
            lMenu.Clear();
            m_optionsMenu = OnCreateOptionsMenu(lMenu) ? lMenu : null;
        }

        // Whether the action bar shows the "home"/up button, and what a tap on it does.
        internal virtual bool ShowsHomeAsUp
        {
            get { return false; }
        }

        internal virtual void NavigateUp()
        {
            OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "home"));
        }

        internal virtual void PerformOptionsItemSelected(IMenuItem item)
        {
            OnOptionsItemSelected(item);
        }

        internal List<IMenuItem> ChoosableMenuItems()
        {
            List<IMenuItem> lItems = new List<IMenuItem>();
            if (ShowsHomeAsUp)
            {
                lItems.Add(new MenuItem(Android.Resource.Id.Home, "home"));
            }
            if (m_optionsMenu is Menu lOptions)
            {
                lItems.AddRange(lOptions.VisibleItems);
            }
            foreach (IMenuHost lHost in MenuHosts())
            {
                lItems.AddRange(((Menu)lHost.HostedMenu).VisibleItems);
            }
            return lItems;
        }

        internal bool SelectMenuItem(int itemId)
        {
            if (itemId == Android.Resource.Id.Home && ShowsHomeAsUp)
            {
                NavigateUp();
                return true;
            }
            IMenuItem lItem = (m_optionsMenu as Menu)?.VisibleItems.FirstOrDefault(i => i.ItemId == itemId);
            if (lItem != null)
            {
                PerformOptionsItemSelected(lItem);
                return true;
            }
            foreach (IMenuHost lHost in MenuHosts())
            {
                lItem = ((Menu)lHost.HostedMenu).VisibleItems.FirstOrDefault(i => i.ItemId == itemId);
                if (lItem != null)
                {
                    lHost.OnHostedItemSelected(lItem);
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<IMenuHost> MenuHosts()
        {
            return m_window.Decor.ShownDescendants().OfType<IMenuHost>().Where(h => h.HostedMenu != m_optionsMenu);
        }

        private sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }
}
