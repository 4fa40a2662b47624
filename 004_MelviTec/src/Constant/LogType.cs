/*
 * Log level labels as upper-case strings: debug, info and error.
 */
namespace MelviTec.Constant
{
    public class LogType
    {
        public const string Debug = "DEBUG";
        public const string Info = "INFO";
        public const string Error = "ERROR";
    }
}
