/*
 * Hosts the communication manager: Start initializes the service once on a throwaway instance,
 * then opens a WebServiceHost at the URI from the CommunicationLayerEndPoint app setting. Main
 * prints the first base address and keeps the process alive.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using Torrolin.BasicCommunicationManager.Services;

namespace Torrolin.BasicCommunicationManager
{
    /// <summary>
    /// Serves CommunicationManagerService at the CommunicationLayerEndPoint app setting.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            WebServiceHost host = Start();
            Console.WriteLine("Serving {0}", host.BaseAddresses[0]);
            // The host is never closed, so sleeping forever keeps it serving until the process
            // ends.
            Thread.Sleep(Timeout.Infinite);
        }

        public static WebServiceHost Start()
        {
            new CommunicationManagerService().InitializeServices();
            // A missing app setting yields null, and the Uri constructor then throws.
            var host = new WebServiceHost(typeof(CommunicationManagerService), new Uri(ConfigurationManager.AppSettings["CommunicationLayerEndPoint"]));
            host.AddServiceEndpoint(typeof(ICommunicationManagerService), new WebHttpBinding { ContentTypeMapper = new XmlContentTypeMapper() }, "");
            host.Open();
            return host;
        }
    }
}
