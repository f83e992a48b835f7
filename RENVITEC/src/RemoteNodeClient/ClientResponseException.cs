/*
 * An exception that keeps an HTTP status code and the response content alongside the base message
 * and optional inner exception.
 */
using System;
using System.Net;

namespace RemoteNodeClient {
  public class ClientResponseException : Exception {
    public HttpStatusCode StatusCode { get; }

    public string Content { get; }

    public ClientResponseException(HttpStatusCode statusCode, string content, string message, Exception inner = null) : base(message, inner) {
      this.StatusCode = statusCode;
      this.Content = content;
    }
  }
}
