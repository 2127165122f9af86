namespace DSAExternalService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DSARestService;
    using Intel.DSA.CommonCore.Enums;
    using Intel.DSA.CommonCore.Global;
    using Intel.DSA.CommonCore.Models.Telemetry;

    /// <summary>
    /// Implements the IInstall WCF service
    /// </summary>
    public partial class External : IInstall
    {
        /// <summary>
        /// Starts the installation process of one or more drivers.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="updateIds">A list of update IDs to install.</param>
        public void StartInstall(ulong sessionId, List<uint> updateIds)
        {
            try
            {
                // Update ids arrive as uint but Install.Start takes int, so an id above
                // int.MaxValue wraps to a negative number.
                Install install = new Install();

                List<int> ids = new List<int> { };
                foreach (var id in updateIds)
                {
                    ids.Add((int)id);
                }

                // Always installs silently; Wait blocks the call until the start task completes.
                install.Start(ids, InstallMode.SilentDriverInstall, false).Wait();
            }
            catch (ArgumentException ex)
            {
                // The ParamName check is the only case that records telemetry for a bad id, and it
                // reuses the download exception type.
                if (ex.ParamName == "updateIds")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), this.GetType(), false, "StartInstall");
                }

                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, this.GetType(), false, "StartInstall");
                throw;
            }
        }

        /// <summary>
        /// Gets the status of all updates currently being installed.
        /// </summary>
        /// <param name="sessionId">Not used/</param>
        /// <returns>A list of installation statuses, where each item in the list represents the installation progress of the specified update.</returns>
        public List<DSARestService.ClientModels.InstallStatus> InstallProgress(ulong sessionId)
        {
            try
            {
                var installStatusListExternalApi = new List<DSARestService.ClientModels.InstallStatus>();

                // A null dictionary yields an empty list.
                var installStatusList = DSAServiceCore.Controllers.Session.PersistentSession.GetInstance().GetInstallProgressExternalApi().Result;
                if (installStatusList != null)
                {
                    foreach (var id in installStatusList.Keys)
                    {
                        var installStatusExternalApi = new DSARestService.ClientModels.InstallStatus { Id = (uint)id };
                        var installStatus = installStatusList[id];
                        installStatusExternalApi.Status = (int)installStatus.Status;
                        installStatusListExternalApi.Add(installStatusExternalApi);
                    }
                }

                return installStatusListExternalApi;
            }
            catch (Exception ex)
            {
                // A plain ArgumentException is rewrapped as Exception without being recorded in
                // telemetry.
                if (ex.GetType() == typeof(ArgumentException))
                {
                    throw new Exception(ex.Message, ex);
                }

                Telemetry.RecordException(ex, this.GetType(), false, "InstallProgress");
                throw;
            }
        }

        /// <summary>
        /// Cancel an update installation. If the update id specified is null or 0, then all installations
        /// are cancelled.
        /// </summary>
        /// <param name="sessionId">Not used.</param>
        /// <param name="updateId">The update id for which an installation should be cancelled.</param>
        public void CancelInstall(ulong sessionId, uint? updateId)
        {
            try
            {
                Install install = new Install();

                // Null is passed on as null so that every install is cancelled.
                Task t = install.Cancel(updateId == null ? null : (int?)updateId);
                t.Wait();
            }
            catch (ArgumentException ex)
            {
                if (ex.ParamName == "updateId")
                {
                    Telemetry.RecordException(new InvalidDownloadRecordIdException(), this.GetType(), false, "CancelInstall");
                }

                throw;
            }
            catch (Exception ex)
            {
                Telemetry.RecordException(ex, this.GetType(), false, "CancelInstall");
                throw;
            }
        }
    }
}
