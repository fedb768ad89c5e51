/*
 * Takes customer service requests from the mall front end (repair or service bookings filed by a
 * salesperson, trade-in or extended-warranty applications, invoice requests) and answers lookups
 * for a customer's invoices and shop coupons. Each handler reads its inputs by name from the
 * HttpContext request, calls a service class, and writes exactly one JSON result through
 * APIUtility.AjaxSuccess or AjaxFail. The three submission handlers share one pattern: a repeat
 * check first, then a new order number from GetModelKey, then the insert. A failed repeat check
 * returns the "already booked" failure with HTTP 406 (NotAcceptable).
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 客户端工单接口
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// 业务员微信提交报修单
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitRepairSaleMan(HttpContext context)
        {
            // The HttpRequest indexer searches query string, form, cookies and server variables in
            // turn, and returns null for a name that is in none of them.
            var requestParams = context.Request;

            string reMobile = requestParams["Mobile"];//客户电话
            string reAddress = requestParams["Address"];//服务地址
            string reInstallAddress = requestParams["installAddress"];//安装地址
            string reRemark = requestParams["Remark"];//工单备注
            string reType = requestParams["Type"];//工单类型
            string reContactMobile = requestParams["ContactMobile"];//报单人联系方式
            // Defaulting to an empty string means a missing model still reaches RepairCheck and
            // RepairInsert as "" rather than null.
            string reModel = requestParams["Model"] ?? "";//机器型号
            string reContactName = requestParams["ContactName"];//报单人联系姓名
            string pUrls = requestParams["pUrls"] ?? "";//图片地址
            string saleManMobile = requestParams["SaleManMobile"];//业务员联系电话
            string saleManName = requestParams["SaleManName"];//业务员联系姓名
            string areaId = requestParams["AddressArea"];     //地址Id
            string merchantNo = requestParams["APPID"] ?? ""; //商户号
            // orgCode stays empty unless an APPID is supplied and a matching organization settings
            // row is found below; the empty value is then passed to RepairInsert as is.
            string orgCode = "";         //市场部编码
            if (!string.IsNullOrEmpty(merchantNo))
            {
                // Finds the organization app settings row whose MerchantNo equals the APPID sent
                // by the client.
                var order_AppSettings = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", merchantNo), true);
                if (order_AppSettings != null)
                {
                    orgCode = order_AppSettings.Organize;
                }
            }
            string reBuyDate = requestParams["BuyDate"] ?? ""; // 购买日期
            var repairService = new sms_WXRepairService();
            var msgService = new sys_WebMessageService();
            var workOrderService = new sms_WorkOrderService();

            // labelIds selects both the stored label of the repair and the set of staff who get
            // notified for it.
            string labelIds = string.Empty;
            if (!string.IsNullOrEmpty(reType))
            {
                // Each short code and its Chinese name produce the same pair, so "wx" and "维修"
                // both yield label "118" with type "维修". A value matching no case leaves labelIds
                // empty and keeps reType exactly as sent, and processing still continues.
                switch (reType)
                {
                    case "az":// 安装类型
                        labelIds = "116";
                        reType = "安装";
                        break;
                    case "by":// 保养类型
                        labelIds = "117";
                        reType = "保养";
                        break;
                    case "wx":// 维修类型
                        labelIds = "118";
                        reType = "维修";
                        break;
                    case "yj":
                        labelIds = "19361";
                        reType = "移机";
                        break;
                    case "qx":// 清洗
                        labelIds = "18051";
                        reType = "清洗";
                        break;
                    case "jc":
                        labelIds = "18071";
                        reType = "水质监测";
                        break;
                    case "hx":
                        labelIds = "49381";
                        reType = "以旧换新";
                        break;
                    case "bn":
                        labelIds = "49382";
                        reType = "包年服务";
                        break;
                    case "bx":
                        labelIds = "49383";
                        reType = "延长保修";
                        break;
                    case "安装":// 安装类型
                        labelIds = "116";
                        reType = "安装";
                        break;
                    case "保养":// 保养类型
                        labelIds = "117";
                        reType = "保养";
                        break;
                    case "维修":// 维修类型
                        labelIds = "118";
                        reType = "维修";
                        break;
                    case "移机":
                        labelIds = "19361";
                        reType = "移机";
                        break;
                    case "清洗":// 清洗
                        labelIds = "18051";
                        reType = "清洗";
                        break;
                    case "水质监测":
                        labelIds = "18071";
                        reType = "水质监测";
                        break;
                    case "以旧换新":
                        labelIds = "49381";
                        reType = "以旧换新";
                        break;
                    case "包年服务":
                        labelIds = "49382";
                        reType = "包年服务";
                        break;
                    case "延长保修":
                        labelIds = "49383";
                        reType = "延长保修";
                        break;
                }
                int insertRow = 0;
                // Key generation, the duplicate check, the insert and the notifications all share
                // this one try block.
                try
                {
                    //新建预约编号  
                    string repairId = repairService.GetModelKey(KeyType.OrderKey, "RepairOrder", "WX");

                    //查询该客户购买的机器是否已经报修
                    if (repairService.RepairCheck(reContactMobile, reModel))  //如果没有报修
                    {
                        //插入报修
                        string consumerID = string.Empty;
                        // The customer is matched by the Mobile field, while the duplicate check
                        // above uses ContactMobile. consumerID stays empty when no customer row
                        // has that mobile.
                        var consumer = new sms_ConsumerService().GetDynamic(ParamQuery.Instance().Select("ConsumerID,Name,Mobile").From("[dbo].[sms_Consumer]").AndWhere("Mobile", reMobile), true);//联系人
                        if (consumer != null)
                        {
                            consumerID = consumer.ConsumerID;
                        }
                        // The arguments are positional, so their order must match RepairInsert's
                        // parameter list. repairId is the number generated above, which lets the
                        // stored repair, the notifications and the response all refer to the same
                        // order.
                        insertRow = repairService.RepairInsert(reMobile, "", reAddress, "", reType, labelIds, reRemark, repairId, "", reContactMobile, reModel, "", "", reContactName, "", "", reInstallAddress, "", "", reBuyDate, pUrls, saleManMobile, saleManName, "", "sales", "", areaId, "", "", orgCode, consumerID);
                        // 同类型的报单消息
                        List<string> consumerIDs = msgService.GetTargetUser("WXWebMessageService", "", labelIds);
                        // Recipients are chosen by the label ids of this repair type. Each
                        // recipient gets a separate message, so an empty list means nobody is
                        // notified and the booking still succeeds.
                        if (consumerIDs.Count > 0)
                        {
                            for (int i = 0; i < consumerIDs.Count; i++)
                            {
                                // Every message carries the new repair number in both WorkOrderID
                                // and the content text, and starts unread with HasCheck set to
                                // false.
                                sys_WebMessage msg = new sys_WebMessage()
                                {
                                    WorkOrderID = repairId,
                                    Content = "【" + repairId + "】微信报单有新工单",
                                    OrderType = labelIds,
                                    Url = "/sms/WXRepair/Index?id=",
                                    CreateDate = DateTime.Now,
                                    Title = "微信报单",
                                    HasCheck = false,
                                    ConsumerID = consumerIDs[i],
                                };
                                msgService.SendMsg(msg);
                            }
                        }
                        // The client receives the generated repair number serialized as JSON.
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(repairId), "操作成功", context);
                    }
                    else
                    {
                        // This is reached when RepairCheck reports that this contact mobile and
                        // model already have a repair on record.
                        APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", HttpStatusCode.NotAcceptable, context);
                    }
                }
                catch (Exception ex)
                {
                    // ex.ToString() stores the exception type, message and stack trace, and the
                    // customer mobile is written into the errorlevel column so the failed request
                    // can be traced.
                    int result = (new app_error_logService()).Insert(ParamInsert.Instance().Column("targetpage", "微信报单").Column("errortime", DateTime.Now).Column("errorlevel", reMobile).Column("errormessage", ex.ToString()));
                }
            }
            else
            {
                // Reached when Type is missing or empty, before any lookup or insert is attempted.
                APIUtility.AjaxFail("0", "未获取业务类型，请刷新页面重或拨打客服热线下单!", HttpStatusCode.NotAcceptable, context);
            }

        }

        /// <summary>
        /// 申请换新服务
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitReplacementWarranty(HttpContext context)
        {
            var requestParams = context.Request;

            string reMobile = requestParams["Mobile"];  //客户电话
            string reDeviceNo = requestParams["DeviceNo"];//机身号DeviceNo
            // Per the field note, "1" means trade-in and "2" means extended warranty.
            string reType = requestParams["Type"];  //类型 ,1 以旧换新，2 延长保修
            string reContactMobile = requestParams["ContactMobile"];  //联系电话
            string reBrand = requestParams["Brand"];  //所报修机器品牌
            string reCategory = requestParams["Category"];  //所报修机器分类
            string reBarCode = requestParams["BarCode"];  //所报修机器型号
            string reName = requestParams["Name"];  //所报修机器名称

            sms_ReplacementWarrantyService reservice = new sms_ReplacementWarrantyService();
            // Duplicates are judged per contact mobile and type, so one contact may hold one
            // request of each type at the same time.
            if (reservice.CheckRepeat(reContactMobile, reType))
            {
                // Only the exact string "1" gives the "YB" prefix; "2", any other value or null
                // gives "HJ".
                string repairOrderNum = reType == "1" ? "YB" : "HJ";
                //新建预约编号  
                string workorderID = reservice.GetModelKey(KeyType.OrderKey, "WorkorderID", repairOrderNum);
                

                // 实例化换新或者延长保修服务详情
                sms_ReplacementWarranty reDetail = new sms_ReplacementWarranty()
                {
                    WorkorderID = workorderID,
                    Type = reType,
                    Name = reName,
                    Category = reCategory,
                    Brand = reBrand,
                    ContactMobile = reContactMobile,
                    Mobile = reMobile,
                    DeviceNo = reDeviceNo,
                    CreateDate = DateTime.Now,
                    BarCode = reBarCode,
                    ServiceStatus = "0",
                };
                // The int returned by AddReplacementWarranty, not the string workorderID, is what
                // gets sent back to the client.
                int workOrderID = reservice.AddReplacementWarranty(reDetail);

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workOrderID), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", HttpStatusCode.NotAcceptable, context);
            }
        }

        /// <summary>
        /// 微信端申请发票
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitWXInvoice(HttpContext context)
        {
            var requestParams = context.Request;

            string reMobile = requestParams["Mobile"];//客户电话
            // This references the existing work order that the invoice is for, separate from the
            // new "FP" number generated below.
            string reBillingWorkorderID = requestParams["BillingWorkorderID"];//原始工单编号BillingWorkorderID
            string reBillingObj = requestParams["BillingObj"];//开票对象BillingObj
            string reBillingType = requestParams["BillingType"];  //开票类型
            string reBillingHead = requestParams["BillingHead"];  //开票抬头
            string reBillingCode = requestParams["BillingCode"];  //税号
            string reEmail = requestParams["Email"];  //发票接收邮箱
            // The amount is kept as the raw request string and stored without parsing.
            string reMoney = requestParams["InvoiceMoney"];  //发票金额

            sms_WXInvoiceService reservice = new sms_WXInvoiceService();
            // Repeats are checked by customer mobile alone, whatever the original work order or
            // amount.
            if (reservice.CheckRepeat(reMobile))
            {
                string repairOrderNum = "FP"; //发票

                //新建编号  
                string workorderID = reservice.GetModelKey(KeyType.OrderKey, "WorkorderID", repairOrderNum);

                // 实例化发票申请详情
                sms_WXInvoice reDetail = new sms_WXInvoice()
                {
                    WorkorderID = workorderID,
                    BillingWorkorderID = reBillingWorkorderID,
                    BillingObj = reBillingObj,
                    BillingType = reBillingType,
                    BillingHead = reBillingHead,
                    BillingCode = reBillingCode,
                    Email = reEmail,
                    Mobile = reMobile,
                    CreateDate = DateTime.Now,
                    InvoiceMoney = reMoney,
                    ServiceStatus = "0",
                };
                // As with warranty requests, the response carries the int result of AddWXInvoice
                // rather than the generated workorderID.
                int workOrderID = reservice.AddWXInvoice(reDetail);

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workOrderID), "已成功申请发票", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", HttpStatusCode.NotAcceptable, context);
            }
        }

        /// <summary>
        /// 查看微信端用户的发票
        /// </summary>
        /// <param name="context"></param>
        protected void GetMyInvoice(HttpContext context)
        {
            var requestParams = context.Request;

            string reMobile = requestParams["Mobile"];//客户电话

            sms_WXInvoiceService invService = new sms_WXInvoiceService();
            // Lookup is by mobile alone; the result is serialized whatever it contains.
            var list = invService.GetMyInvoiceByMobile(reMobile);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        /// <summary>
        /// 获取商城优惠券
        /// </summary>
        /// <param name="context"></param>
        protected void GetShopCouponList(HttpContext context)
        {
            try
            {
                string mobile = context.Request["Mobile"];
                // A missing or blank mobile is rejected before any service call, and the return
                // keeps the success response from being written as well.
                if (string.IsNullOrWhiteSpace(mobile))
                {
                    APIUtility.AjaxFail("0", "请先登录后领取", HttpStatusCode.NotAcceptable, context);
                    return;
                }

                var services = new sms_ConsumerService();
                // Coupons are fetched for the customer identified by the mobile sent with the
                // request.
                var data = services.GetCashCouponNewList(mobile);

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
            }
            catch (Exception ex)
            {
                // The exception message itself is sent to the client as the failure text.
                APIUtility.AjaxFail("0", ex.Message, HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
