/*
 * Exposes web operations that take a raw XML request stream, check it, hand it to MessageProcessor
 * and return the processor's reply as an XML stream. When a web operation context exists, each
 * stream operation first answers 415 to any Content-Type other than application/xml or text/xml.
 * The typed operations then parse the body with CreateTorrolinMessageFromXml and accept only a
 * fixed set of message type names. For many of those types they also require certain attributes to
 * be non-empty before processing, and answer 400 otherwise. The simpler operations skip parsing
 * and pass the raw stream straight to DoProcessMessage. Every stream reply goes through
 * GetResponseXml, which passes well-formed XML through unchanged and wraps plain text in a
 * TORROLIN/ResponseText envelope.
 */
using System;
using System.IO;
using System.Net;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Torrolin.BasicCommunicationManager.Util;
using Torrolin.DynamicWebServiceProxy.Core.Entities;
using log4net;

namespace Torrolin.BasicCommunicationManager
{
    /// <summary>
    /// Implements CommunicationManagerService Service
    /// </summary>
    public class CommunicationManagerService : ICommunicationManagerService
    {
        /// <summary>
        /// The LOGGER instance that handles CommunicationManagerService Class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Calls the static Initialize of MessageProcessor and then of TorrolinGateway. It uses no
        /// instance state of this service, so calling it on any instance has the same effect.
        /// </summary>
        public void InitializeServices()
        {
            MessageProcessor.Initialize();
            TorrolinGateway.Initialize();
        }


