// Stand-in for the Android platform (no Android here): Android.OS.Looper, the one UI-thread message
// loop. Everything the platform does for the app (lifecycle calls, layout passes, clicks, dialogs,
// RunOnUiThread, await continuations) runs as a message on this thread, one at a time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    /// <summary>
    /// Messages run on a .NET background thread named main, which starts the first time MainLooper
    /// is read, rather than on the process's main thread as in Android; a SynchronizationContext
    /// installed there sends awaits back to it.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> s_main = new Lazy<Looper>(() => new Looper());

        private readonly object m_lock = new object();
        private readonly List<QueuedMessage> m_queue = new List<QueuedMessage>();
        private readonly Stopwatch m_clock = Stopwatch.StartNew();
        private readonly System.Threading.Thread m_thread;
        private bool m_running;
        private long m_lastRunMillis;

        private Looper()
        {
            using (ManualResetEventSlim lStarted = new ManualResetEventSlim())
            {
                m_thread = new System.Threading.Thread(() => Loop(lStarted)) { IsBackground = true, Name = "main" };
                m_thread.Start();
                lStarted.Wait();
            }
        }

        public static Looper MainLooper
        {
            get { return s_main.Value; }
        }

        public static Looper MyLooper()
        {
            // Gives a looper only on that thread, and null before MainLooper was first read;
            // Android returns the looper prepared for any thread, and the main looper exists
            // before app code runs.
            return s_main.IsValueCreated && System.Threading.Thread.CurrentThread == s_main.Value.m_thread ? s_main.Value : null;
        }

        public Java.Lang.Thread Thread { get; private set; }

        internal bool IsCurrentThread
        {
            get { return System.Threading.Thread.CurrentThread == m_thread; }
        }

        // Runs the action now when on the UI thread, else after the current message.
        internal void Run(Action action)
        {
            if (IsCurrentThread)
            {
                action();
            }
            else
            {
                Post(action);
            }
        }

        internal void Post(Action action, long delayMillis = 0)
        {
            lock (m_lock)
            {
                QueuedMessage lMessage = new QueuedMessage(m_clock.ElapsedMilliseconds + Math.Max(0, delayMillis), action);
                int lIndex = m_queue.FindIndex(m => m.Due > lMessage.Due);
                m_queue.Insert(lIndex < 0 ? m_queue.Count : lIndex, lMessage);
                Monitor.PulseAll(m_lock);
            }
        }

        // Runs the function on the UI thread and waits for its result (inline when already there).
        internal T Invoke<T>(Func<T> function)
        {
            if (IsCurrentThread)
            {
                return function();
            }
            T lResult = default;
            System.Exception lError = null;
            using (ManualResetEventSlim lDone = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try
                    {
                        lResult = function();
                    }
                    catch (System.Exception ex)
                    {
                        lError = ex;
                    }
                    finally
                    {
                        lDone.Set();
                    }
                });
                lDone.Wait();
            }
            if (lError != null)
            {
                ExceptionDispatchInfo.Capture(lError).Throw();
            }
            return lResult;
        }

        // True when no message ran for quietMillis and none is due within quietMillis.
        internal bool IsQuiet(long quietMillis)
        {
            lock (m_lock)
            {
                long lNow = m_clock.ElapsedMilliseconds;
                bool lNothingDue = m_queue.Count == 0 || m_queue[0].Due > lNow + quietMillis;
                return !m_running && lNothingDue && lNow - m_lastRunMillis >= quietMillis;
            }
        }

        private void Loop(ManualResetEventSlim started)
        {
            Thread = Java.Lang.Thread.CurrentThread();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            started.Set();
            while (true)
            {
                Action lNext;
                lock (m_lock)
                {
                    while (true)
                    {
                        long lNow = m_clock.ElapsedMilliseconds;
                        if (m_queue.Count > 0 && m_queue[0].Due <= lNow)
                        {
                            lNext = m_queue[0].Action;
                            m_queue.RemoveAt(0);
                            m_running = true;
                            break;
                        }
                        if (m_queue.Count > 0)
                        {
                            Monitor.Wait(m_lock, (int)Math.Min(m_queue[0].Due - lNow, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(m_lock);
                        }
                    }
                }
                try
                {
                    lNext();
                }
                catch (System.Exception ex)
                {
                    Android.App.ActivityThread.ReportUncaughtException(ex);
                }
                finally
                {
                    lock (m_lock)
                    {
                        m_running = false;
                        m_lastRunMillis = m_clock.ElapsedMilliseconds;
                    }
                }
            }
        }

        private sealed class QueuedMessage
        {
            internal QueuedMessage(long due, Action action)
            {
                Due = due;
                Action = action;
            }

            internal long Due { get; }

            internal Action Action { get; }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper m_looper;

            internal LooperSynchronizationContext(Looper looper)
            {
                m_looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                m_looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                m_looper.Invoke<object>(() =>
                {
                    d(state);
                    return null;
                });
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    public sealed class Message : Java.Lang.Object
    {
        internal Message(Action<Message> target)
        {
            Target = target;
        }

        internal Action<Message> Target { get; }

        public Java.Lang.Object Obj { get; set; }

        public void SendToTarget()
        {
            // Always posts to the main looper and calls the Target delegate, where Android
            // delivers to the Handler that the message was obtained from.
            Looper.MainLooper.Post(() => Target?.Invoke(this));
        }
    }
}
