/*
 * An exception for a failed HTTP call that keeps the status code and response body; a 404 with
 * body "missing" gives the message "404 NotFound: missing".
 */
using System;
using System.Net;

namespace Common.Support.ErrorHandling
{
    public class ServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public string Content { get; }

        public ServiceException(HttpStatusCode statusCode, string content)
            : base($"{(int)statusCode} {statusCode}: {content}")
        {
            StatusCode = statusCode;
            Content = content;
        }
    }
}
