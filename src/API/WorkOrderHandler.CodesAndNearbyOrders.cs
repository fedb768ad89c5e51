/*
 * Two request handlers read query parameters from the HttpContext, build queries with ParamQuery
 * and write JSON straight to the response. GetDataByParent returns the enabled child codes for one
 * code type and parent code as a value/text list. GetNearByOrderLocation lists device records
 * joined to their consumers, filtered by region, keyword and distance from a point, and sorted by
 * distance. Both report exceptions through APIUtility.OLAjaxReturnInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        protected void GetDataByParent(HttpContext context)
        {


            try
            {
                string codetype = context.Request["CodeType"]; //分类代码
                string parentcode = context.Request["ParentCode"]; //上级分类代码
                // Both parameters are required; if either is missing or empty the call ends with
                // status 501 and no query is run.
                if (string.IsNullOrEmpty(codetype)||string.IsNullOrEmpty(parentcode))
                {
                    context.Response.Write("{\"data\":0,\"info\":\"参数不能为空\",\"status\":501}");
                    return;
                }

                sys_codeService bspservice = new sys_codeService();
                List<Object> list = bspservice.GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", codetype).AndWhere("IsEnable", 1).AndWhere("ParentCode", parentcode));
                // The placeholder goes in after the query so it is always first, and the list is
                // never empty even when no codes match.
                list.Insert(0, new { value = "", text = "请选择" });

                // The JSON is built by hand. Each entry ends with a comma, and the trailing comma
                // is trimmed below.
                string content = "[";
                foreach (dynamic item in list)
                {
                    content += "{ \"value\":\"" + item.value + "\" , \"text\":\"" + item.text + "\" },";

                }
                content = content.TrimEnd(',') + "]";

                context.Response.Write("{\"data\":1,\"info\":\"ok\",\"status\":0,\"ListContent\":" + content + "}");
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }


        }

        protected void GetNearByOrderLocation(SecureWorker user, HttpContext context)
        {


            try
            {
                string keywords = context.Request["KeyWords"] ?? "";//关键字

                string lng = context.Request["Lng"] ?? "";//经度
                string lat = context.Request["Lat"] ?? "";//纬度

                double dlng, dlat;
                // The coordinates are parsed only to check them. If either fails, both are
                // blanked, so a bad point turns off distance computation and filtering instead of
                // being placed in the SQL text.
                if (!double.TryParse(lng, NumberStyles.Float, CultureInfo.InvariantCulture, out dlng)
                    || !double.TryParse(lat, NumberStyles.Float, CultureInfo.InvariantCulture, out dlat))
                {
                    lng = "";
                    lat = "";
                }

                string province = context.Request["ProvinceCode"] ?? "";//省份
                string city = context.Request["CityCode"] ?? "";//城市
                string town = context.Request["TownCode"] ?? "";//区县

                string limitdistance = context.Request["LimitDistance"] == null ? "" : context.Request["LimitDistance"];//限制距离 单位米
                var service = new sms_DeviceRecordService();
                var paramQuery = ParamQuery.Instance();

                string d = "";
                if (string.IsNullOrEmpty(lng) || string.IsNullOrEmpty(lat))
                {
                    d = "0 AS distance,";
                }
                else
                {
                    // This is the haversine great-circle distance from the request point to each
                    // record. It uses an Earth radius of 6378.138 km and multiplies by 1000 to
                    // give whole metres, so a record at the request point itself gets 0.
                    d = string.Format(@"ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-A.Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(A.Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - A.Lng * PI() / 180) / 2), 2)))*1000,0) AS distance,", lat, lng);
                }

                paramQuery.Select(d + "A.DeviceNo,A.Lng,A.Lat,A.InstallAddr,A.ConsumerID,B.Name,B.Area");
                paramQuery.From("sms_DeviceRecord A left join sms_Consumer B on B.ConsumerID=A.ConsumerID ");
                if (!string.IsNullOrEmpty(province))
                    paramQuery.AndWhere("A.Province", province);
                if (!string.IsNullOrEmpty(city))
                    paramQuery.AndWhere("A.City", city);
                if (!string.IsNullOrEmpty(town))
                    paramQuery.AndWhere("A.Town", town);
                // The limit applies only when a valid point was given. It compares the same
                // rounded expression, so a record at 1500 m passes a LimitDistance of 1500.
                if (!string.IsNullOrEmpty(limitdistance) && !string.IsNullOrEmpty(lng))
                {
                    string ld = string.Format(@"(ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-A.Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(A.Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - A.Lng * PI() / 180) / 2), 2)))*1000,0))", lat, lng);
                    paramQuery.AndWhere(ld, limitdistance, Cp.LessEqual);
                }

                // Records lacking either coordinate are always excluded, whether or not a point
                // was given.
                paramQuery.AndWhere("", " (A.Lng is not null and A.Lng!='' and A.Lat is not null and A.Lat!='') ", Cp.SQL);
                if (!string.IsNullOrEmpty(keywords))
                {
                    // Single quotes are doubled because the keyword sits inside quoted SQL
                    // literals. Device, model and phone fields match by prefix, address and name
                    // match by substring, and serial number must match exactly.
                    string safekeywords = keywords.Replace("'", "''");
                    string kds = string.Format(" (A.DeviceNo like '{0}%' or A.Model like '{0}%' or A.SerialNum='{0}' " +
                    " or A.InstallAddr like '%{0}%' or B.Name like '%{0}%' " +
                    " or B.Mobile like '{0}%' or B.Tel like '{0}%' or B.Phone like '{0}%' or B.SpareMobile like '{0}%') ", safekeywords);
                    paramQuery.AndWhere("", kds, Cp.SQL);
                }

                // Without a valid point every distance is 0, so this ordering does not rank the
                // rows.
                paramQuery.OrderBy(" distance asc ");
                List<Object> olist = service.GetDynamicList(paramQuery);
                if (olist.Count == 0)
                {
                    context.Response.Write("{\"data\":0,\"info\":\"周边不存在记录\",\"status\":501}");
                    return;
                }

                List<Object> arr = new List<Object>();
                foreach (dynamic item in olist)
                {
                    // A null consumer name, as from an unmatched left join, becomes an empty
                    // string.
                    arr.Add(new { device = item.DeviceNo, distance = item.distance, lnag = item.Lng, lat = item.Lat, area = item.Area, name = item.Name == null ? "" : ApiUtils.FilterSpecial(item.Name.Trim()) });
                }

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(arr), "操作成功", context);
            }
            catch (Exception ex)
            {

                APIUtility.OLAjaxReturnInfo("", ex.ToString(), System.Net.HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
