using System.Data;
using NHibernate.Connection;

namespace Torrolin.FakeComponents.Services
{
    /// <summary>
    /// Hands out one shared connection for the whole process, so an in-memory SQLite database
    /// survives between sessions.
    /// </summary>
    public class SqLiteInMemoryConnectionProvider : DriverConnectionProvider
    {
        public static IDbConnection Connection = null;

        public override IDbConnection GetConnection()
        {
            // The first call opens the connection and every later call reuses it; this check is
            // not synchronised.
            return Connection ?? (Connection = base.GetConnection());
        }

        public override void CloseConnection(IDbConnection conn)
        {
            //don't close it because when the connection is closed it looses all the sessions include the one set for the tests.
        }
    }
}
