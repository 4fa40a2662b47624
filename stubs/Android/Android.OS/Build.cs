// Stand-in for the Android platform (no Android here): Android.OS.Build, the device description.
// The values say that this is no device: the AOSP "unknown"/"generic" values and API level 29.
using System.Runtime.InteropServices;

namespace Android.OS
{
    public class Build : Java.Lang.Object
    {
        public static string Bootloader
        {
            get { return "unknown"; }
        }

        public static string Brand
        {
            get { return "generic"; }
        }

        public static string Device
        {
            get { return "generic"; }
        }

        public static string Display
        {
            get { return "Android stand-in on " + RuntimeInformation.OSDescription; }
        }

        public static string Manufacturer
        {
            get { return "unknown"; }
        }

        public class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.Q; }
            }
        }

        public class VERSION_CODES : Java.Lang.Object
        {
            public const int O = 26;
        }
    }

    public enum BuildVersionCodes
    {
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
    }
}
