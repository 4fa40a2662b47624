using System.Threading.Tasks;

namespace MelviTec
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited. A fault is observed here and logged, so it is
        /// neither lost silently nor raised as an unobserved task exception.
        /// </summary>
        public static void Forget(this Task aTask)
        {
            aTask.ContinueWith(x => AppLogger.Warn("Forgotten task failed: " + x.Exception.ToString()), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
