using System.Collections.Generic;
using FenleBex.Dto;
using Newtonsoft.Json;

namespace FenleBex.Model
{
    /// <summary>
    /// Body of the sign-in request.
    /// </summary>
    public class SignInRequest
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// What the API answers to a sign-in (the token) or to a failed request (the message).
    /// </summary>
    public class ApiAnswer
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// One page of the filtered record query, with the values of the paging headers.
    /// </summary>
    public class DataCardPage
    {
        public List<ApiDataCardPayload> DataCards { get; set; } = new List<ApiDataCardPayload>();
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalWithImage { get; set; }
        public int TotalWithoutImage { get; set; }
        public int TotalRecordsInProject { get; set; }
    }
}
