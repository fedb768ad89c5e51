using System;
using System.Web;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>WeChat Pay bills and the business (work order) they pay (table sms_WXBillNoMap).</summary>
    public class sms_WXBillNoMapService : ServiceBase
    {
        public static sms_WXBillNoMapService GetInstance()
        {
            return new sms_WXBillNoMapService();
        }

        /// <summary>Records which order a payment bill (out_trade_no) pays; the rows written.</summary>
        public int InsertWxBillNoMap(string billNo, string businessNo, string workerCode)
        {
            return Insert(ParamInsert.Instance().Column("BillNo", billNo).Column("BusinessNo", businessNo).Column("WorkerCode", workerCode)
                .Column("IsPay", 0).Column("CreateDate", DateTime.Now));
        }

        /// <summary>1 when the order (or the bill, when given) is paid, else 0.</summary>
        public int CheckPay(string workOrderId, string billNo, HttpContext context)
        {
            if (!string.IsNullOrEmpty(billNo))
                return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("BillNo", billNo).AndWhere("IsPay", 1)) > 0 ? 1 : 0;
            return new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkOrderID", workOrderId).AndWhere("IsPay", 1)) > 0 ? 1 : 0;
        }
    }
}
