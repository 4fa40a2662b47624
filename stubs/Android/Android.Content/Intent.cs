// Stand-in for the Android platform (no Android here): Android.Content.Intent, IntentFilter and
// ComponentName. An explicit intent names its activity or service class; the platform creates it.
using System;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string ActionMediaButton = "android.intent.action.MEDIA_BUTTON";

        public Intent()
        {
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
            // The class name here is the .NET full type name, while on Android under Xamarin it is
            // the name of the Java class the type is registered as, so the two can differ.
            Component = new ComponentName(packageContext.PackageName, type.FullName);
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        internal Type ComponentType { get; }

        public ComponentName Component { get; }

        public string Action { get; private set; }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public string DataString
        {
            get { return Data?.ToString(); }
        }

        public Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public bool HasExtra(string name)
        {
            return Extras != null && Extras.ContainsKey(name);
        }

        public bool GetBooleanExtra(string name, bool defaultValue)
        {
            return Extras?.Value(name) is bool lValue ? lValue : defaultValue;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras?.Value(name) is int lValue ? lValue : defaultValue;
        }

        public string GetStringExtra(string name)
        {
            return Extras?.Value(name) as string;
        }

        public Intent PutExtra(string name, bool value)
        {
            return PutValue(name, value);
        }

        public Intent PutExtra(string name, int value)
        {
            return PutValue(name, value);
        }

        public Intent PutExtra(string name, string value)
        {
            return PutValue(name, value);
        }

        private Intent PutValue(string name, object value)
        {
            Extras = Extras ?? new Bundle();
            Extras.Put(name, value);
            return this;
        }

        public override string ToString()
        {
            return "Intent { " + (Action != null ? "act=" + Action + " " : "") + (Data != null ? "dat=" + Data + " " : "") + (Component != null ? "cmp=" + Component.ClassName + " " : "") + "}";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public IntentFilter(string action)
        {
            Action = action;
        }

        internal string Action { get; }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ClearTask = 0x8000,
        NoAnimation = 0x10000,
        ReorderToFront = 0x20000,
        NewDocument = 0x80000,
        ClearTop = 0x4000000,
        MultipleTask = 0x8000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }
}
