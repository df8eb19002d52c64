/*
 * Declares a WCF contract with one operation that takes a bare request body, POSTed to
 * Recommendation, and returns a stream.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Xml.Serialization;

namespace Torrolin.FakeComponents
{
    [ServiceContract]
    public interface ITorrolinEngineService
    {
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "Recommendation", BodyStyle = WebMessageBodyStyle.Bare)]
        Stream Recommendation(Stream requestXml);
    }
}
