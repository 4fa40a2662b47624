// Stand-in for the Android platform (no Android here): the app's one real context, as
// android.app.ContextImpl is on a device. Activities, services and the application wrap it.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Media;
using Android.Telephony;
using Android.Views.InputMethods;

namespace Android.App
{
    internal sealed class ContextImpl : Context
    {
        private readonly Dictionary<string, SharedPreferencesImpl> m_preferences = new Dictionary<string, SharedPreferencesImpl>();
        private readonly Dictionary<string, Java.Lang.Object> m_services = new Dictionary<string, Java.Lang.Object>();
        private readonly Resources m_resources = new Resources();
        private readonly AssetManager m_assets = new AssetManager();
        private readonly ApplicationInfo m_applicationInfo = new ApplicationInfo();
        private readonly string m_packageName;

        // The package name is the one in the app's manifest beside the program, when there is one.
        internal ContextImpl()
        {
            string lManifest = Path.Combine(System.AppContext.BaseDirectory, "AndroidManifest.xml");
            // Without a manifest the package name is the fixed "app". Android takes it from the
            // installed package.
            m_packageName = File.Exists(lManifest) ? (string)XDocument.Load(lManifest).Root.Attribute("package") : "app";
        }

        public override Context ApplicationContext
        {
            get { return Application.Context; }
        }

        public override ApplicationInfo ApplicationInfo
        {
            get { return m_applicationInfo; }
        }

        public override AssetManager Assets
        {
            get { return m_assets; }
        }

        public override Resources Resources
        {
            get { return m_resources; }
        }

        public override string PackageName
        {
            get { return m_packageName; }
        }

        public override bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            // The bind flags are ignored here, where Android uses them, for example to create the
            // service on demand.
            return ActivityThread.BindService(service, conn);
        }

        /// <summary>
        /// An empty body in this stub. Android disconnects the connection and may stop a bound
        /// service.
        /// </summary>
        public override void UnbindService(IServiceConnection conn)
        {
        }

        public override ComponentName StartService(Intent service)
        {
            return ActivityThread.StartService(service);
        }

        public override void StartActivity(Intent intent)
        {
            ActivityThread.StartActivity(this, intent, -1);
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            lock (m_services)
            {
                if (!m_services.TryGetValue(name, out Java.Lang.Object lService))
                {
                    lService = CreateSystemService(name);
                    m_services[name] = lService;
                }
                return lService;
            }
        }

        private static Java.Lang.Object CreateSystemService(string name)
        {
            switch (name)
            {
                case AudioService:
                    return new AudioManager();
                case InputMethodService:
                    return new InputMethodManager();
                case NotificationService:
                    return new NotificationManager();
                case TelephonyService:
                    return new TelephonyManager();
                // Any name outside these four gives null here, and that null is cached, where
                // Android gives a manager for each of its system services.
                default:
                    return null;
            }
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (m_preferences)
            {
                if (!m_preferences.TryGetValue(name, out SharedPreferencesImpl lPreferences))
                {
                    lPreferences = new SharedPreferencesImpl(Path.Combine(ActivityThread.SharedPreferencesFolder, name + ".xml"));
                    m_preferences[name] = lPreferences;
                }
                return lPreferences;
            }
        }

        // Only the sticky battery broadcast is asked for: the battery of this machine is full.
        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (filter.Action == Intent.ActionBatteryChanged)
            {
                return new Intent(Intent.ActionBatteryChanged).PutExtra(Android.OS.BatteryManager.ExtraLevel, 100).PutExtra(Android.OS.BatteryManager.ExtraScale, 100);
            }
            // For any other filter nothing is registered and the receiver is never called. Android
            // registers it and returns the last sticky intent that matches, if there is one.
            return null;
        }
    }
}
