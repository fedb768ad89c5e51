/*
 * Finds after-sales service points for the mini program. It reads coordinates and filters from the
 * request and builds one SQL string that ranks distributed organizations by great-circle distance
 * from the caller. It then adjusts each returned row and returns the list as JSON.
 */
using System;
using System.Globalization;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : Bralera.Web.WebAPI.API.MallBaseHandler
    {

        #region 获取小程售后服务点
        /// <summary>
        /// 获取小程序售后服务点
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sign"></param>
        public void GetServicePoint(HttpContext context, string sign)
        {
            HttpRequest r = context.Request;

            var latitude = r["latitude"];
            var longitude = r["longitude"];
            var keywords = r["keywords"];
            var addressArea = r["addressArea"];

            double parsedCoordinate;
            // Both coordinates must parse as invariant-culture numbers. If either fails, latitude
            // is blanked, which switches to the query without a distance column and skips the 30
            // km filter.
            if (!double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedCoordinate)
                || !double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out parsedCoordinate))
            {
                latitude = "";
            }

            // 如果没有选择品牌，业务员就看到所有的网点
            var industryCode = r["industryCode"] ?? "";
            var where = "";
            // Haversine term with {0} as latitude and {1} as longitude, each converted from
            // degrees to radians and compared with the stored lat/lng of each row.
            string centralLocation = string.Format("SQRT(power(SIN(({0}*PI()/180-(sys_organize.lat)*PI()/180)/2),2)+COS({0}*PI()/180)*COS((sys_organize.lat)*PI()/180)*power(SIN(({1}*PI()/180-(sys_organize.lng)*PI()/180)/2),2))", latitude, longitude);
            // Multiplying 2·ASIN by 6378.138 km and then by 1000 gives metres. For example, two
            // points 0.01° of latitude apart give about 1113.24.
            string sql = $"SELECT  '5' OrganizeStar,0 OrganizePJ,0 serviceTimes,ManageServiceCategoryName, ManageAreaName,  OrganizeCode,OrganizeName, PointServiceTel, PointAddress, PointManageMan, lat, lng, ROUND(6378.138*2*ASIN({centralLocation})*1000,2)  AS distance FROM sys_organize where isnull(lat,'')!='' and isnull(lng,'')!='' and IsDistribute='1' ";
            if (string.IsNullOrEmpty(latitude))
            {
                // Without coordinates, every distance is 0 and rows are not required to have
                // lat/lng.
                sql = "SELECT  '5' OrganizeStar,0 OrganizePJ, 0 serviceTimes,ManageServiceCategoryName, ManageAreaName, 0 distance, OrganizeCode,OrganizeName, PointServiceTel, PointAddress, PointManageMan, lat, lng FROM sys_organize where 1=1  and IsDistribute='1' ";

            }
            // Keywords match the phone number exactly, or the name, address or industry by
            // substring. Single quotes are doubled before the value is put in the SQL text.
            if (!string.IsNullOrEmpty(keywords))
            {
                where = string.Format(" and (PointServiceTel ='{0}' or OrganizeName like '%{0}%' or PointAddress like '%{0}%' or  IndustryName like '%{0}%')", keywords.Replace("'", "''"));
            }

            // Keeps only organizations mapped to the given ProvinceID.
            if (!string.IsNullOrEmpty(addressArea))
            {
                where += string.Format(" and OrganizeCode in (select UserCode from sys_userProvinceMap where ProvinceID = '{0}')", addressArea.Replace("'", "''"));
            }

            if (!string.IsNullOrEmpty(industryCode))
            {
                var inner = string.Format(" OrganizeCode in (select OrganizeCode from sys_OrganizeServiceCategoryMap where UsedBrand = '{0}')", industryCode.Replace("'", "''"));

                where += " and " + inner;
            }

            // The query is wrapped in an outer select so the computed distance alias can be
            // filtered to under 30000 m (30 km) and sorted nearest first.
            var db = "select * from (" + sql + where + " ) B  where distance<30000 order by distance asc ";
            if (string.IsNullOrEmpty(latitude))
            {
                db = sql + where;
            }
            var context2 = Core.Db.Context();
            // Rows are dynamic, so fields can be overwritten and distanceStr can be added per
            // item.
            var ds = context2.Sql(db).QueryMany<dynamic>();
            foreach (var item in ds)
            {
                string _name = item.OrganizeName;
                if (!string.IsNullOrWhiteSpace(_name))
                {
                    // Removes every digit, so "Point 12 East" becomes "Point  East".
                    item.OrganizeName = System.Text.RegularExpressions.Regex.Replace(_name, @"\d", "");
                }
                string _addr = item.PointAddress;
                if (!string.IsNullOrWhiteSpace(_addr))
                {
                    item.PointAddress = System.Text.RegularExpressions.Regex.Replace(_addr, @"\d", "");
                }
                string _pman = item.PointManageMan;
                if (!string.IsNullOrWhiteSpace(_pman))
                {
                    item.PointManageMan = System.Text.RegularExpressions.Regex.Replace(_pman, @"\d", "");
                }

                string _org = item.OrganizeCode;
                if (!string.IsNullOrEmpty(_org))
                {
                    // Runs a separate count query on sms_WorkOrder for each row.
                    int serviceTime = context2.Sql(string.Format("select count(*) from  sms_WorkOrder where ServicePoint='{0}'", _org.Replace("'", "''"))).QuerySingle<int>();
                    item.serviceTimes = serviceTime;
                    Random r2 = new Random();
                    double intdouble = r2.NextDouble();
                    // The star value comes from rounding NextDouble to two places, which can reach
                    // 1.00. The result therefore lies between 4.00 and 5.00.
                    item.OrganizeStar = 4 + Convert.ToDouble(intdouble.ToString("0.00"));
                    // Next(6) yields 0–5, so the value is 95–100.
                    item.OrganizePJ = 95 + r2.Next(6);
                }

                // A zero distance, as in the no-coordinate query, gives an empty string. A
                // distance of 1113.24 becomes "1.11km", and exactly 1000 stays "1000m".
                if (item.distance > 0)
                {
                    if (item.distance > 1000)
                    {
                        item.distanceStr = Math.Round(item.distance / 1000, 2) + "km";
                    }
                    else
                    {
                        item.distanceStr = Math.Round(item.distance, 2) + "m";
                    }
                }
                else
                {
                    item.distanceStr = "";
                }
            }
            Bralera.Utils.APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(ds), "操作成功", context);
        }
        #endregion
    }
}
