/*
 * Defines the base exception for REST API errors, carrying an HTTP status code (400 unless given)
 * and an optional ErrorModel body. Constructors that take a status code or an error chain into the
 * four-argument constructor, which checks the code before storing it. The others leave StatusCode
 * at the default and Error null.
 */
using DraroVia.Common.Data.Model.Platform;
using System;
using System.Net;
using System.Runtime.Serialization;

namespace DraroVia.Common.InterfaceProvider.Rest
{

    [Serializable]
    public class BaseRestApiException : Exception, IRestApiException
    {
        /// <summary>
        /// Read by the StatusCode initializer and by the ErrorModel-only constructor when an
        /// exception is created, so changing it affects only exceptions created afterwards.
        /// </summary>
        protected static int DefaultStatusCode = 400;

        public virtual ErrorModel Error { get; }

        public HttpStatusCode HttpStatusCode => (HttpStatusCode)StatusCode;

        public virtual int StatusCode { get; } = DefaultStatusCode;

        public BaseRestApiException()
        { }

        public BaseRestApiException(string message) : base(message)
        { }

        public BaseRestApiException(string message, int statusCode)
            : this(message, statusCode, null, null)
        { }

        public BaseRestApiException(string message, ErrorModel error)
            : this(message, DefaultStatusCode, error, null)
        { }

        public BaseRestApiException(string message, int statusCode, ErrorModel error)
            : this(message, statusCode, error, null)
        { }


        public BaseRestApiException(string message, Exception inner) 
            : base(message, inner)
        { }

        public BaseRestApiException(string message, int statusCode, ErrorModel error, Exception inner) 
            : base(message, inner)
        {
            ValidateStatusCode(statusCode);

            StatusCode = statusCode;
            Error = error;
        }

        protected BaseRestApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        protected static void ValidateStatusCode(int statusCode)
        {
            // Accepts 100 through 599: for example 599 passes and 600 throws, so the exception is
            // never built with a code outside that span.
            if (statusCode < 100 || statusCode >= 600)
            {
                throw new ArgumentOutOfRangeException("statusCode", statusCode, $"statusCode is out of range [100..500].");
            }
        }

    }
}
