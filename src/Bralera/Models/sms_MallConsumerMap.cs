using System;
using System.Data.Common;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Which consumer a client of an online mall (ClientID) is, and the product (ProID) he bought there (table sms_MallConsumerMap).</summary>
    public class sms_MallConsumerMapService : ServiceBase
    {
        public static sms_MallConsumerMapService GetInstance()
        {
            return new sms_MallConsumerMapService();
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

        /// <summary>A work order with its consumer, address, products and service log; null when unknown.</summary>
        public object GetWorkOrderDetailByMobile(string workOrderId)
        {
            var order = GetDynamic(ParamQuery.Instance()
                .Select("A.WorkOrderID as ServiceNumber,A.CreateDate as CreateTime,A.ServiceType,C.Text as ServiceTypeName,A.Status,D.Text as StatusName,A.WorkerID,A.FinishDate,B.Name,B.Mobile,H.DetailAddress")
                .From("sms_WorkOrder A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress H on H.ID=A.ConsumerAddressID "
                    + "left join sys_code C on C.Code=A.ServiceType left join sys_code D on D.Code=A.Status")
                .AndWhere("A.WorkOrderID", workOrderId ?? ""));
            if (order == null)
                return null;
            var products = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select("GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic").AndWhere("BillNo", workOrderId));
            return new { order, products, logs = new sms_serviceLogService().GetWorkOrderService(workOrderId) };
        }
    }
}
