using System;
using System.Collections.Generic;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// Plain data carried in the configuration file; XmlSerializer writes and reads it through the
    /// public parameterless constructor and public properties.
    /// </summary>
    [Serializable]
    public class TorrolinComponent
    {


        public TorrolinComponent()
        {
            InitMembers();
        }
        /// <summary>
        /// Name used to identify the component, i.e. TorrolinEngine or LPM or LMS
        /// </summary>
        public string Name { get; set; }
        public string InitMethodCall { get; set; }
        public string CloseMethodCall { get; set; }
        /// <summary>
        /// Service endpoint url. i.e. http://localhost:
        /// </summary>
        public string EndPoint { get; set; }
        /// <summary>
        /// Name of the service to be called
        /// </summary>
        public string ServiceName { get; set; }




        public TorrolinComponentConnectionType ConnectionType { get; set; }
        /// <summary>
        /// List of desired methods within the service
        /// </summary>
        public List<TorrolinComponentService> MethodList { get; set; }



        /// <summary>
        /// Starts with an empty list so a component read or created without methods still has a
        /// list to enumerate.
        /// </summary>
        private void InitMembers()
        {
            MethodList = new List<TorrolinComponentService>();

        }

    }
}
