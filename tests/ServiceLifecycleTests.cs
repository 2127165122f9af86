/*
 * Starts the service under changed DsaDirectory settings and checks where it puts its folder and
 * what it records in the settings. Each test restores the directory and fallback settings in
 * finally, so later tests start the service in the default folder.
 */
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Xunit;

namespace DSA.Tests
{
    public class ServiceLifecycleTests
    {
        private static void SetSetting(string name, string value) =>
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SettingsReadController.SettingsKey, name, value);

        [Fact]
        public void InvalidDirectoryFallsBackCopiesInstallerLogsAndSignalsPauseContinueAndStop()
        {
            TestEnvironment.Init();
            Directory.CreateDirectory(Path.Combine(TestEnvironment.Root, "tmp"));
            // The files go in Root/tmp, the TMPDIR the fixture gives the service; only the
            // DSAInstaller log is expected to be copied to InstallsLogs.
            File.WriteAllText(Path.Combine(TestEnvironment.Root, "tmp", "DSAInstaller_20261214.log"), "installer log");
            File.WriteAllText(Path.Combine(TestEnvironment.Root, "tmp", "other.log"), "");
            // A relative path is expected to make the service fall back to the default folder and
            // set DsaDirectoryFallback to True.
            SetSetting("DsaDirectory", "not/a/full/path");
            try
            {
                using (var service = new ServiceFixture())
                {
                    string settings = TestEnvironment.Settings;
                    Assert.Contains("DsaDirectoryFallback\"\ntype=\"string\">True", settings);
                    // The log offset is taken after start, so the waits below match only messages
                    // logged from this point on.
                    long from = new FileInfo(ServiceFixture.ServiceLog).Length;
                    Assert.Empty(ServiceFixture.External.DownloadProgress(0));
                    string installsLogs = Path.Combine(TestEnvironment.DsaDirectory, "InstallsLogs");
                    // The copy is polled for up to 10 seconds rather than assumed to be done at
                    // start.
                    Assert.True(System.Threading.SpinWait.SpinUntil(() => File.Exists(Path.Combine(installsLogs, "DSAInstaller_20261214.log")), 10000));
                    Assert.False(File.Exists(Path.Combine(installsLogs, "other.log")));

                    // Each signal is confirmed from the log before the next one is sent.
                    service.Signal("USR1");
                    ServiceFixture.WaitForLog("Service paused", from);
                    service.Signal("USR2");
                    ServiceFixture.WaitForLog("Service continued", from);
                    string helperLog = Path.Combine(TestEnvironment.DsaDirectory, "LocalLogs", "ServiceHelperAdmin.log");
                    // The helper log offset is taken before Stop, so the stoptray check sees only
                    // what stopping launched.
                    long helperFrom = File.Exists(helperLog) ? new FileInfo(helperLog).Length : 0;
                    service.Stop();

                    Assert.Contains("Session stopped", ServiceFixture.ReadShared(ServiceFixture.ServiceLog).Substring((int)from));
                    Assert.Contains("with arguments: stoptray", File.ReadAllText(helperLog).Substring((int)helperFrom));
                }
            }
            finally
            {
                SetSetting("DsaDirectory", TestEnvironment.DsaDirectory);
                SetSetting("DsaDirectoryFallback", "False");
            }
        }

        [Fact]
        public void ConfiguredDirectoryGetsItsDsaFolderAndKeepsIt()
        {
            TestEnvironment.Init();
            string configured = Path.Combine(TestEnvironment.Root, "Configured");
            SetSetting("DsaDirectory", configured);
            // Set before the fixture starts, so that ServiceLog, and with it the wait for the
            // first scan, points into the folder the service will use; otherwise Start would poll
            // the wrong log.
            ServiceFixture.DsaDirectory = Path.Combine(configured, "DSA");
            try
            {
                using (new ServiceFixture())
                {
                    string settings = TestEnvironment.Settings;
                    // The service appends DSA to the configured path and stores that full path.
                    Assert.Contains($"DsaDirectory\"\ntype=\"string\">{ServiceFixture.DsaDirectory}<", settings);
                }
            }
            finally
            {
                ServiceFixture.DsaDirectory = TestEnvironment.DsaDirectory;
                SetSetting("DsaDirectory", TestEnvironment.DsaDirectory);
                SetSetting("DsaDirectoryFallback", "False");
            }
        }
    }
}
