/*
 * Records field workers' location points and serves them back through HTTP handlers that read JSON
 * or request parameters, query or write the sms_workerLocation table through its service, and
 * answer with APIUtility.AjaxSuccess or AjaxFail. UpdateLocation is the write path. It stops early
 * once the worker has two Type 1 points today. For Type 2 points it compares the new fix with the
 * worker's latest point of the day, then either refreshes that row's residence fields or inserts a
 * new row. It then copies the coordinates onto the worker or user record. GetResidenceLocation and
 * GetQDDKJL read those rows back, the other handlers return organize and pick-list data, and
 * SqlEscape doubles quotes in values spliced into SQL text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : API.BaseHandler
    {
        /// <summary>
        /// Handles one posted location fix for the signed-in worker. Each exit writes its own reply
        /// through APIUtility, so the method returns nothing. Any exception in parsing, number
        /// conversion or a database call is logged to app_error_log and answered as a failure.
        /// </summary>
        public void UpdateLocation(SecureWorker user, HttpContext context)
        {
            var etime = 0;
            try
            {
                var json = getJson(context);
                // Dates are kept as raw strings and floats are read as decimal. Coordinates
                // therefore turn back into text through decimal rather than double formatting, and
                // that text is what gets stored and compared with earlier points below.
                var data = (JObject)JsonConvert.DeserializeObject(json, new JsonSerializerSettings()
                {
                    DateParseHandling = DateParseHandling.None,
                    FloatParseHandling = FloatParseHandling.Decimal
                });
                // The JObject indexer yields null for an absent key, so each missing field becomes
                // an empty string. Keys are case-sensitive: Lng, Lat and the address fields are
                // capitalised, while speed, accuracy and worktype are lower case.
                var lng = data["Lng"] == null ? "" : data["Lng"].ToString();
                var lat = data["Lat"] == null ? "" : data["Lat"].ToString();
                var speed=data["speed"] == null ? "" : data["speed"].ToString();
                // Unlike speed, accuracy is later passed straight to Convert.ToDecimal, which
                // rejects an empty or non-numeric string. A request with no numeric accuracy
                // therefore ends in the catch block instead of storing a point.
                var accuracy = data["accuracy"] == null ? "" : data["accuracy"].ToString();
                var worktype = data["worktype"] == null ? "" : data["worktype"].ToString();
                var province = data["Province"] == null ? "" : data["Province"].ToString();
                var city = data["City"] == null ? "" : data["City"].ToString();
                var town = data["Town"] == null ? "" : data["Town"].ToString();
                var provinceName = data["ProvinceName"] == null ? "" : data["ProvinceName"].ToString();
                var cityName = data["CityName"] == null ? "" : data["CityName"].ToString();
                var townName = data["TownName"] == null ? "" : data["TownName"].ToString();
                var street = data["Street"] == null ? "" : data["Street"].ToString();
                var detailAddress = data["DetailAddress"] == null ? "" : data["DetailAddress"].ToString();
                var type = data["Type"] == null ? "" : data["Type"].ToString();
                // Only the two coordinates are required, and this check runs before any database
                // access.
                if (string.IsNullOrEmpty(lng) || string.IsNullOrEmpty(lat))
                {
                    APIUtility.AjaxFail("0", "经纬度数据异常", HttpStatusCode.NotImplemented, context);
                    return;
                }
                var location = new sms_workerLocation();
                // Counts the worker's Type 1 rows created on the current calendar day, judged by
                // DateDiff in days against the database clock. The SQL fragment is passed with an
                // empty column name.
                var list = new sms_workerLocationService().GetDynamicList(ParamQuery.Instance()
                            .AndWhere("Type", 1)
                            .AndWhere("WorkerCode",user.WorkerCode)
                            .AndWhere("", "DateDiff(dd,CreateDate,getdate())=0", Cp.SQL)
                            );
                // Once two or more such rows exist, the reply is a success carrying the count,
                // whatever Type the new fix has. For example, a third Type 1 fix in a day returns
                // 2, inserts nothing and leaves the worker's stored coordinates unchanged.
                if (list.Count >= 2)
                {
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list.Count), "操作成功", context);
                    return;
                }
                // Only Type 2 points are filtered against the previous point. Every other Type,
                // including an empty one, goes to the plain insert further down.
                if (type == "2")
                {
                    sms_workerLocation model = new sms_workerLocation();
                    // Fetches the worker's most recent row of today, of any Type, by CreateDate
                    // descending. It is the reference point for distance, residence time and move
                    // time.
                    var list2 = new sms_workerLocationService().GetModel(ParamQuery.Instance()
                            .Select(" top 1 * ")
                            .AndWhere("WorkerCode", user.WorkerCode)
                            .AndWhere("", " DateDiff(dd,CreateDate,getdate())=0 ", Cp.SQL)
                            .OrderBy(" CreateDate  desc")
                            );
                    // The distance comes from ApiUtils.GetDistance, with the earlier point first
                    // and both pairs converted from their stored text. It is 0 when there is no
                    // earlier row.
                    var distance = (list2 != null && list2.ID > 0) ? ApiUtils.GetDistance(Convert.ToDouble(list2.Lat), Convert.ToDouble(list2.Lng), Convert.ToDouble(lat), Convert.ToDouble(lng)) : 0;
                    var resTime = (list2.CreateDate ?? DateTime.Now);
                    var moveTimeStart = (list2.UpdateDate ?? DateTime.Now);
                    // resTimeMinute measures from the earlier row's CreateDate, while move time
                    // measures from its UpdateDate. The update branches below refresh UpdateDate
                    // each time the worker stays put.
                    var resTimeMinute = (list2 != null && list2.ID > 0) ? ApiUtils.CalTimeMinutes(resTime, DateTime.Now) : 0;
                    var moveTimeStartStr = (list2 != null && list2.ID > 0) ? ApiUtils.CalTime(moveTimeStart, DateTime.Now) : "";
                    var moveTimeMinute = ApiUtils.CalTimeSeconds(moveTimeStart, DateTime.Now);
                    // Raising the CalTimeSeconds value to at least 1 keeps the division below from
                    // dividing by zero. A fix taken at the same instant as the last update gives
                    // an avgSpeed equal to the whole distance.
                    moveTimeMinute = moveTimeMinute < 1 ? 1 : moveTimeMinute;
                    // For example, a distance of 600 over a value of 4 gives an avgSpeed of 150.
                    // That passes the 135 test below, provided no earlier branch has already taken
                    // the fix.
                    var avgSpeed = distance / moveTimeMinute;
                    // The branches are tried in order, so each test only sees fixes the earlier
                    // ones let through. Identical coordinate text counts as staying put: the
                    // previous row is kept and its residence fields are refreshed instead of
                    // adding a row.
                    if (list2.Lng == lng&&list2.Lat==lat)
                    {
                        // A stay of 15 or more, by CalTimeMinutes, marks the row as a residence:
                        // 20 gives 1 and 10 gives 0. The assignments to list2 only change the
                        // loaded object; the database row changes through the Update keyed by ID.
                        var xished = 0;
                        if (resTimeMinute != 0 && resTimeMinute >= 15)
                            xished = 1;
                        list2.IsResidence = xished;
                        list2.ResidenceTime = resTimeMinute;
                        list2.UpdateDate = DateTime.Now;
                        new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence",xished).Column("ResidenceTime", resTimeMinute).Column("UpdateDate", DateTime.Now).AndWhere("ID", list2.ID));
                    }
                    else if ((list2 != null && list2.ID > 0) && distance < 60)
                    {
                        var xished = 0;
                        if (resTimeMinute != 0 && resTimeMinute >= 15)
                            xished = 1;
                        list2.IsResidence = xished;
                        list2.ResidenceTime = resTimeMinute;
                        list2.UpdateDate = DateTime.Now;
                        new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence",xished).Column("ResidenceTime", resTimeMinute).Column("UpdateDate", DateTime.Now).AndWhere("ID", list2.ID));
                    }
                    else if ((list2 != null && list2.ID > 0) && distance > 10000)
                    {
                        var xished = 0;
                        // If the earlier row is under 5 old by CalTimeMinutes, the reply is 0 and
                        // the fix is neither stored nor copied to the worker record. A value of
                        // exactly 0 skips this test, so the point is inserted.
                        if (resTimeMinute != 0 && resTimeMinute < 5)
                        {
                            xished = 0;
                            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(xished), "操作成功", context);
                            return;
                        }
                        // An accepted point carries the movement measured from the previous row:
                        // residence time, distance, the clamped move time and the CalTime text.
                        var loactionModel = new sms_workerLocation()
                        {
                            WorkerType = worktype,
                            WorkerTypeName = user.WorkerName,
                            ResidenceTime = resTimeMinute,
                            MoveDistance = distance,
                            MoveTime = moveTimeMinute,
                            StrMoveTime = moveTimeStartStr,
                            Speed = !string.IsNullOrEmpty(speed)?Convert.ToDecimal(speed):0,
                            Accuracy = Convert.ToDecimal(accuracy),
                            Lng = lng,
                            Lat = lat,
                            Province = province,
                            City = city,
                            Town = town,
                            ProvinceName = provinceName,
                            CityName = cityName,
                            TownName = townName,
                            Street = street,
                            DetailAddress = detailAddress,
                            WorkerCode = user.WorkerCode,
                            CreatePerson = user.WorkerName,
                            CreateDate = DateTime.Now,
                            Type = type,
                            RecordDate = DateTime.Now
                        };
                        new sms_workerLocationService().InsertLoactionData(loactionModel);
                    }
                    else if ((list2 != null && list2.ID > 0) && avgSpeed > 135)
                    {
                        var xished = 0;
                        if (moveTimeMinute != 0 && moveTimeMinute < 300)
                        {
                            xished = 0;
                            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(xished), "操作成功", context);
                            return;
                        }
                        var loactionModel = new sms_workerLocation()
                        {
                            WorkerType = worktype,
                            WorkerTypeName = user.WorkerName,
                            ResidenceTime = resTimeMinute,
                            MoveDistance = distance,
                            MoveTime = moveTimeMinute,
                            StrMoveTime = moveTimeStartStr,
                            Speed = !string.IsNullOrEmpty(speed) ? Convert.ToDecimal(speed) : 0,
                            Accuracy = Convert.ToDecimal(accuracy),
                            Lng = lng,
                            Lat = lat,
                            Province = province,
                            City = city,
                            Town = town,
                            ProvinceName = provinceName,
                            CityName = cityName,
                            TownName = townName,
                            Street = street,
                            DetailAddress = detailAddress,
                            WorkerCode = user.WorkerCode,
                            CreatePerson = user.WorkerName,
                            CreateDate = DateTime.Now,
                            Type = type,
                            RecordDate = DateTime.Now
                        };
                        new sms_workerLocationService().InsertLoactionData(loactionModel);
                    }
                    else
                    {
                        // The remaining fixes fall between the thresholds above. The new point's
                        // address is looked up from its coordinates, and that looked-up address,
                        // not the DetailAddress the client sent, is compared with the earlier row.
                        var address = ApiUtils.GetAddressByLngLat(lng,lat);

                        // The fix still counts as the same place when the addresses match, or when
                        // avgSpeed exceeds ten times the reported speed. An empty or "0" speed
                        // skips the speed test, since a limit of zero would be passed by any
                        // movement. For example, speed "3" sets the limit at 30, so an avgSpeed of
                        // 45 refreshes the earlier row instead of inserting a new one.
                        if (list2.DetailAddress == address || (!string.IsNullOrEmpty(speed) && speed!="0"&& avgSpeed> Convert.ToDouble(speed) * 10))
                        {

                            var xished = 0;
                            if (resTimeMinute != 0 && resTimeMinute >= 15)
                                xished = 1;
                            list2.IsResidence = xished;
                            list2.ResidenceTime = resTimeMinute;
                            // UpdateDate is not set on the loaded object here, as it is in the two
                            // branches above, but the Update still writes it to the row.
                            new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence", xished).Column("ResidenceTime", resTimeMinute).Column("UpdateDate", DateTime.Now).AndWhere("ID", list2.ID));
                        }
                        else
                        {
                            // A fix that passes every filter becomes a new row, carrying the
                            // movement figures measured from the earlier point.
                            var loactionModel = new sms_workerLocation()
                            {
                                WorkerType = worktype,
                                WorkerTypeName = user.WorkerName,
                                ResidenceTime = resTimeMinute,
                                MoveDistance = distance,
                                MoveTime = moveTimeMinute,
                                StrMoveTime = moveTimeStartStr,
                                Speed = !string.IsNullOrEmpty(speed) ? Convert.ToDecimal(speed) : 0,
                                Accuracy = Convert.ToDecimal(accuracy),
                                Lng = lng,
                                Lat = lat,
                                Province = province,
                                City = city,
                                Town = town,
                                ProvinceName = provinceName,
                                CityName = cityName,
                                TownName = townName,
                                Street = street,
                                DetailAddress = detailAddress,
                                WorkerCode = user.WorkerCode,
                                CreatePerson = user.WorkerName,
                                CreateDate = DateTime.Now,
                                Type = type,
                                RecordDate = DateTime.Now
                            };
                            new sms_workerLocationService().InsertLoactionData(loactionModel);
                        }
                    }
                }
                else
                {
                    // Points of any Type other than 2 are inserted as sent, with no residence or
                    // movement fields.
                    var loactionModel = new sms_workerLocation()
                    {
                        WorkerType = worktype,
                        WorkerTypeName = user.WorkerName,
                        Speed = !string.IsNullOrEmpty(speed) ? Convert.ToDecimal(speed) : 0,
                        Accuracy = Convert.ToDecimal(accuracy),
                        Lng = lng,
                        Lat = lat,
                        Province = province,
                        City = city,
                        Town = town,
                        ProvinceName = provinceName,
                        CityName = cityName,
                        TownName = townName,
                        Street = street,
                        DetailAddress = detailAddress,
                        WorkerCode = user.WorkerCode,
                        CreatePerson = user.WorkerName,
                        CreateDate = DateTime.Now,
                        Type = type,
                        RecordDate = DateTime.Now
                    };
                    new sms_workerLocationService().InsertLoactionData(loactionModel);
                }
                // Every path that stored or refreshed a point reaches here and copies the
                // coordinates to the caller's master record. The early replies above skip this
                // step.
                var rs = 0;
                // A worktype of "1" targets the sys_user row keyed by UserCode; any other value
                // targets the sms_worker row keyed by WorkerCode. Both are matched against the
                // same WorkerCode.
                if (worktype == "1")
                {
                    rs = new sys_userService().Update(ParamUpdate.Instance().Column("Lng", lng).Column("Lat", lat).AndWhere("UserCode", user.WorkerCode));

                }
                else
                {
                    rs = new sms_workerService().Update(ParamUpdate.Instance().Column("Lng", lng).Column("Lat", lat).AndWhere("WorkerCode", user.WorkerCode));
                }
                // The reply data is the value the Update returned, serialized as JSON.
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(rs), "操作成功", context);
            }
            catch (Exception ex)
            {
                // The log row stores the caller's WorkerCode in the errorlevel column along with
                // the full exception text. The failure reply repeats that text.
                int num = new app_error_logService().Insert(ParamInsert.Instance()
                    .Column("targetpage", "轨迹添加")
                    .Column("errortime", DateTime.Now)
                    .Column("errorlevel", user.WorkerCode)
                    .Column("errormessage", ex.ToString())
                    
                    );
                APIUtility.AjaxFail("", ex.ToString() ,HttpStatusCode.NotImplemented, context);
                
            }
            
        }


        /// <summary>
        /// Returns one worker's track and totals for another user. workerCode, start and end come
        /// from the request parameters, and MaySeeLocation must allow access before any location
        /// query runs.
        /// </summary>
        public void GetResidenceLocation(HttpContext context, SecureWorker user)
        {
            try
            {
                var workerCode = context.Request["workerCode"];
                var start = context.Request["start"];
                var end = context.Request["end"];
                if (!MaySeeLocation(user, workerCode))
                {
                    APIUtility.AjaxFail("0", "该号码无权限访问，请联系平台核实", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // The worker must have a Type 1 row on the start day. Without one, the request
                // fails with a message naming start, and none of the summary queries run.
                var model = new sms_workerLocationService().GetModel(ParamQuery.Instance()
                    .AndWhere("Type", 1)
                    .AndWhere("WorkerCode", workerCode)
                    .AndWhere("", "DateDiff(dd,CreateDate,'" + SqlEscape(start) + "')=0", Cp.SQL)
                    );
                var workername = "";
                // The display name comes from sms_worker first. sys_user's UserName is used only
                // when no worker row with a WorkerCode exists, and the name stays empty if neither
                // table matches.
                var workerModel = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", workerCode));
                if (workerModel == null || string.IsNullOrEmpty(workerModel.WorkerCode))
                {
                    var workerModel2 = new sys_userService().GetModel(ParamQuery.Instance().AndWhere("UserCode", workerCode));
                    if ((workerModel2 != null && !string.IsNullOrEmpty(workerModel2.UserCode)))
                    {
                        workername= workerModel2.UserName;
                    }
                }
                else
                {
                    workername = workerModel.WorkerName;
                }
                if (model != null && model.ID > 0)
                {

                    // query0 and query1 share one filter: rows of Type 1 or 3, plus any row marked
                    // as a residence. query2 and query3 sum distance and move time over all of the
                    // worker's rows, whatever their Type.
                    var query0 = ParamQuery.Instance()
                        .Select("Lat,Lng,createdate,IsResidence,ResidenceTime,MoveDistance,MoveTime,StrMoveTime,Type,DetailAddress")
                        .AndWhere("workercode", workerCode)
                        .AndWhere("Type", "(Type='1'  or Type='3' or IsResidence='1')", Cp.SQL)
                        ;
                    var query1 = ParamQuery.Instance()
                        .Select("sum(ResidenceTime)")
                        .AndWhere("workercode", workerCode)
                        .AndWhere("Type", "(Type='1'  or Type='3' or IsResidence='1')", Cp.SQL)
                        ;
                    var query2 = ParamQuery.Instance()
                        .Select("sum(MoveDistance)")
                        .AndWhere("workercode", workerCode)
                        ;
                    var query3 = ParamQuery.Instance()
                        .Select("sum(MoveTime)")
                        .AndWhere("workercode", workerCode)
                        ;
                    // The date range is added to all four queries only when both start and end are
                    // given; otherwise the list and sums cover every row the worker has. Appending
                    // 23:59:59 to end makes a plain day value include that whole day.
                    if (!string.IsNullOrEmpty(start) && !string.IsNullOrEmpty(end))
                    {
                        query0.AndWhere("", "CreateDate>='" + SqlEscape(start) + "' and  CreateDate<='" + SqlEscape(end) + " 23:59:59'", Cp.SQL);
                        query1.AndWhere("", "CreateDate>='" + SqlEscape(start) + "' and  CreateDate<='" + SqlEscape(end) + " 23:59:59'", Cp.SQL);
                        query2.AndWhere("", "CreateDate>='" + SqlEscape(start) + "' and  CreateDate<='" + SqlEscape(end) + " 23:59:59'", Cp.SQL);
                        query3.AndWhere("", "CreateDate>='" + SqlEscape(start) + "' and  CreateDate<='" + SqlEscape(end) + " 23:59:59'", Cp.SQL);
                    }
                    // Rows are listed by CreateDate ascending, in the order they were recorded.
                    var list = new sms_workerLocationService().GetDynamicList(query0.OrderBy(" CreateDate asc "));
                    double Time = new sms_workerLocationService().GetField<double>(query1);
                    double Time2 = new sms_workerLocationService().GetField<double>(query3);
                    double Dis = new sms_workerLocationService().GetField<double>(query2);
                    // Time is the summed ResidenceTime of the listed rows, Time2 is the summed
                    // MoveTime and Dis is the summed MoveDistance. workdate echoes start
                    // unchanged.
                    object ok = new
                    {
                        workername=workername,
                        workdate=start,
                        Time = Time,
                        Dis = Dis,
                        Time2 = Time2,
                        List = list
                    };
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(ok), "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "用户" + start + "未打卡", HttpStatusCode.NotImplemented, context);
                    return;
                }
            }
            catch(Exception)
            {
            }

        }
        /// <summary>
        /// Lists today's Type 1 and Type 3 rows for the signed-in caller, with every column, oldest
        /// first, under the key Info. The worker code comes from the session, not from a request
        /// parameter.
        /// </summary>
        public void GetQDDKJL(HttpContext context, SecureWorker user)
        {
            var etime = 0;
            try
            {
                var workerCode= user.WorkerCode;
                var query0 = ParamQuery.Instance()
                    .Select("*")
                    .AndWhere("", "DateDiff(dd,CreateDate,getdate())=0", Cp.SQL)
                    .AndWhere("workercode", workerCode)
                    .AndWhere("Type", "(Type= '1' or Type= '3')", Cp.SQL)
                    ;
                var list = new sms_workerLocationService().GetDynamicList(query0.OrderBy(" CreateDate asc "));
                

                var ok = new
                {
                    Info = list
                  
                };
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(ok), "操作成功", context);

            }
            catch (Exception ex)
            {
                APIUtility.AjaxFail("", ex.ToString(), HttpStatusCode.NotImplemented, context);
            }

        }

        /// <summary>
        /// Only an enabled sys_user whose UserCode matches the caller's WorkerCode gets a list. A
        /// caller with no such row gets a failure reply.
        /// </summary>
        public void GetOrganizeMapLook(HttpContext context, SecureWorker user)
        {

            var ok = new sys_userService().GetModel(ParamQuery.Instance()
               .Select("UserCode")
               .AndWhere("UserCode", user.WorkerCode)
               .AndWhere("IsEnable", 1));
            var selectorganizecode = context.Request["selectorganizecode"];
            if (ok != null && !string.IsNullOrEmpty(ok.UserCode))
            {

                var gg = new sys_organizeService();
                // Map-view organizes come from sys_userOrganizeMapLook, joined to sys_organize for
                // the names. Codes of length 4 are tried first, then 6, then 8, and the first
                // level with any rows is returned. For example, a user mapped only to codes of
                // lengths 6 and 8 gets the length-6 organizes alone. Because of the left join, a
                // mapping with no sys_organize row yields a null code and name.
                var grouplist = gg.GetDynamicList(ParamQuery.Instance().Select(" distinct c.organizecode,c.organizename ")
                    .From(" sys_userOrganizeMapLook b left join sys_organize c on b.OrganizeCode=c.OrganizeCode  ")
                    .AndWhere("", " b.usercode='" + SqlEscape(user.WorkerCode) + "' and len(b.organizecode)=4 ",Cp.SQL)
                    .OrderBy("  c.OrganizeCode desc "));
                if (grouplist.Count == 0)
                {
                    grouplist = gg.GetDynamicList(ParamQuery.Instance().Select(" distinct c.organizecode,c.organizename ")
                        .From(" sys_userOrganizeMapLook b left join sys_organize c on b.OrganizeCode=c.OrganizeCode  ")
                        .AndWhere("", " b.usercode='" + SqlEscape(user.WorkerCode) + "' and len(b.organizecode)=6 ",Cp.SQL)
                        .OrderBy("  c.OrganizeCode desc "));
                    if (grouplist.Count == 0)
                    {
                        grouplist = gg.GetDynamicList(ParamQuery.Instance().Select(" distinct c.organizecode,c.organizename ")
                            .From(" sys_userOrganizeMapLook b left join sys_organize c on b.OrganizeCode=c.OrganizeCode  ")
                            .AndWhere("", " b.usercode='" + SqlEscape(user.WorkerCode) + "' and len(b.organizecode)=8 ",Cp.SQL)
                            .OrderBy("  c.OrganizeCode desc "));
                    }
                }

                // An empty list is still sent as a success when no level has mappings.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(grouplist), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "用户信息有误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
        }
        
        /// <summary>
        /// Gathers the option lists for the client's pick lists into one reply. Apart from the
        /// caller's code, it uses no request input.
        /// </summary>
        public void GetIndustryCategories(SecureWorker user, HttpContext context)
        {
            // The user code only selects the caller's followed material types from
            // sys_userUniversalMap. The material type list keeps only rows whose ParentCode is
            // neither null nor empty.
            var usercode = user.WorkerCode;
            // One sys_codeService instance serves every code-table list below, each fetched by its
            // type name.
            var sys_codeService = new sys_codeService();
            
            //行业类目
            var IndustryCategories = new sms_materialTypeService().GetDynamicList(ParamQuery.Instance()
                .Select("MaterialType as value,MaterialTypeName as text")
                .From("sms_materialType")
                .AndWhere("ParentCode", "(isnull(ParentCode,'')!='')", Cp.SQL)
                );
            //变更我的关注行业类目
            var MaterialTypeList = new sys_userUniversalMapService().GetDynamicList(ParamQuery.Instance()
                .Select("Code as value,Name as text")
                .From("sys_userUniversalMap")
                .AndWhere("Type", "MaterialType")
                .AndWhere("UserCode", usercode));
            //客户兴趣度
            var InterestDegreeList = sys_codeService.GetValueTextListByType("InterestDegree");
            //客户拜访/客户回访/客户邀约/任务查看
            var TaskInfoList = new List<object>();
            // The two fixed lists are built in code rather than read from a table, and they pair
            // display text with the string values 0, 1, 2 and 99.
            TaskInfoList.Add(new { text = "本日", value = "0" });
            TaskInfoList.Add(new { text = "本周", value = "1" });
            TaskInfoList.Add(new { text = "本月", value = "2" });
            TaskInfoList.Add(new { text = "自定义", value = "99" });
            //销售额/回款/退货/应收/销售业绩
            var SearchTimeList = new List<object>();
            SearchTimeList.Add(new { text = "本月", value = "0" });
            SearchTimeList.Add(new { text = "本季", value = "1" });
            SearchTimeList.Add(new { text = "本年", value = "2" });
            SearchTimeList.Add(new { text = "自定义", value = "99" });

            //客户规模
            var CustomerTypeList = sys_codeService.GetValueTextListByTypeNoNull("CustomerAttribute");
            //客户来源
            var CustomerSource = sys_codeService.GetValueTextListByType("CustomerSource");

            var ConsumerTag = sys_codeService.GetValueTextListByType("ConsumerTag");

            var PayStatus = sys_codeService.GetValueTextListByType("PayStatus");
            var WarrantyTelResult = sys_codeService.GetValueTextListByType("WarrantyTelResult");

            // PayType goes through GetValueTextListByTypegendan with true, and CustomerAttribute
            // through the NoNull variant, while the other code lists use GetValueTextListByType.
            var PayTypeList= sys_codeService.GetValueTextListByTypegendan("PayType", true);

            //发货订单，审核状态select数据
            var AuditList = new List<object>();
            // The first audit option carries an empty value.
            AuditList.Add(new { text = "全部", value = "" });
            AuditList.Add(new { text = "审核通过", value = "passed" });
            AuditList.Add(new { text = "审核未通过", value = "reject" });
            // Each list becomes a member of an ExpandoObject, so the reply is one object whose
            // keys are these member names.
            dynamic data = new ExpandoObject();
           
            data.MaterialTypeList = MaterialTypeList;
            data.WarrantyTelResultList = WarrantyTelResult;
            //行业类目
            data.IndustryTypeList = IndustryCategories;
            //客户兴趣度
            data.InterestDegreeList = InterestDegreeList;
            data.TaskInfoList = TaskInfoList;
            data.SearchTimeList = SearchTimeList;
            //客户规模
            data.CustomerTypeList = CustomerTypeList;
            data.PayTypeList= PayTypeList;
            //消费标签
            data.ConsumerTag = ConsumerTag;
            data.PayStatus = PayStatus;
            data.AuditList = AuditList;
            data.CustomerSource = CustomerSource;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal built by
        /// concatenation; for example, it's becomes it''s. A null value is returned as null, and no
        /// other character is changed.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
