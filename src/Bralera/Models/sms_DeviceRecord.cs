using System.Linq;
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

        private const string DeviceFields = "A.DeviceNo,A.ConsumerID,A.ConsumerAddressID,A.ProductCode,A.Brand,A.Category,A.Model,A.DeviceStatus,A.DeviceStatusName,A.InstallDate,A.BuyDate,B.MaterialName,B.Pic";

        /// <summary>The consumer's devices with their materials' names and pictures.</summary>
        public List<object> GetMyDevicesByConsumerID(string consumerId)
        {
            return GetDynamicList(ParamQuery.Instance().Select(DeviceFields).From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode")
                .AndWhere("A.ConsumerID", consumerId ?? "").OrderBy("A.CreateDate desc")).Cast<object>().ToList();
        }

        /// <summary>The devices at one address of a consumer.</summary>
        public List<object> GetMyDevicesByConsumerAddressId(string consumerAddressId)
        {
            return GetDynamicList(ParamQuery.Instance().Select(DeviceFields).From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode")
                .AndWhere("A.ConsumerAddressID", consumerAddressId ?? "").OrderBy("A.CreateDate desc")).Cast<object>().ToList();
        }

        /// <summary>
        /// A page (request pageSize, pageNum; keywords in device, consumer name or mobile; DeviceStatus)
        /// of the devices of the organize's consumers; count gets their number.
        /// </summary>
        public List<object> MyDeviceListByNetAgent(string organizeCode, System.Web.HttpContext context, out int count)
        {
            var request = context.Request;
            int.TryParse(request["pageSize"], out var pageSize);
            int.TryParse(request["pageNum"], out var pageNum);
            var query = ParamQuery.Instance().Select(DeviceFields + ",C.Name,C.Mobile")
                .From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode left join sms_Consumer C on C.ConsumerID=A.ConsumerID")
                .AndWhere("", organizeCode ?? "", w => "(A.Organize=" + w.Param() + " or C.Organize=" + w.Param() + ")");
            if (!string.IsNullOrEmpty(request["keywords"]))
                query.AndWhere("", "%" + request["keywords"] + "%", w => "(A.DeviceNo like " + w.Param() + " or C.Name like " + w.Param() + " or C.Mobile like " + w.Param() + ")");
            if (!string.IsNullOrEmpty(request["DeviceStatus"]))
                query.AndWhere("A.DeviceStatus", request["DeviceStatus"]);
            var page = GetDynamicListWithPaging(query.OrderBy("A.CreateDate desc").Paging(pageNum < 1 ? 1 : pageNum, pageSize < 1 ? 10 : pageSize));
            count = page.total;
            return ((List<dynamic>)page.rows).Cast<object>().ToList();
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
