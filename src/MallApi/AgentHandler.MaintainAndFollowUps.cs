/*
 * Handles agent requests to record customer maintenance and follow-ups, and to list station
 * leaders for the caller's organization. Each public handler first reloads the caller's enabled
 * sys_user row by WorkerCode and answers "账号信息错误!" when none is found. The two customer handlers
 * also require a non-empty OrganizeCode. Request bodies are read as JSON through getJson and
 * checked field by field. Each failure calls AjaxFail and then returns, so no second response is
 * written. The nested classes at the end are plain data shapes for list and statistics responses.
 */
using System.Net;
using System.Web;
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Bralera.Models;
using Bralera.Utils;
using System.Collections.Generic;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
	{
        /// <summary>
        /// 新增客户维护
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void AddConsumerMaintain(SecureWorker user, HttpContext context)
        {
            // Only OrganizeCode, UserCode and UserName are selected, because those are the only
            // fields read later in this method.
            sys_user model = new sys_userService().GetModel(Bralera.Core.ParamQuery.Instance()
                .Select("OrganizeCode,UserCode,UserName")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            // A user row without an organize code is treated the same as a missing account.
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                string jsonData = this.getJson(context);

                JObject obj = (JObject)JsonConvert.DeserializeObject(jsonData);
                // ConsumerID is the only field checked here; it fails when absent or when it
                // converts to an empty string. The rest of the body goes to the service as raw
                // text.
                if (obj["ConsumerID"] == null || obj["ConsumerID"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "客户信息不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // Before saving, the raw request JSON and the caller's organize and user codes are
                // written as one app_error_log row with an empty error level, tagged with this
                // method's name.
                new app_error_logService().Insert(Bralera.Core.ParamInsert.Instance()
                    .Column("targetpage", ("AddConsumerMaintain"))
                    .Column("errortime", DateTime.Now)
                    .Column("errorlevel", "")
                    .Column("errormessage", ("data:" + jsonData + ",OrganizeCode:" + model.OrganizeCode + ",UserCode:" + model.UserCode)));


                // The service gets the unparsed JSON string. A null or empty return means success,
                // and any other text is sent back to the client as the failure message.
                string msg = new sms_InterestedConsumerService().AddConsumerMaintain(jsonData, model.OrganizeCode, model.UserCode, model.UserName);
                if (!string.IsNullOrEmpty(msg))
                {
                    APIUtility.AjaxFail("0", msg, HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                APIUtility.AjaxSuccess("1", "操作成功!", context);

            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
        }

        /// <summary>
        /// Takes context before user, unlike the other handlers. It returns enabled station leaders
        /// as value/text pairs for a picker.
        /// </summary>
        public void GetInstallMan(HttpContext context, SecureWorker user)
        {
            HttpRequest request = context.Request;

            sys_user model = new sys_userService().GetModel(Bralera.Core.ParamQuery.Instance()
               .Select("*")
               .AndWhere("UserCode", user.WorkerCode)
               .AndWhere("IsEnable", 1), true);
            if (model == null)
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The first four characters of the caller's OrganizeCode form a name prefix; for
            // example, "ABCD01" gives "ABCD", which becomes the condition OrganizeName like
            // 'ABCD%'.
            string orgCode = model.OrganizeCode.Substring(0, 4);
            // WorkerCode and WorkerName are aliased to value and text. The condition is passed as
            // raw SQL, with single quotes in the prefix doubled so they stay inside the quoted
            // literal.
            List<object> lists = new sms_workerService().GetDynamicList(Bralera.Core.ParamQuery.Instance()
                .Select("WorkerCode value ,WorkerName text")
                .AndWhere("", string.Format("(IsStationLeader='1' and UseStatus='1' and OrganizeName like '{0}%' )", orgCode.Replace("'", "''")), Bralera.Core.Cp.SQL));

            // The serialized list is passed where the other handlers pass the status code "1", so
            // the data itself fills that position in the response.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(lists), "操作成功", context);
        }
        /// <summary>
        /// 客户跟进
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CreateConsumerFollow(SecureWorker user, HttpContext context)
        {
            // Only OrganizeCode and UserCode are selected, since the follow-up record uses just
            // these two.
            sys_user model = new sys_userService().GetModel(Bralera.Core.ParamQuery.Instance()
                .Select("OrganizeCode,UserCode")
                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                string jsonData = this.getJson(context);

                JObject obj = (JObject)JsonConvert.DeserializeObject(jsonData);

                // Each required field below is checked for presence only: a key that is present
                // with an empty value passes the check.
                string convertid = "";
                if (obj["ConsumerID"] != null)
                {
                    convertid = obj["ConsumerID"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "客户编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // ConsumerAddressID is kept as text here and converted with Convert.ToInt32 when
                // the record is built, so a non-numeric value throws at that point instead of
                // returning a failure response.
                string addressID = "0";
                if (obj["ConsumerAddressID"] != null)
                {
                    addressID = obj["ConsumerAddressID"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "客户地址不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                string remark = "";
                if (obj["NowRemark"] != null)
                {
                    remark = obj["NowRemark"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "本次跟进内容不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                string nextremark = "";
                if (obj["NextRemark"] != null)
                {
                    nextremark = obj["NextRemark"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "下次跟进内容不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                // The dates are parsed with Convert.ToDateTime under the current culture, so a
                // string that cannot be parsed throws a FormatException.
                DateTime? operDate = DateTime.Now;
                if (obj["NowFollowDate"] != null)
                {
                    operDate = Convert.ToDateTime(obj["NowFollowDate"].ToString());
                }
                else
                {
                    APIUtility.AjaxFail("0", "本次跟进时间不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                DateTime? nextOperDate = null;
                if (obj["NextFollowDate"] != null)
                {
                    nextOperDate = Convert.ToDateTime(obj["NextFollowDate"].ToString());
                }
                else
                {
                    APIUtility.AjaxFail("0", "下次跟进时间不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                // The degree is stored on the new follow-up row and also copied onto the consumer
                // row below.
                string degree = "";
                if (obj["InterestedDegree"] != null)
                {
                    degree = obj["InterestedDegree"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "请选择意向程度!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                sms_ConsumerService service = new sms_ConsumerService();
                // The consumer must exist, matched exactly on ConsumerID, before anything is
                // written.
                sms_Consumer consumer = service.GetModel(Bralera.Core.ParamQuery.Instance()
                       .Select("ConsumerID")
                       .From("sms_Consumer")
                       .AndWhere("ConsumerID", convertid, Bralera.Core.Cp.Equal)
                       , true);
                if (consumer != null && !string.IsNullOrEmpty(consumer.ConsumerID))
                {
                    // InterestedConsumerID is left empty, and both the target and operating
                    // organization are the caller's own organization.
                    gc_InterestedFollow follow = new gc_InterestedFollow();
                    follow.ConsumerID = convertid;
                    follow.InterestedConsumerID = "";
                    follow.TargetOrganize = model.OrganizeCode;
                    follow.OperateOrgnaize = model.OrganizeCode;
                    follow.OperaterCode = model.UserCode;
                    follow.Remark = remark;
                    follow.OperateDate = operDate;
                    follow.NextRemark = nextremark;
                    follow.NextFollowDate = nextOperDate;
                    follow.InterestedDegree = degree;
                    follow.ConsumerAddressID = Convert.ToInt32(addressID);
                    // The insert and the consumer update are separate calls, done in that order.
                    // Afterwards the consumer's InterestedDegree holds the value from the latest
                    // follow-up.
                    int ok = new gc_InterestedFollowService().InsertModel(follow);
                    service.Update(Bralera.Core.ParamUpdate.Instance()
                        .Column("InterestedDegree", degree)
              .AndWhere("ConsumerID", convertid));

                    // Success is reported once both writes have been issued.
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "客户档案信息错误!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
        }


        /// <summary>
        /// 团队统计总量
        /// </summary>
        public class TuiJianPerformance
        {
            /// <summary>
            /// 单位层级
            /// </summary>
            public string organizeLevel { get; set; }
            /// <summary>
            /// 单位名称
            /// </summary>
            public string organizeName { get; set; }
            /// <summary>
            /// 销售单据数量
            /// </summary>
            public int performanceCount { get; set; }
            /// <summary>
            /// 销售金额
            /// </summary>
            public decimal performanceSaleMoney { get; set; }
            /// <summary>
            /// 库存金额
            /// </summary>
            public decimal performanceStockMoney { get; set; }
        }


        /// <summary>
        /// Holds a code/text pair as properties.
        /// </summary>
        public class SelectItemCode
        {
            /// <summary>
            /// 编号
            /// </summary>
            public string Code { get; set; }
            /// <summary>
            /// 名称
            /// </summary>
            public string Text { get; set; }
        }

        /// <summary>
        /// Uses public fields named value and text, matching the column aliases produced by
        /// GetInstallMan's query.
        /// </summary>
        public class SelectItem
        {
            public string value;
            public string text;
        }
	}

}
