using Bralera.Core;
using System;
using Bralera.Data;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{

    public class gc_RetailsalesService : ServiceBase<gc_Retailsales>
    {
        /// <summary>
        /// A new sales order of the user's organize for the body's consumer (ConsumerID,
        /// ConsumerAddressId, ContractMoney, AddOtherMoney, ContractPic, Remark) with the materials;
        /// it waits for audit. billNo gets its number; 1 when written.
        /// </summary>
        public int CreateRetailsales(JObject body, sys_user user, dynamic materials, out string billNo)
        {
            billNo = PsiStock.NewBillNo("XS", "gc_Retailsales");
            using (var db = Db.Context().UseTransaction(true))
            {
                AddGoods(db, billNo, materials);
                var contract = Money(body, "ContractMoney");
                var other = Money(body, "AddOtherMoney");
                db.Sql("insert into gc_Retailsales (BillNo,ConsumerID,ConsumerAddressId,ContractMoney,AddOtherMoney,PayMoney,NotPayMoney,ContractPic,Remark,Organize,DoPerson,AuditState,paystatus,Deleted,CreatePerson,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,0,@5,@6,@7,@8,@9,'wait','0',0,@11,@10)",
                    billNo, (string)body["ConsumerID"], AddressId(body), contract, other, contract + other, (string)body["ContractPic"], (string)body["Remark"],
                    user.OrganizeCode, "0|" + user.UserCode, DateTime.Now, user.UserCode).Execute();
                db.Commit();
            }
            return 1;
        }

        /// <summary>Changes the order body.BillNo (see the other overload).</summary>
        public int EditRetailsales(JObject body, sys_user user, dynamic materials)
        {
            return EditRetailsales(body, user, materials, (string)body["BillNo"]);
        }

        /// <summary>
        /// Changes the sales order billNo of the user's organize: its money, picture, remark and
        /// lines; it waits for audit again. 1 when changed; 0 when there is no such order.
        /// </summary>
        public int EditRetailsales(JObject body, sys_user user, dynamic materials, string billNo)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var paid = db.Sql("select PayMoney from gc_Retailsales where BillNo=@0 and Organize=@1 and Deleted=0", billNo, user.OrganizeCode).QuerySingle();
                if (paid == null)
                    return 0;
                var contract = Money(body, "ContractMoney");
                var other = Money(body, "AddOtherMoney");
                decimal payMoney = paid.PayMoney ?? 0m;
                db.Sql("update gc_Retailsales set ContractMoney=@0,AddOtherMoney=@1,NotPayMoney=@2,ContractPic=@3,Remark=@4,AuditState='wait',UpdatePerson=@5,UpdateDate=@6 where BillNo=@7",
                    contract, other, contract + other - payMoney, (string)body["ContractPic"], (string)body["Remark"], user.UserCode, DateTime.Now, billNo).Execute();
                if (materials != null && materials.Count > 0)
                {
                    db.Sql("delete from gc_RetailsalesGoods where BillNo=@0", billNo).Execute();
                    AddGoods(db, billNo, materials);
                }
                db.Commit();
                return 1;
            }
        }

        /// <summary>
        /// Writes the order lines (GoodNo or MaterialCode, Num, DealPrice): UnitPrice and SalesPrice
        /// are the material's sale price, the deal price that price when none is given.
        /// </summary>
        private static void AddGoods(IDbContext db, string billNo, dynamic materials)
        {
            foreach (var item in materials)
            {
                string goodNo = (string)(item["GoodNo"] ?? item["MaterialCode"]);
                decimal num = Convert.ToDecimal((string)(item["Num"] ?? item["num"]) ?? "0");
                decimal unit = db.Sql("select SalePrice from sms_material where MaterialCode=@0", goodNo).QuerySingle<decimal?>() ?? 0;
                var dealText = (string)item["DealPrice"];
                decimal deal = string.IsNullOrEmpty(dealText) ? unit : Convert.ToDecimal(dealText);
                db.Sql("insert into gc_RetailsalesGoods (BillNo,GoodNo,Num,UnitPrice,SalesPrice,DealPrice,Price,Money) values (@0,@1,@2,@3,@3,@4,@4,@5)",
                    billNo, goodNo, num, unit, deal, num * deal).Execute();
            }
        }

        private static decimal Money(JObject body, string name)
        {
            var text = (string)body[name];
            return string.IsNullOrEmpty(text) ? 0 : Convert.ToDecimal(text);
        }

        private static int? AddressId(JObject body)
        {
            var text = (string)body["ConsumerAddressId"];
            return string.IsNullOrEmpty(text) ? (int?)null : Convert.ToInt32(text);
        }
    }
    /// <summary>
    /// A shopping guide's sales order with a consumer (table gc_Retailsales): contract money,
    /// extra money, what was paid (PayMoney) and is still owed (NotPayMoney); lines in gc_RetailsalesGoods.
    /// </summary>
    public class gc_Retailsales
    {
        public string BillNo { get; set; }
        public string ConsumerID { get; set; }
        public int? ConsumerAddressId { get; set; }
        public decimal? ContractMoney { get; set; }
        public decimal? AddOtherMoney { get; set; }
        public decimal? PayMoney { get; set; }
        public decimal? NotPayMoney { get; set; }
        public string PayProgess { get; set; }
        public string ContractPic { get; set; }
        public string CasePic { get; set; }
        public string Remark { get; set; }
        public string Designer { get; set; }
        public string AuditState { get; set; }
        public string AuditReason { get; set; }
        public string AuditPerson { get; set; }
        public DateTime? AuditDate { get; set; }
        public string KingdeeSaleManID { get; set; }
        public string KingdeeSaleManDepartment { get; set; }
        public DateTime? CreateDate { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string Deleted = "Deleted";
            public const string CreateDate = "CreateDate";
        }
    }
}
