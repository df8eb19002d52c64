/*
 * Runs as a WCF service that sends fixed or request-derived XML messages through a
 * CommunicationManagerGateway and answers inbound stream requests with a short XML reply. Each
 * operation reports its progress as timestamped INI and END strings through OnNotification.
 * OnNotification stores each string in MessageRepository, raises this instance's Notification
 * event and then publishes the string through the static NotificationService. The inbound handlers
 * PushLearnerUpdate, LearnerUpdate and Use read attributes from the request, build a reply message
 * with escaped values and send it. The other handlers only acknowledge the request, and every
 * handler's reply is built by GetResponseXmlFromString.
 */
namespace Torrolin.FakeComponents
{
    using System;
    using System.Security;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Linq;
    using Services;
    using System.Xml;
    using System.IO;
    using System.Text;

    /// <summary>
    /// PerCall makes WCF create a new LpmService for every call, so each call gets its own gateway
    /// from the constructor. Handlers attached to Notification on one instance never see calls
    /// served by another; only NotificationService subscribers reach across calls.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LpmService : ILpmService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void LpmNotification(string notification);

        /// <summary>
        /// Raised from OnNotification with every progress string this instance produces.
        /// </summary>
        public event LpmNotification Notification;

        private CommunicationManagerGateway fCommunicationManagerGateway;

        /// <summary>
        /// Every send in this class goes through this property, so a gateway assigned here replaces
        /// the one the constructor creates.
        /// </summary>
        public CommunicationManagerGateway CommunicationManagerGateway
        {
            get { return this.fCommunicationManagerGateway; }
            set { this.fCommunicationManagerGateway = value; }
        }

        public LpmService()
        {
            this.CommunicationManagerGateway = new CommunicationManagerGateway();
        }

        /// <summary>
        /// The order is store, then local event, then global publish. The handler is copied to a
        /// local first so that it cannot become null between the check and the call. If a handler
        /// throws, NotificationService.PublishNotification is not reached and the exception goes to
        /// the caller.
        /// </summary>
        protected virtual void OnNotification(string notification)
        {
            MessageRepository.SaveMessage(notification, "LPM");
            LpmNotification handler = this.Notification;
            if (handler != null) handler(notification);
            NotificationService.PublishNotification(notification);
        }

