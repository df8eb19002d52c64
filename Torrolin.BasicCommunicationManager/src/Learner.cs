/*
 * Learner is an empty data contract; serialization writes its name and namespace alone.
 */
namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Learner", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Learner   {

        public Learner()         {
        }
    }
}
