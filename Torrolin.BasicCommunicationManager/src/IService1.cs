/*
 * Declares a service contract with one operation, DoWork, taking and returning nothing.
 */
namespace Torrolin.BasicCommunicationManager
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IService1
    {
        [OperationContract]
        void DoWork();
    }
}
