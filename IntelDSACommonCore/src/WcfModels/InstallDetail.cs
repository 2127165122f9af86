using System.Runtime.Serialization;

namespace Intel.DSA.CommonCore.WcfModels
{
    /// <summary>
    /// What the helper needs to start an update's installer.
    /// </summary>
    [DataContract]
    public class InstallDetail
    {
        [DataMember]
        public string FileHash { get; set; }

        [DataMember]
        public string FileHashSha1 { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long FileSize { get; set; }

        [DataMember]
        public string FileUrl { get; set; }

        [DataMember]
        public string FirstHardwareId { get; set; }

        [DataMember]
        public bool FromIntegrationBridge { get; set; }

        [DataMember]
        public string InstallOptions { get; set; }
    }
}