        /// <summary>
        /// Sends one Learners message and ignores the gateway's reply.
        /// </summary>
        public void SendPushWithLearnerPolling()
        {
            Console.WriteLine("{0} INI LpmService.SendPushWithLearnerPolling", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.SendPushWithLearnerPolling", DateTime.Now));

            string message = @"<intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                 xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">    
                                    <intuilpm:Learners mId=""{0}""/>
                                </intuilpm:TORROLIN>";
            // The template has no other braces, so {0} is its only placeholder; it gets a fresh
            // Guid, giving each call a new mId.
            message = string.Format(message, Guid.NewGuid());
            string result = this.CommunicationManagerGateway.SendMessage(message);

            Console.WriteLine("{0} END LpmService.SendPushWithLearnerPolling", DateTime.Now);
            this.OnNotification(String.Format("{0} END LpmService.SendPushWithLearnerPolling", DateTime.Now));
        }

        /// <summary>
        /// Sends the fixed Lore message and then the fixed Tug message as two separate gateway
        /// calls, in that order, ignoring both replies.
        /// </summary>
        public void SendTugLoreRequest()
        {
            Console.WriteLine("{0} INI LpmService.SendTugLoreRequest", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.SendTugLoreRequest", DateTime.Now));

            string lore = @"<intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                 xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">    
                                    <intuilpm:Lore uId=""usr0001"" mId=""12345678-1234-abcd-ef12-123456789012"">
                                        <intuilpm:LorePrio loId=""LO4711"" value=""42""/>
                                        <intuilpm:LorePrio loId=""LO4712"" value=""50""/>
                                    </intuilpm:Lore>
                                </intuilpm:TORROLIN>";
            this.CommunicationManagerGateway.SendMessage(lore);

            string tug = @"<intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                             xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
                                <intuilpm:Tug uId=""usr0001"" mId=""12345678-1234-abcd-ef12-123456789012"">
                                    <intuilpm:MType>1</intuilpm:MType>
                                    <intuilpm:MData>Good Morning, dear Learner!</intuilpm:MData>
                                </intuilpm:Tug>
                            </intuilpm:TORROLIN>";
            this.CommunicationManagerGateway.SendMessage(tug);

            Console.WriteLine("{0} END LpmService.SendTugLoreRequest", DateTime.Now);
            this.OnNotification(String.Format("{0} END LpmService.SendTugLoreRequest", DateTime.Now));
        }

        /// <summary>
        /// Sends a fixed LmsProfile message and writes the gateway's reply to the console.
        /// </summary>
        public void SendLmsProfileRequest()
        {
            Console.WriteLine("{0} END LpmService.SendLmsProfileRequest", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.SendLmsProfileRequest", DateTime.Now));

            string message = @"<intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                             xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
                                <intuilpm:LmsProfile mId=""12345678-1234-abcd-ef12-123456789012""/>
                            </intuilpm:TORROLIN>";

            string result = CommunicationManagerGateway.SendMessage(message);

            Console.WriteLine("{0} LpmService.SendLmsProfileRequest: Result: {1}", DateTime.Now, result);
            this.OnNotification(String.Format("{0} END LpmService.SendLmsProfileRequest", DateTime.Now));
        }
        /// <summary>
        /// Sends a fixed LoMapping message carrying one Data item; the gateway's reply and the end
        /// of the call are written to the console only.
        /// </summary>
        public void SendLoMappingRequest()
        {
            Console.WriteLine("{0} INI LpmService.SendLoMappingRequest", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.SendLoMappingRequest", DateTime.Now));

            string message = @"<intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                             xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
                                <intuilpm:LoMapping mId=""12345678-1234-abcd-ef12-123456789012"">
                                    <intuilpm:Data name=""loId"" value=""LO4712""/>
                                </intuilpm:LoMapping>
                            </intuilpm:TORROLIN>";

            string result = CommunicationManagerGateway.SendMessage(message);

            Console.WriteLine("{0} LpmService.SendLoMappingRequest: Result: {1}", DateTime.Now, result);
            Console.WriteLine("{0} END LpmService.SendLoMappingRequest", DateTime.Now);

        }

        /// <summary>
        /// Does not read the request body; the reply is always the wrapped "OK" text.
        /// </summary>
        public Stream LmsProfile(Stream request)
        {
            Console.WriteLine("{0} INI LpmService.LmsProfile", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.LmsProfile", DateTime.Now));
            Console.WriteLine("{0} END LpmService.LmsProfile", DateTime.Now);
            this.OnNotification(String.Format("{0} END LpmService.LmsProfile", DateTime.Now));
            return this.GetResponseXmlFromString("OK");
        }
        /// <summary>
        /// Like LmsProfile, this ignores the request and always acknowledges with "OK".
        /// </summary>
        public Stream LoMapping(Stream request)
        {
            Console.WriteLine("{0} INI LpmService.LoMapping", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.LoMapping", DateTime.Now));
            Console.WriteLine("{0} END LpmService.LoMapping", DateTime.Now);
            this.OnNotification(String.Format("{0} END LpmService.LoMapping", DateTime.Now));
            return this.GetResponseXmlFromString("OK");
        }

        /// <summary>
        /// Turns the first Learner element of the request into one UseEnv message. With Learner
        /// mId="m1" uId="u1", the format arguments (m1, u1, Guid) are placed as {1}, {2}, {0},
        /// giving UseEnv uId="u1" mId=&lt;new Guid&gt; rId="m1". A Learner without mId or uId makes
        /// the indexer return null, so .Value throws and the catch replies "Error: ...".
        /// </summary>
        public Stream PushLearnerUpdate(Stream request)
        {
            Log.Info("LpmService.LearnerUpdate");
            Console.WriteLine("{0} INI LpmService.PushLearnerUpdate", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.PushLearnerUpdate", DateTime.Now));
            try
            {
                XmlDocument xmlDocument = XmlMessageProcessor.Load(request);
                XmlNamespaceManager namespaceManager = this.CreateXmlNamespaceManager(xmlDocument);
                // The union matches a root and Learner in the intuilms namespace or with no
                // namespace at all. An unprefixed XPath name only matches elements without a
                // namespace. SelectSingleNode returns the first match in document order.
                var learner = xmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learner | /TORROLIN/Learner", namespaceManager);
                // Attributes is null only for nodes that are not elements, so this check is what
                // keeps the indexer below from failing on them.
                if (learner != null && learner.Attributes != null)
                {
                    string learnerMId = learner.Attributes["mId"].Value;
                    string learnerUId = learner.Attributes["uId"].Value;

                    // SecurityElement.Escape turns &, <, >, " and ' into entities, so request
                    // values cannot close the quoted attribute. The Guid needs no escaping.
                    string message =
                        String.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                    xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                    xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
 
	                                <intuilpm:UseEnv uId=""{1}"" mId=""{2}"" rId=""{0}"">
		                                <intuilpm:Data name=""lName""/>
	                                </intuilpm:UseEnv>
                                </intuilpm:TORROLIN>", SecurityElement.Escape(learnerMId), SecurityElement.Escape(learnerUId), Guid.NewGuid());

                    this.CommunicationManagerGateway.SendMessage(message);

                    Console.WriteLine("{0} END LpmService.PushLearnerUpdate", DateTime.Now);
                    this.OnNotification(String.Format("{0} END LpmService.LearnerUpdate", DateTime.Now));
                    return this.GetResponseXmlFromString("OK");

                }
                // Reached when no Learner element matched. This is returned as an ordinary reply
                // text, not as an exception.
                Console.WriteLine("{0} END LpmService.PushLearnerUpdate Invalid Xml", DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.PushLearnerUpdate: ERROR : Invalid Xml", DateTime.Now));
                return this.GetResponseXmlFromString("Invalid xml definition");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.PushLearnerUpdate: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.PushLearnerUpdate ERROR : {1}", DateTime.Now, exc.Message));
                // The exception message is escaped again when GetResponseXmlFromString wraps it.
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// Accepts either one Learner or a Learners list. A single Learner produces the same UseEnv
        /// as PushLearnerUpdate: uId from the learner, a new Guid as mId and the learner's mId as
        /// rId. A list produces one UseEnv per listed learner.
        /// </summary>
        public Stream LearnerUpdate(Stream request)
        {
            Log.Info("LpmService.LearnerUpdate");
            Console.WriteLine("{0} INI LpmService.LearnerUpdate", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.LearnerUpdate", DateTime.Now));
            try
            {
                XmlDocument xmlDocument = XmlMessageProcessor.Load(request);
                XmlNamespaceManager namespaceManager = this.CreateXmlNamespaceManager(xmlDocument);
                var learner = xmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learner | /TORROLIN/Learner", namespaceManager);
                if (learner != null && learner.Attributes != null)
                {
                    string learnerMId = learner.Attributes["mId"].Value;
                    string learnerUId = learner.Attributes["uId"].Value;

                    string message =
                        String.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                    xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                    xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
 
	                                <intuilpm:UseEnv uId=""{0}"" mId=""{1}"" rId=""{2}"">
		                                <intuilpm:Data name=""lName""/>
	                                </intuilpm:UseEnv>
                                </intuilpm:TORROLIN>", SecurityElement.Escape(learnerUId), Guid.NewGuid(), SecurityElement.Escape(learnerMId));

                    this.CommunicationManagerGateway.SendMessage(message);

                    Console.WriteLine("{0} END LpmService.LearnerUpdate", DateTime.Now);
                    this.OnNotification(String.Format("{0} END LpmService.LearnerUpdate", DateTime.Now));
                    return this.GetResponseXmlFromString("OK");

                }
                // Only the intuilms-prefixed form is looked up here. A namespace-free Learners
                // document therefore falls through to the "Invalid xml definition" reply.
                var learners = xmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learners", namespaceManager);
                if (learners != null && learners.Attributes != null)
                {
                    string mId = learners.Attributes["mId"].Value;
                    // The path is absolute, so it ignores the learners context node and selects
                    // Learner children of any matching Learners element in the document.
                    XmlNodeList learnerList = learners.SelectNodes("/intuilms:TORROLIN/intuilms:Learners/intuilms:Learner | /TORROLIN/Learners/Learner", namespaceManager);
                    if (learnerList != null)
                    {
                        // The LINQ chain is lazy: each message is built only when the loop reaches
                        // it, and it is sent before the next is built. For Learners mId="L1" with
                        // learners uId="a" and uId="b", two UseEnv messages go out: uId="a"
                        // rId="L1" and uId="b" rId="L1", each with its own new mId. A Learner
                        // without uId throws partway through, after earlier messages were already
                        // sent. An empty list sends nothing and still replies "OK".
                        foreach (string message in learnerList.Cast<XmlNode>().Where(learnerNode => learnerNode.Attributes != null).Select(learnerNode => learnerNode.Attributes["uId"].Value).Select(uId => string.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                    xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                    xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
 
	                                <intuilpm:UseEnv uId=""{1}"" mId=""{0}"" rId=""{2}"">
		                                <intuilpm:Data name=""lName""/>
	                                </intuilpm:UseEnv>
                                </intuilpm:TORROLIN>", Guid.NewGuid(), SecurityElement.Escape(uId), SecurityElement.Escape(mId))))
                        {
                            this.CommunicationManagerGateway.SendMessage(message);
                            Console.WriteLine("{0} END LpmService.LearnerUpdate for polling user", DateTime.Now);
                        }
                    }

                    Console.WriteLine("{0} END LpmService.LearnerUpdate All users", DateTime.Now);
                    this.OnNotification(String.Format("{0} END LpmService.LearnerUpdate All Users", DateTime.Now));
                    return this.GetResponseXmlFromString("OK");
                }

                Console.WriteLine("{0} END LpmService.LearnerUpdate Invalid Xml" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.LearnerUpdate: Invalid Xml", DateTime.Now));
                return this.GetResponseXmlFromString("Invalid xml definition");
            }
            catch (Exception exc)
            {
                // In this handler the error goes to the console and into the reply only.
                Console.WriteLine("{0} END LpmService.LearnerUpdate: {1}", DateTime.Now, exc.Message);
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// Copies the mId, uId and rId of the first UseEnv element unchanged, but escaped, into an
        /// Lso message with fixed CDATA file content. Any of the three attributes missing ends in
        /// the catch with an "Error: ..." reply.
        /// </summary>
        public Stream Use(Stream request)
        {
            Log.Info("LpmService.Use");
            Console.WriteLine("{0} INI LpmService.Use", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.Use", DateTime.Now));
            try
            {
                XmlDocument xmlDocument = XmlMessageProcessor.Load(request);
                XmlNamespaceManager namespaceManager = this.CreateXmlNamespaceManager(xmlDocument);
                var useEnv = xmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:UseEnv | /TORROLIN/UseEnv", namespaceManager);
                if (useEnv != null && useEnv.Attributes != null)
                {
                    string learnerMId = useEnv.Attributes["mId"].Value;
                    string learnerUId = useEnv.Attributes["uId"].Value;
                    string learnerRId = useEnv.Attributes["rId"].Value;

                    string message =
                        String.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>
                                            <intuilpm:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLPM.xsd http://www.torrolin.de/public/intui_DMLPM.xsd""
                                             xmlns:intuilpm=""http://www.torrolin.eu/public/intui_DMLPM.xsd"">
 
                                             <intuilpm:Lso mId=""{0}"" uId=""{1}"" rId=""{2}"">
                                                    <intuilpm:LsoFile><![CDATA[ file content goes here ]]></intuilpm:LsoFile>
                                                </intuilpm:Lso>
                                             </intuilpm:TORROLIN>", SecurityElement.Escape(learnerMId), SecurityElement.Escape(learnerUId), SecurityElement.Escape(learnerRId));
                    this.CommunicationManagerGateway.SendMessage(message);

                    Console.WriteLine("{0} END LpmService.Use", DateTime.Now);
                    this.OnNotification(String.Format("{0} END LpmService.Use", DateTime.Now));
                    return this.GetResponseXmlFromString("OK");

                }
                Console.WriteLine("{0} END LpmService.Use: Invalid Xml" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.Use Invalid Xml", DateTime.Now));
                return this.GetResponseXmlFromString("Invalid xml definition");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.Use: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.Use ERROR : {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// Ignores the request. The INI notification sits outside the try, so a failure there
        /// reaches WCF. A failure in the END notification inside the try becomes an "Error: ..."
        /// reply instead.
        /// </summary>
        public Stream Recommendation(Stream request)
        {
            Log.Info("LpmService.Recommendation");
            Console.WriteLine("{0} INI LpmService.Recommendation" , DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.Recommendation", DateTime.Now));
            try
            {
                Console.WriteLine("{0} END LpmService.Recommendation" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.Recommendation", DateTime.Now));
                return this.GetResponseXmlFromString("OK");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.Recommendation: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.Recommendation: ERROR: {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }
        
        /// <summary>
        /// Same acknowledge-only shape as Recommendation: the request is not read.
        /// </summary>
        public Stream Lore(Stream request)
        {
            Log.Info("LpmService.Lore");
            Console.WriteLine("{0} INI LpmService.Lore" , DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.Lore", DateTime.Now));
            try
            {
                Console.WriteLine("{0} END LpmService.Lore" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.Lore", DateTime.Now));
                return this.GetResponseXmlFromString("OK");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.Lore: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.Lore: ERROR : {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// Same acknowledge-only shape; no credentials are read from the request.
        /// </summary>
        public Stream Authentication(Stream request)
        {
            Log.Info("LpmService.Authentication");
            Console.WriteLine("{0} INI LpmService.Authentication" , DateTime.Now);
            OnNotification(String.Format("{0} INI LpmService.Authentication", DateTime.Now));
            try
            {
                Console.WriteLine("{0} END LpmService.Authentication" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.Authentication", DateTime.Now));
                return this.GetResponseXmlFromString("OK");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.Authentication: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.Authentication: ERROR: {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// Same acknowledge-only shape as Recommendation, answering "OK" without reading the
        /// request.
        /// </summary>
        public Stream Tug(Stream request)
        {
            Log.Info("LpmService.Tug");
            Console.WriteLine("{0} INI LpmService.Tug" , DateTime.Now);
            this.OnNotification(String.Format("{0} INI LpmService.Tug", DateTime.Now));
            try
            {
                Console.WriteLine("{0} END LpmService.Tug" , DateTime.Now);
                this.OnNotification(String.Format("{0} END LpmService.Tug", DateTime.Now));
                return this.GetResponseXmlFromString("OK");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LpmService.Tug: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LpmService.Tug: ERROR {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }
        
        /// <summary>
        /// Text that parses as XML is returned as is; anything else, such as "OK", is wrapped in
        /// TORROLIN/ResponseText. For example, "OK" becomes
        /// &lt;TORROLIN&gt;&lt;ResponseText&gt;OK&lt;/ResponseText&gt;&lt;/TORROLIN&gt;. The text is
        /// inserted escaped.
        /// </summary>
        private Stream GetResponseXmlFromString(string response)
        {
            try
            {
                // The parsed document is thrown away; the load only serves as a test. Any
                // exception, not just a parse error, sends the text to the wrapping branch.
                new XmlDocument().LoadXml(response);
                return this.GetStreamFromString(response);
            }
            catch (Exception)
            {
                return this.GetStreamFromString(String.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><TORROLIN><ResponseText>{0}</ResponseText></TORROLIN>", SecurityElement.Escape(response)));
            }
        }

        private Stream GetStreamFromString(string value)
        {
            // The new MemoryStream starts at position 0, so WCF can read it from the start without
            // a rewind. GetBytes writes no byte-order mark.
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Only the intuilms prefix is registered. XPath here can therefore address elements in
        /// that namespace or elements with no namespace. Matching is by namespace URI, so a request
        /// using any other prefix for the same URI still matches.
        /// </summary>
        private XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("intuilms", "http://www.torrolin.eu/public/intui_DMLMS.xsd");
            return namespaceManager;
        }

        /// <summary>
        /// The only member of this class that calls MessageRepository.Initialize.
        /// </summary>
        public void InitializeServices()
        {
            MessageRepository.Initialize();
        }
    }

}
