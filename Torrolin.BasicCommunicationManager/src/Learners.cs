/*
 * An empty data contract for Learners, carrying an element name and namespace but no fields.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Learners", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Learners   {

        public Learners()         {
        }
    }
}
