using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// Call records the telephony platforms push (table sms_CallInfoList): call-centre calls
    /// (CallInfoSource customer) and privacy-number calls of technicians (worker).
    /// </summary>
    public class sms_CallInfoListService : ServiceBase
    {
        /// <summary>
        /// Which of a customer's numbers has been reached: the number of the latest answered call
        /// (Disposition ANSWERED, or any talk time) to one of them; "" when none was.
        /// </summary>
        public string GetCallListState(string mobile, string tel, string phone, string spareMobile)
        {
            var numbers = new[] { mobile, tel, phone, spareMobile }.Where(n => !string.IsNullOrEmpty(n)).Distinct().ToArray();
            if (numbers.Length == 0)
                return "";
            var list = string.Join(",", numbers.Select((n, i) => "@" + i));
            using (var db = Db.Context())
                return db.Sql("select top 1 Destination from sms_CallInfoList where Destination in (" + list
                    + ") and (Disposition='ANSWERED' or Duration>0) order by EndTime desc", numbers.Cast<object>().ToArray())
                    .QuerySingle<string>() ?? "";
        }
    }
}
