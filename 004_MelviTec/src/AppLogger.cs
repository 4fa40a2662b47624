/*
 * Wraps Logger with optional console echoing and a login-name prefix. The Caller attributes are
 * filled at each AppLogger call site and forwarded, so Logger records the caller of AppLogger
 * rather than this class. Error entries trigger an immediate flush.
 */
using System.Runtime.CompilerServices;

namespace MelviTec
{
    /// <summary>
    /// The application logger class, which is a wrapper to Logger
    /// </summary>
    public static class AppLogger
    {
        /// <summary>
        /// Flushes the logs from memory into the database
        /// </summary>
        public static void FlushLogs()
        {
            // Debug never flushes, so calling FlushLogs from Error does not recurse.
            AppLogger.Debug("Flushing the logs to the database.");
            Logger.FlushLogs();
        }

        /// <summary>
        /// The console gets the bare message, while Logger gets it prefixed. For example, message
        /// "Sync done" with LoginName "abc" is stored as "[abc] Sync done".
        /// </summary>
        public static void Debug(string aMessage, [CallerMemberName]string aCallerMemberName = "", [CallerFilePath]string aCallerFilePath = "", [CallerLineNumber]int aCallerLineNumber = 0)
        {
            if (AppConfig.OutputLogToConsole)
            {
                Utility.WriteToConsole(aMessage);
            }

            if (AppSession.LoggedInUser != null)
            {
                Logger.Debug(string.Format("[{0}] {1}", AppSession.LoggedInUser.LoginName, aMessage), aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
            else
            {
                Logger.Debug(aMessage, aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
        }

        public static void Info(string aMessage, [CallerMemberName]string aCallerMemberName = "", [CallerFilePath]string aCallerFilePath = "", [CallerLineNumber]int aCallerLineNumber = 0)
        {
            if (AppConfig.OutputLogToConsole)
            {
                Utility.WriteToConsole(aMessage);
            }

            if (AppSession.LoggedInUser != null)
            {
                Logger.Info(string.Format("[{0}] {1}", AppSession.LoggedInUser.LoginName, aMessage), aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
            else
            {
                Logger.Info(aMessage, aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
        }

        public static void Warn(string aMessage, [CallerMemberName]string aCallerMemberName = "", [CallerFilePath]string aCallerFilePath = "", [CallerLineNumber]int aCallerLineNumber = 0)
        {
            if (AppConfig.OutputLogToConsole)
            {
                Utility.WriteToConsole(aMessage);
            }

            if (AppSession.LoggedInUser != null)
            {
                Logger.Warn(string.Format("[{0}] {1}", AppSession.LoggedInUser.LoginName, aMessage), aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
            else
            {
                Logger.Warn(aMessage, aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
        }

        /// <summary>
        /// Unlike the other levels, every error ends with FlushLogs, which adds a debug entry about
        /// the flush after the error entry.
        /// </summary>
        public static void Error(string aMessage, [CallerMemberName]string aCallerMemberName = "", [CallerFilePath]string aCallerFilePath = "", [CallerLineNumber]int aCallerLineNumber = 0)
        {
            if (AppConfig.OutputLogToConsole)
            {
                Utility.WriteToConsole(aMessage);
            }
            
            if (AppSession.LoggedInUser != null)
            {
                Logger.Error(string.Format("[{0}] {1}", AppSession.LoggedInUser.LoginName, aMessage), aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }
            else
            {
                Logger.Error(aMessage, aCallerMemberName, aCallerFilePath, aCallerLineNumber);
            }

            // always flush logs when it's an error log
            FlushLogs();
        }
    }
}
