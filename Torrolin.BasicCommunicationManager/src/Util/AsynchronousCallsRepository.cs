/*
 * Holds a static in-memory DataTable named AsynchronousCalls with MessageId and
 * CallbackMessageType string columns. The static constructor builds it before the class is first
 * used.
 */
using System.Data;

namespace Torrolin.BasicCommunicationManager.Util
{
    public class AsynchronousCallsRepository
    {
        static AsynchronousCallsRepository()
        {
            CreateTableRepository();
        }

        private static DataTable _asynchronousCalls;
        private static void CreateTableRepository()
        {
            _asynchronousCalls = new DataTable("AsynchronousCalls");
            _asynchronousCalls.Columns.Add("MessageId", typeof(string));
            _asynchronousCalls.Columns.Add("CallbackMessageType", typeof (string));

        }
    }
}
