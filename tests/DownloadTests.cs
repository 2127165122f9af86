using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// Downloads through the External API of the running service.
    /// </summary>
    public class DownloadTests : IClassFixture<ServiceFixture>
    {
        private const int Downloading = 1, Downloaded = 2, Cancelled = 4;

        private readonly ServiceFixture _service;

        public DownloadTests(ServiceFixture service)
        {
            _service = service;
        }

        private static DSARestService.ClientModels.DownloadStatus Status(uint id) =>
            ServiceFixture.External.DownloadProgress(0).SingleOrDefault(s => s.Id == id);

        private static void WaitFor(Func<bool> condition) => Assert.True(SpinWait.SpinUntil(condition, 20000));

        [Fact]
        public void DownloadFetchesThePackageWithTheUserAgent()
        {
            _service.PackageDelayMs = 0;
            ServiceFixture.External.StartDownload(0, new List<uint> { 101 });

            WaitFor(() => Status(101)?.Status == Downloaded);
            var status = Status(101);
            Assert.Equal(TestEnvironment.PackageSize, status.Size);
            Assert.Equal(TestEnvironment.PackageSize, status.BytesDownloaded);
            Assert.Equal(TestEnvironment.PackageSize, new FileInfo(Path.Combine(TestEnvironment.DsaDirectory, "Downloads", "GraphicsDriver.exe")).Length);
            Assert.Contains("/packages/GraphicsDriver.exe DSA/1.0.0.0 (InstalledDsaVersion 1.0.0.0; InstallationId ", _service.Served.ToString());
            Assert.True(ServiceFixture.External.GetProductsAndDownloads("en", "US").Devices.Single(d => d.Id == 101).UpdatedDriver.PreviouslyDownloaded);
        }

        [Fact]
        public void CancelStopsOneOrEveryDownload()
        {
            _service.PackageDelayMs = 400;
            File.Delete(Path.Combine(TestEnvironment.DsaDirectory, "Downloads", "WirelessDriver.exe"));
            ServiceFixture.External.StartDownload(0, new List<uint> { 102 });
            WaitFor(() => Status(102)?.Status == Downloading && Status(102).BytesDownloaded > 0);

            ServiceFixture.External.CancelDownload(0, 102);
            WaitFor(() => Status(102).Status == Cancelled);
            Assert.False(File.Exists(Path.Combine(TestEnvironment.DsaDirectory, "Downloads", "WirelessDriver.exe")));

            foreach (uint? all in new uint?[] { null, 0 })
            {
                ServiceFixture.External.StartDownload(0, new List<uint> { 101, 102 });
                ServiceFixture.External.CancelDownload(0, all);
                WaitFor(() => Status(101).Status == Cancelled && Status(102).Status == Cancelled);
            }

            _service.PackageDelayMs = 0;
        }

        [Fact]
        public void UnknownIdsAreRefusedAndRecorded()
        {
            Assert.Throws<FaultException>(() => ServiceFixture.External.StartDownload(0, new List<uint> { 101, 999 }));
            Assert.Throws<FaultException>(() => ServiceFixture.External.CancelDownload(0, 555));

            string telemetry = File.ReadAllText(Path.Combine(TestEnvironment.DsaDirectory, "ServiceLogs", "Telemetry.log"));
            Assert.Contains("External.StartDownload fatal=False InvalidDownloadRecordIdException", telemetry);
            Assert.Contains("External.CancelDownload fatal=False InvalidDownloadRecordIdException", telemetry);
        }
    }
}
