using System.Collections.Generic;
using Newtonsoft.Json;

namespace FenleBex.Dto
{
    /// <summary>
    /// A self-capture invitation for one card. Status is the capture service's SELF_CAPTURE_*
    /// value, filled in its answers.
    /// </summary>
    public class SelfCapture
    {
        [JsonProperty("projectId")]
        public string ProjectId { get; set; }
        [JsonProperty("dataCardId")]
        public string DataCardId { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("typeInvite")]
        public string TypeInvite { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    public class SelfCaptureList
    {
        [JsonProperty("dataCards")]
        public List<SelfCapture> DataCards { get; set; } = new List<SelfCapture>();
    }

    /// <summary>
    /// Asks for, and answers with, the invitation status of each listed card.
    /// </summary>
    public class SelfCaptureStatusList
    {
        [JsonProperty("dataCards")]
        public List<SelfCapture> DataCards { get; set; } = new List<SelfCapture>();
    }
}
