/*
 * Holds the REST client's log and exception texts as constants, grouped in nested classes by
 * severity: error, warn, help, info, debug and exception text. Most carry composite-format
 * placeholders such as {0}, so callers must pass one argument per index. A format call given fewer
 * arguments than the highest index throws FormatException. Some texts use {@0}, a message-template
 * destructuring hint that string.Format itself rejects, so those texts only work through a logger
 * that understands message templates.
 */
namespace MetricsStore.Rest.Client.Utils
{
    internal static class Messages
    {
        #region Error messages
        internal static class Error
        {
            /// <summary>
            /// These five carry no placeholders and read as complete sentences, so they can be
            /// logged or thrown without any formatting step.
            /// </summary>
            public const string RemoteServerHttpError = "REST request failed due to the remote server HTTP error.";
            public const string TransportError = "REST request failed due to transport error.";
            public const string TimeOutError = "REST request failed due to timeout.";
            public const string RequestAborted = "REST request was aborted.";
            public const string UnexpectedError = "REST request failed due to unexpected error.";
            /// <summary>
            /// Takes host then requestId, the same two arguments in the same order as
            /// AttemptingLoginWithNewToken in Info.
            /// </summary>
            public const string LoginFailedWithNewToken = "Could not login with re-issued token! [host: '{0}', requestId: '{1}']";
            public const string FailedToFormatErrorMsg = "Failed to format error message";
            /// <summary>
            /// Reports the same condition as Exceptions.BearerTokenIsInvalid, but that one takes
            /// only the server as {0}, while this one takes host and requestId. Swapping one text
            /// for the other changes the argument count.
            /// </summary>
            public const string BearerTokenIsInvalid = "Bearer Token returned by the remote server is invalid or expired [host: '{0}', requestId: '{1}']";
            public const string FilterStackTraceFailed = "FilterStackTrace failed! Returning full stack trace.";

            /// <summary>
            /// Both name the destination node, but the command variant puts commandPath first, so
            /// there destinationNodeId moves to {1}.
            /// </summary>
            public const string CouldNotFindEnabledAdapterForNode = "Could not find enabled adapter for node! [destinationNodeId: '{0}']";
            public const string FailedToSendCommandNoEnabledAdapter = "Failed to send command - no enabled adapter found for destination node! [commandPath: '{0}', destinationNodeId: '{1}']";
        }
        #endregion Error messages

        #region Warn messages
        internal static class Warn
        {
            public const string PayloadNotSupported = "Payload was provided but is not supported for the specified HTTP method [method: '{0}', requestId: '{1}']";
            public const string FailedToExecuteRequest = "REST request failed because of network error! [destinationNodeId: '{0}', adapterIP: '{1}'].";
            /// <summary>
            /// Each of these takes two arguments: a node id or request URL, then the current
            /// address or the number of attempts left.
            /// </summary>
            public const string FailedToSendRequestToNode = "Failed to send REST request to node by current nodeIP! Retrying with another management adapter. [destinationNodeId: '{0}', currentNodeIP: '{1}]'";
            public const string RetryingFailedRequest = "Request has failed! Retrying. [requestURL: '{0}', attemptsLeft: '{1}]'";
            public const string FailedToSendCommandToNode = "Failed to send remote command to node by current nodeIP! Retrying with another management adapter. [nodeId: '{0}', currentNodeIP: '{1}]'";
        }
        #endregion Warn messages

        #region Help messages
        internal static class Help
        {
            public const string RemoteCertMismatch = "Possibly a certificate on a partner node is not the same as the certificate on the current node.";
        }
        #endregion Help messages

        #region Info messages
        internal static class Info
        {
            public const string PrepareToLogin = "Prepare to login [host: '{0}', port: '{1}', apiVersion: '{2}']";
            public const string LoginStarted = "Login started [url: '{0}', requestId: '{1}']";
            public const string AttemptingLoginWithNewToken = "Login with current token failed. Attempting login with re-issued token. [host: '{0}', requestId: '{1}']";
            public const string AuthorizationRetry = "Request authorization failed. Login retry will be done. [url: '{0}', requestId: '{1}']";
            public const string LoginSuccess = "Logged in successfully! [host: '{0}', requestId: '{1}']";
        }
        #endregion Info messages

        #region Debug messages
        internal static class Debug
        {
            /// <summary>
            /// Argument zero is a whole object, logged by its structure under the @ hint, with
            /// requestId second.
            /// </summary>
            public const string PrepareRequestStart = "Prepare to HTTP request started ['{@0}', requestId: '{1}']";
            public const string PrepareRequestFinish = "Prepare to HTTP request finished [requestId: '{0}']";

            public const string ExecuteRequestStart = "Execute HTTP request started [method: '{0}', url: '{1}', requestId: '{2}']";
            public const string ExecuteRequestFinish = "Execute HTTP request finished [method: '{0}', url: '{1}', requestId: '{2}']";
            public const string ExecuteRequestFailed = "Execute HTTP request failed [method: '{0}', url: '{1}', requestId: '{2}', error: '{3}']";
            /// <summary>
            /// Takes five arguments with the delay first, so delay, method, url, requestId and
            /// attemptsLeft map to {0} through {4}. ExecuteRequestFailed instead puts the error
            /// last, at {3}.
            /// </summary>
            public const string ExecuteRequestFailedRetry = "Execute HTTP request failed. Next retry in '{0}' [method: '{1}', url: '{2}', requestId: '{3}', attemptsLeft: '{4}']";

            /// <summary>
            /// Takes the node id, then the new address used for that node.
            /// </summary>
            public const string AddressUsedForNodeChanged = "Address for sending REST requests to node has changed! [nodeId: '{0}', newAddress: '{1}']";
        }
        #endregion Debug messages

        #region Exceptions
        internal static class Exceptions
        {
            public const string BearerTokenIsInvalid = "Bearer Token returned by the remote server '{0}' is invalid or expired.";
        }
        #endregion Exceptions
    }
}
