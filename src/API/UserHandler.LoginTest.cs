/*
 * Handles a test login where the username is a mobile number and the password is an SMS
 * verification code tied to a createtime token. The caller is resolved first as a worker view
 * record; failing that, as a system user found by mobile and then by user code, which marks the
 * caller as a clerk. A login needs an organization code. The service end time comes from the
 * latest worker-organize record, and a flag suffix is added to the organization code. The code is
 * then checked against a stored SMS record. On a match, any supplied openid is saved, the password
 * is blanked and the model goes to GetDataForLoginTest. Each failed check ends with an AjaxFail
 * reply.
 */
namespace Bralera.Web.WebAPI.API
{
    using System;
    using System.Net;
    using System.Web;
    using Bralera.Core;
    using Bralera.Models;
    using Bralera.Utils;

    public partial class UserHandler : BaseHandler
    {
        public void loginTest(HttpContext context)
        {
            string mobile = context.Request["username"];
            string code = context.Request["password"];
            string timeToken = context.Request["createtime"];
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(code))
            {
                APIUtility.AjaxFail("0", "用户名或验证码不能为空!", HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                string appid = context.Request["appid"];
                // A literal "null" string sent by a client is treated as no appid.
                if ("null" == appid) appid = "";
                string device = context.Request["device"];
                string iosToken = context.Request["iosToken"];
                // Falls back to an empty record, so the property writes below still work; an empty
                // WorkerCode then means no worker was found.
                View_WorkerLogin model = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", mobile), true) ?? new View_WorkerLogin();
                SiteSettings masterSettings = SettingsManager.GetMasterSettings(false);
                // Set before the lookups as the default; it becomes "clerk" only when a system
                // user with a user code is found.
                model.WorkerType = "worker";
                if ((model == null) || string.IsNullOrEmpty(model.WorkerCode))
                {
                    sys_user user = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", mobile), true);
                    if ((user == null) || string.IsNullOrEmpty(user.UserCode))
                    {
                        // The second lookup treats the username as a user code instead of a mobile
                        // number; if neither lookup matches, an empty sys_user is used.
                        user = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserCode", mobile), true) ?? new sys_user();
                    }
                    model.WorkerCode = user.UserMobile;
                    model.WorkerNo = user.UserCode;
                    model.WorkerName = user.UserName;
                    sys_organize organize = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere("OrganizeCode", user.OrganizeCode), true);
                    if (!string.IsNullOrEmpty(user.UserCode))
                    {
                        model.WorkerType = "clerk";
                    }
                    model.OrganizeCode = user.OrganizeCode;
                    model.OrganizeName = "";
                    model.Mobile = user.UserMobile;
                    if ((user == null) || string.IsNullOrEmpty(user.UserCode))
                    {
                        model.WorkerCode = mobile;
                        model.OrganizeCode = timeToken;
                        model.Password = code;
                        APIUtility.AjaxFail("0", "用户不存在，请加盟注册后进行登陆!", HttpStatusCode.MethodNotAllowed, context);
                        // The return is needed because the code below would otherwise keep
                        // building a login for a missing user.
                        return;
                    }
                }
                if (!string.IsNullOrEmpty(model.Pic))
                {
                    // A stored path such as ..\..\Upload\a.jpg becomes the ProductImg prefix
                    // followed by \a.jpg.
                    model.Pic = ZConfig.GetOtherConfigString("ProductImg") + model.Pic.Replace(@"..\..\Upload", "");
                }
                if (string.IsNullOrEmpty(model.OrganizeCode))
                {
                    APIUtility.AjaxFail("0", "师傅的服务网点不存在，请联系管理员设置!", HttpStatusCode.MethodNotAllowed, context);
                }
                else
                {
                    // Only the row with the latest ServiceEndTime for this mobile is considered.
                    dynamic workerOrganize = new sms_WorkerOrganizeService().GetDynamic(ParamQuery.Instance().Select(" top 1 * ").AndWhere("WorkerCode", mobile).OrderBy(" ServiceEndTime desc "), true);
                    if (workerOrganize != null)
                    {
                        // An expired end time is copied only for station leaders; for other
                        // workers whose end time has expired, PointContactEndTime stays as loaded.
                        if (workerOrganize.ServiceEndTime != null && workerOrganize.ServiceEndTime < DateTime.Now && model.IsStationLeader)
                        {
                            model.PointContactEndTime = workerOrganize.ServiceEndTime;
                        }
                        else if (!(workerOrganize.ServiceEndTime != null && workerOrganize.ServiceEndTime < DateTime.Now))
                        {
                            model.PointContactEndTime = workerOrganize.ServiceEndTime;
                        }
                    }
                    else
                    {
                        // With no worker-organize row, access runs for 30 days from now.
                        model.PointContactEndTime = DateTime.Now.AddDays(30);
                    }
                    // For example, "0401020399" becomes "0401020399,1" and "0502" becomes
                    // "0502,0".
                    if (!string.IsNullOrEmpty(model.OrganizeCode) && model.OrganizeCode.StartsWith("04010203"))
                    {
                        model.OrganizeCode += ",1";
                    } else {
                        model.OrganizeCode += ",0";
                    }
                    // Mobile, code and time token must all match. When no row matches, an empty
                    // sms_SendMsg is used, and its empty GUID rejects the code.
                    sms_SendMsg model1 = new sms_SendMsgService().GetModel(ParamQuery.Instance().AndWhere("Moblie", mobile).AndWhere("Code", code).AndWhere("TimeToken", timeToken), true) ?? new sms_SendMsg();
                    if (!string.IsNullOrEmpty(model1.GUID))
                    {
                        if (!string.IsNullOrEmpty(context.Request["openid"]))
                        {
                            string configJson = string.Empty;
                            string openId = context.Request["openid"];
                            model.WXNumber = openId;
                            // Stores the openid on the worker row keyed by mobile and sets
                            // ConfigJSON to an empty string.
                            new sms_workerService().Update(ParamUpdate.Instance().Column("WXNumber", openId).Column("ConfigJSON", configJson).AndWhere("WorkerCode", mobile));
                        }
                        // The password is blanked before the model is handed on to build the
                        // response.
                        model.Password = "";
                        GetDataForLoginTest(model, code, context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "验证码错误!", HttpStatusCode.MethodNotAllowed, context);
                    }
                }
            }
        }
    }
}
