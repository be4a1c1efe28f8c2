/*
 * Carries a login result, with HTTP code, message, credentials and bearer token. The two-argument
 * constructor sets only the HTTP fields and leaves the rest null.
 */
using System;

namespace FenleBex.Dto
{
    [Serializable]
    public class LoggedUser
    {
        public int HttpCode { get; set; }
        public string Message { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string BearerToken { get; set; }

        public LoggedUser() { }

        public LoggedUser(int httpCode, string message)
        {
            HttpCode = httpCode;
            Message = message;
        }
    }
}
