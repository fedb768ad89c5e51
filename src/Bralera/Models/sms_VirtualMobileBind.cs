using System;
using Bralera.Core;
using System.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// A privacy-number binding made for a work order (table sms_VirtualMobileBind): the technician
    /// (tel_a) and the consumer (tel_b) call each other through the middle number tel_x.
    /// </summary>
    public class sms_VirtualMobileBind
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string bind_id { get; set; }
        public string tel_a { get; set; }
        public string tel_b { get; set; }
        public string tel_x { get; set; }
        public bool isbind { get; set; }
        public string code { get; set; }
        public string msg { get; set; }
        public DateTime? createtime { get; set; }
        public DateTime? expirationtime { get; set; }
    }

    public class sms_VirtualMobileBindService : ServiceBase<sms_VirtualMobileBind>
    {
        /// <summary>
        /// Whether the worker called the customer on the order (a call of 10 seconds or more to
        /// any of the numbers, in sms_CallInfoList); type "1" also counts a privacy-number binding.
        /// </summary>
        public bool GetDetailIsDial(string workerCode, string number1, string number2, string number3, string workOrderId, string type)
        {
            var numbers = new[] { number1, number2, number3 }.Where(n => !string.IsNullOrEmpty(n)).ToList();
            if (numbers.Count == 0)
                return false;
            var query = ParamQuery.Instance().Select("count(*)").From("sms_CallInfoList").AndWhere("Duration", 10, Cp.GreaterEqual);
            var calls = new sms_CallInfoListService().GetField<int>(query.AndWhere("", "Destination in (" + string.Join(",", numbers.Select((n, i) => "@n" + i)) + ")",
                w => { var sql = (string)w.Value; for (var i = 0; i < numbers.Count; i++) sql = sql.Replace("@n" + i, w.Param(numbers[i])); return sql; }));
            if (calls > 0)
                return true;
            return type == "1" && GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkOrderID", workOrderId).AndWhere("isbind", 1)) > 0;
        }

        /// <summary>Marks the order's bindings unbound.</summary>
        public void GetVirtualMobileUnBind(string workOrderId)
        {
            Update(ParamUpdate.Instance().Column("isbind", 0).AndWhere("WorkOrderID", workOrderId));
        }
    }
}
