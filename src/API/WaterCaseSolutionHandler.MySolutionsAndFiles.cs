/*
 * Serves water-treatment solution records as JSON over HTTP: a paged, filtered list of the
 * caller's solutions, the stored content of one solution, and a PDF built from that content. Each
 * action reads its parameters from the request, queries through a service with a ParamQuery,
 * rewrites upload path prefixes in the stored text to a configured base, and answers through
 * APIUtility. Any exception is caught inside the action and returned with status NotImplemented
 * and the full exception text.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;
using Bralera.Web.Areas.Sms.Models;
using System.IO;

namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        /// <summary>
        /// 获取当前用户水处理方案列表
        /// 获取水处理案件方案列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetMyWaterSolutions(SecureWorker user, HttpContext context)
        {
            try
            {
                //条件过滤
                string WaterParentType = context.Request["WaterParentType"];//判断水处理分类大类
                string UsedType = context.Request["UsedType"];//判断水处理小类
                string DealCraft = context.Request["DealCraft"];//判断水处理工艺
                string Company = context.Request["Company"];//案件名称
                string pageSize = context.Request["pageSize"];
                string pageNum = context.Request["pageNum"];
                // A CheckNum result of 0 falls back to 10 rows per page, and for the page number
                // below to page 1; any other result is used as is.
                int sizeNum = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
                int currentnum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);

                sys_userService userService = new sys_userService();
                // Finds the account whose UserMobile equals the worker code; its mobile number
                // then scopes the list through the TelPhone column below.
                var userinfo = userService.GetModel(ParamQuery.Instance().Select("UserName,UserMobile,Email").AndWhere("UserMobile", user.WorkerCode), true);

                //获取方案类型
                var ServiceV = new sys_codeService();
                var SolutionType = ServiceV.GetModel(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", "SolutionType").AndWhere("IsEnable", 1), true);

                ParamQuery query = new ParamQuery();
                query.Select("WaterSolutionID,WaterSolutionName,SolutionLog,Company,WaterParentType,WaterParentTypeName,UsedType,UsedTypeName" +
                    ",DealCraft,DealCraftName,UpdateDate,CreateDate")
                    .From("sys_WaterSolution")
                    .AndWhere("TelPhone", userinfo.UserMobile);

                // Each filter is added only when its parameter is non-empty, so an omitted
                // parameter leaves that column unrestricted.
                if (!string.IsNullOrEmpty(WaterParentType) && WaterParentType != "")
                {
                    query.AndWhere("WaterParentType", WaterParentType);
                }
                if (!string.IsNullOrEmpty(WaterParentType) && WaterParentType != "" || !string.IsNullOrEmpty(UsedType) && UsedType != "")
                {
                    query.AndWhere("UsedType", UsedType);
                }
                if (!string.IsNullOrEmpty(DealCraft) && DealCraft != "")
                {
                    query.AndWhere("DealCraft", DealCraft);
                }

                if (!string.IsNullOrEmpty(Company))
                {
                    // Company is matched with Cp.Like, not equality.
                    query.AndWhere("Company", Company, Cp.Like);
                }
                var dbWaterSolution = new sys_WaterSolutionService();
                // Newest records come first by descending WaterSolutionID, and the page number and
                // page size are applied to that order.
                var list = dbWaterSolution.GetDynamicListWithPaging(query.Paging(currentnum, sizeNum).OrderBy("WaterSolutionID desc"));

                if (list != null)
                {
                    foreach (var item in list.rows)
                    {
                        if (!string.IsNullOrEmpty(item.SolutionLog))
                        {
                            // Relative "../../Upload" prefixes are swapped for the ProductImg
                            // base, so "../../Upload/a.png" becomes that base followed by
                            // "/a.png"; String.Replace is ordinal and case-sensitive.
                            item.SolutionLog = item.SolutionLog.Replace("../../Upload", ZConfig.GetOtherConfigString("ProductImg"));
                        }
                    }
                }



                // The whole paging result, including its rows, is serialized as the success
                // payload.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);

            }
            catch (Exception ex)
            {

                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }

        }
        /// <summary>
        /// 查询水处理方案资料
        /// </summary>
        /// <param name="context"></param>
        protected void GetCaseWaterSolutionscaseFiles(HttpContext context)
        {
            try
            {
                string WaterSolutionID = context.Request["WaterSolutionID"];

                // A missing ID is answered with NotAcceptable, and the method returns before any
                // query runs.
                if (string.IsNullOrEmpty(WaterSolutionID))
                {
                    APIUtility.AjaxFail("0", "参数不能为空！",
                        System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                var dbWaterSolution = new sys_WaterSolutionService();
                var serviceMaterial = new sms_materialService();
                // Only EmployeesID, Company and Solution are loaded for the response.
                var Solution = dbWaterSolution.GetModel(ParamQuery.Instance().Select("EmployeesID,Company,Solution")
                    .AndWhere("WaterSolutionID", WaterSolutionID), true);
                if (!string.IsNullOrEmpty(Solution.Solution))
                {
                    // Here the prefix is the lowercase "/upload", so text holding "/Upload" is
                    // left unchanged by this case-sensitive replace.
                    Solution.Solution = Solution.Solution.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Solution), "操作成功", context);
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }

        }
        /// <summary>
        /// Renders one solution's Solution text to a PDF under the application's PDF folder and
        /// reports whether ConvertPDF.CreatConvertFile returned true.
        /// </summary>
        protected void CreatConvertFile(HttpContext context)
        {
            try
            {
                string WaterSolutionID = context.Request["WaterSolutionID"];

                if (string.IsNullOrEmpty(WaterSolutionID))
                {
                    APIUtility.AjaxFail("0", "参数不能为空！",
                        System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                var dbWaterSolution = new sys_WaterSolutionService();
                var Solution = dbWaterSolution.GetModel(ParamQuery.Instance().Select("EmployeesID,Company,DealCraftName,Solution").AndWhere("WaterSolutionID", WaterSolutionID), true);

                if (!string.IsNullOrEmpty(Solution.Solution))
                {
                    // Image paths point at the WaterSolutionImg base, not ProductImg as in the
                    // other two actions.
                    Solution.Solution = Solution.Solution.Replace("/upload", ZConfig.GetOtherConfigString("WaterSolutionImg"));
                    // Every "https" substring in the text becomes "http", including any inside the
                    // base just inserted.
                    Solution.Solution = Solution.Solution.Replace("https", "http");
                }
                // The output folder sits under the application root and is created on first use,
                // so the converter always gets an existing directory.
                var Destination = System.Web.HttpRuntime.AppDomainAppPath.ToString() + "/PDF/";//文件保存地址
                if (!Directory.Exists(Destination))
                {
                    Directory.CreateDirectory(Destination);
                }
                // The name passed is Company and DealCraftName joined with no separator: company
                // "X" and craft "Y" give "XY".
                bool written = global::ConvertPDF.CreatConvertFile(Solution.Solution, Solution.Company + Solution.DealCraftName, Destination);
                // A true result is returned as the JSON value true with a success message; false
                // yields NotAcceptable with a PDF-creation failure message.
                if (written)
                {
                    if (written)
                    {
                        APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(written), "文件发送成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxFail("0", "文件发送失败",
                            System.Net.HttpStatusCode.NotAcceptable, context);
                    }
                }
                else
                {
                    APIUtility.AjaxFail("0", "pdf文件创建失败",
                        System.Net.HttpStatusCode.NotAcceptable, context);
                }
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
