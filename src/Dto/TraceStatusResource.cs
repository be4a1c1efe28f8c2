/*
 * Request body for changing trace status: each entry names a project, a card and its new status,
 * gathered under dataCards, and APIService.ChangeDataCardStatus posts the whole list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    public class TraceStatusResource
    {
        [JsonProperty("dataCardId")]
        public string DataCardId { get; set; }
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("traceStatus")]
        public string TraceStatus { get; set; }
    }

    public class TraceStatusListResource
    {
        [JsonProperty("dataCards")]
        public List<TraceStatusResource> DataCards { get; set; } = new List<TraceStatusResource>();
    }
}
