using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using DSAServiceCore.Controllers.Session;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// Installs through the External API, the helper and the Dsa service, on the running service.
    /// </summary>
    public class InstallTests : IClassFixture<ServiceFixture>
    {
        private const int Installing = 1, Installed = 2, Failed = 3, Cancelled = 4;

        private static string Downloads => Path.Combine(TestEnvironment.DsaDirectory, "Downloads");

        public InstallTests(ServiceFixture service)
        {
            service.PackageDelayMs = 0;
        }

        private static void Download(params uint[] ids)
        {
            ServiceFixture.External.StartDownload(0, ids.ToList());
            WaitFor(() => ServiceFixture.External.DownloadProgress(0).Count(s => ids.Contains(s.Id) && s.Status == 2) == ids.Length);
        }

        private static int? Status(uint id) => ServiceFixture.External.InstallProgress(0).SingleOrDefault(s => s.Id == id)?.Status;

        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 30000));

        private static string DriverVersion(string device) =>
            File.ReadAllText(TestEnvironment.MachineFile).Split(new[] { device }, StringSplitOptions.None)[1].Split(new[] { "DriverVersion\":\"" }, StringSplitOptions.None)[1].Split('"')[0];

        [Fact]
        public void InstallRunsThePackageAndChecksTheResultWithARescan()
        {
            Download(102, 104);

            ServiceFixture.External.StartInstall(0, new List<uint> { 102, 104 });

            WaitFor(() => Status(102) != Installing && Status(104) != Installing);
            Assert.Equal(Failed, Status(102));
            Assert.Equal(Installed, Status(104));
            Assert.Equal("10.1.19.2", DriverVersion("Chipset LPC Controller"));
            string history = File.ReadAllText(Path.Combine(TestEnvironment.DsaDirectory, "Data", "InstallHistory.json"));
            Assert.Contains(@"""UpdateId"":104,""Name"":""Chipset Driver"",""Version"":""10.1.19.2"",""Status"":""Installed""", history);
            Assert.Contains(@"""UpdateId"":102,""Name"":""Wireless Driver"",""Version"":""22.200.0.6"",""Status"":""Failed""", history);
        }

        [Fact]
        public void CancelEndsTheInstaller()
        {
            Download(101);
            foreach (uint? cancel in new uint?[] { 101, null, 0 })
            {
                long from = new FileInfo(ServiceFixture.ServiceLog).Length;
                ServiceFixture.External.StartInstall(0, new List<uint> { 101 });
                ServiceFixture.WaitForLog("Installer of update 101 is process", from);

                ServiceFixture.External.CancelInstall(0, cancel);

                Assert.Equal(Cancelled, Status(101));
                ServiceFixture.WaitForLog("Install of update 101: Cancelled", from);
            }

            Thread.Sleep(3500);
            Assert.Equal("31.0.101.4502", DriverVersion("Discrete Graphics"));
        }

        [Fact]
        public void IdsThatAreNotDownloadedAreRefused()
        {
            Assert.Throws<FaultException>(() => ServiceFixture.External.StartInstall(0, new List<uint> { 103 }));
            Assert.Throws<FaultException>(() => ServiceFixture.External.CancelInstall(0, 555));

            string telemetry = File.ReadAllText(Path.Combine(TestEnvironment.DsaDirectory, "ServiceLogs", "Telemetry.log"));
            Assert.Contains("External.StartInstall fatal=False InvalidDownloadRecordIdException", telemetry);
            Assert.Contains("External.CancelInstall fatal=False InvalidDownloadRecordIdException", telemetry);
        }

        [Fact]
        public void InstallDetailDescribesTheDownloadedPackage()
        {
            Download(105);

            var detail = ServiceFixture.Dsa.GetInstallDetail(105);

            Assert.Equal("AudioDriver.exe", detail.FileName);
            Assert.Equal(TestEnvironment.PackageSize, detail.FileSize);
            using (var sha = SHA256.Create())
            {
                Assert.Equal(BitConverter.ToString(sha.ComputeHash(File.ReadAllBytes(Path.Combine(Downloads, "AudioDriver.exe")))).Replace("-", ""), detail.FileHash);
            }

            Assert.Equal(@"HDAUDIO\FUNC_01&VEN_8086&DEV_2818", detail.FirstHardwareId);
            Assert.Null(ServiceFixture.Dsa.GetInstallDetail(999));
            Assert.Null(ServiceFixture.Dsa.GetInstallDetail(103));
        }

        [Fact]
        public void HelperStartsAMatchingPackageAndRefusesOthers()
        {
            Download(105, 106);
            string log = Path.Combine(TestEnvironment.DsaDirectory, "LocalLogs", "ServiceHelperAdmin.log");
            string package = Path.Combine(Downloads, "AudioDriver.exe");
            File.AppendAllText(package, "x");
            Assert.Equal(255, TestEnvironment.Run("DSAServiceHelper.exe", "install", "105").ExitCode);
            Assert.Contains($"has {TestEnvironment.PackageSize + 1} bytes, expected {TestEnvironment.PackageSize}", File.ReadAllText(log));
            using (var stream = new FileStream(package, FileMode.Open))
            {
                stream.SetLength(TestEnvironment.PackageSize);
            }

            int exitCode = TestEnvironment.Run("DSAServiceHelper.exe", "install", "105").ExitCode;

            int installerId = int.Parse(File.ReadAllText(log).Split(new[] { "Already elevated. Installer process id is " }, StringSplitOptions.None).Last().Split('\n')[0]);
            Assert.Equal((installerId * 10 + 1) & 0xFF, exitCode);
            WaitFor(() => DriverVersion("Display Audio") == "31.0.101.1");
            Assert.Equal(255, TestEnvironment.Run("DSAServiceHelper.exe", "install", "106").ExitCode);
            Assert.Contains("CardReaderDriver.exe has hash", File.ReadAllText(log));
        }

        [Fact]
        public void InstallerIsFoundFromTheHelperExitCodeAndFollowedById()
        {
            string package = Path.Combine(TestEnvironment.Root, "Package Folder", "package.exe");
            using (var installer = Process.Start(new ProcessStartInfo("sh", $"-c \"sleep 5\" \"{package}\"") { UseShellExecute = false }))
            {
                int id = installer.Id;
                Assert.Equal(id, PersistentSession.FindInstaller((id * 10 + 1) & 0xFF, package));
                Assert.Equal(id, PersistentSession.FindInstaller((id * 10) & 0xFF, package));
                Assert.Equal(id, PersistentSession.FindInstaller(id * 10 + 1, "any"));
                Assert.Null(PersistentSession.FindInstaller((id * 10 + 1) & 0xFF, package + ".other"));
                Assert.Null(PersistentSession.FindInstaller(-1, package));
                Assert.True(PersistentSession.IsRunning(id));

                installer.Kill();
                installer.WaitForExit();
                Assert.False(PersistentSession.IsRunning(id));
            }
        }
    }
}
