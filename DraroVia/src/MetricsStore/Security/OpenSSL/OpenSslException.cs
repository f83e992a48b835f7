/*
 * Exception type for OpenSSL-related failures; its constructors follow the usual .NET pattern,
 * including the serialization constructor that goes with the Serializable attribute.
 */
using System;

namespace MetricsStore.Security.OpenSSL
{
    [Serializable]
    public class OpenSslException : Exception
    {
        public OpenSslException() { }
        public OpenSslException(string message) : base(message) { }
        public OpenSslException(string message, Exception inner) : base(message, inner) { }

        protected OpenSslException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
