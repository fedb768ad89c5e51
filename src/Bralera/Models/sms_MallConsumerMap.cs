using System;
using System.Collections.Generic;
using System.Data.Common;
using Bralera.Core;
using System.Linq;

namespace Bralera.Models
{
    /// <summary>Which consumer a client of an online mall (ClientID) is, and the product (ProID) he bought there (table sms_MallConsumerMap).</summary>
    public class sms_MallConsumerMapService : ServiceBase
    {
        public static sms_MallConsumerMapService GetInstance()
        {
            return new sms_MallConsumerMapService();
        }

        /// <summary>The devices in use of the consumers with this mobile and of those mapped to it from the malls.</summary>
        public List<dynamic> GetDeviceListByMobile(string mobile)
        {
            return sms_DeviceRecordService.WithPic(GetDynamicList(sms_DeviceRecordService.Devices().AndWhere("isnull(A.DeviceStatus,0)", 0).AndWhere("", mobile ?? "",
                w => { var p = w.Param(); return "A.ConsumerID in (select ConsumerID from sms_Consumer where Mobile=" + p + " and Deleted=0 union select ConsumerID from sms_MallConsumerMap where Mobile=" + p + ")"; })
                .OrderBy("A.CreateDate desc")));
        }

        /// <summary>The maintenance log of the device (DeviceNo proId), latest first.</summary>
        public List<dynamic> GetMaintainLog(string proId)
        {
            return new sms_maintainLogService().GetDynamicList(ParamQuery.Instance()
                .Select("ID,DeviceNo,Type,Tags,Content,MaintainRemark,NextMaintainTime,PreparationTime,ReviewStatus,ReviewResult,ReviewDate")
                .AndWhere("DeviceNo", proId ?? "").OrderBy("ID desc"));
        }

