/*
 * Returns the signed-in user's device list for the mobile app. It first checks that an enabled
 * user whose UserCode equals the "Moblie" request value exists, and fails the request if not. It
 * then loads that user's device records and answers with them, dropdown option lists for service
 * type, service status and net status, and a count.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;


namespace Bralera.Web.WebAPI.MallApi
{
    public partial class DeviceHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        /// <summary>
        /// 我的设备列表
        /// </summary>
        /// <param name="context"></param>
        public void MyDeviceListByNet(HttpContext context)
        {
            string moblie = context.Request["Moblie"];
            sys_userService userService = new sys_userService();

            // The ?? fallback keeps user non-null, so a missing or disabled account ends up in the
            // empty-UserCode check below.
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("UserCode").AndWhere("UserCode", moblie).AndWhere("IsEnable", 1), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode))
            {
                // Fails with HTTP 405 (MethodNotAllowed) and error code "0".
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                int total = 0;
                // The service fills total by reference; the response below reports data.Count
                // instead.
                List<object> data = new sms_DeviceRecordService().MyDeviceListByNet(moblie, context, ref total);

                List<object> serviceTypeList = new List<object>();
                // An empty value with "请选择" leads each fixed list as the no-selection option.
                serviceTypeList.Add(new { value = "", text = "请选择" });
                serviceTypeList.Add(new { value = "1", text = "租赁" });
                serviceTypeList.Add(new { value = "2", text = "买断" });

                // Service statuses come from the code table, keyed by the numeric value of the
                // 服务状态 enum as a string.
                List<object> serviceStatusList = new sys_codeService().GetValueTextListByParentCodeAndCode(((int)APIUtility.ParseStandardCode.服务状态).ToString());
                List<object> netStatusList = new List<object>();
                netStatusList.Add(new { value = "", text = "请选择" });
                netStatusList.Add(new { value = "1", text = "正常" });
                netStatusList.Add(new { value = "2", text = "未续费" });

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    dataList = data,
                    serviceTypeList = serviceTypeList,
                    serviceStatusList = serviceStatusList,
                    netStatusList = netStatusList,
                    Total = data.Count
                }), "操作成功", context);
            }
        }
    }
}
