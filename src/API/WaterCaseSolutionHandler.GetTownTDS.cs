/*
 * Returns the highest and lowest TDS readings recorded for a town as JSON, and falls back to the
 * whole city's range when the town query gives no usable result. The handler reads the location
 * fields from the request and requires TownCode. It then runs a grouped MAX/MIN query through
 * sms_TDSLocationService and reports success or failure through APIUtility.
 */
using System;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
namespace Bralera.Web.WebAPI.API
{
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        protected void GetTownTDS(HttpContext context)
        {
            try
            {
                var Province = context.Request["Province"];
                var City = context.Request["City"];
                var TownCode = context.Request["TownCode"];
               
                // A missing or empty TownCode ends the request with NotAcceptable before any query
                // runs. City is not checked here because only the fallback query uses it.
                if (string.IsNullOrEmpty(TownCode))
                {
                    
                    APIUtility.AjaxFail("0", "区县数据不能为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                var sms_TDSLocationService = new sms_TDSLocationService();
                var query = new ParamQuery();
                query.Select("MAX(TDS) as maxTDS,MIN(TDS) as minTDS")
                    .From("sms_TDSLocation")
                   .AndWhere("Town", TownCode).GroupBy("Town");
                var dynamicList = sms_TDSLocationService.GetDynamic(query, true);
                // Both values start at 0, so when neither the town nor the city yields aggregates,
                // the response is maxTDS 0 and minTDS 0 rather than an error.
                int townmax_tds = 0;
                int townmin_tds = 0;
                // The city fallback runs when the town result is null or either aggregate is null.
                if (dynamicList != null && dynamicList.maxTDS != null && dynamicList.minTDS != null)
                {
                    townmax_tds = Convert.ToInt32(dynamicList.maxTDS);
                    townmin_tds = Convert.ToInt32(dynamicList.minTDS);
                }
                else
                {
                    var query_City = new ParamQuery();
                    query_City.Select("MAX(TDS) as maxTDS,MIN(TDS) as minTDS")
                        .From("sms_TDSLocation")
                       .AndWhere("City", City).GroupBy("City");
                    var dynamicList_City = sms_TDSLocationService.GetDynamic(query_City, true);
                    if (dynamicList_City != null && dynamicList_City.maxTDS != null && dynamicList_City.minTDS != null)
                    {
                        townmax_tds = Convert.ToInt32(dynamicList_City.maxTDS);
                        townmin_tds = Convert.ToInt32(dynamicList_City.minTDS);
                    }
                }

                var result = new { maxTDS = townmax_tds, minTDS = townmin_tds };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed Convert.ToInt32, is returned as its full text
                // with status NotImplemented.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