        /// <summary>
        /// Implements ba:Message operation
        /// </summary>
        public Stream Message(Stream request)
        {
            // Each operation logs its own name at Info level before doing anything else. Aliases
            // such as Mapping and Learners therefore log the name of the operation they delegate
            // to.
            Log.Info("CommunicationManagerService.Message");

            // WebOperationContext.Current is null when the method runs outside a WCF web request,
            // for example when it is called directly. In that case the Content-Type check is
            // skipped, no status codes are set, and the request goes straight to processing.
            if(WebOperationContext.Current!=null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                // Media-type parameters are ignored. For example, "text/xml; charset=utf-8"
                // passes, while a missing header or "application/json" fails.
                bool contentTypeOk= ContentTypeOk(contentType);
                if(!contentTypeOk)
                {
                    // The 415 status is paired with a plain-text body. GetResponseXml cannot parse
                    // "Invalid Content Type" as XML, so it sends it back as
                    // <TORROLIN><ResponseText>Invalid Content Type</ResponseText></TORROLIN>.
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}",contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // No message type or attribute validation happens here. The unparsed request stream
            // goes to a fresh MessageProcessor, and whatever string DoProcessMessage returns, XML
            // or plain text, becomes the body. Exceptions from processing are not caught in this
            // method.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }
    
        /// <summary>
        /// Implements LsoMessage operation
        /// </summary>
        public Stream Lso(Stream request)
        {
            Log.Info("CommunicationManagerService.Lso");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // This follows the same path as Message: only the Content-Type is checked, and the raw
            // stream is processed without checking the message type.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements LsoResponse operation
        /// </summary>
        public Stream LsoResponse(Stream request)
        {
            Log.Info("CommunicationManagerService.LsoResponse");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // The name LsoResponse only appears in the log line. Processing is identical to
            // Message and Lso, and the processor alone decides how to treat the content.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements ReasoningResults operation
        /// </summary>
        public Stream ReasoningResults(Stream request)
        {
            Log.Info("CommunicationManagerService.ReasoningResults");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // This forwards the raw stream like Message does. Any XML that passes the Content-Type
            // check reaches DoProcessMessage, whatever its message type.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements LoReMessage operation
        /// </summary>
        public Stream LoreMessage(Stream request)
        {
            Log.Info("CommunicationManagerService.LoreMessage");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // This works like the other raw-stream operations. Unlike Lore further below, it
            // performs no type or mId/uId checks before processing.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements TugMessage operation
        /// </summary>
        public Stream TugMessage(Stream request)
        {
            Log.Info("CommunicationManagerService.TugMessage");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }


            // This is the raw-stream counterpart of Tug. The body reaches the processor without
            // the TugRequest/TugResponse type check or the attribute checks that Tug applies.
            var mp = new MessageProcessor();
            string response = mp.DoProcessMessage(request);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements BA:LoginAndLoMapping operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Login(Stream request)
        {
            Log.Info("CommunicationManagerService.Login");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The typed operations parse the stream into a TorrolinMessage before processing. A
            // null message, or one whose MessageType is null, gets 400 with a wrapped text body.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);
            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Only AuthRequest and AuthResponse are accepted, compared without regard to case, so
            // "authrequest" also passes. Any other recognized type, for example LoreRequest, gets
            // 400 from this operation.
            if (!message.MessageType.Name.Equals("AuthRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("AuthResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Login Request or Response");
            }

            // The XPath below uses the intuilpm prefix, which has to resolve through this
            // namespace manager. An XPath with an unresolvable prefix makes SelectSingleNode
            // throw.
            XmlNamespaceManager nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);
           
            // The union matches the uId attribute of Authentication under either the
            // intuilpm-prefixed or the unprefixed TORROLIN root, so documents with or without that
            // namespace can pass. SelectSingleNode returns the first match in document order.
            XmlNode node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Authentication/@uId | /TORROLIN/Authentication/@uId", nsmgr);

            // A missing attribute and an empty one such as uId="" are rejected the same way with
            // 400. Only a non-empty value lets the message through.
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Login Request or Response valid");
            }

            // Of the operations shown, only Login wraps processing in try/catch. A failure is
            // logged with its full stack trace and returned as 500, while in the other operations
            // an exception from DoProcessMessage leaves the method.
            try
            {
                // This processes message.Content from the parsed message, not the original request
                // stream. All typed operations follow this pattern.
                string response = mp.DoProcessMessage(message.Content);
                return GetResponseXml(response);
            }
            catch (Exception ex)
            {
                Log.Info(ex.ToString());
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                // The exception message is usually not XML, so GetResponseXml wraps it as
                // ResponseText. SecurityElement.Escape turns characters such as < and & into
                // entities first.
                return GetResponseXml(ex.Message);
            }
        }


        /// <summary>
        /// Implements BA:LoMapping operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream LoMapping(Stream request)
        {
            Log.Info("CommunicationManagerService.LoMapping");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null checks match Login. Only the accepted type names and the
            // attribute probed afterwards differ.
            TorrolinMessage message =  mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // LoMappingRequest and LoMappingResponse are accepted without regard to case. Every
            // other type gets 400.
            if (!message.MessageType.Name.Equals("LoMappingRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LoMappingResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't LoMapping Request or Response");
            }

            XmlNamespaceManager nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

            // The name attribute of LoMapping/Data is looked up under three alternative roots: the
            // intuilpm prefix, the intuilms prefix, or no namespace. This is the one check here
            // that also allows the intuilms prefix for this element.
            XmlNode node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:LoMapping/intuilpm:Data/@name | /intuilms:TORROLIN/intuilms:LoMapping/intuilms:Data/@name | /TORROLIN/LoMapping/Data/@name", nsmgr);

            // A LoMapping message without a non-empty Data name gets 400. Nothing reaches the
            // processor in that case.
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't LoMapping Request or Response valid");
            }

            // Unlike Login, this call is not wrapped in try/catch, so a processing exception
            // leaves the method.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements BA:Mapping operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Mapping(Stream request)
        {
            // This is an alias that runs LoMapping unchanged. It applies the same type and
            // Data/@name checks, and its log line reads LoMapping.
            return LoMapping(request);
        }

        /// <summary>
        /// Implements LmsProfile operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream LmsProfile(Stream request)
        {
            Log.Info("CommunicationManagerService.LmsProfile");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();
            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Only LmsProfileRequest and LmsProfileResponse are accepted, compared without regard
            // to case.
            if (!message.MessageType.Name.Equals("LmsProfileRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LmsProfileResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't LmsProfile Request or Response");
            }

            XmlNamespaceManager nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

            // LmsProfile/@mId must be present and non-empty under the intuilpm-prefixed or the
            // unprefixed root. Both request and response types need it.
            XmlNode node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:LmsProfile/@mId | /TORROLIN/LmsProfile/@mId", nsmgr);

            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't LmsProfile Request or Response valid");
            }


            // The message is processed only after both the type check and the mId check have
            // passed.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements LearnerUpdate operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream LearnerUpdate(Stream request)
        {
            Log.Info("CommunicationManagerService.LearnerUpdate");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Five type names are accepted here without regard to case. LearnerUpdateResponse
            // passes this check but matches neither block below, so it is processed without any
            // attribute check.
            if ( !message.MessageType.Name.Equals("LearnerUpdatePollingRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LearnerUpdateResponse", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LearnerUpdatePollingResponse", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LearnerUpdatePullRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LearnerUpdatePushRequest", StringComparison.InvariantCultureIgnoreCase)
                )
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't LearnerUpdate Request or Response");
            }

            // Both variables are left unassigned and only set inside the two branches below, each
            // of which creates its own namespace manager.
            XmlNamespaceManager nsmgr;
            XmlNode node;
            // This comparison uses exact case, unlike the check above. A polling type name sent in
            // different letter case passes the earlier check but skips the Learners/@mId
            // requirement.
            if (message.MessageType.Name.Equals("LearnerUpdatePollingRequest") || message.MessageType.Name.Equals("LearnerUpdatePollingResponse"))
            {
                 nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

                // Polling messages need a non-empty mId on the Learners element under the
                // intuilpm-prefixed or the unprefixed root.
                node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Learners/@mId | /TORROLIN/Learners/@mId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't LearnerUpdate Request or Response valid");
                }
            }

            // Pull and push requests are matched with exact case too. They need time, mId and uId
            // on a single Learner element, resolved through the intuilms prefix rather than
            // intuilpm.
            if (message.MessageType.Name.Equals("LearnerUpdatePullRequest") || message.MessageType.Name.Equals("LearnerUpdatePushRequest"))
            {
                 nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

                // The attributes are checked in order: time, then mId, then uId. The first one
                // that is missing or empty stops the method with 400, and all three failures
                // return the same text.
                node = message.XmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learner/@time | /TORROLIN/Learner/@time", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't LearnerUpdate Request or Response valid");
                }
                node = message.XmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learner/@mId | /TORROLIN/Learner/@mId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't LearnerUpdate Request or Response valid");
                }
                node = message.XmlDocument.SelectSingleNode("/intuilms:TORROLIN/intuilms:Learner/@uId | /TORROLIN/Learner/@uId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't LearnerUpdate Request or Response valid");
                }
            }

