namespace DSAServiceCore.Controllers.Session
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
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

        public Task<Dictionary<int, InstallProgress>> GetInstallProgressExternalApi() => throw new NotImplementedException();

        public InstallDetail GetInstallDetail(int updateId) => throw new NotImplementedException();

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
