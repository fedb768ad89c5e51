/*
 * Returns the fault tree options for a work order, one level per request, as a JSON list of code
 * and text entries. WorkOrderID is required, FaultStep picks the level (1, 2 or 3) and UpCode
 * gives the parent entry for levels 2 and 3. The method reads the work order and its first
 * product. It then asks the work order service for factory-specific fault rows. When that yields
 * nothing, it builds a query on sys_faultReason, chosen by the MaintainDictionary setting, the
 * work order's ServiceType, and whether the product's item code has its own dictionary entries.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Web;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// Reads the three request values, picks one query path, and always finishes through
        /// AjaxSuccess unless WorkOrderID is missing.
        /// </summary>
        public void GetFaultList(SecureWorker user, HttpContext context)
        {
            // Key used both to find the work order row and, as BillNo, to find its products.
            var woId = context.Request["WorkOrderID"];
            // Compared only against the strings "1", "2" and "3"; any other value, including null,
            // matches no dictionary branch and leaves rows empty.
            var faultStep = context.Request["FaultStep"];
            // Parent code for the reason and fix-step levels; the step 1 queries never use it.
            var upCode = context.Request["UpCode"];
            // Only WorkOrderID is checked; an empty FaultStep or UpCode still reaches the queries
            // below.
            if (string.IsNullOrEmpty(woId))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            sms_WorkOrderService woService = new sms_WorkOrderService();
            // Pulls the work order fields used for filtering later: ServiceType decides the
            // branch, RepairType narrows the type "118" queries, and FailurePhenomenon can stand
            // in as the parent code at step 1.
            var detailsOne = woService.GetDynamic(Cp.Instance().Select("FactoryWO_Id,FailurePhenomenon,ServiceType,RepairType")
                .From("sms_WorkOrder ").AndWhere("WorkOrderID", woId), true);
            // Starts empty, so every path that assigns nothing serializes to an empty JSON array.
            List<dynamic> rows = new List<dynamic>();
            //读取出产品品牌并匹配字典种类
            var wop = new sms_WorkOrderProductsService().GetDynamicList(Cp.Instance().Select("*").AndWhere("BillNo", woId));
            // With no product rows the whole lookup is skipped and the response carries an empty
            // list.
            if (wop.Count > 0)
            {
                // Only the first product row counts; Brand and FactoryCode from any further
                // products are ignored.
                var Brand = wop[0].Brand;
                var type = detailsOne.ServiceType;
                var code = wop[0].FactoryCode;
                // Any exception inside this block is caught and dropped, so the response still
                // reports success with rows as it stood, which is usually the empty list.
                try
                {
                    // Factory-specific results take precedence; the dictionary queries below run
                    // only when this returns zero rows.
                    List<dynamic> faultrows = woService.BreakDownByFactory(woId, faultStep, upCode);
                    if (faultrows.Count > 0)
                    {
                        rows = faultrows;
                    }
                    else
                    {
                        //拿到字典使用模式
                        SiteSettings config = Bralera.Core.SettingsManager.GetMasterSettings(false);
                        // The setting is compared as the exact string "true"; any other value,
                        // null included, takes the Brand-filtered path further down.
                        if (config.MaintainDictionary != null && config.MaintainDictionary == "true")
                        {
                            // The item code is replaced before the count below, so both the count
                            // and the ItemCode queries use the new value.
                            if (code == "0103041")
                            {
                                code = "104085-0001";
                            }
                            int tmsResult = 0;
                            // Counts dictionary rows for this item code; a positive count with
                            // ServiceType "118" selects the ItemCode-keyed queries.
                            tmsResult = (int)new sys_faultReasonService().GetField<int>(Cp.Instance().Select("count(*)")
                                .AndWhere("ItemCode", code).From("sys_faultReason"));
                            //服务类型为118且工厂代码在字典中存在时按工厂代码查询
                            if (type == "118" && tmsResult > 0)
                            {

                                #region 处理服务故障现象
                                //现象故障
                                if (faultStep == "1")
                                {
                                    // ServiceType "118" with item-code entries: each level filters
                                    // by ItemCode and CodeTypeCode only, ignoring Brand,
                                    // RepairType and IsEnable, and step 1 lists every "problem"
                                    // row for the item.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ItemCode", code)
                                        .AndWhere("CodeTypeCode", "problem").OrderBy(" Seq asc "));
                                }
                                #endregion
                                #region 处理服务原因

                                if (faultStep == "2")
                                {
                                    // Level 2 lists the "reason" rows whose ParentCode is the
                                    // phenomenon code the client passed back as UpCode.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ItemCode", code)
                                        .AndWhere("CodeTypeCode", "reason")
                                        .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                }

                                #endregion
                                #region 处理处理步骤
                                if (faultStep == "3")
                                {
                                    // Level 3 lists the "fix_step" rows under the chosen reason;
                                    // this is the only branch family besides the next one that
                                    // serves step 3.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ItemCode", code)
                                        .AndWhere("CodeTypeCode", "fix_step")
                                        .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                }
                                #endregion
                            }
                            else if (type == "118" && tmsResult <= 0)
                            {
                                #region 处理服务故障现象
                                //现象故障
                                if (faultStep == "1")
                                {
                                    // ServiceType "118" without item-code entries: top-level rows
                                    // (ParentCode null or empty) for this brand, service type and
                                    // repair type, enabled only.
                                    ParamQuery query = Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ParentCode", "(ParentCode is null or ParentCode='')", Cp.SQL)
                                        .AndWhere("Brand", Brand)
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("RepairType", detailsOne.RepairType)
                                        .AndWhere("IsEnable", "1").OrderBy(" Seq asc ");
                                    // The RepairType-filtered result is tried first.
                                    rows = new sys_faultReasonService().GetDynamicList(query);
                                    // Fallback drops the RepairType filter; for example, if no
                                    // Brand/118 rows carry this repair type, the Brand/118
                                    // top-level list is returned instead.
                                    if (rows.Count == 0)
                                    {
                                        query = Cp.Instance()
                                            .Select("code,Text")
                                            .AndWhere("ParentCode", "(ParentCode is null or ParentCode='')", Cp.SQL)
                                            .AndWhere("Brand", Brand)
                                            .AndWhere("ServiceType", type)//查询条件加上服务类型
                                            .AndWhere("IsEnable", "1").OrderBy(" Seq asc ");
                                        rows = new sys_faultReasonService().GetDynamicList(query);
                                    }
                                }
                                #endregion
                                #region 处理服务原因
                                else if (faultStep == "2")
                                {
                                    // Children of UpCode for this brand, service type and repair
                                    // type.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("Brand", Brand)
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("RepairType", detailsOne.RepairType)
                                        .AndWhere("IsEnable", "1")
                                        .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                    // Same relaxation as step 1: repeat without RepairType when
                                    // the stricter query finds nothing.
                                    if (rows.Count == 0)
                                    {
                                        rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                            .Select("code,Text")
                                            .AndWhere("Brand", Brand)
                                            .AndWhere("ServiceType", type)//查询条件加上服务类型
                                            .AndWhere("IsEnable", "1")
                                            .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                    }
                                }
                                #endregion
                                #region 处理处理步骤
                                else if (faultStep == "3")
                                {
                                    // Step 3 uses the same query shape as step 2; the level is
                                    // told apart only by which UpCode the client sends.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("Brand", Brand)
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("RepairType", detailsOne.RepairType)
                                        .AndWhere("IsEnable", "1")
                                        .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                    // Retry without RepairType when the stricter query returns no
                                    // rows.
                                    if (rows.Count == 0)
                                    {
                                        rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                            .Select("code,Text")
                                            .AndWhere("Brand", Brand)
                                            .AndWhere("ServiceType", type)//查询条件加上服务类型
                                            .AndWhere("IsEnable", "1")
                                            .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region 现象
                                // Any other ServiceType with the setting on: no Brand filter is
                                // applied, and only steps 1 and 2 are handled, so step 3 returns
                                // an empty list here.
                                if (faultStep == "1")
                                {
                                    // A stored FailurePhenomenon serves as the parent code, so
                                    // step 1 lists that phenomenon's children rather than the top
                                    // level.
                                    if (!string.IsNullOrEmpty(detailsOne.FailurePhenomenon))
                                    {
                                        rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                            .Select("code,Text")
                                            .AndWhere("IsEnable", "1")
                                            .AndWhere("ParentCode", string.IsNullOrEmpty(detailsOne.FailurePhenomenon) ? "" : detailsOne.FailurePhenomenon)
                                            .OrderBy(" Seq asc "));
                                    }
                                    else
                                    {
                                        // Without a stored phenomenon, this path selects rows
                                        // whose ParentCode is set, which is the reverse of the
                                        // top-level filter used in the other step 1 branches.
                                        ParamQuery query = Cp.Instance()
                                            .Select("code,Text")
                                            .AndWhere("ParentCode", "(ParentCode is not null and ParentCode!='')", Cp.SQL)
                                            .AndWhere("RepairType", detailsOne.RepairType)
                                            .AndWhere("ServiceType", type)//查询条件加上服务类型
                                            .AndWhere("IsEnable", "1")
                                            .OrderBy(" Seq asc ");
                                        rows = new sys_faultReasonService().GetDynamicList(query);
                                    }
                                }
                                #endregion
                                #region 原因
                                else if (faultStep == "2")
                                {
                                    // Children of UpCode matched by service type alone.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("IsEnable", "1")
                                        .AndWhere("ParentCode", upCode).OrderBy(" Seq asc "));
                                }
                                #endregion
                            }
                        }
                        else
                        {

                            #region 现象
                            // Setting off: every query filters by Brand and ServiceType but never
                            // by RepairType, and only steps 1 and 2 are handled.
                            if (faultStep == "1")
                            {
                                if (!string.IsNullOrEmpty(detailsOne.FailurePhenomenon))
                                {
                                    // As above, a stored FailurePhenomenon becomes the parent,
                                    // here also restricted to the product's brand.
                                    rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("Brand", Brand)
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("IsEnable", "1")
                                        .AndWhere("ParentCode", string.IsNullOrEmpty(detailsOne.FailurePhenomenon) ? "" : detailsOne.FailurePhenomenon)
                                        .OrderBy(" Seq asc "));
                                }
                                else
                                {
                                    //故障现象为空表示第一层
                                    ParamQuery query = Cp.Instance()
                                        .Select("code,Text")
                                        .AndWhere("ParentCode", "(ParentCode is null or ParentCode='')", Cp.SQL)
                                        .AndWhere("Brand", Brand)
                                        .AndWhere("ServiceType", type)//查询条件加上服务类型
                                        .AndWhere("IsEnable", "1")
                                        .OrderBy(" Seq asc ");
                                    // Top-level enabled entries for this brand and service type.
                                    rows = new sys_faultReasonService().GetDynamicList(query);
                                }
                            }
                            #endregion
                            #region 原因
                            else if (faultStep == "2")
                            {
                                // Children of UpCode for this brand and service type.
                                rows = new sys_faultReasonService().GetDynamicList(Cp.Instance()
                                    .Select("code,Text")
                                    .AndWhere("Brand", Brand)
                                    .AndWhere("ServiceType", type)//查询条件加上服务类型
                                    .AndWhere("IsEnable", "1")
                                    .AndWhere("ParentCode", upCode)
                                    .OrderBy(" Seq asc "));
                            }
                            #endregion
                        }
                    }

                }
                catch (System.Exception)
                {
                    //ignore
                }
            }
            // Sends the list in whatever state the chosen path left it; an empty list becomes "[]"
            // and is still reported as a success.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(rows), "操作成功！", context);

        }
    }
}
