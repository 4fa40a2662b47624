// Stand-in for the Android platform (no Android here): the smaller Android.Content types the app uses.
using System;

namespace Android.Content
{
    /// <summary>
    /// Declares small Content types by shape only: callback interfaces, event arguments, abstract
    /// receiver and provider bases, an empty ClipData, and attributes that only store what they are
    /// given.
    /// </summary>
    public interface IServiceConnection : Android.Runtime.IJavaObject
    {
        void OnServiceConnected(ComponentName name, Android.OS.IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();

        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
    }

    public class ClipData : Java.Lang.Object
    {
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    [Flags]
    public enum Bind
    {
        AutoCreate = 0x1,
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities)
        {
            Authorities = authorities;
        }

        public string[] Authorities { get; }

        public bool Exported { get; set; }

        public bool GrantUriPermissions { get; set; }

        public string Name { get; set; }
    }
}
