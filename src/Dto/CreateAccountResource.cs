/*
 * Maps the JSON reply to an account creation, pairing each property with the exact key in its
 * JsonProperty attribute, including a plain-text password field.
 */
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    public class CreateAccountResource
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("message")]
        public string Message { get; set; }
        [JsonProperty("account")]
        public string Account { get; set; }
        [JsonProperty("plainPassword")]
        public string PlainPassword { get; set; }
        [JsonProperty("MessageSentByMail")]
        public bool MessageSentByMail { get; set; }
    }
}
