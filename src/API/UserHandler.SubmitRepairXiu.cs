/*
 * Turns a posted service booking into a repair order and replies through APIUtility. Request
 * fields are read and normalised first: placeholder values are cleared, the organisation can be
 * replaced through an APPID lookup, and the brand code is turned into text. The Type code then
 * chooses a display label and two numeric codes. A duplicate check comes next. If it passes, an
 * order number is generated, the order is inserted and a web message is sent to the organisation's
 * users.
 */
using System;
using System.Net;

using System.Web;

using Bralera.Utils;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {
        /// <summary>
        /// Handles a service booking. An unset or unrecognised Type still sends a reply, and an
        /// exception inside the booking is logged and answered with a failure reply.
        /// </summary>
        protected void SubmitRepairXiu(HttpContext context)
        {
            HttpRequest request = context.Request;
            // Only consumerName and the fields read after Remark default to an empty string;
            // Mobile, Address, Area, ServiceTime, Remark and type stay null when the request lacks
            // them.
            string consumerName = request["consumerName"] ?? "";
            string Mobile = request["Mobile"];
            string Address = request["Address"];
            string Area = request["Area"];
            string ServiceTime = request["ServiceTime"];
            string Remark = request["Remark"];
            string type = request["Type"];
            // The literal text "undefined" in Remark is cleared to an empty string; any other
            // value passes through unchanged.
            if (!string.IsNullOrEmpty(Remark) && Remark == "undefined")
            {
                Remark = "";
            }
            string Brand = request["Brand"] ?? "";
            string Model = request["Model"] ?? "";
            string organizecode = request["OrganizeID"] ?? "";
            string workercode = request["WorkerCode"] ?? "";
            string pUrls = request["pUrls"] ?? "";
            string vUrls = request["vUrls"] ?? "";
            // Only vUrls gets this "undefined" check; pUrls is passed on as received.
            if (vUrls == "undefined")
            {
                vUrls = "";
            }
            string appid = request["APPID"] ?? "";
            // When APPID matches a MerchantNo row, that row's Organize replaces any posted
            // OrganizeID. With no match, the posted value, or an empty string, is kept.
            if (!string.IsNullOrEmpty(appid))
            {
                var sysAPPModel = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid));
                if (sysAPPModel != null)
                {
                    organizecode = (string)sysAPPModel.Organize;
                }
            }
            if (!string.IsNullOrEmpty(Brand))
            {
                string code = Brand;
                sys_codeService sysb = new sys_codeService();
                // From here Brand holds the text returned for the posted code, so the insert
                // stores text rather than the code.
                Brand = sysb.GetTextByCode(code);
            }

            sms_WXRepairService service = new sms_WXRepairService();
            sys_WebMessageService messageService = new sys_WebMessageService();
            sms_WorkOrderService workOrderService = new sms_WorkOrderService();
            // TestType goes only into the web message and OrderType only into the insert. They
            // differ for some codes: "yj" gives TestType "19361" but OrderType "116".
            string TestType = string.Empty;
            string OrderType = string.Empty;
            if (!string.IsNullOrEmpty(type))
            {
                // Each case overwrites type with a display label. That label is what the insert
                // and the error log receive.
                switch (type)
                {
                    case "az":
                        TestType = "116";
                        type = "安装";
                        OrderType = "116";
                        break;
                    case "by":
                        TestType = "117";
                        type = "保养";
                        OrderType = "117";
                        break;
                    case "wx":
                        TestType = "118";
                        type = "维修";
                        OrderType = "118";
                        break;
                    case "yj":
                        TestType = "19361";
                        type = "移机";
                        OrderType = "116";
                        break;
                    case "qx":
                        TestType = "18051";
                        type = "清洗";
                        OrderType = "117";
                        break;
                    case "sh":
                        TestType = "1277";
                        type = "送货";
                        OrderType = "1277";
                        break;
                    case "jc":
                        TestType = "18071";
                        type = "水质监测";
                        OrderType = "117";
                        break;
                    case "jqbj":
                        TestType = "118";
                        type = "机器报警";
                        OrderType = "118";
                        break;
                    case "jqbgz":
                        TestType = "118";
                        type = "机器不工作";
                        OrderType = "118";
                        break;
                    case "bcs":
                        TestType = "118";
                        type = "不出水或出水小";
                        OrderType = "118";
                        break;
                    // Any non-empty code not listed here is handled the same way as "by".
                    default:
                        TestType = "117";
                        type = "保养";
                        OrderType = "117";
                        break;
                }

                int key = 0;
                try
                {
                    // A true result lets the booking proceed. A false result sends a NotAcceptable
                    // reply and returns without inserting anything.
                    bool checkMobile = service.RepairCheck(Mobile, Model);
                    if (checkMobile) //如果未创建微信报单就进入并创建
                    {
                        // The order number is created before the insert and then reused in the
                        // insert, the message content and the success reply.
                        string orderno = service.GetModelKey(
                            KeyType.Number, "RepairOrder", "WX", "", 1);
                        key = service.RepairInsertXiu(consumerName, workercode, Mobile, Address, Area, Brand, Model, organizecode, ServiceTime, Remark, OrderType, type, pUrls, vUrls, orderno);
                        //发送消息
                        var userlist = new sys_userService().GetUserListByOrganizeCode(organizecode);
                        string consummerID = string.Empty;
                        // With no users for the organisation, no message is sent, but the success
                        // reply below is still returned.
                        if (userlist.Count > 0)
                        {
                            foreach (var item in userlist)
                            {
                                // Builds a comma-joined list that ends with a comma. Users with
                                // values "a" and "b" give "a,b,".
                                consummerID += item.value + ",";
                            }
                            var msg = new sys_WebMessage()
                            {
                                WorkOrderID = orderno,
                                Content = $"【{orderno}】微信报单有新工单",
                                OrderType = TestType,
                                Url = "/sms/WXRepair/Index?id=",
                                CreateDate = DateTime.Now,
                                Title = "微信报单",
                                HasCheck = false,
                                ConsumerID = consummerID
                            };
                            messageService.SendMsg(msg);
                        }
                        // The reply body is the order number serialised as JSON.
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(orderno), "操作成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "您已预约，请勿重复预约!", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the check, insert or messaging is logged here. The error
                    // log's errorlevel column receives the mobile number, and its stacktrace
                    // column receives the remark.
                    int inaskid = new app_error_logService().Insert(ParamInsert.Instance()
                        .Column("targetpage", "小休修微信报单," + type)
                        .Column("errortime", DateTime.Now)
                        .Column("errorlevel", Mobile)
                        .Column("stacktrace", Remark)
                        .Column("errormessage", ex.ToString())
                    );
                    // The client gets an InternalServerError reply, whatever the exception was.
                    APIUtility.AjaxFail("0", "操作失败，请稍后重试或拨打客服热线下单!", HttpStatusCode.InternalServerError, context);
                }
            }
            else
            {
                // A missing or empty Type ends the request here, before any database call, with a
                // NotAcceptable reply.
                APIUtility.AjaxFail("0", "未获取业务类型，请刷新页面重或拨打客服热线下单!", HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
