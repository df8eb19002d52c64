/*
 * LmsProfile is declared as a data contract with no members to serialize.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="LmsProfile", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class LmsProfile   {

        public LmsProfile()         {
        }
    }
}
