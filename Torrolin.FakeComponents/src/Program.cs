/*
 * Runs six fake components in one process, each behind its own WebServiceHost at the fixed base
 * address plus its class name and a slash, so LmsService is served under LmsService/. Start first
 * subscribes a console writer to notifications, then initializes three of the services, then opens
 * all six hosts. Main prints each base address and sleeps forever so the hosts keep serving.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Threading;
using Torrolin.FakeComponents.Services;

namespace Torrolin.FakeComponents
{
    /// <summary>
    /// Serves the fake components, each at BaseAddress plus its class name, and writes their
    /// notifications to the console.
    /// </summary>
    public class Program
    {
        public const string BaseAddress = "http://localhost:8733/Design_Time_Addresses/Torrolin.FakeComponents/";

        public static void Main()
        {
            foreach (WebServiceHost host in Start())
                Console.WriteLine("Serving {0}", host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static IList<WebServiceHost> Start()
        {
            // The subscriber is added before any host opens, so notifications from the first
            // requests can already reach the console.
            NotificationService.AddSubscriber(new ConsoleSubscriber());
            // Only these three services are initialized; the other three hosts open without it.
            new LmsService().InitializeServices();
            new LpmService().InitializeServices();
            new TorrolinEngineService().InitializeServices();
            return new List<WebServiceHost>
                       {
                           Serve(typeof(LmsService), typeof(ILmsService)),
                           Serve(typeof(LpmService), typeof(ILpmService)),
                           Serve(typeof(TorrolinEngineService), typeof(ITorrolinEngineService)),
                           Serve(typeof(LsoRepositoryService), typeof(ILsoRepositoryService)),
                           Serve(typeof(QueryBuilderService), typeof(IQueryBuilderService)),
                           Serve(typeof(RecommendationRewriteService), typeof(IRecommendationRewriteService))
                       };
        }

        private static WebServiceHost Serve(Type service, Type contract)
        {
            var host = new WebServiceHost(service, new Uri(BaseAddress + service.Name + "/"));
            // The empty relative address puts the endpoint at the host's base address itself.
            host.AddServiceEndpoint(contract, new WebHttpBinding { ContentTypeMapper = new XmlContentTypeMapper() }, "");
            host.Open();
            return host;
        }

        /// <summary>
        /// Writes each notification as one console line of its own, which the tests match as whole
        /// lines.
        /// </summary>
        private class ConsoleSubscriber : INotificatorSubscriber
        {
            public void Notify(string notification)
            {
                Console.WriteLine(notification);
            }
        }
    }
}
