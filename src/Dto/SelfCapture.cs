using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace FenleBex.Dto
{
    /// <summary>
    /// A self-capture invitation for one card. Status is the capture service's SELF_CAPTURE_*
    /// value, filled in its answers.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SelfCapture
    {
        public string ProjectId { get; set; }
        public string DataCardId { get; set; }
        public string Email { get; set; }
        public string TypeInvite { get; set; }
        public string Status { get; set; }
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SelfCaptureList
    {
        public List<SelfCapture> DataCards { get; set; } = new List<SelfCapture>();
    }

    /// <summary>
    /// Asks for, and answers with, the invitation status of each listed card.
    /// </summary>
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class SelfCaptureStatusList
    {
        public List<SelfCapture> DataCards { get; set; } = new List<SelfCapture>();
    }
}
