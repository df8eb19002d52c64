/*
 * Serves a Recommendation endpoint in which each call records start and end events and replies OK
 * without reading the request. OnNotification stores each event in MessageRepository, raises the
 * Notification event, then publishes the event through NotificationService. InitializeServices
 * runs MessageRepository.Initialize.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Text;
using System.Xml;
using Torrolin.FakeComponents.Services;
using log4net;

namespace Torrolin.FakeComponents
{
    /// <summary>
    /// WCF creates a new instance for each call and lets calls run concurrently. As a result, the
    /// Notification event is raised only to handlers attached to the instance serving that call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerCall,ConcurrencyMode=ConcurrencyMode.Multiple)]
    public class TorrolinEngineService:ITorrolinEngineService
    {
        public delegate void EngineNotification(string notification);
        public event EngineNotification Notification;

        protected virtual void OnNotification(string notification)
        {
            MessageRepository.SaveMessage(notification, "Engine");

            // The handler is copied to a local first so that an unsubscribe between the null check
            // and the call cannot cause a NullReferenceException.
            var handler = Notification;
            if (handler != null)
                handler(notification);

            NotificationService.PublishNotification(notification);
        }

        public Stream Recommendation(Stream requestXml)
        {
            Console.WriteLine("{0} INI TorrolinEngineService.Recommendation",DateTime.Now);
            OnNotification(String.Format("{0} INI TorrolinEngineService.Recommendation", DateTime.Now));
            Console.WriteLine("{0} END TorrolinEngineService.Recommendation",DateTime.Now);
            OnNotification(String.Format("{0} END TorrolinEngineService.Recommendation", DateTime.Now));
            return GetStreamFromString(GetResponseFromString("OK"));
        }

        private string GetResponseFromString(string response)
        {
            try
            {
                new XmlDocument().LoadXml(response);
                return response;
            }
            catch (Exception)
            {
                // Non-XML text is inserted as is, so "OK" yields
                // <TORROLIN><ResponseText>OK</ResponseText></TORROLIN>.
                return string.Format(@"<?xml version=""1.0"" encoding=""utf-8""?><TORROLIN><ResponseText>{0}</ResponseText></TORROLIN>", response);
            }
        }
        private Stream GetStreamFromString(string value)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(value));
        }

        public void InitializeServices()
        {
            MessageRepository.Initialize();
        }
        
    }
}
