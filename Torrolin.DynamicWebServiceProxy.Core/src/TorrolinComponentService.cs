using System;
using System.Collections.Generic;

namespace Torrolin.DynamicWebServiceProxy.Core.Entities
{
    /// <summary>
    /// One callable method of a component, with the parameters and return type it is invoked with.
    /// </summary>
    [Serializable]
    public class TorrolinComponentService
    {
        public TorrolinComponentService()
        {
            InitMembers();
        }


        /// <summary>
        /// Parameter list starts empty rather than null, so a method with no parameters can still
        /// be enumerated.
        /// </summary>
        private void InitMembers()
        {
            ParamList = new List<TorrolinServiceMethodParameter>();

        }

        /// <summary>
        /// Name of the method
        /// </summary>
        public string Name { get; set; }
        public string ContentType { get; set; }
        /// <summary>
        /// List of method´s parameters
        /// </summary>
        public List<TorrolinServiceMethodParameter> ParamList { get; set; }
        /// <summary>
        /// Method´s return type
        /// </summary>
        public string ReturnType { get; set; }
    }
}
