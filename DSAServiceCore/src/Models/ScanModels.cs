namespace DSAServiceCore.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using Intel.DSA.CommonCore.Rules.Enums;

    /// <summary>
    /// One scan: the present devices grouped by category, and the updates they can take.
    /// </summary>
    public class ScanResults
    {
        public DevicesAndDrivers DevicesAndDrivers { get; set; } = new DevicesAndDrivers();

        public List<AvailableUpdate> AvailableUpdates { get; set; } = new List<AvailableUpdate>();
    }

    public class DevicesAndDrivers
    {
        /// <summary>
        /// Category name to category.
        /// </summary>
        public Dictionary<string, Category> Categories { get; set; } = new Dictionary<string, Category>();
    }

    public class Category
    {
        public string Name { get; set; }

        public List<DeviceDetails> Devices { get; set; } = new List<DeviceDetails>();
    }

    public class DeviceDetails
    {
        public string Name { get; set; }

        public string CurrentDriverVersion { get; set; }

        /// <summary>
        /// The catalog records that update this device.
        /// </summary>
        public List<int> UpdateIds { get; set; } = new List<int>();
    }

    /// <summary>
    /// A catalog record of Updates.json, as the scan offers it.
    /// </summary>
    public class AvailableUpdate
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public List<string> HardwareIds { get; set; } = new List<string>();

        public string Version { get; set; }

        public string ReleaseDate { get; set; }

        public string Description { get; set; }

        public string LongDescription { get; set; }

        public string FileName { get; set; }

        public long FileSize { get; set; }

        public string FileHash { get; set; }

        public string FileHashSha1 { get; set; }

        /// <summary>
        /// Absolute, or relative to the data URI.
        /// </summary>
        public string DownloadUrl { get; set; }

        public string DcRecordUrl { get; set; }

        public string InstallOptions { get; set; }

        public bool IsBlockedByDependency { get; set; }

        public PreExpandMessageType ShowMessagePreExpand { get; set; }

        public string PreExpandMessageContent { get; set; }

        /// <summary>
        /// Set by the scan when the file is already in the download directory.
        /// </summary>
        public bool PreviouslyDownloaded { get; set; }
    }

    /// <summary>
    /// The detection tree of older clients; no longer filled.
    /// </summary>
    [DataContract]
    public class SystemInventoryNode
    {
    }
}
