/*
 * Identifies the chipset by matching config-defined chipset series against the shared device
 * snapshot. IsSupportedChipset tries each IntelChipsets series in config order and stops at the
 * first with a matching device, reporting its name and whether any matched entry is marked
 * Desktop. Is12thGenChipset checks only the series named "600".
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.Linq;

namespace DSAArcDetect64.Models
{
    using DSACoreInterop;

    public class Chipset
    {
        private const string CHIPSET_12TH_GEN = "600";

        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        public Chipset(Config config, AvailableDevices availableDevices)
        {
            AvailableDevices = availableDevices;
            Config = config;
        }

        public bool IsSupportedChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices, out string chipsetSeries, out bool isDesktop)
        {
            matchedChipsetDevices = null;
            chipsetSeries = null;
            isDesktop = false;

            foreach (ChipsetConfig intelChipset in Config.IntelChipsets)
            {
                if (AvailableDevices.IsAnyDevicePresent(intelChipset.Devices, out matchedChipsetDevices, out List<Device> matchedDevices))
                {
                    chipsetSeries = intelChipset.Name;
                    // Desktop is true if any one matched entry has Desktop set, so a mix of
                    // desktop and non-desktop entries counts as desktop.
                    isDesktop = matchedChipsetDevices.Where(o => o.Desktop == true).ToList().Count > 0;

                    break;
                }
            }

            // With an empty IntelChipsets list the out list stays null; null?.Count gives null,
            // and null > 0 is false.
            return matchedChipsetDevices?.Count > 0;
        }

        public bool Is12thGenChipset(out List<ChipsetDeviceConfig> matchedChipsetDevices)
        {
            matchedChipsetDevices = null;

            ChipsetConfig chipset12thGen = Config.IntelChipsets.SingleOrDefault(o => o.Name == CHIPSET_12TH_GEN);

            AvailableDevices.IsAnyDevicePresent(chipset12thGen.Devices, out matchedChipsetDevices, out List<Device> matchedDevices);

            return matchedChipsetDevices?.Count > 0;
        }
    }
}
