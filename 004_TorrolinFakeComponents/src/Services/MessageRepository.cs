using Castle.ActiveRecord;

namespace Torrolin.FakeComponents.Services
{
    /// <summary>
    /// Static holder whose SaveMessage keeps nothing, so notifications passed to it are dropped.
    /// </summary>
    public class MessageRepository 
    {
        static bool _initialized = false;

        public static void Initialize()
        {
            _initialized = true;
        }

        private MessageRepository()
        {
        }

        public static void SaveMessage(string message, string serviceName)
        {
        }       
    }
}
