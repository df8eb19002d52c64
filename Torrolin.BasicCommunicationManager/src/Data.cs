/*
 * Data is a data contract with no members, so only its element name serializes.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Data", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Data   {

        public Data()         {
        }
    }
}
