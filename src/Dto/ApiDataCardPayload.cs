/*
 * Newtonsoft.Json data classes for one card record and its images, each property bound by
 * JsonProperty to the camelCase name the API uses. APIService reads these objects from the filter
 * and by-id answers and posts them on upload. A card carries its field values in Data and, when
 * present, a list of image entries, each with file name, format, size and a FileBase64 text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    /// <summary>
    /// A card record as the API sends and receives it. The filtered list leaves Images out and
    /// tells HasImage instead.
    /// </summary>
    public class ApiDataCardPayload
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("dataCardId")]
        public string DataCardId { get; set; }
        [JsonProperty("checksum")]
        public string Checksum { get; set; }
        [JsonProperty("data")]
        public List<DataItem> Data { get; set; } = new List<DataItem>();
        [JsonProperty("images")]
        public List<ApiImageInfoPayload> Images { get; set; }
        [JsonProperty("hasImage")]
        public bool HasImage { get; set; }
        [JsonProperty("favorite")]
        public bool? Favorite { get; set; }
        [JsonProperty("reviewed")]
        public bool? Reviewed { get; set; }
        [JsonProperty("traceStatus")]
        public string TraceStatus { get; set; }
        [JsonProperty("traceStatusDate")]
        public DateTime? TraceStatusDate { get; set; }
        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }

        public ApiDataCardPayload() { }

        /// <summary>
        /// Sets only the two ids; every other property keeps its default, Data an empty list and
        /// Images null.
        /// </summary>
        public ApiDataCardPayload(string projectId, string dataCardId)
        {
            ProjectId = projectId;
            DataCardId = dataCardId;
        }
    }

    public class ApiImageInfoPayload
    {
        [JsonProperty("fileSize")]
        public long FileSize { get; set; }
        [JsonProperty("fileName")]
        public string FileName { get; set; }
        [JsonProperty("fileFormat")]
        public string FileFormat { get; set; }
        [JsonProperty("cardType")]
        public string CardType { get; set; }
        [JsonProperty("fileBase64")]
        public string FileBase64 { get; set; }
        [JsonProperty("created")]
        public DateTime? Created { get; set; }
        [JsonProperty("updated")]
        public DateTime? Updated { get; set; }

        public ApiImageInfoPayload() { }

        public ApiImageInfoPayload(string fileBase64)
        {
            FileBase64 = fileBase64;
        }
    }
}
