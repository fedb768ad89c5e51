using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Newtonsoft.Json;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {
        
        /// <summary>
        /// Replies with the enabled top-level service-type codes as a JSON list of Code and Text
        /// pairs.
        /// </summary>
        protected void GetWorkOrderServiceType(HttpContext context, string sign)
        {
            sys_codeService codeService = new sys_codeService();
            // Only rows with an empty or null ParentCode are kept, through a raw SQL condition,
            // and code 1277 is left out; rows come back sorted by code.
            List<object> Codedata = codeService.GetDynamicList(ParamQuery.Instance().Select("Code,Text").AndWhere("CodeType", "ServiceType")
                .AndWhere("IsEnable", "1").AndWhere("Code", "1277", Cp.NotEqual).AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Cp.SQL).OrderBy(" code asc "));
            // The list is serialized to a JSON string before it is handed to the success response.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(Codedata), "操作成功！", context);

        }
    }
}
