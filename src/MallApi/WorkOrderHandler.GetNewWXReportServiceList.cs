/*
 * Returns a JSON list of work orders for a mobile number: APPID is mapped to an organization
 * through its app settings, then that organization, status (default "1"), the numeric createUserId
 * and orderId go to the consumer map service. The reply always reports success.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        public void GetNewWXReportServiceList(HttpContext context, string sign)
        {

            HttpRequest request = context.Request;
            sms_MallConsumerMapService mapService = sms_MallConsumerMapService.GetInstance();
            List<object> result = new List<object>();


            //单位授权码
            string homeAppId = context.Request["APPID"];
            //工单状态
            string status = context.Request["status"] ?? "1";
            //单位秘钥
            string MerchantSecretKey = "";
            //单位编号
            string orgNo = "";
            //领取的工单所属的人的ID
            string createUserId = context.Request["createUserId"] ?? "";
            string orderId = context.Request["orderId"] ?? "";
            int Mobile = 0;

            if(!string.IsNullOrWhiteSpace(createUserId))
            {
                // An empty or whitespace createUserId leaves Mobile at 0, while any non-numeric
                // value makes int.Parse throw.
                Mobile = int.Parse(createUserId);
            }

            var orgApps = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", homeAppId), true);

            // When no settings row matches APPID, orgNo stays empty and is still passed to the
            // query.
            if (orgApps != null)
            {

                MerchantSecretKey = orgApps.MerchantSecretKey;
                orgNo = orgApps.Organize;
            }

            if (!string.IsNullOrEmpty(request["Mobile"]))
            {
                result = mapService.GetNewWXReportServiceList(request["Mobile"], status, orgNo, Mobile, orderId);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
            }
            else
            {
                // Without a Mobile parameter the query is skipped and an empty list is serialized.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
            }
        }

    }
}
