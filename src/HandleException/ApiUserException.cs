using System;

namespace FenleBex.HandleException
{
    [Serializable]
    public class ApiUserException : Exception
    {
        public int HttpCode { get; }
        public string HttpMessage { get; }

        public ApiUserException()
        {
        }

        /// <summary>
        /// Sets the HTTP details; the server's message is also the exception's Message. The other
        /// constructors leave HttpCode at 0.
        /// </summary>
        public ApiUserException(int httpCode, string httpMessage) : base(httpMessage)
        {
            HttpCode = httpCode;
            HttpMessage = httpMessage;
        }

        public ApiUserException(string message) : base(message)
        {
        }

        public ApiUserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
