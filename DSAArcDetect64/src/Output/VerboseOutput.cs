/*
 * Prints a human-readable report of the inputs the detector considers, without making a decision.
 * It loads config first, then enumerates devices once and shares that snapshot between Chipset and
 * ArcDevice.
 */
using System;
using System.Linq;

namespace DSAArcDetect64.Output
{
    using DSAArcDetect64.Models;

    public class VerboseOutput : OutputBase
    {
        public VerboseOutput(Uri dataUri, string oemName) : base(dataUri, oemName)
        {
        }

        public override void RunDetection()
        {
            // Must run before Chipset, Processor and ArcDevice are built, because each receives
            // the Config field. It throws if no config can be loaded.
            LoadConfig();

            Console.WriteLine("OEM: " + OemName);

            Os os = new Os();

            Console.WriteLine(string.Format("OS Compatibility: {0}", os.IsCompatible()));

            Firmware firmware = new Firmware();

            Console.WriteLine(string.Format("UEFI Boot Mode: {0}", firmware.IsRunningInUefiMode()));

            FormFactor formFactor = new FormFactor();

            Console.WriteLine(string.Format("Is Mobile Form Factor: {0}", formFactor.IsMobile()));

            Console.WriteLine(string.Format("PCIe Slots: {0}", firmware.GetPcieSlotCount()));

            AvailableDevices availableDevices = new AvailableDevices();

            // Fills the device snapshot once; the chipset and ArcDevice checks below both read it,
            // so they see the same devices.
            availableDevices.EnumerateDevices();

            Chipset chipset = new Chipset(Config, availableDevices);

            bool isChipset = chipset.IsSupportedChipset(out var matchedChipsetDevices, out string chipsetSeries, out bool isDesktop);

            // When no series matches, the list is the empty result of the last series tried, and
            // the parentheses print empty.
            Console.WriteLine(string.Format("Supported Chipset: {0} ({1}) - Desktop: {2}", isChipset, string.Join(", " ,matchedChipsetDevices.Select(o => o.Description).ToList()), isDesktop));

            Processor processor = new Processor(Config);

            bool isIntelProcessor = processor.IsIntelProcessor(out string vendor, out string brand, out int family, out int model);

            // Family and model print as uppercase hex; for example, family 6 and model 151 print
            // as "0x6 0x97".
            Console.WriteLine(string.Format("Supported Processor: {0} ({1}: {2} [0x{3:X} 0x{4:X}])", isIntelProcessor, vendor, brand, family, model));

            ArcDevice arcDevice = new ArcDevice(Config, availableDevices);

            bool isArc = arcDevice.IsArcDevicePresent(out var foundDeviceIds);

            Console.WriteLine(string.Format("Arc Device Present: {0} ({1})", isArc, string.Join(", ", foundDeviceIds)));

            IntelGraphicsDriver graphicsDriver = new IntelGraphicsDriver();

            if (graphicsDriver.CheckResizableBarStatus(out bool isSupported, out bool isEnabled, out int errorCode))
            {
                Console.WriteLine(string.Format("Resizable bar supported: {0}", isSupported));
                Console.WriteLine(string.Format("Resizable bar enabled: {0}", isEnabled));
            }
            else
            {
                Console.WriteLine(string.Format("Failed to check graphics driver for resizable bar status. Error 0x{0:X8}", errorCode));
            }

            Console.WriteLine("----------------------------------------");
        }
    }
}
