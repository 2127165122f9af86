namespace DSACommunicationServiceProxy {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="InstallDetail", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.WcfModels")]
    public partial class InstallDetail : object {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHash { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileHashSha1 { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public long FileSize { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileUrl { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FirstHardwareId { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool FromIntegrationBridge { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InstallOptions { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SelectFolderResult", Namespace="http://schemas.datacontract.org/2004/07/Intel.DSA.CommonCore.WcfModels")]
    public enum SelectFolderResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidDirectoryError = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UserCanceledError = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TrayOpenFolderError = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServiceHelperOpenFolderError = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSACommunicationServiceProxy.IDsa")]
    public interface IDsa {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        DSACommunicationServiceProxy.InstallDetail GetInstallDetail(int updateId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/OpenFolderDialogResult", ReplyAction="http://tempuri.org/ISettings/OpenFolderDialogResultResponse")]
        void OpenFolderDialogResult(DSACommunicationServiceProxy.SelectFolderResult selectFolderResult, string selectedFolder);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class DsaClient : System.ServiceModel.ClientBase<DSACommunicationServiceProxy.IDsa>, DSACommunicationServiceProxy.IDsa {
        
        public DsaClient() {
        }
        
        public DsaClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DSACommunicationServiceProxy.InstallDetail GetInstallDetail(int updateId) {
            return base.Channel.GetInstallDetail(updateId);
        }
        
        public void OpenFolderDialogResult(DSACommunicationServiceProxy.SelectFolderResult selectFolderResult, string selectedFolder) {
            base.Channel.OpenFolderDialogResult(selectFolderResult, selectedFolder);
        }
    }
}
