/*
 * Holds the settings of a route: a source message type name, a destination component and the
 * method to call on it, an asynchronous flag, an XSLT string, recognition strings of the same
 * kinds as on TorrolinMessageType, a list of method parameters and a fixed response string. The
 * constructor's only work is creating an empty parameter list. Every other member starts at null
 * or false and is a plain stored value with no checks.
 */
using System;
using System.Collections.Generic;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    [Serializable]
    public class TorrolinRoute
    {
        /// <summary>
        /// Defaults to false until a caller sets it.
        /// </summary>
        private bool _AsynchronousCall;
        /// <summary>
        /// Holds a message type name as a string, not an TorrolinMessageType reference, so it must
        /// match that type's Name.
        /// </summary>
        private string _SourceMessageType;
        private string _DestinationComponentName;
        private string _MethodNameToBeCall;
        private string _XsltTransformation;

        /// <summary>
        /// These recognition fields are independent of the ones on TorrolinMessageType; nothing
        /// here copies values between them or keeps them in step.
        /// </summary>
        private string _XPathRecognition;
        private string _NamespaceRecognition;
        private string _DtdRecognition;
        private string _SchemaRecognition;
        private List<TorrolinServiceMethodParameter> _ParamList;

        private string _FixedResponse;


        /// <summary>
        /// Runs InitMembers so ParamList is non-null right after construction and callers can Add
        /// to it without a check; the public setter can still replace it with null later.
        /// </summary>
        public TorrolinRoute()
        {
            InitMembers();
        }

        private void InitMembers()
        {
            ParamList = new List<TorrolinServiceMethodParameter>();
        }

        public bool AsynchronousCall
        {
            get { return _AsynchronousCall; }
            set { _AsynchronousCall = value; }
        }

        public string SourceMessageType
        {
            get { return _SourceMessageType; }
            set { _SourceMessageType = value; }
        }

        public string DestinationComponentName
        {
            get { return _DestinationComponentName; }
            set { _DestinationComponentName = value; }
        }

        public string MethodNameToBeCall
        {
            get { return _MethodNameToBeCall; }
            set { _MethodNameToBeCall = value; }
        }

        public string XsltTransformation
        {
            get { return _XsltTransformation; }
            set { _XsltTransformation = value; }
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

        public List<TorrolinServiceMethodParameter> ParamList
        {
            get { return _ParamList; }
            set { _ParamList = value; }
        }

        public string FixedResponse
        {
            get { return _FixedResponse; }
            set { _FixedResponse = value; }
        }
    }
}
