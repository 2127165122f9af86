namespace DSAServiceCore.Controllers.Session
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore.WcfModels;

    /// <summary>
    /// Downloads and installs of the session's updates.
    /// </summary>
    public partial class PersistentSession
    {
        public Task<Dictionary<int, DownloadProgress>> GetDownloadProgressExternalApi() => throw new NotImplementedException();

        public Task<Dictionary<int, InstallProgress>> GetInstallProgressExternalApi() => throw new NotImplementedException();

        public InstallDetail GetInstallDetail(int updateId) => throw new NotImplementedException();
    }
}
