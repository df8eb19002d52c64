/*
 * Loads and holds the router's settings: message kinds recognised by a namespace and an XPath, the
 * components that messages go to with their method lists, routes that tie a message kind to a
 * component method, and the namespace prefixes those XPaths use. GetConfiguration is the entry
 * point. Under a static lock it picks the file path, then either deserializes the XML file or
 * builds the defaults through CreateDefaultConfiguration and its three component builders and
 * writes them out. The result is cached in a static field, so every caller gets the same instance
 * and sees any change another caller makes to its lists. A loaded file is never merged with the
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// Root of the router settings, saved to and loaded from XML with XmlSerializer, which is why
    /// every list is a public settable property.
    /// </summary>
    [Serializable]
    public class TorrolinConfiguration
    {
        /// <summary>
        /// Only a file name. When the app setting below is empty or missing, it is joined to
        /// Environment.CurrentDirectory, so the same process started from another folder reads, or
        /// creates, a different file.
        /// </summary>
        private const string ConfigFile = "Torrolin.config";
        /// <summary>
        /// This is the appSettings key, not a path. Its value is used as given: a relative value
        /// resolves against the current directory and a full path is used unchanged.
        /// </summary>
        private const string ConfigFilePath = "CONFIG_FILE_PATH";

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this root type. It runs
        /// for loaded and default configurations alike, so every new instance starts with four
        /// empty lists.
        /// </summary>
        public TorrolinConfiguration()
        {
            // Without this the four lists would be null, and the Add calls in
            // CreateDefaultConfiguration would throw NullReferenceException.
            InitMembers();
        }
        /// <summary>
        /// Kinds differ only by namespace and XPath. Two kinds can share an element name, as the
        /// Learner and Learners pairs do, and are then told apart by namespace or by an attribute
        /// test.
        /// </summary>
        public List<TorrolinMessageType> MessageTypes { get; set; }
        /// <summary>
        /// Three components by default. Each carries an EndPoint, a ConnectionType, a ServiceName
        /// and a MethodList, and the Names in that list are what routes call.
        /// </summary>
        public List<TorrolinComponent> Components { get; set; }
        /// <summary>
        /// The defaults hold twenty routes, one for each of the twenty default message kinds, and
        /// no two share a SourceMessageType.
        /// </summary>
        public List<TorrolinRoute> Routes { get; set; }
        /// <summary>
        /// Prefix-to-URI pairs. For each default pair, the URI equals the NamespaceRecognition of
        /// every default kind whose XPath uses that prefix.
        /// </summary>
        public List<TorrolinDefaultNamespace> DefaultNamespaces { get; set; }

        /// <summary>
        /// Guards the first load so only one thread reads or writes the file and builds the shared
        /// instance.
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// Shared instance built once per process; later calls return it without rereading the
        /// file, so edits to the file need a restart.
        /// </summary>
        private static TorrolinConfiguration _torrolinConfigurationLoaded;


        /// <summary>
        /// Lists start empty so a freshly built configuration can be filled with Add calls straight
        /// away.
        /// </summary>
        private void InitMembers()
        {
            // Assigning new lists drops whatever the properties held, so calling this on a filled
            // instance would empty it; only the constructor calls it.
            Components = new List<TorrolinComponent>();
            Routes = new List<TorrolinRoute>();
            MessageTypes = new List<TorrolinMessageType>();
            DefaultNamespaces = new List<TorrolinDefaultNamespace>();

        }

        /// <summary>
        /// Returns the process-wide configuration, loading it from file on first use or writing a
        /// default file when none exists.
        /// </summary>
        public static TorrolinConfiguration GetConfiguration()
        {

            // The lock is taken on every call, including after loading, so a thread that finds the
            // field set also sees the fully built object. Callers arriving during the first load
            // wait while it does its file I/O.
            lock (LockObject)
            {
                // Checked inside the lock, so two threads arriving together build the
                // configuration only once.
                if (_torrolinConfigurationLoaded == null)
                {
                    // A non-empty CONFIG_FILE_PATH app setting wins; otherwise Torrolin.config is
                    // looked for in the current directory, which depends on how the process was
                    // started.
                    string configFile = string.IsNullOrEmpty(ConfigurationManager.AppSettings[ConfigFilePath])
                                            ? Path.Combine(Environment.CurrentDirectory, ConfigFile)
                                            : ConfigurationManager.AppSettings[ConfigFilePath];
                    // File.Exists also returns false for a directory or for a path the process
                    // cannot access. Either case sends control to the default branch, which then
                    // tries to write at that same path.
                    if (File.Exists(configFile))
                    {
                        // A file that does not match this class's XML shape makes Deserialize
                        // throw, and nothing is stored, so the next call tries again.
                        XmlSerializer xser = new XmlSerializer(typeof(TorrolinConfiguration));
                        // The using block closes the read-only stream even when Deserialize
                        // throws, so a failed parse leaves no open handle on the file.
                        using (Stream stream = File.OpenRead(configFile))
                        {
                            // Whatever the file holds replaces the defaults completely. For
                            // example, a file with no Routes element gives an empty route list,
                            // not the twenty built-in routes.
                            _torrolinConfigurationLoaded =
                                (TorrolinConfiguration)xser.Deserialize(stream);
                        }
                    }
                    else
                    {
                        // The default is stored in memory before the file is written, so a failed
                        // write still leaves the default loaded for this process.
                        _torrolinConfigurationLoaded = CreateDefaultConfiguration();
                        // Only one of the two branches runs per load, so each branch builds its
                        // own serializer for the same type.
                        XmlSerializer xser = new XmlSerializer(typeof(TorrolinConfiguration));
                        // StreamWriter creates or overwrites the file; the directory must already
                        // exist or this throws.
                        using (TextWriter tw = new StreamWriter(configFile))
                        {
                            // Serialize writes the public list properties only; the constants and
                            // static fields of this class never reach the file. The written file
                            // is what the load branch reads on the next process start, so edits
                            // made there replace these defaults from then on.
                            xser.Serialize(tw, _torrolinConfigurationLoaded);
                        }
                    }

                }

            }
            // Read after the lock is released. Because the field is only assigned while it is
            // null, every later call returns this same instance.
            return _torrolinConfigurationLoaded;
        }

        /// <summary>
        /// Builds the built-in settings: message kinds, three components, routes, and the namespace
        /// prefixes used in the recognition paths.
        /// </summary>
        private static TorrolinConfiguration CreateDefaultConfiguration()
        {
            // Starts from the constructor with empty lists. The order of the Add calls below
            // becomes the order of entries in the written file.
            var configuration = new TorrolinConfiguration();
            // Each kind pairs a namespace with an XPath whose prefixes must match a Prefix in
            // DefaultNamespaces below, e.g. intuilms maps to the DMLMS schema.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LearnerUpdatePushRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Learner[@pushType='true']" });
            // Example: a Learner element with pushType="true" matches the push kind above and goes
            // to LPM PushLearnerUpdate. With pushType="false", or with no pushType at all, it
            // matches this pull kind and goes to LPM LearnerUpdate.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LearnerUpdatePullRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Learner[not(@pushType='true')]" });
            // Polling request and polling response both use a Learners element. Only the namespace
            // decides the direction: the intuilpm form goes to LMS and the intuilms form goes to
            // LPM.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LearnerUpdatePollingRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Learners" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LearnerUpdatePollingResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Learners" });
            // UseEnv and UsePerf are separate kinds that end at the same LMS Use method.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "UseEnvRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:UseEnv" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "UsePerfRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:UsePerf" });
            // The Authentication element appears in both namespaces. The intuilpm form is
            // AuthRequest and goes to LMS; the intuilms form below is AuthResponse and goes to
            // LPM.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "AuthRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Authentication" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "AuthResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Authentication" });
            // The only default kind whose route targets the TorrolinEngine component.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "RecommendationRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Recommendation" });
            // Matches only UseEnv in the intuilms namespace; a UsePerf element in intuilms matches
            // none of the default kinds.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "UseResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:UseEnv" });
            // Despite the Response name, this kind sits in the intuilpm namespace and is routed to
            // LMS. It differs from the push and pull kinds only by using intuilpm:Learner instead
            // of intuilms:Learner.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LearnerUpdateResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Learner" });
            // Lore is a pair: this intuilms response goes to LPM, and the intuilpm LoreRequest
            // further down goes to LMS, both under the method name Lore.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LoreResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Lore" });
            // TugResponse and TugDelayedResponse share the Tug element; the first needs a retVal
            // attribute, the second a Data child.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "TugResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Tug[@retVal]" });
            // The path needs a Data child under Tug, both in intuilms, and places no condition on
            // retVal.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "TugDelayedResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:Tug/intuilms:Data" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LoreRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Lore" });
            // Matches any intuilpm Tug element, with no attribute or child test.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "TugRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:Tug" });
            // LmsProfile pair: the intuilpm request goes to LMS and the intuilms response goes to
            // LPM, under one method name.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LmsProfileRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:LmsProfile" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LmsProfileResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:LmsProfile" });
            // LoMapping follows the same request and response split as LmsProfile.
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LoMappingRequest", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLPM.xsd", XPathRecognition = "/intuilpm:TORROLIN/intuilpm:LoMapping" });
            configuration.MessageTypes.Add(new TorrolinMessageType() { Name = "LoMappingResponse", NamespaceRecognition = "http://www.torrolin.eu/public/intui_DMLMS.xsd", XPathRecognition = "/intuilms:TORROLIN/intuilms:LoMapping" });
            // The Name values set by the three builders, LMS, LPM and TorrolinEngine, are the
            // strings used in DestinationComponentName below.
            configuration.Components.Add(GetDefaultLmsService());
            configuration.Components.Add(GetDefaultLpmService());
            configuration.Components.Add(GetDefaultTorrolinEngineService());
            // Each route names a message kind, a component by its Name and a method by its Name;
            // these strings must match entries defined in this configuration exactly.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LearnerUpdatePullRequest",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "LearnerUpdate"

            });
            // The only default route to PushLearnerUpdate. Pull requests and polling responses
            // both end at LPM LearnerUpdate instead.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LearnerUpdatePushRequest",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "PushLearnerUpdate"

            });
            // The polling request is an intuilpm Learners message sent to LMS LearnerUpdate; its
            // intuilms counterpart below comes back to LPM under the same method name.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LearnerUpdatePollingRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "LearnerUpdate"

            });
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LearnerUpdatePollingResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "LearnerUpdate"

            });
            // Requests from the profiling side go to LMS, and the matching responses go back to
            // LPM under the same method name.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "UseEnvRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "Use"

            });
            // Shares the LMS Use method with UseEnvRequest, so that one method receives both
            // message shapes.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "UsePerfRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "Use"

            });
            // Authentication runs as a pair: the request goes to LMS, and the response on the next
            // route returns to LPM.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "AuthRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "Authentication"

            });
            // The response half of the Authentication pair, sent to LPM's method of the same name.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "AuthResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "Authentication"

            });
            // The one intuilpm kind not sent to LMS. Every other default intuilpm kind goes to
            // LMS, and every intuilms kind goes to LPM.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "RecommendationRequest",
                DestinationComponentName = "TorrolinEngine",
                MethodNameToBeCall = "Recommendation"

            });
            // Returns UseEnv results to LPM Use. No default route exists for a UsePerf response.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "UseResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "Use"

            });
            // LMS LearnerUpdate receives both these responses and the polling requests routed
            // above.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LearnerUpdateResponse",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "LearnerUpdate"

            });
            // The Lore response goes to LPM, matching the LoreRequest route to LMS further down.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LoreResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "Lore"

            });
            // A Tug with a retVal attribute lands here, at the LPM Tug method.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "TugResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "Tug"

            });
            // Both Tug response kinds end at the same LPM Tug method.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "TugDelayedResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "Tug"

            });
            // The Lore request goes to LMS, the counterpart of the LoreResponse route above.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LoreRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "Lore"

            });
            // Any intuilpm Tug goes to LMS Tug; the two response kinds return to LPM Tug.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "TugRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "Tug"

            });
            // The LmsProfile request goes to LMS, and the next route brings the response to LPM.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LmsProfileRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "LmsProfile"

            });
            // The response half of the LmsProfile pair, sent to LPM under the same method name.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LmsProfileResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "LmsProfile"

            });
            // LoMapping follows the same request-to-LMS, response-to-LPM split.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LoMappingRequest",
                DestinationComponentName = "LMS",
                MethodNameToBeCall = "LoMapping"

            });
            // Last default route; it completes the one-route-per-kind set of twenty.
            configuration.Routes.Add(new TorrolinRoute()
            {
                SourceMessageType = "LoMappingResponse",
                DestinationComponentName = "LPM",
                MethodNameToBeCall = "LoMapping"

            });
            // Prefixes used by every XPathRecognition above; renaming one here breaks the paths
            // that use it.
            configuration.DefaultNamespaces.Add(new TorrolinDefaultNamespace() { Prefix = "intuilms", Value = "http://www.torrolin.eu/public/intui_DMLMS.xsd" });
            // The second and last default prefix. No default XPath uses any prefix beyond these
            // two.
            configuration.DefaultNamespaces.Add(new TorrolinDefaultNamespace() { Prefix = "intuilpm", Value = "http://www.torrolin.eu/public/intui_DMLPM.xsd" });
            // Returns twenty kinds, three components, twenty routes and two prefixes.
            // GetConfiguration stores this instance and writes it to the file.
            return configuration;
        }

        /// <summary>
        /// Engine component exposing only Recommendation, the route of RecommendationRequest.
        /// </summary>
        private static TorrolinComponent GetDefaultTorrolinEngineService()
        {
            // The engine has a single method. Its EndPoint names the local machine, and because
            // these values are written to the file on first run, a component hosted elsewhere
            // needs that file edited.
            return new TorrolinComponent()
                       {
                           Name = "TorrolinEngine",
                           EndPoint = "http://localhost:8733/Design_Time_Addresses/Torrolin.FakeComponents/TorrolinEngineService/",
                           ConnectionType = TorrolinComponentConnectionType.Wcf,
                           ServiceName = "ITorrolinEngineService",
                           MethodList = new List<TorrolinComponentService>()
                                    {
                                        new TorrolinComponentService()
                                            {
                                                // The [message] value with ValueIsConstant false
                                                // marks this parameter as filled from the message,
                                                // not sent as a literal.
                                                Name = "Recommendation",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            }
                                    }
                       };

        }

        /// <summary>
        /// LPM lists Recommendation and PushLearnerUpdate in addition to the seven methods LMS has;
        /// no default route calls Recommendation.
        /// </summary>
        private static TorrolinComponent GetDefaultLpmService()
        {
            // LPM has nine methods, each declared with the same shape: a String return and one
            // String parameter requestXml carrying the [message] marker.
            return new TorrolinComponent()
                       {
                           Name = "LPM",
                           EndPoint = "http://localhost:8733/Design_Time_Addresses/Torrolin.FakeComponents/LpmService/",
                           ConnectionType = TorrolinComponentConnectionType.Wcf,
                           ServiceName = "ILpmService",
                           MethodList = new List<TorrolinComponentService>()
                                    {
                                        new TorrolinComponentService()
                                            {
                                                // Routes pick methods by Name rather than by
                                                // position, so the order of this list does not
                                                // follow the order of the routes.
                                                Name = "LmsProfile",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                         new TorrolinComponentService()
                                            {
                                                Name = "LoMapping",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                         new TorrolinComponentService()
                                            {
                                                Name = "LearnerUpdate",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                          new TorrolinComponentService()
                                            {
                                                Name = "Use",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                           new TorrolinComponentService()
                                            {
                                                Name = "Lore",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                            new TorrolinComponentService()
                                            {
                                                Name = "Tug",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                            new TorrolinComponentService()
                                            {
                                                Name = "Recommendation",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                        new TorrolinComponentService()
                                            {
                                                Name = "PushLearnerUpdate",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                        new TorrolinComponentService()
                                            {
                                                Name = "Authentication",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            }
                                    }
                       };

        }

        /// <summary>
        /// LMS receives every request kind routed from the profiling side; each routed method name
        /// has an entry here.
        /// </summary>
        private static TorrolinComponent GetDefaultLmsService()
        {
            // LMS has seven methods, each in the same single-parameter String shape as LPM's, with
            // requestXml taking the [message] marker.
            return new TorrolinComponent()
                       {
                           Name = "LMS",
                           EndPoint = "http://localhost:8733/Design_Time_Addresses/Torrolin.FakeComponents/LmsService/",
                           ConnectionType = TorrolinComponentConnectionType.Wcf,
                           ServiceName = "ILmsService",
                           MethodList = new List<TorrolinComponentService>()
                                    {
                                        new TorrolinComponentService()
                                            {
                                                // This entry receives the LmsProfileRequest route.
                                                // Its parameter, like every other one here, is
                                                // marked as filled from the message.
                                                Name = "LmsProfile",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                         new TorrolinComponentService()
                                            {
                                                Name = "LoMapping",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                         new TorrolinComponentService()
                                            {
                                                Name = "LearnerUpdate",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                          new TorrolinComponentService()
                                            {
                                                Name = "Use",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                           new TorrolinComponentService()
                                            {
                                                Name = "Lore",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                            new TorrolinComponentService()
                                            {
                                                Name = "Tug",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            },
                                        new TorrolinComponentService()
                                            {
                                                Name = "Authentication",
                                                ReturnType="String",
                                                ParamList=new List<TorrolinServiceMethodParameter>()
                                                              { new TorrolinServiceMethodParameter() 
                                                                  {Name="requestXml" ,Type="String",Value="[message]",ValueIsConstant=false}}

                                            }
                                    }
                       };

        }
    }
}
