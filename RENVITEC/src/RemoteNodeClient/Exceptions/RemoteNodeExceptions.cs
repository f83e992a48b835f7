using System;

namespace RemoteNodeClient.Exceptions
{
    /// <summary>
    /// The partner node did not accept the credentials of the request.
    /// </summary>
    public class WrongCredentialsException : Exception
    {
        /// <summary>
        /// Reuses the inner exception's message. With no inner exception it falls back to "Wrong
        /// credentials.".
        /// </summary>
        public WrongCredentialsException(Exception inner) : base(inner?.Message ?? "Wrong credentials.", inner) { }
    }

    /// <summary>
    /// The partner node could not be reached.
    /// </summary>
    public class PartnerConnectionException : Exception
    {
        /// <summary>
        /// Example: ip "node-a" and message "timeout" give "Connection to partner node 'node-a'
        /// failed: timeout".
        /// </summary>
        public PartnerConnectionException(string ip, string message, Exception inner) : base($"Connection to partner node '{ip}' failed: {message}", inner) { }
    }

    /// <summary>
    /// The partner node failed to execute a command.
    /// </summary>
    public class FailedPartnerCommandException : Exception
    {
        public FailedPartnerCommandException(string message, Exception inner = null) : base(message, inner) { }
    }
}
