/*
 * Implements IService1 with a DoWork method that does nothing when called.
 */
namespace Torrolin.BasicCommunicationManager
{
    public class Service1 : IService1
    {
        public void DoWork()
        {
        }

    }
}
