using System;
using System.Collections.Generic;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// The goods of the dealers' stock applications (table psi_transfersapplyGoods), and the
    /// dealer's own stock bills built from his shopping list: applications, pickups, returns.
    /// </summary>
    public class psi_transfersapplyGoodsService : ServiceBase
    {
        /// <summary>Adds the materials (GoodNo or MaterialCode, Num) to the user's list of type and warehouse type; an item already there gets the new number. The items written.</summary>
        public int SubmitAgentShoppingCart(string type, string warehouseType, sys_user user, string group, dynamic materials)
        {
            var count = 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var item in materials)
                {
                    string goodNo = (string)(item["GoodNo"] ?? item["MaterialCode"]);
                    var num = Convert.ToDecimal((string)(item["Num"] ?? item["num"]) ?? "1");
                    var updated = db.Sql("update psi_AgentShoppingCart set Num=@0,GroupName=@1 where Mobile=@2 and type=@3 and WarehouseType=@4 and GoodNo=@5",
                        num, group, user.UserCode, type, warehouseType, goodNo).Execute();
                    if (updated == 0)
                        updated = db.Sql("insert into psi_AgentShoppingCart (Mobile,type,WarehouseType,GroupName,GoodNo,Num,CreateDate) values (@0,@1,@2,@3,@4,@5,@6)",
                            user.UserCode, type, warehouseType, group, goodNo, num, DateTime.Now).Execute();
                    count += updated;
                }
                db.Commit();
            }
            return count;
        }

        /// <summary>The user's list of type and warehouse type, with the materials' names, pictures and prices.</summary>
        public List<dynamic> GetAgentShoppingCart(string type, string warehouseType, sys_user user)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("A.ID,A.GoodNo,A.Num,A.GroupName,B.MaterialName,B.Model,B.Pic,B.SalePrice as Price")
                .From("psi_AgentShoppingCart A left join sms_material B on B.MaterialCode=A.GoodNo")
                .AndWhere("A.Mobile", user.UserCode).AndWhere("A.type", type).AndWhere("A.WarehouseType", warehouseType)
                .OrderBy("A.ID"));
        }

        /// <summary>Removes items (an ID or a list of IDs) from the user's list; the items removed.</summary>
        public int DeleteAgentShoppingCart(dynamic id, sys_user user)
        {
            var ids = new List<string>();
            if (id is JArray)
                foreach (var one in id)
                    ids.Add((string)one);
            else
                ids.Add(Convert.ToString(id));
            var count = 0;
            using (var db = Db.Context())
                foreach (var one in ids)
                    count += db.Sql("delete from psi_AgentShoppingCart where ID=@0 and Mobile=@1", one, user.UserCode).Execute();
            return count;
        }

        /// <summary>
        /// Applies for the materials from the warehouse above (parentWarehouse): the application
        /// waits for audit and the applied materials leave the shopping list. orderCode gets the
        /// bill number; the answer is it too ("" when nothing was written).
        /// </summary>
        public string CreateTransfersapply(string warehouse, string parentWarehouse, string warehouseType, sys_user user, string remark, string mobilePerson, string mobile,
            string detailAddress, string payPicUrl, string payType, string applyType, dynamic materials, out string orderCode)
        {
            orderCode = PsiStock.NewBillNo("SQ", "psi_transfersapply");
            using (var db = Db.Context().UseTransaction(true))
            {
                var organizeName = db.Sql("select OrganizeName from sys_organize where OrganizeCode=@0", user.OrganizeCode).QuerySingle<string>();
                var front = db.Sql("select OrganizeCode from sys_warehouseOrganizeMap where WarehouseCode=@0", parentWarehouse).QuerySingle<string>();
                decimal total = PsiStock.AddGoods(db, "psi_transfersapplyGoods", orderCode, materials);
                db.Sql("insert into psi_transfersapply (BillNo,ApplyType,WarehouseType,Warehouse,OutWarehouse,Organize,OrganizeName,FrontOrganize,TransfersapplyPerson,Remark,MobilePerson,Mobile,DetailAddress,PayPicUrl,PayType,TotalMoney,AuditState,BillDate,CreatePerson,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,'wait',@16,@8,@16)",
                    orderCode, applyType, warehouseType, warehouse, parentWarehouse, user.OrganizeCode, organizeName, front, user.UserCode, remark, mobilePerson, mobile,
                    detailAddress, payPicUrl, payType, total, DateTime.Now).Execute();
                foreach (var item in materials)
                    db.Sql("delete from psi_AgentShoppingCart where Mobile=@0 and WarehouseType=@1 and GoodNo=@2", user.UserCode, warehouseType, (string)(item["GoodNo"] ?? item["MaterialCode"])).Execute();
                db.Commit();
            }
            return orderCode;
        }

        /// <summary>
        /// The warehouse above (warehouseCode) audits the application billNo: passed, it ships from
        /// there by a new out bill (psi_transferOut) that waits to be sent. 1 when audited.
        /// </summary>
        public int Audit(string billNo, string warehouseCode, Dictionary<string, object> status)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                var bill = db.Sql("select BillNo,Warehouse,Organize,TotalMoney from psi_transfersapply where BillNo=@0 and AuditState='wait'", billNo).QuerySingle();
                if (bill == null)
                    return 0;
                var state = Convert.ToString(status["status"]);
                db.Sql("update psi_transfersapply set AuditState=@0,AuditReason=@1,AuditDate=@2 where BillNo=@3", state, Convert.ToString(status["comment"]), DateTime.Now, billNo).Execute();
                if (state == "passed")
                {
                    var outNo = PsiStock.NewBillNo("CK", "psi_transferOut");
                    db.Sql("insert into psi_transferOut (BillNo,SourceBillNo,Warehouse,ReceiveWarehouse,Organize,TotalMoney,AuditState,CreateDate) values (@0,@1,@2,@3,@4,@5,'wait',@6)",
                        outNo, billNo, warehouseCode, (string)bill.Warehouse, (string)bill.Organize, (decimal?)bill.TotalMoney, DateTime.Now).Execute();
                    PsiStock.CopyGoods(db, "psi_transfersapplyGoods", billNo, "psi_transferOutGoods", outNo);
                }
                db.Commit();
                return 1;
            }
        }

        /// <summary>The applicant cancels his waiting application billNo of warehouse; the bills cancelled.</summary>
        public int CancelTransferApply(string warehouse, sys_user user, string billNo)
        {
            using (var db = Db.Context())
                return db.Sql("update psi_transfersapply set AuditState='cancel',AuditPerson=@0,AuditDate=@1 where BillNo=@2 and Warehouse=@3 and AuditState='wait'",
                    user.UserCode, DateTime.Now, billNo, warehouse).Execute();
        }

        /// <summary>
        /// A pickup bill of the materials out of the dealer's warehouse (body: Remark, MobilePerson,
        /// Mobile, DetailAddress); it waits for audit. The bill number.
        /// </summary>
        public string CreatePickup(sys_user user, sys_warehouse warehouse, JObject body, dynamic materials)
        {
            var billNo = PsiStock.NewBillNo("TH", "psi_pickup");
            using (var db = Db.Context().UseTransaction(true))
            {
                decimal total = PsiStock.AddGoods(db, "psi_pickupGoods", billNo, materials);
                db.Sql("insert into psi_pickup (BillNo,Warehouse,ReceiveWarehouse,Organize,Remark,MobilePerson,Mobile,DetailAddress,TotalMoney,AuditState,BillDate,CreatePerson,CreateDate) values (@0,@1,@1,@2,@3,@4,@5,@6,@7,'wait',@8,@9,@8)",
                    billNo, warehouse.WarehouseCode, user.OrganizeCode, (string)body["remark"], (string)body["MobilePerson"], (string)body["Mobile"], (string)body["DetailAddress"],
                    total, DateTime.Now, user.UserCode).Execute();
                db.Commit();
            }
            return billNo;
        }

        /// <summary>
        /// A return (recycling) of the materials from the dealer's warehouse to the one above it; it
        /// waits for audit. billNo gets the bill number; 1 when written.
        /// </summary>
        public int CreateRecycling(JObject body, sys_warehouse warehouse, string warehouseType, sys_user user, dynamic materials, ref string billNo)
        {
            billNo = PsiStock.NewBillNo("TK", "psi_recycling");
            using (var db = Db.Context().UseTransaction(true))
            {
                decimal total = PsiStock.AddGoods(db, "psi_recyclingGoods", billNo, materials);
                db.Sql("insert into psi_recycling (BillNo,WarehouseType,Warehouse,ReceiveWarehouse,Organize,Remark,TotalMoney,AuditState,BillDate,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,'wait',@7,@8,@7)",
                    billNo, warehouseType, warehouse.WarehouseCode, warehouse.ParentCode, user.OrganizeCode, (string)body["remark"], total, DateTime.Now, user.UserCode).Execute();
                db.Commit();
            }
            return 1;
        }

        /// <summary>The dealer cancels his waiting return billNo; the bills cancelled.</summary>
        public int CancelRecycling(sys_user user, string billNo)
        {
            using (var db = Db.Context())
                return db.Sql("update psi_recycling set AuditState='cancel',AuditPerson=@0,AuditDate=@1 where BillNo=@2 and Organize=@3 and AuditState='wait'",
                    user.UserCode, DateTime.Now, billNo, user.OrganizeCode).Execute();
        }
    }
}
