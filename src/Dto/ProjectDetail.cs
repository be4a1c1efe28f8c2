using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    /// <summary>
    /// A project as the API lists it, or as the local store holds it. ProjectStatus is set by the
    /// program (Constants.PROJECT_STATUS_*), not by the server.
    /// </summary>
    public class ProjectDetail
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        [JsonIgnore]
        public string ProjectStatus { get; set; }
        [JsonProperty("labels")]
        public List<DataItem> Labels { get; set; } = new List<DataItem>();
        [JsonProperty("guests")]
        public List<Guest> Guests { get; set; } = new List<Guest>();
        [JsonProperty("users")]
        public List<UserInfo> Users { get; set; } = new List<UserInfo>();
    }

    /// <summary>
    /// One field of a card: the label it belongs to and, in Text, the card's value.
    /// </summary>
    public class DataItem
    {
        [JsonProperty("labelId")]
        public string LabelId { get; set; }
        [JsonProperty("labelOrder")]
        public int LabelOrder { get; set; }
        [JsonProperty("labelText")]
        public string LabelText { get; set; }
        [JsonProperty("text")]
        public string Text { get; set; }
    }

    public class UserInfo
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("accountType")]
        public string AccountType { get; set; }
        [JsonProperty("accountStatus")]
        public string AccountStatus { get; set; }
    }
}
