namespace Microsoft.Cryptography.Samples.WCF.WcfService01 {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="WcfService01.ISayHelloWorldService")]
    public interface ISayHelloWorldService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISayHelloWorldService/SayHelloWorld", ReplyAction="http://tempuri.org/ISayHelloWorldService/SayHelloWorldResponse")]
        string SayHelloWorld();
    }
}


namespace Microsoft.Cryptography.Samples.WCF.WcfService01 {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class SayHelloWorldServiceClient : System.ServiceModel.ClientBase<ISayHelloWorldService>, ISayHelloWorldService {
        
        public SayHelloWorldServiceClient() {
        }
        
        public SayHelloWorldServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public SayHelloWorldServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SayHelloWorldServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public SayHelloWorldServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string SayHelloWorld() {
            return base.Channel.SayHelloWorld();
        }
    }
}
