namespace DalnoRen {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DalnoRen.IUpdate")]
    public interface IUpdate {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUpdate/RestartLogging", ReplyAction="http://tempuri.org/IUpdate/RestartLoggingResponse")]
        void RestartLogging();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UpdateClient : System.ServiceModel.ClientBase<DalnoRen.IUpdate>, DalnoRen.IUpdate {
        
        public UpdateClient() {
        }
        
        public UpdateClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public void RestartLogging() {
            base.Channel.RestartLogging();
        }
    }
}
