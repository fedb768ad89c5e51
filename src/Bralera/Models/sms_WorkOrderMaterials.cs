using System;
using System.Collections.Generic;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// The materials used on a work order (table sms_WorkOrderMaterials: BillNo is the work order,
    /// SourceGoodNo the package a line comes from, CardNumber the consumer package sales order of
    /// a line used without charge); sms_WorkOrderMaterialsTemp holds the lines staged before submit.
    /// </summary>
    public class sms_WorkOrderMaterials
    {
        public string BillNo { get; set; }
        public string Name { get; set; }
        public int? Num { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Money { get; set; }
        public int? UsedSource { get; set; }
        public string EquipmentType { get; set; }
        public string IsInContract { get; set; }
    }

    public class sms_WorkOrderMaterialsService : ServiceBase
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

        /// <summary>Takes a material or package (with its lines) off the work order, only the line rowId when given; whether any was there.</summary>
        public bool DelMaterial(string workOrderID, string packageCode, string rowId, string workerCode)
        {
            using (var db = Db.Context())
                return db.Sql("delete from sms_WorkOrderMaterials where BillNo=@0 and (GoodNo=@1 or SourceGoodNo=@1) and (@2='' or RowId=@2)",
                    workOrderID, packageCode, rowId ?? "").Execute() > 0;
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
        /// <summary>Takes a material off a work order: the lines removed.</summary>
        public int DelMaterial(string workOrderId, string materialCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("BillNo", workOrderId).AndWhere("GoodNo", materialCode));
        }
    }
}
