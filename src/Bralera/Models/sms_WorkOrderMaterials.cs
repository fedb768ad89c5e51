using System.Linq;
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
        public static sms_WorkOrderMaterialsService GetInstance()
        {
            return new sms_WorkOrderMaterialsService();
        }

        private List<object> Lines(string workOrderId, string group)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.*,M.MaterialName,M.Pic").From("sms_WorkOrderMaterials A left join sms_material M on A.GoodNo=M.MaterialCode")
                .AndWhere("A.BillNo", workOrderId).AndWhere("A.MaterialGroup", group).OrderBy("A.Seq,A.ID")).ConvertAll(r => (object)r);
        }

        private decimal Total(string workOrderId, string group)
        {
            return GetField<decimal?>(ParamQuery.Instance().Select("sum(isnull(Money,UnitPrice*Num))").AndWhere("BillNo", workOrderId).AndWhere("MaterialGroup", group)) ?? 0;
        }

        /// <summary>The parts (material group 577) used on the order.</summary>
        public List<object> GetWorkOrderMaterial(string workOrderId, string workerCode)
        {
            return Lines(workOrderId, "577");
        }

        public decimal GetWorkOrderMaterialTotalMoney(string workOrderId)
        {
            return Total(workOrderId, "577");
        }

        /// <summary>The products (devices, group 576) sold on the order.</summary>
        public List<object> GetWorkOrderProduct(string workOrderId, string workerCode)
        {
            return Lines(workOrderId, "576");
        }

        /// <summary>As GetWorkOrderProduct.</summary>
        public List<object> GetWorkOrderProductNew(string workOrderId, string workerCode)
        {
            return GetWorkOrderProduct(workOrderId, workerCode);
        }

        /// <summary>The temporary packages (group 579) sold on the order.</summary>
        public List<object> GetWorkOrderTempPackage(string workOrderId, string workerCode)
        {
            return Lines(workOrderId, "579");
        }

        /// <summary>The services (group 578) charged on the order.</summary>
        public List<object> GetWorkOrderService(string workOrderId, string workerCode)
        {
            return Lines(workOrderId, "578");
        }

        public decimal GetWorkOrderServiceTotalMoney(string workOrderId)
        {
            return Total(workOrderId, "578");
        }

        /// <summary>Whether the serial number may be used for the material: no other order's line holds it.</summary>
        public bool checkSerialNum(string materialCode, string serialNum, string workerCode)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("GoodNo", materialCode).AndWhere("SerialNum", serialNum)) == 0;
        }

        /// <summary>Sets the serial number on the order's line of the material; false when there is no such line.</summary>
        public bool updateSerialNum(string materialCode, string serialNum, string workOrderId, string workerCode)
        {
            return Update(ParamUpdate.Instance().Column("SerialNum", serialNum).AndWhere("BillNo", workOrderId).AndWhere("GoodNo", materialCode)) > 0;
        }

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
