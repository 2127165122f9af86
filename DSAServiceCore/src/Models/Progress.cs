namespace DSAServiceCore.Models
{
    public enum DownloadStatus
    {
        NotStarted,
        Downloading,
        Downloaded,
        Failed,
        Cancelled
    }

    public enum InstallStatus
    {
        NotStarted,
        Installing,
        Installed,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Progress of one update's download.
    /// </summary>
    public class DownloadProgress
    {
        public long Size { get; set; }

        public long BytesDownloaded { get; set; }

        public DownloadStatus Status { get; set; }
    }

    /// <summary>
    /// Progress of one update's install.
    /// </summary>
    public class InstallProgress
    {
        public InstallStatus Status { get; set; }
    }
}
