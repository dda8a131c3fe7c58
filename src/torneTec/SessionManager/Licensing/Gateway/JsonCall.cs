using torneTec.SessionManager.Licensing.Gateway;
using System;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;

namespace torneTec.SessionManager.Licensing.Gateway
{
    /// <summary>
    /// Provides methods to call gateway services by http/json requests.
    /// </summary>
    class JsonCall
    {
        /// <summary>
        /// Gateway url used for internal tests.
        /// </summary>
        internal const string LocalHostUrl = "http://localhost/";

        /// <summary>
        /// Regular gateway url.
        /// </summary>
        internal const string RegularGatewayUrl = "https://licensing.gateway.example/gateways/";

        /// <summary>
        /// Development environment
        /// </summary>
        internal const string DevelopmentGatewayUrl = "https://dev-gateway.example:4443/Gateways_220B/";

        /// <summary>
        /// Test environment
        /// </summary>
        internal const string TestGatewayUrl = "https://test-gateway.example/gateways/";

        /// <summary>
        /// Command for service: 'confirmWibuKeyInvalidation'.
        /// </summary>
        private const string UrlConfirmWibuKeyInvalidation = "confirmWibuKeyInvalidation.php";

        /// <summary>
        /// Command for service: 'getTicketsByActivationNo'.
        /// </summary>
        private const string UrlGetTicketsByActivationNo = "getTicketsByActivationNo.php";

        /// <summary>
        /// Command for service: 'getInvalidatedWibuKeyContext'.
        /// </summary>
        private const string UrlInvalidatedWibuKeyContext = "getInvalidatedWibuKeyContext.php";

        /// <summary>
        /// Command for service: 'getDummyWibuKeyEntry'.
        /// </summary>
        private const string UrlGetDummyWibuKeyEntry = "getDummyWibuKeyEntry.php";

        /// <summary>
        /// Command for service: 'doGetTicketInformation'.
        /// </summary>
        private const string UrlGetTicketInformation = "doGetTicketInformation.php";

        /// <summary>
        /// Command for service: 'doLicenseUpdate' with action 'lcaction=get'.
        /// </summary>
        private const string UrlGetLicenses = "doLicenseUpdate.php";

        /// <summary>
        /// Command for service: 'doLicenseUpdate' with action 'lcaction=deactivate'.
        /// </summary>
        private const string UrlReturnLicenses = "doLicenseUpdate.php";

        /// <summary>
        /// Command for service: 'doConfirmLicenseUpdate'.
        /// </summary>
        private const string UrlConfirmLicenseUpdate = "doConfirmLicenseUpdate.php";

        /// <summary>
        /// Command for service: 'getServiceStatus'.
        /// </summary>
        private const string UrlGetServiceStatus = "getServiceStatus.php";

        /// <summary>
        /// Command for service: 'getInvalidationStatus'.
        /// </summary>
        private const string UrlGetInvalidationStatus = "getInvalidationStatus.php";

        /// <summary>
        /// Command for service: 'getLicenseConstraintInformation'.
        /// </summary>
        private const string UrlGetConstraintInformation = "getLicenseConstraintInformation.php";
        
        /// <summary>
        /// Command for service: 'transferContainer'.
        /// </summary>
        private const string UrlTransferContainer = "transferContainer.php";

        /// <summary>
        /// Command for service: 'doGetLicenseUpdateAgain'.
        /// </summary>
        private const string UrlGetLicenseUpdateAgain = "doGetLicenseUpdateAgain.php";

        /// <summary>
        /// Command for service: 'getTicketsByContext'.
        /// </summary>
        private const string UrlGetTicketsByContext = "getTicketsByContext.php";

        /// <summary>
        /// Gets or sets url of the used gateway.
        /// </summary>
        internal static string UrlBase { get; set; } = RegularGatewayUrl;

        /// <summary>
        /// Gets or sets the time out for the gateway calls.
        /// </summary>
        internal int TimeOut { get; set; } = 100000;

        /// <summary>
        /// A proxy that may be used instead of the system proxy for the calls to the gateway.
        /// </summary>
        internal static string CustomProxy { get; set; }

        /// <summary>
        /// Gets or sets the user name for proxy authentification.
        /// </summary>
        internal static string ProxyUser { get; set; }

        /// <summary>
        /// Gets or sets the password for proxy authentification.
        /// </summary>
        internal static string ProxyPassword { get; set; }

