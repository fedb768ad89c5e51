/*
 * Answers a TDS lookup request in one of two ways: rows ordered by distance from a given point, or
 * rows for a given town code. Both paths load rows from sms_TDSLocationService and label each
 * row's TDS value with a water-quality band. The rows are then written to the response as a
 * hand-built JSON object. Any exception is reported through APIUtility.OLAjaxReturnInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {


        protected void GetTownTDS(HttpContext context)
        {
            try
            {
                string Lng = context.Request["Lng"];
                string Lat = context.Request["Lat"];
                string TownCode = context.Request["TownCode"];

                sys_addressCodeService sys = new sys_addressCodeService();
                List<dynamic> list = new List<dynamic>();
                // The distance search runs only when TownCode is empty and Lng is present. Every
                // other case, including both being empty, filters on Town.
                if (string.IsNullOrEmpty(TownCode) && !string.IsNullOrEmpty(Lng))
                {
                    decimal latValue, lngValue;
                    // Both coordinates must parse with the invariant culture, so "30.5" is read
                    // the same on any server locale. If either fails, an error is returned and no
                    // query runs.
                    if (!decimal.TryParse(Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out latValue) || !decimal.TryParse(Lng, NumberStyles.Float, CultureInfo.InvariantCulture, out lngValue))
                    {
                        APIUtility.OLAjaxReturnInfo(string.Empty, "invalid coordinates", System.Net.HttpStatusCode.NotImplemented, context, "0");
                        return;
                    }
                    // Haversine distance with an earth radius of 6378.138 km, multiplied by 1000
                    // and rounded to whole metres. {0} is the request latitude and {1} the
                    // longitude, and at most 2000 rows are returned.
                    string str = string.Format(CultureInfo.InvariantCulture, "top 2000 ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - Lng * PI() / 180) / 2), 2)))*1000,0) AS distance,", latValue, lngValue);
                    ParamQuery pq = Core.ParamQuery.Instance();
                    pq.Select(str+"TDS,Lng,Lat,Remark,WorkerID,DetailAddress,UpdateDate");
                    // Rows with missing or empty coordinates are excluded so the distance
                    // expression always has values to work on.
                    pq.AndWhere("", " (Lng is not null and Lng!='' and Lat is not null and Lat!='') ", Cp.SQL);
                    
                    pq.OrderBy(" distance asc ");
                    list= new sms_TDSLocationService().GetDynamicList(pq);
                }
                else
                {
                    list = new sms_TDSLocationService().GetDynamicList(Core.ParamQuery.Instance().Select("TDS,Lng,Lat,Remark,WorkerID,DetailAddress,UpdateDate").AndWhere("Town", TownCode));  
                }
              
               
                if (list.Count == 0)
                {
                    context.Response.Write("{\"data\":0,\"info\":\"没有可供查询的数据\",\"status\":0}");
                    return;
                }

                string info = "[";

                foreach (var item in list)
                {
                    // The bands are checked one after another. For example, 120 gives "水质一般" and
                    // 100 gives "水质中等". A value of 0 or below gets an empty label.
                    decimal xs = item.TDS;
                    string shuizhi = "";
                    if (xs > 150)
                        shuizhi = "水质差";
                    if (xs > 100 && xs <= 150)
                        shuizhi = "水质一般";
                    if (xs > 50 && xs <= 100)
                        shuizhi = "水质中等";
                    if (xs > 0 && xs <= 50)
                        shuizhi = "水质良好";

                    // Only Remark is JSON-escaped and DetailAddress filtered. The other fields are
                    // inserted as they are.
                    info += "{" + "\"UpdateDate\":\"" + item.UpdateDate + "\", \"TDS\":\"" + item.TDS + "\",\"Good\":\"" + shuizhi + "\",\"Lng\":\"" + item.Lng + "\",\"Lat\":\"" + item.Lat + "\",\"Remark\":\"" + HttpUtility.JavaScriptStringEncode((string)Convert.ToString(item.Remark)) + "\",\"WorkerID\":\"" + item.WorkerID + "\",\"DetailAddress\":\"" + Bralera.Utils.ApiUtils.FilterSpecial(item.DetailAddress) + "\"},";
                }
                // Removes the comma after the last object before the array is closed.
                info = info.TrimEnd(',');
                info = info + "]";
                // The "average" field is a constant 120, not computed from the rows.
                context.Response.Write("{\"data\":" + info + ",\"average\":120,\"info\":\"ok\",\"status\":0}");
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo(string.Empty, ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
           
        }




       
    }
}
