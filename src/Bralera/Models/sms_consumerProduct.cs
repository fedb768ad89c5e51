using System;
using Bralera.Core;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>
    /// The packages consumers bought (table sms_consumerProduct: SaleOrderID is the sales order,
    /// ProductCode the package, valid until EndDate, Status a pay state).
    /// </summary>
    public class sms_consumerProductService : ServiceBase
    {
        /// <summary>Pay states of a bought package (as sms_ConsumerStorageLog's).</summary>
        public const string Paid = sms_ConsumerStorageLogService.Paid;
        public const string Unpaid = sms_ConsumerStorageLogService.ToPay;

        /// <summary>
        /// Uses goods of consumers' bought packages on a visit without work order number: each item
        /// {BillNo: the package's sales order, GoodNo, Num} becomes a material line of workOrderID
        /// at no charge (CardNumber = the sales order). All or nothing: the lines written, or 0 for
        /// an empty list or a database error, -1 when a package is unknown, -2 when it is not paid,
        /// -3 when it has expired.
        /// </summary>
        public int InsertConsumerMaterial(string workOrderID, JArray materials, bool isPointStock)
        {
            if (materials == null || materials.Count == 0)
                return 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                var rows = 0;
                foreach (var item in materials)
                {
                    var billNo = (string)item["BillNo"];
                    dynamic package = db.Sql("select ProductCode,Status,EndDate from sms_consumerProduct where SaleOrderID=@0", billNo).QuerySingle();
                    if (package == null)
                        return -1;
                    if ((string)package.Status != Paid)
                        return -2;
                    if (package.EndDate != null && (DateTime)package.EndDate < DateTime.Now)
                        return -3;
                    var goodNo = (string)item["GoodNo"];
                    dynamic material = db.Sql("select MaterialName,Model,Unit,UsedBrand,UsedType,EquipmentType from sms_material where MaterialCode=@0", goodNo).QuerySingle();
                    if (material == null)
                        return -1;
                    rows += db.Sql("insert into sms_WorkOrderMaterials (BillNo,GoodNo,Name,Model,Unit,Num,UnitPrice,Money,RowId,Brand,UsedType,EquipmentType,SourceGoodNo,CardNumber,UsedSource,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15)",
                        workOrderID, goodNo, (string)material.MaterialName, (string)material.Model, (string)material.Unit, (int?)item["Num"] ?? 1, 0m, 0m,
                        Guid.NewGuid().ToString(), (string)material.UsedBrand, (string)material.UsedType, (string)material.EquipmentType,
                        (string)package.ProductCode, billNo, isPointStock ? 1 : 0, DateTime.Now).Execute();
                }
                db.Commit();
                return rows;
            }
        }

        /// <summary>
        /// Takes back package goods used without work order number: the line (ID, or RowId, or any) of
        /// workOrderID from package sales order billNo loses num pieces, or is removed when num is
        /// 0 or all of it. The lines changed.
        /// </summary>
        public int UpdateConsumerMaterial(int id, int num, string rowID, string billNo, string workOrderID, string workerCode)
        {
            using (var db = Db.Context())
            {
                dynamic line = db.Sql("select ID,Num from sms_WorkOrderMaterials where BillNo=@0 and CardNumber=@1 and (ID=@2 or (@2=0 and (@3='' or RowId=@3)))",
                    workOrderID, billNo, id, rowID ?? "").QuerySingle();
                if (line == null)
                    return 0;
                int left = (line.Num == null ? 0 : (int)line.Num) - num;
                return num > 0 && left > 0
                    ? db.Sql("update sms_WorkOrderMaterials set Num=@0 where ID=@1", left, (int)line.ID).Execute()
                    : db.Sql("delete from sms_WorkOrderMaterials where ID=@0", (int)line.ID).Execute();
            }
        }
        /// <summary>The consumer's products (of the device, when given; of the sales order saleId, when given).</summary>
        public List<dynamic> GetConsumerProduct(string saleId, string consumerId, string deviceNo, string workerCode)
        {
            var query = ParamQuery.Instance().Select("A.*,M.MaterialName,M.Model").From("sms_consumerProduct A left join sms_material M on A.ProductCode=M.MaterialCode")
                .AndWhere("A.ConsumerID", consumerId);
            if (!string.IsNullOrEmpty(deviceNo))
                query.AndWhere("A.DeviceNo", deviceNo);
            if (!string.IsNullOrEmpty(saleId))
                query.AndWhere("A.SaleOrderID", saleId);
            return GetDynamicList(query);
        }

        /// <summary>The materials (parts, packages) the consumer holds, of the product with this serial number when given.</summary>
        public List<dynamic> GetConsumerMaterials(string consumerId, string serialNum, string workerCode)
        {
            var query = ParamQuery.Instance().Select("A.*,M.MaterialName,M.Model").From("sms_consumerMaterial A left join sms_material M on A.MaterialCode=M.MaterialCode")
                .AndWhere("A.ConsumerID", consumerId);
            if (!string.IsNullOrEmpty(serialNum))
                query.AndWhere("A.SerialNum", serialNum);
            return new sms_consumerMaterialService().GetDynamicList(query);
        }
    }
}
