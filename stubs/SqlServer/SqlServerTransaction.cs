// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// A MySqlConnector transaction whose Connection is the stand-in connection.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerTransaction : DbTransaction
    {
        readonly SqlServerConnection connection;
        internal readonly MySqlTransaction Inner;

        internal SqlServerTransaction(SqlServerConnection connection, MySqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            get { return Inner.IsolationLevel; }
        }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
