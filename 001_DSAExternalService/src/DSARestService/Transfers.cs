namespace DSARestService
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DSARestService.ClientModels;
    using Intel.DSA.CommonCore.Enums;

    /// <summary>
    /// Installs of downloaded updates.
    /// </summary>
    public class Install
    {
        public Task Start(List<int> updateIds, InstallMode installMode, bool userInitiated) => throw new NotImplementedException();

        public Task Cancel(int? updateId) => throw new NotImplementedException();
    }

    /// <summary>
    /// Whether a newer DSA is published in the data.
    /// </summary>
    public class SelfUpdate
    {
        public Task<IsLatestResult> IsLatest() => throw new NotImplementedException();
    }
}
