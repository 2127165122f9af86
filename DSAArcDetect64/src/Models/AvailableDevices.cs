/*
 * Holds one snapshot of system devices and matches their hardware IDs against configured ID
 * fragments. EnumerateDevices fills the snapshot and must run before either IsAnyDevicePresent
 * overload, because both iterate Devices in a parallel loop. Each overload tests every hardware ID
 * of every device against every known entry with a case-insensitive substring search. Under a
 * shared lock it collects distinct matched config entries and distinct matched devices. The string
 * overload also requires the device to report IsPresent; the ChipsetDeviceConfig overload does
 * not.
 */
using Intel.DSA.CommonCore.Rules.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DSAArcDetect64.Models
{
    using DSACoreInterop;

    public class AvailableDevices
    {
        protected DeviceEnumerator DeviceEnumerator { get; set; }
        protected List<Device> Devices { get; set; }

        /// <summary>
        /// Guards additions to the result lists from the parallel loop bodies, since List&lt;T&gt;
        /// does not support concurrent writers.
        /// </summary>
        private readonly object _lock = new object();

        public AvailableDevices()
        {
            DeviceEnumerator = new DeviceEnumerator();
        }

        public void EnumerateDevices()
        {
            Devices = DeviceEnumerator.EnumerateDevices();
        }

        public bool IsAnyDevicePresent(List<ChipsetDeviceConfig> knownDevices, out List<ChipsetDeviceConfig> matchedChipsetDevices, out List<Device> matchedDevices)
        {
            List<ChipsetDeviceConfig> _matchedChipsetDevices = new List<ChipsetDeviceConfig>();
            List<Device> _matchedDevices = new List<Device>();

            Parallel.ForEach(Devices, device =>
            {
                foreach (string hardwareId in device.HardwareIds)
                {
                    foreach (ChipsetDeviceConfig knownDevice in knownDevices)
                    {
                        // This is a substring match, not equality: a known entry "dev_ab" matches
                        // the hardware ID "PCI\ABC&DEV_AB01" regardless of case.
                        if (hardwareId.IndexOf(knownDevice.DeviceId, System.StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            lock (_lock)
                            {
                                // The Contains checks keep each entry once even when several
                                // devices or hardware IDs hit it. List order follows thread
                                // timing, not device order.
                                if (!_matchedChipsetDevices.Contains(knownDevice))
                                {
                                    _matchedChipsetDevices.Add(knownDevice);
                                }

                                if (!_matchedDevices.Contains(device))
                                {
                                    _matchedDevices.Add(device);
                                }
                            }
                        }
                    }
                }
            });


            matchedChipsetDevices = _matchedChipsetDevices;
            matchedDevices = _matchedDevices;

            return _matchedChipsetDevices.Count > 0;
        }

        public bool IsAnyDevicePresent(List<string> knownDevices, out List<string> matchedDeviceIds, out List<Device> matchedDevices)
        {
            List<string> _matchedDeviceIds = new List<string>();
            List<Device> _matchedDevices = new List<Device>();

            Parallel.ForEach(Devices, device =>
            {
                foreach (string hardwareId in device.HardwareIds)
                {
                    foreach (string knownDevice in knownDevices)
                    {
                        if (hardwareId.IndexOf(knownDevice, System.StringComparison.OrdinalIgnoreCase) != -1 &&
                            device.IsPresent == true)
                        {
                            lock (_lock)
                            {
                                if (!_matchedDeviceIds.Contains(knownDevice))
                                {
                                    _matchedDeviceIds.Add(knownDevice);
                                }

                                if (!_matchedDevices.Contains(device))
                                {
                                    _matchedDevices.Add(device);
                                }
                            }
                        }
                    }
                }
            });


            matchedDeviceIds = _matchedDeviceIds;
            matchedDevices = _matchedDevices;

            // True when at least one known string matched. With an empty knownDevices list or no
            // devices, both lists come back empty and the result is false.
            return matchedDeviceIds.Count > 0;
        }
    }
}
