namespace DSARestService
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using DSARestService.ClientModels;
    using DSAServiceCore;
    using DSAServiceCore.Controllers;
    using DSAServiceCore.Controllers.Configuration;
    using DSAServiceCore.Models;
    using Intel.DSA.CommonCore;
    using Intel.DSA.CommonCore.Controllers.Computer;

    /// <summary>
    /// Whether a newer DSA is published in the data.
    /// </summary>
    public class SelfUpdate
    {
        /// <summary>
        /// Reads DsaVersion.json from a fresh download of the data zip; a failed download faults
        /// the task.
        /// </summary>
        public async Task<IsLatestResult> IsLatest()
        {
            Uri dataUri = new SettingsReadController().GetDataUri();
            byte[] data = await DsaApp.Download.DownloadDataAsync(dataUri);
            DsaVersionInfo newest = new ConfigurationDataSourceController(new ZipController(new MemoryStream(data)), dataUri).GetDsaVersion();
            bool isLatest = Version.Parse(newest.Version) <= Common.DsaVersion;
            return new IsLatestResult { IsLatest = isLatest, Url = isLatest ? null : newest.InstallerUrl };
        }
    }
}
