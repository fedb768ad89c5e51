using System.Collections.Generic;
using Bralera.Core;
using System;

namespace Bralera.Models
{

    public class sms_DeviceRecordService : ServiceBase<sms_DeviceRecord>
    {
        /// <summary>
        /// The filter maintenance of the device: each material replaced on its work orders, with
        /// how often and when it was last replaced (the finish date of the work order), latest first.
        /// </summary>
        public List<object> GetDeviceFilterMantaince(string deviceNo)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("B.GoodNo,max(B.Name) as Name,max(B.Model) as Model,count(*) as ReplaceCount,max(A.FinishDate) as LastReplaceDate")
                .From("sms_WorkOrder A inner join sms_WorkOrderMaterials B on B.BillNo=A.WorkOrderID")
                .AndWhere("A.DeviceNo", deviceNo)
                .GroupBy("B.GoodNo")
                .OrderBy("max(A.FinishDate) desc"));
        }
    }
    /// <summary>A device installed at a consumer (table sms_DeviceRecord).</summary>
    public class sms_DeviceRecord
    {
        public string DeviceNo { get; set; }
        public string ConsumerID { get; set; }
        public string ProductCode { get; set; }
        public string Model { get; set; }
        public DateTime? BuyDate { get; set; }
        public DateTime? LastSecurityTime { get; set; }
        public string BillingMode { get; set; }
    }
}
