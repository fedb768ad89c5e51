/*
 * Answers authenticated worker API calls by key: counts work orders and announcements for a home
 * screen, changes a worker's password or display name, and lists enabled top-level system codes of
 * a given type. Plain GET and POST go unchanged to the base class. Secure GET and POST dispatch on
 * the apiKey string to protected handlers, and any unknown key gets a 501 NotImplemented failure.
 * Each handler reads parameters from context.Request, builds a ParamQuery for a service, and ends
 * each branch with one APIUtility.AjaxSuccess or AjaxFail call. Handlers share no state; each
 * creates its own service and query objects.
 */
namespace Bralera.Web.WebAPI.API
{
    #region using 引用命名空间
    using System.Net;
    using System.Web;
    using Bralera.Models;
    using Bralera.Utils;

    #endregion using 引用命名空间

    public class PlatformHandler : BaseHandler
    {
        #region 重写 Http请求
        /// <summary>
        /// Adds nothing to the base GET handling; it only delegates.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {

            base.HandleHttpGET(apiKey, context);
        }

        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {

            base.HandleHttpPOST(apiKey, context);
        }
        #endregion

        #region 安全的数据请求

        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            // Keys are compared as exact, case-sensitive strings. ResetPassword is not listed
            // here, so a GET for it falls to the 501 default.
            switch (apiKey)
            {
                case "GetMyHomeData":
                    this.GetMyHomeData(user, context);
                    break;
                case "ResetUserName":
                    this.ResetUserName(user, context);
                    break;
                case "SysCode":
                    this.SysCode(user, context);
                    break;
                case "GetSysCode":
                    this.GetSysCode(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {

            // ResetPassword is the only POST key, so GET-only keys sent by POST also get 501.
            switch (apiKey)
            {

                case "ResetPassword":
                    this.ResetPassword(user, context);
                    break;

                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        #endregion
        #region  对方法私有化

        /// <summary>
        /// The two work order counts differ only in their status constant, and both are limited to
        /// orders whose WorkerID is the caller's WorkerCode. The announcement count uses an empty
        /// query, so it covers all announcements, not just this worker's.
        /// </summary>
        protected void GetMyHomeData(SecureWorker user, System.Web.HttpContext context)
        {
            int receiveCount=0;//接单
            int dealCount=0;//处理中
            int noticeCount = 0;//通知
            //获取接单
            var workorder = new sms_WorkOrderService();
            var receiveQuery = new Bralera.Core.ParamQuery();
            receiveQuery.AndWhere("WorkerID", user.WorkerCode).AndWhere("Status", Bralera.Core.Core.CommonString.SEND_SERVICE_STATUS);
            receiveCount=workorder.CountWorkerOrders(receiveQuery);

             //获取处理中
            var dealQuery = new Bralera.Core.ParamQuery();
            dealQuery.AndWhere("WorkerID", user.WorkerCode).AndWhere("Status", Bralera.Core.Core.CommonString.RECEIVING_SERVICE_STATUS);
            dealCount=workorder.CountWorkerOrders(dealQuery);

            var announcement = new sms_AnnouncementService();
            var query = new Bralera.Core.ParamQuery();
            noticeCount= announcement.CountAnnouncement(query);

            // The JSON is built by concatenation, which needs no escaping because every value is
            // an int; for counts 2, 1 and 5 the data is
            // {"receiveCount":2,"dealCount":1,"noticeCount":5}.
            string jsonStr = "{\"receiveCount\":" + receiveCount.ToString() + ",\"dealCount\":" + dealCount.ToString() + ",\"noticeCount\":" + noticeCount.ToString() + "}";
            APIUtility.AjaxSuccess(jsonStr, "操作成功", context);
        }


        /// <summary>
        /// 重置密码
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void ResetPassword(SecureWorker user, System.Web.HttpContext context)
        {
            // Missing values become empty and both are trimmed, so " abc " and "abc" count as the
            // same password.
            string oldPSW = (context.Request["oldPSW"] ?? string.Empty).Trim();
            string newPSW = (context.Request["newPSW"] ?? string.Empty).Trim();
            // The stored record is loaded before any check, so the lookup runs even when the
            // request is rejected.
            sms_worker model = new sms_workerService().GetModel(new Bralera.Core.ParamQuery().AndWhere("WorkerCode", user.WorkerCode));

            // Checks run in order: empty new password, new equal to old, old not matching the
            // stored value, then no record. Because the mismatch branch needs a record, a missing
            // worker reaches the last branch and gets the same message, differing only in a
            // full-width exclamation mark.
            if (string.IsNullOrEmpty(newPSW))
            {
                APIUtility.AjaxFail("0", "新密码不能为空！", HttpStatusCode.MethodNotAllowed, context);
            }
            else if (oldPSW == newPSW)
            {
                APIUtility.AjaxFail("0", "新密码不可与原密码一致！", HttpStatusCode.MethodNotAllowed, context);
            }
            else if (model != null && oldPSW != model.Password)
            {
                APIUtility.AjaxFail("0", "原密码错误!", HttpStatusCode.MethodNotAllowed, context);
            }
            else if (model == null || string.IsNullOrEmpty(model.WorkerCode))
            {
                APIUtility.AjaxFail("0", "原密码错误！", HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                model.Password = newPSW;
                // A positive affected-row count is taken as success; zero or less is reported as
                // failure.
                int cnt = new sms_workerService().UpdateModel(model);
                if (cnt > 0) APIUtility.AjaxSuccess("0", "操作成功！", context);
                else APIUtility.AjaxFail("0", "密码修改失败！", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        //获取系统编码
        protected void SysCode(SecureWorker user, System.Web.HttpContext context)
        {
            string code = context.Request["servicecode"];
            // A missing or empty servicecode parameter is rejected before any query runs.
            if (string.IsNullOrEmpty(code))
            {
                APIUtility.AjaxFail("0", "编码不能为空！", HttpStatusCode.NotImplemented, context);

            }
            else
            {
                // Selects Code and Text of enabled codes of the requested type whose ParentCode is
                // empty or null, ordered by Seq ascending. The ParentCode condition is passed as
                // literal SQL text via Cp.SQL instead of as a value.
                var list = new sys_codeService().GetDynamicList(
                    new Bralera.Core.ParamQuery()
                    .Select("Code,Text")
                    .AndWhere("CodeType", code)
                    .AndWhere("IsEnable", "1")
                    .AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Bralera.Core.Cp.SQL)
                    .OrderBy(" Seq asc ")
                    );
                APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(list), "操作成功！", context);
            }
        }

        protected void GetSysCode(SecureWorker user, System.Web.HttpContext context)
        {
            // Reads the type from syscode, not servicecode as SysCode does.
            string code = context.Request["syscode"];
            if (string.IsNullOrEmpty(code))
            {
                APIUtility.AjaxFail("0", "编码不能为空！", HttpStatusCode.NotImplemented, context);

            }
            else
            {
                // Uses the same filters and order as SysCode but returns Code renamed to value
                // plus text, Description, PicUrl and IsDefault.
                var list = new sys_codeService().GetDynamicList(
                    new Bralera.Core.ParamQuery()
                    .Select("Code as value,text,Description,PicUrl,IsDefault")
                    .AndWhere("CodeType", code)
                    .AndWhere("IsEnable", "1")
                    .AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Bralera.Core.Cp.SQL)
                    .OrderBy(" Seq asc ")
                    );
                APIUtility.AjaxSuccess(Newtonsoft.Json.JsonConvert.SerializeObject(list), "操作成功！", context);
            }
        }

        /// <summary>
        /// 修改用户名
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void ResetUserName(SecureWorker user, System.Web.HttpContext context)
        {
            string newName = context.Request["newName"];
            // The name is not trimmed, so a whitespace-only name passes this check.
            if (string.IsNullOrEmpty(newName))
            {
                APIUtility.AjaxFail("0", "用户名不能为空！", HttpStatusCode.NotImplemented, context);

            }
            else
            {
                // The worker is loaded by the caller's WorkerCode, and a separate service instance
                // performs the update.
                sms_worker model = new sms_workerService().GetModel(new Bralera.Core.ParamQuery().AndWhere("WorkerCode", user.WorkerCode));

                model.WorkerName = newName;
                int cnt = new sms_workerService().UpdateModel(model);
                if (cnt > 0) APIUtility.AjaxSuccess("0", "操作成功！", context);
                else APIUtility.AjaxFail("0", "修改用户名失败！", HttpStatusCode.NotImplemented, context);
            }
        }

        public bool IsReusable
        {
            get
            {
                // The getter always returns false, so any caller reading this property is told not
                // to reuse a handler instance.
                return false;
            }
        }
        #endregion
    }
}
