// Stand-in for the Android platform (no Android here): Java.Lang.IRunnable and Runnable.
using System;

namespace Java.Lang
{
    public interface IRunnable : Android.Runtime.IJavaObject
    {
        void Run();
    }

    public sealed class Runnable : Object, IRunnable
    {
        private readonly Action m_action;

        public Runnable(Action handler)
        {
            m_action = handler;
        }

        public void Run()
        {
            m_action?.Invoke();
        }
    }
}
