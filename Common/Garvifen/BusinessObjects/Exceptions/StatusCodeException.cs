/*
 * A refusal of the terminal server, with its status code.
 */
using System;

namespace Garvifen.BusinessObjects.Exceptions
{
    public class StatusCodeException : Exception
    {
        public StatusCodeException(int statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }
}
