using System;
using System.Text;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Security;
using RestSharp;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using Torrolin.FakeComponents.Services;
using Torrolin.FakeComponents.CommunicationManagerServiceReference;

namespace Torrolin.FakeComponents
{
    /// <summary>
    /// A new instance serves every call, so the Notification event only reaches handlers attached
    /// to that same instance, and instance fields are never shared between requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LmsService: ILmsService
    {
        /// <summary>
        /// The logger is named after the declaring type, so log4net configuration can filter this
        /// service by its full type name.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Handlers receive the exact text passed to OnNotification, such as "INI LmsService.Use"
        /// or "END LmsService.Use ERROR: ..." with the exception message appended.
        /// </summary>
        public delegate void LmsNotification(string notification);

        /// <summary>
        /// Raised synchronously inside OnNotification, after the message has been stored and before
        /// it is published, so a slow handler delays the request that raised it.
        /// </summary>
        public event LmsNotification Notification;

        /// <summary>
        /// Inserted unescaped into the lmsUri attribute of the init messages; the public setter
        /// lets a host replace the configured value after construction.
        /// </summary>
        public string LmsUri { get; set; }
        /// <summary>
        /// Every handler and both init sequences send through whatever gateway is assigned at the
        /// time of the call, so replacing it after construction redirects all outgoing messages.
        /// </summary>
        public CommunicationManagerGateway CommunicationManagerGateway { get; set; }

        /// <summary>
        /// A missing LMSURI app setting leaves LmsUri null, and the init sequences then write an
        /// empty lmsUri attribute.
        /// </summary>
        public LmsService()
        {
            // Created per instance, so under per-call instancing each request builds its own
            // gateway.
            CommunicationManagerGateway = new CommunicationManagerGateway();
            LmsUri = System.Configuration.ConfigurationManager.AppSettings["LMSURI"];
        }

        /// <summary>
        /// Every notification goes to the console, the message store, local subscribers and the
        /// notification service, in that order; an exception from a subscriber stops the publish
        /// step.
        /// </summary>
        protected virtual void OnNotification(string notification)
        {
            // DateTime.Now is local time and is formatted with the current culture, so console
            // lines differ between machines.
            Console.WriteLine("{0} {1}",DateTime.Now, notification);
            // The service name "LMS" tags every stored message from this class; before
            // MessageRepository.Initialize has run, this call stores nothing and returns.
            MessageRepository.SaveMessage(notification, "LMS");
            // The event is copied to a local first, so a handler detached between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = Notification;

            if (handler != null) handler(notification);
            // Publishing does not depend on local subscribers; it runs even when the event has
            // none.
            NotificationService.PublishNotification(notification);
        }

        /// <summary>
        /// Starts a pull sequence by sending a sample learner message with pushType false; a fresh
        /// Guid is used as mId so each run is a distinct message.
        /// </summary>
        public void InitPullSequence()
        {
            // There is no try block here, so an exception from SendMessage propagates to the
            // caller and the END notification is never sent.
            OnNotification("INI LmsService.InitPullSequence");
            // {0} is a new Guid in its default 36-character hyphenated form and {1} is LmsUri;
            // uId, loId and time are fixed sample values.
            var request =
                string.Format(
                    @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                    <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                     xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                     xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"" lmsUri=""{1}"">
                                     <intuilms:Learner mId=""{0}"" uId=""usr0001"" loId=""LO4711"" time=""1362575466"" pushType=""false""/>
                                     </intuilms:TORROLIN>", Guid.NewGuid(), LmsUri);
            // The message is only sent; nothing from the gateway is read back or checked.
            CommunicationManagerGateway.SendMessage(request);
            OnNotification("END LmsService.InitPullSequence" );
        }
        /// <summary>
        /// Same as the pull sequence except that pushType is true.
        /// </summary>
        public void InitPushSequence()
        {
            // Like the pull sequence, this is unguarded, so a send failure skips the END
            // notification and reaches the caller.
            OnNotification("INI LmsService.InitPushSequence");
            var request =
                string.Format(
                    @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                    <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                     xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                     xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"" lmsUri=""{1}"">
                                     <intuilms:Learner mId=""{0}"" uId=""usr0001"" loId=""LO4711"" time=""1362575466"" pushType=""true""/>
                                     </intuilms:TORROLIN>", Guid.NewGuid(), LmsUri);
            // The only difference from InitPullSequence is pushType="true" in the template above.
            CommunicationManagerGateway.SendMessage(request);
            OnNotification("END LmsService.InitPushSequence");
        }

        /// <summary>
        /// Answers an LmsProfile request with fixed sample profile data, echoing the request mId
        /// and forwarding the answer to the communication manager before returning it.
        /// </summary>
        public Stream LmsProfile(Stream request)
        {
            // InfoFormat is called without arguments, so the text is logged as a format string; it
            // contains no braces, so it prints unchanged.
            Log.InfoFormat("INI LmsService.LmsProfile");
            OnNotification("INI LmsService.LmsProfile");
            try
            {
                // Any failure here, such as a malformed body, goes to the catch block and becomes
                // an "Error:" reply.
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                // A new namespace manager is built for every request from the document's own
                // NameTable.
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                // The union matches the element both in the intuilpm namespace and without a
                // namespace, so clients may send either form.
                XmlNode lmsProfileNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:LmsProfile | /TORROLIN/LmsProfile", xmlnsManager);
                // Attributes is null only for non-element nodes, so for an element path this check
                // mainly guards the case where no node was found.
                if (lmsProfileNode != null && lmsProfileNode.Attributes != null)
                {
                    
                    // A missing mId attribute makes the indexer return null and throws here, which
                    // ends up in the catch below as an "Error:" reply.
                    string mId = lmsProfileNode.Attributes["mId"].Value;
                    

                    // mId is escaped because it is placed inside an attribute value, where a quote
                    // or angle bracket would break the XML.
                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                 xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                                 <intuilms:LmsProfile mId=""{0}"" >
                                    <intuilms:Data name=""lmsName"" value=""Example University""/>
                                    <intuilms:Data name=""lmsType"" value=""ilias""/>
                                    <intuilms:Data name=""loreLevel"" value=""1""/>
                                    <intuilms:Data name=""useLevel"" value=""1""/>
                                </intuilms:LmsProfile>
                                 </intuilms:TORROLIN>", SecurityElement.Escape(mId));
                    // Forwarding happens before the reply is returned, so a failing send turns the
                    // whole call into an error reply.
                    CommunicationManagerGateway.SendMessage(response);
                    // The END log and notification are written only after the send has succeeded.
                    Log.InfoFormat("END LmsService.LmsProfile");
                    OnNotification("END LmsService.LmsProfile");
                    // The reply parses as XML, so it is returned byte for byte as built above.
                    return GetResponseFromString(response);
                }
                // Reached when TORROLIN's child is not LmsProfile in the intuilpm namespace or
                // without a namespace, for example a request that uses the intuilms namespace of
                // the replies.
                Log.InfoFormat("END LmsService.LmsProfile Invalid Xml");
                OnNotification("END LmsService.LmsProfile Invalid Xml");
                // Plain text is not XML, so GetResponseFromString wraps this in a ResponseText
                // element.
                return GetResponseFromString("Invalid xml LmsService.LmsProfile request definition");
            }
            catch (System.Exception ex)
            {
                // Here, unlike the other handlers, both the log and the notification carry the
                // whole exception, including its stack trace, and not just its message.
                Log.InfoFormat("END LmsService.LmsProfile: {0}", ex);
                OnNotification(string.Format("END LmsService.LmsProfile: {0}", ex));
                // "Error: ..." is not XML, so GetResponseFromString escapes the message and wraps
                // it in a ResponseText element.
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Answers a LoMapping request with one fixed learning object description, echoing mId.
        /// </summary>
        public Stream LoMapping(Stream request)
        {
            // The flow is the same as LmsProfile: load, look up, build the fixed reply, send, then
            // return.
            Log.InfoFormat("INI LmsService.LoMapping");
            OnNotification("INI LmsService.LoMapping");
            try
            {
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                // Only the intuilpm and unqualified forms are accepted; an intuirr-qualified
                // LoMapping counts as invalid XML.
                XmlNode loMappingNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:LoMapping | /TORROLIN/LoMapping", xmlnsManager);
                if (loMappingNode != null && loMappingNode.Attributes != null)
                {

                    // A missing mId throws a NullReferenceException, which the catch turns into an
                    // "Error:" reply.
                    string mId = loMappingNode.Attributes["mId"].Value;


                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                 xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                                 <intuilms:LoMapping mId=""{0}"" >
                                    <intuilms:Data name=""loId"" value=""LO4712""/>
                                    <intuilms:Data name=""loName"" value=""Math Intro, Test 1""/>
                                    <intuilms:Data name=""hasParent"" value=""Course15""/>
                                    <intuilms:Data name=""loType"" value=""test""/>
                                    <intuilms:Data name=""learningTime"" value=""00:10:00""/>
                                </intuilms:LoMapping>
                                 </intuilms:TORROLIN>", SecurityElement.Escape(mId));
                    // The reply is forwarded before it is returned, so a failed send means the
                    // caller gets an error body instead of the mapping.
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.LoMapping");
                    OnNotification("END LmsService.LoMapping");
                    return GetResponseFromString(response);
                }
                Log.InfoFormat("END LmsService.LoMapping Invalid Xml");
                OnNotification("END LmsService.LoMapping Invalid Xml");
                return GetResponseFromString("Invalid xml LmsService.LoMapping request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.LoMapping: {0}", ex);
                // Only ex.Message reaches subscribers; the full exception goes to the log on the
                // line above.
                OnNotification(string.Format("END LmsService.LoMapping ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }        
        
        /// <summary>
        /// A single Learner element is only acknowledged with "OK" and nothing is forwarded; a
        /// Learners element gets a fixed list of two learners and is forwarded.
        /// </summary>
        public Stream LearnerUpdate(Stream request)
        {
            Log.InfoFormat("INI LmsService.LearnerUpdate");
            OnNotification("INI LmsService.LearnerUpdate");
            try
            {
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                
                // Single Learner Node
                XmlNode singleLearnerNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Learner | /TORROLIN/Learner", xmlnsManager);
                if (singleLearnerNode != null && singleLearnerNode.Attributes != null)
                {
                    Log.InfoFormat("END LmsService.LearnerUpdate");
                    OnNotification("END LmsService.LearnerUpdate");
                    // "OK" is not XML, so the body becomes
                    // <TORROLIN><ResponseText>OK</ResponseText></TORROLIN> with a UTF-8
                    // declaration.
                    return GetResponseFromString("OK");
                }

                // Multi Learners Node
                XmlNode multipleLearnersNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Learners | /TORROLIN/Learners", xmlnsManager);
                if (multipleLearnersNode != null && multipleLearnersNode.Attributes != null)
                {
                    // Of the attributes, only mId is read from the Learners element; its child
                    // elements are ignored and the fixed two-learner list is sent instead.
                    string mId = multipleLearnersNode.Attributes["mId"].Value;
                    // This reply has no XML declaration, unlike the other replies; it still parses
                    // and is returned unchanged.
                    string response = string.Format(
                               @"<intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                                 xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                                                <intuilms:Learners mId=""{0}"">
                                                        <intuilms:Learner uId=""usr0001"">
                                                            <intuilms:VisitedLo loId=""LO4711"" time=""1362575466""/>
                                                        </intuilms:Learner>
                                                        <intuilms:Learner uId=""usr0002"">
                                                            <intuilms:VisitedLo loId=""LO4711"" time=""1362575466""/>
                                                            <intuilms:VisitedLo loId=""LO4712"" time=""1362575466""/>
                                                        </intuilms:Learner>
                                                    </intuilms:Learners>
                                                </intuilms:TORROLIN>", SecurityElement.Escape(mId));
                    // Unlike the single-learner branch, this one forwards its reply to the
                    // communication manager.
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.LearnerUpdate");
                    OnNotification("END LmsService.LearnerUpdate");
                    return GetResponseFromString(response);
                }


                Log.InfoFormat("END LmsService.LearnerUpdate Invalid Xml");
                OnNotification("END LmsService.LearnerUpdate Invalid Xml");
                // Returned when neither Learner nor Learners is a child of the root in an accepted
                // namespace; the text is wrapped as a ResponseText element.
                return GetResponseFromString("Invalid xml use request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.LearnerUpdate: {0}", ex);
                OnNotification(string.Format("END LmsService.LearnerUpdate ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Handles both use variants on one endpoint: UseEnv is tried first, then UsePerf, and mId,
        /// uId and rId are all required in either.
        /// </summary>
        public Stream Use(Stream request)
        {
            Log.InfoFormat("INI LmsService.Use");
            OnNotification("INI LmsService.Use");
            try{                
                // Any exception from loading, lookup or sending in either branch is caught below
                // and turned into an "Error:" body.
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                XmlNode useEnvNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UseEnv | /TORROLIN/UseEnv", xmlnsManager);
                // Declared once so both the UseEnv and the UsePerf branches can fill them.
                string mId, uId, rId;
                if (useEnvNode != null && useEnvNode.Attributes != null)
                {
                    // The attributes are read in the order mId, uId, rId; the first one missing
                    // throws and skips the rest.
                    mId = useEnvNode.Attributes["mId"].Value;
                    uId = useEnvNode.Attributes["uId"].Value;
                    rId = useEnvNode.Attributes["rId"].Value;
                    // The format arguments are ordered mId, uId, rId, but the template writes uId
                    // first: mId="m1", uId="u1", rId="r1" gives uId="u1" mId="m1" rId="r1".
                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                            <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                             xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
	                            <intuilms:UseEnv uId=""{1}"" mId=""{0}"" rId=""{2}"" retVal=""OK"">
                                    <intuilms:Data name=""lName"" value=""Alex Sample""/>
                                    <intuilms:Data name=""lGender"" value=""M""/>
                                    <intuilms:Data name=""lAge"" value=""56""/>
                                    <intuilms:Data name=""eTime"" value=""12:00:00""/>
                                    <intuilms:Data name=""dType"" value=""phone""/>
                                </intuilms:UseEnv>

                            </intuilms:TORROLIN>", SecurityElement.Escape(mId), SecurityElement.Escape(uId), SecurityElement.Escape(rId));
                    // The UseEnv reply is forwarded before it is returned, the same as in the
                    // other handlers.
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.Use");
                    OnNotification("END LmsService.Use");
                    return GetResponseFromString(response);

                }
                // The variable is reused for the UsePerf lookup; reached only when no UseEnv
                // element was found.
                useEnvNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UsePerf | /TORROLIN/UsePerf", xmlnsManager);
                // The same three attributes are required here as in UseEnv; the UsePerf reply has
                // no retVal attribute.
                if (useEnvNode != null && useEnvNode.Attributes != null)
                {
                    mId = useEnvNode.Attributes["mId"].Value;
                    uId = useEnvNode.Attributes["uId"].Value;
                    rId = useEnvNode.Attributes["rId"].Value;
                    // The same argument order as the UseEnv reply; the LoPerf scores are fixed and
                    // do not depend on the request.
                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                        <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                             xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                             xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                            <intuilms:UsePerf uId=""{1}"" mId=""{0}"" rId=""{2}"">
                                    <intuilms:LoPerf loId=""LO4711"">
                                        <intuilms:Score type=""completion"" value=""100""/>
                                        <intuilms:Score type=""grade"" value=""1""/>
                                        <intuilms:Score type=""seenPercentage"" value=""100""/>
                                    </intuilms:LoPerf>
                                </intuilms:UsePerf>
                            </intuilms:TORROLIN>", SecurityElement.Escape(mId), SecurityElement.Escape(uId), SecurityElement.Escape(rId));
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.Use");
                    OnNotification("END LmsService.Use");
                    return GetResponseFromString(response);
                }

                Log.InfoFormat("END LmsService.Use Invalid Xml");
                OnNotification("END LmsService.Use Invalid Xml");
                // Reached only when neither UseEnv nor UsePerf was found.
                return GetResponseFromString("Invalid xml use request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.Use: {0}", ex);
                OnNotification(string.Format("END LmsService.Use ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }        

        /// <summary>
        /// Lore and Tug requests are looked up in the intuirr or intuilpm namespace, or in none.
        /// </summary>
        public Stream Lore(Stream request)
        {
            Log.InfoFormat("INI LmsService.Lore");
            OnNotification("INI LmsService.Lore");
            try
            {
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                // With a union, SelectSingleNode returns the first match in document order, not by
                // the order of the alternatives, so the earliest Lore child wins whichever
                // namespace it uses.
                XmlNode loreNode = xmlRequest.SelectSingleNode("/intuirr:TORROLIN/intuirr:Lore | /intuilpm:TORROLIN/intuilpm:Lore | /TORROLIN/Lore", xmlnsManager);
                if (loreNode != null && loreNode.Attributes != null)
                {
                    // Both mId and uId are required; any other attributes on the request are
                    // ignored.
                    string mId = loreNode.Attributes["mId"].Value;
                    string uId = loreNode.Attributes["uId"].Value;

                    // The reply always uses the intuilms namespace, whichever namespace the
                    // request used.
                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                 xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                                 <intuilms:Lore uId=""{1}"" mId=""{0}"" retVal=""OK""/>
                                 </intuilms:TORROLIN>", SecurityElement.Escape(mId), SecurityElement.Escape(uId));
                    // The acknowledgement is forwarded to the communication manager before it is
                    // returned.
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.Lore");
                    OnNotification("END LmsService.Lore");
                    return GetResponseFromString(response);


                }
                Log.InfoFormat("END LmsService.Lore Invalid Xml");
                OnNotification("END LmsService.Lore Invalid Xml");
                // Returned when no Lore element is found under any of the three accepted root
                // forms.
                return GetResponseFromString("Invalid xml LmsService.Lore request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.Lore: {0}", ex);
                OnNotification(string.Format("END LmsService.Lore ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Always grants status OK with two fixed object permissions, whatever uId is sent.
        /// </summary>
        public Stream Authentication(Stream request)
        {
            Log.InfoFormat("INI LmsService.Authentication");
            OnNotification("INI LmsService.Authentication");
            try
            {
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                // Unlike Lore and Tug, Authentication is not accepted in the intuirr namespace.
                XmlNode authNode = xmlRequest.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Authentication | /TORROLIN/Authentication", xmlnsManager);
                if (authNode != null && authNode.Attributes != null)
                {
                    // Only the presence of mId and uId is checked; no credential is read or
                    // compared.
                    string mId = authNode.Attributes["mId"].Value;
                    string uId = authNode.Attributes["uId"].Value;
                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                                <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                                 xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd"">
                                    <intuilms:Authentication uId=""{1}"" mId=""{0}""      
                                        status=""OK"">
                                        <intuilms:LoPerm loId=""LO4711""/>
                                        <intuilms:LoPerm loId=""LO4712""/>
                                    </intuilms:Authentication>
                                 </intuilms:TORROLIN>", SecurityElement.Escape(mId), SecurityElement.Escape(uId));
                    // These log lines around the send show in the log whether SendMessage returned
                    // or threw.
                    Log.InfoFormat("EXE LmsService.Authentication BEFORE SENDING");
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("EXE LmsService.Authentication AFTER SENDING");
                    Log.InfoFormat("END LmsService.Authentication");
                    OnNotification("END LmsService.Authentication");
                    return GetResponseFromString(response);


                }
                Log.InfoFormat("END LmsService.Authentication Invalid Xml");
                OnNotification("END LmsService.Authentication Invalid Xml");
                // The text is wrapped as a ResponseText element because it is not XML.
                return GetResponseFromString("Invalid xml LmsService.Authentication request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.Authentication: {0}", ex);
                // The notification carries only the exception message, while the log above has the
                // full exception.
                OnNotification(string.Format("INI LmsService.Authentication ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Acknowledges a Tug request with retVal OK, echoing mId and uId.
        /// </summary>
        public Stream Tug(Stream request)
        {
            Log.InfoFormat("INI LmsService.Tug");
            OnNotification("INI LmsService.Tug");
            try
            {
                XmlDocument xmlRequest = XmlMessageProcessor.Load(request);
                XmlNamespaceManager xmlnsManager = CreateXmlNamespaceManager(xmlRequest);
                // Accepts the same three forms as Lore, with the first match taken in document
                // order.
                XmlNode tugNode = xmlRequest.SelectSingleNode("/intuirr:TORROLIN/intuirr:Tug | /intuilpm:TORROLIN/intuilpm:Tug | /TORROLIN/Tug", xmlnsManager);
                if (tugNode != null && tugNode.Attributes != null)
                {
                    // Both ids are required; a missing one throws and ends in the catch below.
                    string mId = tugNode.Attributes["mId"].Value;
                    string uId = tugNode.Attributes["uId"].Value;

                    string response =
                        string.Format(
                            @"<?xml version=""1.0"" encoding=""UTF-8""?>
                        <intuilms:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                         xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLMS.xsd http://www.torrolin.de/public/intui_DMLMS.xsd""
                         xmlns:intuilms=""http://www.torrolin.eu/public/intui_DMLMS.xsd""> 
                         <intuilms:Tug uId=""{1}"" mId=""{0}"" retVal=""OK""/>
                         </intuilms:TORROLIN>", SecurityElement.Escape(mId), SecurityElement.Escape(uId));
                    // The Tug acknowledgement is forwarded before it is returned.
                    CommunicationManagerGateway.SendMessage(response);
                    Log.InfoFormat("END LmsService.Tug");
                    OnNotification("END LmsService.Tug");
                    return GetResponseFromString(response);


                }
                Log.InfoFormat("END LmsService.Tug Invalid Xml");
                OnNotification("END LmsService.Tug Invalid Xml");
                // Returned when no Tug element is found under any of the three accepted root
                // forms.
                return GetResponseFromString("Invalid xml LmsService.Lore request definition");
            }
            catch (System.Exception ex)
            {
                Log.InfoFormat("END LmsService.Tug: {0}", ex);
                OnNotification(string.Format("END LmsService.Tug ERROR: {0}", ex.Message));
                return GetResponseFromString(string.Format("Error: {0}", ex.Message));
            }
        }

        /// <summary>
        /// Returns the text unchanged when it is well-formed XML; anything else, such as "OK" or an
        /// error message, is escaped and wrapped so the caller always gets an XML body.
        /// </summary>
        private Stream GetResponseFromString(string response)
        {

            // Parsing is the only test of whether the text is XML; any exception from LoadXml
            // chooses the wrapping path.
            try
            {
                var content = new XmlDocument();
                // The parsed document is only a well-formedness check and is discarded.
                content.LoadXml(response);
                // The original text is returned rather than a re-serialized document, so its
                // whitespace and declaration stay as written.
                return GetStreamFromString(response);
            }
            catch (Exception ex)
            {
               // The whole text is escaped, so "Error: a<b" becomes <ResponseText>Error:
               // a&lt;b</ResponseText>.
               return GetStreamFromString(string.Format(
                    @"<?xml version=""1.0"" encoding=""utf-8""?>" +
                    @"<TORROLIN><ResponseText>{0}</ResponseText></TORROLIN>", SecurityElement.Escape(response)));
            }
        }

        /// <summary>
        /// Builds the UTF-8 byte stream that every handler returns.
        /// </summary>
        private Stream GetStreamFromString(string value)
        {
            // Encoded as UTF-8 to match the encoding stated in the XML declarations.
            byte[] messageBytes = Encoding.UTF8.GetBytes(value);
            // A new MemoryStream starts at position 0, so a reader gets the whole body without
            // seeking.
            return new MemoryStream(messageBytes);
        }

        /// <summary>
        /// Registers only the prefixes used in the XPath queries; the intuilms namespace of the
        /// replies is never queried.
        /// </summary>
        private XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            // Using the document's NameTable ties the manager to that document's XPath queries.
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(xmlDocument.NameTable);
            // The URI must match the request exactly; a request in another namespace URI fails the
            // prefixed alternative and matches only the unqualified one if it has no namespace.
            xmlnsManager.AddNamespace("intuilpm", "http://www.torrolin.eu/public/intui_DMLPM.xsd");
            xmlnsManager.AddNamespace("intuirr", "http://www.torrolin.eu/public/intui_DMRR.xsd");
            return xmlnsManager;
        }

        /// <summary>
        /// Must be called before any stored messages are expected; repeated calls are harmless
        /// because Initialize returns once it has run.
        /// </summary>
        public void InitializeServices()
        {
            MessageRepository.Initialize();
        }
    }
}
