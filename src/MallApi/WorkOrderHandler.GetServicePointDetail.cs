/*
 * Returns one service point's organization record and the work orders it received, as a single
 * JSON success response. The organization row is read by organize code. Its account picture path
 * is rewritten to the configured image base, and its industry codes become material type names.
 * Then the work order list is queried and serialized alongside it.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Data;
using Bralera.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        public void GetServicePointDetail(HttpContext context, string sign)
        {
            HttpRequest r = context.Request;
            var organizeCode = r["organizeCode"];
            IDbContext db = Db.Context();
            // OrganizeStar is the fixed literal '5' selected in the query, not a stored column.
            dynamic data = db.Sql(" select Industry,IndustryName,OrganizeName,Remark,'5' OrganizeStar,PointAddress,PointServiceTel,PointManageMan,Remark,OfficeAddressPic,FRAccountPic from sys_organize where OrganizeCode=@0", organizeCode).QuerySingle();

            if (!string.IsNullOrEmpty(data.FRAccountPic))
            {
                data.FRAccountPic = data.FRAccountPic.Replace("../../Upload", ZConfig.GetOtherConfigString("ProductImg"));
            }

            if (!string.IsNullOrEmpty(data.IndustryName) && !string.IsNullOrEmpty(data.Industry))
            {
                string industryname = "";
                // Each comma-separated code gets its own lookup, so "A,B" becomes "NameA,NameB"
                // once the trailing comma is trimmed.
                string[] industrys = data.Industry.Split(',');
                foreach (var industry1 in industrys)
                {
                    industryname += new sms_materialTypeService().GetField<string>(ParamQuery.Instance().Select("MaterialTypeName").AndWhere("MaterialType", industry1)) + ",";
                }
                data.IndustryName = industryname.TrimEnd(',');
            }

            ParamQuery queryParam = ParamQuery.Instance()
            .Select(@"HasWXReview,RespondentsMobile,Respondents,EvaluationCheck,EvaluateTime")
            .From("sms_workorder")
            .AndWhere(@"ReceivePoint", organizeCode);

            // Work orders are filtered only by ReceivePoint matching the organize code.
            List<dynamic> list = new sms_WorkOrderService().GetDynamicList(queryParam);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new {
                detail = data,
                dataList = list
            }), "操作成功", context);
        }
    }
}
