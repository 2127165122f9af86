/*
 * Renders collections of DeviceDataBundle as a brace-nested text report for the log.
 * PrepareDetailedInfoAboutDeviceBundles writes the header and an outer brace pair. For each
 * bundle, GetDeviceDataBundleDetailedInfo assembles a device block and three INF listings, each
 * built by GetInfFileDetailedInfo. GetInfFileDetailedInfo asks the compatibility validation
 * manager which models section and entry of each INF match the device. Nesting depth comes only
 * from AddStringAtBeginningForEachLine, which prefixes two spaces to every non-empty line at each
 * level.
 */
using Installer.Core.Models;
using Installer.Core.Services.DeviceInfFileMatcher.CompatibilityValidator;
using Installer.Core.Services.Readers.DevicesReader.DeviceModels;
using Installer.Core.Services.Readers.InfFilesReader.InfFileModels;
using Installer.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Installer.Core.Services.Collectors.DeviceBundleCollector;

public class DeviceBundleDetailsPreparer : IDeviceBundleDetailsPreparer
{
    private readonly ICompatibilityValidationManager _compatibilityValidationManager;

    public DeviceBundleDetailsPreparer(ICompatibilityValidationManager compatibilityValidationManager)
    {
        _compatibilityValidationManager = compatibilityValidationManager ?? throw new ArgumentNullException(nameof(compatibilityValidationManager));
    }

    /// <summary>
    /// A null collection is thrown and caught here, so the caller gets an empty string and a logged
    /// exception; null entries inside the collection are skipped.
    /// </summary>
    public string PrepareDetailedInfoAboutDeviceBundles(IEnumerable<DeviceDataBundle> deviceBundles, string header)
    {
        try
        {
            if (deviceBundles == null)
            {
                throw new ArgumentNullException(nameof(deviceBundles));
            }

            // The two leading newlines separate the header from whatever text comes before it in
            // the log.
            var sb = new StringBuilder("\n\n" + header);
            sb.AppendLine("\n{");

            foreach (DeviceDataBundle deviceBundle in deviceBundles)
            {
                if (deviceBundle != null)
                {
                    string detailedInfoAboutDevice = GetDeviceDataBundleDetailedInfo(deviceBundle);
                    // Indenting the whole bundle block here adds a second level on top of the
                    // indentation applied inside GetDeviceDataBundleDetailedInfo.
                    detailedInfoAboutDevice = AddStringAtBeginningForEachLine(detailedInfoAboutDevice, "  ");

                    sb.Append(detailedInfoAboutDevice);
                }
            }

            sb.AppendLine("}");

            return sb.ToString();
        }
        catch (Exception ex)
        {
            Logger.Exception(ex, "Something went wrong while preparing detailed info about devices.");
        }

        return string.Empty;
    }

    /// <summary>
    /// Each missing device property prints as NULL, so every field line is always present.
    /// </summary>
    private static string GetDeviceDetailedInfo(IDevice device)
    {
        var sb = new StringBuilder();

        sb.AppendLine("Device");
        sb.AppendLine("{");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Device name: {device.DisplayName ?? "NULL"}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Device instance path: {device.DeviceInstancePath ?? "NULL"}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Matching device Id: {device.MatchingDeviceId ?? "NULL"}");
        sb.AppendLine(CultureInfo.InvariantCulture, $"  Device manufacturer: {device.Manufacturer ?? "NULL"}");
        sb.AppendLine("}");

        return sb.ToString();
    }

    /// <summary>
    /// Splits on Environment.NewLine, drops empty lines and prefixes the rest: "A", an empty line
    /// and "B" with a two-space prefix become "  A" and "  B". Blank separator lines are therefore
    /// removed each time a block is indented.
    /// </summary>
    private static string AddStringAtBeginningForEachLine(string baseStr, string addAtBeginningStr)
    {
        var sb = new StringBuilder();
        string[] splittedStr = baseStr.Split(Environment.NewLine, StringSplitOptions.None);

        foreach (string str in splittedStr)
        {
            if (!string.IsNullOrEmpty(str))
            {
                sb.AppendLine(addAtBeginningStr + str);
            }
        }

        return sb.ToString();
    }

