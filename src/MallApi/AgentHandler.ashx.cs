/*
 * Takes a JSON request from a salesperson (on-site) booking a service visit, creates a service
 * order for it and answers the caller through APIUtility. SubmitRepairSaleMan reads the body and
 * requires a visit date. It turns the short service code into a display name and a value code,
 * then logs the raw request. Next it creates the order under a newly generated key and, when the
 * request names a maintenance record, updates that record's review status. It then sends a
 * notification and returns the key; any exception after the type mapping is logged with the
 * request and answered as a failure.
 */
using System;
using System.Web;
using System.Net;
using Bralera.Utils;
using Bralera.Models;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// AgentHandler 的摘要说明-代理商相关接口
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 智能配置销售人员（上门）报单
        /// </summary>
        /// <param name="context"></param>
        protected void SubmitRepairSaleMan(HttpContext context)
        {
            string jsondata = getJson(context);
            // When the body deserializes to null, the outer else sends the failure reply. Fields
            // missing from the object read as null through the dynamic view.
            dynamic dobj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jsondata);
            if (dobj != null)
            {
                string Mobile = dobj.Mobile;
                string ContactMobile = dobj.ContactMobile;
                // Model defaults to an empty string, so the Trim calls before RepairInsert never
                // run on null.
                string Model  = dobj.Model ?? "";
                string consumerName = dobj.consumerName;
                string pUrls = dobj.pUrls == null ? "" : dobj.pUrls;
                string SaleManMobile = dobj.SaleManMobile;///销售员手机
                string SaleManName = dobj.SaleManName; ///销售员姓名
                string AddressArea = dobj.AddressArea;///地址区域信息
                string BuyDate= dobj.BuyDate == null ? "" :dobj.BuyDate;///上门时间 
                string DeviceNo = dobj.DeviceNo == null ? "" : dobj.DeviceNo; ///设备号
                string BillNo = dobj.BillNo == null ? "" : dobj.BillNo; ///合同号
                string workorderid = dobj.workorderid == null ? "" : dobj.workorderid;///预约安装工单ID
                var materials = dobj.materials == null ? null : dobj.materials;/// 更换物料
                string consumerid = dobj.consumerid == null ? "" : dobj.consumerid; ///客户ID
                string MaintainID = dobj.MaintainID == null ? "" : dobj.MaintainID; ///保养ID
                string InstallMan = dobj.InstallMan == null ? "" : dobj.InstallMan;///安装人员
                
                string Type = dobj.Type;
                string Address = dobj.Address;
                string Remark = dobj.Remark; 
                string installAddress = dobj.installAddress;


                // The visit date is the only field checked here. The failure reply carries HTTP
                // 201, so callers must read the "0" code rather than the status.
                if (string.IsNullOrEmpty(BuyDate))
                {
                    APIUtility.AjaxFail( "0","请选择上门时间后在进行填写" , HttpStatusCode.Created, context);
                    return;
                }
                sms_WXRepairService sms_WXRepairService = new sms_WXRepairService();
                sys_WebMessageService sys_WebMessageService = new sys_WebMessageService();
                sms_WorkOrderService sms_WorkOrderService = new sms_WorkOrderService();
                string ValueCode = string.Empty;
                if (!string.IsNullOrEmpty(Type))
                {
                    // An unmatched code leaves ValueCode empty and Type as the raw code, and the
                    // order is still inserted with those values.
                    switch (Type)
                    {
                        case "az":
                            ValueCode = "116";
                            Type = "安装";
                            break;
                        case "by":
                            ValueCode = "117";
                            Type = "保养";
                            break;
                        case "wx":
                            ValueCode = "118";
                            Type = "维修";
                            break;
                        case "yj":
                            ValueCode = "19361";
                            Type = "移机";
                            break;
                        case "qx":
                            ValueCode = "18051";
                            Type = "清洗";
                            break;
                        case "jc":
                            ValueCode = "18071";
                            Type = "水质监测";
                            break;
                        case "hx":
                            ValueCode = "49381";
                            Type = "以旧换新";
                            break;
                        case "bn":
                            ValueCode = "49382";
                            Type = "包年服务";
                            break;
                        case "bx":
                            ValueCode = "49383";
                            Type = "延长保修";
                            break;
                        case "cxkc":
                            ValueCode = "494322";
                            Type = "现场勘察";
                            break;
                        case "sbts":
                            ValueCode = "494337";
                            Type = "设备调试";
                            break;
                        case "nextInstall":
                            ValueCode = "494278";
                            Type = "二期安装";
                            break;
                        case "thirdInstall":
                            ValueCode = "494379";
                            Type = "三期安装";
                            break;
                    }
                    try
                    {

                        // Every request with a type is written to the error log table before the
                        // order is created, with the mobile number in the errorlevel column.
                        int Result = new app_error_logService().Insert(ParamInsert.Instance()
                            .Column("targetpage", "微信报单")
                            .Column("errortime", DateTime.Now)
                            .Column("errorlevel", Mobile)
                            .Column("errormessage", jsondata)
                    );

                        // workId is generated before the insert and is shared by the insert, the
                        // notification and the success reply, so it must exist first.
                        string workId = sms_WXRepairService.GetModelKey(KeyType.MONTH, "RepairOrder", "WX", "", 1, null);

                        bool IsAddWork = false;
                        // Model is stripped of edge commas, then edge semicolons, and the order
                        // matters. ";A1," becomes ";A1" and then "A1". "A1,;" keeps its comma,
                        // because Trim(',') stops at the trailing ';', and ends as "A1,".
                        // IsAddWork comes back from the insert and is passed to the notification.
                        int flag = sms_WXRepairService.RepairInsert(Mobile, DeviceNo, Address, "", Type, ValueCode, Remark, workId, consumerid, ContactMobile, Model.Trim(',').Trim(';'), "", "", consumerName, "", "", installAddress, "", "", BuyDate, pUrls, SaleManMobile, SaleManName, MaintainID, "", "", AddressArea, materials, workorderid, out IsAddWork, "", BillNo, InstallMan);
                        // The order is already inserted here. A MaintainID that is not numeric
                        // makes Convert.ToInt32 throw into the catch, so the caller gets a failure
                        // even though the order exists.
                        if (!string.IsNullOrEmpty(MaintainID))
                        {
                            var MaintainInfo = new sms_maintainLogService().Update(ParamUpdate.Instance()
                            .Column("ReviewStatus", 620)
                            .AndWhere("ID", Convert.ToInt32(MaintainID))
                            );
                        }
                        //发送微信通知
                        new Sms_MessageToUserService().SendMessageToUser(null, "120", "", workId, "", IsAddWork);

                        // The key goes back as a serialized JSON value in the success reply.
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(workId), "操作成功", context);
                        return;
                    }
                    catch (Exception ex)
                    {
                        // The log entry holds the full exception text followed by the raw request,
                        // separated by a semicolon.
                        int Result = new app_error_logService().Insert(ParamInsert.Instance()
                            .Column("targetpage", "微信报单")
                            .Column("errortime", DateTime.Now)
                            .Column("errorlevel", Mobile)
                            .Column("errormessage", ex.ToString() + ";" + jsondata)
                    );
                        // Failures inside the try answer with HTTP 405 and the code "0", built by
                        // concatenating an empty string with 0.
                        APIUtility.AjaxFail(string.Empty + 0, "操作失败", HttpStatusCode.MethodNotAllowed, context);
                    }

                }
                else
                {
                    // A missing or empty Type gets the same 405 reply as an exception, and nothing
                    // is logged.
                    APIUtility.AjaxFail(string.Empty + 0, "操作失败", HttpStatusCode.MethodNotAllowed, context);
                }
            }
            else
            {
                // Reached only when the body deserialized to null. The reply uses HTTP 406.
                APIUtility.AjaxFail("0", "未获取业务类型，请刷新页面重或拨打客服热线下单!", HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
