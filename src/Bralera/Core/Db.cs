using Bralera.Data;

namespace Bralera.Core
{
    /// <summary>Entry point to the database: a new context on the named connection.</summary>
    public static class Db
    {
        public static IDbContext Context()
        {
            return new DbContext();
        }

        public static IDbContext Context(string connectionName)
        {
            return new DbContext(connectionName);
        }
    }
}
