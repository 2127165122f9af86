namespace DSAServiceCore.Models
{
    /// <summary>
    /// The cached content of one download.
    /// </summary>
    public class DownloadCache
    {
        public byte[] Content { get; set; }
    }
}
