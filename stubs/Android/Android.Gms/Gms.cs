// Stand-in for Google Play services on the Android platform (no Android here): there are no Play
// services on this machine, so the availability check answers SERVICE_MISSING; a task is one that
// has completed with its result (Firebase's push token).
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Common
{
    public class ConnectionResult : Java.Lang.Object
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability()
        {
        }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.ServiceMissing;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return errorCode == ConnectionResult.ServiceMissing;
        }

        public string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
        }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener : IJavaObject
    {
        void OnComplete(Task task);
    }

    // A finished task; its listeners hear of it on the UI thread, as Play services call them.
    public abstract class Task : Java.Lang.Object
    {
        public abstract bool IsSuccessful { get; }

        public abstract Java.Lang.Object Result { get; }

        public abstract Java.Lang.Exception Exception { get; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Looper.MainLooper.Post(() => listener.OnComplete(this));
            return this;
        }
    }

    internal sealed class CompletedTask : Task
    {
        private readonly Java.Lang.Object m_result;

        internal CompletedTask(Java.Lang.Object result)
        {
            m_result = result;
        }

        public override bool IsSuccessful
        {
            get { return true; }
        }

        public override Java.Lang.Object Result
        {
            get { return m_result; }
        }

        public override Java.Lang.Exception Exception
        {
            get { return null; }
        }
    }
}
