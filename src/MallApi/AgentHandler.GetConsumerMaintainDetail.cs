/*
 * Builds the detail view of one maintenance task, found by the request's "ID" value, and sends it
 * back as JSON. The task row comes first, with its address and industry name joined in. That row's
 * consumer ID, industry type and address ID then filter three more lookups: the devices recorded
 * at the address, the work orders for the address with each order's products, and the review log.
 * Device and product picture paths get the configured "ProductImg" prefix, with "Upload" removed.
 * All four results are serialized together into one success response.
 */
using System.Collections.Generic;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
	{
        /// <summary>
        /// 保养详情
        /// </summary>
        public void GetConsumerMaintainDetail(SecureWorker user, HttpContext context)
        {
            string MaintainLogID = context.Request["ID"];
            // A missing or empty ID ends the request before any query runs, with a failure
            // response and status MethodNotAllowed.
            if (string.IsNullOrEmpty(context.Request["ID"]))
            {
                APIUtility.AjaxFail("0", "保养任务信息ID不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            ParamQuery pq = ParamQuery.Instance();
            // nullif turns empty strings in reviewdate, PushTime and NextPushTime into NULL before
            // the datetime cast, so blank values come back as null. RemainDay is the day count
            // from today to OperateDate, which turns negative once that date has passed.
            pq.Select(string.Format(" distinct A.ConsumerAddressID,ConsumerAddress.ProvinceName, ConsumerAddress.CityName, ConsumerAddress.TownName, " +
                " ConsumerAddress.DetailAddress, " +
                " a.IndustryType, b.MaterialTypeName IndustryTypeName,a.MaintainCaller,a.PreparationTime,a.RefuseCount,a.RecoveryTime,a.ConsumerID,a.MaintainRemark,a.PlanID,a.Mobile,a.Tel,a.Tags,cast(nullif(reviewdate,'') as datetime) as " +
                " reviewdate ,a.reviewperson,a.ReviewResultName,a.content,WorkerName," +
                "a.ID,a.ReviewStatus,a.OperateDate,a.OperateOrgnaize,a.NextMaintainTime,DeviceNo,a.Name,DATEDIFF(DAY,GETDATE(),OperateDate) as RemainDay,cast(nullif(PushTime,'') as datetime) as " +
                " PushTime ,PushNumber,cast(nullif(NextPushTime,'') as datetime) as " +
                " NextPushTime,SmsSendDate,SmsSendNumber,a.Type,FixReturnDate,a.UserAttribute "));
            pq.From("View_MaintainLog_Consumer  a left join sms_materialType b on a.IndustryType=b.MaterialType left join " +
                " sms_ConsumerAddress ConsumerAddress on a.ConsumerAddressID=ConsumerAddress.ID  ");
            pq.AndWhere("a.ID", MaintainLogID);

            // The ConsumerID, IndustryType and ConsumerAddressID read from this row filter every
            // later query; ConsumerAddressID is read as an int.
            var dataDynamic = new View_MaintainLog_ConsumerService().GetDynamic(pq, true);
            string ConsumerID = dataDynamic.ConsumerID;
            string IndustryType = dataDynamic.IndustryType;
            int ConsumerAddressID = dataDynamic.ConsumerAddressID;

            //保养产品列表
            var pq4 = ParamQuery.Instance();
            // ReportNum and InstallNum are fixed at 0 and Num at 1. Brand, Category and
            // EquipmentTypeName start as empty strings so the loop below can fill them in for each
            // device.
            pq4.Select(@" 0 ReportNum,0 InstallNum,1 Num, b.Model, '' Brand,'' Category,'' EquipmentTypeName " +
                                ",B.EquipmentType, B.MaterialCode,B.Pic,B.MaterialName as Name " +
                                ",B.SalePrice,B.CompanyCode,B.FactoryCode");

            pq4.From(@" sms_DeviceRecord a left join sms_material b on a.ProductCode=b.MaterialCode  ")
                         .AndWhere("a.ConsumerAddressId", ConsumerAddressID)
                                  .AndWhere("a.ConsumerID", ConsumerID)
                                  .AndWhere("b.MaterialType", IndustryType);

            // The list is kept dynamic so the loop can assign Pic, Brand, Category and
            // EquipmentTypeName on each row.
            dynamic lstdevices = new sms_DeviceRecordService().GetDynamicList(pq4);


            foreach (var device in lstdevices)
            {
                // This runs one extra query per device. It finds the material by code and joins
                // sys_code three times, turning the UsedType, UsedBrand and EquipmentType codes
                // into their text.
                var dataConsumerAddressExt2 = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("pic,b.text as UsedTypeName,c.text as UsedBrandName,D.text as EquipmentTypeName").From("[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code left join sys_code D on a.EquipmentType=D.code").AndWhere("MaterialCode", device.MaterialCode));
                if (dataConsumerAddressExt2 != null)
                {

                    // The picture is replaced only when the material has one; otherwise the device
                    // keeps the Pic from the list query. For example, a pic of "/Upload/p1.jpg"
                    // becomes the ProductImg setting followed by "//p1.jpg".
                    if (!string.IsNullOrEmpty(dataConsumerAddressExt2.pic))
                        device.Pic = ZConfig.GetOtherConfigString("ProductImg") + dataConsumerAddressExt2.pic.Replace("Upload", "");
                    device.Brand = dataConsumerAddressExt2.UsedBrandName;
                    device.Category = dataConsumerAddressExt2.UsedTypeName;
                    device.EquipmentTypeName = dataConsumerAddressExt2.EquipmentTypeName;
                }
            }
            #region 维修记录

            var pq1 = ParamQuery.Instance();
            pq1.Select(
                "myAddress.ProvinceName,myAddress.CityName,myAddress.TownName,myAddress.ZoneName, '0' as isneedapply" +
                              ",myorder.WorkOrderID as ServiceNumber" +
                              ",myorder.CreateDate as CreateTime" +
                              ",C.Text as ServiceType" +
                              ", myorder.RepairType as ServiceTypeCode " +
                              ",D.Text as ServiceStatus" +
                              ",myAddress.DetailAddress" +
                              ",myConsumer.Name" +
                              ",E.WorkerCode" +
                              ",myConsumer.Mobile" +
                              ",myorder.Status as SourceCode" +
                              ",myorder.FinishDate,myorder.status,myorder.WorkerID,myorder.DispatchWorkerID,myorder.SaleOrderNum,myorder.Designer");
            // The worker join matches WorkerID when it is non-empty and falls back to
            // PendingWorkerID, so orders not yet taken by a worker still show the pending worker's
            // code.
            pq1.From(@"sms_WorkOrder myorder
                            left join sms_Consumer myConsumer on myorder.ConsumerID = myConsumer.ConsumerID
                            left join sms_ConsumerAddress myAddress on myorder.ConsumerAddressId = myAddress.ID
                            left join dbo.sys_code C on myorder.RepairType = C.Code
                            left join dbo.sys_code D on myorder.Status = D.Code
                            left join sms_worker E on E.WorkerCode=case when  myorder.WorkerID <>'' then myorder.WorkerID else myorder.PendingWorkerID end");
            // Unlike the device and review queries, work orders are filtered by address and
            // ServiceCategory only, not by ConsumerID.
            pq1.AndWhere("myorder.ServiceCategory", IndustryType);
            pq1.AndWhere("myorder.ConsumerAddressID", ConsumerAddressID);
            List<dynamic> repairList = new sms_WorkOrderService().GetDynamicList(pq1);

            List<dynamic> addRepairList = new List<dynamic>();
            // When there are no work orders, addRepairList stays empty and is serialized as an
            // empty list.
            if (repairList.Count > 0)
            {
                foreach (var item in repairList)
                {
                    string ServiceNumber = item.ServiceNumber;
                    string status = item.status;
                    string ServiceTypeCode = item.ServiceTypeCode;

                    // An order's products are those whose BillNo equals the order's WorkOrderID,
                    // which the query above aliases as ServiceNumber.
                    dynamic lstProducts = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ")
                            .From(" sms_WorkOrderProducts ").AndWhere("BillNo", ServiceNumber));

                    foreach (var product in lstProducts)
                    {
                        // This runs one query per product to get the current material picture; the
                        // stored ProductPic is kept when no picture is found.
                        string pic = new sms_materialService().GetField<string>(ParamQuery.Instance().Select("pic")
                            .From("[dbo].[sms_material]").AndWhere("MaterialCode", product.GoodNo));

                        if (!string.IsNullOrEmpty(pic))
                            product.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + pic.Replace("Upload", "");

                    }
                    // Each entry holds the work order row under "product" and its product list
                    // under "products".
                    addRepairList.Add(new
                    {
                        product = item,
                        products = lstProducts
                    });
                }
            }
            #endregion

            #region 回访记录

            var pq2 = ParamQuery.Instance();
            pq2.Select("a.*,b.text ReviewResultName");
            pq2.From(@" sms_ReviewLog a left join sys_code b on a.ReviewResult=b.code ");
            pq2.AndWhere("a.ConsumerAddressID", ConsumerAddressID).AndWhere("a.ConsumerID", ConsumerID).AndWhere("a.IndustryType", IndustryType);
            // Reviews come back newest first.
            pq2.OrderBy(" a.CreateDate desc ");
            dynamic reviewList = new sms_ReviewLogService().GetDynamicList(pq2);

            #endregion

            // These property names become the JSON keys of the response.
            var datajson = new
            {
                maintainDetail = dataDynamic,
                listMaintainDevices = lstdevices,
                listReviewRecord = reviewList,
                listRepairRecord = addRepairList
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(datajson), "操作成功", context);

        }
    }
}
