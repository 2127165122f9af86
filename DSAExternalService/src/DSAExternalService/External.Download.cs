namespace DSAExternalService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DSARestService;
    using Intel.DSA.CommonCore.Global;
    using Intel.DSA.CommonCore.Models.Telemetry;

    /// <summary>
    /// Implements the WCF "Download" service
    /// </summary>
    public partial class External : IDownload
    {
        /// <summary>
        /// Starts the download of one or more drivers.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordIds">The list of records (drivers) to be downloaded.</param>
        public void StartDownload(ulong sessionId, List<uint> recordIds)
        {
            try
            {
                // Record ids arrive as uint on the wire but Download.Start takes int, so an id
                // above int.MaxValue wraps to a negative number.
                Download download = new Download();

                List<int> intIds = new List<int> { };
                foreach (var id in recordIds)
                {
                    intIds.Add((int)id);
                }

                // Wait blocks the WCF call until the start task completes, and an exception thrown
                // by the task is wrapped in AggregateException.
                download.Start(intIds, false).Wait();
            }
            catch (ArgumentException ex)
            {
                // Only an ArgumentException about recordIds is recorded, as
                // InvalidDownloadRecordIdException; other argument errors are rethrown without
                // telemetry.
                if (ex.ParamName == "recordIds")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), this.GetType(), false, "StartDownload");
                }

                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, this.GetType(), false, "StartDownload");
                throw;
            }
        }

        /// <summary>
        /// Gets the download progress on all current downloads.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <returns>A list of <see cref="DSARestService.ClientModels.DownloadStatus"/> objects for the records being downloaded.</returns>
        public List<DSARestService.ClientModels.DownloadStatus> DownloadProgress(ulong sessionId)
        {
            try
            {
                var downloadStatusListExternalApi = new List<DSARestService.ClientModels.DownloadStatus>();

                // A null dictionary yields an empty list rather than an error.
                var downloadStatusList = DSAServiceCore.Controllers.Session.PersistentSession.GetInstance().GetDownloadProgressExternalApi().Result;
                if (downloadStatusList != null)
                {
                    foreach (var id in downloadStatusList.Keys)
                    {
                        var downloadStatusExternalApi = new DSARestService.ClientModels.DownloadStatus { Id = (uint)id };
                        var downloadStatus = downloadStatusList[id];
                        downloadStatusExternalApi.Size = downloadStatus.Size;
                        downloadStatusExternalApi.BytesDownloaded = downloadStatus.BytesDownloaded;
                        downloadStatusExternalApi.Status = (int)downloadStatus.Status;
                        downloadStatusListExternalApi.Add(downloadStatusExternalApi);
                    }
                }

                return downloadStatusListExternalApi;
            }
            catch (Exception ex)
            {
                // A plain ArgumentException (not a subclass) is rewrapped as Exception and skips
                // telemetry.
                if (ex.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(ex.Message, ex);
                }

                Telemetry.RecordException(ex, this.GetType(), false, "DownloadProgress");
                throw;
            }
        }

        /// <summary>
        /// Cancels a download if a record id is specified, or all downloads if the record id is not specified.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="recordId">Specifies which update's download to cancel.  If this parameter is 0, all downloads are canceled.</param>
        public void CancelDownload(ulong sessionId, uint? recordId)
        {
            try
            {
                Download download = new Download();

                // Null is passed through unchanged to cancel every download; 0 is passed on as an
                // int.
                Task t = download.Cancel(recordId == null ? null : (int?)recordId);
                t.Wait();
            }
            catch (ArgumentException ex)
            {
                if (ex.ParamName == "recordId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), this.GetType(), false, "CancelDownload");
                }

                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, this.GetType(), false, "CancelDownload");
                throw;
            }
        }
    }
}
