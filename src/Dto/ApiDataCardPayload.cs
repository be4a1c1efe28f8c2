using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenleBex.Dto
{
    /// <summary>
    /// A card record as the API sends and receives it. The filtered list leaves Images out and
    /// tells HasImage instead.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ApiDataCardPayload
    {
        public string ProjectId { get; set; }
        public string DataCardId { get; set; }
        public string Checksum { get; set; }
        public List<DataItem> Data { get; set; } = new List<DataItem>();
        public List<ApiImageInfoPayload> Images { get; set; }
        public bool HasImage { get; set; }
        public bool? Favorite { get; set; }
        public bool? Reviewed { get; set; }
        public string TraceStatus { get; set; }
        public DateTime? TraceStatusDate { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public ApiDataCardPayload() { }

        public ApiDataCardPayload(string projectId, string dataCardId)
        {
            ProjectId = projectId;
            DataCardId = dataCardId;
        }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class ApiImageInfoPayload
    {
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileFormat { get; set; }
        public string CardType { get; set; }
        public string FileBase64 { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }

        public ApiImageInfoPayload() { }

        public ApiImageInfoPayload(string fileBase64)
        {
            FileBase64 = fileBase64;
        }
    }
}
