/*
 * Carries one device's driver update, filled by PopulateDevices from the matching core update
 * record. When no record matches, only Id (0), IsUpdate (false) and Is4Id (true) are set, and the
 * rest keep their defaults.
 */
namespace DSAExternalService.ClientModels
{
    /// <summary>
    /// Data class for an available update for a given device, which is only used by the WCF api.
    /// </summary>
    public class AvailableUpdate
    {
        public uint Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string UnmodifiedVersion { get; set; }

        public string ReleaseDate { get; set; }

        public long FileSize { get; set; }

        public string Description { get; set; }

        public string ExtendedDescription { get; set; }

        public bool IsUpdate { get; set; }

        /// <summary>
        /// False when the record is blocked by a dependency or its pre-expand type is
        /// SolutionMessageOptIn.
        /// </summary>
        public bool UpdateAllowed { get; set; }

        public bool Is4Id { get; set; }

        public bool IsBlockedByDependency { get; set; }

        public bool PreviouslyDownloaded { get; set; }

        /// <summary>
        /// True whenever the record's pre-expand message type is nonzero.
        /// </summary>
        public bool ShowMessagePreInstall { get; set; }

        public string PreInstallMessage { get; set; }

        public bool RequirePreInstallOptIn { get; set; }

        public uint LearnMoreRecordId { get; set; }

        public string DownloadUrl { get; set; }

        public string DcRecordUrl { get; set; }
    }
}
