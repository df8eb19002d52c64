/*
 * Answers LSO store and fetch requests. StoreLso reads the first Lso element, in the LPM namespace
 * or with no namespace, and sends an LsoResponse for it through a newly created
 * CommunicationManagerGateway. Whether or not an Lso element is found, the reply is "OK", or
 * "Error: ..." when an exception occurs. GetLso always returns the same constant file. Progress
 * strings are stored under "LsoRepositoryService" and published to NotificationService; there is
 * no per-instance event.
 */
namespace Torrolin.FakeComponents
{
    using System;
    using System.Security;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using Torrolin.FakeComponents.Services;
    using System.Xml;
    using System.IO;
    using System.Text;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LsoRepositoryService : ILsoRepositoryService
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public Stream StoreLso(Stream request)
        {
            Log.Info("LsoRepositoryService.StoreLso");
            Console.WriteLine("{0} INI LsoRepositoryService.StoreLso", DateTime.Now);
            this.OnNotification(String.Format("{0} INI LsoRepositoryService.StoreLso", DateTime.Now));
            try
            {
                XmlDocument xmlDocument = XmlMessageProcessor.Load(request);

                XmlNamespaceManager namespaceManager = this.CreateXmlNamespaceManager(xmlDocument);
                // Unprefixed names in the second alternative match only elements without a
                // namespace, which lets the service accept both document forms.
                var lso = xmlDocument.SelectSingleNode("/intuilpm:TORROLIN/intuilpm:Lso | /TORROLIN/Lso", namespaceManager);
                if (lso != null && lso.Attributes != null)
                {
                    // The request's mId is not read. For Lso uId="u1" rId="r1", the response is
                    // LsoResponse mId=<new Guid> uId="u1" rId="r1" lsoFileUri="getLsoUri".
                    string rId = lso.Attributes["rId"].Value;
                    string uId = lso.Attributes["uId"].Value;

                    string message =
                        String.Format(@"<intuilsr:TORROLIN xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance""
                                 xsi:schemaLocation=""http://www.torrolin.eu/public/intui_DMLsoRepo.xsd http://www.torrolin.de/public/intui_DMLsoRepo.xsd""
                                 xmlns:intuilsr=""http://www.torrolin.eu/public/intui_DMLsoRepo.xsd"">    
                                    <intuilsr:LsoResponse mId=""{0}"" uId=""{1}"" rId=""{2}"" lsoFileUri=""{3}""/>
                                </intuilsr:TORROLIN>", Guid.NewGuid(), SecurityElement.Escape(uId), SecurityElement.Escape(rId), "getLsoUri");
                    // The gateway is created for this one call and is not kept in a field.
                    var communicationManagerGateway = new CommunicationManagerGateway();
                    communicationManagerGateway.SendMessage(message);
                }

                // Reached with or without a matching Lso element, so a request without one is
                // still acknowledged with "OK".
                Console.WriteLine("{0} END LsoRepositoryService.StoreLso", DateTime.Now);
                this.OnNotification(String.Format("{0} END LsoRepositoryService.StoreLso", DateTime.Now));
                return this.GetResponseXmlFromString("OK");
            }
            catch (Exception exc)
            {
                Console.WriteLine("{0} END LsoRepositoryService.StoreLso: {1}", DateTime.Now, exc.Message);
                this.OnNotification(String.Format("{0} END LsoRepositoryService.StoreLso: ERROR {1}", DateTime.Now, exc.Message));
                return this.GetResponseXmlFromString(String.Format("Error: {0}", exc.Message));
            }
        }

        /// <summary>
        /// itemId is not used; every call returns the same document.
        /// </summary>
        public Stream GetLso(string itemId)
        {
            return this.GetStreamFromString("<file>FILE WITH CONTENTS</file>");
        }

        protected virtual void OnNotification(string notification)
        {
            MessageRepository.SaveMessage(notification, "LsoRepositoryService");
            NotificationService.PublishNotification(notification);
        }

        private Stream GetResponseXmlFromString(string response)
        {
            try
            {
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
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Registers the intuilpm prefix, which the Lso lookup in StoreLso needs.
        /// </summary>
        private XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
            namespaceManager.AddNamespace("intuilpm", "http://www.torrolin.eu/public/intui_DMLPM.xsd");
            return namespaceManager;
        }

    }

}
