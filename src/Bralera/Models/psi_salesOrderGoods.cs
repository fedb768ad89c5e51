using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A line of a sales order (table psi_salesOrderGoods; the order itself is a psi_salesOrder row
    /// with the same BillNo).
    /// </summary>
    public class psi_salesOrderGoods
    {
        public string BillNo { get; set; }
        public int Seq { get; set; }
        public string ProductCode { get; set; }
        public string GoodName { get; set; }
        public string Model { get; set; }
        public string Unit { get; set; }
        public int? Num { get; set; }
        public decimal? UnitPrice { get; set; }
        public decimal? Money { get; set; }
    }

    public class psi_salesOrderGoodsService : ServiceBase<psi_salesOrderGoods>
    {
        /// <summary>
        /// Turns a work order into its sales order when the technician submits the payment record:
        /// a psi_salesOrder (BillNo XSyymmdd#####, the payment fields, TotalMoney) with one line per
        /// material used on the work order (sms_WorkOrderMaterials, Num &gt; 0) and per pre-deposit
        /// plan sold on it (sms_WorkOrderMoneyStorage); the work order gets the bill number and the
        /// payment fields. 1 when created, -2 when the work order already has its sales order
        /// (nothing written), 0 when the work order is unknown or the database fails.
        /// </summary>
        public int CreateSalesOrder(string WorkOrderID, string WorkerCode, int isPay, string PayBillNo, string PayType, decimal StoreMoney, string IsUse)
        {
            if (string.IsNullOrEmpty(WorkOrderID))
                return 0;
            try
            {
                using (var db = Db.Context().UseTransaction(true))
                {
                    var workOrder = db.Sql("select WorkOrderID,ConsumerID from sms_WorkOrder where WorkOrderID=@0", WorkOrderID).QuerySingle();
                    if (workOrder == null)
                        return 0;
                    if (db.Sql("select BillNo from psi_salesOrder where WorkOrderID=@0", WorkOrderID).QuerySingle<string>() != null)
                        return -2;
                    var organize = db.Sql("select OrganizeName from sms_worker where WorkerCode=@0", WorkerCode).QuerySingle<string>();
                    var billNo = StoreKeyWithType("XS", "yymmdd", 5, "psi_salesOrder", "BillNo");

                    var lines = new List<psi_salesOrderGoods>();
                    foreach (dynamic m in db.Sql("select GoodNo,Name,Model,Unit,Num,UnitPrice,Money from sms_WorkOrderMaterials where BillNo=@0 and Num>0 order by ID", WorkOrderID).QueryMany<object>())
                    {
                        int num = m.Num == null ? 0 : Convert.ToInt32(m.Num);
                        decimal price = Dec(m.UnitPrice);
                        lines.Add(new psi_salesOrderGoods
                        {
                            ProductCode = m.GoodNo, GoodName = m.Name, Model = m.Model, Unit = m.Unit,
                            Num = num, UnitPrice = price, Money = m.Money == null ? num * price : Dec(m.Money)
                        });
                    }
                    foreach (dynamic s in db.Sql("select A.StorageNo,B.StorageName,A.PrestoreAmount from sms_WorkOrderMoneyStorage A left join sms_MoneyStorage B on B.StorageNo=A.StorageNo where A.WorkOrderID=@0 order by A.ID", WorkOrderID).QueryMany<object>())
                    {
                        decimal amount = Dec(s.PrestoreAmount);
                        lines.Add(new psi_salesOrderGoods { ProductCode = s.StorageNo, GoodName = s.StorageName, Num = 1, UnitPrice = amount, Money = amount });
                    }

                    var seq = 0;
                    foreach (var line in lines)
                    {
                        db.Sql("insert into psi_salesOrderGoods (BillNo,Seq,ProductCode,GoodName,Model,Unit,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4,@5,@6,@7,@8)",
                            billNo, ++seq, line.ProductCode, line.GoodName, line.Model, line.Unit, line.Num, line.UnitPrice, line.Money).Execute();
                    }
                    var now = DateTime.Now;
                    db.Sql("insert into psi_salesOrder (BillNo,WorkOrderID,ConsumerID,Organize,BillDate,PayType,PayBillNo,PayMoeny,TotalMoney,IsPay,IsUse,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12)",
                        billNo, WorkOrderID, (string)workOrder.ConsumerID, organize, now, PayType, PayBillNo, StoreMoney,
                        lines.Sum(l => l.Money ?? 0), isPay != 0, IsUse, WorkerCode, now).Execute();
                    db.Sql("update sms_WorkOrder set SaleOrderNum=@0,PayType=@1,PayBillNo=@2 where WorkOrderID=@3", billNo, PayType, PayBillNo, WorkOrderID).Execute();
                    db.Commit();
                    return 1;
                }
            }
            catch (DbException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The bill of the work order's sales order as the app shows it: the order, its lines, the
        /// company (code and name) and the technician's service point. Null when there is no order.
        /// </summary>
        public object CreateBillModel(string WorkOrderID, string companyOrganizeCode, string organizeName)
        {
            var order = GetDynamic(ParamQuery.Instance()
                .Select("BillNo,WorkOrderID,ConsumerID,BillDate,PayType,PayBillNo,PayMoeny,TotalMoney,IsPay,IsUse,CreatePerson")
                .From("psi_salesOrder")
                .AndWhere("WorkOrderID", WorkOrderID));
            if (order == null)
                return null;
            var organizes = new sys_organizeService();
            var company = organizes.GetModel(ParamQuery.Instance().Select("OrganizeCode,OrganizeName").AndWhere("OrganizeCode", companyOrganizeCode));
            var point = organizes.GetModel(ParamQuery.Instance().Select("OrganizeCode,OrganizeName").AndWhere("OrganizeCode", organizeName));
            return new
            {
                BillNo = (string)order.BillNo,
                WorkOrderID = (string)order.WorkOrderID,
                ConsumerID = (string)order.ConsumerID,
                BillDate = (DateTime?)order.BillDate,
                PayType = (string)order.PayType,
                PayBillNo = (string)order.PayBillNo,
                PayMoney = (decimal?)order.PayMoeny,
                TotalMoney = (decimal?)order.TotalMoney,
                IsPay = order.IsPay != null && Convert.ToBoolean(order.IsPay),
                IsUse = (string)order.IsUse,
                CompanyCode = companyOrganizeCode,
                CompanyName = company?.OrganizeName,
                OrganizeCode = organizeName,
                OrganizeName = point?.OrganizeName,
                Goods = GetModelList(ParamQuery.Instance().AndWhere("BillNo", (string)order.BillNo).OrderBy("Seq"))
            };
        }

        private static decimal Dec(object value)
        {
            return value == null ? 0 : Convert.ToDecimal(value);
        }
    }
}
