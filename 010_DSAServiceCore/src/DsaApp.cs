namespace DSAServiceCore
{
    using DSAServiceCore.Controllers;

    /// <summary>
    /// The service's shared controllers.
    /// </summary>
    public static class DsaApp
    {
        public static DownloadCacheController DownloadCache { get; set; } = new DownloadCacheController();
    }
}
