/*
 * Drives a running service through its WCF, external and WebSocket interfaces, then checks what it
 * leaves in its log, settings file and data folder. Every test shares one fixture, which supplies
 * the log start, the record of served requests and the data URI. Changes one test makes, such as
 * the saved language or a moved data tree, can be seen by the others. The folder test always moves
 * the tree back so the later tests find their files.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using DSAServiceCore.Models;
using Intel.DSA.CommonCore.WcfModels;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// The service's jobs, called over WCF as its clients call them.
    /// </summary>
    public class ServiceTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public ServiceTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void StartRunsEveryStepInOrder()
        {
            // Waits for "Started tray" after the fixture's log start, so every earlier startup
            // line has been written.
            string log = ServiceFixture.WaitForLog("Started tray", _service.LogStart);

            string[] steps = { "Starting version", "Installation ID:", "Setting DataUri", "WCF service started", "Install history has",
                "Service.StartUpdateService", "WebSocket service started", "REST service started",
                "WCF external service started", "Install cleanup initialized", "Service started" };
            // IndexOf returns -1 for a missing step and finds only the first occurrence. Positions
            // {10, 40, 25} would pass the next check but fail the order check, because sorting
            // gives {10, 25, 40}.
            int[] positions = steps.Select(step => log.IndexOf(step, StringComparison.Ordinal)).ToArray();
            Assert.All(positions, position => Assert.True(position >= 0));
            Assert.Equal(positions.OrderBy(p => p), positions);
            Assert.Contains("Session started", log);
            // Polls for up to ten seconds until the stub log exists and names DSATray.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(TestEnvironment.StubLog) && File.ReadAllText(TestEnvironment.StubLog).Contains("DSATray"), 10000));
            Assert.Contains("DSA/1.0.0.0 (InstalledDsaVersion 1.0.0.0; InstallationId ", _service.Served.ToString());
        }

        [Fact]
        public void ScanMatchesDevicesToTheCatalogAndSavesTheCount()
        {
            var details = ServiceFixture.Dsa.GetLastScanDetails();

            // Five matches the five device ids the catalog test expects: 101, 102, 104, 105 and
            // 106.
            Assert.Equal(5, details.NumberUpdatesAvailable);
            // Value throws if the scan time is null, so a missing scan fails the test here.
            Assert.True(DateTime.UtcNow - details.LastScanTime.Value.ToUniversalTime() < TimeSpan.FromMinutes(5));
            // The saved count is stored as a string-typed value of 5.
            Assert.Contains("type=\"string\">5</value>", TestEnvironment.Settings);
        }

        [Fact]
        public void ProductsAndDownloadsListTheDevicesWithUpdates()
        {
            var result = ServiceFixture.External.GetProductsAndDownloads("en", "US");

            Assert.True(result.Success);
            // Sorting makes the comparison independent of the order the service returns; 103 must
            // be absent.
            Assert.Equal(new uint[] { 101, 102, 104, 105, 106 }, result.Devices.Select(d => d.Id).OrderBy(id => id));
            var graphics = result.Devices.Single(d => d.Id == 101);
            Assert.Equal("Discrete Graphics", graphics.Name);
            Assert.Equal("Graphics", graphics.Category);
            Assert.Equal("31.0.101.4502", graphics.CurrentDriverVersion);
            Assert.Equal("31.0.101.5000", graphics.UpdatedDriver.Version);
            // The package URL is the data URI with DsaData.zip replaced by
            // packages/GraphicsDriver.exe, so packages sit beside the archive.
            Assert.Equal(_service.DataUri.Replace("DsaData.zip", "packages/GraphicsDriver.exe"), graphics.UpdatedDriver.DownloadUrl);
            Assert.True(graphics.UpdatedDriver.UpdateAllowed);
            var wireless = ServiceFixture.External.GetDownloads("en", "US").Devices.Single(d => d.Id == 102);
            Assert.True(wireless.UpdatedDriver.RequirePreInstallOptIn);
            Assert.Equal("Close all network applications first.", wireless.UpdatedDriver.PreInstallMessage);

            // An unknown culture, xx-US, gives Success false with the culture named in the
            // exception message.
            var unknown = ServiceFixture.External.GetProductsAndDownloads("xx", "US");
            Assert.False(unknown.Success);
            Assert.Contains("xx-US", unknown.Exception.Message);
        }

        [Fact]
        public void SystemDefaultLanguageIsSavedAndAnUnknownCultureOnlyLogged()
        {
            ServiceFixture.Dsa.SetSystemDefaultLanguage("fr-FR");
            ServiceFixture.Dsa.SetSystemDefaultLanguage("xx-YY");

            // The culture fr-FR is saved with an underscore, as fr_FR.
            Assert.Contains(">fr_FR</value>", TestEnvironment.Settings);
            // The unknown culture xx-YY only writes a log line, so the saved value stays fr_FR.
            ServiceFixture.WaitForLog("Unsupported culture 'xx-YY'");
        }

        [Fact]
        public void EventNotificationsAndFolderResultsReachTheWebSocketClient()
        {
            using (var socket = new ClientWebSocket())
            {
                // Connects before any event is raised, so no message is sent before the client
                // listens.
                socket.ConnectAsync(new Uri("ws://localhost:28387/"), CancellationToken.None).Wait();
                string original = TestEnvironment.DsaDirectory;
                string newFolder = Path.Combine(TestEnvironment.Root, "moved");
                Directory.CreateDirectory(Path.Combine(newFolder, "DSA", "Data"));
                File.WriteAllText(Path.Combine(newFolder, "DSA", "Data", "clash.txt"), "new");
                // clash.txt now exists in both trees, so the move must keep both copies.
                File.WriteAllText(Path.Combine(original, "Data", "clash.txt"), "old");

                ServiceFixture.Dsa.AddEventNotification(EventNotificationTypes.ScanCompleted);
                Assert.Equal(@"{""EventNotification"":""ScanCompleted""}", Receive(socket));

                ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.UserCanceledError, null);
                Assert.Contains(@"""ErrorCode"":""UserCanceled""", Receive(socket));
                ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.ServiceHelperOpenFolderError, null);
                // The text is matched as the service spells it.
                Assert.Contains("SeviceHelper failed to open dialog", Receive(socket));
                // A blank path and a 300-character path are both refused as InvalidDirectory.
                ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.Success, " ");
                Assert.Contains(@"""ErrorCode"":""InvalidDirectory""", Receive(socket));
                ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.Success, "/" + new string('a', 300));
                Assert.Contains(@"""ErrorCode"":""InvalidDirectory""", Receive(socket));

                try
                {
                    ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.Success, newFolder);
                    // The service appends DSA to the chosen folder.
                    Assert.Contains(@"""Folder"":""" + Path.Combine(newFolder, "DSA") + @"""", Receive(socket));
                    Assert.True(SpinWait.SpinUntil(() => File.Exists(Path.Combine(newFolder, "DSA", "ServiceLogs", "DSAService.log.001")), 10000));
                    // The moved copy takes the .001 suffix and keeps its content "old", while the
                    // new tree's own file stays in place.
                    Assert.Equal("old", File.ReadAllText(Path.Combine(newFolder, "DSA", "Data", "clash.txt.001")));
                    Assert.False(File.Exists(Path.Combine(original, "Data", "clash.txt")));
                }
                finally
                {
                    // Moving back restores the tree the other tests use; the unchanged folder sends nothing.
                    ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.Success, original);
                    Assert.Contains(@"""Folder"":""" + original + @"""", Receive(socket));
                    // The wait is not asserted; it only gives the move back time to finish.
                    SpinWait.SpinUntil(() => File.Exists(Path.Combine(original, "ServiceLogs", "DSAService.log.001")) &&
                        !Directory.EnumerateFiles(Path.Combine(newFolder, "DSA", "Downloads")).Any(), 10000);
                }

                // If choosing the current folder sent a message, the next Receive would return it
                // and the ScanStarted check would fail.
                ServiceFixture.Dsa.OpenFolderDialogResult(SelectFolderResult.Success, original);
                ServiceFixture.Dsa.AddEventNotification(EventNotificationTypes.ScanStarted);
                Assert.Contains("ScanStarted", Receive(socket));
            }
        }

        private static string Receive(ClientWebSocket socket)
        {
            var buffer = new byte[4096];
            // Each receive gives up after ten seconds, and Result rethrows a failure as an
            // AggregateException. Only one frame of up to 4096 bytes is read, so a longer message
            // is cut off.
            var result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(10000).Token).Result;
            return Encoding.UTF8.GetString(buffer, 0, result.Count);
        }
    }
}
