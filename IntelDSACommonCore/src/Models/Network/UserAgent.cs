namespace Intel.DSA.CommonCore.Models.Network
{
    /// <summary>
    /// The User-Agent header of DSA's downloads.
    /// </summary>
    public class UserAgent
    {
        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }

        public string InstalledDsaVersion { get; set; }

        public string InstallationId { get; set; }

        public override string ToString()
        {
            return $"{ProgramName}/{ProgramVersion} (InstalledDsaVersion {InstalledDsaVersion}; InstallationId {InstallationId})";
        }
    }
}
