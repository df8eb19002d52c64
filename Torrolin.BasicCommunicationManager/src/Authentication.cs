/*
 * An empty data contract: Authentication serializes with a name and namespace but no members.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Authentication", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Authentication   {

        public Authentication()         {
        }
    }
}
