/*
 * Thin wrapper that exposes two interop firmware queries, UEFI boot mode and PCIe slot count, and
 * passes their results and any exceptions straight to callers.
 */
namespace DSAArcDetect64.Models
{

    using static DSACoreInterop.Firmware;

    public class Firmware
    {
        protected DSACoreInterop.Firmware FirmwareInterop { get; set; }

        public Firmware()
        {
            FirmwareInterop = new DSACoreInterop.Firmware();
        }

        public bool IsRunningInUefiMode()
        {
            return FirmwareInterop.IsRunningInUefiMode();
        }

        public uint GetPcieSlotCount()
        {
            return FirmwareInterop.GetPcieSlotCount();
        }
    }
}
