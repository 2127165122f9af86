namespace DSATrayCommunicationServiceProxy {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSATrayCommunicationServiceProxy.ITray")]
    public interface ITray {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/Stop", ReplyAction="http://tempuri.org/ITray/StopResponse")]
        void Stop();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/OpenFolderDialog", ReplyAction="http://tempuri.org/ITray/OpenFolderDialogResponse")]
        void OpenFolderDialog();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/RestartLogging", ReplyAction="http://tempuri.org/ITray/RestartLoggingResponse")]
        void RestartLogging();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITray/UpdateLanguage", ReplyAction="http://tempuri.org/ITray/UpdateLanguageResponse")]
        int UpdateLanguage();
    }
}
