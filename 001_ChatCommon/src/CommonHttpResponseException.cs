/*
 * Exception carrying a URL and HTTP status code; it passes no message to the base Exception, so
 * Message keeps its default text.
 */
using System;
using System.Net;

namespace Chat.Common
{
    public class CommonHttpResponseException : Exception
    {
        public CommonHttpResponseException(string url, HttpStatusCode statusCode)
        {
            Url = url;
            StatusCode = statusCode;
        }

        public string Url { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
