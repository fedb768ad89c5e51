/*
 * Two handler methods act for the calling worker's organization, each first looking up the user
 * row by WorkerCode to get its OrganizeCode. GetOrganizeActivity returns a fixed activity-index
 * object stamped with today's date for an enabled user with an organization, and fails otherwise.
 * UpdateOrganizeAddress reads receiver name, phone and address from the JSON body and writes them
 * to that organization's row.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 门店端API
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        #region 获取信息中心活动信息
        /// <summary>
        /// 获取信息中心活动信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="user"></param>
        public void GetOrganizeActivity(HttpContext context, SecureWorker user)
        {
            //安全认证
            sys_user sysOrganizeUser = new sys_userService().GetModel(Core.ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            // Continues only when an enabled user row exists and carries a non-empty OrganizeCode.
            if (sysOrganizeUser != null && !string.IsNullOrEmpty(sysOrganizeUser.OrganizeCode))
            {
                sys_organizeService organizeService = new sys_organizeService();
                Dictionary<string, object> obj = new Dictionary<string, object>();
                // Value, Name and Content are literals, so every caller gets the same payload;
                // only UpadteDate comes from the server clock, as yyyy-MM-dd.
                obj.Add("Value", "58");
                obj.Add("UpadteDate", DateTime.Now.ToString("yyyy-MM-dd"));
                obj.Add("Name", "活跃指数");
                obj.Add("Content", "通过10个指标来计算经销商的整体活跃度");
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(obj), "操作成功", context);
            }
            else
            {
                // Error code "0" is sent with HTTP 405 when no enabled user or no organization is
                // found.
                APIUtility.AjaxFail("0", "机构信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion

        public void UpdateOrganizeAddress(HttpContext context, SecureWorker user)
        {
            // Stays 0 when no organization is found, so the response then carries 0.
            int result = 0;
            //获取包体内容
            string token = getJson(context);
            // The body is cast to JObject, so dynamic indexing returns tokens converted to string;
            // an absent key yields null.
            dynamic param = (JObject)JsonConvert.DeserializeObject(token);
            //安全认证 
            sys_user sysOrganizeUser = new sys_userService().GetModel(Core.ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode), true);
            //必要参数
            string TakeGoodsPerson = param["TakeGoodsPerson"];
            string TakeGoodsPhone = param["TakeGoodsPhone"];
            string TakeGoodsAddress = param["TakeGoodsAddress"];

            // Only the row whose OrganizeCode matches the user's is updated, and result takes the
            // value Update returns.
            if (sysOrganizeUser != null && !string.IsNullOrEmpty(sysOrganizeUser.OrganizeCode))
            {
                //更新机构收货信息
                result = new sys_organizeService().Update(Core.ParamUpdate.Instance()
                    .Column("TakeGoodsPerson", TakeGoodsPerson)
                    .Column("TakeGoodsPhone", TakeGoodsPhone)
                    .Column("TakeGoodsAddress", TakeGoodsAddress)
                    .AndWhere("OrganizeCode", sysOrganizeUser.OrganizeCode));
            }



            // The success response is sent on both branches and carries the serialized result.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
    }
}
