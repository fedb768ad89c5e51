/*
 * Handles the worker login request and several related worker endpoints. Each method reads its
 * inputs from the HttpContext request, calls a data service or ApiUtils, and replies through
 * APIUtility's AjaxSuccess or AjaxFail helpers. login checks the credentials and the audit state,
 * then hands off to GetDataForLogin. The update endpoints treat the literal text "null" as empty.
 * PostCode and PostModelCode exchange a client code for identifiers. WorkerCount builds a
 * View_WorkerLogin and passes it to GetWorkerCount.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Core.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {
        #region 登录
        private void login(HttpContext context)
        {
            var name = context.Request["username"];
            var password = context.Request["password"];

            // An empty username or password fails before any lookup, with the same message as a
            // wrong password.
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                APIUtility.AjaxFail("0", "用户名或密码错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                string appid = context.Request["appid"];
                if (appid == "null") appid = "";
                string device = context.Request["device"];
                string iosToken = context.Request["iosToken"];
                // The worker is found only when both WorkerCode and Password match the request
                // values.
                var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", name).AndWhere("Password", password));

                // A returned model with an empty WorkerCode is treated as not found, just like
                // null.
                if (worker == null || string.IsNullOrEmpty(worker.WorkerCode))
                {
                    APIUtility.AjaxFail("0", "用户名或密码错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                else
                {
                    // Only workers whose AuditState equals AUDIT_PASSED may continue; any other
                    // state gets a separate message.
                    if (worker.AuditState != CommonString.AUDIT_PASSED)
                    {
                        APIUtility.AjaxFail("0", "账户状态异常,请管理员确认!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                        return;
                    }
                }

                // The password is blanked on the model before it is handed on, but the request
                // password is still passed separately.
                worker.Password = "";
                GetDataForLogin(worker, password, context);
            }

        }
        #endregion

        //新增推送UNI
        public void postCid(HttpContext context, SecureWorker user)
        {
            string appid = context.Request["appid"];
            // A client may send the literal string "null"; it becomes empty, so no update runs and
            // the fail reply is sent.
            if (appid == "null") appid = "";
            if (!string.IsNullOrEmpty(appid))
            {
                string device = context.Request["device"];
                string iosToken = context.Request["iosToken"];
                // Success needs at least one updated row; a count of zero falls through to the
                // fail reply below.
                var count = new sms_workerService().UpdateCid(user.WorkerCode, appid, device, iosToken);
                if (count > 0) {
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                    return;
                }
            }
            // Reached when appid is missing or no row was updated.
            APIUtility.AjaxFail("0", "提交失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
        }

        //更新微信FormID
        public void UpdateWXFormId(HttpContext context, SecureWorker user)
        {
            string formid = context.Request["form_id"];
            // Uses the same "null"-as-empty rule as postCid, so such a form_id ends in the fail
            // reply.
            if (formid == "null") formid = "";
            if (!string.IsNullOrEmpty(formid))
            {
                var reuslt = new sms_WorkerWXFormInfoService().UpdateWXFormId(formid, user.WorkerCode);
                if (reuslt > 0)
                {
                    APIUtility.AjaxSuccess("0", "操作成功！", context);
                    return;
                }
            }
            APIUtility.AjaxFail("0", "提交失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
        }


        //获取openId
        public void PostCode(HttpContext context)
        {
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string sessionKey = string.Empty;
                // The session key from the out parameter is discarded; only the openId is
                // returned.
                var openId = ApiUtils.GetOpenIdInWxAppByCode(context.Request["code"], out sessionKey);
                APIUtility.AjaxSuccessMsg(openId, "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "code 不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
        }

        public void PostModelCode(HttpContext context)
        {
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string sessionKey = string.Empty;
                var openId = "";
                // The result is read by key below; a missing key yields null and leaves that field
                // as an empty string.
                var reuslt = ApiUtils.GetModelOpenIdInWxAppByCode(context.Request["code"], out sessionKey);

                #region 记录错误信息
                // The raw result is written to app_error_log on every call, not only on failure,
                // with the request code stored in the stacktrace column.
                new app_error_logService().Insert(ParamInsert.Instance()
                    .Column("stacktrace" , context.Request["code"])
                    .Column("errortime",DateTime.Now)
                    .Column("errormessage",JsonAllStringConvert.SerializeObject(reuslt)));
                string sessionKey2 = "";
                string unId = "";
                if (reuslt["openid"] != null)
                {
                    openId = reuslt["openid"].ToString();
                }
                if (reuslt["session_key"] != null)
                {
                    sessionKey2 = reuslt["session_key"].ToString();
                }
                if (reuslt["unionid"] != null)
                {
                    unId = reuslt["unionid"].ToString();
                }
                #endregion

                // All three fields are always present in the reply; any value the result lacked is
                // an empty string.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new{
                    sessionKey = sessionKey2,unionId =unId, openId = openId
                }), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "code 不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
        }


        #region 获取用户当前未完成的任务数
        public void WorkerCount (HttpContext context, SecureWorker user)
        {
            var model = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode));
            // A view row that has a mobile number is passed on unchanged.
            if (model != null && !string.IsNullOrEmpty(model.Mobile)) {

                GetWorkerCount(model, "", context);
            } else {
                // Otherwise the WorkerCode is looked up as a sys_user UserCode to borrow its
                // OrganizeCode, which stays null if no user is found.
                var loginUser = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserCode", user.WorkerCode));
                // A view row with an empty Mobile is reused, keeping its other fields; only a
                // missing row is replaced by a new model.
                if (model == null) model = new View_WorkerLogin();
                model.WorkerCode = user.WorkerCode;
                model.OrganizeCode = loginUser == null ? null : loginUser.OrganizeCode;
                GetWorkerCount(model, "", context);
                return;
            }

        }
        #endregion
    }
}
