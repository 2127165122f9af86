/*
 * Calls the scan's matching and version comparison, the directory and file safety checks, and the
 * DSA path helper directly, with no service running. MatchDevices receives hand-built devices and
 * a catalog, and the tests check which updates are offered and which category each device lands
 * in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSACoreInterop;
using DSAServiceCore.Controllers.Session;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// The rules the service's jobs rest on: the scan's matching and the directory checks.
    /// </summary>
    public class ServiceRulesTests
    {
        /// <summary>
        /// Every device gets class Net, which is where devices without an update are listed; the
        /// hardware ids come last as params.
        /// </summary>
        private static Device Device(string version, bool present = true, params string[] ids) =>
            new Device { Name = "Device " + version, Class = "Net", DriverVersion = version, HardwareIds = ids.ToList(), IsPresent = present };

        [Fact]
        public void ScanOffersOnlyNewerVersionsForAnyHardwareIdOfPresentDevices()
        {
            string downloads = Path.Combine(TestEnvironment.Root, "rules-downloads");
            Directory.CreateDirectory(downloads);
            // b.exe in the downloads folder marks update 2 as previously downloaded, while a.exe
            // is absent.
            File.WriteAllText(Path.Combine(downloads, "b.exe"), "");
            var catalog = new List<AvailableUpdate>
            {
                new AvailableUpdate { Id = 1, Category = "Graphics", Version = "2.0.0.0", FileName = "a.exe", HardwareIds = { @"PCI\VEN_1&DEV_1" } },
                new AvailableUpdate { Id = 2, Category = "Networking", Version = "1.10", FileName = "b.exe", HardwareIds = { @"pci\ven_1&dev_2" } },
                new AvailableUpdate { Id = 3, Category = "Networking", Version = "not a version", HardwareIds = { @"PCI\VEN_1&DEV_3" } }
            };
            var devices = new[]
            {
                Device("1.9.9.9", true, @"PCI\VEN_1&DEV_1&SUBSYS_1", @"PCI\VEN_1&DEV_1"),
                Device("1.9", true, @"PCI\VEN_1&DEV_2"),
                Device("unknown", true, @"PCI\VEN_1&DEV_3"),
                Device("2.0.0.0", true, @"PCI\VEN_1&DEV_1"),
                Device("0.1", false, @"PCI\VEN_1&DEV_2")
            };

            ScanResults results = PersistentSession.MatchDevices(devices, catalog, downloads);

            // Update 3 is never offered, and update 1 appears once although two devices carry its
            // id.
            Assert.Equal(new[] { 1, 2 }, results.AvailableUpdates.Select(u => u.Id));
            Assert.Equal(new[] { false, true }, results.AvailableUpdates.Select(u => u.PreviouslyDownloaded));
            // An offered device is listed under the update's category together with its update id.
            Assert.Equal(new[] { 1 }, results.DevicesAndDrivers.Categories["Graphics"].Devices.Single().UpdateIds);
            var networking = results.DevicesAndDrivers.Categories["Networking"].Devices.Single();
            Assert.Equal(new[] { 2 }, networking.UpdateIds);
            // Devices with no newer update stay under their own class with no update ids, and the
            // absent device is not listed anywhere.
            Assert.Equal(new[] { "Device unknown", "Device 2.0.0.0" }, results.DevicesAndDrivers.Categories["Net"].Devices.Select(d => d.Name));
            Assert.All(results.DevicesAndDrivers.Categories["Net"].Devices, d => Assert.Empty(d.UpdateIds));
        }

        [Theory]
        [InlineData("1.9", "1.10", false)]
        [InlineData("1.0", null, true)]
        public void VersionComparisonIsNumeric(string update, string driver, bool newer)
        {
            // 1.10 is newer than 1.9 because the parts compare as numbers (10 > 9) rather than as
            // text, and an update against a null driver version counts as newer.
            Assert.Equal(newer, PersistentSession.IsNewer(update, driver));
        }

        [Fact]
        public void DirectoryChecksRefuseLinksAndReadOnlyFiles()
        {
            var safety = new FileSystemSafetyController(new FileSystemController());
            string root = Path.Combine(TestEnvironment.Root, "safety");
            string real = Path.Combine(root, "real");
            // Creating the folder set also creates its subfolders, such as InstallsLogs.
            Assert.True(safety.CreateOrVerifyDsaDirectoriesAndFiles(real));
            Assert.True(Directory.Exists(Path.Combine(real, "InstallsLogs")));

            string link = Path.Combine(root, "link");
            string readOnly = Path.Combine(real, "readonly.txt");
            File.WriteAllText(readOnly, "");
            File.SetAttributes(readOnly, FileAttributes.ReadOnly);
            // Symbolic links made with ln: one to the real folder and one to the read-only file.
            System.Diagnostics.Process.Start("ln", $"-s {real} {link}").WaitForExit();
            System.Diagnostics.Process.Start("ln", $"-s {readOnly} {Path.Combine(real, "link.txt")}").WaitForExit();

            // A link to a folder is refused both by the check and by the create-or-verify call.
            Assert.Equal(PathSafetyEnum.DirectoryIsLink, safety.IsDirectorySafe(link));
            Assert.False(safety.CreateOrVerifyDsaDirectoriesAndFiles(link));
            Assert.Equal(PathSafetyEnum.DirectoryNotFound, safety.IsDirectorySafe(Path.Combine(root, "missing")));
            Assert.Equal(PathSafetyEnum.FileIsReadOnly, safety.IsFileSafe(readOnly));
            // The link's target is also read-only, yet the link is what gets reported.
            Assert.Equal(PathSafetyEnum.FileIsLink, safety.IsFileSafe(Path.Combine(real, "link.txt")));
            // A file that does not exist yet passes, but under a linked folder the folder's link
            // is reported instead.
            Assert.Equal(PathSafetyEnum.FileSafe, safety.IsFileSafe(Path.Combine(real, "new.txt")));
            Assert.Equal(PathSafetyEnum.DirectoryIsLink, safety.IsFileSafe(Path.Combine(link, "new.txt")));
        }

        [Theory]
        [InlineData("/data/DSA", "/data/DSA")]
        [InlineData("/data/dsa/", "/data/dsa")]
        [InlineData("/data/files", "/data/files/DSA")]
        public void DsaFolderIsAddedOnlyWhenMissing(string path, string expected)
        {
            // DSA is added only when the last part is not already DSA in any case, and a trailing
            // slash is dropped either way.
            Assert.Equal(expected, Common.AddDsaToPathIfNeeded(path));
        }
    }
}
