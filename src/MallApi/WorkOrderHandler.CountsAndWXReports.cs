/*
 * Two mall API handlers that write JSON straight to the HTTP response. GetUserWorkOrderNumberInfo
 * finds a consumer by phone number, counts that consumer's work orders for each top-level service
 * type, and adds three more totals in ExtraData. GetWXReportServiceList looks up the organisation
 * linked to the caller's APPID and returns the WeChat service-request records for a mobile number
 * within that organisation.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 商城API
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {

        

        /// <summary>
        /// 获取用户工单数量信息
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetUserWorkOrderNumberInfo(HttpContext context, string sign)
        {
            // A missing Mobile parameter becomes an empty string before trimming, so the check
            // below catches both the absent and the blank case.
            var mobile = (context.Request["Mobile"] ?? "").Trim();
            if (string.IsNullOrEmpty(mobile))
            {
                // This early reply puts the number 0 in data instead of an array, and an empty
                // array in ExtraData; the unknown-consumer branch below sends the same reply.
                context.Response.Write("{\"data\":" + 0 + ",\"info\":\"" + "ok" + "\",\"status\":0,\"ExtraData\":[]}");
                return;
            }
            // Single quotes are doubled because the mobile number is placed inside quoted SQL
            // literals in the queries below.
            var safeMobile = mobile.Replace("'", "''");
            sms_WorkOrderService service = new sms_WorkOrderService();
            // These are the enabled ServiceType codes with no parent, except code 1277, sorted by
            // code; each one becomes one entry in the data array.
            var workOrderServiceInfo = new sys_codeService().GetDynamicList(ParamQuery.Instance()
    .Select("Code,Text").AndWhere("CodeType", "ServiceType")
    .AndWhere("IsEnable", "1")
    .AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Cp.SQL)
      .AndWhere("Code", "1277", Cp.NotEqual)
    .OrderBy(" code asc "));
            // Mobile, Tel and SpareMobile match as substrings, but Phone must match exactly. If no
            // consumer is found, an empty model is used, so the ConsumerID check below handles it.
            var consumerInfo = new sms_ConsumerService().GetModel(ParamQuery.Instance().
                Select("ConsumerID").AndWhere("", string.Format(" (Mobile like '%{0}%' or Tel like '%{0}%' or Phone='{0}' or SpareMobile like '%{0}%')", safeMobile), Cp.SQL), true) ?? new sms_Consumer();
            if(string.IsNullOrEmpty(consumerInfo.ConsumerID))
            {
                context.Response.Write("{\"data\":" + 0 + ",\"info\":\"" + "ok" + "\",\"status\":0,\"ExtraData\":[]}");
                return;
            }
            #region 获取使用的数量
            // The JSON is built by hand, for example
            // [{"ServiceType":"X","ServiceName":"...","Number":3}].
            string dataSTR = "[";
          
            foreach (dynamic item in workOrderServiceInfo)
            {
                // One count query runs for each service type.
                int SumCount = service.GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("ConsumerID", consumerInfo.ConsumerID).AndWhere("ServiceType", item.Code));
                dataSTR += "{\"ServiceType\":\"" + item.Code + "\",\"ServiceName\":\"" + item.Text + "\",\"Number\":" + SumCount + "},";
            }
            // Trimming removes the trailing comma; when there are no service types, "[" becomes
            // "[]".
            dataSTR = dataSTR.TrimEnd(',') + "]";

            #endregion

            // This lookup receives the mobile number as entered, not the quote-escaped copy.
            List<object> consumerStorageLogModelList = new sms_ConsumerStorageLogService().GetConsumerStorageLogByMobile(mobile);
            List<sms_Announcement> announcementList = new sms_AnnouncementService().GetModelList(ParamQuery.Instance()
            .Select("AnnouncementID").AndWhere("AnnouncementType", "NormalQuestions"));
          // Only A.Mobile is filtered, with an exact match; the rows are counted after they are
          // fetched.
          var orderSum=  new sms_WXRepairService().GetDynamicList(ParamQuery.Instance().Select("A.ID")
                       .From("sms_WXRepair A left join sms_DeviceRecord B on B.DeviceNo=A.DeviceNo left join sms_Consumer C on C.ConsumerID=B.ConsumerID")
                       .AndWhere("", string.Format(" (A.Mobile = '{0}')", safeMobile), Cp.SQL)
                   ).Count;

            // A null list counts as 0.
            string otherSTR = "{\"OrderSum\":" + orderSum.ToString() + ",\"MoneyHistorySum\":" + (consumerStorageLogModelList == null ? 0 : consumerStorageLogModelList.Count).ToString() +
                ",\"NormalQuestionsSum\":" + (announcementList == null ? 0 : announcementList.Count).ToString() + "}";
            context.Response.Write("{\"data\":" + dataSTR + ",\"info\":\"" + "ok" + "\",\"status\":0,\"ExtraData\":" + otherSTR + "}");
        }



        /// <summary>
        /// 获取微信工单申请记录列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetWXReportServiceList(HttpContext context, string sign)
        {
            HttpRequest request = context.Request;
   
            sms_MallConsumerMapService service = sms_MallConsumerMapService.GetInstance();

            var dataInfo = new List<object>();
            string APPID = context.Request["APPID"];
            string MerchantSecretKey = "";
            string Organize = "";
            // If no setting matches the APPID, Organize stays empty and is passed on that way.
            var organizeAPPSettingInfo = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance()
                .AndWhere("MerchantNo", APPID), true);
            if (organizeAPPSettingInfo != null)
            {
                MerchantSecretKey = organizeAPPSettingInfo.MerchantSecretKey;
                Organize = organizeAPPSettingInfo.Organize;
            }
            // Both branches send the same success message; without a Mobile value the reply holds
            // an empty list.
            if (!string.IsNullOrEmpty(request["Mobile"]))
            {
   
                dataInfo = service.GetWXReportServiceList(request["Mobile"], Organize);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataInfo), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataInfo), "操作成功", context);
            }
        }



    }
}
