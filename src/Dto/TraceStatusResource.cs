using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenleBex.Dto
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TraceStatusResource
    {
        public string DataCardId { get; set; }
        public string ProjectId { get; set; }
        public string TraceStatus { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class TraceStatusListResource
    {
        public List<TraceStatusResource> DataCards { get; set; } = new List<TraceStatusResource>();
    }
}
