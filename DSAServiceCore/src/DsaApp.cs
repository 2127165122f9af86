/*
 * Holds controllers that different parts of the service reach statically; WebSocketController, for
 * one, sends through WebSocketHttpListener here. Download, WebSocketHttpListener and
 * InstallHistory start out null and must be assigned before use.
 */
namespace DSAServiceCore
{
    using DSAServiceCore.Controllers;
    using DSAServiceCore.Controllers.DsaWebClient;
    using DSAServiceCore.Controllers.Network;

    /// <summary>
    /// The service's shared controllers.
    /// </summary>
    public static class DsaApp
    {
        public static DownloadCacheController DownloadCache { get; set; } = new DownloadCacheController();

        public static DownloadController Download { get; set; }

        public static WebSocketHttpListener WebSocketHttpListener { get; set; }

        public static ServiceHelperController ServiceHelper { get; set; } = new ServiceHelperController();

        public static InstallHistoryController InstallHistory { get; set; }
    }
}
