/*
 * Receives ReasoningResults messages in the intui_DMQB namespace, the shape QueryBuilderService
 * sends, and answers each one by sending a Lore message and a Tug message through
 * CommunicationManagerGateway. ReasoningResults finds the element under a TORROLIN root, copies
 * its rId and uId into both outgoing messages, and gives each message a fresh message id. Lore and
 * Tug are receiving endpoints that only record start and end events and reply OK. Each endpoint
 * records its progress through OnNotification and builds its reply with GetResponseXmlFromString,
 * which passes XML through and wraps plain text.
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
    public class RecommendationRewriteService : IRecommendationRewriteService
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The INI notification happens before the try, so if recording it fails, the exception
        /// reaches the caller rather than becoming an error reply.
        /// </summary>
        public Stream ReasoningResults(Stream request)
        {
            Log.Info("RecommendationRewriteService.ReasoningResults");
            Console.WriteLine("{0} INI RecommendationRewriteService.ReasoningResults",DateTime.Now);
            OnNotification(String.Format("{0} INI RecommendationRewriteService.ReasoningResults", DateTime.Now));

            try
            {
                var requestXml = XmlMessageProcessor.Load(request);
                var xmlNamespaceManager = CreateXmlNamespaceManager(requestXml);
                // The union accepts the element either with the intuiqb prefix bound in
                // CreateXmlNamespaceManager or with no namespace. If neither matches, no messages
                // are sent and the reply is still OK.
                var requestNode = requestXml.SelectSingleNode("/intuiqb:TORROLIN/intuiqb:ReasoningResults | /TORROLIN/ReasoningResults", xmlNamespaceManager);
                if(requestNode!=null && requestNode.Attributes!=null)
                {
                    // A missing rId or uId gives a null attribute, so reading Value throws. The
                    // catch then returns an "Error: ..." reply before either message is sent.
                    var rId = requestNode.Attributes["rId"].Value;
                    var uId = requestNode.Attributes["uId"].Value;
                    // Format slots: {0} is rId, {1} is uId, {2} is a fresh Guid used as mId, so
                    // each outgoing message gets a new message id. rId and uId are inserted
                    // escaped.
                    var lore = String.Format(@"<intuirr:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMRR.xsd http://www.torrolin.de/public/intui_DMRR.xsd""
                                 xmlns:intuirr=""http://www.torrolin.eu/public/intui_DMRR.xsd"">    
                                    <intuirr:Lore uId=""{1}"" mId=""{2}"" rId=""{0}"">
                                        <intuirr:LorePrio loId=""LO4711"" value=""42""/>
                                        <intuirr:LorePrio loId=""LO4712"" value=""50""/>
                                    </intuirr:Lore>
                                </intuirr:TORROLIN>",SecurityElement.Escape(rId),SecurityElement.Escape(uId),Guid.NewGuid());
                    // Each SendMessage call runs on its own thread, so the Lore and Tug requests
                    // may reach the endpoint in either order.
                    var cmGw = new CommunicationManagerGateway();
                    cmGw.SendMessage(lore);
                    // This line is printed once SendMessage has started the thread, not when the
                    // Lore has been delivered.
                    Console.WriteLine("{0} RecommendationRewriteService.Send Lore",DateTime.Now);

                    // The Tug uses the same slot order as the Lore, with a fixed MType of 1 and
                    // fixed MData text; only the ids come from the request.
                    var tug = String.Format(@"<intuirr:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMRR.xsd http://www.torrolin.de/public/intui_DMRR.xsd""
                             xmlns:intuirr=""http://www.torrolin.eu/public/intui_DMRR.xsd"">
                                <intuirr:Tug uId=""{1}"" mId=""{2}"" rId=""{0}"">
                                    <intuirr:MType>1</intuirr:MType>
                                    <intuirr:MData>Good Morning, dear Learner!</intuirr:MData>
                                </intuirr:Tug>
                            </intuirr:TORROLIN>",SecurityElement.Escape(rId),SecurityElement.Escape(uId),Guid.NewGuid());
                    cmGw = new CommunicationManagerGateway();
                    cmGw.SendMessage(tug);
                    Console.WriteLine("{0} RecommendationRewriteService.Send Tug",DateTime.Now);

                }
                Console.WriteLine("{0} END RecommendationRewriteService.ReasoningResults",DateTime.Now);
                OnNotification(String.Format("{0} END RecommendationRewriteService.ReasoningResults", DateTime.Now));

                // "OK" is not well-formed XML, so it comes back wrapped as
                // <TORROLIN><ResponseText>OK</ResponseText></TORROLIN>.
                return GetResponseXmlFromString("OK");
            }
            catch (Exception ex)
            {
                // An exception from the END notification above also lands here, so OnNotification
                // is called a second time, this time with the error.
                Console.WriteLine("{0} END RecommendationRewriteService.ReasoningResults: {1}",DateTime.Now,ex.Message);
                OnNotification(String.Format("{0} END RecommendationRewriteService.ReasoningResults: ERROR {1}", DateTime.Now,ex.Message));
                return GetResponseXmlFromString(string.Format("Error: {0}", ex.Message));
            }
        }
        /// <summary>
        /// Accepts an incoming Lore without reading the request stream. It only records start and
        /// end, then replies OK.
        /// </summary>
        public Stream Lore(Stream request)
        {
            Log.Info("RecommendationRewriteService.Lore");
            Console.WriteLine("{0} INI RecommendationRewriteService.Lore",DateTime.Now);
            OnNotification(String.Format("{0} INI RecommendationRewriteService.Lore", DateTime.Now));

            // The try covers only the END console line and notification, so an error reply here
            // means one of those two steps failed.
            try
            {
                Console.WriteLine("{0} END RecommendationRewriteService.Lore",DateTime.Now);
                OnNotification(String.Format("{0} END RecommendationRewriteService.Lore", DateTime.Now));
                return GetResponseXmlFromString("OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} END RecommendationRewriteService.Lore: {1}",DateTime.Now,ex.Message);
                OnNotification(String.Format("{0} END RecommendationRewriteService.Lore: ERROR : {1}", DateTime.Now,ex.Message));
                return GetResponseXmlFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Like Lore, this ignores the request body and only records start and end before replying
        /// OK.
        /// </summary>
        public Stream Tug(Stream request)
        {
            Log.Info("RecommendationRewriteService.Tug");
            Console.WriteLine("{0} INI RecommendationRewriteService.Tug", DateTime.Now);
            OnNotification(String.Format("{0} INI RecommendationRewriteService.Tug", DateTime.Now));

            try
            {
                Console.WriteLine("{0} END RecommendationRewriteService.Tug",DateTime.Now);
                OnNotification(String.Format("{0} END RecommendationRewriteService.Tug", DateTime.Now));
                return GetResponseXmlFromString("OK");
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0} END RecommendationRewriteService.Tug: {1}",DateTime.Now,ex.Message);
                OnNotification(String.Format("{0} END RecommendationRewriteService.Tug: ERROR {1}", DateTime.Now,ex.Message));
                return GetResponseXmlFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Records the text in MessageRepository under this service's name, then publishes it
        /// through NotificationService.
        /// </summary>
        protected virtual void OnNotification(string notification)
        {
            MessageRepository.SaveMessage(notification, "RecommendationRewriteService");
            NotificationService.PublishNotification(notification);
        }
        /// <summary>
        /// Returns the text unchanged if it parses as XML, and otherwise wraps it in a ResponseText
        /// element. For example, "Error: x" becomes &lt;TORROLIN&gt;&lt;ResponseText&gt;Error:
        /// x&lt;/ResponseText&gt;&lt;/TORROLIN&gt;. Wrapped text is escaped.
        /// </summary>
        private Stream GetResponseXmlFromString(string response)
        {
            try
            {
                // The parsed document is thrown away, since LoadXml serves only to decide whether
                // the text is well-formed.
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
            var xmlnsManager = new XmlNamespaceManager(xmlDocument.NameTable);
            // XPath 1.0 has no default namespace, so a namespaced ReasoningResults element can
            // only be matched through this prefix.
            xmlnsManager.AddNamespace("intuiqb", "http://www.torrolin.eu/public/intui_DMQB.xsd");
            return xmlnsManager;
        }
    }
}
