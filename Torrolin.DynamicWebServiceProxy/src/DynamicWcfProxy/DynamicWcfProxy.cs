namespace Torrolin.DynamicWebServiceProxy.DynamicWcfProxy
{
    using System.Collections.Generic;
    using Torrolin.DynamicWebServiceProxy.Core;

    /// <summary>
    /// Calls a WCF webHttp operation: POST to the endpoint plus the method name, with the message
    /// as the body or WCF's wrapped request.
    /// </summary>
    public class DynamicWcfProxy : IDynamicWebServiceProxy
    {
        public string ProcessSendMessage(string endPointUrl, string serviceName, string methodName, string methodSubtype, string contentType,
            Dictionary<string, object> parameters, Dictionary<string, string> parametersTypes)
        {
            if (methodSubtype == ProxyHttp.PayloadXml)
                return ProxyHttp.PostPayload(endPointUrl + methodName, contentType, parameters);
            return ProxyHttp.Post(endPointUrl + methodName, ProxyHttp.XmlContentType(contentType), ProxyHttp.Wrap(methodName, parameters));
        }
    }
}
