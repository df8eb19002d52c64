/*
 * Describes a kind of message by a name and a set of strings: recognition criteria (XPath,
 * namespace, DTD, schema), an XSLT transformation and three XPath expressions for a message id, a
 * responses endpoint and a responses message id. Every property just stores and returns its
 * backing field. No expression is parsed or checked here, and unset values stay null.
 */
using System;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// Serializable lets the runtime's field-based serializers store the private fields by name, so
    /// renaming or retyping a field changes the stored shape and can break reading data written
    /// earlier.
    /// </summary>
    [Serializable]
    public class TorrolinMessageType
    {
        private string _Name;
        private string _XPathRecognition;
        private string _NamespaceRecognition;
        private string _DtdRecognition;
        private string _SchemaRecognition;
        private string _XsltTransformation;
        /// <summary>
        /// The three XPath values below are kept as raw expression strings; nothing in this class
        /// evaluates them against a message.
        /// </summary>
        private string _XPathMessageIdValue;
        private string _XPathResponsesEndpointValue;
        private string _XPathResponsesMessageIdValue;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string XPathRecognition
        {
            get { return _XPathRecognition; }
            set { _XPathRecognition = value; }
        }

        public string NamespaceRecognition
        {
            get { return _NamespaceRecognition; }
            set { _NamespaceRecognition = value; }
        }

        public string DtdRecognition
        {
            get { return _DtdRecognition; }
            set { _DtdRecognition = value; }
        }

        public string SchemaRecognition
        {
            get { return _SchemaRecognition; }
            set { _SchemaRecognition = value; }
        }

        public string XsltTransformation
        {
            get { return _XsltTransformation; }
            set { _XsltTransformation = value; }
        }

        public string XPathMessageIdValue
        {
            get { return _XPathMessageIdValue; }
            set { _XPathMessageIdValue = value; }
        }

        public string XPathResponsesEndpointValue
        {
            get { return _XPathResponsesEndpointValue; }
            set { _XPathResponsesEndpointValue = value; }
        }

        public string XPathResponsesMessageIdValue
        {
            get { return _XPathResponsesMessageIdValue; }
            set { _XPathResponsesMessageIdValue = value; }
        }
    }
}
