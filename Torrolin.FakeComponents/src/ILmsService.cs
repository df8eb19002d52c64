/*
 * Declares the WCF contract of a service whose web operations each take a raw request stream and
 * return a response stream, bound to POST at a path equal to the operation name, leaving the
 * body's format to the implementation.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;

namespace Torrolin.FakeComponents
{
    [ServiceContract]
    public interface ILmsService
    {
        /// <summary>
        /// Unlike the other operations, this one carries no WebInvoke attribute and neither takes
        /// nor returns data.
        /// </summary>
        [OperationContract]
        void InitPullSequence();

        /// <summary>
        /// Taking a Stream keeps WCF from parsing the body.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LmsProfile")]
        Stream LmsProfile(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LoMapping")]
        Stream LoMapping(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "LearnerUpdate")]
        Stream LearnerUpdate(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Use")]
        Stream Use(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Lore")]
        Stream Lore(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Tug")]
        Stream Tug(Stream request);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Authentication")]
        Stream Authentication(Stream request);
    }
}
