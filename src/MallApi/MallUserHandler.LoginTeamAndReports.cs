/*
 * Serves mall API actions: SMS-code login, a listing of a user's team across levels, a WeChat pay
 * message, updates to a WeChat repair report, and a list of cancellation reasons. Each action
 * reads its inputs from the request, queries or updates tables through the service classes with
 * ParamQuery or ParamUpdate, and answers through APIUtility.AjaxSuccess or AjaxFail. Every failing
 * check writes its reply and returns at once. The actions share no state; each builds its own
 * service objects per call.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class MallUserHandler : MallBaseHandler
    {
        /// <summary>
        /// The login passes only if every check holds in turn: the account exists and is enabled,
        /// its organize code holds the fixed segment, and an SMS record matches the mobile, code
        /// and createtime token.
        /// </summary>
        public void NetLogin(HttpContext context)
        {
            string Moblie = context.Request["Moblie"];
            string Code = context.Request["Code"];
            string createtime = context.Request["createtime"];
            string OpenId = context.Request["OpenId"];

            if (string.IsNullOrEmpty(Moblie) || string.IsNullOrEmpty(Code))
            {
                APIUtility.AjaxFail("0", "账号名或验证码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            sys_userService sUser = new sys_userService();
            // Falling back to an empty sys_user lets the empty-UserId test stand for "no matching
            // enabled user" without a null check.
            var userInfo = sUser.GetModel(ParamQuery.Instance().AndWhere("UserCode", Moblie).AndWhere("IsEnable", 1), true) ?? new sys_user();
            if (string.IsNullOrEmpty(userInfo.UserId))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // This is a substring test, so the segment passes wherever it appears inside
            // OrganizeCode.
            if (!userInfo.OrganizeCode.Contains("040101"))
            {
                APIUtility.AjaxFail("0", "该账号没有网点权限，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            sms_SendMsgService sServive = new sms_SendMsgService();
            var smodel = sServive.GetModel(ParamQuery.Instance().AndWhere("Moblie", Moblie).AndWhere("Code", Code).AndWhere("TimeToken", createtime), true) ?? new sms_SendMsg();
            if (string.IsNullOrEmpty(smodel.GUID))
            {
                APIUtility.AjaxFail("0", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Blanking the matched record's Code means a second attempt with the same code and
            // token finds no row and fails.
            sServive.Update(ParamUpdate.Instance().Column("Code", "").AndWhere("GUID", smodel.GUID));
            // The stored OpenId is written only when it differs from the request value, which
            // skips a needless update.
            if (userInfo.MicroOpenID != OpenId)
                sUser.Update(ParamUpdate.Instance().Column("MicroOpenID", OpenId).AndWhere("UserCode", Moblie));

            // The reply JSON is built by hand: the user is serialized, and createtime and OpenId
            // are inserted as string values exactly as received.
            var objSuccess = "{\"worker\":" + JsonConvert.SerializeObject(userInfo) + ", \"createtime\":\"" + createtime + "\", \"openID\":\"" + OpenId + "\"}";
            APIUtility.AjaxSuccess(objSuccess, "操作成功", context);
        }
        /// <summary>
        /// The team view has three levels. dataself is the user named by ParentCode, datadown is
        /// the direct reports of the Moblie user, and dataup is the users whose parent is any
        /// member of datadown, two levels below.
        /// </summary>
        public void MyTeamList(HttpContext context)
        {
            string Moblie = context.Request["Moblie"];
            string ParentCode = context.Request["ParentCode"];

            sys_userService sUser = new sys_userService();
            // Only UserCode is selected, because the rest of the method needs just the existence
            // check and the code.
            var userInfo = sUser.GetModel(ParamQuery.Instance().Select("UserCode").AndWhere("UserCode", Moblie).AndWhere("IsEnable", 1), true) ?? new sys_user();
            if (string.IsNullOrEmpty(userInfo.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            List<dynamic> dataself = new List<dynamic>();
            List<dynamic> datadown = new List<dynamic>();
            List<dynamic> dataup = new List<dynamic>();
            List<dynamic> alldata = new List<dynamic>();
            // dataself stays an empty list when ParentCode is absent or matches no enabled user.
            if (!string.IsNullOrEmpty(ParentCode))
            {
                alldata = sUser.GetDynamicList(ParamQuery.Instance().Select("UserCode,UserId,UserName,OrganizeCode,Description")
                    .AndWhere("UserCode", ParentCode).AndWhere("IsEnable", 1));
                if (alldata.Count > 0)
                    dataself = alldata;
            }
            alldata = sUser.GetDynamicList(ParamQuery.Instance().Select("UserCode,UserId,UserName,OrganizeCode,Description")
                    .AndWhere("ParentCode", userInfo.UserCode).AndWhere("IsEnable", 1));
            if (alldata.Count > 0)
            {
                datadown = alldata;
                // For example, datadown codes A and B build "'A','B'," and the trim turns it into
                // "'A','B'", which is then used as the Cp.In list.
                var dowCodes = "";
                foreach (var item in datadown)
                {
                    dowCodes += "'" + item.UserCode + "',";
                }
                dowCodes = dowCodes.TrimEnd(',');
                alldata = sUser.GetDynamicList(ParamQuery.Instance().Select("UserCode,UserId,UserName,OrganizeCode,Description")
                    .AndWhere("ParentCode", dowCodes, Cp.In).AndWhere("IsEnable", 1));
                if (alldata.Count > 0)
                    dataup = alldata;
            }

            // The anonymous object's property names dataself, datadown and dataup become the keys
            // of the reply, and each list may be empty.
            var tuanduis = new
            {
                dataself,
                datadown,
                dataup
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(tuanduis), "操作成功", context);
        }

        /// <summary>
        /// Sends the order number to sms_ConsumerService and returns its result as the success
        /// data.
        /// </summary>
        public void SendShopWxPayMessage(HttpContext context)
        {
            string OrderNum = context.Request["OrderNum"];
            var result = new sms_ConsumerService().SendShopWxPayMessage(OrderNum);
            APIUtility.AjaxSuccess(result, "操作成功", context);
        }

        /// <summary>
        /// Works only while the report's ServiceStatus is "0". Type "1" sets ServiceStatus 2 and
        /// ServiceRemark 1, and any other Type records the request's ServiceTime instead. Both
        /// paths store the remark, operator mobile, current time and cancel name and code.
        /// </summary>
        public void ConsumerOperateWXReport(HttpContext context)
        {
            string RepairOrder = context.Request["RepairOrder"];
            string Type = context.Request["Type"];
            string Remark = context.Request["Remark"] ?? "";
            string CancelName = context.Request["CancelName"] ?? "";
            string CancelCode = context.Request["CancelCode"] ?? "";
            string Mobile = context.Request["Mobile"];

            sms_WXRepairService service = new sms_WXRepairService();
            sys_WebMessageService serviceweb = new sys_WebMessageService();

            var model = service.GetDynamic(ParamQuery.Instance().Select("ServiceStatus").AndWhere("RepairOrder", RepairOrder), true);
            if (model.ServiceStatus != "0")
            {
                APIUtility.AjaxFail("0", "该微信报单未满足操作状态，请联系客服进行操作！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            ParamUpdate param = ParamUpdate.Instance();
            if (Type == "1")
            {
                param.Column("ServiceStatus", 2).Column("ServiceRemark", 1);
            }
            else
            {
                string ServiceTime = context.Request["ServiceTime"];
                param.Column("ServiceTime", ServiceTime);
            }
            param.Column("CancellationRemark", Remark).Column("Operator", Mobile)
                .Column("OperatorDate", DateTime.Now).Column("CancelName", CancelName).Column("CancelCode", CancelCode).AndWhere("RepairOrder", RepairOrder);
            service.Update(param);
            // Next, the web messages whose WorkOrderID equals the repair order are marked checked,
            // and this update's return value is sent back as text.
            var ret = serviceweb.Update(ParamUpdate.Instance().Column("HasCheck", 1).Column("UpdateDate", DateTime.Now).AndWhere("WorkOrderID", RepairOrder));
            APIUtility.AjaxSuccess(ret+"", "操作成功", context);
        }

        /// <summary>
        /// Maps the report's TypeName to a code under "ServiceStopReason" and returns the
        /// value/text children of that code.
        /// </summary>
        public void GetUserCancel(HttpContext context)
        {
            string RepairOrder = context.Request["RepairOrder"];

            sms_WXRepairService service = new sms_WXRepairService();
            var model = service.GetDynamic(ParamQuery.Instance().Select("ServiceStatus,TypeName").AndWhere("RepairOrder", RepairOrder), true);
            if (model != null)
            {
                string type = new sys_codeService().GetCodeByTextImport(model.TypeName, "ServiceStopReason");
                if (string.IsNullOrEmpty(type))
                {
                    // With no mapping, "##" is used as the parent code.
                    type = "##";
                }
                List<dynamic> types = new sys_codeService().GetValueTextListByParentCodeNoNull(type);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(types), "操作成功", context);
                return;
            }
            else
            {
                // model is null on this branch, so a serialized null is returned with a success
                // status.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功", context);
                return;
            }
        }

        #region 基类属性
        /// <summary>
        /// Returning false tells the IHttpHandler host not to reuse this handler instance for
        /// another request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
        #endregion
    }
}
