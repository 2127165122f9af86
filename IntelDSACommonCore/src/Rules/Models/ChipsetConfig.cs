using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// A chipset series (for example "600") and the devices that identify it.
    /// </summary>
    public class ChipsetConfig
    {
        public string Name { get; set; }

        public List<ChipsetDeviceConfig> Devices { get; set; }
    }
}
