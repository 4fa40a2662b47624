// Stand-in for the Android platform (no Android here): Java.IO.OutputStream and FileOutputStream,
// written through a .NET stream.
using System.IO;

namespace Java.IO
{
    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);
    }

    public class FileOutputStream : OutputStream
    {
        private readonly FileStream m_stream;

        public FileOutputStream(string name)
        {
            m_stream = new FileStream(name, FileMode.Create, FileAccess.Write);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            m_stream.Dispose();
            base.Dispose(disposing);
        }
    }
}
