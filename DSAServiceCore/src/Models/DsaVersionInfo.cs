namespace DSAServiceCore.Models
{
    /// <summary>
    /// DsaVersion.json of the data zip: the newest DSA version and its installer's relative URL.
    /// </summary>
    public class DsaVersionInfo
    {
        public string Version { get; set; }

        public string InstallerUrl { get; set; }
    }
}
