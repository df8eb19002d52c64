/*
 * An empty data contract named LoMapping; the serializer writes no members for it.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="LoMapping", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class LoMapping   {

        public LoMapping()         {
        }
    }
}
