/*
 * Returns active workers, as JSON, with their coordinates and region names, sorted by distance
 * from a caller-supplied point. Request fields set the optional province, city and town filters,
 * the point and a distance cap. These are built into a ParamQuery that the worker service runs.
 * Each row is then reduced to a small object before serialization. Any exception thrown along the
 * way is reported through the catch block rather than the normal success response.
 */
using System;
using System.Web;
using System.Net;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {

        protected void GetNearByWorkersLocation(SecureWorker user, HttpContext context)
        {
            try
            {
                string srtLng = context.Request["Lng"];
                string strLat = context.Request["Lat"];
                string strProvinceCode = context.Request["ProvinceCode"];
                string strCityCode = context.Request["CityCode"];
                string strTownCode = context.Request["TownCode"];
                // Maps a missing LimitDistance to an empty string, so the later IsNullOrEmpty
                // check treats absent and blank alike.
                string strLimitDistance = context.Request["LimitDistance"] == null ? "" : context.Request["LimitDistance"];

                sms_workerService smsService = new sms_workerService();
                sys_addressCodeService sysRegionservice = new sys_addressCodeService();
                ParamQuery query = ParamQuery.Instance();
                string strDistance = "";
                // Without both coordinates, distance is the constant 0. This keeps the alias that
                // the ORDER BY below needs.
                if (string.IsNullOrEmpty(srtLng) || string.IsNullOrEmpty(strLat))
                {
                    strDistance = string.Format(@"0 AS distance,", new object[] { });
                }
                else
                {
                    // Formatting a string with N5 leaves it unchanged, so decimal.Parse sees the
                    // raw request text. Non-numeric input throws and ends in the catch block.
                    string strNorth = string.Format("{0:N5}", strLat);
                    decimal north = decimal.Parse(strNorth);
                    string strEast = string.Format("{0:N5}", srtLng);
                    decimal east = decimal.Parse(strEast);
                    // The SQL is the haversine great-circle formula with radius factor 6378.138,
                    // scaled by 1000 and rounded to a whole number.
                    strDistance = string.Format(@"ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-A.Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(A.Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - A.Lng * PI() / 180) / 2), 2)))*1000,0) AS distance,"
                            , new object[] { north, east });
                }
                // The distance expression is prepended because it ends with its own comma before
                // the fixed column list.
                query.Select(strDistance + "A.WorkerCode,A.Lng,A.Lat,A.WorkerName,B.name as ProvinceName,C.name as CityName,D.name as TownName,E.name as ZoneName,A.Address");
                query.From("sms_worker A left join sys_addressCode B on B.id=A.Province left join sys_addressCode C on C.id=A.City left join sys_addressCode D on D.id=A.Town left join sys_addressCode E on E.id=A.Zone ");

                if (!string.IsNullOrEmpty(strProvinceCode))
                {
                    query.AndWhere("A.Province", strProvinceCode);
                }
                if (!string.IsNullOrEmpty(strCityCode))
                {
                    query.AndWhere("A.City", strCityCode);
                }
                if (!string.IsNullOrEmpty(strTownCode))
                {
                    query.AndWhere("A.Town", strTownCode);
                }

                // The formula is repeated here rather than using the distance alias, because a
                // WHERE clause cannot refer to a SELECT alias.
                if (!string.IsNullOrEmpty(strLimitDistance) && !string.IsNullOrEmpty(srtLng))
                {
                    string strNorth = string.Format("{0:N5}", strLat);
                    decimal north = decimal.Parse(strNorth);
                    string strEast = string.Format("{0:N5}", srtLng);
                    decimal east = decimal.Parse(strEast);
                    string strFieldStatement = string.Format(@"(ROUND(6378.138*2*ASIN(SQRT(POWer(SIN(({0}*PI()/180-A.Lat*PI()/180)/2),2)+ COS({0} * PI() / 180) * COS(A.Lat * PI() / 180) * POWer(SIN(({1} * PI() / 180 - A.Lng * PI() / 180) / 2), 2)))*1000,0))"
                            , new object[] { north, east });

                    query.AndWhere(strFieldStatement, strLimitDistance, Cp.LessEqual);
                }
                query.AndWhere("A.UseStatus", 1);
                // Rows with empty or non-numeric Lng/Lat are excluded, so the distance arithmetic
                // only meets convertible values.
                query.AndWhere("", " (A.Lng is not null and A.Lng!='' and A.Lat is not null and A.Lat!='') ", Cp.SQL);
                query.AndWhere("", " ISNUMERIC(A.Lng) = 1 AND ISNUMERIC(A.Lat) = 1", Cp.SQL);
                query.OrderBy(" distance asc ");
                var _smsWorkers = smsService.GetDynamicList(query);
                // An empty result writes a status 501 JSON message and returns before any
                // serialization.
                if (_smsWorkers.Count == 0)
                {
                    context.Response.Write("{\"data\":0,\"info\":\"周边不存在记录\",\"status\":501}");
                    return;
                }
                List<object> _cData = new List<object>();
                foreach (dynamic _smsWorker in _smsWorkers)
                {
                    // Region names are joined with no separator and null parts skipped. For
                    // example, province "A", city "B" and a null town give "AB".
                    string strRegionName = "";
                    strRegionName += _smsWorker.ProvinceName == null ? "" : _smsWorker.ProvinceName;
                    strRegionName += _smsWorker.CityName == null ? "" : _smsWorker.CityName;
                    strRegionName += _smsWorker.TownName == null ? "" : _smsWorker.TownName;
                    // The Address property carries the joined region names, not the A.Address
                    // column.
                    _cData.Add(new { WorkerCode = _smsWorker.WorkerCode, distance = _smsWorker.distance, Lng = _smsWorker.Lng, Lat = _smsWorker.Lat, Address = strRegionName, WorkerName = _smsWorker.WorkerName });
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(_cData), "操作成功", context);

            }
            catch (Exception e)
            {
                // Every exception, including parse failures, is answered with its text and
                // HttpStatusCode.NotImplemented.
                APIUtility.OLAjaxReturnInfo("", e.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
    }
}
