/*
 * Lore is a data contract without members, naming only its element and namespace.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Lore", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Lore   {

        public Lore()         {
        }
    }
}
