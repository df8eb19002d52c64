using System.Data;
using NHibernate.Connection;

namespace Torrolin.BasicCommunicationManager.Services
{
    public class SqLiteInMemoryConnectionProvider : DriverConnectionProvider
    {
        public static IDbConnection Connection = null;
        public override IDbConnection GetConnection()
        {
            return Connection ?? (Connection = base.GetConnection());
        }

        public override void CloseConnection(IDbConnection conn)
        {
            return;
        }
    }
}