            // Validated learner messages are processed through message.Content, as in the other
            // typed operations.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements LearnerModelUpdate operation
        /// For backwards compatibility
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Learners(Stream request)
        {
            // This alias delegates to LearnerUpdate, so it applies the same five-type check and
            // the same attribute rules.
            return LearnerUpdate(request);
        }
        
        /// <summary>
        /// Implements UseEnv operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream UseEnvironment(Stream request)
        {
            // Use does the type check itself, so this entry point accepts UsePerfRequest and
            // UseResponse as well as UseEnvRequest.
            return Use(request);
        }


        /// <summary>
        /// Implements UsePerf operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream UsePerformance(Stream request)
        {
            // This delegates to Use in the same way as UseEnvironment, so both entry points behave
            // identically for a given body.
            return Use(request);
        }

        /// <summary>
        /// Implements UseEnv and UsePerf operations
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Use(Stream request)
        {
            Log.Info("CommunicationManagerService.Use");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Three type names are accepted without regard to case. UseResponse passes here but
            // matches neither branch below, so it has no attribute requirement.
            if (!message.MessageType.Name.Equals("UseEnvRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("UsePerfRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("UseResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Use Request or Response");
            }

            XmlNamespaceManager nsmgr;
            XmlNode node;

            // For UsePerfRequest, mId and then uId on UsePerf must be non-empty under the
            // intuilpm-prefixed or the unprefixed root. The first failure gets 400.
            if (message.MessageType.Name.Equals("UsePerfRequest", StringComparison.InvariantCultureIgnoreCase)  )
            {
                nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

                node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UsePerf/@mId | /TORROLIN/UsePerf/@mId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't UsePerf Request or Response valid");
                }
                node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UsePerf/@uId | /TORROLIN/UsePerf/@uId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't UsePerf Request or Response valid");
                }
            }

