/*
 * Runs DSAServiceHelper.exe as a separate process with one command and checks its exit code, the
 * admin log it writes and the stub log of any programs it launched. Helper clears both logs first,
 * so each result reflects only that run, and a null log means the helper wrote none. Environment
 * overrides point the registry or ProgramData elsewhere to take away what a command needs.
 */
using System.IO;
using Xunit;

namespace DSA.Tests
{
    /// <summary>
    /// Runs the built helper as the service and the tray run it: one command, exit code as the
    /// result.
    /// </summary>
    public class ServiceHelperTests
    {
        /// <summary>
        /// The registry path of the .NET Framework setup key; a registry copy without it makes the
        /// helper find no .NET.
        /// </summary>
        private static readonly string NoDotNet = Path.Combine("LocalMachine", "software", "microsoft", "net framework setup");

        private static string AdminLog => Path.Combine(TestEnvironment.DsaDirectory, "LocalLogs", "ServiceHelperAdmin.log");

        private static (int ExitCode, string Log, string Stubs) Helper(string[] environment, params string[] args)
        {
            TestEnvironment.Init();
            File.Delete(AdminLog);
            File.Delete(TestEnvironment.StubLog);
            int exitCode = TestEnvironment.RunWith(environment, "DSAServiceHelper.exe", args).ExitCode;
            return (exitCode, File.Exists(AdminLog) ? File.ReadAllText(AdminLog) : null,
                File.Exists(TestEnvironment.StubLog) ? File.ReadAllText(TestEnvironment.StubLog) : "");
        }

        [Fact]
        public void NoCommandExitsWithoutLogging()
        {
            var (exitCode, log, _) = Helper(null);

            // No command gives exit code 255 and no admin log at all.
            Assert.Equal(255, exitCode);
            Assert.Null(log);
        }

        [Fact]
        public void InstallStartupStartsTheTrayAndOpensThePageOnlyWithDotNet()
        {
            var (_, log, stubs) = Helper(null, "installstartup");
            // With .NET the tray is launched first and more follows; without .NET only the tray is
            // launched, and the command still succeeds.
            Assert.StartsWith("DSATray", stubs);
            Assert.Contains("with arguments: installstartup", log);

            var (exitCode, _, stubsWithoutDotNet) = Helper(new[] { "MONO_REGISTRY_PATH=" + TestEnvironment.RegistryWithout(NoDotNet) }, "installstartup");
            Assert.Equal(0, exitCode);
            Assert.Equal("DSATray", stubsWithoutDotNet.Trim());
        }

        [Fact]
        public void OpenIcipExitsWithTheProcessId()
        {
            var (exitCode, log, stubs) = Helper(null, "openicip");

            // The second space-separated field of the stub log is the launched process id.
            int pid = int.Parse(stubs.Split(' ')[1]);
            // Unix keeps only the low 8 bits of an exit status, so the log shows the full id and
            // the exit code its low byte; for example, pid 4660 exits with 52.
            Assert.Equal(pid & 0xFF, exitCode);
            Assert.Contains($"Exiting with exit code {pid}", log);
        }

        [Fact]
        public void CommandsRunWithoutALogWhenTheLogCannotBeOpened()
        {
            // ProgramData points at a plain file, so the log folder beneath it cannot be created,
            // yet the command must still run.
            string notADirectory = Path.Combine(TestEnvironment.Root, "file");
            File.WriteAllText(notADirectory, "");

            string registry = TestEnvironment.RegistryWithout(Path.Combine("LocalMachine", "software", "microsoft", "windows nt"));
            var (exitCode, _, stubs) = Helper(new[] { "ProgramData=" + notADirectory, "MONO_REGISTRY_PATH=" + registry }, "openicip");

            Assert.Equal(int.Parse(stubs.Split(' ')[1]) & 0xFF, exitCode);
        }

        [Fact]
        public void OpenFolderRefusesAMissingFolder()
        {
            // A missing folder is refused before anything is launched; with no folder argument at
            // all, the failure is an IndexOutOfRangeException.
            var (exitCode, log, stubs) = Helper(null, "openfolder", Path.Combine(TestEnvironment.Root, "missing"));
            Assert.Equal(255, exitCode);
            Assert.Contains("OpenFolder: Failed System.Exception: Invalid directory specified", log);
            Assert.Equal("", stubs);

            Assert.Contains("OpenFolder: Failed System.IndexOutOfRangeException", Helper(null, "openfolder").Log);
        }

        [Fact]
        public void InstallReportsItsErrors()
        {
            // A non-numeric id fails to parse; a numeric one gets past parsing but fails on the
            // service call, since this test starts no service.
            var (exitCode, log, _) = Helper(null, "install", "abc");
            Assert.Equal(255, exitCode);
            Assert.Contains("Install: Failed to parse abc", log);

            (exitCode, log, _) = Helper(null, "install", "7");
            Assert.Equal(255, exitCode);
            Assert.Contains("Install: running as admin", log);
            Assert.Contains("Program.GetInstallDetail:  System.ServiceModel.EndpointNotFoundException", log);
            Assert.Contains("Install: Failed for 7", log);

            // Two arguments after install make the whole command invalid.
            Assert.Contains("[WARNING] Program.Main: Invalid command", Helper(null, "install", "7", "8").Log);
        }

        [Theory]
        [InlineData("stoptray", "Failed to stop tray")]
        [InlineData("restarttraylogging", "RestartLogging failed")]
        [InlineData("updatetraylanguage", "UpdateLanguage failed")]
        [InlineData("openfolderdialog", "Failed to tell service that OpenFolderDialog failed")]
        public void TrayCommandsLogTheirFailure(string command, string error)
        {
            // No tray is started here, so every tray command fails, logs its error and exits with
            // 255.
            var (exitCode, log, _) = Helper(null, command);

            Assert.Equal(255, exitCode);
            Assert.Contains(error, log);
        }

        [Fact]
        public void OtherCommandsAndMissingDotNetAreRefused()
        {
            var (exitCode, log, _) = Helper(null, "bogus");
            Assert.Equal(255, exitCode);
            Assert.Contains("Invalid command bogus", log);

            // Without .NET the command is logged but refused before it launches anything or
            // reaches its exit line.
            var (noDotNetExit, noDotNetLog, stubs) = Helper(new[] { "MONO_REGISTRY_PATH=" + TestEnvironment.RegistryWithout(NoDotNet) }, "openicip");
            Assert.Equal(255, noDotNetExit);
            Assert.Equal("", stubs);
            Assert.Contains("with arguments: openicip", noDotNetLog);
            Assert.DoesNotContain("Exiting with exit code", noDotNetLog);
        }
    }
}
