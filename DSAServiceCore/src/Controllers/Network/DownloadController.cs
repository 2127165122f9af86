namespace DSAServiceCore.Controllers.Network
{
    using System;
    using System.Net;
    using System.Threading;
    using System.Threading.Tasks;
    using Intel.DSA.CommonCore.Models.Network;

    /// <summary>
    /// Downloads over http(s) and file URIs with DSA's user agent; data downloads are kept in the
    /// download cache.
    /// </summary>
    public class DownloadController
    {
        private readonly DownloadCacheController _downloadCache;

        public DownloadController(DownloadCacheController downloadCache)
        {
            _downloadCache = downloadCache;
        }

        public UserAgent DsaUserAgent { get; set; }

        /// <summary>
        /// Downloads the URI's content and stores it in the cache.
        /// </summary>
        public async Task<byte[]> DownloadDataAsync(Uri uri)
        {
            using (WebClient client = CreateClient())
            {
                byte[] content = await client.DownloadDataTaskAsync(uri);
                _downloadCache.Store(uri, content);
                return content;
            }
        }

        /// <summary>
        /// Downloads the URI into the file, reporting bytes received and total bytes; a cancelled
        /// download throws OperationCanceledException.
        /// </summary>
        public async Task DownloadFileAsync(Uri uri, string path, Action<long, long> progress, CancellationToken cancellationToken)
        {
            using (WebClient client = CreateClient())
            using (cancellationToken.Register(client.CancelAsync))
            {
                client.DownloadProgressChanged += (sender, e) => progress(e.BytesReceived, e.TotalBytesToReceive);
                try
                {
                    await client.DownloadFileTaskAsync(uri, path);
                }
                catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled || cancellationToken.IsCancellationRequested)
                {
                    throw new OperationCanceledException("Download cancelled", e, cancellationToken);
                }
            }
        }

        private WebClient CreateClient()
        {
            var client = new WebClient();
            if (DsaUserAgent != null)
            {
                client.Headers[HttpRequestHeader.UserAgent] = DsaUserAgent.ToString();
            }

            return client;
        }
    }
}
