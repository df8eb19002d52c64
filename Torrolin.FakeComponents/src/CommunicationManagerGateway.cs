/*
 * Posts XML messages to a communication endpoint read from application settings, without making
 * the caller wait for the reply. SendMessage hands each message to a new thread that calls
 * ExecuteRestRequest. ExecuteRestRequest POSTs the body under the "Message" resource and turns
 * RestSharp errors into exceptions. Those exceptions are only logged, so callers learn nothing
 * about delivery from the return value.
 */
using System;
using System.Configuration;
using System.IO;
using System.Text;
using System.Threading;
using Torrolin.FakeComponents.Entities;
using log4net;
using RestSharp;

namespace Torrolin.FakeComponents
{
    public class CommunicationManagerGateway
    {
        public bool SynchronousMethods { get; set; }
        public CommunicationManagerGateway()
        {
            SynchronousMethods = true;
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private static Stream GetStreamFromString(string message)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(message));
        }

        /// <summary>
        /// Returns "Message Sent" as soon as the thread starts, before the POST has run, and the
        /// response content is discarded. Only a failure to create or start the thread reaches the
        /// outer catch, whose exception message is returned instead.
        /// </summary>
        public string SendMessage(string message)
        {
            try
            {
                var ts = new ThreadStart(() =>
                                     {
                                         try
                                         {
                                             ExecuteRestRequest("Message", message);
                                         }
                                         catch (Exception ex)
                                         {
                                             Log.ErrorFormat("Error SendMessage: {0}", ex.Message);
                                         }
                                     });
                var t = new Thread(ts);
                t.Start();
                return "Message Sent";
            }
            catch (Exception ex)
            {
                Log.Error("Error creating the thread for sending SendMessage to CM", ex);
                return ex.Message;
            }
        }

        private string ExecuteRestRequest(string method, string message)
        {
            var uri = ConfigurationManager.AppSettings["CommunicationLayerEndPoint"];
            var client = new RestClient(uri);
            var request = new RestRequest(method, Method.POST);
            request.AddParameter("application/xml", message, ParameterType.RequestBody);
            request.RequestFormat = DataFormat.Xml;
            var response = client.Execute(request);
            // ErrorException is checked first, so a failure that RestSharp records as an exception
            // is rethrown as that exception rather than reported through the ErrorMessage text.
            if(response.ErrorException != null)
                throw response.ErrorException;
            if (!String.IsNullOrEmpty(response.ErrorMessage))
                throw new Exception(response.ErrorMessage);
            return response.Content;
        }
    }
}
