/*
 * Filled by DownloadProgress; Status is the core status enum cast to int.
 */
namespace DSARestService.ClientModels
{
    public class DownloadStatus
    {
        public uint Id { get; set; }

        public long Size { get; set; }

        public long BytesDownloaded { get; set; }

        public int Status { get; set; }
    }
}
