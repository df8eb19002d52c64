/*
 * Hands NHibernate one process-wide connection, reused and never closed, so an in-memory SQLite
 * database survives between sessions.
 */
using System.Data.Common;
using NHibernate.Connection;

namespace Torrolin.BasicCommunicationManager.Services
{
    public class SqLiteInMemoryConnectionProvider : DriverConnectionProvider
    {
        public static DbConnection Connection = null;
        public override DbConnection GetConnection()
        {
            // The first call opens and stores the connection; every later call returns the stored
            // one.
            return Connection ?? (Connection = base.GetConnection());
        }

        public override void CloseConnection(DbConnection conn)
        {
            return;
        }
    }
}
