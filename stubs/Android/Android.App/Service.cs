// Stand-in for the Android platform (no Android here): Android.App.Service. The platform creates one
// instance of a service class when it is first started or bound, on the UI thread.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        protected Service() : base(null)
        {
        }

        public Application Application { get; private set; }

        internal void Attach(Application application)
        {
            AttachBaseContext(application.BaseContext);
            Application = application;
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2,
    }

    [System.Flags]
    public enum StartCommandFlags
    {
        Redelivery = 0x1,
        Retry = 0x2,
    }
}
