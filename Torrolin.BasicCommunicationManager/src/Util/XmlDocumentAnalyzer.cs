/*
 * Decides whether a parsed XML document fits a message type or a route by checking up to four
 * recognition criteria. These are a namespace used by any element, the DOCTYPE system identifier,
 * an xsi schema location on the root element, and an XPath that must select a node. The class can
 * also read a single value by XPath. Every check resolves prefixes through the namespace manager
 * built by CreateXmlNamespaceManager, which merges the root element's declarations with the
 * configured default namespaces. Both match methods apply the same criteria in the same order and
 * differ only in where the criteria come from.
 */
namespace Torrolin.BasicCommunicationManager.Util
{
    using System;
    using System.Linq;
    using System.Xml;

    /// <summary>
    /// Class to analyze an xml document according to a set of recognition properties 
    /// for a Route or MessageType.
    /// </summary>
    public class XmlDocumentAnalyzer
    {
        /// <summary>
        /// Criteria are combined with AND. match stays null until some criterion is configured, and
        /// each later criterion is evaluated only while match is null or true, because &amp;&amp;
        /// short-circuits. A message type with no criteria never matches. Example: namespace set
        /// and found, DTD empty, XPath set but selecting nothing gives true, then skipped, then
        /// false, so the result is false.
        /// </summary>
        public bool XmlDocumentMessageTypeMatch(XmlDocument xmlDocument, Torrolin.DynamicWebServiceProxy.Core.Entities.TorrolinMessageType messageType)
        {
            XmlNamespaceManager xmlNamespaceManager = CreateXmlNamespaceManager(xmlDocument);

            bool? match = null;

            if (!String.IsNullOrEmpty(messageType.NamespaceRecognition))
                match = XmlDocumentMatchesNamespace(messageType.NamespaceRecognition, xmlDocument);

            if (!String.IsNullOrEmpty(messageType.DtdRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesDocumentTypeDefinition(messageType.DtdRecognition, xmlDocument);

            if (!String.IsNullOrEmpty(messageType.SchemaRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesSchema(messageType.SchemaRecognition, xmlNamespaceManager, xmlDocument);

            if (!String.IsNullOrEmpty(messageType.XPathRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesXPath(messageType.XPathRecognition, xmlDocument, xmlNamespaceManager);

            return match != null && match.Value;
        }

        /// <summary>
        /// Same combination rules as XmlDocumentMessageTypeMatch, applied to the route's
        /// recognition values; changing one method does not change the other.
        /// </summary>
        public bool XmlDocumentRouteMatch(XmlDocument xmlDocument, Torrolin.DynamicWebServiceProxy.Core.Entities.TorrolinRoute route)
        {
            XmlNamespaceManager xmlNamespaceManager = CreateXmlNamespaceManager(xmlDocument);

            bool? match = null;

            if (!String.IsNullOrEmpty(route.NamespaceRecognition))
                match = XmlDocumentMatchesNamespace(route.NamespaceRecognition, xmlDocument);

            if (!String.IsNullOrEmpty(route.DtdRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesDocumentTypeDefinition(route.DtdRecognition, xmlDocument);

            if (!String.IsNullOrEmpty(route.SchemaRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesSchema(route.SchemaRecognition, xmlNamespaceManager, xmlDocument);

            if (!String.IsNullOrEmpty(route.XPathRecognition))
                match = (match == null || match.Value) && XmlDocumentMatchesXPath(route.XPathRecognition, xmlDocument, xmlNamespaceManager);

            return match != null && match.Value;
        }

        /// <summary>
        /// Returns the Value of the first node the XPath selects, evaluated from the document
        /// element. It returns an empty string when the XPath is empty, there is no root, nothing
        /// is selected, or evaluation throws (for example on an undeclared prefix). XmlNode.Value
        /// is null for element nodes, so the XPath must select an attribute or text node to get
        /// text back.
        /// </summary>
        public static string GetXPathNodeValue(string nodeXPath, XmlDocument xmlDocument)
        {
            XmlNamespaceManager xmlNamespaceManager = CreateXmlNamespaceManager(xmlDocument);

            if (String.IsNullOrEmpty(nodeXPath))
                return string.Empty;

            if (xmlDocument.DocumentElement != null)
            {
                try
                {
                    XmlNode node = xmlDocument.DocumentElement.SelectSingleNode(nodeXPath, xmlNamespaceManager);
                    if (node != null)
                        return node.Value;
                }
                catch (Exception)
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns true as soon as the XPath selects any node. An invalid expression or undeclared
        /// prefix is swallowed and counts as no match.
        /// </summary>
        private static bool XmlDocumentMatchesXPath(
            string recognitionXPath,
            XmlDocument xmlDocument,
            XmlNamespaceManager xmlNamespaceManager)
        {
            if (String.IsNullOrEmpty(recognitionXPath))
                return false;

            if (xmlDocument.DocumentElement != null)
            {
                try
                {
                    XmlNode node = xmlDocument.DocumentElement.SelectSingleNode(recognitionXPath, xmlNamespaceManager);
                    if (node != null)
                        return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the DOCTYPE's SystemId. A document with no
        /// DOCTYPE, or one without a system identifier, never matches.
        /// </summary>
        private static bool XmlDocumentMatchesDocumentTypeDefinition(string documentTypeDefinition, XmlDocument xmlDocument)
        {
            if (String.IsNullOrEmpty(documentTypeDefinition))
                return false;

            return (xmlDocument.DocumentType != null
                && !String.IsNullOrEmpty(xmlDocument.DocumentType.SystemId)
                && documentTypeDefinition == xmlDocument.DocumentType.SystemId);
        }

        private static bool XmlDocumentMatchesSchema(
                                string recognitionSchema,
                                XmlNamespaceManager xmlNamespaceManager,
                                XmlDocument xmlDocument)
        {
            if (String.IsNullOrEmpty(recognitionSchema))
                return false;

            // Uses whatever prefix the manager holds for the XML Schema instance namespace, taken
            // from the root element or the configured defaults. Without a non-empty prefix the
            // check is false. When noNamespaceSchemaLocation is present, only its exact value is
            // compared.
            string xsiPrefix = xmlNamespaceManager.LookupPrefix("http://www.w3.org/2001/XMLSchema-instance");
            if (!string.IsNullOrEmpty(xsiPrefix) && xmlDocument.DocumentElement != null)
            {
                XmlNode noNamespaceSchemaLocationAttributeNode = xmlDocument.DocumentElement.SelectSingleNode(
                                                                            "@" + xsiPrefix + ":noNamespaceSchemaLocation",
                                                                            xmlNamespaceManager);
                if (noNamespaceSchemaLocationAttributeNode == null)
                {
                    // look for the schemaLocation attribute
                    XmlNode schemaLocationAttributeNode =
                        xmlDocument.DocumentElement.SelectSingleNode(
                            "@" + xsiPrefix + ":schemaLocation",
                            xmlNamespaceManager);

                    if (schemaLocationAttributeNode != null)
                    {
                        string schemaLocation = schemaLocationAttributeNode.Value;

                        // Split() with no arguments breaks on whitespace, so "urn:a a.xsd urn:b
                        // b.xsd" yields namespaces and locations alternately. Only tokens ending
                        // in .xsd are compared, exactly, so "b.xsd" matches but "B.xsd" or a full
                        // path does not.
                        string[] schemaLocationParts =
                            schemaLocation.Split();

                        return schemaLocationParts
                            .Where(part => part.EndsWith(".xsd"))
                            .Any(part => part == recognitionSchema);
                    }
                }
                else
	            {
                    if (noNamespaceSchemaLocationAttributeNode.Value == recognitionSchema)
                        return true;
                }
            }

            return false;
        }

        private static bool XmlDocumentMatchesNamespace(string recognitionNamespace,
                                                XmlDocument xmlDocument)
        {
            if (String.IsNullOrEmpty(recognitionNamespace))
                return false;

            // Searches every element in the document, not only the root; attributes in the
            // namespace do not count. The value sits inside single quotes, so a value containing
            // an apostrophe makes the expression invalid, and that exception is not caught here.
            XmlNode namespaceMatchNode = xmlDocument.SelectSingleNode("//*[namespace-uri()='"
                                                                   + recognitionNamespace
                                                                   + "']");
            return namespaceMatchNode != null;
        }

        public static XmlNamespaceManager CreateXmlNamespaceManager(XmlDocument xmlDocument)
        {
            var xmlNamespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);

            //
            // let see if we have the prefixes if not adding them
            //
            var documentElementNode = xmlDocument.SelectSingleNode("/*");

            if (documentElementNode != null && documentElementNode.Attributes != null)
            {
                foreach (XmlAttribute attr in documentElementNode.Attributes)
                {
                    // The root's default namespace is bound to the empty prefix and also to "_"
                    // and "defns1". XPath 1.0 never applies a default namespace to unprefixed
                    // names, so an expression such as "/_:root/_:item" is needed to reach those
                    // elements. Only declarations on the root element are read.
                    if (attr.Name == "xmlns")
                    {
                        xmlNamespaceManager.AddNamespace(string.Empty, attr.Value);
                        xmlNamespaceManager.AddNamespace("_", attr.Value);
                        xmlNamespaceManager.AddNamespace("defns1", attr.Value);
                    }

                    // A declaration such as xmlns:xsi has Prefix "xmlns" and LocalName "xsi", so
                    // each prefixed declaration is copied under its own prefix.
                    if (attr.Prefix == "xmlns")
                        xmlNamespaceManager.AddNamespace(attr.LocalName, attr.Value);
                }
            }

            //
            // now let's add the configured default prefixes
            var torrolinConfiguration = Torrolin.DynamicWebServiceProxy.Core.Entities.TorrolinConfiguration.GetConfiguration();

            // Configured defaults fill only prefixes that are still free, so the document's own
            // bindings win. Where is evaluated lazily during the loop, so if the configuration
            // repeats a prefix, only the first entry is added.
            foreach (Torrolin.DynamicWebServiceProxy.Core.Entities.TorrolinDefaultNamespace defaultNamespace in
                torrolinConfiguration.DefaultNamespaces.Where(defaultNamespace => !xmlNamespaceManager.HasNamespace(defaultNamespace.Prefix)))
            {
                xmlNamespaceManager.AddNamespace(defaultNamespace.Prefix, defaultNamespace.Value);
            }

            return xmlNamespaceManager;
        }
    }
}
