namespace DSARestService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DSAServiceCore.Controllers.Session;
    using Intel.DSA.CommonCore.Enums;

    /// <summary>
    /// Installs of downloaded updates. The ids are checked before the task is returned, so a bad
    /// id throws ArgumentException at the call.
    /// </summary>
    public class Install
    {
        private readonly PersistentSession _session = PersistentSession.GetInstance();

        public Task Start(List<int> updateIds, InstallMode installMode, bool userInitiated)
        {
            var updates = updateIds.Select(id => _session.IsDownloaded(id) ? _session.GetAvailableUpdate(id) :
                throw new ArgumentException($"Update {id} is not downloaded", nameof(updateIds))).ToList();
            return _session.StartInstalls(updates);
        }

        /// <summary>
        /// Cancels that install; null or 0 cancels every install.
        /// </summary>
        public Task Cancel(int? updateId)
        {
            if (updateId == null || updateId == 0)
            {
                return _session.CancelInstalls(null);
            }

            if (!_session.IsInstallKnown(updateId.Value))
            {
                throw new ArgumentException($"Update {updateId} is not being installed", nameof(updateId));
            }

            return _session.CancelInstalls(updateId);
        }
    }
}
