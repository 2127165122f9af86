namespace DSARestService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DSAServiceCore.Controllers.Session;

    /// <summary>
    /// Downloads of the last scan's updates. The ids are checked before the task is returned, so a
    /// bad id throws ArgumentException at the call.
    /// </summary>
    public class Download
    {
        private readonly PersistentSession _session = PersistentSession.GetInstance();

        public Task Start(List<int> recordIds, bool userInitiated)
        {
            var updates = recordIds.Select(id => _session.GetAvailableUpdate(id) ??
                throw new ArgumentException($"Record {id} is not an update of the last scan", nameof(recordIds))).ToList();
            return _session.StartDownloads(updates);
        }

        /// <summary>
        /// Cancels that download; null or 0 cancels every download.
        /// </summary>
        public Task Cancel(int? recordId)
        {
            if (recordId == null || recordId == 0)
            {
                return _session.CancelDownloads(null);
            }

            if (!_session.IsDownloadKnown(recordId.Value))
            {
                throw new ArgumentException($"Record {recordId} is not being downloaded", nameof(recordId));
            }

            return _session.CancelDownloads(recordId);
        }
    }
}
