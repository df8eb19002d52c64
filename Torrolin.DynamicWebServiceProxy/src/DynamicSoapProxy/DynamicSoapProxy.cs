/*
 * Calls a SOAP operation with a hand-built envelope: the method element, one child per parameter,
 * goes in the body, the request is posted with a SOAPAction header, and the reply is parsed for
 * its result text.
 */
namespace Torrolin.DynamicWebServiceProxy.DynamicSoapProxy
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Torrolin.DynamicWebServiceProxy.Core;

    /// <summary>
    /// Calls a SOAP 1.1 operation with WCF's default action, http://tempuri.org/{service}/{method},
    /// and answers the text of the result element.
    /// </summary>
    public class DynamicSoapProxy : IDynamicWebServiceProxy
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        public string ProcessSendMessage(string endPointUrl, string serviceName, string methodName, string methodSubtype, string contentType,
            Dictionary<string, object> parameters, Dictionary<string, string> parametersTypes)
        {
            string envelope = "<s:Envelope xmlns:s=\"" + Soap.NamespaceName + "\"><s:Body>" + ProxyHttp.Wrap(methodName, parameters) + "</s:Body></s:Envelope>";
            string response = ProxyHttp.Post(endPointUrl, "text/xml; charset=utf-8", envelope, ProxyHttp.TempUri.NamespaceName + serviceName + "/" + methodName);
            // Takes the first grandchild of Body, that is the first child of the response element;
            // a response with no children gives null.
            XElement result = XDocument.Parse(response).Descendants(Soap + "Body").Elements().Elements().FirstOrDefault();
            // The element's Value joins all its nested text, so a structured result comes back
            // flattened.
            return result == null ? null : result.Value;
        }
    }
}
