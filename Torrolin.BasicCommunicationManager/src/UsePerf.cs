namespace Torrolin.BasicCommunicationManager {
    using System.Runtime.Serialization;

    [DataContractAttribute(Name="UsePerf", Namespace="http://www.torrolin.eu/public/intui_DMLMS.xsd")]
    public class UsePerf   {

        public UsePerf()         {
        }
    }
}