        /// <summary>
        /// Gets or sets the domain for proxy authentification.
        /// </summary>
        internal static string ProxyDomain { get; set; }

        #region Privat methods
        /// <summary>
        /// Does making the http/json request.
        /// </summary>
        /// <param name="url">Request url.</param>
        /// <param name="query">Request query parameters.</param>
        /// <param name="response">Received response as json string.</param>
        /// <returns>Returns the result of the request.</returns>
        private CallResult DoWebRequest(string url, string query, out string response)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + ": Start.");
            SessionManagerLogging.WriteInfoLogEntry(string.Format
                                            (CultureInfo.CurrentCulture, "Specified parameter: 'url'={0}", url));
            response = string.Empty;

            // '+' sign is treaten falsely as a space character by the gateways
            query = query.Replace("+", "%2B");

            // prepare request
            HttpWebRequest request;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentLength = query.Length;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Proxy = GetProxy();
                request.Timeout = TimeOut;

                using (var requestStream = request.GetRequestStream())
                {
                    byte[] bytesToSend = Encoding.UTF8.GetBytes(query);
                    requestStream.Write(bytesToSend, 0, bytesToSend.Length);
                    requestStream.Close();
                }
            }
            catch (WebException exWebRequest)
            {
                // A 407 from the proxy gets exactly one retry: ask the user for credentials, then
                // rebuild the request from scratch, because a request that has already thrown
                // cannot be sent again. Any other web error ends the call with ClientError.
                if (exWebRequest.Response is HttpWebResponse response407 && response407.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
                {
                    // This stores the user's entries in the static proxy properties, so every
                    // later call in the process, from any instance, reuses them through GetProxy.
                    // If the credential dialog is unavailable, the properties stay unchanged and
                    // the retry goes out with the old proxy settings.
                    GetCredentialsInteractiv("Proxy authentication required", exWebRequest.Message);
                    request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = "POST";
                    request.ContentLength = query.Length;
                    request.ContentType = "application/x-www-form-urlencoded";
                    // GetProxy must run after GetCredentialsInteractiv so the new request picks up
                    // the credentials just entered.
                    request.Proxy = GetProxy();
                    request.Timeout = TimeOut;

                    // If the retry fails, including with a second 407, the result is ClientError;
                    // the user is not asked again.
                    try
                    {
                        var requestStream = request.GetRequestStream();
                        byte[] bytesToSend = Encoding.UTF8.GetBytes(query);
                        requestStream.Write(bytesToSend, 0, bytesToSend.Length);
                        requestStream.Close();
                    }
                    catch (Exception exWebrequest2)
                    {
                        SessionManagerLogging.WriteExceptionLogEntry(true,
                            "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while preparing the request. Method will return 'JsonReturnType.ClientError'.",
                            exWebrequest2);
                        return new CallResult(CallResultType.ClientError, "Client failed to perform HTTP request.", exWebrequest2);
                    }
                }
                else
                {
                    SessionManagerLogging.WriteExceptionLogEntry(true,
                        "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while preparing the request. Method will return 'JsonReturnType.ClientError'.",
                        exWebRequest);
                    return new CallResult(CallResultType.ClientError, "Client failed to perform HTTP request.", exWebRequest);
                }
            }
            catch (Exception exWebRequest)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                    "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while preparing the request. Method will return 'JsonReturnType.ClientError'.",
                    exWebRequest);

                return new CallResult(CallResultType.ClientError, "Client failed to perform HTTP request.", exWebRequest);
            }

            // have a look at result
            try
            {
                // get response from gateway
                var httpResponse = (HttpWebResponse)request.GetResponse();
                var responseStream = httpResponse.GetResponseStream();

                // If the response has no stream, the body stays string.Empty. Parsing below then
                // fails or finds no ReturnMessage, so the call ends as ResponseFormatError rather
                // than Ok.
                if (responseStream != null)
                {
                    var reader = new System.IO.StreamReader(responseStream, Encoding.UTF8);
                    response = reader.ReadToEnd();
                    reader.Close();
                }
                else
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while trying to get a response: HttpWebResponse.GetResponseStream() returned null.");
                }
                httpResponse.Close();
            }
            catch (WebException exResponse)
            {
                SessionManagerLogging.WriteExceptionLogEntry(
                            true,
                            "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while trying to get a response.",
                            exResponse);
                SessionManagerLogging.WriteInfoLogEntry("Status of response: " + exResponse.Status);
                // A timeout is reported on its own, with ResponseTimeoutError. It is checked
                // before the response body, because a timed-out exception usually carries no
                // response.
                if (exResponse.Status == WebExceptionStatus.Timeout)
                {
                    return new CallResult(CallResultType.ResponseTimeoutError, "Client received a timeout by HTTP request.", exResponse);
                }

                if (exResponse.Response != null)
                {
                    // Only HTTP 503 maps to ServerTemporarilyUnavailable. For any other status,
                    // the error body is read only to log it, and the call still returns
                    // ResponseError.
                    if (!(exResponse.Response is HttpWebResponse httpResponse) || (httpResponse.StatusCode != HttpStatusCode.ServiceUnavailable))
                    {
                        var responseStream = exResponse.Response.GetResponseStream();
                        if (responseStream != null)
                        {
                            // This reader has no explicit encoding, unlike the success path, which
                            // forces UTF-8. The text read here is only written to the log.
                            var reader = new System.IO.StreamReader(responseStream);
                            string responseString = reader.ReadToEnd();
                            SessionManagerLogging.WriteInfoLogEntry("Received response contained in WebException.Response: " + responseString);
                            responseStream.Close();
                        }
                    }
                    else
                    {
                        SessionManagerLogging.WriteInfoLogEntry("HttpWebResponse.StatusCode is 'HttpStatusCode.ServiceUnavailable'. Method will return 'JsonReturnType.ServerTemporarilyUnavailable'.");
                        return new CallResult(CallResultType.ServerTemporarilyUnavailable, "Client received an error by HTTP request. The server is temporarily unavailable.", exResponse);
                    }
                }

                SessionManagerLogging.WriteInfoLogEntry("Method will return 'JsonReturnType.ResponseError'.");
                return new CallResult(CallResultType.ResponseError, "Client received an error by HTTP request.", exResponse);
            }
            catch (Exception exResponse)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while trying to get a response. Method will return 'JsonReturnType.ResponseError'.",
                                                exResponse);

                return new CallResult(CallResultType.ResponseError, "Client received an error by HTTP request.", exResponse);
            }


            // do interpretation of responses
            try
            {
                // Every reply must wrap a ReturnMessage. A missing one counts as a format error
                // even if the HTTP status was OK. Example: a reply of "{}" gives
                // ResponseFormatError.
                var ser = new JavaScriptSerializer();
                var jsonMessage = ser.Deserialize<JsonMessage>(response);

                if (jsonMessage.ReturnMessage == null)
                {
                    SessionManagerLogging.WriteErrorLogEntry("An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + ". JsonMessage.ReturnMessage must not be null. Method will return 'JsonReturnType.ResponseFormatError'");
                    return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format. The received response was '" + response + "'.");
                }

                // ReturnCode 0 is the only success code. Any other value, negative or positive,
                // gives ServerReportedError. The parsed message is kept in the result so callers
                // can read the server's details.
                if (jsonMessage.ReturnMessage.ReturnCode == 0)
                {
                    SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " will return 'JsonReturnType.Ok'.");
                    SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + ": End.");
                    return new CallResult(CallResultType.Ok, jsonMessage);
                }

                // A server-reported error still returns the parsed message, but public wrappers
                // treat anything other than Ok as failure and skip their own parsing.
                var result = new CallResult(CallResultType.ServerReportedError, jsonMessage);
                SessionManagerLogging.WriteErrorLogEntry("An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + ". Method will return a JsonCallResult with the following data: " + CallResult.ToXmlString(result) +
                                                 Environment.NewLine + "The received response was '" + response + "'.");
                
                return result;
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall." + MethodBase.GetCurrentMethod().Name + " while trying to generate and examine a JsonMessage. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                SessionManagerLogging.WriteInfoLogEntry(
                                "Additional info: The JsonMessage was tried to generate based on the following string received from the request: '" + response + "'.");
                // A reply that is not valid JSON, or an empty string, ends here. The raw reply is
                // logged just before, so the log shows exactly what the gateway sent.
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }
        }

        /// <summary>
        /// Retrieves the user name, pasword and domain over windows credential dialog to use for proxy settings. Stores the information to the proxy properties of this class.
        /// </summary>
        /// <param name="boldMessage">Short problem description.</param>
        /// <param name="lowerMessage">More detailed problem description.</param>
        private void GetCredentialsInteractiv(string boldMessage, string lowerMessage)
        {
            // Only DllNotFoundException is caught, which happens when the native credential dialog
            // cannot be loaded. The log text points the user to proxy values from the config file
            // instead. Any other exception from the dialog reaches DoWebRequest's outer handler as
            // ClientError.
            try
            {
                string domain, username, password;
                InvokeAuthentification.GetCredentialsByWindowsDialog(boldMessage, lowerMessage, out username, out password, out domain);
                ProxyUser = username;
                ProxyPassword = password;
                ProxyDomain = domain;
            }
            catch (DllNotFoundException exDllNotFound)
            {
                SessionManagerLogging.WriteErrorLogEntry("Credential dialog is not available, use config file! " + exDllNotFound.Message);
            }
        }

        /// <summary>
        /// Creates a WebProxy used for gateway calls.
        /// </summary>
        /// <returns>Returns a WebProxy.</returns>
        private IWebProxy GetProxy()
        {
            IWebProxy proxy = null;
            // A custom proxy string, when set, takes priority over the system proxy. An empty
            // string counts the same as unset.
            if (!string.IsNullOrEmpty(CustomProxy))
            {
                SessionManagerLogging.WriteInfoLogEntry("Using given proxy server:" + CustomProxy);
                proxy = new WebProxy(CustomProxy);
            }
            else
            {
                SessionManagerLogging.WriteInfoLogEntry("Getting system web proxy as default.");
                proxy = WebRequest.GetSystemWebProxy();
            }

            // Credentials are attached only when both user and password are non-empty. Otherwise
            // the proxy keeps whatever credentials it came with. The domain is optional; an empty
            // domain uses the two-argument NetworkCredential.
            if (!string.IsNullOrEmpty(ProxyUser) && !string.IsNullOrEmpty(ProxyPassword))
            {
                // set proxy user, if possible
                if (!string.IsNullOrEmpty(ProxyDomain))
                {
                    // Only the user and domain are logged, never the password.
                    SessionManagerLogging.WriteInfoLogEntry("Using the following proxy credentials: " + ProxyUser + "@" + ProxyDomain);
                    proxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword, ProxyDomain);
                }
                else
                {
                    SessionManagerLogging.WriteInfoLogEntry("Using the following proxy credentials: " + ProxyUser);
                    proxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword);
                }
            }

            return proxy;
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Requests the license update of a ticket again.
        /// </summary>
        /// <param name="ticket">Ticket.</param>
        /// <param name="serial">Receiver serial.</param>
        /// <param name="getLicenseUpdateAgain">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        public CallResult GetLicenseUpdateAgain(string ticket, string serial, out JsonGetLicenseUpdateAgain getLicenseUpdateAgain)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseUpdateAgain: Start.");
            // Each service URL is UrlBase plus a script name, so UrlBase must end with '/'.
            // Example: RegularGatewayUrl + "doGetTicketInformation.php" makes
            // ".../gateways/doGetTicketInformation.php".
            var url = UrlBase + UrlGetLicenseUpdateAgain;
            // Values are inserted into the form body as they are. Apart from the '+' rewrite in
            // DoWebRequest, a '&' or '=' inside ticket or serial would change how the gateway
            // splits the fields.
            var query = $"id={ticket}&serial={serial}&lang=en";
            string response;

            getLicenseUpdateAgain = null;

            var webResponse = DoWebRequest(url, query, out response);

            // On any non-Ok result the out value stays null, and the caller receives the result
            // from DoWebRequest unchanged.
            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            // DoWebRequest already parsed this same reply as a JsonMessage, so a parse failure
            // here is unusual. If it does fail, it is only logged, and the method still returns Ok
            // with a null out value. Callers must null-check it.
            try
            {
                var ser = new JavaScriptSerializer();
                getLicenseUpdateAgain = ser.Deserialize<JsonGetLicenseUpdateAgain>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseUpdateAgain while trying to serialize a JsonGatewayAccessSimulation instance. Method will return the JsonCallResult received from the DoWegRequest call.",
                                                ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseUpdateAgain: End.");
            return webResponse;
        }

        /// <summary>
        /// Sends the context of the cmdongle2 and cmdongle3 to the gateway in order to perform the migration.
        /// </summary>
        /// <param name="contextCmDongle2">The context to CmDongle2</param>
        /// <param name="contextCmDongle3">The context to CmDongle3</param>
        /// <param name="performDongleMigration">The response from gateway</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult PerformDongleMigrationStep(string contextCmDongle2, string contextCmDongle3, out JsonPerformDongleMigration performDongleMigration)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.PerformDongleMigrationStep: Start.");
            var url = UrlBase + UrlTransferContainer;
            // Both contexts are Base64-encoded before sending, so their raw content cannot break
            // the form fields. The reply's encoded parts are decoded by DecodeBase64 after
            // parsing.
            contextCmDongle2 = contextCmDongle2.ToBase64String();
            contextCmDongle3 = contextCmDongle3.ToBase64String();
            var query = $"cm2_context={contextCmDongle2}&cm3_context={contextCmDongle3}&lang=en";
            
            string response;

            performDongleMigration = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                performDongleMigration = ser.Deserialize<JsonPerformDongleMigration>(response);

                // This is a null-conditional call because the serializer can yield null for a
                // reply of "null". A failure while decoding is caught below and, like a parse
                // failure, leaves an Ok result. The out value may be partly filled or null.
                performDongleMigration?.DecodeBase64();
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                        "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.PerformDongleMigrationStep while trying to serialize a JsonGatewayAccessSimulation instance. Method will return the JsonCallResult received from the DoWegRequest call.",
                                                        ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.PerformDongleMigrationStep: End.");
            return webResponse;
        }

        /// <summary>
        /// Retrieves replies of all relevant gateway service calls for simulation id.
        /// </summary>
        /// <param name="simulationId">Unique simulation id.</param>
        /// <param name="simulationResult">Contains the retrieved replies from the gateways.</param>
        /// <returns>Returns the result of the gateway access simulation request.</returns>
        internal CallResult GatewayAccessSimulation(string simulationId, out JsonGatewayAccessSimulation simulationResult)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GatewayAccessSimulation: Start.");
            SessionManagerLogging.WriteInfoLogEntry(string.Format
                                            (CultureInfo.CurrentCulture, "Specified parameter: 'simulationID'={0}", simulationId));

            // This script name is written inline, not as a constant like the other services.
            var url = UrlBase + "gatewayAccessSimulation.php";
            var query = $"simulationID={simulationId}&lang=en";
            string response;

            simulationResult = null;

            var jsonCallResult = DoWebRequest(url, query, out response);

            // Unlike the other public methods, this parses the reply even when the call did not
            // return Ok. After a transport error the reply is string.Empty, so simulationResult
            // stays null or the parse error is logged. The DoWebRequest result is always what is
            // returned.
            try
            {
                var ser = new JavaScriptSerializer();
                simulationResult = ser.Deserialize<JsonGatewayAccessSimulation>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GatewayAccessSimulation while trying to serialize a JsonGatewayAccessSimulation instance. Method will return the JsonCallResult received from the DoWegRequest call.",
                                                ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GatewayAccessSimulation: End.");
            return jsonCallResult;
        }

        /// <summary>
        /// Gets all current ticket information for an activation number.
        /// </summary>
        /// <param name="activationNumber">Activation number.</param>
        /// <param name="tickets">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetTicketsByActivationNumber(string activationNumber, out JsonGetTicketsForActivationNumber tickets)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketsByActivationNumber: Start.");
            SessionManagerLogging.WriteInfoLogEntry(string.Format
                                            (CultureInfo.CurrentCulture, "Specified parameter: 'activationNumber'={0}", activationNumber));

            var url = UrlBase + UrlGetTicketsByActivationNo;
            var query = $"activationNo={activationNumber}&lang=en";
            string response;

            tickets = null;

            var webResponse = DoWebRequest(url, query, out response);

            // Success here means the gateway's ReturnCode was 0. Only then is the reply parsed
            // into the typed result.
            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                tickets = ser.Deserialize<JsonGetTicketsForActivationNumber>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketsByActivationNumber while trying to serialize a JsonGetTicketsForActivationNumber instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                // Unlike GetLicenseUpdateAgain and PerformDongleMigrationStep, a parse failure
                // here replaces the Ok result with ResponseFormatError.
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketsByActivationNumber: End.");
            return webResponse;
        }

        /// <summary>
        /// Informs the gateway that a WibuKey has been invalidated on client side.
        /// </summary>
        /// <param name="context">The serialized context of the container of the key to be invalidated.</param>
        /// <param name="confirmationResult">Result.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult ConfirmWibuKeyInvalidation(string context, out JsonConfirmWibuKeyInvalidation confirmationResult)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmWibuKeyInvalidation: Start.");
            var url = UrlBase + UrlConfirmWibuKeyInvalidation;

            // The context goes out Base64-encoded; the gateway expects this form for every
            // 'context' field.
            context = context.ToBase64String();

            var query = $"context={context}&lang=en";
            string response;
            confirmationResult = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                confirmationResult = ser.Deserialize<JsonConfirmWibuKeyInvalidation>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmWibuKeyInvalidation while trying to serialize a JsonConfirmWibuKeyInvalidation instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmWibuKeyInvalidation: End.");
            return webResponse;
        }

        /// <summary>
        /// Retrieves the current data of a container that has been invalidated.
        /// </summary>
        /// <param name="context">The serialized context of the container of the key to be invalidated.</param>
        /// <param name="wibuKeyUpdateContext">Result.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetInvalidatedWibuKeyContext(string context, out JsonGetWibuKeyUpdateContext wibuKeyUpdateContext)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidatedWibuKeyContext: Start.");
            var url = UrlBase + UrlInvalidatedWibuKeyContext;

            context = context.ToBase64String();

            var query = $"context={context}&lang=en";
            string response;
            wibuKeyUpdateContext = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                wibuKeyUpdateContext = ser.Deserialize<JsonGetWibuKeyUpdateContext>(response);

                // decode ticket_CONTEXT data because they are encoded base64
                wibuKeyUpdateContext?.DecodeBase64();
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidatedWibuKeyContext while trying to serialize a JsonGetWibuKeyUpdateContext instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidatedWibuKeyContext: End.");
            return webResponse;
        }

        /// <summary>
        /// Retrieves the 'dummy' container entry for the given context.
        /// </summary>
        /// <param name="context">The serialized context of the container of the key to be invalidated.</param>
        /// <param name="dummyWibuKeyEntry">Result.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetDummyWibuKeyEntry(string context, out JsonGetWibuKeyUpdateContext dummyWibuKeyEntry)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetDummyWibuKeyEntry: Start.");
            var url = UrlBase + UrlGetDummyWibuKeyEntry;

            // This service uses the same request shape and reply type as
            // GetInvalidatedWibuKeyContext; only the script name differs.
            context = context.ToBase64String();

            var query = $"context={context}&lang=en";
            string response;
            dummyWibuKeyEntry = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                dummyWibuKeyEntry = ser.Deserialize<JsonGetWibuKeyUpdateContext>(response);

                // decode ticket_CONTEXT data because they are encoded base64
                dummyWibuKeyEntry?.DecodeBase64();
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetDummyWibuKeyEntry while trying to serialize a JsonGetWibuKeyUpdateContext instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetDummyWibuKeyEntry: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets basic information of a ticket.
        /// </summary>
        /// <param name="ticket">Ticket.</param>
        /// <param name="ticketInformation">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetTicketInformation(string ticket, out JsonGetTicketInformation ticketInformation)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketInformation: Start.");
            var url = UrlBase + UrlGetTicketInformation;
            var query = $"id={ticket}&lang=en";
            string response;

            ticketInformation = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                ticketInformation = ser.Deserialize<JsonGetTicketInformation>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketInformation while trying to serialize a JsonGetTicketInformation instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetTicketInformation: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets licenses from gateway.
        /// </summary>
        /// <param name="ticket">The ticket id.</param>
        /// <param name="firmCode">The firm code.</param>
        /// <param name="context">The context of the key.</param>
        /// <param name="ticketLicenseIds">The list of license ids as a string. The portions are divided by an '=' character.</param>
        /// <param name="getLicenses">Result of request.</param>
        /// <param name="actId">The activation number corresponding to the ticket.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetLicenses(string ticket, uint firmCode, string context, string ticketLicenseIds, string actId, out JsonGetLicenses getLicenses)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenses: Start.");
            SessionManagerLogging.WriteInfoLogEntry(
                                        string.Format(CultureInfo.CurrentCulture,
                                            "Specified parameters: 'ticket'={0}, 'firmCode'={1}, 'ticketLicenseIds'={2}, 'cmActId='{3}",
                                                    ticket, firmCode, ticketLicenseIds, actId));

            var url = UrlBase + UrlGetLicenses;

            // The context must be encoded before it is put into the query below.
            context = context.ToBase64String();

            // The same script as ReturnLicenses; 'lcaction=get' is what makes this a fetch.
            // 'cmactid' carries the activation number and 'cmserial' is sent empty; ReturnLicenses
            // fills them the other way round.
            var query = $"id={ticket}&firmcode={firmCode}&context={context}&ticketlicenseids={ticketLicenseIds}&lang=en&lcaction=get&cmactid={actId}&cmserial=";
            string response;
            getLicenses = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                getLicenses = ser.Deserialize<JsonGetLicenses>(response);

                // decode ticket_CONTEXT data because they are encoded base64
                getLicenses?.DecodeBase64();
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenses while trying to serialize a JsonGetLicenses instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenses: End.");
            return webResponse;
        }


        /// <summary>
        /// Returns licenses to gateway.
        /// </summary>
        /// <param name="ticket">The ticket id.</param>
        /// <param name="firmCode">The firm code.</param>
        /// <param name="context">The context of the key.</param>
        /// <param name="ticketLicenseIds">The list of license ids as a string. The portions are divided by an '=' character.</param>
        /// <param name="serial">Contains the serial of the cmact container.</param>
        /// <param name="returnLicenses">Result of request.</param>
        /// <param name="actId">The activation number corresponding to the ticket.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult ReturnLicenses(string ticket, uint firmCode, string context, string ticketLicenseIds,string serial, string actId, out JsonReturnLicenses returnLicenses)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ReturnLicenses: Start.");
            SessionManagerLogging.WriteInfoLogEntry(
                                                   string.Format(CultureInfo.CurrentCulture,
                                                  "Specified parameters: 'ticket'={0}, 'firmCode'={1}, 'ticketLicenseIds'={2}, 'cmActId='{3}",
                                                            ticket, firmCode, ticketLicenseIds,actId));

            // The service for the doLicenseUpdate call is the same as for a doGetLicenses. The difference is a hopefully distinct characteristic concerning the request properties.
            var url = UrlBase + UrlReturnLicenses;

            context = context.ToBase64String();

              // 'lcaction=deactivate' turns the same script into a return. Here 'cmactid' is empty
              // and 'cmserial' carries the serial, the reverse of GetLicenses. Swapping these
              // fields would send a different request.
              var query = $"id={ticket}&firmcode={firmCode}&context={context}&ticketlicenseids={ticketLicenseIds}&lang=en&lcaction=deactivate&cmactid=&cmserial={serial}";
            string response;
            returnLicenses = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                returnLicenses = ser.Deserialize<JsonReturnLicenses>(response);

                // decode ticket_CONTEXT data because they are encoded base64
                returnLicenses?.DecodeBase64();
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ReturnLicenses while trying to serialize a JsonGetLicenses instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ReturnLicenses: End.");
            return webResponse;
        }

        /// <summary>
        /// Confirms a license update at the gateway.
        /// </summary>
        /// <param name="ticket">The ticket id.</param>
        /// <param name="firmCode">The firm code.</param>
        /// <param name="context">The context of the key.</param>
        /// <param name="ticketLicenseIds">The list of license ids as a string. The portions are divided by an '=' character.</param>
        /// <param name="confirmLicenseUpdate">Result of request.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult ConfirmLicenseUpdate(string ticket, uint firmCode, string context, string ticketLicenseIds, out JsonConfirmLicenseUpdate confirmLicenseUpdate)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmLicenseUpdate: Start.");

            var url = UrlBase + UrlConfirmLicenseUpdate;

            context = context.ToBase64String();

            // No lcaction, cmactid or cmserial are sent, because confirmation has its own script.
            var query = $"id={ticket}&firmcode={firmCode}&context={context}&ticketlicenseids={ticketLicenseIds}&lang=en";
            string response;
            confirmLicenseUpdate = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                confirmLicenseUpdate = ser.Deserialize<JsonConfirmLicenseUpdate>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmLicenseUpdate while trying to serialize a JsonConfirmLicenseUpdate instance. Method will return 'JsonReturnType.JsonReturnLicenses'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.ConfirmLicenseUpdate: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets info if specified services are available.
        /// </summary>
        /// <param name="getServiceStatus">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetServiceStatus(out JsonGetServiceStatus getServiceStatus)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetServiceStatus: Start.");
            var url = UrlBase + UrlGetServiceStatus;
            // An empty body is posted, which DoWebRequest sends with ContentLength 0. This service
            // takes no 'lang' field.
            var query = string.Empty;
            string response;
            getServiceStatus = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                getServiceStatus = ser.Deserialize<JsonGetServiceStatus>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetServiceStatus. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetServiceStatus: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets the invalidation status of a wibu key.
        /// </summary>
        /// <param name="context">The context of the wibu key.</param>
        /// <param name="jsonGetInvalidationStatus">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetInvalidationStatus(string context, out JsonGetInvalidationStatus jsonGetInvalidationStatus)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidationStatus: Start.");
            var url = UrlBase + UrlGetInvalidationStatus;

            context = context.ToBase64String();

            var query = $"context={context}&lang=en";
            string response;
            jsonGetInvalidationStatus = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            // The raw reply is logged even on success, so the status the gateway sent can be read
            // from the log.
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidationStatus. The received response was '" + response + "'.");
            try
            {
                var ser = new JavaScriptSerializer();
                jsonGetInvalidationStatus = ser.Deserialize<JsonGetInvalidationStatus>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidationStatus. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidationStatus: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets the license constraint information of a several licenses.
        /// </summary>
        /// <param name="ticket">The ticket id.</param>
        /// <param name="ticketLicenseIds">The list of license ids as a string. The portions are divided by an '=' character..</param>
        /// <param name="getLicenseConstraintInformation">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetConstraintInformation(string ticket, string ticketLicenseIds, out JsonGetConstraintInformation getLicenseConstraintInformation)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseConstraintInformation: Start.");
            SessionManagerLogging.WriteInfoLogEntry("Specified parameters: 'ticket'=" + ticket + ", 'ticketLicenseIds'=" + ticketLicenseIds);
            var url = UrlBase + UrlGetConstraintInformation;
            // ticketLicenseIds is sent as one field, exactly as the caller built it.
            var query = $"id={ticket}&ticketlicenseids={ticketLicenseIds}&lang=en";
            string response;
            getLicenseConstraintInformation = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                getLicenseConstraintInformation = ser.Deserialize<JsonGetConstraintInformation>(response);
            }
            catch (Exception ex)
            {
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseConstraintInformation while trying to serialize a JsonGetLicenseConstraintInformation instance. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetLicenseConstraintInformation: End.");
            return webResponse;
        }

        /// <summary>
        /// Gets the tickets relevant for a context.
        /// </summary>
        /// <param name="context">The context of the key.</param>
        /// <param name="jsonGetTicketsByContext">If request was successful a response will be written here.</param>
        /// <returns>Returns the result of the request.</returns>
        internal CallResult GetRelevantTickets(string context, out JsonGetTicketsByContext jsonGetTicketsByContext)
        {
            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetRelevantTickets: Start.");
            var url = UrlBase + UrlGetTicketsByContext;

            // The context is encoded the same way as for the other context-based services.
            context = context.ToBase64String();

            var query = $"context={context}&lang=en";
            string response;
            jsonGetTicketsByContext = null;

            var webResponse = DoWebRequest(url, query, out response);

            if (webResponse.Type != CallResultType.Ok)
                return webResponse;

            try
            {
                var ser = new JavaScriptSerializer();
                jsonGetTicketsByContext = ser.Deserialize<JsonGetTicketsByContext>(response);
            }
            catch (Exception ex)
            {
                // A parse failure yields ResponseFormatError. The out value stays null.
                SessionManagerLogging.WriteExceptionLogEntry(true,
                                                "An error occurred at method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetInvalidationStatus. Method will return 'JsonReturnType.ResponseFormatError'",
                                                ex);
                return new CallResult(CallResultType.ResponseFormatError, "Client received a HTTP response with an unexpected format.", ex);
            }

            SessionManagerLogging.WriteInfoLogEntry("Method torneTec.SessionManager.Licensing.GatewayApi.JsonCall.GetRelevantTickets: End.");
            return webResponse;
        }
        #endregion
    }
}
