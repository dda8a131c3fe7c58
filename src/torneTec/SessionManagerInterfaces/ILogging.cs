using System;
using System.Collections.Generic;

namespace torneTec.SessionManagerInterfaces
{
  /// <summary>
  /// This interface describes a log item within the session manager log that has been created
  /// using the <see cref="ILogging"/> interface.
  /// </summary>
  public interface ILogItem
  {
    /// <summary>
    /// Gets the timestamp (in UTC) of when the log item was created in string format (InvariantCulture).
    /// </summary>
    string Timestamp { get; }

    /// <summary>
    /// Gets the information whether the log item describes an error or not.
    /// </summary>
    bool Error { get; }

    /// <summary>
    /// Gets the message of the log item.
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Gets the encoded user response of the log item.
    /// </summary>    
    string UserResponse { get; }

    /// <summary>
    /// Gets the exception information of the log item.
    /// </summary>
    string ExceptionInfo { get; }
  }

  /// <summary>
  /// This interface is being used to expose logging for clients working with the session manager.
  /// Clients may work with the same log file as the session manger internal logging.
  /// Logging is disabled by default.
  /// </summary>
  public interface ILogging
  {
    /// <summary>
    /// Gets or sets whether logging should be enabled or disabled.
    /// If set to true all pending and future log entries will be written.
    /// </summary>
    bool Enabled { get; set; }

    /// <summary>
    /// Gets an <see cref="IEnumerable{T}"/> of <see cref="ILogItem" /> that contain all session manager
    /// log entries since the application start.
    /// </summary>
    IEnumerable<ILogItem> LogItems { get; }

    /// <summary>
    /// Gets the path to the corresponding log file if logging has been enabled before.
    /// Otherwise an empty string is returned.
    /// </summary>
    string LogFilePath { get; }

    /// <summary>
    /// Saves all current log entries to <see cref="LogFilePath"/>.
    /// </summary>
    /// <returns>True if and only if log entries have been saved to log file.</returns>
    bool Save();

    /// <summary>
    /// Saves all current log entries to a new file denoted by the full qualified pathname <paramref name="path"/>.
    /// </summary>
    /// <param name="path">The full qualified file path.</param>
    /// <returns>True if and only if log entries have been saved to the new log file.</returns>
    bool SaveAs(string path);

    ///<summary>
    /// An exception shall be handled by this method and appropriately logged by it,
    /// therefore the caller does not need to log it himself.
    ///</summary>
    /// <param name="error">
    /// The information whether the exception shall be logged as error or not.
    /// </param>
    /// <param name="message">The user defined message.</param>
    /// <param name="ex">The exception.</param>
    void LogException(bool error, string message, Exception ex);

    /// <summary>
    /// Informations relating to the current execution should be passed in here.
    /// Typically this will apply to non-error messages, which can be recorded as an 'info' level event.
    /// </summary>
    /// <param name="message"></param>
    void LogInfo(string message);

    /// <summary>
    /// Error situations should be passed in here.
    /// </summary>
    /// <param name="message"></param>
    void LogError(string message);

    /// <summary>
    /// This method is normally only invoked by torneTec applications.
    /// User responses are encoded transparently.
    /// </summary>
    /// <param name="message">The message to log.</param>
    /// <param name="error">Flag whether an error happened before.</param>
    /// <param name="userResponse">The user response text.</param>
    void LogUserResponse(string message, bool error, string userResponse);
  }
}
