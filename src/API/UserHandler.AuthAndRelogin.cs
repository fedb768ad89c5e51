/*
 * Signs a user in from a mobile number, or re-signs them in from a stored userId and hashCode, and
 * then builds one login reply. AuthLogin looks the number up as a worker first and falls back to a
 * platform user, building a worker record from that user. It then adds ",1" or ",0" to
 * OrganizeCode, saves a posted openid and hands off to GetDataForLoginTest. relogin checks the
 * pair through App_AutoLogin, reloads the worker and passes the stored password on.
 * GetDataForLoginTest issues a token, derives hashCode, computes leftDay, counts records using the
 * OrganizeCode part before the comma, logs the login and writes the JSON reply.
 */
using System;
using System.Web;
using System.Web.Security;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {
        #region   登录验证
        public void AuthLogin(HttpContext context)
        {
      
            // The mobile is used untrimmed as both the worker key and the platform user's mobile.
            string mobile = context.Request["mobile"];
            string openid = context.Request["openid"] == null ? "" : context.Request["openid"].ToString();
           
            string name = context.Request["name"] == null ? "" : context.Request["name"].ToString();
            string headimg = context.Request["headimg"] == null ? "" : context.Request["headimg"].ToString();
            string unionid = context.Request["unionid"] == null ? "" : context.Request["unionid"].ToString();

            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("0", "手机号码为空，无法登录!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // A worker record is keyed by WorkerCode, which is the mobile number.
            var worker = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", mobile));


            // The fallback accepts a platform user whose UserMobile matches. Only a user with a
            // non-empty UserCode may log in.
            if (worker == null || string.IsNullOrEmpty(worker.WorkerCode))
            {
                sys_user user = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserMobile", mobile));

                if (user == null || string.IsNullOrEmpty(user.UserCode))
                {
                    APIUtility.AjaxFail("0", "该号码无权限访问，请联系平台核实", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                // A worker row may exist with an empty WorkerCode. That object is reused and its
                // fields are overwritten below.
                if (worker == null)
                {
                    worker = new View_WorkerLogin();
                }
                worker.WorkerCode = user.UserMobile;
                worker.WorkerNo = user.UserCode;
                worker.WorkerName = user.UserName;

                // The Department of the user's organize decides WorkerType: "-2" for the listed
                // department, "-1" for any other.
                var bm = new sys_organizeService().GetModel(ParamQuery.Instance().AndWhere("OrganizeCode", user.OrganizeCode));

                if (bm.Department == "494167")//区分app 用工程师还是安装点
                {
                    worker.WorkerType = "-2";
                }
                else
                {
                    worker.WorkerType = "-1";
                }
                worker.OrganizeCode = user.OrganizeCode;
                worker.OrganizeName = "";
                worker.Mobile = user.UserMobile;
            }

            // Stored paths carry a relative upload prefix. It is removed and the ProductImg base
            // is put in front, so "..\\..\\Upload\\a.jpg" becomes base + "\\a.jpg".
            if (!string.IsNullOrEmpty(worker.Pic))
            {
                worker.Pic = ZConfig.GetOtherConfigString("ProductImg") + worker.Pic.Replace("..\\..\\Upload", "");
            }
            // GetDataForLoginTest splits at ',' and uses part [0] for its queries, so the suffix
            // only travels to the client. For example "0501" becomes "0501,0".
            if (worker.OrganizeCode.StartsWith("04010203"))
            {
                worker.OrganizeCode = worker.OrganizeCode + ",1";
            }
            else
            {
                worker.OrganizeCode = worker.OrganizeCode + ",0";
            }
            
            #region    微信登录字段添加

            // The openid is saved only when it is posted non-empty. The sms_worker row matching
            // the mobile gets WXNumber set and ConfigJSON emptied.
            if (!string.IsNullOrEmpty(context.Request["openid"]))
            {
                string config = string.Empty;
                openid = context.Request["openid"];
                worker.WXNumber = openid;
                new sms_workerService().Update(ParamUpdate.Instance().Column("WXNumber", openid).Column("ConfigJSON", config).AndWhere("WorkerCode", mobile));
            }
            #endregion
            // Cleared so the serialized worker in the reply carries no password.
            worker.Password = "";
            // The mobile is passed as pass here, so hashCode becomes MD5(token + mobile).
            GetDataForLoginTest(worker, mobile, context);
        }
        #endregion

        private void relogin(HttpContext context)
        {
            string userId = (context.Request["userId"] ?? "").Trim();
            string hashCode = (context.Request["hashCode"] ?? "").Trim();
            string cid = context.Request["cid"];
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(hashCode))
            {
                APIUtility.AjaxFail("0", "登录错误，请检查用户名及密码！", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            sms_workerService walw = new sms_workerService();
            // "-1" and "-2" are the failure codes. Any other value is treated as success.
            string flag = walw.App_AutoLogin(userId, hashCode, cid);
            if (flag == "-1")
            {
                APIUtility.AjaxFail("0", "无此用户，请先注册", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            else if (flag == "-2")
            {
                APIUtility.AjaxFail("0", "登录错误，请检查用户名及密码", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                // The stored password is captured before it is blanked, so hashCode in this path
                // is MD5(token + stored password).
                var worker = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", userId));
                string passwordPost = worker.Password;
                worker.Password = "";
                GetDataForLoginTest(worker, passwordPost, context);
            }
        }

        public static void GetDataForLoginTest(View_WorkerLogin worker, string pass, HttpContext context)
        {
            AccessTokenService accTokenService = new AccessTokenService();
            // A result of 0 aborts with a failure reply. Any other value continues. The client's
            // version is passed along.
            int result = accTokenService.TokenLogin(worker, context.Request["version"]);
            if (result == 0)
            {
                APIUtility.AjaxFail("0", "登录出错,请稍后再试!", System.Net.HttpStatusCode.GatewayTimeout, context);
                return;
            }
            // The token is read back after TokenLogin, keyed by WorkerCode and WorkerNo.
            AccessToken token = accTokenService.GetToken(worker.WorkerCode, worker.WorkerNo);
            // Lowercase hex MD5 of the token text followed by pass. The client returns this value
            // together with userId to relogin.
            string hashCode = FormsAuthentication.HashPasswordForStoringInConfigFile(token.token + pass, "MD5").ToLower();

            // leftDay stays -1 unless an end time is set and lies after a date one year ago. An
            // end time 10 days ahead gives 10, and one 30 days past gives -30, since Days
            // truncates.
            int leftDay = -1; worker.leftDay = leftDay;
            if ((worker.PointContactEndTime != null) && ((DateTime)worker.PointContactEndTime > DateTime.Now.AddYears(-1)))
            {
                leftDay = ((DateTime)worker.PointContactEndTime).Subtract(DateTime.Now).Days;
                worker.leftDay = leftDay;
            }
            int checkIfCheckPoint = new sms_WorkerOrganizeService().GetField<int>(ParamQuery.Instance().Select("ID").From("sms_WorkerOrganize").AndWhere("OrganizeCode", worker.OrganizeCode.Split(',')[0]));
            // With no sms_WorkerOrganize row for the organize, only worker.leftDay is reset. The
            // top-level leftDay in the reply keeps the computed value.
            if (checkIfCheckPoint <= 0)
            {
                worker.leftDay = -1;
            }

            // The login is logged only after a token exists.
            accTokenService.InsertLoginLog(token);

            int workcount = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder ").AndWhere("WorkerID", worker.WorkerCode)
                .AndWhere("Status", string.Format("(Status='{0}' or Status='{1}')", 613, 613), Cp.SQL));

            int workCountConfirm = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkOrder ").AndWhere("ReceivePoint", worker.OrganizeCode.Split(',')[0]).AndWhere("Status", "608"));
            // -- 机构下属会员总会数
            int consumerCount = new sms_ConsumerService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_Consumer ").AndWhere("Organize", worker.OrganizeCode.Split(',')[0]));
            // -- 二级安装点下挂的工程师
            int EngineerCount = new sms_WorkerOrganizeService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkerOrganize ").AndWhere("IsDeleted", 0).AndWhere("OrganizeCode", worker.OrganizeCode.Split(',')[0]));
            // -- 操作日志
            int Log = new sms_maintainLogService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_maintainLog ").AndWhere("OperateOrgnaize", worker.OrganizeCode.Split(',')[0]));

            int pointMessageCount = new sms_WorkerMemoService().GetField<int>(ParamQuery.Instance().Select("count(*)").From("sms_WorkerMemo ").AndWhere("status", "0").AndWhere("Deleted", "0").AndWhere("WorkerCode", worker.WorkerCode));

            int workWXRepairCount = new sms_WXRepairService().GetField<int>(ParamQuery.Instance().Select("count(*)").From(" sms_WXRepair ").AndWhere("ServiceStatus", "0").AndWhere("Organize", worker.OrganizeCode.Split(',')[0]));

            int workDistibutionCSRCount = new sms_WorkOrderService().GetField<int>(ParamQuery.Instance().Select("count(*)").From(" sms_WorkOrder ").AndWhere("IsDistribution_CSM", "1").AndWhere("ReceivePoint", worker.OrganizeCode.Split(',')[0]));

            // The unread count comes back as a dynamic row through the alias UnreadNum. It counts
            // messages for WorkerNo with HasCheck 0.
            var messageUnreadNum = new sys_WebMessageService().GetDynamic(ParamQuery.Instance().Select("count(*) UnreadNum").AndWhere("ConsumerID", worker.WorkerNo).AndWhere("HasCheck", 0), true);

            var dt = new
            {
                workcount = workcount,
                workCountCheck = workCountConfirm,
                workWXcount = workWXRepairCount,
                consumerCount = consumerCount,
                MyEngineer = EngineerCount,
                unreadNum = messageUnreadNum.UnreadNum,
                pointMessageCount = pointMessageCount,
                Log = Log,
                workDistibutionCSRCount = workDistibutionCSRCount
            };
            // The reply is built by string concatenation. The key "workcount" holds the whole
            // counts object, while worker is serialized with Newtonsoft and the counts with
            // JsonAllStringConvert.
            APIUtility.AjaxSuccess("{\"worker\":" + Newtonsoft.Json.JsonConvert.SerializeObject(worker) + ", \"token\":\"" + token.token + "\", \"hashCode\":\"" + hashCode + "\",\"leftDay\":" + leftDay.ToString() + ",\"workcount\":" + JsonAllStringConvert.SerializeObject(dt) + "}", "操作成功", context);

        }
    }
}
