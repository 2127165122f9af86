using System;
using System.IO;
using DSAArcDetect64;
using DSAArcDetect64.Models;
using DSAArcDetect64.Output;
using DSAServiceCore;
using DSAServiceCore.Controllers;
using Intel.DSA.CommonCore.Rules.Enums;
using Intel.DSA.CommonCore.Rules.Models;
using Xunit;

namespace DSA.Tests
{
    public class ArcDetectTests
    {
        private const string Arc = @"PCI\\VEN_8086&DEV_56A0&SUBSYS_10208086";
        private const string Z690 = @"PCI\\VEN_8086&DEV_7A84&REV_11";
        private const string Mobile500 = @"PCI\\VEN_8086&DEV_A082";
        private const string Z590 = @"PCI\\VEN_8086&DEV_4384";
        private const string Z490 = @"PCI\\VEN_8086&DEV_0685";

        private static string Machine(string hardwareId, bool battery = false, bool uefi = true, string vendor = "GenuineIntel",
            bool barQuery = true, bool barSupported = true, bool barEnabled = true)
        {
            return $@"{{""Devices"":[{{""Name"":""Device"",""HardwareIds"":[""{hardwareId}""],""IsPresent"":true}}],
                ""HasBattery"":{Json(battery)},""Uefi"":{Json(uefi)},""PcieSlots"":2,
                ""Processor"":{{""Vendor"":""{vendor}"",""Brand"":""CPU"",""Family"":6,""Model"":151}},
                ""ResizableBar"":{{""Success"":{Json(barQuery)},""IsResizableBarSupported"":{Json(barSupported)},""IsResizableBarEnabled"":{Json(barEnabled)},""ErrorCode"":-1}}}}";
        }

        private static string Json(bool value) => value ? "true" : "false";

        [Fact]
        public void JsonCommandPrintsTheVerdict()
        {
            TestEnvironment.SetMachine(Machine(Arc));

            var (exitCode, output) = TestEnvironment.Run("DSAArcDetect64.exe", "json");

            Assert.Equal(0, exitCode);
            Assert.Contains(@"""ArcPresent"":true", output);
            Assert.Contains(@"""ShowMessage"":false", output);
            Assert.Contains(@"""MessageId"":""None""", output);
        }

        [Fact]
        public void VerboseCommandPrintsEveryCheckWithTheCachedConfiguration()
        {
            TestEnvironment.SetMachine(Machine(Z590));
            var dataUri = new Uri("http://127.0.0.1:1/cached-data.zip");
            string cachedConfig = File.ReadAllText(Path.Combine(TestEnvironment.Bin, "Rebar.json")).Replace("Z590 Chipset", "Cached Z590 Chipset");
            DsaApp.DownloadCache.Store(dataUri, TestEnvironment.Zip(("Rebar.json", cachedConfig)));

            var (_, output) = TestEnvironment.Run("DSAArcDetect64.exe", "verbose", dataUri.ToString(), "OemA");

            Assert.Contains("OEM: OemA", output);
            Assert.Contains("OS Compatibility: True", output);
            Assert.Contains("Supported Chipset: True (Cached Z590 Chipset LPC/eSPI Controller) - Desktop: True", output);
            Assert.Contains("Supported Processor: True (GenuineIntel: CPU [0x6 0x97])", output);
            Assert.Contains("Arc Device Present: False ()", output);
            Assert.Contains("Resizable bar enabled: True", output);
        }

        [Fact]
        public void OtherArgumentsPrintUsageAndABadUriIsReported()
        {
            TestEnvironment.SetMachine(Machine(Arc));

            Assert.Equal("Usage [verbose|json] [data uri]", TestEnvironment.Run("DSAArcDetect64.exe", "scan").Output.Trim());

            var (_, output) = TestEnvironment.Run("DSAArcDetect64.exe", "JSON", "not a uri");
            Assert.Contains("not a uri is not a valid URI.", output);
            Assert.Contains(@"""ArcPresent"":true", output);
        }

        [Theory]
        [InlineData(Arc, false, true, "GenuineIntel", true, false, true, null, MessageIds.Arc_GraphicsDriverNotCompatible)]
        [InlineData(Arc, false, true, "GenuineIntel", true, true, false, null, MessageIds.Arc_ResizableBarNotEnabled)]
        [InlineData(Arc, false, false, "GenuineIntel", false, true, true, null, MessageIds.Arc_BiosNotInUefiMode)]
        [InlineData(Arc, false, true, "GenuineIntel", false, true, true, null, MessageIds.Arc_RequiresServiceActionAllowingUpdates)]
        [InlineData(Z690, false, true, "AuthenticAMD", true, true, true, null, MessageIds.NonArc_ProcessorNotCompatible)]
        [InlineData(Z690, false, true, "GenuineIntel", true, true, true, "OemA", MessageIds.NonArc_12thGenRebarAlwaysEnabled)]
        [InlineData(Z590, false, true, "GenuineIntel", true, true, true, "oema", MessageIds.NonArc_DesktopChipsetRebarPartiallySupported)]
        [InlineData(Z590, false, true, "GenuineIntel", true, true, true, "OemB", MessageIds.NonArc_DesktopChipsetRebarSupported)]
        [InlineData(Z490, false, true, "GenuineIntel", true, true, true, "OemA", MessageIds.NonArc_DesktopChipsetRebarNotSupported)]
        [InlineData(Z490, false, true, "GenuineIntel", true, true, true, "OemB", MessageIds.NonArc_ChipsetNotCompatible)]
        [InlineData(Z590, false, true, "GenuineIntel", true, true, true, null, MessageIds.NonArc_ChipsetNotCompatible)]
        public void DecisionChainShowsTheFirstFailingCheck(string hardwareId, bool battery, bool uefi, string vendor,
            bool barQuery, bool barSupported, bool barEnabled, string oemName, MessageIds expected)
        {
            TestEnvironment.SetMachine(Machine(hardwareId, battery, uefi, vendor, barQuery, barSupported, barEnabled));

            new ResizableBarDetection().Detect(out ArcOutput output, oemName);

            Assert.True(output.ShowMessage);
            Assert.Equal(expected, output.MessageId);
        }

        [Theory]
        [InlineData(Z690, true)]
        [InlineData(Mobile500, false)]
        public void MobileSystemsGetNoMessage(string hardwareId, bool battery)
        {
            TestEnvironment.SetMachine(Machine(hardwareId, battery));

            new ResizableBarDetection().Detect(out ArcOutput output, "OemA");

            Assert.False(output.ShowMessage);
            Assert.Equal(battery, output.IsMobileFormFactor);
        }

        [Fact]
        public void ConfigurationComesFromTheCacheBeforeTheFile()
        {
            TestEnvironment.Init();
            var cachedUri = new Uri("http://127.0.0.1:1/order-cached.zip");
            DsaApp.DownloadCache.Store(cachedUri, TestEnvironment.Zip(("Rebar.json", @"{""ArcDevices"":[""CACHED""]}")));

            Assert.Equal(@"PCI\VEN_8086&DEV_56A0", new ConfigProbe(new Uri("http://127.0.0.1:1/not-cached.zip")).Load().ArcDevices[0]);
            Assert.Equal(@"PCI\VEN_8086&DEV_56A0", new ConfigProbe(null).Load().ArcDevices[0]);
        }

        private class ConfigProbe : OutputBase
        {
            public ConfigProbe(Uri dataUri) : base(dataUri, null)
            {
            }

            public Config Load()
            {
                LoadConfig();
                return Config;
            }
        }
    }
}
