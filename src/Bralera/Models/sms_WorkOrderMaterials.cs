using System;
using System.Collections.Generic;
using Bralera.Core;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Bralera.Models
{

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

        /// <summary>Stages materials (items {GoodNo, Num, UnitPrice, PackageCode}) for the work order; the lines staged (unknown materials are skipped).</summary>
        public int InsertMaterialTemp(string workOrderID, JArray materials, string workerCode)
        {
            var rows = 0;
            using (var db = Db.Context())
            {
                foreach (var item in materials ?? new JArray())
                {
                    dynamic m = db.Sql("select MaterialName,Model,Unit,SalePrice from sms_material where MaterialCode=@0 and Deleted=0", (string)item["GoodNo"] ?? "").QuerySingle();
                    if (m == null)
                        continue;
                    var num = (int?)item["Num"] ?? 1;
                    decimal price = (decimal?)item["UnitPrice"] ?? m.SalePrice ?? 0m;
                    rows += db.Sql("insert into sms_WorkOrderMaterialsTemp (BillNo,GoodNo,Name,Model,Unit,Num,UnitPrice,Money,PackageCode,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10)",
                        workOrderID, (string)item["GoodNo"], (string)m.MaterialName, (string)m.Model, (string)m.Unit, num, price, num * price,
                        (string)item["PackageCode"], workerCode, DateTime.Now).Execute();
                }
            }
            return rows;
        }

        /// <summary>Removes a staged line; whether there was one.</summary>
        public bool DelTempMaterial(int id)
        {
            using (var db = Db.Context())
                return db.Sql("delete from sms_WorkOrderMaterialsTemp where ID=@0", id).Execute() > 0;
        }

        /// <summary>
        /// Sets the materials the technician used on the work order (items {GoodNo, Num,
        /// UnitPrice (the material's price when absent), PackageCode}): they replace the order's
        /// charged lines (lines from consumers' packages stay) and the staged lines go. "" when
        /// saved; else what is wrong (nothing is written).
        /// </summary>
        public string SubmitMaterial(string workOrderID, JArray materials, string workerCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from sms_WorkOrderMaterials where BillNo=@0 and CardNumber is null", workOrderID).Execute();
                var seq = 0;
                foreach (var item in materials ?? new JArray())
                {
                    var goodNo = (string)item["GoodNo"];
                    dynamic m = db.Sql("select MaterialName,Model,Unit,SalePrice,UsedBrand,UsedType,EquipmentType,Specifications,FactoryCode from sms_material where MaterialCode=@0 and Deleted=0", goodNo ?? "").QuerySingle();
                    if (m == null)
                        return "物料信息不存在:" + goodNo;
                    var num = (int?)item["Num"] ?? 0;
                    if (num <= 0)
                        return "物料数量有误:" + goodNo;
                    decimal price = (decimal?)item["UnitPrice"] ?? m.SalePrice ?? 0m;
                    db.Sql("insert into sms_WorkOrderMaterials (BillNo,Seq,GoodNo,Name,Model,Unit,Num,UnitPrice,Money,RowId,Brand,UsedType,EquipmentType,Specifications,FactoryCode,SourceGoodNo,UsedSource,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,@16,@17,@18)",
                        workOrderID, ++seq, goodNo, (string)m.MaterialName, (string)m.Model, (string)m.Unit, num, price, num * price, Guid.NewGuid().ToString(),
                        (string)m.UsedBrand, (string)m.UsedType, (string)m.EquipmentType, (string)m.Specifications, (string)m.FactoryCode,
                        (string)item["PackageCode"], 0, workerCode, DateTime.Now).Execute();
                }
                db.Sql("delete from sms_WorkOrderMaterialsTemp where BillNo=@0", workOrderID).Execute();
                db.Commit();
                return "";
            }
        }

        /// <summary>Takes a material or package (with its lines) off the technician's own work order, only the line rowId when given; whether any was there.</summary>
        public bool DelMaterial(string workOrderID, string packageCode, string rowId, string workerCode)
        {
            using (var db = Db.Context())
                return db.Sql("delete from sms_WorkOrderMaterials where BillNo=@0 and (GoodNo=@1 or SourceGoodNo=@1) and (@2='' or RowId=@2)"
                    + " and BillNo in (select WorkOrderID from sms_WorkOrder where WorkerID=@3)", workOrderID, packageCode, rowId ?? "", workerCode).Execute() > 0;
        }

        /// <summary>A package's goods (BOM) with the pieces of each already used from it on the work order.</summary>
        public List<object> GetMaterialBOM(string workOrderID, string materialCode, string workerCode)
        {
            using (var db = Db.Context())
                return db.Sql(@"select A.GoodNo as MaterialCode,B.MaterialName,B.Model,B.Unit,B.SalePrice,A.Num,
isnull((select sum(M.Num) from sms_WorkOrderMaterials M where M.BillNo=@0 and M.SourceGoodNo=A.BillNo and M.GoodNo=A.GoodNo),0) as UsedNum
from sms_productGoods A left join sms_material B on B.MaterialCode=A.GoodNo where A.BillNo=@1 and A.deleted=0 order by A.Seq,A.GoodNo",
                    workOrderID, materialCode).QueryMany<object>();
        }

        /// <summary>The lines of a package the technician put together on the work order (not yet submitted).</summary>
        public List<dynamic> GetPackageTempBom(string workOrderID, string materialCode, string workerCode)
        {
            return new sms_WorkerPackageGoodsService().GetDynamicList(ParamQuery.Instance()
                .Select("PackageCode,GoodNo as MaterialCode,MaterialName,Num,SalePrice,UnitPrice,Money,ServiceYear,RuleNo")
                .AndWhere("WorkOrderID", workOrderID).AndWhere("PackageCode", materialCode).AndWhere("WorkerCode", workerCode).OrderBy("ID"));
        }
        /// <summary>Takes a material off the technician's own work order: the lines removed.</summary>
        public int DelMaterial(string workOrderId, string materialCode, string workerCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("BillNo", workOrderId).AndWhere("GoodNo", materialCode)
                .AndWhere("", workerCode, w => "BillNo in (select WorkOrderID from sms_WorkOrder where WorkerID=" + w.Param() + ")"));
        }
        public static sms_WorkOrderMaterialsService GetInstance()
        {
            return new sms_WorkOrderMaterialsService();
        }

        private List<object> Lines(string workOrderId, string group)
        {
            return GetDynamicList(ParamQuery.Instance().Select("A.*,M.MaterialName,M.Pic").From("sms_WorkOrderMaterials A left join sms_material M on A.GoodNo=M.MaterialCode")
                .AndWhere("A.BillNo", workOrderId).AndWhere("A.MaterialGroup", group).OrderBy("A.Seq,A.ID"));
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

        /// <summary>Whether the serial number exists: the technician holds it for the material (wsi_goodserial).</summary>
        public bool checkSerialNum(string materialCode, string serialNum, string workerCode)
        {
            return new wsi_goodserialService().GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkerCode", workerCode)
                .AndWhere("MaterialCode", materialCode).AndWhere("SerialNum", serialNum)) > 0;
        }

        /// <summary>Sets the serial number on the order's line of the material; false when there is no such line.</summary>
        public bool updateSerialNum(string materialCode, string serialNum, string workOrderId, string workerCode)
        {
            return Update(ParamUpdate.Instance().Column("SerialNum", serialNum).AndWhere("BillNo", workOrderId).AndWhere("GoodNo", materialCode)) > 0;
        }
    }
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
        public decimal Num { get; set; }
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
}
