/*
 * Looks up one service standard by three request values, then its extra fee rows, and writes both
 * as a single JSON success reply. The matched row's ID links the two queries.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// WorkOrderHandler 的摘要说明
    /// </summary>
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// sign is not read here; the inputs come only from the request.
        /// </summary>
        public void GetServiceStandardFee(HttpContext context, string sign)
        {

            HttpRequest req = context.Request;
            var firstCategory = req["FirstCategory"];
            var secondCategory = req["SecondCategory"];
            var serviceType = req["ServiceType"];

            var db = Bralera.Core.Db.Context();
            var sql = " select ID,UnitPrice,Unit,Title,Content from sms_ServiceStandard where firstCategory=@0 and secondCategory=@1 and serviceType=@2";

            var query = db.Sql(sql, firstCategory, secondCategory, serviceType);

            // Null when no row matches all three values, which picks the else branch.
            var et = query.QuerySingle<dynamic>();
            if (et != null)
            {
                int serviceStandardID = et.ID;
                // Uses the matched row's ID to select only that standard's extra fees.
                var feeList = db.Sql($" select OtherFeeName,OtherFee from sms_ServiceStandardOtherFee where ServiceStandardID='{serviceStandardID}'").QueryMany<dynamic>();
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { et, feeList }), "操作成功", context);
            }
            else
            {
                // Keeps the same reply shape, with et null and an empty list.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { et, feeList=new List<dynamic>() }), "无费用信息", context);
            }

        }
    }
}