    private string GetDeviceDataBundleDetailedInfo(DeviceDataBundle dataBundle)
    {
        var sb = new StringBuilder();

        string detailedInfoAboutDevice = GetDeviceDetailedInfo(dataBundle.Device);


        List<IInfFile> infFileInUse = dataBundle.BaseInfUsedByDevice != null ? new List<IInfFile> { dataBundle.BaseInfUsedByDevice } : new List<IInfFile>(); // To ensure that InfFileInUse is collection and can be used in GetInfFileDetailedInfo method.
        // This text lists every matching driver-store INF file, and it is written second in the
        // block below.
        string detailedInfoAboutInfFileInUse = GetInfFileDetailedInfo(dataBundle.Device, dataBundle.MatchingDriverStoreInfFiles, "All matching/supported Driver Store INF files:");
        // When no base INF object is known but the device reports a driver-store path, only that
        // path is printed; otherwise the in-use list is rendered, which shows NULL when it is
        // empty.
        string detailedInfoAboutMatchingDriverStoreInfs = infFileInUse.Count == 0 && !string.IsNullOrEmpty(dataBundle.Device.DriverStoreLocationPath) ? ("INF file in use by device: " + dataBundle.Device.DriverStoreLocationPath) : GetInfFileDetailedInfo(dataBundle.Device, infFileInUse, "INF file in use by device:");
        string detailedInfoAboutMatchingInstallerInfs = GetInfFileDetailedInfo(dataBundle.Device, dataBundle.AllMatchingInstallerInfs, "All matching Installer INF files:");

        detailedInfoAboutDevice = AddStringAtBeginningForEachLine(detailedInfoAboutDevice, "  ");
        detailedInfoAboutInfFileInUse = AddStringAtBeginningForEachLine(detailedInfoAboutInfFileInUse, "  ");
        detailedInfoAboutMatchingDriverStoreInfs = AddStringAtBeginningForEachLine(detailedInfoAboutMatchingDriverStoreInfs, "  ");
        detailedInfoAboutMatchingInstallerInfs = AddStringAtBeginningForEachLine(detailedInfoAboutMatchingInstallerInfs, "  ");

        // The block order is the device, then all matching driver-store INFs, then the INF in use,
        // then the matching installer INFs.
        sb.AppendLine("{");
        sb.AppendLine(detailedInfoAboutDevice);
        sb.AppendLine(detailedInfoAboutInfFileInUse);
        sb.AppendLine(detailedInfoAboutMatchingDriverStoreInfs);
        sb.AppendLine(detailedInfoAboutMatchingInstallerInfs);
        sb.AppendLine("}");

        return sb.ToString();
    }

    /// <summary>
    /// An empty collection collapses to one line such as: All matching Installer INF files: "NULL".
    /// Otherwise each INF gets a braced block with its path, its date in MM/dd/yyyy form, its
    /// version, and the models section and entry the validation manager matched for this device.
    /// Any missing value prints as NULL.
    /// </summary>
    private string GetInfFileDetailedInfo(IDevice device, ICollection<IInfFile> infFiles, string header)
    {
        if (infFiles.Count == 0)
        {
            return header + " \"NULL\"";
        }

        var sb = new StringBuilder();
        sb.AppendLine(header);

        foreach (IInfFile infFile in infFiles)
        {
            (var matchedModelsEntry, var matchingModelsSection) = _compatibilityValidationManager.MatchingModelsEntryForDeviceWithModelSection(device, infFile);

            sb.AppendLine("{");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  INF file path: \"{infFile?.InfFilePath ?? "NULL"}\"");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  INF file date: \"{infFile?.VersionSection?.DriverVer?.VersionDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) ?? "NULL"}\"");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  INF file version: \"{infFile?.Version?.ToString() ?? "NULL"}\"");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  INF Models Section: \"{matchingModelsSection?.SectionName?.ToString() ?? "NULL"}\"");
            sb.AppendLine(CultureInfo.InvariantCulture, $"  INF Models Entry: \"{matchedModelsEntry?.ToString() ?? "NULL"}\"");
            sb.AppendLine("}");
        }

        return sb.ToString();
    }
}
