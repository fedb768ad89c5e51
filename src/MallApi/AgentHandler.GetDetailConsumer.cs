/*
 * Builds one consumer's full detail record for an API call, keyed by the ConsumerID request
 * parameter. It reads the consumer row, then its addresses with their photo and report files, its
 * sales orders with goods and linked work and delivery numbers, its service work orders with
 * products, staff and logs, its devices and its follow-up records. Each section is loaded through
 * ParamQuery builders on per-table service objects and shaped into anonymous objects. All sections
 * are sent back as one JSON payload, and a missing ConsumerID ends the call before any query runs.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using Bralera.Web.WebAPI.API;
using Bralera.Web.Areas.Sms.Models;

using System.Dynamic;//动态参数

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Reads only the ConsumerID value from the request and writes exactly one response to
        /// context, either a failure or the assembled success payload.
        /// </summary>
        public void GetDetailConsumer(SecureWorker user, HttpContext context)
        {
            var ConsumerID = context.Request["ConsumerID"];
            // A missing or empty ConsumerID returns a failure with HTTP 405 and stops here, so
            // every query below can rely on a non-empty filter value.
            if (string.IsNullOrEmpty(context.Request["ConsumerID"]))
            {//客户编号
                APIUtility.AjaxFail("0", "客户编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // Left joins keep the consumer row even when its designer user or either code entry
            // has no match, leaving DesignerName, InterestedDegreeText or UserAttribute null.
            dynamic model = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select("A.Tags,A.Name,A.Mobile,A.Tel,A.ConsumerID,A.CreateDate,A.Remark,B.UserName as DesignerName,A.InterestedCategoriesCode,A.InterestedCategoriesText,C.Text as InterestedDegreeText,A.InterestedDegree," +
                "A.Designer,A.InterestedUsedCode,A.InterestedUsedText,A.InterestedModel,D.Text as UserAttribute")
                .From("[sms_Consumer] A left join sys_user B on B.UserCode=A.Designer " +
                "left join sys_code C on C.Code=A.InterestedDegree left join sys_code D on D.Code=A.UserAttribute")
                .AndWhere("A.ConsumerID", ConsumerID), true);
            // The date is replaced by text, so the JSON carries a fixed year-month-day
            // hour:minute:second string instead of the serializer's own date format.
            model.CreateDate = model.CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
            string tag = model.Tags;//客户标签
            var TagText = "";//标签文本
            if (!string.IsNullOrEmpty(tag))
            {
                // Tags holds comma-separated code values, and each one is looked up in sys_code in
                // order. For "a,b" the result is the text for a followed directly by the text for
                // b, with no separator added.
                var Tag = tag.Split(',');
                for (int i = 0; i < Tag.Length; i++)
                {
                    TagText += new sys_codeService().GetTextByCode(Tag[i]);
                }
            }
            // The raw codes are overwritten, so the response's Tags field carries only the
            // concatenated text.
            model.Tags = TagText;
            // The join skips addresses marked Deleted '2'. Filtering on B.ConsumerID also drops
            // the all-null row the left join would give a consumer with no addresses, so
            // Addresslist is then empty.
            var Addresslist = new sms_ConsumerAddressService().GetDynamicList(ParamQuery.Instance().Select("B.ProvinceName,B.CityName,B.TownName,B.ZoneName,B.DetailAddress,B.CommunityName,B.Building,B.Unit,B.Layer,B.Room,B.ID as ConsumerAddressID,B.Address")
                .From("[dbo].[sms_Consumer] A left join sms_ConsumerAddress B on B.ConsumerID=A.ConsumerID  and B.Deleted != '2'")
                .AndWhere("B.ConsumerID", ConsumerID)
                .OrderBy("A.CreateDate desc"));
            var Addresslists = new List<dynamic>();
            if (Addresslist.Count > 0)
            {
                foreach (var item in Addresslist)
                {
                    // The address ID is turned into a string to be used as the filter value for
                    // the file queries below.
                    string ConsumerAddressID = Convert.ToString(item.ConsumerAddressID);
                    // Rows with FileSource "1" become the address's Photos, and rows with
                    // FileSource "3" become its Report. Both exclude deleted rows and are ordered
                    // by ascending ID.
                    var Address = new gc_RetailsalesFilesEditService().GetDynamicList(ParamQuery.Instance().Select("A.id,A.PicUrl,A.CreateDate,B.UserName as CreatePersonName,A.FileUrl")
                        .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson")
                        .AndWhere("A.ConsumerAddressId", ConsumerAddressID)
                        .AndWhere("A.FileSource", "1")
                        .AndWhere("A.Deleted", 0)
                        .OrderBy("A.ID ASC"));
                    var Nature = new gc_RetailsalesFilesEditService().GetDynamicList(ParamQuery.Instance().Select("A.id,A.PicUrl,A.CreateDate,B.UserName as CreatePersonName,A.FileUrl")
                       .From("[gc_RetailsalesFilesEdit]  A left join sys_user B on B.UserCode=A.CreatePerson")
                       .AndWhere("A.ConsumerAddressId", ConsumerAddressID)
                       .AndWhere("A.FileSource", "3")
                       .AndWhere("A.Deleted", 0)
                       .OrderBy("A.ID ASC"));
                    // One entry per address: the location fields are copied as-is, and the two
                    // file lists are attached under Photos and Report.
                    Addresslists.Add(new
                    {
                        ProvinceName = item.ProvinceName,
                        CityName = item.CityName,
                        TownName = item.TownName,
                        ZoneName = item.ZoneName,
                        CommunityName = item.CommunityName,
                        Building = item.Building,
                        Unit = item.Unit,
                        Layer = item.Layer,
                        Room = item.Room,
                        DetailAddress = item.DetailAddress,
                        Address = item.Address,
                        ConsumerAddressID = item.ConsumerAddressID,
                        Photos = Address,
                        Report = Nature
                    });
                }
            }
            // Sales orders for the consumer come newest first. The address detail is joined
            // through the order's own ConsumerAddressId, not through the consumer.
            var Order = new gc_RetailsalesService().GetDynamicList(ParamQuery.Instance().Select("A.ContractPic,A.ContractMoney,A.PayMoney,A.NotPayMoney,A.AddOtherMoney,A.BillNo,A.CreateDate,A.PayProgess,C.DetailAddress")
                .From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId")
                .AndWhere("A.ConsumerID", ConsumerID)
                .OrderBy("A.CreateDate desc"));
            var listOrders = new List<dynamic>();
            if (Order.Count > 0)
            {
                foreach (var item in Order)
                {

                    string BillNo = item.BillNo;
                    // The inner join to gc_Retailsales means goods appear only when their bill
                    // header row exists. Material, brand and usage type come from left joins and
                    // may be null.
                    List<object> ListProduct = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select("B.Pic,B.MaterialName as Name ,B.Model,D.Text Brand,H.Text as UsedTypeName").From("gc_RetailsalesGoods A inner join gc_Retailsales C on A.BillNo=C.BillNo left join sms_material B on B.MaterialCode = A.GoodNo left join sys_code D on B.UsedBrand = D.Code  left join sys_code H on B.UsedType = H.Code").AndWhere("A.BillNo", item.BillNo));
                    foreach (dynamic o in ListProduct)
                    {
                        // Only non-empty picture paths are rewritten. For "/Upload/p.jpg" the
                        // result is the ProductImg config value followed by "/p.jpg".
                        if (!string.IsNullOrEmpty(o.Pic))
                        {
                            o.Pic = ZConfig.GetOtherConfigString("ProductImg") + o.Pic.Replace("/Upload", "");
                        }
                    }
                    // Stays empty when the bill has no matching work order or that work order's
                    // status has no code text.
                    var TmallOrderType = "";
                    // Finds the work order linked to this bill through SaleOrderNum with
                    // ServiceType "116", and takes its status text from sys_code.
                    var WorkOrder = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance()
                        .Select("myorder.WorkOrderID,D.Text as ServiceStatus").From("sms_WorkOrder myorder left join dbo.sys_code D on myorder.Status = D.Code")
                        .AndWhere("myorder.SaleOrderNum", BillNo).AndWhere("myorder.ServiceType", "116"), true);
                    if (WorkOrder != null && WorkOrder.ServiceStatus != null)
                    {
                        TmallOrderType = WorkOrder.ServiceStatus;
                    }
                    // Stays empty unless a sms_WXRepair row exists for the bill with ServiceStatus
                    // other than "2".
                    var RepairOrder = "";
                    //送货服务号
                    var _repair = new sms_WXRepairService().GetModel(ParamQuery.Instance()
                        .Select("RepairOrder").From("sms_WXRepair").AndWhere("BillNo", BillNo).AndWhere("ServiceStatus", "2", Cp.NotEqual), true);
                    if (_repair != null && _repair.RepairOrder != null)
                    {
                        RepairOrder = _repair.RepairOrder;
                    }
                    // Each sales order is exposed with CreateDate renamed to CreateTime, its goods
                    // list attached, and the two looked-up numbers added.
                    listOrders.Add(new
                    {
                        ContractMoney = item.ContractMoney,
                        PayMoney = item.PayMoney,
                        NotPayMoney = item.NotPayMoney,
                        AddOtherMoney = item.AddOtherMoney,
                        BillNo = item.BillNo,
                        CreateTime = item.CreateDate,
                        DetailAddress = item.DetailAddress,
                        Goods = ListProduct,
                        TmallOrderType = TmallOrderType,
                        RepairOrder = RepairOrder,
                    });
                }
            }
            //服务记录
            var Workorderlist = new sms_WorkOrderService().GetDynamicList(ParamQuery.Instance()
                .Select("myorder.WorkOrderID as ServiceNumber,myorder.CreateDate as CreateTime,C.Text as ServiceType,D.Text as ServiceStatus,myAddress.DetailAddress,myConsumer.Name,E.WorkerCode,myConsumer.Mobile,myorder.Status as SourceCode," +
                "myorder.FinishDate,myorder.WorkerID,myorder.DispatchWorkerID,myorder.SaleOrderNum,myorder.Designer")
                .From(@"sms_WorkOrder myorder
                                                            left join sms_Consumer myConsumer on myorder.ConsumerID = myConsumer.ConsumerID
                                                            left join sms_ConsumerAddress myAddress on myorder.ConsumerAddressId = myAddress.ID
                                                            left join dbo.sys_code C on myorder.ServiceType = C.Code
                                                            left join dbo.sys_code D on myorder.Status = D.Code
                                                            left join sms_worker E on E.WorkerCode=case when  myorder.WorkerID <>'' then myorder.WorkerID else myorder.PendingWorkerID end")
                .AndWhere("myorder.ConsumerID", ConsumerID));
            // The worker join matches WorkerID when it is non-empty and otherwise PendingWorkerID,
            // so WorkerCode reflects whichever worker is set. Each row in the query above becomes
            // one entry in this list.
            var Orderlists = new List<dynamic>();//订单列表
            if (Workorderlist.Count > 0)
            {
                foreach (var item in Workorderlist)
                {
                    string ServiceNumber = item.ServiceNumber;
                    // Products are tied to the work order by BillNo equal to the work order
                    // number.
                    var products = new sms_WorkOrderProductsService().GetDynamicList(ParamQuery.Instance().Select(" GoodNo,BrandName,Model,UsedTypeName,Name,ProductPic ")
                        .From(" sms_WorkOrderProducts ").AndWhere("BillNo", ServiceNumber));

                    foreach (dynamic childitem in products)
                    {
                        // The picture is looked up per product from sms_material by GoodNo.
                        // ProductPic is replaced only when that lookup returns a non-empty path,
                        // otherwise the stored value is kept.
                        string GoodNo = new sms_materialService().GetField<string>(ParamQuery.Instance().Select("pic").From("[dbo].[sms_material]")
                            .AndWhere("MaterialCode", childitem.GoodNo));
                        if (!string.IsNullOrEmpty(GoodNo))
                        {//产品图片
                            childitem.ProductPic = ZConfig.GetOtherConfigString("ProductImg") + GoodNo.Replace("Upload", "");
                        }
                    }
                    //获取主安装人信息
                    string InstallWorkerID = item.WorkerID;
                    // Defaults to an empty object, so the Installer field serializes as {} when
                    // the work order has no WorkerID. The designer and dispatcher below follow the
                    // same pattern.
                    dynamic Installer = new ExpandoObject();
                    if (!string.IsNullOrEmpty(InstallWorkerID))
                    {
                        Installer = new sms_workerService().GetModel(ParamQuery.Instance()
                            .Select("Mobile,WorkerName").AndWhere("WorkerCode", InstallWorkerID), true);
                    }
                    //获取设计师
                    string DesignerWorkerID = item.Designer;
                    dynamic _DesignerWorker = new ExpandoObject();
                    if (!string.IsNullOrEmpty(DesignerWorkerID))
                    {
                        // The designer is looked up in sys_user by user code, not in sms_worker
                        // like the installer and dispatcher.
                        _DesignerWorker = new sys_userService().GetDynamic(ParamQuery.Instance()
                            .Select("A.UserMobile,A.UserName").From("[dbo].[sys_user] A")
                            .AndWhere("A.UserCode", DesignerWorkerID), true);
                    }
                    //获取派单人员
                    string DispatchWorkerID = item.DispatchWorkerID;
                    dynamic DispatchWorker = new ExpandoObject();
                    if (!string.IsNullOrEmpty(DispatchWorkerID))
                    {
                        DispatchWorker = new sms_workerService().GetDynamic(ParamQuery.Instance()
                            .Select("Mobile,WorkerName").AndWhere("WorkerCode", DispatchWorkerID), true);
                    }
                    // The direct cast throws InvalidCastException if the service returns anything
                    // other than a List<object>.
                    var ServiceLogs = (List<object>)new sms_serviceLogService().GetWorkOrderService(ServiceNumber);//处理记录
                    Orderlists.Add(new
                    {
                        WorkOrder = item,
                        products = products,
                        DispatchWorker = DispatchWorker,
                        Installer = Installer,
                        Designer = _DesignerWorker,
                        ServiceLog = ServiceLogs,
                    });
                }
            }
            //设备记录
            var myDeviceList = new sms_DeviceRecordService().GetMyDevicesByConsumerID(ConsumerID);
            // All follow-up columns are returned, plus the interest degree text from sys_code.
            var productDeviceRecordList = new gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance()
                .Select("A.*,B.Text as InterestedDegreeText").From("[dbo].gc_InterestedFollow A left join sys_code B on B.Code=A.InterestedDegree")
                .AndWhere("A.ConsumerID", ConsumerID));
            // Workorder holds the sales orders and Operation holds the service work orders.
            // Clients read these sections by these key names.
            var obj = new
            {
                Consumer = model,
                Addresses = Addresslists,
                Workorder = listOrders,
                Operation = Orderlists,
                Devices = myDeviceList,
                Contact = productDeviceRecordList,
            };
            // The whole object graph is serialized to a string first and then passed to
            // AjaxSuccess together with the success message.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功", context);
        }
    }
}
