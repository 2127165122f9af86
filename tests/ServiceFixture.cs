/*
 * Starts the service process under mono-service together with a local HTTP data server, and tears
 * both down on Dispose. The constructor copies machine.json, picks a free port, starts the accept
 * loop and stores the data address in the service settings before it launches the process. Start
 * returns only once the service log shows a scan. Overrides can replace any served path, and every
 * request is recorded in Served. WaitForLog and ReadShared read the log that the running process
 * keeps open, while Signal and Stop drive the process with Unix signals.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace DSA.Tests
{
    /// <summary>
    /// The service as the README runs it: the data server serving stubs/server/www, the stand-in
    /// machine, and DSAService.exe under mono-service.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        /// <summary>
        /// One listener serves for the fixture's whole lifetime; SetServerRunning stops and
        /// restarts this same instance.
        /// </summary>
        private readonly HttpListener _server = new HttpListener();
        private Process _service;

        public ServiceFixture()
        {
            TestEnvironment.Init();
            File.Copy(Path.Combine(TestEnvironment.Repo, "stubs", "server", "machine.json"), TestEnvironment.MachineFile, true);
            // The port is chosen at run time, so both DataUri and the listener prefix are built
            // from it.
            int port = FreePort();
            DataUri = $"http://127.0.0.1:{port}/DsaData.zip";
            _server.Prefixes.Add($"http://127.0.0.1:{port}/");
            _server.Start();
            // The accept loop runs on its own task and ends when the listener stops or closes.
            Task.Run(ServeFilesAsync);
            // The data address is written to the settings before the service is launched.
            Global.Registry.SetStringValue(RegistryHive.LocalMachine, SettingsReadController.SettingsKey, "DataUri", DataUri);
            Start();
        }

        public string DataUri { get; }

        /// <summary>
        /// The DSA directory the service is expected to use.
        /// </summary>
        public static string DsaDirectory { get; set; } = TestEnvironment.DsaDirectory;

        /// <summary>
        /// The service log's length before the last start.
        /// </summary>
        public long LogStart { get; private set; }

        /// <summary>
        /// Derived from the settable DsaDirectory, so changing that property moves the log that
        /// WaitForLog polls.
        /// </summary>
        public static string ServiceLog => Path.Combine(DsaDirectory, "ServiceLogs", "DSAService.log");

        /// <summary>
        /// Every call builds a new ChannelFactory and channel, so Dsa and External return a new
        /// proxy on each access.
        /// </summary>
        public static T Client<T>(string address) =>
            new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(address)).CreateChannel();

        public static Publicinterface.IDsa Dsa => Client<Publicinterface.IDsa>("http://localhost:28385/DSACommunicationService/Dsa");

        public static DSAExternalService.IExternal External => Client<DSAExternalService.IExternal>("http://localhost:28386/DSAExternalService/External");

        public void Start()
        {
            // The service binaries are found by swapping tests/bin in the test output path for the
            // service project's bin folder, keeping the rest of the path, such as the build
            // configuration folder.
            string bin = TestEnvironment.Bin.Replace(Path.Combine("tests", "bin"), Path.Combine("IntelDSAService", "bin"));
            // --no-daemon keeps mono-service in the foreground, so the started Process is the
            // service itself and can be signalled and waited on; -l names a lock file under the
            // test root.
            var start = new ProcessStartInfo("mono-service", $"--no-daemon -l:{Path.Combine(TestEnvironment.Root, "dsa.lock")} DSAService.exe")
            {
                UseShellExecute = false,
                WorkingDirectory = bin
            };
            // MONO_IOMAP=all makes Mono resolve paths without regard to case and accept
            // backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Points the temp directory into the test root, so files a test places in Root/tmp are
            // what the service finds in its temp folder.
            start.EnvironmentVariables["TMPDIR"] = Path.Combine(TestEnvironment.Root, "tmp");
            // Recorded before launch, so WaitForLog ignores text that earlier runs left in the
            // same log.
            LogStart = File.Exists(ServiceLog) ? new FileInfo(ServiceLog).Length : 0;
            // Cleared, so the stub log holds only what this run launches.
            File.Delete(TestEnvironment.StubLog);
            _service = Process.Start(start);
            try
            {
                // Waits up to about 20 seconds for a scan to be logged after LogStart.
                WaitForLog("Scan found", LogStart);
            }
            catch
            {
                // On timeout the process is killed and waited for before the error is rethrown, so
                // a failed start leaves no service behind.
                _service.Kill();
                _service.WaitForExit();
                throw;
            }
        }

        /// <summary>
        /// Sends the signal mono-service takes for a service control (TERM stops, USR1 pauses,
        /// USR2 continues).
        /// </summary>
        public void Signal(string signal)
        {
            Process.Start("kill", $"-{signal} {_service.Id}").WaitForExit();
        }

        public void Stop()
        {
            Signal("TERM");
            // Allows 20 seconds for an exit after TERM before forcing one.
            if (!_service.WaitForExit(20000))
            {
                _service.Kill();
            }
        }

        /// <summary>
        /// What the service log holds from the offset on, once it holds the text.
        /// </summary>
        public static string WaitForLog(string text, long from = 0)
        {
            // 200 polls 100 ms apart, so about 20 seconds pass before the TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                // A missing log counts as empty, and the offset cuts off text written before the
                // caller's mark.
                string content = File.Exists(ServiceLog) ? ReadShared(ServiceLog).Substring((int)from) : "";
                if (content.Contains(text))
                {
                    return content;
                }

                Thread.Sleep(100);
            }

            throw new TimeoutException($"'{text}' not logged");
        }

        public static string ReadShared(string path)
        {
            // ReadWrite and Delete sharing let the read proceed while the service still has the
            // log open for writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            if (!_service.HasExited)
            {
                Stop();
            }

            // Closing the listener makes the pending GetContextAsync throw, which ends the accept
            // loop.
            _server.Close();
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system pick a free port, which is read and then released for
            // the HttpListener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private async Task ServeFilesAsync()
        {
            while (_server.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _server.GetContextAsync();
                }
                catch (Exception)
                {
                    // Any failure while waiting, such as the stop in SetServerRunning(false), ends
                    // this loop; a restart runs a new one.
                    return;
                }

                // Each request is served on its own task, so slow package responses do not hold up
                // other requests.
                _ = Task.Run(() => ServeFileAsync(context));
            }
        }

        private async Task ServeFileAsync(HttpListenerContext context)
        {
            // Every exception while serving is swallowed, so one failed request never stops the
            // server.
            try
            {
                // The URL path maps to a file under stubs/server/www; for example, /DsaData.zip
                // maps to www/DsaData.zip.
                string file = Path.Combine(TestEnvironment.Repo, "stubs", "server", "www", context.Request.Url.AbsolutePath.TrimStart('/'));
                lock (Served)
                {
                    // Appends the path, a space and the user agent, giving one line per request;
                    // the lock guards against concurrent requests.
                    Served.Append(context.Request.Url.AbsolutePath).Append(' ').Append(context.Request.UserAgent).Append('\n');
                }
                // An override wins over the file, and when neither exists the response is a 404.
                if (Overrides.TryGetValue(context.Request.Url.AbsolutePath, out byte[] content) || File.Exists(file))
                {
                    content = content ?? File.ReadAllBytes(file);
                    context.Response.ContentLength64 = content.Length;
                    // The content is sent 1024 bytes at a time with a flush after each block. For
                    // example, 2500 bytes go out as 1024, 1024 and 452, and with PackageDelayMs at
                    // 50 a path containing "packages" adds 150 ms.
                    for (int offset = 0; offset < content.Length; offset += 1024)
                    {
                        await context.Response.OutputStream.WriteAsync(content, offset, Math.Min(1024, content.Length - offset));
                        await context.Response.OutputStream.FlushAsync();
                        // The delay is chosen from the path, so it also applies to an override
                        // served at a packages path.
                        await Task.Delay(file.Contains("packages") ? PackageDelayMs : 0);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        public StringBuilder Served { get; } = new StringBuilder();

        /// <summary>
        /// Content served instead of the file at that path.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, byte[]> Overrides { get; } =
            new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// Takes the data server down or brings it back.
        /// </summary>
        public void SetServerRunning(bool running)
        {
            if (running)
            {
                _server.Start();
                // A new accept loop is needed, because the previous one returned when the listener
                // stopped.
                Task.Run(ServeFilesAsync);
            }
            else
            {
                _server.Stop();
            }
        }

        /// <summary>
        /// How long the server waits after each kilobyte of a package, to slow downloads down.
        /// </summary>
        public int PackageDelayMs { get; set; }
    }
}
