using Bralera.Data;

namespace Bralera.Core
{
    /// <summary>New document keys (see ServiceBase.StoreKeyWithType).</summary>
    public static class NewKey
    {
        public static string StoreKeyWithType(IDbContext db, string prefix, string format, int length, string table, string column)
        {
            return new ServiceBase().StoreKeyWithType(db, prefix, format, length, table, column);
        }
    }
}
