/*
 * Handles LsoResponse notifications and answers each one by sending a ReasoningResults message
 * onward through CommunicationManagerGateway. LsoNotification parses the request and finds the
 * LsoResponse element under a TORROLIN root, with or without the intuilsr namespace. It copies the
 * element's rId and uId into a new message with a fresh message id and hands that message to the
 * gateway, which sends it on a background thread. Start, end and error events go through
 * OnNotification, and the reply is a small XML document built by GetResponseXmlFromString.
 */
using System;
using System.IO;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Torrolin.FakeComponents.Services;
using log4net;

namespace Torrolin.FakeComponents
{
    public class QueryBuilderService : IQueryBuilderService
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The INI notification is sent before the try, so a failure while recording it propagates
        /// to the caller instead of becoming an error reply.
        /// </summary>
        public Stream LsoNotification(Stream request)
        {
            Log.Info("QueryBuilderService.LsoNotification");
            Console.WriteLine("{0} INI QueryBuilderService.LsoNotification",DateTime.Now);
            OnNotification(String.Format("{0} INI QueryBuilderService.LsoNotification", DateTime.Now));

            try
            {
                var requestXml = XmlMessageProcessor.Load(request);
                var xmlNamespaceManager = CreateXmlNamespaceManager(requestXml);
                // The union matches either the namespaced or the plain form. If neither is
                // present, nothing is sent but the reply is still OK.
                var requestNode = requestXml.SelectSingleNode("/intuilsr:TORROLIN/intuilsr:LsoResponse | /TORROLIN/LsoResponse", xmlNamespaceManager);
                if(requestNode!=null && requestNode.Attributes!=null)
                {
                    // A missing rId or uId attribute makes the indexer return null, and the
                    // resulting exception is turned into an "Error: ..." reply by the catch below.
                    var rId = requestNode.Attributes["rId"].Value;
                    var uId = requestNode.Attributes["uId"].Value;
                    var dmqbXml = String.Format(@"<intuiqb:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMQB.xsd http://www.torrolin.de/public/intui_DMQB.xsd""
                                 xmlns:intuiqb=""http://www.torrolin.eu/public/intui_DMQB.xsd"">    
                                    <intuiqb:ReasoningResults mId=""{0}"" uId=""{1}"" rId=""{2}"">
                                         <intuiqb:Results><![CDATA[ arbitrary data goes here ]]></intuiqb:Results>
                                    </intuiqb:ReasoningResults>
                                </intuiqb:TORROLIN>",Guid.NewGuid(),SecurityElement.Escape(uId),SecurityElement.Escape(rId));
                    var cmGw = new CommunicationManagerGateway();
                    // SendMessage returns before delivery, so send failures do not change this
                    // method's reply.
                    cmGw.SendMessage(dmqbXml);
                }

                Console.WriteLine("{0} END QueryBuilderService.LsoNotification",DateTime.Now);
                OnNotification(String.Format("{0} END QueryBuilderService.LsoNotification", DateTime.Now));
                return GetResponseXmlFromString("OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} END QueryBuilderService.LsoNotification: {1}",DateTime.Now,ex.Message);
                OnNotification(String.Format("{0} END QueryBuilderService.LsoNotification: ERROR {1}", DateTime.Now,ex.Message));
                return GetResponseXmlFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        protected virtual void OnNotification(string notification)
        {
            MessageRepository.SaveMessage(notification, "QueryBuilderService");
            NotificationService.PublishNotification(notification);
        }
        /// <summary>
        /// Returns valid XML as is and wraps anything else escaped inside a ResponseText element,
        /// so "OK" becomes
        /// &lt;TORROLIN&gt;&lt;ResponseText&gt;OK&lt;/ResponseText&gt;&lt;/TORROLIN&gt;.
        /// </summary>
        private Stream GetResponseXmlFromString(string response)
        {
            try
            {
                // LoadXml is used only as a well-formedness check, and the parsed document is
                // discarded.
                new XmlDocument().LoadXml(response);
                return GetStreamFromString(response);
            }
            catch (Exception)
            {
                return GetStreamFromString(string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><TORROLIN><ResponseText>{0}</ResponseText></TORROLIN>", SecurityElement.Escape(response)));
            }
        }
        private Stream GetStreamFromString(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }
        private XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            // XPath 1.0 has no default namespace, so the namespaced branch of the query needs this
            // prefix binding to match anything.
            var xmlnsManager = new XmlNamespaceManager(xmlDocument.NameTable);
            xmlnsManager.AddNamespace("intuilsr", "http://www.torrolin.eu/public/intui_DMLsoRepo.xsd");
            return xmlnsManager;
        }
    }
}
