// Stand-in for the Android platform (no Android here): Android.Runtime, the bridge types of the
// Xamarin binding. There is no Java side, so handles are plain values and casts are .NET casts.
using System;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return (TResult)instance;
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        // Called by the UI loop for an exception that escapes a message; true when a handler took it.
        internal static bool RaiseUnhandled(Exception exception)
        {
            EventHandler<RaiseThrowableEventArgs> lHandler = UnhandledExceptionRaiser;
            if (lHandler == null)
            {
                return false;
            }
            RaiseThrowableEventArgs lArgs = new RaiseThrowableEventArgs(exception);
            lHandler(null, lArgs);
            return lArgs.Handled;
        }
    }

    public static class ResourceIdManager
    {
        // Ids come from the app's generated Resource class as they are; nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}
