/*
 * Declares a WCF web service contract. Each operation marked with OperationContract and WebInvoke
 * is exposed as an HTTP POST endpoint at its UriTemplate path. Most operations take the raw
 * request body as a Stream and return a Stream as the response body. Login sets XML request and
 * response formats explicitly, while RegisterLms and UnRegisterLms take a string and return a
 * bool. Two enums are declared alongside the contract: one with OK, PAUSE and ERR, and one listing
 * score kinds.
 */
namespace Torrolin.BasicCommunicationManager
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Web;

    [ServiceContract]
    public interface ICommunicationManagerService
    {
        /// <summary>
        /// With a Stream parameter, WCF passes the request body on unparsed, so each implementation
        /// has to read and interpret the bytes itself.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "Message")]
        [OperationContract]
        Stream Message(Stream request);

        Stream Lso(Stream request);
        Stream LsoResponse(Stream request);
        Stream ReasoningResults(Stream request);
        Stream LoreMessage(Stream request);
        Stream TugMessage(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Login", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        Stream Login(System.IO.Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LoMapping")]
        Stream LoMapping(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Mapping")]
        Stream Mapping(Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "LMSProfile")]
        [OperationContract]
        Stream LmsProfile(System.IO.Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "LearnerUpdate")]
        [OperationContract]
        Stream LearnerUpdate(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Learners")]
        Stream Learners(System.IO.Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "Use")]
        [OperationContract]
        Stream Use(System.IO.Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "Use/Performance")]
        [OperationContract]
        Stream UsePerformance(System.IO.Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "Use/Environment")]
        [OperationContract]
        Stream UseEnvironment(System.IO.Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "Recommendation")]
        [OperationContract]
        Stream Recommendation(System.IO.Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Lore")]
        Stream Lore(Stream request);

        [WebInvoke(Method = "POST", UriTemplate = "Tug")]
        [OperationContract]
        Stream Tug(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "TugDelayedResponse")]
        Stream TugDelayedResponse(Stream request);

        /// <summary>
        /// Unlike the stream operations, this string parameter is deserialized from the request
        /// body by WCF's message formatter before the method runs.
        /// </summary>
        [WebInvoke(Method = "POST", UriTemplate = "RegisterLms")]
        [OperationContract]
        bool RegisterLms(string lmsUri);

        [WebInvoke(Method = "POST", UriTemplate = "UnRegisterLms")]
        [OperationContract]
        bool UnRegisterLms(string lmsUri);
    }

    public enum retVal
    {
        OK,
        PAUSE,
        ERR
    }

    public enum scoreTypeType
    {
        grade,
        completion,
        seenPercentage,
        /// <summary>
        /// The @ prefix lets the keyword internal serve as a member name, and the member's name is
        /// still just internal.
        /// </summary>
        @internal,
        accessed
    }
}
