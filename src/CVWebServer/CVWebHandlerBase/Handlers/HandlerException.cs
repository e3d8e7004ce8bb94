/*
 * Exception that carries an HTTP status code and a numeric error code next to its message, both
 * fixed at construction.
 */
using System;
using System.Net;

namespace GALLANIX.WebServer.Handlers {
    public class HandlerException : Exception {
        public HandlerException(HttpStatusCode statusCode, int errorCode, string message) : base(message) {
            StatusCode = statusCode;
            ErrorCode = errorCode;
        }

        public HttpStatusCode StatusCode { get; }
        public int ErrorCode { get; }
    }
}
