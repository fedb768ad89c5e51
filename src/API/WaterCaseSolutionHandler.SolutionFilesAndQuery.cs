/*
 * Serves water solution records over HTTP: one handler returns a single record by WaterSolutionID,
 * the other returns a filtered, paged list. Both read request parameters, query through the
 * service classes and replace stored upload paths in a text field with the "ProductImg" config
 * string. The result is sent as JSON through APIUtility, and any exception is sent back as a
 * failure carrying the exception's full text.
 */
using System;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        protected void GetWaterSolutionsFiles(HttpContext context)
        {
            try
            {
                string id = context.Request["WaterSolutionID"];
                // A missing or empty id ends the request here with a NotAcceptable failure, before
                // any query runs.
                if (string.IsNullOrEmpty(id))
                {
                    APIUtility.AjaxFail("0", "参数不能为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                sys_WaterSolutionService service = new sys_WaterSolutionService();
                sms_materialService materialService = new sms_materialService();
                // Selects only EmployeesID, Company and Solution for the row matching the given
                // id.
                var m = service.GetModel(ParamQuery.Instance().Select("EmployeesID,Company,Solution").AndWhere("WaterSolutionID", id), true);
               
                if (!string.IsNullOrEmpty(m.Solution))
                {
                    // string.Replace is case-sensitive here, so only "/upload" is swapped:
                    // "/upload/a.png" becomes the ProductImg string followed by "/a.png".
                    m.Solution = m.Solution.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(m),"操作成功",context);
            }
            catch (Exception e)
            {
                // The status is NotImplemented and the message is e.ToString(), which includes the
                // stack trace.
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
        protected void GetWaterSolutionsQuery(HttpContext context)
        {
            try
            {
                string WaterParentType = context.Request["WaterParentType"];
                string UsedType = context.Request["UsedType"];
                string DealCraft = context.Request["DealCraft"];
                string Company = context.Request["Company"];

                // CheckNum runs twice per parameter. Whenever it yields 0, the defaults apply,
                // giving pageSize 10 and pageNum 1.
                int pageSize = CheckNum(context.Request["pageSize"]) == 0 ? 10 : CheckNum(context.Request["pageSize"]);
                int pageNum = CheckNum(context.Request["pageNum"]) == 0 ? 1 : CheckNum(context.Request["pageNum"]);
                var sys_codeService = new sys_codeService();
                // Fetches the enabled SolutionType code whose Value is "1001". Its Value becomes
                // the fixed SolutionType condition of the list query.
                var m = sys_codeService.GetModel(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", "SolutionType").AndWhere("IsEnable", 1).AndWhere("Value", "1001"), true);
                ParamQuery query = new ParamQuery();
                query.Select("WaterSolutionID,WaterSolutionName,SolutionLog,Company,WaterParentType,WaterParentTypeName,UsedType,UsedTypeName,DealCraft,DealCraftName,UpdateDate,CreateDate")
                    .From("sys_WaterSolution")
                    .AndWhere("SolutionType", m.Value);
                if (!String.IsNullOrEmpty(WaterParentType) && WaterParentType != "")
                {
                    query.AndWhere("WaterParentType", WaterParentType);
                }
                // The UsedType condition is added when either WaterParentType or UsedType is
                // non-empty. A request giving only WaterParentType therefore also gets a UsedType
                // condition with whatever UsedType holds.
                if ((!String.IsNullOrEmpty(WaterParentType) && WaterParentType != "") || (!String.IsNullOrEmpty(UsedType) && UsedType != ""))
                {
                    query.AndWhere("UsedType", UsedType);
                }
                if (!String.IsNullOrEmpty(DealCraft) && DealCraft != "")
                {
                    query.AndWhere("DealCraft", DealCraft);
                }
                if (!string.IsNullOrEmpty(Company))
                {
                    // Company uses Cp.Like instead of an equality match.
                    query.AndWhere("Company",Company, Cp.Like);
                }

                // Pages are taken with the highest WaterSolutionID first.
                var dt = new sys_WaterSolutionService().GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy("WaterSolutionID desc"));

                if (dt != null)
                {
                    foreach (var dr in dt.rows)
                    {
                        if (!string.IsNullOrEmpty(dr.SolutionLog))
                        {
                            // List rows rewrite "../../Upload" in SolutionLog, a different prefix
                            // and field than the single-record handler rewrites.
                            dr.SolutionLog = dr.SolutionLog.Replace("../../Upload", ZConfig.GetOtherConfigString("ProductImg"));
                        }

                    }
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功", context);
            }
            catch (Exception e)
            {
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }

    }
}
