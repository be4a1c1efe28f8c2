/*
 * Carries a search filter keyed by the camelCase JSON names in its attributes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    public class FilterResource
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("searchText")]
        public string SearchText { get; set; }
        [JsonProperty("labelId")]
        public string LabelId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a payload without traceStatus leaves it empty rather than
        /// null.
        /// </summary>
        [JsonProperty("traceStatus")]
        public List<string> TraceStatus { get; set; } = new List<string>();
    }
}
