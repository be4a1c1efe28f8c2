/*
 * Defines JSON shapes for assigning an account to a project and for a search reply that keeps
 * users apart from guests. Guest holds an email with four permission flags, all false until set.
 * Its password and owner stay null when the payload omits them.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FenleBex.Dto
{
    public class ProjectAssignUser
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("userAccount")]
        public string UserAccount { get; set; }
        [JsonProperty("accountType")]
        public string AccountType { get; set; }
    }
    /// <summary>
    /// Either list stays null when its key is missing from the JSON, since no initializer is given.
    /// </summary>
    public class SearchResult
    {
        [JsonProperty("users")]
        public List<UserInfo> Users { get; set; }
        [JsonProperty("guests")]
        public List<Guest> Guests { get; set; }        
    }
    public class Guest
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("create")]
        public bool Create { get; set; } = false;
        [JsonProperty("edit")]
        public bool Edit { get; set; } = false;
        [JsonProperty("update")]
        public bool Update { get; set; } = false;
        [JsonProperty("delete")]
        public bool Delete { get; set; } = false;
        [JsonProperty("password")]
        public string Password { get; set; } = null;
        [JsonProperty("owner")]
        public string Owner { get; set; } = null;        
        [JsonProperty("accessAllowedType")]
        public string AccessAllowedType { get; set; }
    }
}
