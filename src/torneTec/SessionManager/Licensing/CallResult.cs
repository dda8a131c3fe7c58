using torneTec.SessionManager.Licensing.Gateway;
using System;
using System.Xml.Linq;

namespace torneTec.SessionManager.Licensing
{
    /// <summary>
    /// Result of a gateway, CodeMeter or migration call: its <see cref="CallResultType"/>, a message
    /// for the user and, where there is one, the message received from the gateway or the caught
    /// exception.
    /// </summary>
    public class CallResult
    {
        #region Constructor

        internal CallResult(CallResultType type)
            : this(type, string.Empty)
        {
        }

        internal CallResult(CallResultType type, string message)
            : this(type, message, null)
        {
        }

        internal CallResult(CallResultType type, string message, Exception exception)
        {
            Type = type;
            Message = message ?? string.Empty;
            CaughtException = exception;
        }

        /// <summary>
        /// The received message carries the gateway's own text, so the message stays empty.
        /// </summary>
        internal CallResult(CallResultType type, JsonMessage receivedMessage)
            : this(type)
        {
            ReceivedMessage = receivedMessage;
        }

        #endregion

        #region Properties

        internal CallResultType Type { get; private set; }

        internal string Message { get; private set; }

        /// <summary>
        /// The message received from the gateway; null when the call did not get that far.
        /// </summary>
        internal JsonMessage ReceivedMessage { get; private set; }

        internal Exception CaughtException { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes a call result as one line of XML for the log.
        /// </summary>
        internal static string ToXmlString(CallResult callResult)
        {
            XElement element = new XElement("CallResult");

            if (callResult != null)
            {
                element.Add(new XAttribute("Type", callResult.Type), new XAttribute("Message", callResult.Message));

                if (callResult.ReceivedMessage != null && callResult.ReceivedMessage.ReturnMessage != null)
                {
                    element.Add(new XElement("ReturnMessage",
                        new XAttribute("ReturnCode", callResult.ReceivedMessage.ReturnMessage.ReturnCode),
                        new XAttribute("ErrorText", callResult.ReceivedMessage.ReturnMessage.ErrorText ?? string.Empty)));
                }

                if (callResult.CaughtException != null)
                {
                    element.Add(new XElement("CaughtException", callResult.CaughtException.Message));
                }
            }

            return element.ToString(SaveOptions.DisableFormatting);
        }

        #endregion
    }
}
