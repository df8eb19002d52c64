namespace Torrolin.DynamicWebServiceProxy.DynamicRestProxy
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Torrolin.DynamicWebServiceProxy.Core;

    /// <summary>
    /// POST to the endpoint plus the method name, with the message as the body or the parameters
    /// as form fields.
    /// </summary>
    public class DynamicRestProxy : IDynamicWebServiceProxy
    {
        public string ProcessSendMessage(string endPointUrl, string serviceName, string methodName, string methodSubtype, string contentType,
            Dictionary<string, object> parameters, Dictionary<string, string> parametersTypes)
        {
            if (methodSubtype == ProxyHttp.PayloadXml)
                return ProxyHttp.PostPayload(endPointUrl + methodName, contentType, parameters);
            return ProxyHttp.Post(endPointUrl + methodName, "application/x-www-form-urlencoded",
                                  string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(ProxyHttp.ToText(p.Value)))));
        }
    }
}
