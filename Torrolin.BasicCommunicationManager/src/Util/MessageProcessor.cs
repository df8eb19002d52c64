/*
 * Receives XML messages and records each one in the ActiveRecord-backed queue. It then works out
 * the message type and route from TorrolinConfiguration, applies any XSLT files they name, and
 * passes the result to TorrolinGateway for sending. DoProcessMessage saves the raw text first.
 * DoProcessXmlMessage saves the row again after analysis and again after routing, so the stored
 * row shows how far processing got. Once the row exists, failures go into its Error field and come
 * back as the returned text instead of being thrown. CreateTorrolinMessageFromXml only detects the
 * type, and it unwraps a TorrolinMessage envelope by queueing the CDATA payload and analysing that
 * payload.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using Castle.ActiveRecord;
using Torrolin.DynamicWebServiceProxy.Core.Entities;
using Torrolin.BasicCommunicationManager.Entities;
using Torrolin.BasicCommunicationManager.Services;
using log4net;

namespace Torrolin.BasicCommunicationManager.Util
{
    /// <summary>
    /// Business logic to analyze, transform and redirect messages.
    /// </summary>
    public class MessageProcessor
    {
        #region Private Members

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so every MessageProcessor shares it; it is filled from
        /// ActiveRecordMessageQueue.GetInstance by the MessageQueue getter or by Initialize.
        /// </summary>
        private static IMessageQueue _messageQueue;
        private static readonly object SyncObject = new object();

        #endregion


        #region Initialization
        /// <summary>
        /// Gets the message queue, initializing it on first use.
        /// </summary>
        public static Services.IMessageQueue MessageQueue
        {
            get
            {
                if (_messageQueue != null)
                    return _messageQueue;

                lock (SyncObject)
                {
                    if (_messageQueue != null)
                        return _messageQueue;

                    // GetInstance also initializes the queue, so the ActiveRecord schema exists
                    // before this field is assigned.
                    _messageQueue = Services.ActiveRecordMessageQueue.GetInstance();

                    return _messageQueue;   
                }
            }
        }

        /// <summary>
        /// Initializes the message queue.
        /// </summary>
        public static void Initialize()
        {
            if (_messageQueue != null)
                return;

            lock (SyncObject)
            {
                if (_messageQueue != null)
                    return;

                // Same double-checked assignment as the MessageQueue getter, without returning the
                // queue.
                _messageQueue = Services.ActiveRecordMessageQueue.GetInstance();
            }
        }

        #endregion

        #region Message Processing
        /// <summary>
        /// Processes the XML String properly, analyzing and transforming and redirecting it accordingly, returning the error text if there is any problem.
        /// </summary>
        /// <param name="message"></param>
        public string DoProcessMessage(Stream message)
        {
            Log.Debug("DoProcessMessage(Stream message)");
            // The stream is read and the reader closed before the try block, so read errors reach
            // the caller instead of being returned as text; closing the reader also closes the
            // caller's stream.
            var reader = new StreamReader(message);
            string xml = reader.ReadToEnd();
            reader.Close();
            Log.Debug("DoProcessMessage(Stream message)2");
            try
            {
                return DoProcessMessage(xml);
            }
            catch (Exception ex)
            {
                Log.Error("Error in MessageProcessor", ex);
                // The caller receives the full exception text, including the stack trace, as the
                // result.
                return ex.ToString();
            }
        }

        /// <summary>
        /// Processes the XML String properly, analyzing and transforming and redirecting it accordingly, returning the error text if there is any problem.
        /// </summary>
        /// <param name="message"></param>
        public string DoProcessMessage(string message)
        {
            Log.Debug("DoProcessMessage(string message)");
            // QueueMessage.Save below needs ActiveRecord to be configured, which GetInstance does
            // here on first use.
            Initialize();
            Log.Debug("MessageProcessor initialized");
            // Analyzed and Sent start as null to mark a row not yet analysed or sent; Received and
            // TimeStamp use local time.
            var queueMessage = new QueueMessage
                                   {
                                       Received = DateTime.Now,
                                       MessageContent = message,
                                       TimeStamp = DateTime.Now,
                                       Analyzed = null,
                                       Sent = null,
                                   };

            try
            {
                // Store received message into queue.
                queueMessage.Save();
    
                // Parse Message into XmlDocument.
                XmlDocument xmlDocument = XmlUtils.Load(message);
                return DoProcessXmlMessage(xmlDocument, queueMessage);
            }
            catch (Exception ex)
            {
                Log.Debug(ex.ToString());
                // The same row is saved again with the error message, so it records why processing
                // stopped.
                queueMessage.Error = ex.Message;
                queueMessage.Save();
                return ex.ToString();
            }
        }

        /// <summary>
        /// Creates an torrolin message from the xml document
        /// </summary>
        /// <param name="message"></param>
        public TorrolinMessage CreateTorrolinMessageFromXml(Stream message)
        {
            var reader = new StreamReader(message);
            string xml = reader.ReadToEnd();
            reader.Close();
            return CreateTorrolinMessageFromXml(xml);
        }

        /// <summary>
        /// Creates an torrolin message from the xml document
        /// </summary>
        /// <param name="message"></param>
        public TorrolinMessage CreateTorrolinMessageFromXml(string message)
        {
            try
            {
                // Parse Message into XmlDocument.
                XmlDocument xmlDocument = XmlUtils.Load(message);

                // Special analysis for embedded Torrolin messages
                var torrolinMessageNode = xmlDocument.SelectSingleNode("/TorrolinMessage", new XmlNamespaceManager(xmlDocument.NameTable));
                if(torrolinMessageNode != null) 
                    return ProcessTorrolinInternalMessage(torrolinMessageNode);

                // If Torrolin Message based analysis failed, go ahead with the old ones
                var torrolinMessage = new TorrolinMessage()
                    {
                        XmlDocument = xmlDocument,
                        Content = message
                    };

                // Load Torrolin Configuration
                TorrolinConfiguration torrolinConfiguration = TorrolinConfiguration.GetConfiguration();

                var documentAnalyzer = new XmlDocumentAnalyzer();

                // The first configured type whose rules match wins, so configuration order decides
                // overlaps. If none match, the first type with all four recognition fields empty
                // is used as a catch-all. For example, with types A (an XPath that fails), B (no
                // rules) and C (matches), C is chosen; B is chosen only when C also fails.
                torrolinMessage.MessageType = torrolinConfiguration.MessageTypes
                    .FirstOrDefault(messageType => documentAnalyzer.XmlDocumentMessageTypeMatch(xmlDocument, messageType))
                                              ?? torrolinConfiguration.MessageTypes.FirstOrDefault(type =>
                            string.IsNullOrEmpty(type.XPathRecognition) &&
                            string.IsNullOrEmpty(type.SchemaRecognition) && string.IsNullOrEmpty(type.NamespaceRecognition) &&
                            string.IsNullOrEmpty(type.DtdRecognition));

                // Null is returned both for an unrecognized type and, through the catch below, for
                // any parse or configuration error.
                if(torrolinMessage.MessageType == null) 
                    return null;

                return torrolinMessage;
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                return null;
            }
        }

        private TorrolinMessage ProcessTorrolinInternalMessage(XmlNode torrolinMessageNode)
        {
            // Attributes is null only for nodes that are not elements.
            if(torrolinMessageNode.Attributes == null)
                return null;

            // A missing attribute makes the indexer return null, so reading Value throws; the
            // catch in CreateTorrolinMessageFromXml then returns null.
            string serviceName = torrolinMessageNode.Attributes["serviceId"].Value;
            string serviceUri = torrolinMessageNode.Attributes["serviceUri"].Value;

            if (serviceName == null || serviceUri == null)
                return null;

            // Only a CDATA section as the first child counts as an embedded message; any other
            // content yields null.
            if(torrolinMessageNode.FirstChild != null && torrolinMessageNode.FirstChild.NodeType == XmlNodeType.CDATA)
            {
                string messageId = "";
                string messageText = torrolinMessageNode.FirstChild.InnerText.Trim();
                XmlDocument xmlDocument = XmlUtils.Load(messageText);

                // The message id comes from the mId attribute of the first child of the document's
                // first node; if any link in that chain is missing, messageId stays empty.
                if(xmlDocument != null && xmlDocument.FirstChild != null && xmlDocument.FirstChild.FirstChild != null &&
                    xmlDocument.FirstChild.FirstChild.Attributes != null)
                {
                    if(xmlDocument.FirstChild.FirstChild.Attributes["mId"] != null)
                        messageId = xmlDocument.FirstChild.FirstChild.Attributes["mId"].Value;
                }

                Entities.QueueMessage queueMessage = new QueueMessage()
                    {
                        MessageContent = messageText,
                        MessageId = messageId,
                        ServiceName = serviceName,
                        ServiceUri = serviceUri,
                        TimeStamp = DateTime.Now
                    };
                // The payload is queued through TorrolinGateway.MessageQueue rather than this
                // class's MessageQueue, before it is analysed.
                TorrolinGateway.MessageQueue.EnqueueMessage(queueMessage);

                // The unwrapped payload goes through the same analysis again, so an envelope
                // nested inside it would be unwrapped in turn.
                return CreateTorrolinMessageFromXml(messageText);
            }

            return null;
        }

        #endregion

        private string DoProcessXmlMessage(XmlDocument xmlDocument, Entities.QueueMessage persistedMessage)
        {
            var message = new TorrolinMessage()
                              {
                                  XmlDocument = xmlDocument
                              };

            // Load Torrolin Configuration
            TorrolinConfiguration torrolinConfiguration = TorrolinConfiguration.GetConfiguration();

            var documentAnalyzer = new XmlDocumentAnalyzer();

            message.MessageType = torrolinConfiguration.MessageTypes
                    .FirstOrDefault(messageType => documentAnalyzer.XmlDocumentMessageTypeMatch(xmlDocument, messageType))
                                  ?? torrolinConfiguration.MessageTypes.FirstOrDefault(type =>
                            string.IsNullOrEmpty(type.XPathRecognition) &&
                            string.IsNullOrEmpty(type.SchemaRecognition) && string.IsNullOrEmpty(type.NamespaceRecognition) &&
                            string.IsNullOrEmpty(type.DtdRecognition));

            // The thrown message is caught in DoProcessMessage, stored in the row's Error field
            // and returned as the result.
            if (message.MessageType == null)
                throw new Exception("ERROR: MessageType Not Recognized");

            Console.WriteLine("{0} Message Type Detected: {1}", DateTime.Now, message.MessageType.Name);
            // Type and Analyzed time are saved before any transformation, so a later failure
            // leaves the row marked as analysed, with Error set.
            persistedMessage.MessageType = message.MessageType.Name;
            persistedMessage.Analyzed = DateTime.Now;
            persistedMessage.Save();

            // The type's XSLT runs first, and any route XSLT below then runs on its output.
            if (!string.IsNullOrEmpty(message.MessageType.XsltTransformation))
            {
                message.XmlDocument = ApplyXsltTransformation(message.MessageType.XsltTransformation, message.XmlDocument);
            }

            // Analyze Route for Incoming Message
            var routesApplyingToMessageType = torrolinConfiguration.Routes
                .Where(route => route.SourceMessageType.Equals(message.MessageType.Name, StringComparison.InvariantCultureIgnoreCase)).ToList();

            // Route rules are tested against the original document, not against the
            // type-transformed message.XmlDocument. A route with no recognition rules acts as the
            // fallback, in the same way as the type selection above.
            message.Route = routesApplyingToMessageType
                .FirstOrDefault(route => documentAnalyzer.XmlDocumentRouteMatch(xmlDocument, route))
                            ??
                            routesApplyingToMessageType.FirstOrDefault(route => 
                            string.IsNullOrEmpty(route.XPathRecognition) && string.IsNullOrEmpty(route.SchemaRecognition) &&
                            string.IsNullOrEmpty(route.NamespaceRecognition) && string.IsNullOrEmpty(route.DtdRecognition));

            if (message.Route == null)
                throw new Exception(string.Format("ERROR: Route Not Found To MessageType {0}", message.MessageType.Name));
            
            if(!string.IsNullOrEmpty(message.Route.XsltTransformation))
            {
                message.XmlDocument = ApplyXsltTransformation(message.Route.XsltTransformation, message.XmlDocument);
            }

            // Destination and Processed are saved before sending, so they are already set even if
            // the gateway call fails.
            persistedMessage.Destination = message.Route.DestinationComponentName;
            persistedMessage.Processed = DateTime.Now;
            persistedMessage.Save();

            var gw = new TorrolinGateway();
            // Send Transformated Message @ Destination Component
            return gw.DoProcessSendMessage(message.MessageType, message.Route, message.XmlDocument.OuterXml, null, persistedMessage);
        }

        private XmlDocument ApplyXsltTransformation(string xsltTransformation, XmlDocument xmlDocument)
        {
            if (string.IsNullOrEmpty(xsltTransformation)) return xmlDocument;
            // An empty path, or one naming a file that does not exist, leaves the document
            // unchanged without an error.
            if (!File.Exists(xsltTransformation)) return xmlDocument;

            var transform = new XslCompiledTransform();
            // These settings enable the XSLT document() function and embedded script blocks; the
            // XmlUrlResolver resolves includes and imports relative to the stylesheet file.
            var settings = new XsltSettings(true, true);

            // Create a Compiled Transformation
            transform.Load(xsltTransformation, settings, new XmlUrlResolver());

            string xmlTransformated;

            using(var writer = new StringWriter())
            {
                transform.Transform(xmlDocument, null, writer);
                xmlTransformated = writer.ToString();
            }

            var result = new XmlDocument();
            // The transform output must be a well-formed document with a single root element, or
            // LoadXml throws and the message is recorded as failed.
            result.LoadXml(xmlTransformated);
            return result;
        }
    }
}
