namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="Tug", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class Tug   {

        public Tug()         {
        }
    }
}