        /// <summary>
        /// Files a Tmall after-sales order: the consumer is the one mapped to the Tmall client, else
        /// the one with the mobile number, else a new one made from consumer (and mapped to the
        /// client); the work order gets a new WorkOrderID (WSyymmdd#####). 1 when filed, 0 when the
        /// database refused it.
        /// </summary>
        public int ApplyWorkOrderTmall(sms_Consumer consumer, sms_WorkOrder workOrder, string clientId, string proId, string mobile, string address)
        {
            try
            {
                var workOrderId = StoreKeyWithType("WS", "yymmdd", 5, "sms_WorkOrder", "WorkOrderID");
                var now = DateTime.Now;
                using (var db = Db.Context().UseTransaction(true))
                {
                    string consumerId = string.IsNullOrEmpty(clientId) ? null
                        : db.Sql("select ConsumerID from sms_MallConsumerMap where ClientID=@0", clientId).QuerySingle<string>();
                    if (consumerId == null)
                        consumerId = db.Sql("select ConsumerID from sms_Consumer where Mobile=@0 and Deleted=0", mobile).QuerySingle<string>();
                    if (consumerId == null)
                    {
                        consumerId = new sms_ConsumerService().StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                        db.Sql("insert into sms_Consumer (ConsumerID,Name,Mobile,Province,City,Town,Type,DetailAddress,Deleted,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,0,@8)",
                            consumerId, consumer.Name, consumer.Mobile, consumer.Province, consumer.City, consumer.Town, consumer.Type, consumer.DetailAddress, now).Execute();
                    }
                    if (!string.IsNullOrEmpty(clientId) && db.Sql("select ConsumerID from sms_MallConsumerMap where ClientID=@0", clientId).QuerySingle<string>() == null)
                        db.Sql("insert into sms_MallConsumerMap (ClientID,ConsumerID,ProID,Mobile,CreateDate) values (@0,@1,@2,@3,@4)", clientId, consumerId, proId, mobile, now).Execute();
                    var w = workOrder;
                    db.Sql("insert into sms_WorkOrder (WorkOrderID,ConsumerID,ProductNo,ServiceType,ServiceCategory,RepairType,Feedback,Source,SourceChild,SaleBelong,FactoryID,FactoryWO,"
                        + "SaleOrderNum,Seller,Sale_market,Remark,BuyDate,ExpectDate,CreateDate,CreatePerson) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,@16,@17,@18,@19)",
                        workOrderId, consumerId, w.ProductNo, w.ServiceType, w.ServiceCategory, w.RepairType, w.Feedback, w.Source, w.SourceChild, w.SaleBelong, w.FactoryID, w.FactoryWO,
                        w.SaleOrderNum, w.Seller, w.Sale_market, w.Remark, w.BuyDate, w.ExpectDate, now, w.Sale_market).Execute();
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
        /// Files a mall after-sales request as ApplyWorkOrderTmall does, with the seller, the
        /// factory's order number and the goods bought (materialJson, kept as the order's remark);
        /// city is the address's region as the map names it (the consumer's codes come from it). 1
        /// when filed, 0 when the database refused it.
        /// </summary>
        public int ApplyWorkOrder(sms_Consumer consumer, sms_WorkOrder workOrder, string clientId, string proId, string mobile, string address,
            string seller, string factoryWO, string materialJson, dynamic city)
        {
            workOrder.Seller = seller;
            workOrder.FactoryWO = factoryWO;
            workOrder.Remark = materialJson;
            return ApplyWorkOrderTmall(consumer, workOrder, clientId, proId, mobile, address);
        }

        private static ParamQuery Orders(string select, string mobile)
        {
            return ParamQuery.Instance().Select(select)
                .From("sms_WorkOrder A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sys_code C on C.Code=A.ServiceType "
                    + "left join sys_code D on D.Code=A.Status left join sms_worker W on W.WorkerCode=A.WorkerID")
                .AndWhere("B.Mobile", mobile ?? "").OrderBy("A.CreateDate desc");
        }

        /// <summary>
        /// The work orders of the consumer with the mobile, newest first; only those created from
        /// startDate, of the service type, in the status, of the return status (backStates) and of
        /// consumers of the organize, each when given.
        /// </summary>
        public List<object> GetWorkOrderListByMobile(string mobile, string startDate, string type, string status, string backStates, string organize)
        {
            var query = Orders("A.WorkOrderID,A.ServiceType,C.Text as ServiceTypeName,A.RepairType,A.Status,D.Text as StatusName,A.RebackStatus,"
                + "A.CreateDate,A.ExpectDate,A.FinishDate,A.HasWXReview,A.GetUserFee,B.Name,B.Mobile,B.DetailAddress,W.WorkerNo,W.WorkerName", mobile);
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("A.CreateDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.ServiceType", type);
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("A.Status", status);
            if (!string.IsNullOrEmpty(backStates))
                query.AndWhere("A.RebackStatus", backStates);
            if (!string.IsNullOrEmpty(organize))
                query.AndWhere("B.Organize", organize);
            return GetDynamicList(query);
        }

        /// <summary>
        /// The consumer's finished work orders with a fee that no invoice was asked for yet, newest
        /// first; only those created from startDate and of the service type, each when given.
        /// </summary>
        public List<object> GetInVoiceWorkOrderListByMobile(string mobile, string startDate, string type)
        {
            var finished = string.Join(",", sms_WorkOrderService.FinishedStatuses.Select(c => "'" + c + "'"));
            var query = Orders("A.WorkOrderID,A.ServiceType,C.Text as ServiceTypeName,A.Status,D.Text as StatusName,A.GetUserFee,A.FinishDate,A.CreateDate", mobile)
                .AndWhere("A.Status", finished, Cp.In).AndWhere("A.GetUserFee", 0, Cp.Greater)
                .AndWhere("A.WorkOrderID", null, w => w.Column + " not in (select BillingWorkorderID from sms_WXInvoice where BillingWorkorderID is not null)");
            if (!string.IsNullOrEmpty(startDate))
                query.AndWhere("A.CreateDate", startDate, Cp.GreaterEqual);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.ServiceType", type);
            return GetDynamicList(query);
        }

        /// <summary>A work order with its consumer, address, technician and products (Products); null for an unknown order
        /// (or, when organizeCode is given, one neither served by nor of a consumer of that organize).</summary>
        public dynamic GetWorkOrderDetailByMobile(string workOrderId, string organizeCode = null)
        {
            using (var db = Db.Context())
            {
                var detail = db.Sql("select A.WorkOrderID,A.ServiceType,C.Text as ServiceTypeName,A.RepairType,R.Text as RepairTypeName,A.Status,D.Text as StatusName,"
                    + "A.CreateDate,A.ExpectDate,A.FinishDate,A.Feedback,A.GetUserFee,A.HasWXReview,B.Name,B.Mobile,isnull(E.DetailAddress,B.DetailAddress) as DetailAddress,"
                    + "W.WorkerNo,W.WorkerName,W.Mobile as WorkerMobile from sms_WorkOrder A inner join sms_Consumer B on B.ConsumerID=A.ConsumerID "
                    + "left join sms_ConsumerAddress E on E.ID=A.ConsumerAddressId left join sys_code C on C.Code=A.ServiceType left join sys_code R on R.Code=A.RepairType "
                    + "left join sys_code D on D.Code=A.Status left join sms_worker W on W.WorkerCode=A.WorkerID where A.WorkOrderID=@0"
                    + (organizeCode == null ? "" : " and (A.ServicePoint=@1 or B.Organize=@1)"), workOrderId ?? "", organizeCode).QuerySingle();
                if (detail != null)
                    detail.Products = db.Sql("select GoodNo,Name,Model,BrandName,SerialNum,Num from sms_WorkOrderProducts where BillNo=@0 order by ID", workOrderId).QueryMany<dynamic>();
                return detail;
            }
        }

        /// <summary>The steps of a work order (sms_serviceLog) with their status text, in order.</summary>
        public List<dynamic> GetWorkOrderProgress(string workOrderId)
        {
            using (var db = Db.Context())
                return db.Sql("select A.ServiceStatus,C.Text as StatusName,A.Remark,A.OperateDate from sms_serviceLog A left join sys_code C on C.Code=A.ServiceStatus "
                    + "where A.WorkOrderID=@0 order by A.OperateDate,A.ID", workOrderId ?? "").QueryMany<dynamic>();
        }

        /// <summary>What a consumer sees of a technician: his number, name, mobile, picture and the work orders he finished.</summary>
        public object GetWorkerInfo(sms_worker worker)
        {
            var finished = string.Join(",", sms_WorkOrderService.FinishedStatuses.Select(c => "'" + c + "'"));
            var count = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("WorkerID", worker.WorkerCode).AndWhere("Status", finished, Cp.In));
            return new { worker.WorkerNo, worker.WorkerName, worker.Mobile, worker.Pic, FinishCount = count };
        }

        /// <summary>The WeChat bookings of the mobile (of the organize when given), newest first, each with its items (Goods).</summary>
        public List<object> GetWXReportServiceList(string mobile, string organize)
        {
            return WithGoods(new sms_WXRepairService().GetRepair(mobile, organize));
        }

        /// <summary>
        /// As GetWXReportServiceList, in the status (ServiceStatus; "1" for all), and only the
        /// booking with the ID (when not 0) or the number repairOrder (when given).
        /// </summary>
        public List<object> GetNewWXReportServiceList(string mobile, string status, string organize, int id, string repairOrder)
        {
            return WithGoods(new sms_WXRepairService().GetRepair(mobile, organize)
                .Where(r => (status == "1" || (string)r.ServiceStatus == status) && (id == 0 || (int)r.ID == id)
                    && (string.IsNullOrEmpty(repairOrder) || (string)r.RepairOrder == repairOrder)));
        }

        private static List<object> WithGoods(IEnumerable<dynamic> bookings)
        {
            var goods = new sms_WXRepairGoodsService();
            return bookings.Select(b =>
            {
                b.Goods = goods.GetDynamicList(ParamQuery.Instance()
                    .Select("RowId,GoodNo,BillNo,productName,serviceName,serviceVal,ServiceTime,quantity,DeviceNo,Remark,envImages,images,videos")
                    .AndWhere("WXRepairID", (int)b.ID).OrderBy("ID"));
                return (object)b;
            }).ToList();
        }
    }
}
