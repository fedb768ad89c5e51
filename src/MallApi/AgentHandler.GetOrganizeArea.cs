/*
 * Returns the caller's organization's mapped regions as a three-level tree of title/code nodes.
 * The worker's organization code is looked up first, then its region rows are loaded once and
 * scanned repeatedly to attach children to parents. The tree is serialized into a success response
 * under "serverData". An error response is written instead when no enabled user with an
 * organization code is found.
 */
#pragma warning disable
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
        #region 我现有的机构
        public void GetOrganizeArea(HttpContext context, SecureWorker user)
        {
            sys_userService userService = new sys_userService();

            // Only enabled users match, and only OrganizeCode is selected, so the rest of the
            // model is not populated.
            var userM = userService.GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (userM != null && !string.IsNullOrEmpty(userM.OrganizeCode))
            {
                sys_addressCodeService sysAddressCode = new sys_addressCodeService();
                Dictionary<string, object> returnMap = new Dictionary<string, object>();
                List<Dictionary<string, object>> oneDatas = new List<Dictionary<string, object>>();
                List<Dictionary<string, object>> towDatas = new List<Dictionary<string, object>>();

                // The region map is keyed by the organization's code, not the worker's own code,
                // so every worker in an organization gets the same regions.
                List<dynamic> addressCodeDataJArray = sysAddressCode.GetDynamicList(
                    ParamQuery.Instance().Select("a.ID,a.UserCode,a.ProvinceID,b.Name,b.PID")
                    .From("sys_userProvinceMap a left join sys_addressCode b on a.ProvinceID=b.id")
                    .AndWhere("a.usercode",userM.OrganizeCode)
                    .OrderBy("pid"));

                //一级
                foreach (var addressCodeData in addressCodeDataJArray)
                {
                    Dictionary<string, object> dataMap = new Dictionary<string, object>();
                    // Rows with PID "0" become top-level nodes; every other row is placed only by
                    // matching its PID to a parent's code below.
                    if (addressCodeData.PID== "0")
                    {
                        dataMap.Add("title", addressCodeData.Name);
                        dataMap.Add("code", addressCodeData.ProvinceID);
                        oneDatas.Add(dataMap);
                    }
                }

                foreach (var oneData in oneDatas)
                {
                    List<Dictionary<string, object>> arrCDatas = new List<Dictionary<string, object>>();
                    foreach (var addressCodeData in addressCodeDataJArray)
                    {
                        Dictionary<string, object> dataMap2 = new Dictionary<string, object>();
                        // The parent code is compared as a string, so a numeric ProvinceID of 10
                        // matches a child row whose PID is "10".
                        if (addressCodeData.PID == oneData["code"].ToString())
                        {
                            dataMap2.Add("title", addressCodeData.Name);
                            dataMap2.Add("code", addressCodeData.ProvinceID);
                            arrCDatas.Add(dataMap2);
                            // The same dictionary goes into both lists, so setting "child" on it
                            // in the next loop also changes the node already nested under "ArrC".
                            towDatas.Add(dataMap2);
                        }
                    }
                    oneData["ArrC"] = arrCDatas;
                }

                foreach (var towData in towDatas)
                {
                    List<Dictionary<string, object>> arrC1Datas = new List<Dictionary<string, object>>();
                    foreach (var addressCodeData in addressCodeDataJArray)
                    {
                        Dictionary<string, object> data1Map = new Dictionary<string, object>();
                        // Only three levels are built; rows below the third level, or whose parent
                        // is not in the loaded rows, never appear in the output.
                        if (addressCodeData.PID == towData["code"].ToString())
                        {
                            data1Map.Add("title", addressCodeData.Name);
                            data1Map.Add("code", addressCodeData.ProvinceID);
                            arrC1Datas.Add(data1Map);
                        }
                    }
                    towData["child"] = arrC1Datas;
                }
                returnMap.Add("serverData",oneDatas);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(returnMap), "操作成功", context);
            }
            else
            {
                // Sent when the user row is missing or its OrganizeCode is null or empty.
                APIUtility.AjaxFail("0", "机构信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        #endregion


    }
}
