/*
 * HTTP handlers for work orders: fee items, a work-order detail lookup, a time-slot code list,
 * list status counts, payment status, and a follow-up survey. Each handler reads its inputs from
 * context.Request, calls a service class, and writes one JSON response through
 * APIUtility.AjaxSuccess or APIUtility.AjaxFail, returning right after any failure. The two survey
 * handlers are meant to be used in order. GetWorkOrderReviceInfo returns the questions and a
 * ReviewNo, and SubmitQuestionAnswer repeats the same checks on the sms_WorkReview row before it
 * stores the answers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取工单收费项目
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkOrderGetFeeItem(SecureWorker user, HttpContext context)
        {
            // Only emptiness is checked here, so any non-empty ID reaches the fee query, whereas
            // the survey handlers also require a "WO" prefix.
            string WorkOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            List<sms_WorkOrderService.FeeItem> list = new sms_WorkOrderService().GetFeeItemList(WorkOrderID);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 测试：获取工单详情
        /// </summary>
        /// <param name="context"></param>
        public void test(HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // The ID check runs first, so a remote request without an ID gets the NotAcceptable
            // message rather than Forbidden.
            if (!context.Request.IsLocal)
            {
                APIUtility.AjaxFail("0", "接口不可用！", HttpStatusCode.Forbidden, context);
                return;
            }
            // A new SecureWorker with only WorkerCode set is passed to GetWorkOrderDetail in place
            // of an authenticated caller.
            SecureWorker swu = new SecureWorker();
            swu.WorkerCode = "13800000000";
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new sms_WorkOrderService().GetWorkOrderDetail(WorkOrderID, swu)), "操作成功", context);
        }

        /// <summary>
        /// 获取时段(客户期望上门时段)
        /// </summary>
        /// <param name="context"></param>
        public void GetTimeSlotList(HttpContext context)
        {
            sys_codeService codeService = new sys_codeService();
            // Reads the sys_code entries of type "TimeSlot" and returns them serialized as they
            // come back.
            List<dynamic> list = codeService.GetValueTextListByTypeMicro("TimeSlot");
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 工单列表状态统计
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkOrderListCondition(SecureWorker user, HttpContext context)
        {
            // The counts are scoped by the calling worker's WorkerCode, so two workers can get
            // different results.
            var data = new sms_WorkOrderService().GetWorkOrderListCondition(user.WorkerCode);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取工单支付状态
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkOrderPayStatus(SecureWorker user, HttpContext context)
        {
            var WorkOrderID = context.Request["WorkOrderID"];
            var BillNo = context.Request["BillNo"];
            // Both request values are passed through as read, together with the context. The
            // returned status is sent as the data payload through ToString.
            var Status = sms_WXBillNoMapService.GetInstance().CheckPay(WorkOrderID, BillNo, context);
            APIUtility.AjaxSuccess(Status.ToString(), "操作成功", context);
        }


        #region 工单回访
        /// <summary>
        /// 获取问题单
        /// </summary>
        /// <param name="context"></param>
        public void GetWorkOrderReviceInfo(HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            // The ID must be non-empty and start with "WO": "WO123" passes, while "123" or an
            // empty value is rejected before any database lookup.
            if (string.IsNullOrEmpty(WorkOrderID) || !WorkOrderID.StartsWith("WO"))
            {
                APIUtility.AjaxFail("0", "非法工单信息", HttpStatusCode.NotAcceptable, context);
                return;
            }
            sms_WorkReviewService reviewService = new sms_WorkReviewService();
            // The review record is found by work order ID, and every later step depends on it
            // existing.
            sms_WorkReview workReview = reviewService.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
            if (workReview == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常,请稍后尝试", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The three guards run in this order: a missing review, an answer already given
            // through the app, and ReviewState "620". SubmitQuestionAnswer repeats them, so a
            // change to one should be made in both.
            if (workReview.IsAppAnswer == true)
            {
                APIUtility.AjaxFail("0", "您已参与答题,谢谢合作！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (workReview.ReviewState == "620")
            {
                APIUtility.AjaxFail("0", "工单已回访,谢谢关注！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The mobile number comes from the consumer linked to the work order through
            // ConsumerID.
            string Mobile = new sms_WorkOrderService().GetField<string>(ParamQuery.Instance().Select("Mobile").From("sms_WorkOrder A inner join sms_Consumer B on A.ConsumerID=B.ConsumerID").AndWhere("WorkOrderID", WorkOrderID));
            // Question definitions are joined with their answer rows and with the sys_code text
            // for the question type, then filtered to this review's WorkReviewID.
            var list = reviewService.GetDynamicList(ParamQuery.Instance().Select("A.QuestionNo,A.QuestionType,C.Text,A.Title,A.Remark,A.Options,B.WorkReviewID,B.QuestionNo,B.Answer")
                .From("sms_QuestionReview A left join sms_QuestionAnswer B on A.QuestionNo= B.QuestionNo\r\nleft join dbo.sys_code C on A.QuestionType=C.Code")
                .AndWhere("WorkReviewID", workReview.WorkReviewID));
            List<object> options = new List<object>();
            var sms_QuestionOptionMapService = new sms_QuestionOptionMapService();
            // Each question row triggers a separate option query by QuestionNo, so the number of
            // queries grows with the number of questions.
            foreach (dynamic item in list)
            {
                var answerOptionList = sms_QuestionOptionMapService.GetDynamicList(ParamQuery.Instance().Select("QuestionNo,OptionID,OptionText,score,Sort").AndWhere("QuestionNo", item.QuestionNo.ToString()));
                // Property names in the output come from the dynamic row members, so the JSON keys
                // follow the selected column names.
                options.Add(new { item.QuestionNo, item.QuestionType, item.Text, item.Title, item.Answer, answerOptionList });
            }
            // ReviewNo carries WorkReviewID, which the client must send back as WorkReviewID when
            // submitting.
            Object obj = new { ReviewNo = workReview.WorkReviewID, Mobile = Mobile, Options = options };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功", context);
        }

        /// <summary>
        /// 工单问卷回值
        /// </summary>
        /// <param name="context"></param>
        public void SubmitQuestionAnswer(HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            if (string.IsNullOrEmpty(WorkOrderID) || !WorkOrderID.StartsWith("WO"))
            {
                APIUtility.AjaxFail("0", "非法工单信息", HttpStatusCode.NotAcceptable, context);
                return;
            }

            sms_WorkReviewService reviewService = new sms_WorkReviewService();
            sms_WorkReview workReview = reviewService.GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", WorkOrderID), true);
            if (workReview == null)
            {
                APIUtility.AjaxFail("0", "工单信息异常,请稍后尝试", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (workReview.IsAppAnswer == true)
            {
                APIUtility.AjaxFail("0", "您已参与答题,谢谢合作！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            if (workReview.ReviewState == "620")
            {
                APIUtility.AjaxFail("0", "工单已回访,谢谢关注！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string WorkReviewID = context.Request["WorkReviewID"];
            // The submitted WorkReviewID must equal the one found for this work order, which ties
            // the answers to that order's review.
            if (!workReview.WorkReviewID.Equals(WorkReviewID))
            {
                APIUtility.AjaxFail("0", "问卷信息异常！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            string Remark = context.Request["Remark"];

            string Answer = context.Request["Answer"];

            // Answer must be a JSON array; the cast expects the parsed value to be a JArray.
            JArray answerArray = (JArray)JsonConvert.DeserializeObject(Answer);

            // SubmitAnswer receives the parsed answers, the review ID and the optional remark. Its
            // returned count decides the outcome: greater than zero is success, and zero or less
            // is reported as a failed submission.
            int count = reviewService.SubmitAnswer(answerArray, WorkReviewID, Remark);

            if (count > 0)
            {
                // On success the data payload is the literal "0", the same value used as the first
                // argument of the failure responses.
                APIUtility.AjaxSuccess("0", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "提交失败！", HttpStatusCode.NotAcceptable, context);
                return;
            }
        }
        #endregion
    }
}
