/*
 * HTTP handlers for a mall agent API. Some handlers read a JSON request body, and one reads a
 * value from the request. Each calls the data services and writes the outcome through
 * APIUtility.AjaxSuccess, AjaxSuccessMsg or AjaxFail on the same context. The handlers that
 * receive a SecureWorker take the caller's identity from its WorkerCode rather than from the body.
 * No state is shared between the handlers.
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
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        #region 公告画面
        /// <summary>
        /// 提交公告 是否信誉
        /// </summary>
        /// <param name="Secureuser"></param>
        /// <param name="context"></param>
        public void SubimtAnnouncemententry( SecureWorker Secureuser, HttpContext context)
        {
            // The authenticated worker's code fills the UserCode column, so the body cannot choose
            // which user the feedback is recorded under.
            string UserCode = Secureuser.WorkerCode;
            int count = 0;
            //获得body
            string json = getJson(context);
            // Fields are read from the dynamic JObject. A key absent from the body becomes a null
            // string and is inserted as is.
            dynamic obj = (JObject)JsonConvert.DeserializeObject(json);
            string AnnouncementID = obj["AnnouncementID"];
            string IsUseful = obj["IsUseful"];
            string FContent = obj["FContent"];
            // The value returned by Insert is sent back to the client as a string in the success
            // payload.
            count = new sms_AnnouncemententryService().Insert(ParamInsert.Instance()
                .Column("AnnouncementID", AnnouncementID)
                .Column("UserCode", UserCode)
                .Column("IsUseful", IsUseful)
                .Column("FContent", FContent)
                .Column("CreateDate", DateTime.Now));
            APIUtility.AjaxSuccess(count + "", "操作成功", context);
        }
        #endregion

        #region 设置画面
        /// <summary>
        /// 设置确定按钮
        /// </summary>
        /// <param name="Secureuser"></param>
        /// <param name="context"></param>
        public void UpdateOrganize(SecureWorker Secureuser, HttpContext context)
        {
            //获得body
            int count = 0;
            string json = getJson(context);
            dynamic obj = (JObject)JsonConvert.DeserializeObject(json);
            string FRBank = obj["FRBank"];
            string FRAccount = obj["FRAccount"];
            string BankUserName = obj["BankUserName"];
            string AlipayAppAccount = obj["AlipayAppAccount"];
            string AlipayAppPerson = obj["AlipayAppPerson"];
            string OrganizeCode = obj["OrganizeCode"];

            // The organisation to update is found from the caller's enabled user record, selecting
            // only its OrganizeCode. The update therefore targets the caller's own organisation.
            sys_user models = new sys_userService().GetModel(ParamQuery.Instance()
                .Select("OrganizeCode")
                .AndWhere("UserCode", Secureuser.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            // Writes the bank and Alipay payout fields and sets IsServicePoint to "1" on every
            // call. The count returned by Update goes back in the response.
            count = new sys_organizeService().Update(ParamUpdate.Instance()
                .Column("FRBank", FRBank)
                .Column("FRAccount", FRAccount)
                .Column("BankUserName", BankUserName)
                .Column("AlipayAppAccount", AlipayAppAccount)
                .Column("AlipayAppPerson", AlipayAppPerson)
                .Column("IsServicePoint", "1")
                .AndWhere("OrganizeCode", models.OrganizeCode));
            APIUtility.AjaxSuccess(count + "", "操作成功", context);
        }
        #endregion

        #region 选择设备类型
        /// <summary>
        /// 选择设备类型
        /// </summary>
        /// <param name="context"></param>
        public void GetEquipmentList(HttpContext context)
        {
            HttpRequest request = context.Request;
            // Returns the value/text entries of code type EquipmentType, serialized with
            // JsonAllStringConvert.
            var list = new sys_codeService().GetParentValueTextListByType("EquipmentType");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        #endregion

        #region 选择品牌
        /// <summary>
        /// 选择品牌
        /// </summary>
        /// <param name="context"></param>
        public void GetBrandList(HttpContext context)
        {
            HttpRequest request = context.Request;
            // Returns the value/text entries for code type UsedBrand from the sys_code service.
            var list = new sys_codeService().GetValueTextListByTypeNoPeiJianBrand("UsedBrand");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
        #endregion

        #region 我的设备 
        /// <summary>
        /// 我的设备
        /// </summary>
        /// <param name="context"></param>
        public void MyDeviceListByNet(HttpContext context, SecureWorker usertoken)
        {
            string UserCode = usertoken.WorkerCode;

            sys_userService sys_userService = new sys_userService();
            // Falls back to an empty sys_user when no enabled user matches. A missing account and
            // a disabled account then both reach the UserCode check below instead of a null
            // reference.
            sys_user sys_userModel = sys_userService.GetModel(ParamQuery.Instance()
                 .Select("UserCode,OrganizeCode")
                 .AndWhere("UserCode", UserCode)
                 .AndWhere("IsEnable", "1"), true) ?? new sys_user();
            if (string.IsNullOrEmpty(sys_userModel.UserCode))
            {
                // Answers with HTTP 405 and stops, so no device query runs for an unknown or
                // disabled account.
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            int count = 0;
            // The service receives the whole context along with the organisation code. It fills
            // count through the out parameter, and that count is returned next to the list.
            var list = new sms_DeviceRecordService().MyDeviceListByNetAgent(sys_userModel.OrganizeCode, context, out count);
            List<object> Rentals_Purchase = new List<object>();
            // Each filter option list starts with an empty Value entry ("请选择") so the client can
            // show an unselected choice. Here "1" and "2" tell rental and buy-out apart.
            Rentals_Purchase.Add(new { Value = "", Text = "请选择" });
            Rentals_Purchase.Add(new { Value = "1", Text = "租赁" });
            Rentals_Purchase.Add(new { Value = "2", Text = "买断" });

            // The parent code passed in is the integer value of MainCodeType_Enum.当前设备状态,
            // converted to a string.
            var Type = new sys_codeService().GetValueTextListByParentCodeAndCode(((int)MainCodeType_Enum.当前设备状态).ToString());

            List<object> Statuslist = new List<object>();
            Statuslist.Add(new { Value = "", Text = "请选择" });
            Statuslist.Add(new { Value = "1", Text = "正常" });
            Statuslist.Add(new { Value = "2", Text = "未续费" });
            // The anonymous object's property names become the JSON keys list, Rentals_Purchase,
            // Type, Statuslist and count.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { list, Rentals_Purchase, Type, Statuslist, count }), "操作成功", context);
        }
        #endregion

        public void PostCode(HttpContext context)
        {
            // The HttpRequest indexer looks the key up in the query string, form, cookies and
            // server variables, so code can arrive by any of these.
            if (!string.IsNullOrEmpty(context.Request["code"]))
            {
                string strErrMsg1 = string.Empty;
                string strErrMsg2 = string.Empty;
                string strErrMsg3 = string.Empty;
                string strErrMsg4 = string.Empty;
                string strErrMsg5 = string.Empty;
                // The call fills the five ref strings alongside the returned openID.
                string openID = ApiUtils.GetOpenIdInMallWxAppByCode(context.Request["code"], ref strErrMsg1, ref strErrMsg2, ref strErrMsg3, ref strErrMsg4, ref strErrMsg5);
                // Only the second to fourth messages are logged, as cont1 to cont3, in
                // app_error_log under targetpage "openID". This happens on every exchange, not
                // just failed ones.
                string cont = "cont1=" + strErrMsg2 + ",cont2=" + strErrMsg3 + ",cont3=" + strErrMsg4;
                var result = new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", cont).Column("targetpage", "openID"));
                // The fifth message travels back with the openID in the success response.
                APIUtility.AjaxSuccessMsg(openID, strErrMsg5, "操作成功", context);
            }
            else
            {
                // A missing or empty code is answered with HTTP 405 and nothing is logged.
                APIUtility.AjaxFail("0", "code 不能为空!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
