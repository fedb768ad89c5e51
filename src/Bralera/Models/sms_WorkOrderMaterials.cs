using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A material used on a work order (table sms_WorkOrderMaterials).</summary>
    public class sms_WorkOrderMaterials
    {
        public int ID { get; set; }
        public string RowId { get; set; }
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public string SourceGoodNo { get; set; }
        public string Name { get; set; }
        public string Brand { get; set; }
        public string Model { get; set; }
        public string EquipmentType { get; set; }
        public string UsedType { get; set; }
        public string Specifications { get; set; }
        public string Unit { get; set; }
        public int Num { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Money { get; set; }
        public string MaterialGroup { get; set; }
        public string ManagementStyle { get; set; }
        public string SerialNum { get; set; }
        public string CardNumber { get; set; }
        public string FactoryCode { get; set; }
        public string IsInContract { get; set; }
        public int? UsedSource { get; set; }
        public int? Seq { get; set; }
        public string ProductGoodsRowId { get; set; }
        public string WorkProductsRowID { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
    }

    /// <summary>The materials used on a work order (table sms_WorkOrderMaterials, BillNo = the work order).</summary>
    public class sms_WorkOrderMaterialsService : ServiceBase<sms_WorkOrderMaterials>
    {
        /// <summary>
        /// The consumer's devices in use, with brand and category text; IsAlarm 1 marks the device
        /// the (alarm) work order is about.
        /// </summary>
        public List<object> GetWorkOrderDevice(string workOrderId, string workerCode, string consumerId)
        {
            using (var db = Db.Context())
                return db.Sql("select D.DeviceNo,D.ProductCode,D.Model,B.Text as BrandName,C.Text as CategoryName,D.InstallDate,"
                    + "case when D.DeviceNo in (select DeviceNo from sms_AlarmTask where WorkOrderID=@1) "
                    + "or D.DeviceNo in (select DeviceNo from sms_WorkOrder where WorkOrderID=@1) then 1 else 0 end as IsAlarm "
                    + "from sms_DeviceRecord D left join sys_code B on D.Brand=B.Code left join sys_code C on D.Category=C.Code "
                    + "where D.ConsumerID=@0 and D.DeviceStatus=0 order by D.InstallDate desc", consumerId, workOrderId).QueryMany<object>();
        }
    }
}
