// Stand-in for the Android platform (no Android here): the platform's side of the app's process, as
// android.app.ActivityThread is on a device. It creates the Application through its
// (IntPtr, JniHandleOwnership) constructor, starts activities and services named by intents, runs
// their lifecycles on the UI thread, keeps the task's activity stack, shows dialogs and toasts, and
// answers a host program: the current screen, taps, menu items, the back key, waiting for quiet.
// A host sets DataFolder, calls Start with FindApplicationType/FindLauncherActivity, and then reads
// CurrentActivity (its Window.Decor.ShownDescendants() are the views a user sees), ShownDialog
// (Title, Message, Buttons, Items; Press(which)), TakeToasts(), MenuItems(), and acts with Tap, Swipe, Type,
// SelectMenuItem, PressBack, CallFromPage (a web page's script calling the app) and WaitForIdle; the internal members are open to stubs/AndroidHost.
// PressHome, PressLauncherIcon, TapNotification and OpenPush send the app to the background and bring it back.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public static class ActivityThread
    {
        private static readonly List<Activity> s_activities = new List<Activity>();
        // Intents under the task's bottom activity whose activities are not created yet (TaskStackBuilder); the last is created when Back reaches it.
        private static readonly List<Intent> s_unlaunched = new List<Intent>();
        // Counts the task's clearings: an activity started before one is never created, as Android drops its record then.
        private static int s_taskClears;
        private static readonly List<Dialog> s_dialogs = new List<Dialog>();
        private static readonly List<Toast> s_toasts = new List<Toast>();
        private static readonly List<Intent> s_externalIntents = new List<Intent>();
        private static readonly Dictionary<Type, Service> s_services = new Dictionary<Type, Service>();
        private static string s_dataFolder;
        private static Type s_launcherActivityType;
        private static bool s_atHome;

        // The app's data folder (files/, cache/, shared_prefs/, external/); set before Start.
        public static string DataFolder
        {
            get { return s_dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data"); }
            set { s_dataFolder = Path.GetFullPath(value); }
        }

        internal static string FilesFolder
        {
            get { return Path.Combine(DataFolder, "files"); }
        }

        internal static string CacheFolder
        {
            get { return Path.Combine(DataFolder, "cache"); }
        }

        internal static string ExternalStorageFolder
        {
            get { return Path.Combine(DataFolder, "external"); }
        }

        internal static string SharedPreferencesFolder
        {
            get { return Path.Combine(DataFolder, "shared_prefs"); }
        }

        internal static ContextImpl AppContextImpl { get; private set; }

        public static Application Application { get; private set; }

        // The last exception that escaped a message of the UI thread (Android would end the app).
        public static System.Exception LastUncaughtException { get; private set; }

        // The activity on top of the task that is not finishing, or null when none is left or the home screen shows.
        public static Activity CurrentActivity
        {
            get { return Looper.MainLooper.Invoke(ShownActivity); }
        }

        // True while the home screen shows, the app's task behind it.
        public static bool AtHome
        {
            get { return Looper.MainLooper.Invoke(() => s_atHome); }
        }

        // The notifications posted and not yet cancelled, by id.
        internal static IReadOnlyDictionary<int, Notification> Notifications
        {
            get { return Looper.MainLooper.Invoke(() => ((NotificationManager)AppContextImpl.GetSystemService(Context.NotificationService)).Notifications.ToDictionary(n => n.Key, n => n.Value)); }
        }

        public static IReadOnlyList<Activity> Activities
        {
            get { return Looper.MainLooper.Invoke(() => s_activities.ToList()); }
        }

        // The dialog shown on top, or null.
        public static Dialog ShownDialog
        {
            get { return Looper.MainLooper.Invoke(() => s_atHome ? null : s_dialogs.LastOrDefault()); }
        }

        // Intents for other apps (a browser, a mail or store app): recorded, as none is installed here.
        public static IReadOnlyList<Intent> ExternalIntents
        {
            get { return Looper.MainLooper.Invoke(() => s_externalIntents.ToList()); }
        }

        // The class marked [Application] in the app's assembly.
        public static Type FindApplicationType(Assembly appAssembly)
        {
            return appAssembly.GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
        }

        // The activity marked [Activity(MainLauncher = true)] in the app's assembly or those it references.
        public static Type FindLauncherActivity(Assembly appAssembly)
        {
            IEnumerable<Assembly> lAssemblies = new[] { appAssembly }.Concat(appAssembly.GetReferencedAssemblies().Select(Assembly.Load).Where(a => a.GetReferencedAssemblies().Any(r => r.Name == "Android")));
            return lAssemblies.SelectMany(a => a.GetTypes()).Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        // Starts the app as Android does: the data folders, HOME and the personal (documents) folder
        // as the files folder (so Environment.SpecialFolder.Personal is <data>/files, as Xamarin
        // makes it), the Application, its OnCreate, then the launcher activity.
        public static Application Start(Type applicationType, Type launcherActivityType)
        {
            Directory.CreateDirectory(FilesFolder);
            Directory.CreateDirectory(CacheFolder);
            Directory.CreateDirectory(ExternalStorageFolder);
            System.Environment.SetEnvironmentVariable("HOME", FilesFolder);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", FilesFolder);
            System.Environment.SetEnvironmentVariable("TMPDIR", CacheFolder);
            return Looper.MainLooper.Invoke(() =>
            {
                AppContextImpl = new ContextImpl();
                Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                Application.OnCreate();
                s_launcherActivityType = launcherActivityType;
                StartActivity(Application, LauncherIntent(), -1);
                return Application;
            });
        }

        // Runs the action on the UI thread and waits for it.
        public static void Run(Action action)
        {
            Looper.MainLooper.Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T Run<T>(Func<T> function)
        {
            return Looper.MainLooper.Invoke(function);
        }

        // Waits until the UI thread and the thread pool have been quiet for a while (or the timeout).
        public static bool WaitForIdle(TimeSpan timeout)
        {
            const int QuietMillis = 300;
            Stopwatch lClock = Stopwatch.StartNew();
            long lCompleted = ThreadPool.CompletedWorkItemCount;
            int lQuietChecks = 0;
            while (lClock.Elapsed < timeout)
            {
                System.Threading.Thread.Sleep(QuietMillis / 3);
                long lNowCompleted = ThreadPool.CompletedWorkItemCount;
                bool lPoolQuiet = lNowCompleted == lCompleted && ThreadPool.PendingWorkItemCount == 0;
                lCompleted = lNowCompleted;
                lQuietChecks = lPoolQuiet && Looper.MainLooper.IsQuiet(QuietMillis) ? lQuietChecks + 1 : 0;
                if (lQuietChecks >= 3)
                {
                    return true;
                }
            }
            return false;
        }

        // "Id/loginForm_BtnLogin" style name of a resource id, or null.
        public static string ResourceName(int id)
        {
            return Android.Content.Res.ResourceTable.NameOf(id);
        }

        public static int ResourceId(string className, string name)
        {
            return Android.Content.Res.ResourceTable.IdOf(className, name);
        }

        // The back key: an open dialog is cancelled when it may be; a shown soft keyboard is hidden
        // (the focused field sees the key's down and up first, OnKeyPreIme); else the top activity hears it (not the app behind the home screen).
        public static void PressBack()
        {
            Looper.MainLooper.Post(() =>
            {
                Dialog lDialog = s_atHome ? null : s_dialogs.LastOrDefault();
                if (lDialog != null)
                {
                    if (lDialog.Cancelable)
                    {
                        lDialog.Cancel();
                    }
                    return;
                }
                Activity lActivity = ShownActivity();
                if (lActivity?.Window?.IsSoftInputShown == true)
                {
                    lActivity.Window.IsSoftInputShown = false;
                    Android.Views.View lFocused = lActivity.Window.FocusedView;
                    lFocused?.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Down, Keycode.Back));
                    lFocused?.OnKeyPreIme(Keycode.Back, new KeyEvent(KeyEventActions.Up, Keycode.Back));
                    return;
                }
                lActivity?.OnBackPressed();
            });
        }

        internal static void HideSoftInput(Android.OS.IBinder windowToken)
        {
            foreach (Activity lActivity in s_activities.Where(a => a.Window != null && a.Window.Token == windowToken))
            {
                lActivity.Window.IsSoftInputShown = false;
            }
        }

        // A tap on a view: the nearest view up the tree that takes clicks gets it (a field takes the
        // focus as well); an item of a list or grid raises the list's item click. A disabled view on
        // the way takes the tap and does nothing with it.
        internal static bool Tap(View view)
        {
            return Looper.MainLooper.Invoke(() =>
            {
                if (!view.Enabled)
                {
                    return false;
                }
                if (view.Focusable)
                {
                    view.RequestFocus();
                }
                // The one gesture a pull-to-refresh layout takes is the pull.
                if (view is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout lSwipe)
                {
                    lSwipe.Pull();
                    return true;
                }
                for (View lView = view; lView != null; lView = lView.Parent as View)
                {
                    if (!lView.Enabled)
                    {
                        return false;
                    }
                    if (lView.HasClickHandler || lView is CompoundButton)
                    {
                        // The click is its own message, as input is on Android, so an exception from
                        // its handler is an uncaught one of the UI thread.
                        View lClicked = lView;
                        Looper.MainLooper.Post(() => lClicked.PerformClick());
                        return true;
                    }
                    if (lView.Parent is AdapterView lList)
                    {
                        int lPosition = lList.IndexOfChild(lView);
                        return lList.PerformItemClick(lView, lPosition, lList.ItemIdAt(lPosition));
                    }
                }
                return view.Focusable;
            });
        }

        // A swipe on a list item (ItemTouchHelper.Left or Right): the touch helper attached to the list hears it;
        // on a pager's page, the pager turns to the next page (left) or the previous one (right).
        internal static bool Swipe(View view, int direction)
        {
            return Looper.MainLooper.Invoke(() =>
            {
                for (View lView = view; lView != null; lView = lView.Parent as View)
                {
                    if (lView is AndroidX.ViewPager.Widget.ViewPager lPager)
                    {
                        lPager.CurrentItem += direction == AndroidX.RecyclerView.Widget.ItemTouchHelper.Left ? 1 : -1;
                        return true;
                    }
                    if (lView.Parent is AndroidX.RecyclerView.Widget.RecyclerView lList)
                    {
                        AndroidX.RecyclerView.Widget.ItemTouchHelper lHelper = lList.Decorations.OfType<AndroidX.RecyclerView.Widget.ItemTouchHelper>().FirstOrDefault();
                        lHelper?.Swipe(lList.GetChildAdapterPosition(lView), direction);
                        return lHelper != null;
                    }
                }
                return false;
            });
        }

        // The page a shown web view has loaded calls object.method(argument) of the app (a JavaScript interface).
        internal static bool CallFromPage(string objectName, string method, string argument)
        {
            return Run(() => CurrentActivity?.Window.Decor.ShownDescendants().OfType<Android.Webkit.WebView>().Any(w => w.CallFromPage(objectName, method, argument)) == true);
        }

        // Typing into a field: it takes the focus, the soft keyboard shows, and its text (or a search
        // view's query) becomes the text; a number picker turns to the value typed into its field (one
        // of its shown values, or the number), a seek bar's thumb is dragged to the number.
        internal static void Type(View view, string text)
        {
            Run(() =>
            {
                view.RequestFocus();
                if (view.Window != null)
                {
                    view.Window.IsSoftInputShown = true;
                }
                if (view is SearchView lSearch)
                {
                    lSearch.SetQuery(text, false);
                }
                else if (view is NumberPicker lPicker)
                {
                    lPicker.Pick(lPicker.DisplayedValues == null ? int.Parse(text) : lPicker.MinValue + Array.IndexOf(lPicker.DisplayedValues, text));
                }
                else if (view is SeekBar lSeekBar)
                {
                    lSeekBar.Drag(int.Parse(text));
                }
                else
                {
                    ((TextView)view).Text = text;
                }
            });
        }

        // Toasts shown since the last call.
        internal static IReadOnlyList<Toast> TakeToasts()
        {
            return Looper.MainLooper.Invoke(() =>
            {
                List<Toast> lToasts = s_toasts.ToList();
                s_toasts.Clear();
                return lToasts;
            });
        }

        internal static void ReportUncaughtException(System.Exception exception)
        {
            LastUncaughtException = exception;
            Console.Error.WriteLine("FATAL EXCEPTION: main");
            Console.Error.WriteLine(exception);
            AndroidEnvironment.RaiseUnhandled(exception);
        }

        internal static void ShowDialog(Dialog dialog)
        {
            Looper.MainLooper.Run(() =>
            {
                if (!s_dialogs.Contains(dialog))
                {
                    s_dialogs.Add(dialog);
                }
            });
        }

        internal static void RemoveDialog(Dialog dialog)
        {
            Looper.MainLooper.Run(() => s_dialogs.Remove(dialog));
        }

        internal static void ShowToast(Toast toast)
        {
            Looper.MainLooper.Run(() => s_toasts.Add(toast));
        }

        // Context.StartActivity: an intent naming an activity class starts it (after the caller's
        // current message, as on Android); any other intent is for another app and is recorded.
        internal static void StartActivity(Context caller, Intent intent, int requestCode)
        {
            if (intent.ComponentType == null)
            {
                Looper.MainLooper.Run(() => s_externalIntents.Add(intent));
                return;
            }
            if (!typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.ComponentType.FullName);
            }
            Activity lCaller = caller as Activity;
            int lTaskClears = s_taskClears;
            Looper.MainLooper.Post(() =>
            {
                if (lTaskClears == s_taskClears)
                {
                    Launch(lCaller, intent, requestCode);
                }
            });
        }

        private static void Launch(Activity caller, Intent intent, int requestCode)
        {
            Activity lPrevious = s_activities.LastOrDefault();
            List<Activity> lToFinish = new List<Activity>();
            if (intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                lToFinish.AddRange(s_activities);
                s_unlaunched.Clear();
            }
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) || intent.Flags.HasFlag(ActivityFlags.ReorderToFront))
            {
                int lIndex = s_activities.FindLastIndex(a => a.GetType() == intent.ComponentType && !a.IsFinishing);
                if (lIndex >= 0 && intent.Flags.HasFlag(ActivityFlags.ClearTop))
                {
                    lToFinish.AddRange(s_activities.Skip(lIndex));
                }
                else if (lIndex >= 0)
                {
                    Activity lExisting = s_activities[lIndex];
                    if (lExisting != lPrevious)
                    {
                        s_activities.RemoveAt(lIndex);
                        s_activities.Add(lExisting);
                        lPrevious?.PerformPause();
                        lExisting.PerformStart();
                        lExisting.PerformResume();
                        StopIfHidden(lPrevious);
                    }
                    return;
                }
            }

            Activity lActivity = (Activity)Activator.CreateInstance(intent.ComponentType);
            bool lNoHistory = intent.Flags.HasFlag(ActivityFlags.NoHistory) || intent.ComponentType.GetCustomAttribute<ActivityAttribute>()?.NoHistory == true;
            lActivity.Attach(Application, intent, requestCode >= 0 ? caller : null, requestCode, lNoHistory);
            s_activities.Add(lActivity);
            lPrevious?.PerformPause();
            lActivity.PerformCreate(null);
            if (!lActivity.IsFinishing)
            {
                lActivity.PerformStart();
            }
            if (!lActivity.IsFinishing)
            {
                lActivity.PerformResume();
            }
            StopIfHidden(lPrevious);
            foreach (Activity lOld in lToFinish)
            {
                lOld.Finish();
            }
        }

        // TaskStackBuilder.StartActivities: as on Android, the task is cleared and only the last intent's activity is created;
        // those under it are created when Back reaches them.
        internal static void StartTaskStack(Context caller, IList<Intent> intents)
        {
            Activity lCaller = caller as Activity;
            int lTaskClears = ++s_taskClears;
            Looper.MainLooper.Post(() =>
            {
                if (lTaskClears != s_taskClears)
                {
                    return;
                }
                foreach (Activity lOld in s_activities.ToList())
                {
                    lOld.Finish();
                }
                s_unlaunched.Clear();
                s_unlaunched.AddRange(intents.Take(intents.Count - 1));
                Launch(lCaller, intents.Last(), -1);
            });
        }

        // The activity under a finished one that is not created yet: as on Android, it is created only if it is still
        // on top once the messages sent meanwhile (an activity the finished one started) have run.
        private static void LaunchUnlaunched()
        {
            if (s_atHome || s_unlaunched.Count == 0 || s_activities.Any(a => !a.IsFinishing))
            {
                return;
            }
            Intent lIntent = s_unlaunched.Last();
            s_unlaunched.RemoveAt(s_unlaunched.Count - 1);
            Launch(null, lIntent, -1);
        }

        private static void StopIfHidden(Activity activity)
        {
            if (activity == null || activity.IsFinishing || s_activities.LastOrDefault() == activity)
            {
                return;
            }
            activity.PerformStop();
            if (activity.NoHistory)
            {
                activity.Finish();
            }
        }

        // Activity.Finish: the activity leaves the stack; the one below comes back and gets the result.
        internal static void FinishActivity(Activity activity)
        {
            Looper.MainLooper.Post(() =>
            {
                int lIndex = s_activities.IndexOf(activity);
                if (lIndex < 0)
                {
                    return;
                }
                bool lWasTop = lIndex == s_activities.Count - 1;
                s_activities.RemoveAt(lIndex);
                activity.PerformPause();
                if (activity.ResultTo != null && !activity.ResultTo.IsDestroyed)
                {
                    activity.ResultTo.AddPendingResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                }
                if (lWasTop)
                {
                    Activity lNext = s_activities.LastOrDefault(a => !a.IsFinishing);
                    if (lNext != null && !s_atHome)
                    {
                        lNext.PerformStart();
                        lNext.PerformResume();
                    }
                    else if (lNext == null && s_unlaunched.Count > 0)
                    {
                        Looper.MainLooper.Post(LaunchUnlaunched);
                    }
                }
                Action lStop = () =>
                {
                    activity.PerformStop();
                    activity.PerformDestroy();
                    s_dialogs.RemoveAll(d => d.OwnerActivity == activity);
                };
                // With none of the app's activities left, Android stops the last one only once the home screen has come
                // up (here a second later), so an activity the app starts meanwhile keeps it in the foreground.
                if (s_activities.All(a => a.IsFinishing))
                {
                    Looper.MainLooper.Post(lStop, 1000);
                }
                else
                {
                    lStop();
                }
            });
        }

        // Context.StartService / BindService: one instance of each service, created on first use.
        internal static ComponentName StartService(Intent intent)
        {
            Looper.MainLooper.Post(() => ServiceFor(intent)?.OnStartCommand(intent, 0, 1));
            return intent.Component;
        }

        internal static bool BindService(Intent intent, IServiceConnection connection)
        {
            Looper.MainLooper.Post(() =>
            {
                Service lService = ServiceFor(intent);
                IBinder lBinder = lService?.OnBind(intent);
                if (lBinder != null)
                {
                    connection.OnServiceConnected(intent.Component, lBinder);
                }
            });
            return intent.ComponentType != null;
        }

        private static Service ServiceFor(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                return null;
            }
            if (!s_services.TryGetValue(intent.ComponentType, out Service lService))
            {
                lService = (Service)Activator.CreateInstance(intent.ComponentType);
                lService.Attach(Application);
                s_services[intent.ComponentType] = lService;
                lService.OnCreate();
            }
            return lService;
        }

        // A layout pass for the activity's window after the current message: adapter views ask their
        // adapters for item views, then global-layout listeners hear of it.
        internal static void ScheduleTraversal(Window window)
        {
            if (window == null || window.TraversalScheduled)
            {
                return;
            }
            window.TraversalScheduled = true;
            Looper.MainLooper.Post(() =>
            {
                window.TraversalScheduled = false;
                window.PerformTraversal();
            });
        }

        // The items the host can choose on the current screen: the options menu (with "home" when
        // the action bar shows it) and the menus of the navigation views in the content.
        internal static IReadOnlyList<IMenuItem> MenuItems()
        {
            return Looper.MainLooper.Invoke(() =>
            {
                Activity lActivity = ShownActivity();
                return lActivity == null ? new List<IMenuItem>() : lActivity.ChoosableMenuItems();
            });
        }

        // Chooses a menu item of the current screen by id, as a tap on it would.
        internal static bool SelectMenuItem(int itemId)
        {
            return Looper.MainLooper.Invoke(() =>
            {
                Activity lActivity = ShownActivity();
                return lActivity != null && lActivity.SelectMenuItem(itemId);
            });
        }

        private static Activity ShownActivity()
        {
            return s_atHome ? null : s_activities.LastOrDefault(a => !a.IsFinishing);
        }

        private static Intent LauncherIntent()
        {
            return new Intent(Application, s_launcherActivityType).SetAction("android.intent.action.MAIN");
        }

        // The home key: the activity on the screen pauses and stops; the app's task stays behind the home screen.
        internal static void PressHome()
        {
            Looper.MainLooper.Post(() =>
            {
                Activity lActivity = ShownActivity();
                s_atHome = true;
                lActivity?.PerformPause();
                lActivity?.PerformStop();
            });
        }

        // The launcher icon: the app's task comes back with the activity on its top, or the launcher activity starts when none is left.
        internal static void PressLauncherIcon()
        {
            Looper.MainLooper.Post(() =>
            {
                s_atHome = false;
                Activity lActivity = s_activities.LastOrDefault(a => !a.IsFinishing);
                if (lActivity == null)
                {
                    StartActivity(Application, LauncherIntent(), -1);
                    return;
                }
                lActivity.PerformStart();
                lActivity.PerformResume();
            });
        }

        // A tap on a posted notification: the intents the app gave it start in order (the last on top), and an
        // auto-cancel one is removed. False when no such notification is shown.
        internal static bool TapNotification(int id)
        {
            return Looper.MainLooper.Invoke(() =>
            {
                NotificationManager lManager = (NotificationManager)AppContextImpl.GetSystemService(Context.NotificationService);
                if (!lManager.Notifications.TryGetValue(id, out Notification lNotification))
                {
                    return false;
                }
                if (lNotification.AutoCancel)
                {
                    lManager.Cancel(id);
                }
                s_atHome = false;
                foreach (Intent lIntent in lNotification.ContentIntent?.Intents ?? new Intent[0])
                {
                    StartActivity(Application, lIntent, -1);
                }
                return true;
            });
        }

        // A tap on a push notification: the launcher activity starts with the push's data as its extras.
        internal static void OpenPush(IEnumerable<KeyValuePair<string, string>> data)
        {
            Looper.MainLooper.Post(() =>
            {
                s_atHome = false;
                Intent lIntent = LauncherIntent();
                foreach (KeyValuePair<string, string> lValue in data)
                {
                    lIntent.PutExtra(lValue.Key, lValue.Value);
                }
                StartActivity(Application, lIntent, -1);
            });
        }
    }
}
