/*
 * Serves the mall API's work-order requests: lists by mobile, the status catalogue, orders
 * awaiting invoices, detail, progress, worker info, review submission and a share QR code. Most
 * methods read query or form fields from the request, call the sms_MallConsumerMapService
 * instance, serialize the result and write it through APIUtility.AjaxSuccess. GetWorkOrderProgress
 * and SubmitAppraise first pass their expected parameter names and the sign to checkParam and stop
 * on any message it returns. The APPID field is looked up against the MerchantNo column of the
 * organization app settings, both to scope lists to an organization and to pick credentials for
 * the QR code.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.WeChat.MP.app;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// Lists a customer's work orders filtered by start date, Type, Status and BackStates,
        /// scoped to the organization that owns the calling app; missing Status, BackStates or
        /// APPID fields become empty strings.
        /// </summary>
        public void GetWorkOrderList(HttpContext context, string sign)
        {
            HttpRequest Request = context.Request;
            var svc = sms_MallConsumerMapService.GetInstance();
            string startDate = Request["startDate"];
            List<object> list = new List<object>();
            string Status = Request["Status"] == null ? "" : Request["Status"];
            string BackStates = Request["BackStates"] == null ? "" : Request["BackStates"];
            string appid = Request["APPID"] == null ? "" : Request["APPID"];
            string OrganizeID = "";
            // When no settings row matches the APPID, OrganizeID stays empty and is still passed
            // to the list query.
            var appinfo = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid), true);
            if (appinfo != null)
            {
                OrganizeID = appinfo.Organize;
            }
            // Without a Mobile field no query runs, and the empty list is returned as a successful
            // response.
            if (!string.IsNullOrEmpty(Request["Mobile"]))
            {
                list = svc.GetWorkOrderListByMobile(Request["Mobile"], startDate, Request["Type"], Status, BackStates, OrganizeID);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }

        }


        /// <summary>
        /// 获取全部工单状态
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetWorkOrderStatus(HttpContext context, string sign)
        {
            var svc = new sms_WorkOrderService();
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(svc.GetWorkOrderStatus()), "操作成功！", context);
        }
        #region 待开票工单列表
        /// <summary>
        /// 待开票工单列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetInVoiceWorkOrderListByMobile(HttpContext context, string sign)
        {
            HttpRequest Request = context.Request;
            var svc = sms_MallConsumerMapService.GetInstance();
            string startDate = Request["startDate"];
            List<object> list = new List<object>();
            // Mobile and Type are passed as read, so a missing field reaches the service as null.
            list = svc.GetInVoiceWorkOrderListByMobile(Request["Mobile"], startDate, Request["Type"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        #endregion


        #region 工单详情
        /// <summary>
        /// 工单详情
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetWorkOrderDetail(HttpContext context, string sign)
        {
            HttpRequest Request = context.Request;
            var workOrder = sms_MallConsumerMapService.GetInstance();
            // Only ServiceNumber is read here, despite the method name on the service.
            var data = workOrder.GetWorkOrderDetailByMobile(Request["ServiceNumber"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
        #endregion

        #region 工单进度
        public void GetWorkOrderProgress(HttpContext context, string sign)
        {
            Dictionary<string, int> parameter = new Dictionary<string, int> {
                {"ServiceNumber",1 },
                {"NonceStr",1 }
            };
            // A non-empty result from checkParam is the failure message and is sent back with
            // NotAcceptable.
            String _value = checkParam(parameter, context, sign);
            if (!String.IsNullOrEmpty(_value))
            {
                //未通过验证
                APIUtility.AjaxFail("0", _value, HttpStatusCode.NotAcceptable, context);
                return;
            }
            HttpRequest Request = context.Request;
            var workOrder = sms_MallConsumerMapService.GetInstance();
            var data = workOrder.GetWorkOrderProgress(Request["ServiceNumber"]);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
        #endregion

        #region 获取师傅信息
        /// <summary>
        /// 获取师傅信息
        /// </summary>
        protected void GetWorkerInfo(HttpContext context, string sign)
        {
            HttpRequest Request = context.Request;
            //师傅id
            string WorkerID = Request["WorkerID"];
            // The WorkerID request field is matched against the WorkerNo column.
            var worker = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerNo", WorkerID), true);
            // A worker record without a WorkerCode is treated the same as a missing one.
            if (worker == null || worker.WorkerCode == null)
            {
                APIUtility.AjaxFail("0", "师傅信息异常!", HttpStatusCode.NotAcceptable, context);
                return;
            }
            var svc = sms_MallConsumerMapService.GetInstance();
            var data = svc.GetWorkerInfo(worker);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }
        #endregion

        #region 提交评价
        /// <summary>
        /// Stores a satisfaction code and remark on the review row of a work order, after checking
        /// that the review exists, is not complete and has not been answered.
        /// </summary>
        protected void SubmitAppraise(HttpContext context, string sign)
        {
            Dictionary<string, int> parameter = new Dictionary<string, int> {
                {"WorkOrderID",1 },
                {"Score",1 },
                {"Remark",0 },
                {"NonceStr",1 }
            };
            String _value = checkParam(parameter, context, sign);
            if (!String.IsNullOrEmpty(_value))
            {
                //未通过验证
                APIUtility.AjaxFail("0", _value, HttpStatusCode.NotAcceptable, context);
                return;
            }
            HttpRequest Request = context.Request;
            string WorkOrderID = context.Request["WorkOrderID"];
            var workReview = new sms_WorkReviewService();
            // With no matching review, an empty model takes its place, so the null WorkReviewID
            // check below handles the missing case.
            var targetModel = workReview.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true) ?? new sms_WorkReview();
            if (targetModel.WorkReviewID == null || targetModel.ReviewState == Core.Core.CommonString.COMMPLETE_WORKREWIVE)
            {
                APIUtility.AjaxFail("0", "问卷信息异常!", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // A null IsAppAnswer counts as already answered, so only an explicit false lets the
            // submission continue.
            if (targetModel.IsAppAnswer ?? true)
            {
                APIUtility.AjaxFail("0", "已答题!", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string score = context.Request["Score"];

            //查询满意度
            var satisfactionSource = new sys_codeService().GetModelList(ParamQuery.Instance().AndWhere("CodeType", "satisfaction").AndWhere("IsEnable", 1));
            Dictionary<string, string> satisfactionDic = new Dictionary<string, string>();
            // Maps each enabled satisfaction code's Text to its Code; a duplicate Text among them
            // makes Add throw.
            foreach (var item in satisfactionSource)
            {
                satisfactionDic.Add(item.Text, item.Code);
            }
            // The submitted Score is matched against code Text, not Code: if Score equals an
            // enabled entry's Text, that entry's Code is stored; any other value, including a
            // missing Score, stores "442".
            string satisfactionValue = satisfactionDic.ContainsKey(score) ? satisfactionDic[score] : "442";

            string remark = context.Request["Remark"];
            // The update is keyed on WorkOrderID alone, so every review row with that work order
            // ID is changed, and the returned row count decides success.
            int flag = workReview.Update(ParamUpdate.Instance()
               .Column("Satisfaction", satisfactionValue)
               .Column("Remark", remark)
               .AndWhere("WorkOrderID", WorkOrderID)
              );
            if (flag > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "提交异常!", HttpStatusCode.NotAcceptable, context);
            }

        }


        #endregion

        #region 获取好友二维码
        /// <summary>
        /// 获取二维码  
        /// </summary>
        public void GetShareUrlCode(HttpContext context)
        {
            //二维码内容
            string Mobile = context.Request["Mobile"];
            //appid
            string appId = context.Request["APPID"];
            string MerchantSecretKey = "";

            string image_path = "";
            // A settings row for the APPID supplies the secret used to build an app-specific
            // client.
            var microconfig = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appId), true);
            if (microconfig != null)
            {
                MerchantSecretKey = microconfig.MerchantSecretKey;
                WXAppAPI wxappAPI = APIUtility.GetAgentAppInstance(appId, MerchantSecretKey);
                Image image = wxappAPI.GetWXACodeUnlimited("pages/home/home", Mobile);
                image_path = UploadHelper.MicroUserMobileImage(Mobile, image);
            }
            // When no settings row matched or its secret key is empty, the code is made with the
            // default app instance instead.
            if (string.IsNullOrEmpty(MerchantSecretKey))
            {
                WXAppAPI wxappAPI = APIUtility.GetWXAppInstance("");
                Image image = wxappAPI.GetWXACodeUnlimited("pages/home/home", Mobile);
                image_path = UploadHelper.MicroUserMobileImage(Mobile, image);
            }
            // If the upload helper yields no path, the serialized empty string is what the caller
            // gets.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(image_path), "操作成功", context);

        }
        #endregion
    }
}
