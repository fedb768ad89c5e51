    /*
     * Serves seller requests of the agent API: industry types grouped from the user's universal
     * map, a fixed sales department list, editing a retail sales order, recording interested and
     * deposit customers, and listing receipt types. Each handler writes its reply into the given
     * HttpContext through APIUtility and returns nothing. The order and customer handlers first
     * reload the enabled sys_user for the worker code and stop with a fail reply when it is
     * missing. They then read the request body as JSON through getJson and hand it to a service
     * together with the user's organisation and user codes.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using Bralera.Models;
    using Bralera.Web.WebAPI.API;
    using Newtonsoft.Json.Linq;
    using Bralera.Core;
    using Bralera.Utils;
    using System.Net;

    namespace Bralera.Web.WebAPI.MallApi
    {
        public partial class AgentHandler : BaseHandler
        {

            //获取行业类型列表
            public void GetIndustryTypeListByUserCode(SecureWorker user, HttpContext context)
            {
                List<object> list = new List<object>();
                // The grouping below relies on rows with the same value lying next to each other
                // in the order the service returns them.
                List<dynamic> UserUMapList = new sys_userUniversalMapService().GetUserUniversalMap(user.WorkerCode);
                if (UserUMapList.Count > 0)
                {
                    string ParentCode = "";
                    // ParentCode holds the value of the last group built, so only adjacent repeats
                    // are skipped; for values A, A, B the result has two groups, A holding both A
                    // rows and B holding one.
                    foreach (dynamic item in UserUMapList)
                    {
                        if (ParentCode == item.value)
                        {
                            continue;
                        }
                        ParentCode = item.value;
                        // Each group collects every row sharing the parent value, with Code, Name
                        // and Count copied into an anonymous object for serialization.
                        var itemList = UserUMapList.Where(p => p.value == ParentCode).Select(p => new { p.Code, p.Name, Count = p.Count }).ToList();
                        // typecode carries the whole first row of the group, so its fields reach
                        // the client as they are.
                        dynamic model = new { typecode = item, SubName = itemList };
                        if (!list.Contains(item))
                            list.Add(model);
                    }
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }


            //获取行业类型下销售部门
            protected void GetSaleDepartment(SecureWorker user, HttpContext context)
            {

                string user_code = user.WorkerCode;
                List<object> list = new List<object>();

                // The list is built fresh on each call, so the reply is always the single entry
                // with value "01".
                list.Insert(0, new SelectItem { value = "01", text = "销售部门" });
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
            }

            
            #region ************更新销售单据*****************
            public void EditSubmitSalesOrder(SecureWorker user, HttpContext context)
            {
                string inputData = getJson(context);

                JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputData);

                // Select("*") loads the full user row, which EditRetailsales receives together
                // with the parsed JSON.
                sys_user SysUser = new sys_userService().GetModel(ParamQuery.Instance().Select("*").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
                if (SysUser == null)
                {
                    APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // The raw request body and the user's codes go into app_error_log before the edit
                // runs, so the input stays recorded even if the edit fails.
                int Add = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "SubmitSalesOrder").Column("errortime", DateTime.Now).Column("errorlevel", SysUser.UserCode).Column("errormessage", "data:" + inputData + ",OrganizeCode:" + SysUser.OrganizeCode + ",UserCode:" + SysUser.UserCode));
                // materials is passed as its own argument, although the service also receives the
                // full JObject.
                dynamic materials = jo["materials"];
                string message = "";
                
                // The service signals failure with 0; any other value is treated as success.
                int result =    new gc_RetailsalesService().EditRetailsales(jo, SysUser, materials);
                if (result == 0)
                {
                    APIUtility.AjaxFail("-1", "提交失败!", HttpStatusCode.MethodNotAllowed, context);
                }else{

                    // message is never set above, so a successful reply carries an empty message.
                    APIUtility.AjaxSuccessMsg(message, "操作成功", context);
                }
                

            }
            #endregion



            public void CreateInterestedCustomerBySellerFirst(SecureWorker user, HttpContext context)
            {
                 
                // Only OrganizeCode and UserCode are loaded, which is all the checks and the
                // service call below need.
                sys_user SysUser = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
                string inputData = getJson(context);
                // A user without an organisation code is rejected as well, because the customer
                // record is tied to that organisation.
                if (SysUser == null || string.IsNullOrEmpty(SysUser.OrganizeCode))
                {
                    APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputData);
                // Name and Mobile must be present and non-empty; the rest of the payload is
                // checked only by the service.
                if (jo["Name"] == null || jo["Name"].ToString()=="")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (jo["Mobile"] == null || jo["Mobile"].ToString() == "")
                {
                    
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                int Add = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "CreateInterestedCustomerBySellerFirst").Column("errortime", DateTime.Now).Column("errorlevel", "").Column("errormessage", "data:" + inputData + ",OrganizeCode:" + SysUser.OrganizeCode + ",UserCode:" + SysUser.UserCode));

                // An empty return means the customer was saved; any other text is the service's
                // reason for refusing it.
                string message = new sms_ConsumerService().AddInterestedCustomerFirst(inputData, SysUser.OrganizeCode, SysUser.UserCode);
                if (!string.IsNullOrEmpty(message))
                {
                    // A refusal is sent through the success path with code "0", unlike
                    // CreateDepositCustomerBySeller, which sends it through AjaxFail.
                    APIUtility.AjaxSuccess("0", message, context);
                }else{
                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
            }


            //录入客户存盘
            public void CreateDepositCustomerBySeller(SecureWorker user, HttpContext context)
            {

                sys_user SysUser = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
                string inputData = getJson(context);
                if (SysUser == null || string.IsNullOrEmpty(SysUser.OrganizeCode))
                {
                    APIUtility.AjaxFail("0", "账号信息错误!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                JObject jo = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(inputData);
                if (jo["Name"] == null || jo["Name"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (jo["Mobile"] == null || jo["Mobile"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // Unlike the interested customer handler, this one writes nothing to app_error_log
                // before calling the service.
                string message = new sms_ConsumerService().CreateDepositCustomerBySeller(inputData, SysUser.OrganizeCode, SysUser.UserCode);
                if (!string.IsNullOrEmpty(message))
                {
                    APIUtility.AjaxFail("0", message, HttpStatusCode.MethodNotAllowed, context);
                }
                else
                {
                    APIUtility.AjaxSuccess("1", "操作成功!", context);
                }
            }


            #region  ***********获取收款类型Code列表*****************
            /// <summary>
            /// The HttpContext comes first in this signature, the reverse of the other handlers.
            /// </summary>
            public void GetMoneyType(HttpContext context, SecureWorker Secureuser)
            {
                sms_NoticeTypeService service = new sms_NoticeTypeService();
                ParamQuery query = new ParamQuery();
                // The aliases turn each NoticeType row into a Code/Text pair for the client.
                query.Select("NoticeType as Code,NoticeName as Text");
                // Only the receipt types filed under the CompanySales parent are returned.
                query.AndWhere("ParentCode", "CompanySales");
                var list = service.GetDynamicList(query);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }
            #endregion
        }


    }
