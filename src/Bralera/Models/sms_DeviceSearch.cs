using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>Searches over devices and what was done on them.</summary>
    public class sms_DeviceSearchService : ServiceBase
    {
        /// <summary>
        /// For each device of the list (.DeviceNo), the materials (filters) replaced on the consumer's
        /// other finished work orders for it within the last year, latest first:
        /// [{DeviceNo, Filters: [{WorkOrderID, FinishDate, GoodNo, Name, Model, Num}]}].
        /// </summary>
        public List<object> GetLastFilterListYearByAlarm(List<object> devices, string consumerId, string workOrderId)
        {
            var since = DateTime.Now.AddYears(-1);
            using (var db = Db.Context())
                return devices.Select(d => (string)((dynamic)d).DeviceNo).Select(deviceNo => (object)new
                {
                    DeviceNo = deviceNo,
                    Filters = db.Sql("select A.WorkOrderID,A.FinishDate,B.GoodNo,B.Name,B.Model,B.Num from sms_WorkOrder A "
                        + "inner join sms_WorkOrderMaterials B on B.BillNo=A.WorkOrderID where A.DeviceNo=@0 and A.ConsumerID=@1 "
                        + "and A.WorkOrderID<>@2 and A.FinishDate>=@3 order by A.FinishDate desc,B.ID", deviceNo, consumerId, workOrderId ?? "", since)
                        .QueryMany<object>()
                }).ToList();
        }

        /// <summary>One filter (materialCode) of the device, as sms_DeviceRecordService.Filters gives it; null when it is no filter of the device.</summary>
        public object GetFilterInfoByCode(string materialCode, string deviceNo)
        {
            return sms_DeviceRecordService.Filters(deviceNo, materialCode ?? "").FirstOrDefault();
        }

        /// <summary>
        /// Links the IoT board of the device iotId to its new device record, product, consumer and
        /// service point, on db (a context of its own when null). Rows changed.
        /// </summary>
        public int UpdateDeviceRecord(IDbContext db, string deviceNo, string iotId, string materialCode, string consumerId, string organize)
        {
            const string sql = "update sms_DeviceIOTBoard set DeviceNo=@0,MaterialCode=@1,ConsumerID=@2,NetPoint=@3 where DeviceID=@4";
            if (db != null)
                return db.Sql(sql, deviceNo, materialCode, consumerId, organize, iotId).Execute();
            using (var own = Db.Context())
                return own.Sql(sql, deviceNo, materialCode, consumerId, organize, iotId).Execute();
        }
    }
}
