/*
 * Looks up the TDS locations stored for a town, or ranks them by distance from a given point, and
 * writes the result as a JSON response. A request with no TownCode but with Lng runs a distance
 * query; any other request filters by town. Results are hand-built into a JSON array. Any
 * exception is reported through OLAjaxReturnInfo with its full text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// WorkOrderHandler 的摘要说明
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void GetTownTDS(SecureWorker user, HttpContext context)
        {
            try
            {
                string clng = context.Request["Lng"];
                string clat = context.Request["Lat"];
                string townCode = context.Request["TownCode"];
                // A missing LimitDistance becomes empty, which turns off the distance limit below.
                string LimitDistance = context.Request["LimitDistance"] == null ? "" : context.Request["LimitDistance"];
                var revd = new sys_addressCodeService();

                var list = new List<object>();

                string strreturn;
                if (string.IsNullOrEmpty(townCode) && !string.IsNullOrEmpty(clng))
                {
                    double latValue, lngValue;
                    // Parsing with the invariant culture, and formatting it back the same way,
                    // keeps a dot decimal separator, so the numbers embedded in the SQL stay
                    // valid.
                    if (!double.TryParse(clat, NumberStyles.Float, CultureInfo.InvariantCulture, out latValue)
                        || !double.TryParse(clng, NumberStyles.Float, CultureInfo.InvariantCulture, out lngValue))
                    {
                        Bralera.Utils.APIUtility.OLAjaxReturnInfo("", "Invalid Lng/Lat", System.Net.HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    // Haversine great-circle distance with an earth radius of 6378.138 km,
                    // multiplied by 1000 and rounded to whole metres; {0} is the caller's latitude
                    // and {1} the longitude.
                    var fd = string.Format(CultureInfo.InvariantCulture, " ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - Lng * PI() / 180) / 2), 2)))*1000,0) AS distance,", latValue, lngValue);
                    var db = ParamQuery.Instance();
                    db.Select(fd + "TDS,Lng,Lat,Remark,WorkerID,DetailAddress");

                    // Rows with null or empty coordinates are excluded before distances are
                    // computed.
                    db.AndWhere("", " (Lng is not null and Lng!='' and Lat is not null and Lat!='') ", Cp.SQL);
                    if (!string.IsNullOrEmpty(LimitDistance) && !string.IsNullOrEmpty(clng))
                    {
                        var dbf = string.Format(CultureInfo.InvariantCulture, "(ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - Lng * PI() / 180) / 2), 2)))*1000,0))", latValue, lngValue);
                        // The limit is compared against the same metre value, so LimitDistance
                        // "500" keeps locations within 500 m.
                        db.AndWhere(dbf, LimitDistance, Cp.LessEqual);
                    }

                    db.OrderBy(" distance asc ");
                    list = new sms_TDSLocationService().GetDynamicList(db);
                }
                else
                    list = new sms_TDSLocationService().GetDynamicList(ParamQuery.Instance().Select("TDS,Lng,Lat,Remark,WorkerID,DetailAddress").AndWhere("Town", townCode));

                if (list.Count == 0)
                {
                    context.Response.Write("{\"data\":0,\"info\":\"没有可供查询的数据\",\"status\":0}");
                    return;
                }
                else
                    strreturn = "[";

                foreach (dynamic item in list)
                {
                    // Every field but DetailAddress is JSON-escaped; DetailAddress goes through
                    // FilterSpecial instead.
                    strreturn += "{ \"TDS\":\"" + JsonText((object)item.TDS) + "\",\"Lng\":\"" + JsonText((object)item.Lng) + "\",\"Lat\":\"" + JsonText((object)item.Lat) + "\",\"Remark\":\"" + JsonText((object)item.Remark) + "\",\"WorkerID\":\"" + JsonText((object)item.WorkerID) + "\",\"DetailAddress\":\"" + Bralera.Utils.ApiUtils.FilterSpecial(item.DetailAddress) + "\"},";
                }
                // The list is non-empty here, so removing the trailing comma leaves a well-formed
                // array.
                strreturn = strreturn.TrimEnd(',') + "]";


                context.Response.Write("{\"data\":" + strreturn + ",\"info\":\"ok\",\"status\":0}");


            }
            catch (Exception ex)
            {
                Bralera.Utils.APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string before escaping quotes and backslashes.
        /// </summary>
        private static string JsonText(object value)
        {
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
