/*
 * Returns lookup lists for water devices from the sys_code table as JSON. The DealCraft request
 * value is required and selects the processing-craft options. Top-level water device types are
 * each expanded with their enabled child codes into a two-level tree. Enabled cup-number codes are
 * added as a flat list, and the three lists are returned together in one success response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        /// <summary>
        /// 获取水机列表
        /// </summary>
        protected void GetWaterDevice(HttpContext context)
        {
            try
            {
                string waterParentType = context.Request["WaterParentType"];
                string usedType = context.Request["UsedType"];
                string code = context.Request["DealCraft"];

                // An empty or missing DealCraft ends the request with a NotAcceptable failure
                // before any query runs.
                if (string.IsNullOrEmpty(code))
                {
                    APIUtility.AjaxFail("0", "参数不能为空！", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                sys_codeService sys_codeService = new sys_codeService();
                // Rows whose ParentCode equals DealCraft become value/text pairs, and ToList runs
                // the query at once.
                var dealCraft = sys_codeService.GetDynamicList(ParamQuery.Instance()
                    .Select("Value as value,Text as text")
                    .AndWhere("ParentCode", code)
                    .AndWhere("IsEnable", 1)).ToList();

                // Top-level types are rows with an empty ParentCode; their Code becomes value so
                // it can serve as the parent key in the loop below.
                var parentTypeList = sys_codeService.GetDynamicList(ParamQuery.Instance()
                    .Select("Code as value,Text as text")
                    .AndWhere("CodeType", "WaterDevices")
                    .AndWhere("IsEnable", 1).AndWhere("ParentCode", ""));

                var cupNumberList = sys_codeService.GetDynamicList(ParamQuery.Instance()
                    .Select("Code as value,Text as text")
                    .AndWhere("CodeType", "CupNumber")
                    .AndWhere("IsEnable", 1));

                List<dynamic> tree = new List<dynamic>();
                foreach (dynamic item in parentTypeList)
                {
                    // Each top-level type costs one more query, matching children by ParentCode
                    // alone, with no CodeType filter.
                    List<dynamic> subList = sys_codeService.GetDynamicList(ParamQuery.Instance()
                    .Select("value as value,Text as text")
                    .AndWhere("IsEnable", 1)
                    .AndWhere("ParentCode", item.value));
                    // Each node renames value to WaterType and text to CapacityType, with its
                    // children under TypeList.
                    tree.Add(
                        new
                        {
                            WaterType = item.value,
                            CapacityType = item.text,
                            TypeList = subList,
                        });
                }

                // These property names become the JSON keys the client reads, so renaming them
                // changes the response shape.
                var result = new
                {
                    dealCraftList = dealCraft,
                    waterList = tree,
                    CupNumberList = cupNumberList
                };

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed query, is returned with its full text and a
                // NotImplemented status.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
