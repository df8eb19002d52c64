/*
 * Declares one call that takes endpoint, service, method, subtype and content-type strings plus
 * name-keyed parameter values and type names, and returns a string.
 */
using System.Collections.Generic;

namespace Torrolin.DynamicWebServiceProxy.Core
{
    /// <summary>
    /// Dynamic web service proxy's interface
    /// </summary>
    public interface IDynamicWebServiceProxy
    {
        string ProcessSendMessage(string endPointUrl, string serviceName, string methodName, string methodSubtype, string contentType,
            Dictionary<string, object> parameters, Dictionary<string, string> parametersTypes);
    }
}
