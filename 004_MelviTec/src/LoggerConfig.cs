/*
 * Mutable settings read by Logger: four log paths relative to the app's local folder, the buffer
 * overflow limit, the KB size cap and the rollover file count.
 */
namespace MelviTec
{
   public static class LoggerConfig
    {
        public static string ERROR_RelativeFilePath = "Library/Application Support/Logs/ERROR.log";
        public static string WARN_RelativeFilePath = "Library/Application Support/Logs/WARN.log";
        public static string INFO_RelativeFilePath = "Library/Application Support/Logs/INFO.log";
        public static string DEBUG_RelativeFilePath = "Library/Application Support/Logs/DEBUG.log";
        
        public static int BufferSize = 25;
        public static int MaximumFileSizeInKB = 125;
        public static int MaximumRolloverFileCount = 4;
    }
}
