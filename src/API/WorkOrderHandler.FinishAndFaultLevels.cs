/*
 * Completes a technician's work order and serves the fault-reason picker. When the UseNetPort
 * setting is "1", FinishOrder forwards the completion to another deployment's handler. Otherwise
 * it completes the order locally: for brand "2155" orders that carry a factory work order, it
 * first posts a punch-card to the factory, then calls Complete. Only a positive result from
 * Complete triggers the follow-up steps: pushes, virtual-number unbinding, settlement setup and
 * discount bookkeeping. BreakDownThreeLevel returns one level of the fault-reason tree, starting
 * from the brand and type of the order's product at level 1 and from a parent code at the deeper
 * levels.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        public void FinishOrder(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string PayBillNo = context.Request["PayBillNo"];
            string PayType = context.Request["PayType"];
            string UserRate = context.Request["UserRate"];
            string UsePackage = context.Request["UsePackage"];//是否使用套餐
            string UserSign = context.Request["UserSign"];
            string orderList = context.Request["orderList"];
            // Missing discount fields default to "0" and a missing CashCouponID to empty, so the
            // conversions after completion see zero; a field sent as an empty string is not null
            // and keeps its value.
            string ConvertMoney = context.Request["ConvertMoney"] == null ? "0" : context.Request["ConvertMoney"];//使用优惠券抵扣金额
            string UsedIntegral = context.Request["UsedIntegral"] == null ? "0" : context.Request["UsedIntegral"];//使用积分
            string VIPGoodsMoney = context.Request["VIPGoodsMoney"] == null ? "0" : context.Request["VIPGoodsMoney"];//VIP产品费
            string CashCouponMoney = context.Request["CashCouponMoney"] == null ? "0" : context.Request["CashCouponMoney"];//抵扣金额
            string CashCouponID = context.Request["CashCouponID"] == null ? "" : context.Request["CashCouponID"];//卡券ID

            int n = 1;

            // The raw completion inputs, including the location text, are written to the error-log
            // table first, so every call leaves a record even if completion later fails or throws.
            int n1 = new app_error_logService().Insert(ParamInsert.Instance()
            .Column("targetpage", WorkOrderID)
            .Column("errortime", System.DateTime.Now)
            .Column("errorlevel", WorkOrderID)
            .Column("errormessage", UserRate + "," + UserSign + "," + orderList + "," + UsePackage + "," + context.Request["location"]));

            sms_WorkOrder WorkOrderModel = new sms_WorkOrder();
            //获取配置文件
            string netPort = this.GetUseNetPort("UseNetPort");
            // With "1", the order list, package flag, signature, IDs, payment fields, rate, token
            // and api name are posted to InternatAddress plus the MicroAPI path, the remote reply
            // is written back as received, and nothing below runs.
            if (netPort == "1")
            {
                string str = WebRequestHelper.PostData("OrderList=" + HttpUtility.UrlEncode(orderList) + "&UsePackage=" + UsePackage + "&UserSign=" + HttpUtility.UrlEncode(UserSign) + "&WorkOrderID=" + WorkOrderID + "&PayBillNo=" + PayBillNo + "&PayType=" + PayType + "&UserRate=" + UserRate + "&token=" + context.Request["token"] + "&api=" + context.Request["api"], this.GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(str);
            }
            else
            {

                sms_WorkOrderService ws = new sms_WorkOrderService();
                string brand = ws.GetBrandByWorkOrder(WorkOrderID);
                // Only brand "2155" has extra work before completion; any other brand goes
                // straight to Complete.
                switch (brand)
                {
                    case "2155":
                        {
                            WorkOrderModel = ws.GetModel(ParamQuery.Instance().Select("IsReject,ServiceType,WorkerID,FactoryWO,FactoryOrderType,Lng,Lat").AndWhere("WorkOrderID", WorkOrderID));
                            // The punch card is sent only when both the factory work order number
                            // and its order type are present; otherwise no factory call is made.
                            if (!string.IsNullOrEmpty(WorkOrderModel.FactoryWO) && !string.IsNullOrEmpty(WorkOrderModel.FactoryOrderType))
                            {
                                string Longitude = "";
                                string Latitude = "";
                                // The literal text "undefined" selects the coordinates stored on
                                // the work order; any other value is parsed as JSON with longitude
                                // and latitude properties, and text that is not JSON throws.
                                if (context.Request["location"] == "undefined")
                                {
                                    Longitude = WorkOrderModel.Lng;
                                    Latitude = WorkOrderModel.Lat;
                                }
                                else
                                {
                                    dynamic SecurityModel = JsonConvert.DeserializeObject(context.Request["location"]);
                                    Longitude = SecurityModel.longitude;
                                    Latitude = SecurityModel.latitude;
                                }
                                var imgLst = new sms_WorkOrderInfoService().GetModelList(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID).AndWhere("TypeCode", "661"));
                                int num = 0;
                                foreach (var item in imgLst)
                                {
                                    if (!string.IsNullOrEmpty(item.Pic))
                                    {
                                        string[] pic = item.Pic.Split(new char[] { '|' });
                                        foreach (string s in pic)
                                        {
                                            if (!string.IsNullOrEmpty(s))
                                            {
                                                num++;
                                            }
                                        }
                                    }
                                }
                                string Token = "";
                                // The token name follows the service type: 116 repair, 118 repair
                                // dispatch, 117 installation; any other type leaves Token empty
                                // and the punch card is still posted.
                                switch (WorkOrderModel.ServiceType)
                                {
                                    case "116"://维修
                                        {
                                            Token = "REPAIR_PUNCH_CARD_TOKEN";
                                        }
                                        break;
                                    case "118"://维修派工
                                        {
                                            Token = "REPAIR_DISPATCH_PUNCH_CARD_TOKEN";
                                        }
                                        break;
                                    case "117"://安装
                                        {
                                            Token = "INSTALL_PUNCH_CARD_TOKEN";
                                        }
                                        break;
                                }
                                // Coordinates are joined as "longitude,latitude", for example
                                // "120.1,30.2".
                                dynamic result = new OLWorkOrder().PostPunchCard(Longitude + "," + Latitude, WorkOrderModel.FactoryWO, user.WorkerName, "打卡完成", Token);
                                string resu = result.state + "";
                                // Any state other than 1 throws, and nothing in this method
                                // catches it, so Complete is not reached; a non-numeric state also
                                // throws during conversion.
                                if (Convert.ToInt32(resu) == 1)
                                {
                                    ws.InsertWorkOrderLog(WorkOrderID, "反馈Fabrikam上门打卡结果:" + result.content, "", user.WorkerName, "", "");
                                }
                                else
                                {
                                    throw new Exception("上门打卡错误：" + result.content);
                                }
                            }
                        }
                        break;
                }
                // Going by the replies below, a positive result means completed, -1 unpaid, 0 a
                // general failure and -2 a mismatch between submitted and stored products.
                n = ws.Complete(WorkOrderID, user.WorkerCode, user.WorkerName, UserRate, UserSign, orderList, UsePackage, UsedIntegral, CashCouponMoney, CashCouponID);
                // Both warranty updates run whatever Complete returned, failures included.
                ws.UpWarrantyPeriodauto(WorkOrderID);//更新产品信息质保截止日期
                ws.DownWarrantyPeriodauto(WorkOrderID);//下载产品信息质保截止日期

                if (n > 0)
                {
                    SiteSettings masterSettings = SettingsManager.GetMasterSettings();
                    if (!string.IsNullOrEmpty(masterSettings.CurrentSite) && masterSettings.CurrentSite == "DorsaTec")
                    {
                        new sms_WorkOrderService().SyncWorkOrderStauts(WorkOrderID, "617");
                    }
                    IxteRioFileUpload.CreateIxteRioServiceReport(WorkOrderID, false);

                    sys_WXPushRecordService pservice = new sys_WXPushRecordService();
                    pservice.WXPushEvaluation(WorkOrderID);
                    //新增服务解绑方式
                    if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "true")
                    {
                        // In the "true" mode, the binding is released only for orders whose
                        // IsReject flag is false.
                        if (!ws.GetField<bool>(ParamQuery.Instance().Select("IsReject").AndWhere("WorkOrderID", WorkOrderID)))
                        {
                            new sms_VirtualMobileBindService().GetVirtualMobileUnBind(WorkOrderID);
                        }
                    }
                    if (masterSettings.VirtualMobile != null && masterSettings.VirtualMobile == "aliVirtualMobile")
                    {
                        // Only rows still marked bound with a non-empty bind_id are selected, and
                        // each is unbound with its own bind_id and tel_x.
                        var setWorkderModel = new sms_VirtualMobileBindService().GetModelList(ParamQuery.Instance()
                               .AndWhere("WorkOrderID", WorkOrderID)
                               .AndWhere("isbind", "1")
                               .AndWhere("bind_id", "(bind_id!='' and bind_id is not null)", Cp.SQL));
                        //解绑
                        var client = Bralera.VirtualMobile.VirtualMobile.CreateClient(masterSettings.VirtualMobileKeyId, masterSettings.VirtualMobileKeySecret);
                        var List = setWorkderModel;
                        foreach (var arb in List)
                        {

                            var sWorkderResult = Bralera.VirtualMobile.VirtualMobile.UnbindSubscription(client, arb.bind_id, arb.tel_x);
                            // isSuccess is the value written back to isbind: provider code "OK"
                            // sets it false, marking the row unbound with 成功, and any other code
                            // keeps it true, leaving the row bound with 失败.
                            var isSuccess = true;
                            if (sWorkderResult.Body.Code == "OK")
                            {
                                isSuccess = false;
                            }

                            new sms_VirtualMobileBindService().Update(ParamUpdate.Instance()
                                .Column("isbind", isSuccess)
                                .Column("code", sWorkderResult.Body.Code)
                                .Column("msg", "解绑：" + (isSuccess == false ? "成功" : "失败") + "," + arb.msg)
                                .AndWhere("bind_id", arb.bind_id));
                        }
                    }
                    pservice.MallWXPushEvaluation(WorkOrderID);
                    string isCompanySite = masterSettings.IsCompanySite;//是否是司内单
                    // Settlement standards are generated only when IsCompanySite is exactly
                    // "false"; empty or any other value skips it.
                    if (!string.IsNullOrEmpty(isCompanySite) && isCompanySite == "false")
                    {
                        new sms_ManufacturerSettlementStandardService().InsertManufacturerSettlementStandardInstall(null, WorkOrderID);//生成厂家结算配置信息
                    }

                    // The success reply goes out before the discount updates, so their failure
                    // cannot change what the client receives; the catch below only logs it.
                    APIUtility.AjaxSuccess("0", "完成工单成功！", context);
                    try
                    {
                        decimal convert = Convert.ToDecimal(ConvertMoney);//抵扣金额
                        int converNumber = Convert.ToInt32(UsedIntegral);//抵扣积分
                        // Coupon and integral values are stored only when ConvertMoney is above
                        // zero; the integral is stored negated, so UsedIntegral "200" becomes
                        // InetgralNumber -200.
                        if (convert > 0)
                        {
                            new sms_WorkOrderService().Update(ParamUpdate.Instance()
                                .Column("ConvertMoney", convert)
                                .Column("InetgralNumber", converNumber * -1)
                                .Column("VIPGoodsMoney", VIPGoodsMoney)
                                .AndWhere("WorkOrderID", WorkOrderID));
                        }
                        // VIPGoodsMoney is written again as a parsed decimal whenever its text is
                        // not "0"; "0.00" therefore writes 0, and unparseable text is skipped.
                        if (VIPGoodsMoney != "0")
                        {
                            decimal degDecimal;
                            var isdeg = decimal.TryParse(VIPGoodsMoney, out degDecimal);
                            if (isdeg)
                            {
                                new sms_WorkOrderService().Update(ParamUpdate.Instance()
                                 .Column("VIPGoodsMoney", degDecimal)
                                    .AndWhere("WorkOrderID", WorkOrderID));
                            }
                        }

                    }
                    catch (Exception ewr)
                    {

                        // errorlevel holds the three raw discount inputs, so the failing values
                        // sit next to the exception text.
                        int n2 = new app_error_logService().Insert(ParamInsert.Instance()
                               .Column("targetpage", WorkOrderID)
                               .Column("errortime", System.DateTime.Now)
                               .Column("errorlevel", ConvertMoney + "," + UsedIntegral + "," + VIPGoodsMoney)
                               .Column("errormessage", ewr.ToString()));
                    }
                }
                else if (n == -1)
                {
                    APIUtility.AjaxFail("0", "订单支付未完成,请确认!", HttpStatusCode.NotAcceptable, context);
                }
                else if (n == 0)
                {
                    APIUtility.AjaxFail("0", "信息异常,稍后再试!", HttpStatusCode.NotAcceptable, context);
                }
                else if (n == -2)
                {
                    // Any other non-positive result, such as -3, matches no branch and the method
                    // writes no reply.
                    APIUtility.AjaxFail("-2", "亲，提交的完工信息和实际工单的产品信息不一致，请在工单详情页清除缓存，重新拍照后进行完工，如果还不能完工，联系客服进行处理！", HttpStatusCode.NotAcceptable, context);
                }
            }
        }
        public void BreakDownThreeLevel(SecureWorker user, HttpContext context)
        {
            // Content is a work order ID for level 1 but a parent fault-reason code for levels 2
            // and 3.
            string WorkOrderID = context.Request["Content"];
            string Level = context.Request["Level"];
            List<object> list = new List<object> { };
            // Both lookups run for every level though only level 1 uses them; a missing order or
            // material falls back to an empty model instead of throwing.
            sms_WorkOrder workorder = new sms_WorkOrderService().GetModel(ParamQuery.Instance()
                .Select("ProductNo").AndWhere("WorkOrderID", WorkOrderID)) ?? new sms_WorkOrder();
            // The material is matched on FactoryCode2 equal to the order's ProductNo, among
            // enabled, undeleted rows.
            sms_material materail = new sms_materialService().GetModel(ParamQuery.Instance()
                .Select("UsedBrand,UsedType").AndWhere("FactoryCode2", workorder.ProductNo)
                .AndWhere("IsEnable", 1).AndWhere("Deleted", 0)) ?? new sms_material();
            // Any other Level leaves the list empty, so an empty array is returned with the
            // success message.
            switch (Level)
            {
                case "1":
                    // Level 1 lists root reasons, those without a ParentCode, for that material's
                    // brand and used type.
                    list = new sys_faultReasonService().GetDynamicList(ParamQuery.Instance().Select("Code as Value,Text")
                        .AndWhere("Brand", materail.UsedBrand)
                        .AndWhere("UsedType", materail.UsedType)
                        .AndWhere("IsEnable", 1).AndWhere("ParentCode", "(ParentCode is null or ParentCode='')", Cp.SQL));
                    break;
                case "2":
                case "3":
                    // Levels 2 and 3 share one query: the enabled children of the code in Content,
                    // with no brand filter.
                    list = new sys_faultReasonService().GetDynamicList(ParamQuery.Instance().Select("Code as Value,Text")
                        .AndWhere("IsEnable", 1).AndWhere("ParentCode", WorkOrderID));
                    break;
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
