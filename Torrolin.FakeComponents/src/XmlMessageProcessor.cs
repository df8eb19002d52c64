/*
 * Parses XML text or a stream into an XmlDocument, and the stream overload reads all content as
 * text before passing it to the string overload.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace Torrolin.FakeComponents
{
    public class XmlMessageProcessor
    {
        public static System.Xml.XmlDocument Load(String contentXml)
        {
            XmlDocument xmlResponseDocument = new XmlDocument();
            
            using (
                XmlReader xmlReader =
                    XmlReader.Create(new StringReader(contentXml),
                                     new XmlReaderSettings()
                                         {
                                             XmlResolver = null, // Prevents XML_EXTERNAL_ENTITY_PARSING,
                                             ProhibitDtd = false,
                                             ValidationType = System.Xml.ValidationType.None,
                                         }))
            {
                // The reader and the document both have no resolver, so external entities are not
                // resolved, though a DTD itself is still accepted.
                xmlResponseDocument.XmlResolver = null;
                xmlResponseDocument.Load(xmlReader);
            }
            return xmlResponseDocument;
        }

        public static System.Xml.XmlDocument Load(Stream contentXml)
        {
            
            StreamReader sr = new StreamReader(contentXml);
            string content = sr.ReadToEnd();
            // Closing the reader also closes the caller's stream, so the stream cannot be read
            // again afterwards.
            sr.Close();

            return Load(content);
        }
    }
}
