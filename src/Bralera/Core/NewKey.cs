/*
 * Gives a text's MD5 as upper-case hex, and passes key requests to ServiceBase, which reads the
 * highest stored key on a context of its own rather than on db.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Bralera.Data;

namespace Bralera.Core
{
    /// <summary>Keys and hashes.</summary>
    public static class NewKey
    {
        /// <summary>The MD5 of the UTF-8 text as 32 hex digits (upper case).</summary>
        public static string GetMd5HashStr(string text)
        {
            // A null text is hashed as an empty one, so null and "" give the same digest.
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("X2")));
        }
        public static string StoreKeyWithType(IDbContext db, string prefix, string format, int length, string table, string column)
        {
            return new ServiceBase().StoreKeyWithType(db, prefix, format, length, table, column);
        }
    }
}
