using System;
using Bralera.Core;
using Bralera.Data;
using Bralera.Web.Areas.Sms.Models;
using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>A sales order (table psi_salesOrder; its lines are psi_salesOrderGoods rows).</summary>
    public class psi_salesOrder
    {
        public string BillNo { get; set; }
        public string ConsumerID { get; set; }
        public string PayType { get; set; }
        public decimal? PayMoeny { get; set; }
        public bool? IsPay { get; set; }
        public string WorkOrderID { get; set; }
        public decimal? TotalMoney { get; set; }
    }

    public class psi_salesOrderService : ServiceBase<psi_salesOrder>
    {
        /// <summary>
        /// Places a package (filter combo) order for a consumer: a psi_salesOrder (BillNo
        /// TCyymmdd#####, unpaid, PayMoeny = the package's sale price), its one line, and the
        /// consumer's package (sms_consumerProduct, valid LimitedTime days from now). The new
        /// BillNo, or "" when the consumer or the package (enabled, not deleted) is unknown.
        /// </summary>
        public string SetShopOrderList(string productCode, string isPointStock, string organize, string consumerID, string payType,
            string orderPeopleName, string beinviteWorkerNo, string tuiJianWorkerID, string deviceNo, string remark)
        {
            if (string.IsNullOrEmpty(consumerID) || string.IsNullOrEmpty(productCode))
                return "";
            var package = OfferedPackage(productCode);
            if (package == null)
                return "";
            var billNo = StoreKeyWithType("TC", "yymmdd", 5, "psi_salesOrder", "BillNo");
            var now = DateTime.Now;
            var price = package.SalePrice ?? 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("insert into psi_salesOrder (BillNo,ConsumerID,Organize,BillDate,PayType,PayMoeny,TotalMoney,IsPay,DeviceNo,OrderPeopleName,TaoBaoTradeNo,TuiJianWorkerID,IsPointStock,Remark,CreatePerson,CreateDate,OrderDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,@15)",
                    billNo, consumerID, organize, now, payType, price, price, false, deviceNo, orderPeopleName, beinviteWorkerNo, tuiJianWorkerID, isPointStock, remark, tuiJianWorkerID, now).Execute();
                db.Sql("insert into psi_salesOrderGoods (BillNo,Seq,ProductCode,GoodName,Model,Unit,Num,UnitPrice,Money) values (@0,@1,@2,@3,@4,@5,@6,@7,@8)",
                    billNo, 1, package.MaterialCode, package.MaterialName, package.Model, package.Unit, 1, price, price).Execute();
                AddConsumerPackage(db, billNo, consumerID, package, deviceNo, tuiJianWorkerID, remark, now);
                db.Commit();
            }
            return billNo;
        }

        /// <summary>
        /// A package order placed in the mini program, for the device deviceNo (deviceID, the
        /// device's number in the mini program, is not kept): as SetShopOrderList. The new BillNo, or "".
        /// </summary>
        public string SetMicroShopOrderList(string productCode, string isPointStock, string organize, string consumerID, string payType,
            string orderPeopleName, string taoBaoTradeNo, string tuiJianWorkerID, string deviceID, string deviceNo)
        {
            return SetShopOrderList(productCode, isPointStock, organize, consumerID, payType, orderPeopleName, taoBaoTradeNo, tuiJianWorkerID, deviceNo, "");
        }

        /// <summary>
        /// A package order of a merchant that takes its payments itself (profit sharing): a retail
        /// order psi_retailsales (BillNo LSyymmdd#####, to pay, PayMoeny = the package's sale price)
        /// with its one line, and the consumer's package (sms_consumerProduct) as SetShopOrderList
        /// makes it. The new BillNo, or "" when the consumer or the package is unknown.
        /// </summary>
        public string SetYouSaMicroShopOrderList(string productCode, string isPointStock, string organize, string consumerID, string payType,
            string orderPeopleName, string taoBaoTradeNo, string tuiJianWorkerID, string deviceID, string deviceNo)
        {
            if (string.IsNullOrEmpty(consumerID) || string.IsNullOrEmpty(productCode))
                return "";
            var package = OfferedPackage(productCode);
            if (package == null)
                return "";
            var billNo = StoreKeyWithType("LS", "yymmdd", 5, "psi_retailsales", "BillNo");
            var now = DateTime.Now;
            var price = package.SalePrice ?? 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("insert into psi_retailsales (BillNo,ConsumerID,Organize,BillDate,PayType,PayMoeny,TotalMoney,PayStatus,DeviceNo,OrderPeopleName,TaoBaoTradeNo,TuiJianWorkerID,IsPointStock,CreatePerson,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14)",
                    billNo, consumerID, organize, now, payType, price, price, sms_consumerProductService.Unpaid, deviceNo, orderPeopleName, taoBaoTradeNo, tuiJianWorkerID, isPointStock, tuiJianWorkerID, now).Execute();
                db.Sql("insert into psi_retailsalesGoods (BillNo,GoodNo,Num,SalesPrice,Money) values (@0,@1,@2,@3,@4)",
                    billNo, package.MaterialCode, 1, price, price).Execute();
                AddConsumerPackage(db, billNo, consumerID, package, deviceNo, tuiJianWorkerID, "", now);
                db.Commit();
            }
            return billNo;
        }

        /// <summary>The package (enabled, not deleted) with this code; null when there is none.</summary>
        private static sms_material OfferedPackage(string productCode)
        {
            return new sms_materialService().GetModel(ParamQuery.Instance()
                .AndWhere("MaterialCode", productCode).AndWhere("Deleted", 0).AndWhere("IsEnable", 1));
        }

        /// <summary>The consumer's package bought on order billNo (unpaid, valid LimitedTime days from now).</summary>
        private static void AddConsumerPackage(IDbContext db, string billNo, string consumerID, sms_material package, string deviceNo, string tuiJianWorkerID, string remark, DateTime now)
        {
            var serialNum = string.IsNullOrEmpty(deviceNo) ? null
                : db.Sql("select SerialNum from sms_DeviceRecord where DeviceNo=@0", deviceNo).QuerySingle<string>();
            db.Sql("insert into sms_consumerProduct (SaleOrderID,ConsumerID,ProductCode,ProductName,DeviceNo,SerialNum,ServiceTimes,EndDate,TuiPeople,Status,Remark,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11)",
                billNo, consumerID, package.MaterialCode, package.MaterialName, deviceNo, serialNum, package.ServiceTimes ?? 0,
                now.AddDays(package.LimitedTime ?? 0), tuiJianWorkerID, sms_consumerProductService.Unpaid, remark, now).Execute();
        }

        /// <summary>Whether the work order's sales order is paid.</summary>
        public bool GetPayStatus(string workOrderID)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("WorkOrderID", workOrderID).AndWhere("IsPay", 1)) > 0;
        }
        /// <summary>Books the ERP's refunds on the sales orders (RefundMoney); the orders changed.</summary>
        public int Refund(List<psi_SalesRefundKingdee> refunds)
        {
            var rows = 0;
            using (var db = Db.Context())
                foreach (var refund in refunds)
                    rows += db.Sql("update psi_salesOrder set RefundMoney=isnull(RefundMoney,0)+@1 where BillNo=@0", refund.BillNo, refund.RefundMoney).Execute();
            return rows;
        }
    }
}
