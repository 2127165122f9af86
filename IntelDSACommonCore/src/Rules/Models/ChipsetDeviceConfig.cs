namespace Intel.DSA.CommonCore.Rules.Models
{
    /// <summary>
    /// One chipset device of the Resizable BAR configuration; DeviceId is matched inside the
    /// device's hardware ids.
    /// </summary>
    public class ChipsetDeviceConfig
    {
        public string DeviceId { get; set; }

        public string Description { get; set; }

        public bool Desktop { get; set; }
    }
}
