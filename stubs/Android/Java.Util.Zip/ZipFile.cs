// Stand-in for the Android platform (no Android here): Java.Util.Zip.ZipFile and ZipEntry, read with
// System.IO.Compression.
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Java.Util.Zip
{
    public class ZipFile : Java.Lang.Object
    {
        private readonly ZipArchive m_archive;

        public ZipFile(string name)
        {
            m_archive = System.IO.Compression.ZipFile.OpenRead(name);
        }

        public IEnumeration Entries()
        {
            return new Enumeration(m_archive.Entries.Select(e => new ZipEntry(e)));
        }

        public Stream GetInputStream(ZipEntry entry)
        {
            return entry.Entry.Open();
        }

        public int Size()
        {
            return m_archive.Entries.Count;
        }

        protected override void Dispose(bool disposing)
        {
            m_archive.Dispose();
            base.Dispose(disposing);
        }
    }

    public class ZipEntry : Java.Lang.Object
    {
        internal ZipEntry(ZipArchiveEntry entry)
        {
            Entry = entry;
        }

        internal ZipArchiveEntry Entry { get; }

        public string Name
        {
            get { return Entry.FullName; }
        }

        public bool IsDirectory
        {
            get { return Entry.FullName.EndsWith("/"); }
        }
    }
}
