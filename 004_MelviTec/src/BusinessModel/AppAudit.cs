/*
 * Records audit messages at DEBUG, INFO, WARN or ERROR level, each with an optional user ID and
 * optional string.Format arguments. Every public overload funnels into one of two LogInternal
 * methods, which turn the message into an AppLog stamped with the current UTC time. The AppLog is
 * appended to a single static buffer. The buffer is written to the database through AppLog.SaveAll
 * once it holds C_BUFFER_SIZE entries, or earlier when FlushLogs is called.
 */
using System;
using MelviTec;
using MelviTec.BusinessModel;
using System.Collections.Generic;
namespace MelviTec.BusinessModel
{
    public class AppAudit
    {
        public static void Debug(string Message)
		{
			LogInternal(C_DEBUG, Message);
		}

        public static void Debug(int UserID, string Message)
        {
            LogInternal(UserID, C_DEBUG, Message);
        }

        /// <summary>
        /// Placeholders such as {0} in Message take their values from parameters; a placeholder
        /// index beyond the number of supplied values makes string.Format throw FormatException,
        /// and nothing is buffered.
        /// </summary>
        public static void Debug(string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
			LogInternal(C_DEBUG, messageFinal);
        }

        public static void Debug(int UserID, string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
            LogInternal(UserID, C_DEBUG, messageFinal);
        }

        public static void Info(string Message)
        {
			LogInternal(C_INFO, Message);
        }

        public static void Info(int UserID, string Message)
        {
            LogInternal(UserID, C_INFO, Message);
        }

        public static void Info(string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
			LogInternal(C_INFO, messageFinal);
        }

        public static void Info(int UserID, string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
            LogInternal(UserID, C_INFO, messageFinal);
        }

        public static void Warn(string Message)
		{
			LogInternal(C_WARN, Message);
		}

        public static void Warn(int UserID, string Message)
        {
            LogInternal(UserID, C_WARN, Message);
        }

        public static void Warn(string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
			LogInternal(C_WARN, messageFinal);
        }

        public static void Warn(int UserID, string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
            LogInternal(UserID, C_WARN, messageFinal);
        }

        public static void Error(string Message)
        {
			LogInternal(C_ERROR, Message);
        }

        public static void Error(int UserID, string Message)
        {
            LogInternal(UserID, C_ERROR, Message);
        }

        public static void Error(string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
			LogInternal(C_ERROR, messageFinal);
        }

        public static void Error(int UserID, string Message, params string[] parameters)
        {
            string messageFinal = string.Format(Message, parameters);
            LogInternal(UserID, C_ERROR, messageFinal);
        }

        /// <summary>
        /// The time is taken when the message is logged, not when the batch is saved, so entries
        /// written together keep their own times.
        /// </summary>
        private static void LogInternal(int UserID, string LogType, string Message)
        {
            // Push in log buffer
			var log = new AppLog(LogType, UserID, DateTime.UtcNow, Message);
			m_logBuffer.Add(log);

            // An equality test is enough because each call adds exactly one entry and a save
            // clears the list. For example, the 10th call saves entries 1 to 10, while calls 11 to
            // 13 stay buffered until the 20th call or FlushLogs.
            if (m_logBuffer.Count == C_BUFFER_SIZE)
            {
                AppLog.SaveAll(m_logBuffer);
                m_logBuffer.Clear();
            }
        }

        private static void LogInternal(string LogType, string Message)
        {
            // Push in log buffer
			var log = new AppLog(LogType, default(int?), DateTime.UtcNow, Message);
			m_logBuffer.Add(log);

            if (m_logBuffer.Count == C_BUFFER_SIZE)
            {
                AppLog.SaveAll(m_logBuffer);
                m_logBuffer.Clear();
            }
        }

        /// <summary>
        /// Saves whatever is left below the batch size; without this call, up to 9 entries exist
        /// only in memory.
        /// </summary>
        public static void FlushLogs()
        {
            if (m_logBuffer.Count > 0)
            {
                AppLog.SaveAll(m_logBuffer);
                m_logBuffer.Clear();
            }
        }

        public const string C_INFO = "INFO";

        public const string C_ERROR = "ERROR";

        public const string C_DEBUG = "DEBUG";

        public const string C_WARN = "WARN";

        /// <summary>
        /// Shared by every overload for the life of the process and holds AppLog objects that are
        /// not yet saved.
        /// </summary>
        private static List<AppLog> m_logBuffer = new List<AppLog>();

        /// <summary>
        /// Number of buffered entries at which LogInternal saves automatically.
        /// </summary>
        public const int C_BUFFER_SIZE = 10;
    }
}
