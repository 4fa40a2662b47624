/*
 * Buffers log lines per severity and appends them to one file per severity when a buffer overflows
 * or FlushLogs runs, rolling over or trimming files that grow past a size cap. Each level also
 * feeds every lower-severity buffer, so DEBUG holds all entries and ERROR holds only errors. A
 * per-buffer lock guards each add and any write it triggers, while one in-process Mutex serializes
 * all file work, backups included. Paths come from LoggerConfig and are fixed on first use. Call
 * FlushLogs before CreateLogBackups if pending entries must be in the backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;


namespace MelviTec
{
    public static class Logger
    {
        /// <summary>
        /// Lines not yet on disk; each list also serves as its own lock object.
        /// </summary>
        static List<string> m_errorBuffer = new List<string>();
        static List<string> m_warnBuffer = new List<string>();
        static List<string> m_infoBuffer = new List<string>();
        static List<string> m_debugBuffer = new List<string>();

        /// <summary>
        /// Unnamed, so it only coordinates threads within this process. It is held around every
        /// file write and the backup copy, acquired and released in the same method.
        /// </summary>
        static Mutex FileLock = new Mutex();

        static string m_errorLogFilePath;
        public static string ErrorFilePath
        {
            get
            {
                // Built once and then cached. The relative path is split on both slash kinds, the
                // app's local folder goes first, and Path.Combine joins the pieces. The default
                // setting thus becomes the local folder followed by Library, Application Support,
                // Logs and ERROR.log. Later edits to LoggerConfig do not change a path already
                // computed.
                if(string.IsNullOrEmpty(m_errorLogFilePath))
                {
                    //Split the RelativePath into its respective directories
                    string[] pathList = LoggerConfig.ERROR_RelativeFilePath.Split("\\/".ToCharArray());

                    //append the AppLocalFolder into the first element of the list to create a full path
                    List<string> fullPathList = new List<string>();
                    fullPathList.Add(FileUtility.AppLocalFolder);
                    fullPathList.AddRange(pathList);

                    m_errorLogFilePath = Path.Combine(fullPathList.ToArray());
                }
                return m_errorLogFilePath;
            }
        }

        static string m_warnLogFilePath;
        public static string WarnFilePath
        {
            get
            {
                // Same split-and-combine as ErrorFilePath, using the WARN setting.
                if (string.IsNullOrEmpty(m_warnLogFilePath))
                {
                    //Split the RelativePath into its respective directories
                    string[] pathList = LoggerConfig.WARN_RelativeFilePath.Split("\\/".ToCharArray());

                    //append the AppLocalFolder into the first element of the list to create a full path
                    List<string> fullPathList = new List<string>();
                    fullPathList.Add(FileUtility.AppLocalFolder);
                    fullPathList.AddRange(pathList);

                    m_warnLogFilePath = Path.Combine(fullPathList.ToArray());
                }
                return m_warnLogFilePath;
            }
        }

        static string m_infoLogFilePath;
        public static string InfoFilePath
        {
            get
            {
                // Same split-and-combine as ErrorFilePath, using the INFO setting.
                if (string.IsNullOrEmpty(m_infoLogFilePath))
                {
                    //Split the RelativePath into its respective directories
                    string[] pathList = LoggerConfig.INFO_RelativeFilePath.Split("\\/".ToCharArray());

                    //append the AppLocalFolder into the first element of the list to create a full path
                    List<string> fullPathList = new List<string>();
                    fullPathList.Add(FileUtility.AppLocalFolder);
                    fullPathList.AddRange(pathList);

                    m_infoLogFilePath = Path.Combine(fullPathList.ToArray());
                }
                return m_infoLogFilePath;
            }
        }

        static string m_debugLogFilePath;
        public static string DebugFilePath
        {
            get
            {
                // Same split-and-combine as ErrorFilePath, using the DEBUG setting.
                if (string.IsNullOrEmpty(m_debugLogFilePath))
                {
                    //Split the RelativePath into its respective directories
                    string[] pathList = LoggerConfig.DEBUG_RelativeFilePath.Split("\\/".ToCharArray());

                    //append the AppLocalFolder into the first element of the list to create a full path
                    List<string> fullPathList = new List<string>();
                    fullPathList.Add(FileUtility.AppLocalFolder);
                    fullPathList.AddRange(pathList);

                    m_debugLogFilePath = Path.Combine(fullPathList.ToArray());
                }
                return m_debugLogFilePath;
            }
        }

        /// <summary>
        /// Copies every file directly inside the log folder into the backup folder, overwriting
        /// same-named files, rollover files included. If asked, it deletes each original once its
        /// copy has returned. Only the top level is enumerated, so a Backup subfolder is not copied
        /// into itself. If the log folder does not exist, nothing happens and the backup folder is
        /// not created.
        /// </summary>
        public static void CreateLogBackups(string aBackupFolderPath, bool aDeleteFileAfterBackup)
        {
            //initialize backupfolder
            string logFilePath = ErrorFilePath;
            // The ERROR file's folder stands for the whole log folder; with the default settings
            // all four logs share it.
            string parentFolder = Path.GetDirectoryName(logFilePath);

            DirectoryInfo parentFolderDir = new DirectoryInfo(parentFolder);
            if (parentFolderDir.Exists)
            {
                DirectoryInfo backupFolderDirInfo = new DirectoryInfo(aBackupFolderPath);
                //create backup folder if it doesnt exist
                if (!backupFolderDirInfo.Exists)
                {
                    backupFolderDirInfo.Create();
                }

                //backup files
                try
                {
                    // Holding the file mutex stops WriteToFile from appending to or rotating a
                    // file mid-copy. Lines still sitting in the buffers are not on disk and so are
                    // not copied.
                    FileLock.WaitOne();
                    List<FileInfo> fileInfoList = parentFolderDir.EnumerateFiles().ToList();
                    foreach (FileInfo file in fileInfoList)
                    {
                        file.CopyTo(Path.Combine(aBackupFolderPath, file.Name), true);
                        //delete files after copying
                        if (aDeleteFileAfterBackup)
                        {
                            file.Delete();
                        }
                    }
                }
                finally
                {
                    FileLock.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// This function will be called from a TabbedPage/ Settings page, where the user clicks on the "Send Diagnostic" option. 
        /// This function will copy all the contents of the Logs folder into the backup folder so that the logger will run normally while the backup folder is sent using the email service
        /// </summary>
        public static string CreateLogBackups(bool aDeleteFileAfterBackup)
        {
            //initialize backupfolder
            string logFilePath = ErrorFilePath;
            string parentFolder = Path.GetDirectoryName(logFilePath);

            // Each backup is named by a UTC timestamp down to milliseconds, with hyphens rather
            // than colons in the time part, so calls in different milliseconds get different
            // folders.
            string backupFolder = Path.Combine(parentFolder, "Backup", DateTime.UtcNow.ToString("yyyy-MM-dd HH-mm-ss-fff"));

            CreateLogBackups(backupFolder, aDeleteFileAfterBackup);
            // The path is returned even when the log folder was missing and no backup folder was
            // created.
            return backupFolder;
        }

        #region Log Methods

        /// <summary>
        /// The compiler fills the caller parameters at each call site. The entry goes into all four
        /// buffers, ERROR down to DEBUG, and a buffer is written to its file on the add that pushes
        /// its count past BufferSize, the 26th with the default of 25.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Error(string aLogMessage, [CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "",
                   [CallerLineNumber] int aCallerLineNumber = 0)
        {
            string callerLocation = aCallerFilePath + " " + aCallerMemberName + " - " + aCallerLineNumber.ToString();

            // Produces, for example, (Thread 5) followed by caller file, member and caller line,
            // then ERROR, then a bracketed month/day/year 12-hour time with AM/PM, then the
            // message. The time is UTC although it carries no zone marker.
            string log = String.Format("(Thread {0}) {1} - ERROR - [{2:M/d/yyyy hh:mm:ss tt}] - {3}", Environment.CurrentManagedThreadId, callerLocation, DateTime.UtcNow, aLogMessage);

            lock (m_errorBuffer)
            {
                m_errorBuffer.Add(log);

                if (m_errorBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(ErrorFilePath, m_errorBuffer);
                    // If the write throws, Clear is skipped and the lines stay buffered for the
                    // next overflow, while the exception reaches the caller.
                    m_errorBuffer.Clear();
                }
            }

            lock (m_warnBuffer)
            {
                m_warnBuffer.Add(log);

                if (m_warnBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(WarnFilePath, m_warnBuffer);
                    m_warnBuffer.Clear();
                }
            }

            lock (m_infoBuffer)
            {
                m_infoBuffer.Add(log);

                if (m_infoBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(InfoFilePath, m_infoBuffer);
                    m_infoBuffer.Clear();
                }
            }

            lock (m_debugBuffer)
            {
                m_debugBuffer.Add(log);

                if (m_debugBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(DebugFilePath, m_debugBuffer);
                    m_debugBuffer.Clear();
                }
            }
        }

        /// <summary>
        /// Same as Error, but the entry reaches only the WARN, INFO and DEBUG buffers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Warn(string aLogMessage, [CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "",
                   [CallerLineNumber] int aCallerLineNumber = 0)
        {
            string callerLocation = aCallerFilePath + " " + aCallerMemberName + " - " + aCallerLineNumber.ToString();

            string log = String.Format("(Thread {0}) {1} - WARN - [{2:M/d/yyyy hh:mm:ss tt}] - {3}", Environment.CurrentManagedThreadId, callerLocation, DateTime.UtcNow, aLogMessage);

            lock (m_warnBuffer)
            {
                m_warnBuffer.Add(log);

                if (m_warnBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(WarnFilePath, m_warnBuffer);
                    m_warnBuffer.Clear();
                }
            }

            lock (m_infoBuffer)
            {
                m_infoBuffer.Add(log);

                if (m_infoBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(InfoFilePath, m_infoBuffer);
                    m_infoBuffer.Clear();
                }
            }

            lock (m_debugBuffer)
            {
                m_debugBuffer.Add(log);

                if (m_debugBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(DebugFilePath, m_debugBuffer);
                    m_debugBuffer.Clear();
                }
            }
        }

        /// <summary>
        /// INFO entries go to the INFO and DEBUG buffers only.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Info(string aLogMessage, [CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "",
                   [CallerLineNumber] int aCallerLineNumber = 0)
        {
            string callerLocation = aCallerFilePath + " " + aCallerMemberName + " - " + aCallerLineNumber.ToString();

            string log = String.Format("(Thread {0}) {1} - INFO - [{2:M/d/yyyy hh:mm:ss tt}] - {3}", Environment.CurrentManagedThreadId, callerLocation, DateTime.UtcNow, aLogMessage);

            lock (m_infoBuffer)
            {
                m_infoBuffer.Add(log);

                if (m_infoBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(InfoFilePath, m_infoBuffer);
                    m_infoBuffer.Clear();
                }
            }

            lock (m_debugBuffer)
            {
                m_debugBuffer.Add(log);

                if (m_debugBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(DebugFilePath, m_debugBuffer);
                    m_debugBuffer.Clear();
                }
            }

        }

        /// <summary>
        /// DEBUG entries go to the DEBUG buffer alone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Debug(string aLogMessage, [CallerMemberName] string aCallerMemberName = "", [CallerFilePath] string aCallerFilePath = "",
                   [CallerLineNumber] int aCallerLineNumber = 0)
        {
            string callerLocation = aCallerFilePath + " " + aCallerMemberName + " - " + aCallerLineNumber.ToString();

            string log = String.Format("(Thread {0}) {1} - DEBUG - [{2:M/d/yyyy hh:mm:ss tt}] - {3}", Environment.CurrentManagedThreadId, callerLocation, DateTime.UtcNow, aLogMessage);

            lock (m_debugBuffer)
            {
                m_debugBuffer.Add(log);

                if (m_debugBuffer.Count > LoggerConfig.BufferSize)
                {
                    WriteToFile(DebugFilePath, m_debugBuffer);
                    m_debugBuffer.Clear();
                }
          }
        }

        /// <summary>
        /// Appends the given lines to the file, then enforces the size cap. It either rotates the
        /// file into numbered -Old files or, when rollover is off, drops its oldest lines. All of
        /// this runs under the file mutex, which is released in finally even when an IO call
        /// throws. Callers hold the matching buffer lock and clear the list afterwards.
        /// </summary>
        static void WriteToFile(string aFilePath, List<string> aLogMessageList)
        {

            try
            {
                FileLock.WaitOne();
                long logFileSize = -1;
                //write to buffer
                StreamWriter sw;
                // The missing-file branch differs only in creating the parent directory first.
                if (File.Exists(aFilePath))
                {
                    sw = new StreamWriter(File.Open(aFilePath, FileMode.Append)); //using fileMode, append will create file if it does not exist
                }
                else
                {
                    // This code should never executed because development team should make sure that the LOG file exists
                    FileUtility.EnsureDirectoryExist(Path.GetDirectoryName(aFilePath), true);
                    sw = new StreamWriter(File.Open(aFilePath, FileMode.Append)); //using fileMode, append will create file if it does not exist
                }


                //write log to file
                foreach (string log in aLogMessageList)
                {
                    sw.WriteLine(log);
                }

                //get file size for deletion calculation
                logFileSize = sw.BaseStream.Length;

                sw.Dispose();

                //Log File deletion
                if (logFileSize / 1024 > LoggerConfig.MaximumFileSizeInKB)
                {
                    // Getting here takes logFileSize / 1024 above the cap. Integer division means
                    // a 125 KB cap trips at 129,024 bytes (126), not at 128,000 (125). A positive
                    // rollover count rotates files; zero or less trims the file in place.
                    if (LoggerConfig.MaximumRolloverFileCount > 0)
                    {
                        string dirPath = Path.GetDirectoryName(aFilePath);
                        string logFileName = Path.GetFileNameWithoutExtension(aFilePath);
                        string extentionName = Path.GetExtension(aFilePath);

                        // Searches from Old1 upward for the first free slot. With Old1 and Old2
                        // present and a count of 4, the loop stops at 3 and the file becomes
                        // ERROR-Old3.log.
                        int rolloverFileNumber = 1;
                        string targetRolloverFilePath = "";
                        //Find the first rollover file that doesnt exist
                        //Example - LOGNAME-Old1.log, LOGNAME-Old2.log
                        for (; rolloverFileNumber <= LoggerConfig.MaximumRolloverFileCount; rolloverFileNumber++)
                        {
                            // ERROR.log yields ERROR-Old1.log, ERROR-Old2.log and so on.
                            string rolloverFileName = string.Format("{0}-Old{1}{2}", Path.GetFileNameWithoutExtension(logFileName), rolloverFileNumber, extentionName);
                            targetRolloverFilePath = Path.Combine(dirPath, rolloverFileName);
                            if (!File.Exists(targetRolloverFilePath))
                            {
                                break;
                            }
                        }

                        //if the file rollover count is maxed out, delete the oldest file (Old1.log), then shift the rest from Old2.log to Old1.log
                        if (rolloverFileNumber > LoggerConfig.MaximumRolloverFileCount)
                        {
                            // Reached only when every slot is taken, for example Old1 to Old4 with
                            // a count of 4. The loop then left the number at 5 and the target at
                            // Old4. Old1 is deleted and Old2 to Old4 each slide down one, which
                            // frees Old4 for the current file and leaves Old1 as the oldest.
                            string name = string.Format("{0}-Old{1}{2}", Path.GetFileNameWithoutExtension(logFileName), 1, extentionName);
                            string filePath = Path.Combine(dirPath, name);
                            File.Delete(filePath);

                            for (int queue = 2; queue <= LoggerConfig.MaximumRolloverFileCount; queue++)
                            {
                                string currentRollover = Path.Combine(dirPath, string.Format("{0}-Old{1}{2}", Path.GetFileNameWithoutExtension(logFileName), queue, extentionName));
                                string prevRollover = Path.Combine(dirPath, string.Format("{0}-Old{1}{2}", Path.GetFileNameWithoutExtension(logFileName), queue - 1, extentionName));
                                File.Move(currentRollover, prevRollover);
                            }
                        }

                        //move the latest file to the last index in the queue (e.g LOGNAME-Old2.log)
                        File.Move(aFilePath, targetRolloverFilePath);
                    }
                    else
                    {
                        // Trim path: whole lines are dropped from the start until at least the
                        // excess is gone, then the rest is copied into a .temp file that replaces
                        // the original.
                        int deletedSize = 0;
                        // A 130,000-byte file under a 125 KB cap has 130,000 - 128,000 = 2,000
                        // excess bytes, so lines are skipped until their byte counts sum to 2,000
                        // or more.
                        long overSize = logFileSize - (LoggerConfig.MaximumFileSizeInKB * 1024);
                        StreamReader sr = new StreamReader(File.OpenRead(aFilePath));
                        var encoding = sr.CurrentEncoding;
                        //find how many lines to delete according to file size
                        while (deletedSize < overSize)
                        {
                            string deletedLog = sr.ReadLine();
                            // Line breaks are not counted, so slightly more than the excess is
                            // removed.
                            deletedSize += encoding.GetByteCount(deletedLog);
                        }

                        string tempPath = Path.Combine(Path.GetDirectoryName(aFilePath), Path.GetFileName(aFilePath) + ".temp");
                        sw = new StreamWriter(File.OpenWrite(tempPath));
                        //copy remaining lines to StreamWriter
                        while (!sr.EndOfStream)
                        {
                            sw.WriteLine(sr.ReadLine());
                        }

                        sr.Dispose();
                        sw.Dispose();   //close stream

                        // The original is deleted first because File.Move does not overwrite an
                        // existing target.
                        File.Delete(aFilePath);

                        //move temp file to targetpath
                        File.Move(tempPath, aFilePath);
                    }
                }
            }
            finally
            {
                FileLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Writes every non-empty buffer regardless of BufferSize, in the order ERROR, WARN, INFO,
        /// DEBUG, and empties each one. An empty buffer causes no file access. If a write throws,
        /// that buffer keeps its lines and the later buffers are not flushed.
        /// </summary>
        public static void FlushLogs()
        {
            lock (m_errorBuffer)
            {
                if (m_errorBuffer.Count > 0)
                {
                    WriteToFile(ErrorFilePath, m_errorBuffer);
                }
                m_errorBuffer.Clear();
            }

            lock (m_warnBuffer)
            {
                if (m_warnBuffer.Count > 0)
                {
                    WriteToFile(WarnFilePath, m_warnBuffer);
                }
                m_warnBuffer.Clear();
            }

            lock (m_infoBuffer)
            {
                if (m_infoBuffer.Count > 0)
                {
                    WriteToFile(InfoFilePath, m_infoBuffer);
                }
                m_infoBuffer.Clear();
            }

            lock (m_debugBuffer)
            {
                if (m_debugBuffer.Count > 0)
                {
                    WriteToFile(DebugFilePath, m_debugBuffer);
                }
                m_debugBuffer.Clear();
            }
        }
        #endregion
    }
}
