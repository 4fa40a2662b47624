// Stand-in for the Android platform (no Android here): Java.Lang.Thread, one object per running thread,
// so that Looper.MainLooper.Thread == Thread.CurrentThread() holds on the UI thread.
using System.Threading;

namespace Java.Lang
{
    public class Thread : Object
    {
        private static readonly ThreadLocal<Thread> s_current = new ThreadLocal<Thread>(() => new Thread());

        private Thread()
        {
        }

        public static Thread CurrentThread()
        {
            return s_current.Value;
        }
    }
}
