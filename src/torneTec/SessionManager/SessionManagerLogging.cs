using torneTec.SessionManager.Licensing.Logging;
using System;

namespace torneTec.SessionManager
{
    /// <summary>
    /// Static class for logging errors and information in the session manager library.
    /// </summary>
    static class SessionManagerLogging
    {
        /// <summary>
        /// Writes a log entry in error format.
        /// </summary>
        /// <param name="entry">This string will be written in the log file.</param>
        internal static void WriteErrorLogEntry(string entry)
        {
            // Every call goes through the LogItemServer singleton, which is created on first use.
            Licensing.Logging.LogItemServer.Instance.LogError(entry);
        }

        /// <summary>
        /// Writes a log entry in info format.
        /// </summary>
        /// <param name="entry">This string will be written in the log file.</param>
        internal static void WriteInfoLogEntry(string entry)
        {
            // Same singleton as error entries, so info and error items go to one file in write
            // order.
            Licensing.Logging.LogItemServer.Instance.LogInfo(entry);
        }

        /// <summary>
        /// error sets whether the item is tagged Error or Info; the exception text is added to the
        /// item after a line break.
        /// </summary>
        internal static void WriteExceptionLogEntry(bool error, string entry, Exception ex)
        {
            // A null ex just writes the entry without exception text.
            Licensing.Logging.LogItemServer.Instance.LogException(error, entry, ex);
        }
    }
}
