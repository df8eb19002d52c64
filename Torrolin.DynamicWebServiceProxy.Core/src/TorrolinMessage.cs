/*
 * Groups an XmlDocument, a message type, a route and a content string into one mutable object.
 * Each property only stores and returns its field, so nothing here keeps Content and XmlDocument
 * in step or checks that Route fits MessageType.
 */
using System.Xml;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    public class TorrolinMessage
    {
        private XmlDocument _XmlDocument;
        private TorrolinMessageType _MessageType;
        private TorrolinRoute _Route;
        private string _Content;

        public XmlDocument XmlDocument
        {
            get { return _XmlDocument; }
            set { _XmlDocument = value; }
        }

        public TorrolinMessageType MessageType
        {
            get { return _MessageType; }
            set { _MessageType = value; }
        }

        public TorrolinRoute Route
        {
            get { return _Route; }
            set { _Route = value; }
        }

        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }
    }
}
