using torneTec.SessionManagerInterfaces;

namespace torneTec.SessionManager.Logging
{
    /// <summary>
    /// Implements a log items
    /// </summary>
    public class LogItem : ILogItem
    {
        /// <summary>
        /// Timestamp related to the timezone where this tool is running
        /// </summary>
        internal string Timestamp { get; set; }

        /// <summary>
        /// Contains the log message
        /// </summary>
        internal string Message { get; set; }

        /// <summary>
        /// Contains an optional user response, e.g. user dismissed, user approved
        /// </summary>
        internal string UserResponse { get; set; }

        /// <summary>
        /// Contains an optional exception information xml content
        /// </summary>
        internal string ExceptionInfoAsXml { get; set; }

        /// <summary>
        /// True if error information are included; false if only information 
        /// </summary>
        internal bool Error { get; set; }

        #region ILogItem Members

        /// <summary>
        /// Explicit implementations expose the internal setters' values read-only through ILogItem.
        /// </summary>
        bool ILogItem.Error
        {
            get { return Error; }
        }

        /// <summary>
        /// Returns ExceptionInfoAsXml under the interface name ExceptionInfo.
        /// </summary>
        string ILogItem.ExceptionInfo
        {
            get { return ExceptionInfoAsXml; }
        }

        string ILogItem.Message
        {
            get { return this.Message; }
        }

        string ILogItem.Timestamp
        {
            get { return this.Timestamp; }
        }

        string ILogItem.UserResponse
        {
            get { return this.UserResponse; }
        }

        #endregion


    }
}
