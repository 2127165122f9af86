/*
 * Builds one DeviceDataBundle for each supported device, pairing the device with the INF files it
 * uses in the driver store and the INF files the installer could apply to it. Devices are grouped
 * by hardware IDs. The first device of each group gets a full match from five concurrent queries,
 * and every other member reuses that match's driver-store and installer INF lists while still
 * looking up its own base and extension INFs in use. Two lazily computed results are exposed, one
 * for present devices only and one that includes non-present devices, and Reset clears both.
 */
using Installer.Core.Models;
using Installer.Core.Services.Collectors.DeviceCollector;
using Installer.Core.Services.DeviceInfFileMatcher.DriverStoreInfSelector;
using Installer.Core.Services.DeviceInfFileMatcher.InstallerInfSelector;
using Installer.Core.Services.Readers.DevicesReader.DeviceHelpers;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Logging;
using Installer.SharedLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector;

public class DeviceBundleCollector : IDeviceBundleCollector
{
    private readonly IDevicesCollector _devicesCollector;
    private readonly IDriverStoreInfFileSelector _driverStoreInfFileSelector;
    private readonly IInstallerInfSelector _installerInfFileSelector;


    public DeviceBundleCollector(IDevicesCollector devicesCollector, IDriverStoreInfFileSelector driverStoreInfFileSelector, IInstallerInfSelector installerInfFileSelector)
    {
        _devicesCollector = devicesCollector ?? throw new ArgumentNullException(nameof(devicesCollector));
        _driverStoreInfFileSelector = driverStoreInfFileSelector ?? throw new ArgumentNullException(nameof(driverStoreInfFileSelector));
        _installerInfFileSelector = installerInfFileSelector ?? throw new ArgumentNullException(nameof(installerInfFileSelector));

        // Both lazy results call the same method with a different flag, so each is filled on its
        // own.
        IntelDevicesWithMatchingInfFiles = new AsyncLazy<ICollection<DeviceDataBundle>>(() => GetIntelDevicesWithMatchingInfFilesAsync(false));
        IntelDevicesWithMatchingInfFilesIncludingNotPresent = new AsyncLazy<ICollection<DeviceDataBundle>>(() => GetIntelDevicesWithMatchingInfFilesAsync(true));
    }

    public AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFiles { get; }

    public AsyncLazy<ICollection<DeviceDataBundle>> IntelDevicesWithMatchingInfFilesIncludingNotPresent { get; }

    public void Reset()
    {
        IntelDevicesWithMatchingInfFiles.Restart();
        IntelDevicesWithMatchingInfFilesIncludingNotPresent.Restart();
    }

    public async Task<ICollection<DeviceDataBundle>> GetIntelDevicesWithMatchingInfFilesAsync(bool includeNonPresent)
    {
        try
        {
            ICollection<IDevice> devices = await _devicesCollector.GetIntelSupportedDevicesAsync(includeNonPresent);

            var deviceDataBundles = new List<DeviceDataBundle>();

            // Devices that the comparer treats as having equal hardware IDs share a group; three
            // such devices give one full match and two lighter lookups, and still produce three
            // bundles.
            IEnumerable<IGrouping<IDevice, IDevice>> deviceGroups = devices.GroupBy(d => d, new DeviceByHardwareIdsComparer());
            foreach (var group in deviceGroups)
            {
                // A group's leading element is skipped only if it is null, and the rest of that
                // group is skipped with it.
                IDevice primaryDevice = group.FirstOrDefault();
                if (primaryDevice != null)
                {
                    DeviceDataBundle matchedDriversForSingleDevice = await MatchDriversForSingleDeviceAsync(primaryDevice).ConfigureAwait(false);
                    deviceDataBundles.Add(matchedDriversForSingleDevice);

                    foreach (IDevice dev in group.Skip(1))
                    {
                        // Base and extension INFs in use belong to each device, so they are
                        // queried again for every member rather than copied from the first device.
                        IInfFile infInUse = await _driverStoreInfFileSelector.CollectBaseDriverInUseForDeviceAsync(dev);
                        ICollection<IInfFile> extensionInfsInUse = await _driverStoreInfFileSelector.CollectExtensionDriversInUseForDeviceAsync(dev);

                        // The matching driver-store and installer INF lists are taken from the
                        // group's first device instead of being matched again.
                        var devDataBundle = new DeviceDataBundle(matchedDriversForSingleDevice.MatchingDriverStoreInfFiles, extensionInfsInUse, infInUse, dev, matchedDriversForSingleDevice.AllMatchingInstallerInfs, matchedDriversForSingleDevice.AllMatchingExtensionInfs);
                        deviceDataBundles.Add(devDataBundle);
                    }
                }
            }

            return deviceDataBundles.ToList();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while searching for Display and Other devices supported by the installer.");
        }

        // Any failure, including one from a single device's queries, is logged and yields an empty
        // list rather than the bundles gathered so far.
        return new List<DeviceDataBundle>();
    }

    /// <summary>
    /// Starts all five lookups before awaiting any of them, so the driver-store and installer
    /// queries run concurrently. WhenAll passes the first fault up to
    /// GetIntelDevicesWithMatchingInfFilesAsync, and the awaits after it only unwrap results that
    /// have already finished.
    /// </summary>
    private async Task<DeviceDataBundle> MatchDriversForSingleDeviceAsync(IDevice device)
    {
        // For each device, start all tasks concurrently
        Task<ICollection<IInfFile>> matchingInfsInDriverStoreTask = _driverStoreInfFileSelector.CollectMatchingIntelDriversForDeviceAsync(device);
        Task<ICollection<IInfFile>> extensionInfsInUseTask = _driverStoreInfFileSelector.CollectExtensionDriversInUseForDeviceAsync(device);
        Task<IInfFile> infInUseTask = _driverStoreInfFileSelector.CollectBaseDriverInUseForDeviceAsync(device);

        Task<ICollection<IInfFile>> matchingInfsTask = _installerInfFileSelector.GetMatchingInfFilesForDeviceAsync(device);
        Task<ICollection<IInfFile>> extensionInfsTask = _installerInfFileSelector.GetExtensionInfFilesForDeviceAsync(device);

        await Task.WhenAll(matchingInfsInDriverStoreTask, extensionInfsInUseTask, infInUseTask, matchingInfsTask, extensionInfsTask).ConfigureAwait(false);

        ICollection<IInfFile> matchingInfsInDriverStore = await matchingInfsInDriverStoreTask;
        ICollection<IInfFile> extensionInfsInUse = await extensionInfsInUseTask;
        IInfFile infInUse = await infInUseTask;

        ICollection<IInfFile> matchingInfs = await matchingInfsTask;
        ICollection<IInfFile> extensionInfs = await extensionInfsTask;

        return new DeviceDataBundle(matchingInfsInDriverStore, extensionInfsInUse, infInUse, device, matchingInfs, extensionInfs);
    }
}
