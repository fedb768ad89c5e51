using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// WaterCaseSolutionHandler 的摘要说明
    /// </summary>
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        protected void GetProductType(HttpContext context)
        {
            try
            {
                var param = new ParamQuery();
                // Only Code and Text are selected, and all three filters must match: equipment
                // types under parent 618 that are marked default.
                param.Select("Code,Text").From("sys_code")
                    .AndWhere("CodeType", "EquipmentType")
                    .AndWhere("ParentCode", "618")
                    .AndWhere("IsDefault", true);
                dynamic dt = new sys_codeService().GetDynamicList(param);
                // The list is serialized with JsonAllStringConvert rather than returned as is.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dt), "操作成功", context);
            }
            catch (Exception ex)
            {
                // Any exception is caught here and a generic failure message is sent
                // back with status 501 and a "0" flag, so a failed query answers the request
                // instead of propagating.
                APIUtility.OLAjaxReturnInfo("", "操作失败", System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
