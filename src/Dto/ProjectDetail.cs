using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenleBex.Dto
{
    /// <summary>
    /// A project as the API lists it, or as the local store holds it. ProjectStatus is set by the
    /// program (Constants.PROJECT_STATUS_*), not by the server.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ProjectDetail
    {
        public string ProjectId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime? Created { get; set; }
        [JsonIgnore]
        public string ProjectStatus { get; set; }
        public List<DataItem> Labels { get; set; } = new List<DataItem>();
        public List<Guest> Guests { get; set; } = new List<Guest>();
        public List<UserInfo> Users { get; set; } = new List<UserInfo>();
    }

    /// <summary>
    /// One field of a card: the label it belongs to and, in Text, the card's value.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class DataItem
    {
        public string LabelId { get; set; }
        public int LabelOrder { get; set; }
        public string LabelText { get; set; }
        public string Text { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class UserInfo
    {
        public string Email { get; set; }
        public string AccountType { get; set; }
        public string AccountStatus { get; set; }
    }
}
