/*
 * Reports whether any enumerated, present device has a hardware ID containing one of the
 * configured ArcDevices strings. The matching is done by the shared AvailableDevices instance,
 * which must already have enumerated devices.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;

namespace DSAArcDetect64.Models
{
    using DSACoreInterop;

    public class ArcDevice
    {
        protected AvailableDevices AvailableDevices { get; set; }
        protected Config Config { get; set; }

        public ArcDevice(Config config, AvailableDevices availableDevices)
        {
            AvailableDevices = availableDevices;
            Config = config;
        }

        public bool IsArcDevicePresent(out List<string> matchedDeviceIds)
        {
            AvailableDevices.IsAnyDevicePresent(Config.ArcDevices, out matchedDeviceIds, out List<Device> matchedDevices);

            return matchedDeviceIds.Count > 0;
        }
    }
}
