using Bralera.Core;
using System;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>A line of a retail order (table psi_retailsalesGoods): the material GoodNo.</summary>
    public class psi_retailsalesGoods
    {
        public string BillNo { get; set; }
        public string GoodNo { get; set; }
        public int? Num { get; set; }
        public decimal? SalesPrice { get; set; }
        public decimal? Price { get; set; }
    }

    public class psi_retailsalesGoodsService : ServiceBase<psi_retailsalesGoods>
    {
        /// <summary>
        /// A retail sale of the materials out of the dealer's warehouse (body: ConsumerID,
        /// ConsumerAddressId, remark); it waits for audit, unpaid. billNo gets the bill number;
        /// 1 when written.
        /// </summary>
        public int CreateRetailsales(JObject body, sys_warehouse warehouse, string warehouseType, sys_user user, dynamic materials, ref string billNo)
        {
            billNo = PsiStock.NewBillNo("LS", "psi_retailsales");
            using (var db = Db.Context().UseTransaction(true))
            {
                decimal total = PsiStock.AddGoods(db, "psi_retailsalesGoods", billNo, materials);
                var front = db.Sql("select OrganizeCode from sys_warehouseOrganizeMap where WarehouseCode=@0", warehouse.ParentCode).QuerySingle<string>();
                var name = db.Sql("select OrganizeName from sys_organize where OrganizeCode=@0", user.OrganizeCode).QuerySingle<string>();
                var addressId = (string)body["ConsumerAddressId"];
                db.Sql("insert into psi_retailsales (BillNo,WarehouseType,Warehouse,Organize,OrganizeName,FrontOrganize,ConsumerID,ConsumerAddressId,Remark,TotalMoney,PayMoeny,PayStatus,AuditState,BillDate,CreatePerson,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@9,'0','wait',@10,@11,@10)",
                    billNo, warehouseType, warehouse.WarehouseCode, user.OrganizeCode, name, front, (string)body["ConsumerID"],
                    string.IsNullOrEmpty(addressId) ? (int?)null : Convert.ToInt32(addressId), (string)body["remark"], total, DateTime.Now, user.UserCode).Execute();
                db.Commit();
            }
            return 1;
        }

        /// <summary>The retail sale billNo is granted: its goods leave the dealer's warehouse. 1 when done; 0 when the bill is unknown or no longer waiting.</summary>
        public int Audit(string billNo, string warehouseCode)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var warehouse = db.Sql("select Warehouse from psi_retailsales where BillNo=@0 and AuditState='wait'", billNo).QuerySingle<string>();
                if (warehouse == null)
                    return 0;
                PsiStock.Move(db, "psi_retailsalesGoods", billNo, warehouseCode ?? warehouse, null);
                db.Commit();
                return 1;
            }
        }
    }
}
