namespace DSAServiceCore.Controllers.Session
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.Controllers.Computer;
    using Intel.DSA.CommonCore.WcfModels;

    /// <summary>
    /// Downloads and installs of the last scan's updates.
    /// </summary>
    public partial class PersistentSession
    {
        private readonly ConcurrentDictionary<int, DownloadProgress> _downloads = new ConcurrentDictionary<int, DownloadProgress>();
        private readonly ConcurrentDictionary<int, CancellationTokenSource> _downloadCancellations = new ConcurrentDictionary<int, CancellationTokenSource>();
        private readonly ConcurrentDictionary<int, InstallProgress> _installs = new ConcurrentDictionary<int, InstallProgress>();
        private readonly ConcurrentDictionary<int, int> _installerIds = new ConcurrentDictionary<int, int>();

        /// <summary>
        /// The update of the last scan with that id, or null.
        /// </summary>
        public AvailableUpdate GetAvailableUpdate(int updateId) => _lastResults?.AvailableUpdates.FirstOrDefault(u => u.Id == updateId);

        /// <summary>
        /// Starts the downloads in the background into the download directory.
        /// </summary>
        public Task StartDownloads(IEnumerable<AvailableUpdate> updates)
        {
            string directory = new SettingsReadController().GetDsaDownloadDirectory();
            foreach (AvailableUpdate update in updates)
            {
                var cancellation = new CancellationTokenSource();
                _downloadCancellations.AddOrUpdate(update.Id, cancellation, (id, old) => cancellation);
                var progress = new DownloadProgress { Size = update.FileSize, Status = DownloadStatus.Downloading };
                _downloads[update.Id] = progress;
                Task.Run(() => DownloadAsync(update, Path.Combine(directory, update.FileName), progress, cancellation.Token));
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels the download of that id, or every download when the id is null.
        /// </summary>
        public Task CancelDownloads(int? updateId)
        {
            foreach (var cancellation in _downloadCancellations.Where(c => updateId == null || c.Key == updateId))
            {
                cancellation.Value.Cancel();
            }

            return Task.CompletedTask;
        }

        public Task<Dictionary<int, DownloadProgress>> GetDownloadProgressExternalApi() =>
            Task.FromResult(_downloads.ToDictionary(d => d.Key, d => d.Value));

        public bool IsDownloadKnown(int updateId) => _downloads.ContainsKey(updateId);

        public Task<Dictionary<int, InstallProgress>> GetInstallProgressExternalApi() =>
            Task.FromResult(_installs.ToDictionary(i => i.Key, i => i.Value));

        public bool IsInstallKnown(int updateId) => _installs.ContainsKey(updateId);

        /// <summary>
        /// True for an update of the last scan whose package is in the download directory.
        /// </summary>
        public bool IsDownloaded(int updateId) => IsDownloaded(GetAvailableUpdate(updateId), new SettingsReadController().GetDsaDownloadDirectory());

        private static bool IsDownloaded(AvailableUpdate update, string downloadDirectory) =>
            update?.FileName != null && File.Exists(Path.Combine(downloadDirectory, update.FileName));

        /// <summary>
        /// What the helper needs to start a downloaded update's installer; null for an unknown or
        /// not downloaded update.
        /// </summary>
        public InstallDetail GetInstallDetail(int updateId)
        {
            AvailableUpdate update = IsDownloaded(updateId) ? GetAvailableUpdate(updateId) : null;
            return update == null ? null : new InstallDetail
            {
                FileHash = update.FileHash,
                FileHashSha1 = update.FileHashSha1,
                FileName = update.FileName,
                FileSize = update.FileSize,
                FileUrl = update.DownloadUrl,
                FirstHardwareId = update.HardwareIds.FirstOrDefault(),
                FromIntegrationBridge = false,
                InstallOptions = update.InstallOptions
            };
        }

        /// <summary>
        /// Installs the updates one after another in the background, each through the helper's
        /// install command; installers do not run side by side.
        /// </summary>
        public Task StartInstalls(IEnumerable<AvailableUpdate> updates)
        {
            var queue = updates.Select(update => (update, progress: new InstallProgress { Status = InstallStatus.Installing })).ToList();
            queue.ForEach(install => _installs[install.update.Id] = install.progress);
            Task.Run(async () =>
            {
                foreach (var (update, progress) in queue)
                {
                    await InstallAsync(update, progress);
                }
            });

            return Task.CompletedTask;
        }

        /// <summary>
        /// Cancels that install, or every install when the id is null, by ending its installer.
        /// </summary>
        public Task CancelInstalls(int? updateId)
        {
            foreach (var install in _installs.Where(i => (updateId == null || i.Key == updateId) && i.Value.Status == InstallStatus.Installing))
            {
                install.Value.Status = InstallStatus.Cancelled;
                if (_installerIds.TryGetValue(install.Key, out int installerId))
                {
                    EndInstaller(installerId);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The installer's process id from the helper's exit code, pid*10+1 (or pid*10 when the
        /// helper restarted itself elevated); null when the helper failed. Where exit codes keep
        /// only their low 8 bits (Linux), the installer is the running process whose id gives
        /// those bits and whose command line names the package; null when none is running.
        /// </summary>
        public static int? FindInstaller(int exitCode, string package)
        {
            if (exitCode < 0)
            {
                return null;
            }

            if (exitCode > 0xFF || Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return exitCode / 10;
            }

            foreach (Process process in Process.GetProcesses())
            {
                int low = (process.Id * 10) & 0xFF;
                string commandLine = ReadProcFile(process.Id, "cmdline");
                if ((low == exitCode || ((low + 1) & 0xFF) == exitCode) && commandLine != null && commandLine.Contains(package))
                {
                    return process.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Polled by id: the service cannot wait on a process that is not its own child. A process
        /// that has ended but not been reaped (Linux) counts as gone.
        /// </summary>
        public static bool IsRunning(int processId)
        {
            try
            {
                using (Process.GetProcessById(processId))
                {
                }
            }
            catch (ArgumentException)
            {
                return false;
            }

            string stat = ReadProcFile(processId, "stat");
            return stat == null || stat.Substring(stat.LastIndexOf(')') + 2, 1) != "Z";
        }

        private static string ReadProcFile(int processId, string name)
        {
            try
            {
                return File.ReadAllText($"/proc/{processId}/{name}");
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void EndInstaller(int installerId)
        {
            try
            {
                using (Process installer = Process.GetProcessById(installerId))
                {
                    installer.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs the helper, follows the installer to its end and rescans: the install succeeded
        /// when no device still needs the update. Every finished install goes into the history.
        /// </summary>
        private async Task InstallAsync(AvailableUpdate update, InstallProgress progress)
        {
            try
            {
                // An install cancelled while it waited for its turn does not start.
                if (progress.Status == InstallStatus.Cancelled)
                {
                    throw new OperationCanceledException($"Install of update {update.Id} cancelled before it started");
                }

                int exitCode = DsaApp.ServiceHelper.Install(update.Id);
                if (exitCode < 0)
                {
                    throw new InvalidOperationException($"Helper exited with {exitCode}");
                }

                // No running installer means it has already ended, or the helper failed (its -1
                // arrives as 255 where exit codes keep 8 bits); the rescan decides.
                string package = Path.Combine(new SettingsReadController().GetDsaDownloadDirectory(), update.FileName);
                int? installerId = FindInstaller(exitCode, package);
                _logging.TraceInformation($"Installer of update {update.Id} is process {installerId}", GetType(), nameof(InstallAsync));
                if (installerId != null)
                {
                    _installerIds[update.Id] = installerId.Value;
                    if (progress.Status == InstallStatus.Cancelled)
                    {
                        EndInstaller(installerId.Value);
                    }

                    while (IsRunning(installerId.Value))
                    {
                        await Task.Delay(500);
                    }
                }

                if (progress.Status != InstallStatus.Cancelled)
                {
                    ScanResults results = await ScanAsync();
                    bool stillNeeded = results.DevicesAndDrivers.Categories.Values.SelectMany(c => c.Devices).Any(d => d.UpdateIds.Contains(update.Id));
                    progress.Status = stillNeeded ? InstallStatus.Failed : InstallStatus.Installed;
                }
            }
            catch (Exception e)
            {
                if (progress.Status != InstallStatus.Cancelled)
                {
                    progress.Status = InstallStatus.Failed;
                }

                _logging.TraceError($"Install of update {update.Id} failed", e, GetType(), nameof(InstallAsync));
            }

            _installerIds.TryRemove(update.Id, out _);
            _logging.TraceInformation($"Install of update {update.Id}: {progress.Status}", GetType(), nameof(InstallAsync));
            DsaApp.InstallHistory?.Add(new InstallHistoryEntry
            {
                UpdateId = update.Id,
                Name = update.Name,
                Version = update.Version,
                Status = progress.Status.ToString(),
                Time = DateTime.UtcNow
            });
        }

        /// <summary>
        /// Downloads into a .partial file that becomes the package once complete, so a package in
        /// the download directory is always whole.
        /// </summary>
        private async Task DownloadAsync(AvailableUpdate update, string path, DownloadProgress progress, CancellationToken cancellationToken)
        {
            string partial = path + ".partial";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await DsaApp.Download.DownloadFileAsync(new Uri(update.DownloadUrl), partial,
                    (received, total) => progress.BytesDownloaded = received, cancellationToken);
                File.Delete(path);
                File.Move(partial, path);
                progress.BytesDownloaded = new FileInfo(path).Length;
                progress.Status = DownloadStatus.Downloaded;
                update.PreviouslyDownloaded = true;
                _logging.TraceInformation($"Downloaded update {update.Id} to {path}", GetType(), nameof(DownloadAsync));
            }
            catch (Exception e)
            {
                progress.Status = cancellationToken.IsCancellationRequested ? DownloadStatus.Cancelled : DownloadStatus.Failed;
                File.Delete(partial);
                _logging.TraceError($"Download of update {update.Id} {progress.Status}", e, GetType(), nameof(DownloadAsync));
            }
        }
    }
}
