using System.Collections.Generic;
using System.Dynamic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : Bralera.Web.WebAPI.API.BaseHandler
    {

        /// <summary>
        /// Resolves the caller's account from the Moblie request value, then finds the warehouse
        /// mapped to that account's organization. It passes both to
        /// sms_materialService.GetAgentBranchReturnedBills, together with the date range, Name,
        /// billType and paging values, and sends the serialized list as a success. If either lookup
        /// fails, the request ends with a failure response and the list query never runs.
        /// </summary>
        public void GetAgentBranchReturnedBills(HttpContext context)
        {
            var UserCode = context.Request["Moblie"];
            var _sys_userService = new sys_userService();
            // Only enabled accounts (IsEnable = 1) match. Falling back to an empty sys_user lets
            // one IsNullOrEmpty test cover both a missing row and a row with a blank UserCode.
            var result = _sys_userService.GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", UserCode)
                .AndWhere("IsEnable", 1)) ?? new sys_user();

            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            
            // The warehouse is reached only through sys_warehouseOrganizeMap by the user's
            // OrganizeCode. An organization with no mapping row therefore gets the failure below,
            // even when the account itself is valid.
            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
                .Select("A.*")
                 .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                    .AndWhere("B.OrganizeCode", result.OrganizeCode)
                    ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var startDate = context.Request["startDate"];
            var endDate = context.Request["endDate"];
            var name = context.Request["Name"];
            var billType = context.Request["billType"];
            // A PageNum that CheckNum turns into 0 becomes page 1, and a PageSize that becomes 0
            // defaults to 20. Any nonzero result is used unchanged. CheckNum runs twice per value,
            // once for the test and once for the result.
            int pageIndex = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            int pagerSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
            // The order of the arguments is warehouse, user, name, billType, startDate, endDate,
            // page and size. The four text filters are passed as raw request strings, which may be
            // null when a parameter is absent.
            var dataList = new sms_materialService().GetAgentBranchReturnedBills(warehouse, result, name, billType, startDate, endDate, pageIndex, pagerSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataList), "操作成功", context);
        }

        /// <summary>
        /// Uses the same user, warehouse and paging steps as GetAgentBranchReturnedBills, but
        /// fetches its list through sms_materialService.GetAgentReturnedBills.
        /// </summary>
        public void GetAgentReturnedBills(HttpContext context)
        {
            var UserCode = context.Request["Moblie"];
            var _sys_userService = new sys_userService();
            var result = _sys_userService.GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", UserCode)
                .AndWhere("IsEnable", 1)) ?? new sys_user();

            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            // If no warehouse is mapped to the organization, the request ends here, before any
            // filter parameter is read.
            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
                .Select("A.*")
                 .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                    .AndWhere("B.OrganizeCode", result.OrganizeCode)
                    ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var startDate = context.Request["startDate"];
            var endDate = context.Request["endDate"];
            var name = context.Request["Name"];
            var billType = context.Request["billType"];
            int pageIndex = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            int pagerSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
            // Only the service method differs from the branch variant. The arguments and the
            // defaults of page 1 and size 20 are the same.
            var dataList = new sms_materialService().GetAgentReturnedBills(warehouse, result, name, billType, startDate, endDate, pageIndex, pagerSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataList), "操作成功", context);
        }

        /// <summary>
        /// Follows the same account and warehouse checks as the returned-bill handlers, then lists
        /// results through GetAgentBranchTransfers.
        /// </summary>
        public void GetAgentBranchTransfers(HttpContext context)
        {
            var UserCode = context.Request["Moblie"];
            var _sys_userService = new sys_userService();
            var result = _sys_userService.GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", UserCode)
                .AndWhere("IsEnable", 1)) ?? new sys_user();

            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            
            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
             .Select("A.*")
              .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                 .AndWhere("B.OrganizeCode", result.OrganizeCode)
                 ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var startDate = context.Request["startDate"];
            var endDate = context.Request["endDate"];
            var name = context.Request["Name"];
            var billType = context.Request["billType"];
            int pageIndex = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            int pagerSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
            // The serialized result is returned as-is, so an empty list still produces a success
            // response.
            var dataList = new sms_materialService().GetAgentBranchTransfers(warehouse, result, name, billType, startDate, endDate, pageIndex, pagerSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataList), "操作成功", context);
        }
        /// <summary>
        /// Adds an organization check between the user lookup and the warehouse lookup. The user's
        /// organization must exist with IsValidPoint = 1. Unlike the other handlers, a missing
        /// warehouse does not always end in failure.
        /// </summary>
        public void GetAgentAllTransfers(HttpContext context)
        {
            var UserCode = context.Request["Moblie"];
            var _sys_userService = new sys_userService();
            var result = _sys_userService.GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", UserCode)
                .AndWhere("IsEnable", 1)) ?? new sys_user();

            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // The empty sys_organize fallback makes a missing row and a row with IsValidPoint
            // other than 1 fail the same OrganizeCode test.
            var organizeModel= new sys_organizeService().GetModel(ParamQuery.Instance().Select("*")
                .AndWhere("OrganizeCode", result.OrganizeCode)
               .AndWhere("IsValidPoint",1)) ?? new sys_organize();

            if (string.IsNullOrEmpty(organizeModel.OrganizeCode))
            {
                APIUtility.AjaxFail("0", "用户所在部门不存在，请确认!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
             .Select("A.*")
              .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                 .AndWhere("B.OrganizeCode", result.OrganizeCode)
                 ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                // With no mapped warehouse, a blank NetPointType answers success with an empty
                // payload. For example, "  " trims to "" and succeeds, while any non-blank type
                // gets the warehouse failure.
                if(string.IsNullOrEmpty(organizeModel.NetPointType) || string.IsNullOrEmpty(organizeModel.NetPointType.Trim()))
                {
                    APIUtility.AjaxSuccess("", "操作成功", context);
                }
            else
                {
                    APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                }
            
            // This return follows both branches, so the list query never runs against an empty
            // warehouse.
            return;
            }
            var startDate = context.Request["startDate"];
            var endDate = context.Request["endDate"];
            var name = context.Request["Name"];
            var billType = context.Request["billType"];
            int pageIndex = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            int pagerSize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
            // This point is reached only when a warehouse exists, so the service always receives a
            // populated WarehouseCode.
            var dataList = new sms_materialService().GetAgentAllTransfers(warehouse, result, name, billType, startDate, endDate, pageIndex, pagerSize);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dataList), "操作成功", context);
        }
        /// <summary>
        /// Cancels the transfer application named by the BillNo request value. It requires the same
        /// enabled account and mapped warehouse as the list handlers.
        /// </summary>
        public void CancelTransferApply(HttpContext context)
        {
            var UserCode = context.Request["Moblie"];
            var _sys_userService = new sys_userService();
            var result = _sys_userService.GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", UserCode)
                .AndWhere("IsEnable", 1)) ?? new sys_user();

            if (string.IsNullOrEmpty(result.UserCode))
            {
                APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            
            var warehouse = new sys_warehouseService().GetModel(ParamQuery.Instance()
            .Select("A.*")
             .From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ")
                .AndWhere("B.OrganizeCode", result.OrganizeCode)
                ) ?? new sys_warehouse();
            if (string.IsNullOrEmpty(warehouse.WarehouseCode))
            {
                APIUtility.AjaxFail("0", "仓库不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            var BillNo = context.Request["BillNo"];
           // The service receives the warehouse code, the full user record and the raw BillNo
           // string. Its integer result alone decides which response is sent below.
           var eft= new psi_transfersapplyGoodsService().CancelTransferApply(warehouse.WarehouseCode,result, BillNo);
            if (eft > 0)
            {
                APIUtility.AjaxFail("-1", "提交失败!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            APIUtility.AjaxSuccess("0", "操作成功", context);
        }

        /// <summary>
        /// Returns false on every call.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Collects several lookup lists into one object for a single response: material types read
        /// from sms_materialType, code lists from sys_codeService by type name, and a fixed list of
        /// periods.
        /// </summary>
        public void GetIndustryCategories(HttpContext context)
        {
            var _sys_codeService = new sys_codeService();
            // Aliasing the columns to value and text gives the material types the same value/text
            // shape as the other lists.
            var MaterialTypelist = new sms_materialTypeService().GetDynamicList(ParamQuery.Instance().Select("MaterialType as value,"
                            + "MaterialTypeName as text").From("sms_materialType"));
            var InterestDegreelist = _sys_codeService.GetValueTextListByType("InterestDegree");

            var TaskInfoList = new List<object>();

         
            // The period choices are hard-coded with the values "0", "1" and "2", not loaded from
            // sys_code.
            TaskInfoList.Add(new { text = "本日", value = "0" });
            TaskInfoList.Add(new { text = "本周", value = "1" });
            TaskInfoList.Add(new { text = "本月", value = "2" });

            var CustomerTypeList = _sys_codeService.GetValueTextListByType("CustomerAttribute");
            var ConsumerTag = _sys_codeService.GetValueTextListByType("ConsumerTag");
            // PayType comes through GetValueTextListByTypegendan with true rather than
            // GetValueTextListByType, so its entries may be shaped differently from the other code
            // lists.
            var PayTypeList = _sys_codeService.GetValueTextListByTypegendan("PayType", true);
            // Each property assigned to the ExpandoObject becomes a JSON key, so renaming one
            // changes the field that clients read.
            dynamic d = new ExpandoObject();

            d.MaterialTypeList = MaterialTypelist;
            d.InterestDegreeList = InterestDegreelist;
            d.TaskInfoList = TaskInfoList;
            d.CustomerTypeList = CustomerTypeList;
            d.PayTypeList = PayTypeList;
            d.ConsumerTag  = ConsumerTag;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(d), "操作成功", context);

        }


        public void GetDesignerList(SecureWorker user, HttpContext context)
        {
            // The account is matched by the SecureWorker's WorkerCode instead of a request
            // parameter, and no empty-object fallback is applied to this lookup.
            var result = new sys_userService().GetModel(ParamQuery.Instance().Select("*")

                .AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1));


            var list = new List<object>();

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
    }
}
