namespace Torrolin.FakeComponents.CommunicationManagerServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CommunicationManagerServiceClient : System.ServiceModel.ClientBase<Torrolin.FakeComponents.CommunicationManagerServiceReference.ICommunicationManagerService>, Torrolin.FakeComponents.CommunicationManagerServiceReference.ICommunicationManagerService {
        public CommunicationManagerServiceClient() {
        }
        
        public CommunicationManagerServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public CommunicationManagerServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CommunicationManagerServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public CommunicationManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.IO.Stream Message(System.IO.Stream request) {
            return base.Channel.Message(request);
        }
        
        public System.IO.Stream Login(System.IO.Stream request) {
            return base.Channel.Login(request);
        }
        
        public System.IO.Stream LoMapping(System.IO.Stream request) {
            return base.Channel.LoMapping(request);
        }
        
        public System.IO.Stream Mapping(System.IO.Stream request) {
            return base.Channel.Mapping(request);
        }
        
        public System.IO.Stream LmsProfile(System.IO.Stream request) {
            return base.Channel.LmsProfile(request);
        }
        
        public System.IO.Stream LearnerUpdate(System.IO.Stream request) {
            return base.Channel.LearnerUpdate(request);
        }
        
        public System.IO.Stream Learners(System.IO.Stream request) {
            return base.Channel.Learners(request);
        }
        
        public System.IO.Stream Use(System.IO.Stream request) {
            return base.Channel.Use(request);
        }
        
        public System.IO.Stream UsePerformance(System.IO.Stream request) {
            return base.Channel.UsePerformance(request);
        }
        
        public System.IO.Stream UseEnvironment(System.IO.Stream request) {
            return base.Channel.UseEnvironment(request);
        }
        
        public System.IO.Stream Recommendation(System.IO.Stream request) {
            return base.Channel.Recommendation(request);
        }
        
        public System.IO.Stream Lore(System.IO.Stream request) {
            return base.Channel.Lore(request);
        }
        
        public System.IO.Stream Tug(System.IO.Stream request) {
            return base.Channel.Tug(request);
        }
        
        public System.IO.Stream TugDelayedResponse(System.IO.Stream request) {
            return base.Channel.TugDelayedResponse(request);
        }
        
        public bool RegisterLms(string lmsUri) {
            return base.Channel.RegisterLms(lmsUri);
        }
        
        public bool UnRegisterLms(string lmsUri) {
            return base.Channel.UnRegisterLms(lmsUri);
        }
    }
}
