using Intel.DSA.CommonCore.Rules.Enums;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// The Resizable BAR verdict: what was found and the one message to show, if any.
    /// </summary>
    public class ArcOutput
    {
        public List<string> FoundDeviceIds { get; set; } = new List<string>();

        public bool ArcPresent { get; set; }

        public bool ShowMessage { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public MessageIds MessageId { get; set; }

        public string ProcessorVendor { get; set; }

        public List<string> ChipsetDevices { get; set; } = new List<string>();

        public bool IsMobileFormFactor { get; set; }

        public string SerializeToJson()
        {
            return JsonSerializer.Serialize(this);
        }
    }
}
