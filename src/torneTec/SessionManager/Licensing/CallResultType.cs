namespace torneTec.SessionManager.Licensing
{
  /// <summary>
  /// Defines types of <see cref="CallResult"/>.
  /// </summary>
  public enum CallResultType
  {
    /// <summary>
    /// The API call succeeded - no error occurred.
    /// </summary>
    Ok = 0,

    /// <summary>
    /// The API call failed because of a client error.
    /// </summary>
    ClientError = 1,

    /// <summary>
    /// The API call failed because of no server accessibility.
    /// </summary>
    ServerTemporarilyUnavailable = 2,

    /// <summary>
    /// The API call failed because of a server error.
    /// </summary>
    ServerReportedError = 3,

    /// <summary>
    /// The API call failed because of a timeout.
    /// </summary>
    ResponseTimeoutError = 4,

    /// <summary>
    /// The API call failed because of a error with the server response.
    /// </summary>
    ResponseError = 5,

    /// <summary>
    /// The API call failed because of a server with the server response format.
    /// </summary>
    ResponseFormatError = 6,

    /// <summary>
    /// The API call failed because of a problem with CodeMeter.
    /// </summary>
    CodeMeterError   = 7,

    /// <summary>
    /// The API call failed because of an unknown error.
    /// </summary>
    UnknownError = 8,
  }
}
