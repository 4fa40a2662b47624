// Stand-in for the Android platform (no Android here): Android.Content.Context and ContextWrapper.
// The work is done by the app's one ContextImpl (Android.App); activities, services and the
// application wrap it, as on Android.
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content
{
    /// <summary>
    /// Context declares the calls as abstract, and ContextWrapper passes each one to its
    /// BaseContext. A wrapper built with a null base, as Service is until Attach, therefore fails
    /// on any call until AttachBaseContext sets one.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string TelephonyService = "phone";

        public abstract Context ApplicationContext { get; }

        public abstract ApplicationInfo ApplicationInfo { get; }

        public abstract AssetManager Assets { get; }

        public abstract Resources Resources { get; }

        public abstract string PackageName { get; }

        public abstract bool BindService(Intent service, IServiceConnection conn, Bind flags);

        public abstract void UnbindService(IServiceConnection conn);

        public abstract ComponentName StartService(Intent service);

        public abstract void StartActivity(Intent intent);

        public abstract Java.Lang.Object GetSystemService(string name);

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);

        public Drawable GetDrawable(int id)
        {
            return Resources.GetDrawable(id, null);
        }

        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs)
        {
            return Resources.ObtainAttributes(set, attrs);
        }
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context baseContext)
        {
            BaseContext = baseContext;
        }

        public Context BaseContext { get; private set; }

        public override Context ApplicationContext
        {
            get { return BaseContext.ApplicationContext; }
        }

        public override ApplicationInfo ApplicationInfo
        {
            get { return BaseContext.ApplicationInfo; }
        }

        public override AssetManager Assets
        {
            get { return BaseContext.Assets; }
        }

        public override Resources Resources
        {
            get { return BaseContext.Resources; }
        }

        public override string PackageName
        {
            get { return BaseContext.PackageName; }
        }

        public override bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            return BaseContext.BindService(service, conn, flags);
        }

        public override void UnbindService(IServiceConnection conn)
        {
            BaseContext.UnbindService(conn);
        }

        public override ComponentName StartService(Intent service)
        {
            return BaseContext.StartService(service);
        }

        public override void StartActivity(Intent intent)
        {
            BaseContext.StartActivity(intent);
        }

        public override Java.Lang.Object GetSystemService(string name)
        {
            return BaseContext.GetSystemService(name);
        }

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            return BaseContext.GetSharedPreferences(name, mode);
        }

        public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            return BaseContext.RegisterReceiver(receiver, filter);
        }

        /// <summary>
        /// Replaces any base already set; Android's attachBaseContext throws IllegalStateException
        /// when a base is already set.
        /// </summary>
        internal void AttachBaseContext(Context baseContext)
        {
            BaseContext = baseContext;
        }
    }
}
