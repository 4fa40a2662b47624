/*
 * Forwards audit messages at four levels to the BusinessModel AppAudit store. Each entry is tagged
 * with the logged-in user's ID when AppSession.LoggedInUser is set; otherwise the user-less
 * overload is used. Each level has a plain overload and one that first builds the message with
 * string.Format.
 */
namespace MelviTec
{
    public static class AppAuditHelper
    {
        /// <summary>
        /// Records a debug entry about the flush before asking AppAudit to flush.
        /// </summary>
        public static void FlushLogs()
        {
            AppAuditHelper.Debug("Flushing the logs to the database.");
            MelviTec.BusinessModel.AppAudit.FlushLogs();
        }

        public static void Debug(string Message)
        {
            // The user is read on each call, so entries written after AppSession.ClearSession
            // carry no user ID.
            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Debug(AppSession.LoggedInUser.UserID, Message);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Debug(Message);
            }
        }

        /// <summary>
        /// Parameters fill {0}, {1} and so on. A message with unmatched braces, or an index beyond
        /// the parameters given, makes string.Format throw FormatException before anything is
        /// recorded. A call with only a message binds to the plain overload, which does no
        /// formatting, so braces there are kept as written.
        /// </summary>
        public static void Debug(string Message, params string[] parameters)
        {
            string finalMessage = string.Format(Message, parameters);

            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Debug(AppSession.LoggedInUser.UserID, finalMessage);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Debug(finalMessage);
            }
        }

        public static void Info(string Message)
        {
            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Info(AppSession.LoggedInUser.UserID, Message);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Info(Message);
            }
        }

        public static void Info(string Message, params string[] parameters)
        {
            string finalMessage = string.Format(Message, parameters);

            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Info(AppSession.LoggedInUser.UserID, finalMessage);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Info(finalMessage);
            }
        }

        public static void Warn(string Message)
        {
            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Warn(AppSession.LoggedInUser.UserID, Message);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Warn(Message);
            }
        }

        public static void Warn(string Message, params string[] parameters)
        {
            string finalMessage = string.Format(Message, parameters);

            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Warn(AppSession.LoggedInUser.UserID, finalMessage);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Warn(finalMessage);
            }
        }

        public static void Error(string Message)
        {
            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Error(AppSession.LoggedInUser.UserID, Message);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Error(Message);
            }
        }

        public static void Error(string Message, params string[] parameters)
        {
            string finalMessage = string.Format(Message, parameters);

            if (AppSession.LoggedInUser != null)
            {
                MelviTec.BusinessModel.AppAudit.Error(AppSession.LoggedInUser.UserID, finalMessage);
            }
            else
            {
                MelviTec.BusinessModel.AppAudit.Error(finalMessage);
            }
        }
    }
}