            // For UseEnvRequest, the same two attributes are required, this time on the UseEnv
            // element. As in the UsePerf branch, the comparison ignores case.
            if (message.MessageType.Name.Equals("UseEnvRequest",StringComparison.InvariantCultureIgnoreCase))
            {
                nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

                node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UseEnv/@mId | /TORROLIN/UseEnv/@mId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't UseEnv Request or Response valid");
                }
                node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:UseEnv/@uId | /TORROLIN/UseEnv/@uId", nsmgr);
                if (node == null || string.IsNullOrEmpty(node.Value))
                {
                    if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                    return GetResponseXml("Xml Message Type isn't UseEnv Request or Response valid");
                }
            }

            // The message is processed once its type, and the attributes for its subtype, have
            // been checked.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements BA:Recommendation operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Recommendation(Stream request)
        {
            Log.Info("CommunicationManagerService.Recommendation");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Only RecommendationRequest and RecommendationResponse are accepted, compared without
            // regard to case.
            if (!message.MessageType.Name.Equals("RecommendationRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("RecommendationResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Recommendation Request or Response");
            }


            // No attribute is checked for recommendations. Once the type matches, the content goes
            // straight to the processor.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements LRM:Lore operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Lore(Stream request)
        {
            Log.Info("CommunicationManagerService.Lore");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Only LoreRequest and LoreResponse are accepted, compared without regard to case.
            if (!message.MessageType.Name.Equals("LoreRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("LoreResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Lore Request or Response");
            }

            XmlNamespaceManager nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

            // Lore/@mId is looked up under three roots: intuilpm-prefixed, unprefixed, or
            // intuilms-prefixed. SelectSingleNode returns whichever match comes first in document
            // order.
            XmlNode node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Lore/@mId | /TORROLIN/Lore/@mId | /intuilms:TORROLIN/intuilms:Lore/@mId", nsmgr);
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Lore Request or Response valid");
            }
            // uId is checked only after mId has passed, against the same three alternative roots.
            // A failure on either attribute returns the same 400 text.
            node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Lore/@uId | /TORROLIN/Lore/@uId | /intuilms:TORROLIN/intuilms:Lore/@uId", nsmgr);
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Lore Request or Response valid");
            }

            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements Tug operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream Tug(Stream request)
        {
            Log.Info("CommunicationManagerService.Tug");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Only TugRequest and TugResponse are accepted. A TugDelayedResponse message gets 400
            // here and has to use its own operation.
            if (!message.MessageType.Name.Equals("TugRequest", StringComparison.InvariantCultureIgnoreCase) &&
                !message.MessageType.Name.Equals("TugResponse", StringComparison.InvariantCultureIgnoreCase))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Tug Request or Response");
            }

            XmlNamespaceManager nsmgr = XmlDocumentAnalyzer.CreateXmlNamespaceManager(message.XmlDocument);

            // The mId and then uId checks mirror Lore, over the same three root alternatives, but
            // on the Tug element.
            XmlNode node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Tug/@mId | /TORROLIN/Tug/@mId | /intuilms:TORROLIN/intuilms:Tug/@mId", nsmgr);
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Tug Request or Response valid");
            }
            node = message.XmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Tug/@uId | /TORROLIN/Tug/@uId | /intuilms:TORROLIN/intuilms:Tug/@uId", nsmgr);
            if (node == null || string.IsNullOrEmpty(node.Value))
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Tug Request or Response valid");
            }

