namespace Torrolin.FakeComponents.CommunicationManagerServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="CommunicationManagerServiceReference.ICommunicationManagerService")]
    public interface ICommunicationManagerService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Message", ReplyAction="http://tempuri.org/ICommunicationManagerService/MessageResponse")]
        System.IO.Stream Message(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Login", ReplyAction="http://tempuri.org/ICommunicationManagerService/LoginResponse")]
        System.IO.Stream Login(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/LoMapping", ReplyAction="http://tempuri.org/ICommunicationManagerService/LoMappingResponse")]
        System.IO.Stream LoMapping(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Mapping", ReplyAction="http://tempuri.org/ICommunicationManagerService/MappingResponse")]
        System.IO.Stream Mapping(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/LmsProfile", ReplyAction="http://tempuri.org/ICommunicationManagerService/LmsProfileResponse")]
        System.IO.Stream LmsProfile(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/LearnerUpdate", ReplyAction="http://tempuri.org/ICommunicationManagerService/LearnerUpdateResponse")]
        System.IO.Stream LearnerUpdate(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Learners", ReplyAction="http://tempuri.org/ICommunicationManagerService/LearnersResponse")]
        System.IO.Stream Learners(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Use", ReplyAction="http://tempuri.org/ICommunicationManagerService/UseResponse")]
        System.IO.Stream Use(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/UsePerformance", ReplyAction="http://tempuri.org/ICommunicationManagerService/UsePerformanceResponse")]
        System.IO.Stream UsePerformance(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/UseEnvironment", ReplyAction="http://tempuri.org/ICommunicationManagerService/UseEnvironmentResponse")]
        System.IO.Stream UseEnvironment(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Recommendation", ReplyAction="http://tempuri.org/ICommunicationManagerService/RecommendationResponse")]
        System.IO.Stream Recommendation(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Lore", ReplyAction="http://tempuri.org/ICommunicationManagerService/LoreResponse")]
        System.IO.Stream Lore(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/Tug", ReplyAction="http://tempuri.org/ICommunicationManagerService/TugResponse")]
        System.IO.Stream Tug(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/TugDelayedResponse", ReplyAction="http://tempuri.org/ICommunicationManagerService/TugDelayedResponseResponse")]
        System.IO.Stream TugDelayedResponse(System.IO.Stream request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/RegisterLms", ReplyAction="http://tempuri.org/ICommunicationManagerService/RegisterLmsResponse")]
        bool RegisterLms(string lmsUri);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ICommunicationManagerService/UnRegisterLms", ReplyAction="http://tempuri.org/ICommunicationManagerService/UnRegisterLmsResponse")]
        bool UnRegisterLms(string lmsUri);
    }
}
