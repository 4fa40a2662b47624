// Stand-in for the Android platform (no Android here): the Android.Content.PM types the app uses.
using System;

namespace Android.Content.PM
{
    public class ApplicationInfo : Java.Lang.Object
    {
        public ApplicationInfoFlags Flags { get; set; }
    }

    [Flags]
    public enum ApplicationInfoFlags
    {
        Debuggable = 0x2,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        FullSensor = 10,
    }
}
