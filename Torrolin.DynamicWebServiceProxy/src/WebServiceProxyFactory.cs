/*
 * Builds a new proxy instance for the given connection type, so calls share no state.
 */
namespace Torrolin.DynamicWebServiceProxy
{
    using Torrolin.DynamicWebServiceProxy.Core;
    using Torrolin.DynamicWebServiceProxy.Core.Entities;

    public class WebServiceProxyFactory
    {
        public static IDynamicWebServiceProxy GetWebServiceProxy(TorrolinComponentConnectionType connectionType)
        {
            switch (connectionType)
            {
                case TorrolinComponentConnectionType.Wcf:
                // LMS connections get the same WCF proxy as Wcf ones.
                case TorrolinComponentConnectionType.LMS:
                    return new DynamicWcfProxy.DynamicWcfProxy();
                // Soap and Rest each map to their own proxy class, and every call constructs a new
                // object.
                case TorrolinComponentConnectionType.Soap:
                    return new DynamicSoapProxy.DynamicSoapProxy();
                case TorrolinComponentConnectionType.Rest:
                    return new DynamicRestProxy.DynamicRestProxy();
                default:
                    // A value outside the enum yields null, so callers must check the result before use.
                    return null;
            }
        }
    }
}