            // The message is processed only after both Tug attributes are non-empty.
            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements TugDelayedResponse operation
        /// </summary>
        /// <param name="request">The <see cref="Stream"/> request data.</param>
        public Stream TugDelayedResponse(Stream request)
        {
            Log.Info("CommunicationManagerService.TugDelayedResponse");

            if (WebOperationContext.Current != null)
            {
                string contentType = WebOperationContext.Current.IncomingRequest.ContentType;
                bool contentTypeOk = ContentTypeOk(contentType);
                if (!contentTypeOk)
                {
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.UnsupportedMediaType;
                    Log.InfoFormat("Invalid Content Type {0}", contentType);
                    return GetResponseXml("Invalid Content Type");
                }
            }

            var mp = new MessageProcessor();

            // The parse step and null check match the other typed operations.
            TorrolinMessage message = mp.CreateTorrolinMessageFromXml(request);

            if (message == null || message.MessageType == null)
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't recognized");
            }

            // Exactly one type name is accepted here, compared without regard to case. No
            // attribute is checked after that.
            if (!message.MessageType.Name.Equals("TugDelayedResponse", StringComparison.InvariantCultureIgnoreCase) )
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                return GetResponseXml("Xml Message Type isn't Tug Delayed Response");
            }


            string response = mp.DoProcessMessage(message.Content);
            return GetResponseXml(response);
        }

        /// <summary>
        /// Implements RegisterLms operation
        /// </summary>
        public bool RegisterLms(string lmsUri)
        {
            // This delegates to the message queue held by TorrolinGateway and returns true
            // whenever that call returns. An exception from the queue propagates to the caller.
            TorrolinGateway.MessageQueue.RegisterLms(lmsUri);
            return true;
        }

        /// <summary>
        /// Implements UnRegisterLms operation
        /// </summary>
        public bool UnRegisterLms(string lmsUri)
        {
            // This works like RegisterLms but removes the URI. It also returns true
            // unconditionally after the queue call completes.
            TorrolinGateway.MessageQueue.UnRegisterLms(lmsUri);
            return true;
        }

        #region Helper Methods
        /// <summary>
        /// This uses a parse attempt to decide the reply. If XmlDocument.LoadXml accepts the
        /// string, the original string is returned unchanged; otherwise the text is escaped and
        /// wrapped. For example, "a&lt;b" becomes
        /// &lt;TORROLIN&gt;&lt;ResponseText&gt;a&amp;lt;b&lt;/ResponseText&gt;&lt;/TORROLIN&gt;.
        /// </summary>
        private string GetResponseXmlString(String response)
        {
            try
            {
                var document = new XmlDocument();
                document.LoadXml(response);
                return response;
            }
            catch (Exception)
            {
                return String.Format("<?xml version=\"1.0\" encoding=\"utf-8\"?><TORROLIN><ResponseText>{0}</ResponseText></TORROLIN>", SecurityElement.Escape(response));
            }
        }

        /// <summary>
        /// The Content-Type is set to application/xml even for plain-text input, since
        /// GetResponseXmlString turns that into an XML envelope. If any step throws, the method
        /// returns null instead of a stream.
        /// </summary>
        private Stream GetResponseXml(String response)
        {
            try
            {
                if (WebOperationContext.Current != null) WebOperationContext.Current.OutgoingResponse.ContentType = "application/xml";
                return GetStreamFromString(GetResponseXmlString(response));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Encoding.UTF8.GetBytes emits no byte order mark. The MemoryStream is built over that
        /// array and starts at position zero, so it is ready to read.
        /// </summary>
        private Stream GetStreamFromString(String value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }
        /// <summary>
        /// A null or empty Content-Type is rejected before anything else.
        /// </summary>
        private bool ContentTypeOk(string contentType)
        {
            if (String.IsNullOrEmpty(contentType)) return false;
            // Only the text before the first semicolon is compared, after trimming. For "
            // Application/XML ;charset=utf-8" that is "Application/XML", which matches because the
            // comparison ignores case.
            contentType = contentType.Split(';')[0].Trim();
            return contentType.Equals("application/xml", StringComparison.InvariantCultureIgnoreCase) ||
                contentType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
