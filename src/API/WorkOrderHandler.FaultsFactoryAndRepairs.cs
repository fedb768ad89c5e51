/*
 * Answers four work-order lookups from request parameters, and each writes its result as a JSON
 * success response through APIUtility. Fault phenomena and settlement companies are read with
 * ParamQuery-built queries, and when a narrow query returns no rows a wider one is tried. Phone
 * tags come straight from the code table. The repair application list is paged for the caller's
 * organisation, which is first read from the user table. The methods share no state; each builds
 * its own services and query objects.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 客服端API
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        #region 故障现象专用

        /// <summary>
        /// Returns top-level fault reasons (empty ParentCode) as value/text pairs, narrowing by
        /// brand, used type, service type and optionally repair type. Rows whose UsedType is empty
        /// or null match any requested used type.
        /// </summary>
        public void WorkOrderFailurePhenomenon(HttpContext context)
        {
            string Brand = context.Request["Brand"];  //品牌
            string UsedType = context.Request["UsedType"];    //产品类型
            string ServiceType = context.Request["ServiceType"];   //服务类型
            string RepairType = context.Request["RepairType"];     //维修类型
            // Missing parameters become empty strings, and single quotes are doubled so the values
            // can sit inside quoted SQL literals, e.g. O'Neil becomes O''Neil.
            string sqlBrand = (Brand ?? "").Replace("'", "''");
            string sqlUsedType = (UsedType ?? "").Replace("'", "''");
            string sqlServiceType = (ServiceType ?? "").Replace("'", "''");
            string sqlRepairType = (RepairType ?? "").Replace("'", "''");
            string strWhere = string.Format("[sys_faultReason]   where IsEnable=1 and Brand='{0}' and ParentCode='' and (UsedType='{1}' or UsedType=''  or UsedType is null) and ServiceType='{2}'", sqlBrand, sqlUsedType, sqlServiceType);
            ParamQuery param = ParamQuery.Instance();
            string d =RepairType;

            List<object> list = null;

            // This brand and service type pair first tries its own lookup. A non-empty result is
            // returned at once; otherwise list is cleared and the general path below runs.
            if (Brand=="2155" && ServiceType=="118")
            {
                var system = new SiteSettings();
                if (!string.IsNullOrEmpty(system.CurrentSite) && system.CurrentSite == "TalnoNia")
                {
                    // On the matching site the rows are picked by creator and used type instead of
                    // brand, and no IsEnable filter is applied.
                    list = new sys_faultReasonService().GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CreatePerson", "zenreza").AndWhere("ParentCode", "").AndWhere("UsedType", UsedType));
                }
                else
                {
                    list = new sys_faultReasonService().GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("Brand", Brand).AndWhere("ParentCode", ""));
                }

                if (list.Count > 0)
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
                    return;
                }
                list = null;
            }

            // With a repair type, three queries are tried in turn until one returns rows. The
            // first matches that exact repair type. The second keeps only rows with no repair
            // type. The last drops both the service type and repair type filters.
            if (!string.IsNullOrEmpty(d))
            {
                strWhere = string.Format("[sys_faultReason]  where IsEnable=1 and  Brand='{0}'  and ParentCode='' and (UsedType='{1}' or UsedType=''  or UsedType is null) and ServiceType='{2}' and RepairType='{3}'", sqlBrand, sqlUsedType, sqlServiceType, sqlRepairType);

                param.OrderBy("IsDefault desc,  Seq asc ");
                param.Select("distinct Code as value,Text as text,IsDefault,seq ").From(strWhere);
                list = new sys_faultReasonService().GetDynamicList(param);
                if (list.Count == 0)
                {
                    // The same param object is reused, so its OrderBy and Select are set again
                    // before the new From string.
                    strWhere = string.Format("[sys_faultReason]  where IsEnable=1 and Brand='{0}'  and ParentCode='' and (UsedType='{1}' or UsedType=''  or UsedType is null) and ServiceType='{2}' and (RepairType='' or RepairType is null)", sqlBrand, sqlUsedType, sqlServiceType, sqlRepairType);
                    param.OrderBy("IsDefault desc,  Seq asc ");
                    param.Select("distinct Code as value,Text as text,IsDefault,seq ").From(strWhere);
                    list = new sys_faultReasonService().GetDynamicList(param);
                    if (list.Count == 0)
                    {
                        strWhere = string.Format("[sys_faultReason]   where IsEnable=1 and Brand='{0}' and ParentCode='' and (UsedType='{1}' or UsedType=''  or UsedType is null) ", sqlBrand, sqlUsedType);
                        param.OrderBy("IsDefault desc,  Seq asc ");
                        param.Select("distinct Code as value,Text as text,IsDefault,seq ").From(strWhere);
                        list = new sys_faultReasonService().GetDynamicList(param);
                    }
                }
            }
            else
            {
                // Without a repair type only the base filter from above is used, with no fallback.
                param.OrderBy("IsDefault desc,  Seq asc ");
                param.Select("distinct Code as value,Text as text,IsDefault,seq ").From(strWhere);
                list = new sys_faultReasonService().GetDynamicList(param);
            }
            // An empty list is still sent as a success.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        #endregion 故障现象专用


        #region 获取工单厂商信息

        /// <summary>
        /// 获取工单厂商相关信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkOrderFactoryID(SecureWorker user, HttpContext context)
        {
            //维修类型
            string repairType = context.Request["repairType"];
            //品牌
            string Brand = context.Request["brand"];
            //商检
            string saleId = context.Request["saleId"];
            //售后技能值
            string saleTypeValue = context.Request["saleTypeValue"];
            //是否合约内
            string isInContract = context.Request["isInContract"];
            //厂维时间内
            string isInRepairWarrantyPeriod = context.Request["isInRepairWarrantyPeriod"] ?? "false";

            //服务类型 单值才允许搜索
            var serviceType = new sys_codeService().GetDynamic(ParamQuery.Instance().AndWhere("code", repairType),
                true);
            // The repair type must match a code in sys_code; otherwise the request is refused with
            // NotAcceptable and nothing is queried.
            if (serviceType == null)
            {
                APIUtility.AjaxFail("-1", "服务类型有误，请确认", System.Net.HttpStatusCode.NotAcceptable,
                    context);
                return;
            }

            // The incoming saleId is a Code in sys_SingleSource, and the filter below uses that
            // row's SelfCode instead. An empty or missing saleId leaves sSaleId empty, so no
            // SaleID filter is added.
            string sSaleId = "";
            if (!string.IsNullOrEmpty(saleId))
            {
                var param = ParamQuery.Instance();
                param.AndWhere("Code", saleId);
                param.Select("SelfCode").From("sys_SingleSource");
                sSaleId = new sys_SingleSourceService().GetField<string>(param);
            }
            ;
            #region 获取数据

            #region 查询条件
            var rep = ParamQuery.Instance();
            rep.AndWhere("RepairType", repairType);
            // Only a missing brand skips the filter; an empty brand string still adds Brand=''.
            if (Brand != null)
            {
                rep.AndWhere("Brand", Brand);
            }
            if (sSaleId != "")
            {
                rep.AndWhere("SaleID", sSaleId);
            }
            //当服务类型为厂维时，添加字段匹配
            if (serviceType.ParentCode == 118.ToString())
            {
                //是否合约内 0否 1是
                if (isInContract != null)
                {
                    // For example, isInContract "803" filters on 1 and any other supplied value
                    // filters on 0.
                    rep.AndWhere("isInContract", isInContract == "803" ? "1" : "0");
                }
            }
            if (saleTypeValue != null)
            {
                rep.AndWhere("SaleTypeValue", saleTypeValue);
            }
            rep.Select("distinct SettleCompanyID as value, SettleCompanyName as text, IsDefaultValue, IsSettleZero").From("sys_SaleAndSettleCompany");
            var retlist = new sys_SingleSourceService().GetDynamicList(rep);
            // The fallback repeats the first query's filters except SaleTypeValue, so a skill
            // value with no matching rows widens the search rather than returning nothing.
            if (retlist.Count <= 0)
            {
                var param = ParamQuery.Instance();
                param.AndWhere("RepairType", repairType);
                if (Brand != null)
                {
                  param.AndWhere("Brand", Brand);
                }
                if (sSaleId != "")
                {
                    param.AndWhere("SaleID", sSaleId);
                }
                //服务类型为厂维时，匹配类型
                if (serviceType.ParentCode == 118.ToString())
                {
                    //是否合约内 0否 1是
                    if (isInContract != null)
                    {
                        param.AndWhere("isInContract", isInContract == "803" ? "1" : "0");
                    }
                }
                param.Select("distinct SettleCompanyID as value,SettleCompanyName as text,IsDefaultValue,IsSettleZero").From(
                    "sys_SaleAndSettleCompany");
                retlist = new sys_SingleSourceService().GetDynamicList(param);
            }
            #endregion

            #endregion
            // retlist may still be empty after the fallback and is sent as a success anyway.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(retlist), "操作成功！", context);
        }
        #endregion


        #region 手机端标签列表 
        /// <summary>
        /// Lists the MobileTag entries from the code table as JSON, without using the caller.
        /// </summary>
        protected void GetPhoneTag(SecureWorker user, HttpContext context)
        {
            var service = new sys_codeService();
            List<object> dict = service.GetValueTextListByTypeMicro("MobileTag", "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dict), "操作成功！", context);
        }
        #endregion 

        #region  WX维修申请列表
        /// <summary>
        /// 维修申请列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWXRepairList(SecureWorker user, HttpContext context)
        {
            sys_userService userService = new sys_userService();
            var queryUser = ParamQuery.Instance();
            // Only an enabled user row for the caller's WorkerCode is read. Its OrganizeCode
            // scopes the list, and the whole row is passed to the service.
            queryUser.Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1);
            sys_user userInfo = userService.GetModel(queryUser, true);
            string organizeCode = userInfo.OrganizeCode;
            int Records = 0;
            int pageSizes = 10;
            int pageNums = 1;
            //查询方式
            string keywords = context.Request["keywords"];
            //状态
            string Status = context.Request["Status"];

            //查询条件
            pageSizes = CheckNum(context.Request["pageSize"]) == 0
                                                ? pageSizes
                                                : CheckNum(context.Request["pageSize"]);
            // A CheckNum result of 0 keeps the defaults, giving page size 10 and page 1. For
            // example, pageNum "3" gives page 3.
            pageNums = CheckNum(context.Request["pageNum"]) == 0
                           ? pageNums
                           : CheckNum(context.Request["pageNum"]);
            sms_WXRepairService service = new sms_WXRepairService();
            // Records is passed by ref so the service can fill in the total count alongside the
            // page of rows.
            List<object> list = service.GetWXReportServiceList(
                keywords, organizeCode, pageNums, pageSizes, userInfo, ref Records,Status);
            // The response wraps the page as Records and the count as Total.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(
                  new { Records = list, Total = Records }), "操作成功", context);
        }
        #endregion


    }
}
