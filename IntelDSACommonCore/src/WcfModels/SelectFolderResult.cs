using System.Runtime.Serialization;

namespace Intel.DSA.CommonCore.WcfModels
{
    /// <summary>
    /// How the folder dialog ended.
    /// </summary>
    [DataContract]
    public enum SelectFolderResult
    {
        [EnumMember]
        Success,

        [EnumMember]
        InvalidDirectoryError,

        [EnumMember]
        UserCanceledError,

        [EnumMember]
        TrayOpenFolderError,

        [EnumMember]
        ServiceHelperOpenFolderError
    }
}
