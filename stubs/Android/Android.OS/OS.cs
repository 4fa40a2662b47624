// Stand-in for the Android platform (no Android here): the smaller Android.OS types the app uses.
using System.IO;

namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
    }

    public class Environment : Java.Lang.Object
    {
        // The external storage folder lies in the host's data folder, beside files/ and cache/.
        public static Java.IO.File ExternalStorageDirectory
        {
            get { return new Java.IO.File(Android.App.ActivityThread.ExternalStorageFolder); }
        }
    }

    public class StatFs : Java.Lang.Object
    {
        private const long BlockSize = 4096;
        private readonly string m_path;

        public StatFs(string path)
        {
            m_path = path;
        }

        public long AvailableBlocksLong
        {
            get { return new DriveInfo(Path.GetFullPath(m_path)).AvailableFreeSpace / BlockSize; }
        }

        public long BlockSizeLong
        {
            get { return BlockSize; }
        }
    }
}
