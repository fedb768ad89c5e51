// 文件路径: MallApi/AgentHandler.cs
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
	/// <summary>
	/// 功能描述：商城业务相关API接口
	/// </summary>
	public partial class AgentHandler : BaseHandler
    {
		#region CreateInterestedFollow 新增意向客户跟进信息

        /// <summary>
        /// 功能描述：新增意向客户跟进信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CreateInterestedFollow(SecureWorker user, HttpContext context)
        {
            #region v验证
            // Loads the enabled account whose UserCode matches the calling worker, fetching only
            // its OrganizeCode and UserCode; both values are copied onto the follow-up record
            // further down.
            sys_user sysModel = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            // An account that is missing, disabled or has no organization code gets the account
            // error reply in the else branch, and nothing is read from the request.
            if (sysModel != null && !string.IsNullOrEmpty(sysModel.OrganizeCode))
            {
                // The body is parsed as one JSON object, and every field below is read from that
                // object by its exact key.
                string strJson = getJson(context);
                JObject jsonObject = (JObject)JsonConvert.DeserializeObject(strJson);
                #region 接收参数 意向客户客户编号（主键）
                string consumerID = "";
                // Only the key's presence is checked, so a key sent with an empty string passes
                // and is stored as empty text; each required field is checked in turn, and the
                // first missing one decides the error message.
                if (jsonObject["ConsumerID"] != null)
                {
                    consumerID = jsonObject["ConsumerID"].ToString();
                }
                else
                {
                    // Every rejection writes the failure reply and returns at once, so no later
                    // field is read and nothing is inserted.
                    APIUtility.AjaxFail("0", "意向客户客户编号不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #region 接收参数 本次跟进内容
                string nowRemark = "";
                if (jsonObject["NowRemark"] != null)
                {
                    nowRemark = jsonObject["NowRemark"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "本次跟进内容不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #region 接收参数 下次跟进内容
                string nextRemark = "";
                if (jsonObject["NextRemark"] != null)
                {
                    nextRemark = jsonObject["NextRemark"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "下次跟进内容不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #region 接收参数 本次跟进时间
                // This DateTime.Now default never reaches the record, because a missing key
                // returns before the insert and a present key overwrites it.
                DateTime? nowFollowDate = DateTime.Now;
                if (jsonObject["NowFollowDate"] != null)
                {
                    // Convert.ToDateTime parses the text with the server's current culture; text
                    // that is not a date, such as "tomorrow", throws a FormatException instead of
                    // giving the failure reply.
                    nowFollowDate = Convert.ToDateTime(jsonObject["NowFollowDate"].ToString());
                }
                else
                {
                    APIUtility.AjaxFail("0", "本次跟进时间不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #region 接收参数 下次跟进时间
                DateTime? nextFollowDate = null;
                if (jsonObject["NextFollowDate"] != null)
                {
                    nextFollowDate = Convert.ToDateTime(jsonObject["NextFollowDate"].ToString());
                }
                else
                {
                    APIUtility.AjaxFail("0", "下次跟进时间不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #region 接收参数 意向程度
                // The degree is kept as the raw text of the JSON value, with no check against a
                // list of allowed levels.
                string interestedDegree = "";
                if (jsonObject["InterestedDegree"] != null)
                {
                    interestedDegree = jsonObject["InterestedDegree"].ToString();
                }
                else
                {
                    APIUtility.AjaxFail("0", "请选择意向程度!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                #endregion
                #endregion

                #region 验证意向客户存在
                // Confirms that an interested customer with exactly this ConsumerID exists before
                // a follow-up is attached to it.
                sms_InterestedConsumer model = new sms_InterestedConsumerService().GetModel(
                    ParamQuery.Instance().Select("ConsumerID").From("sms_InterestedConsumer")
                        .AndWhere("ConsumerID", consumerID, Cp.Equal)
                    , true);
                if (model != null && !string.IsNullOrEmpty(model.ConsumerID))
                {
                    // The record links the customer to the caller's organization and user; the
                    // current remark and date become Remark and OperateDate, and the next ones are
                    // kept in their own fields.
                    var gcModel = new gc_InterestedFollow();
                    gcModel.InterestedConsumerID = consumerID;
                    // The caller's organization fills both the target and the operating
                    // organization of the follow-up.
                    gcModel.TargetOrganize = sysModel.OrganizeCode;
                    gcModel.OperateOrgnaize = sysModel.OrganizeCode;
                    gcModel.OperaterCode = sysModel.UserCode;
                    gcModel.Remark = nowRemark;
                    gcModel.OperateDate = nowFollowDate;
                    gcModel.NextRemark = nextRemark;
                    gcModel.NextFollowDate = nextFollowDate;
                    gcModel.InterestedDegree = interestedDegree;
                    int isOk = new gc_InterestedFollowService().InsertModel(gcModel);
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {
                    // An unknown ConsumerID is rejected with the customer record error, and no row
                    // is written.
                    APIUtility.AjaxFail("0", "客户档案信息错误!", HttpStatusCode.MethodNotAllowed, context);
                }
                #endregion
            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion
    }
}
