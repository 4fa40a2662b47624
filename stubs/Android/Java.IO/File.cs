// Stand-in for the Android platform (no Android here): Java.IO.File, a path on this machine.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public File(File parent, string child)
        {
            Path = System.IO.Path.Combine(parent.Path, child);
        }

        public string Path { get; }

        public string AbsolutePath
        {
            // GetFullPath also removes . and .. segments, which Java's getAbsolutePath leaves in
            // place.
            get { return System.IO.Path.GetFullPath(Path); }
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }
            if (System.IO.Directory.Exists(Path) && System.IO.Directory.GetFileSystemEntries(Path).Length == 0)
            {
                System.IO.Directory.Delete(Path);
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return Path;
        }
    }
}
