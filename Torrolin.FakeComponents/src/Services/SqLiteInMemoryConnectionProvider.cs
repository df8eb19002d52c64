using System.Data.Common;
using NHibernate.Connection;

namespace Torrolin.FakeComponents.Services
{
    /// <summary>
    /// Hands out one shared connection for the whole process, so an in-memory SQLite database
    /// survives between sessions.
    /// </summary>
    public class SqLiteInMemoryConnectionProvider : DriverConnectionProvider
    {
        public static DbConnection Connection = null;

        public override DbConnection GetConnection()
        {
            // The first call opens the connection and every later call reuses it; this check is
            // not synchronised.
            return Connection ?? (Connection = base.GetConnection());
        }

        public override void CloseConnection(DbConnection conn)
        {
            //don't close it because when the connection is closed it looses all the sessions include the one set for the tests.
        }
    }
}
