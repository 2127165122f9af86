/*
 * Calls IsLatest through the external WCF endpoint of the service that the shared ServiceFixture
 * runs, and changes what its data server returns. Every test undoes its change in finally, because
 * the fixture and its service are shared by all tests in the class.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// External.IsLatest against the data the server publishes.
    /// </summary>
    public class SelfUpdateTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _service;

        public SelfUpdateTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SameVersionIsTheLatest()
        {
            var result = ServiceFixture.External.IsLatest();

            Assert.True(result.IsLatest);
            Assert.Null(result.Url);
        }

        [Fact]
        public void NewerVersionGivesItsInstaller()
        {
            _service.Overrides["/DsaData.zip"] = TestEnvironment.Zip(("DsaVersion.json", @"{ ""Version"": ""1.0.0.1"", ""InstallerUrl"": ""installers/DSA-1.0.0.1.exe"" }"));
            try
            {
                var result = ServiceFixture.External.IsLatest();

                Assert.False(result.IsLatest);
                Assert.Equal("installers/DSA-1.0.0.1.exe", result.Url);
            }
            finally
            {
                _service.Overrides.Clear();
            }
        }

        [Fact]
        public void DataServerDownFaultsTheCall()
        {
            // With the listener stopped, the service cannot fetch its data, and the call is
            // expected to reach the client as a FaultException.
            _service.SetServerRunning(false);
            try
            {
                Assert.Throws<FaultException>(() => ServiceFixture.External.IsLatest());
            }
            finally
            {
                _service.SetServerRunning(true);
            }
        }
    }
}
