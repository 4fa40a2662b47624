// Stand-in for the Android platform (no Android here): the Android.Util types the app uses. The
// display is a fixed phone: 1080 x 1920 pixels at 420 dpi (density 2.625), or with Tablet set (by the
// host) a 10-inch tablet: 1600 x 2560 pixels at 320 dpi (density 2).
using System;

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
            SetToDefaults();
        }

        public float Density { get; set; }

        public int DensityDpi { get; set; }

        public int HeightPixels { get; set; }

        public int WidthPixels { get; set; }

        internal static bool Tablet { get; set; }

        internal void SetToDefaults()
        {
            WidthPixels = Tablet ? 1600 : 1080;
            HeightPixels = Tablet ? 2560 : 1920;
            DensityDpi = Tablet ? 320 : 420;
            Density = Tablet ? 2f : 2.625f;
        }
    }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        // The attribute's text by its local name (the namespace is not checked), or null.
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            return unit == ComplexUnitType.Px ? value : value * metrics.Density;
        }
    }

    // Log lines go to the standard error stream, as logcat would show them.
    public sealed class Log : Java.Lang.Object
    {
        public static int Error(string tag, string msg)
        {
            Console.Error.WriteLine("E/" + tag + ": " + msg);
            return 0;
        }

        public static int Error(string tag, string format, params object[] args)
        {
            string lMessage = args.Length == 0 ? format : format + " " + string.Join(" ", args);
            return Error(tag, lMessage);
        }
    }
}
