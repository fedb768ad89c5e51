using System;
using System.Collections.Generic;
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
    }
}
