/*
 * Serves a set of HTTP API keys: app update lookup, site settings, telephony call-record
 * callbacks, in-app message actions and worker location tracking. The four overridden Handle
 * methods switch on the API key and call one handler method each. The plain GET and POST entry
 * points get no worker. The secure ones get a SecureWorker whose WorkerCode scopes every message
 * and location query. Call callbacks parse a JSON request body into ParamInsert columns for
 * sms_CallInfoListService. Most handlers catch exceptions and write them to app_error_logService
 * instead of rethrowing. UpdateLocation compares each new position with the worker's latest record
 * for the day, then either updates that record, inserts a new one or drops the report.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Timers;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Handles both unauthenticated and worker-authenticated API calls by overriding BaseHandler's
    /// four verb and security entry points.
    /// </summary>
    public class AppHandler : BaseHandler
    {
        /// <summary>
        /// The string switch is case-sensitive, so "Update" does not match "update". Any key not
        /// listed gets a 501 Not Implemented failure through AjaxFail.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "update":
                    AppUpdate(context);
                    break;
                case "companytel":
                    CompanyTel(context);
                    break;
                case "test":
                    // The maintenance call runs only when Request.IsLocal is true, meaning the
                    // request came from the same machine. Any other caller gets a 403 Forbidden.
                    if (context.Request.IsLocal) UpdateManufacturerSettlementStandard(context);
                    else APIUtility.AjaxFail("0", "Forbidden", HttpStatusCode.Forbidden, context);
                    break;
                case "calllist":
                    CallList(context);
                    break;
                case "vcall":
                    VirtualCallList(context);
                    break;
                case "payNotify":
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }


        /// <summary>
        /// POST accepts only the two call-record callbacks, the same methods GET routes to. Both
        /// methods read the raw request body, so either verb works as long as a JSON body is sent.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "calllist":
                    CallList(context);
                    break;
                case "vcall":
                    VirtualCallList(context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// The worker is already resolved by the time this runs. Message listing passes
        /// user.WorkerCode down so a worker only sees their own messages.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "GetMsgList":
                    GetMsgList(context, user);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// Every secure POST action is scoped by user.WorkerCode, so Delete and View cannot affect
        /// another worker's messages through this route.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                case "Delete":
                    Delete(context, user);
                    break;
                case "View":
                    View(context, user);
                    break;
                case "UpdateLocation":
                    UpdateLocation(context, user);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        public void theout(object source, ElapsedEventArgs e)
        {

        }
        public void PayNotify(HttpContext context)
        {
            try
            {

            }
            catch (Exception ex)
            {
                var columns1 = ParamInsert.Instance();
                columns1.Column("targetpage", "order");
                columns1.Column("errortime", DateTime.Now);
                columns1.Column("errorlevel", "1");
                columns1.Column("errormessage", ex.ToString());
                int checkResult1 = new app_error_logService().Insert(columns1);
            }
        }
        /// <summary>
        /// Stores one call-detail record pushed as JSON in the request body and tags it with
        /// CallInfoSource "customer". The reply is a small JSON text: code 0 when the insert
        /// affected a row, and code 1 when it did not or the body was empty. On any exception the
        /// error is logged under targetpage "order" and no reply body is written.
        /// </summary>
        public void CallList(HttpContext context)
        {
            try
            {
                HttpRequest request = context.Request;
                //获取流
                System.IO.Stream stream = request.InputStream;
                string requestStr = string.Empty;

                // Stream.Length is the size of the posted body. A request with no body skips
                // parsing and gets the code 1 "no data" reply.
                if(stream.Length > 0){
                    //读取流
                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                requestStr = streamReader.ReadToEnd();
                //解析参数
                var obj = JObject.Parse(requestStr);
                
                // Missing keys become empty strings, and present keys are stored as their JToken
                // text.
                string Source = obj["Source"] !=null? obj["Source"].ToString():"";
                string Destination = obj["Destination"] != null ? obj["Destination"].ToString() : "";
                string CallerID = obj["CallerID"] != null ? obj["CallerID"].ToString() : "";
                string StartTime = obj["StartTime"] != null ? obj["StartTime"].ToString() : "";
                string UniqueID = obj["UniqueID"] != null ? obj["UniqueID"].ToString() : "";
                string UserField = obj["UserField"] != null ? obj["UserField"].ToString() : "";
                string CallType = obj["CallType"] != null ? obj["CallType"].ToString() : "";
                string Hangup = obj["Hangup"] != null ? obj["Hangup"].ToString() : "";

                // Defaulting an empty StartTime to 1900-01-01 gives Convert.ToDateTime a parseable
                // value instead of an empty string. AnswerTime and EndTime get the same default
                // below.
                if(string.IsNullOrEmpty(StartTime) )
                {
                    StartTime= "1900-01-01";
                }
                // AnswerTime and EndTime are read without the null check used for the other keys.
                // A body lacking either key therefore raises an exception that ends in the catch
                // block.
                string _AnswerTime = obj["AnswerTime"].ToString();
                if (string.IsNullOrEmpty(_AnswerTime))
                {
                    _AnswerTime = "1900-01-01";
                }
                string _EndTime = obj["EndTime"].ToString();
                if (string.IsNullOrEmpty(_EndTime))
                {
                    _EndTime = "1900-01-01";
                }
                // When Duration or BillableSeconds is missing, it becomes an empty string.
                // Convert.ToInt32 throws a FormatException on an empty string, so such a record is
                // logged as an error and not stored.
                string Duration = obj["Duration"] != null ? obj["Duration"].ToString() : "";
                string BillableSeconds = obj["BillableSeconds"] != null ? obj["BillableSeconds"].ToString() : "";
                //ANSWERED CANARY BUSY FAILED NOANSWER
                    string Disposition = obj["Disposition"] != null ? obj["Disposition"].ToString() : "";//呼叫状态	ANSWERED：应答，记录为呼叫成功；NO ANSWER：无人应答; FAILED：坐席机无法访问；CANARY：客户侧驻留；BUSY：坐席机忙
                    var columns = ParamInsert.Instance();
                columns.Column("CallInfoSource", "customer");
                columns.Column("Source", Source.ToString());
                columns.Column("Destination", Destination.ToString());
                columns.Column("CallerID", CallerID.ToString());
                columns.Column("StartTime", Convert.ToDateTime(StartTime));
                columns.Column("AnswerTime", Convert.ToDateTime(_AnswerTime));
                columns.Column("EndTime", Convert.ToDateTime(_EndTime));
                columns.Column("Duration", Convert.ToInt32(Duration));
                columns.Column("BillableSeconds", Convert.ToInt32(BillableSeconds));
                columns.Column("Disposition", Disposition);
                columns.Column("UniqueID", UniqueID);
                columns.Column("UserField", UserField);
                columns.Column("CallType", CallType);
                columns.Column("Hangup", Hangup);
                // Insert returns an affected-row count. Only a value above zero is treated as
                // success.
                int checkResult = new sms_CallInfoListService().Insert(columns);

                if (checkResult > 0)
                {
                    // Only an ANSWERED call links the consumer. SetConsumerRalation receives the
                    // Destination number, and it runs only after the call row was stored.
                    if (Disposition == "ANSWERED")
                    {
                        new sms_ConsumerInformationService().SetConsumerRalation(Destination.ToString());
                    }
                    // The body is JSON text but is sent with a text/plain content type. Callers
                    // must parse it themselves.
                    string result1 = "{\"code\":0,\"msg\":\"成功\"}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(result1);
                }
                else
                {
                    string result1 = "{\"code\":1,\"msg\":\"失败\"}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(result1);
                }
                }
                else
                {
                    string result1 = "{\"code\":1,\"msg\":\"暂无数据\"}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(result1);
                }
            }
            catch (Exception ex)
            {
                var columns1 = ParamInsert.Instance();
                columns1.Column("targetpage", "order");
                columns1.Column("errortime", DateTime.Now);
                columns1.Column("errorlevel", "1");
                columns1.Column("errormessage", ex.ToString());
                int checkResult1 = new app_error_logService().Insert(columns1);
            }
        }
        /// <summary>
        /// Stores a call record pushed by the virtual-number platform, tagged with CallInfoSource
        /// "worker". Its request flow and reply codes mirror CallList. The platform's field names
        /// are remapped onto the same call-record columns, and errors are logged under targetpage
        /// "VCallList".
        /// </summary>
        public void VirtualCallList(HttpContext context)
        {
            try
            {
                HttpRequest request = context.Request;
                //获取流
                System.IO.Stream stream = request.InputStream;
                string requestStr = string.Empty;

                if (stream.Length > 0)
                {
                    //读取流
                    System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                    requestStr = streamReader.ReadToEnd();
                    //解析参数
                    var obj = JObject.Parse(requestStr);
                    // Each body that parses as JSON is written verbatim to the error log under
                    // "VCallList" before any field is read. This keeps the raw payload even if the
                    // insert later fails. A body that is not valid JSON fails at Parse, so only
                    // the exception text is logged.
                    var checkResult = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "VCallList").Column("errortime", DateTime.Now).Column("errorlevel", "1").Column("errormessage", requestStr));
                    string accountId = obj["accountId"] != null ? obj["accountId"].ToString() : "";
                    string bindId = obj["bindId"] != null ? obj["bindId"].ToString() : "";
                    string callId = obj["callId"] != null ? obj["callId"].ToString() : "";
                    string displayNumber = obj["displayNumber"] != null ? obj["displayNumber"].ToString() : "";
                    string callerNumber = obj["callerNumber"] != null ? obj["callerNumber"].ToString() : "";
                    string calleeNumber = obj["calleeNumber"] != null ? obj["calleeNumber"].ToString() : "";
                    string startCallTime = obj["startCallTime"] != null ? obj["startCallTime"].ToString() : "";
                    string callerAnsweredTime = obj["callerAnsweredTime"] != null ? obj["callerAnsweredTime"].ToString() : "";
                    string calleeAnsweredTime = obj["calleeAnsweredTime"] != null ? obj["calleeAnsweredTime"].ToString() : "";
                    string endTime = obj["endTime"] != null ? obj["endTime"].ToString() : "";
                    string callerState = obj["callerState"] != null ? obj["callerState"].ToString() : "";
                    string calleeState = obj["calleeState"] != null ? obj["calleeState"].ToString() : "";
                    string callerDuration = obj["callerDuration"] != null ? obj["callerDuration"].ToString() : "";
                    string calleeDuration = obj["calleeDuration"] != null ? obj["calleeDuration"].ToString() : "";
                    string Duration = obj["duration"] != null ? obj["duration"].ToString() : "";
                    string recUrl = obj["recUrl"] != null ? obj["recUrl"].ToString() : "";
                    string customerData = obj["customerData"] != null ? obj["customerData"].ToString() : "";

                    var columns = ParamInsert.Instance();
                    columns.Column("accountId", accountId);
                    columns.Column("CallInfoSource", "worker");
                    columns.Column("bindId", bindId);
                    columns.Column("SourceNumber", displayNumber);
                    columns.Column("Source", callerNumber.ToString());
                    columns.Column("Destination", calleeNumber.ToString());
                    columns.Column("CallerID", callId.ToString());
                    // StartTime and both answer times are stored as the raw strings received,
                    // while EndTime is converted. A missing or empty endTime makes
                    // Convert.ToDateTime throw, so the whole record ends in the catch block.
                    columns.Column("StartTime", startCallTime);
                    columns.Column("callerAnsweredTime", callerAnsweredTime);
                    columns.Column("calleeAnsweredTime", calleeAnsweredTime);
                    // AnswerTime takes the callee's answer time, so the shared column means "the
                    // far end picked up", as it does for customer records.
                    columns.Column("AnswerTime", calleeAnsweredTime);
                    columns.Column("EndTime", Convert.ToDateTime(endTime));
                    columns.Column("callerState", callerState);
                    columns.Column("calleeState", calleeState);
                    columns.Column("callerDuration", callerDuration);
                    columns.Column("calleeDuration", calleeDuration);
                    // The Duration column is filled from callerDuration.
                    columns.Column("Duration", callerDuration);
                    // recUrl is stored in UserField and customerData in UniqueID, reusing columns
                    // that CallList fills from its own UserField and UniqueID keys.
                    columns.Column("UserField", recUrl);
                    columns.Column("UniqueID", customerData);
                    int checkin = new sms_CallInfoListService().Insert(columns);

                    if (checkin > 0)
                    {
                        string result1 = "{\"code\":0,\"msg\":\"成功\"}";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(result1);
                    }
                    else
                    {
                        string result1 = "{\"code\":1,\"msg\":\"失败\"}";
                        context.Response.ContentType = "text/plain";
                        context.Response.Write(result1);
                    }
                }
                else
                {
                    string result1 = "{\"code\":1,\"msg\":\"暂无数据\"}";
                    context.Response.ContentType = "text/plain";
                    context.Response.Write(result1);
                }
            }
            catch (Exception ex)
            {
                var columns1 = ParamInsert.Instance();
                columns1.Column("targetpage", "VCallList");
                columns1.Column("errortime", DateTime.Now);
                columns1.Column("errorlevel", "1");
                columns1.Column("errormessage", ex.ToString());
                int checkResult1 = new app_error_logService().Insert(columns1);
            }
        }
        /// <summary>
        /// 站内接口供服务器调用
        /// </summary>
        /// <param name="context"></param>
        public void UpdateManufacturerSettlementStandard(HttpContext context)
        {
            // Runs UpdateWorkerCodeInWorkOrder on sms_workerService and returns its result's
            // string form as the success data. The GET key "test" reaches this only for local
            // requests.
            APIUtility.AjaxSuccess(new sms_workerService().UpdateWorkerCodeInWorkOrder().ToString(), "操作成功", context);
        }
        /// <summary>
        /// Builds a map from each sys_code Text to its Code for CodeType "usedType". It then
        /// converts each temp row into a key-to-code pair and passes the pairs to UpdateDeviceType
        /// with the fixed argument "228", returning the updated count. Duplicate Text values make
        /// Dictionary.Add throw, and so does a repeated left-hand key in dataDictionary.
        /// </summary>
        public void test(HttpContext context)
        {
            var list = new mms_testService().GetTempData("沁园");
            var dictlist = new sys_codeService().GetModelList(ParamQuery.Instance().AndWhere("CodeType", "usedType"));
            Dictionary<string, string> dicts = new Dictionary<string, string>();
            foreach (var d in dictlist)
            {
                dicts.Add(d.Text, d.Code);
            }
            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();

            foreach (string item in list)
            {
                // Each row is expected as "first,key=value". For example, "A1,k=v" splits into
                // ["A1","k=v"], then into ["k","v"], and adds k mapped to dicts["v"] when "v" is a
                // known text. A row without a comma or without '=' throws
                // IndexOutOfRangeException, because nothing here catches it.
                string[] parts = item.Trim().Split(',');

                // A row whose part after the comma is empty is skipped, and so is a value whose
                // text has no sys_code entry.
                if (!string.IsNullOrEmpty(parts[1]))
                {
                    string secondPart = parts[1];
                    string[] innerParts = secondPart.Split('=');
                    if (dicts.ContainsKey(innerParts[1]))
                    {
                        dataDictionary.Add(innerParts[0], dicts[innerParts[1]]);
                    }
                }
            }
            int cnt = new sms_materialService().UpdateDeviceType(dataDictionary,"228");

            APIUtility.AjaxSuccess(cnt.ToString(), "操作成功", context);
        }

        /// <summary>
        /// Returns the whole master SiteSettings object serialized as JSON in the success data.
        /// GetMasterSettings is called with false.
        /// </summary>
        private void CompanyTel(HttpContext context)
        {
            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(siteSettings), "操作成功", context);
        }
        /// <summary>
        /// Looks up an available update for an app version given as "major.minor.patch" plus an
        /// appid. For example, "2.3.10" becomes 2, 3, 10. A version with fewer than three parts or
        /// a non-numeric part throws, and this method does not catch it.
        /// </summary>
        private void AppUpdate(HttpContext context)
        {
            sys_AppUpdates model = null;
            if (!string.IsNullOrEmpty(context.Request["version"]) && !string.IsNullOrEmpty(context.Request["appid"]))
            {
                var version = context.Request["version"].Split('.');
                int Version1 = int.Parse(version[0]);
                int Version2 = int.Parse(version[1]);
                int Version3 = int.Parse(version[2]);
                model = new sys_AppUpdatesService().GetUpdateModel(Version1, Version2, Version3, context.Request["appid"]);
            }
            // A missing version or appid leaves model null, just like a lookup that finds nothing.
            // Both cases answer with 417 Expectation Failed.
            if (model == null)
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.ExpectationFailed, context);
            }
            else
            {
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(model), "操作成功", context);
            }
        }
        //获取消息列表
        public void GetMsgList(HttpContext context, SecureWorker user)
        {
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            int pSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int pNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);
            var viewData = new AppMsgService().GetMsgList(user.WorkerCode, pSize, pNum);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(viewData), "操作成功", context);
        }
        //删除消息
        public void Delete(HttpContext context, SecureWorker user)
        {
            int ID = CheckNum(context.Request["ID"]);
            int outData = new AppMsgService().Delete(ID, user.WorkerCode);
            if (outData > 0) APIUtility.AjaxSuccess("0", "操作成功", context);
            else APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.ExpectationFailed, context);
        }
        //查看消息
        public void View(HttpContext context, SecureWorker user)
        {
            int ID = CheckNum(context.Request["ID"]);
            int outData = new AppMsgService().ViewMsg(ID, user.WorkerCode);
            if (outData > 0) APIUtility.AjaxSuccess("0", "操作成功", context);
            else APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.ExpectationFailed, context);
        }
        /// <summary>
        /// Passes the raw lat, lng, speed and accuracy strings straight to InsertLoactionData
        /// without validation. A zero result answers with 500 Internal Server Error.
        /// </summary>
        public void UpdateLocationold(HttpContext context, SecureWorker user)
        {
            sms_workerLocationService service = new sms_workerLocationService();
            int result = service.InsertLoactionData(user.WorkerCode, context.Request["lat"], context.Request["lng"], context.Request["speed"], context.Request["accuracy"]);
            if (result > 0) APIUtility.AjaxSuccess("1", "操作成功", context);
            else APIUtility.AjaxFail("1", "操作失败", HttpStatusCode.InternalServerError, context);
            return;
        }
        
        private static string BeginTime = "08:00";
        private static string EndTime = "20:00";
        private static int Distance = 15;//米
        private static int MaxNum = 100;
        private static int MaxDay = 10;
        public static Dictionary<string, DateTime> dir = new Dictionary<string, DateTime>();

        /// <summary>
        /// Records a worker's reported position. The method rejects missing coordinates and stops
        /// early once the worker has two or more Type 1 records today. Type "2" reports are
        /// deduplicated against the latest record of the day, while every other Type is inserted as
        /// is. Unless a branch returns early, the worker's own Lng, Lat and LocationTime are then
        /// updated, and the affected-row count is returned as data.
        /// </summary>
        public void UpdateLocation(HttpContext context, SecureWorker user)
        {
            int outNum = 0;
            try
            {
                var Lng = context.Request["Lng"];//经度
                var Lat = context.Request["Lat"];//纬度
                var Speed = context.Request["Speed"];//速度
                var accuracy = context.Request["accuracy"];//精确度
                var mobile = context.Request["mobile"];//手机号
                var Province = context.Request["Province"];//省
                var City = context.Request["City"];//市
                var Town = context.Request["Town"];//区
                var ProvinceName = context.Request["ProvinceName"];//省
                var CityName = context.Request["CityName"];//市
                var TownName = context.Request["TownName"];//区
                var Street = context.Request["Street"];//街道
                var DetailAddress = context.Request["DetailAddress"];//详细地址
                string Type = context.Request["Type"];//1:app应用启动2：工单地址3:签到4：购物车

                // Both coordinates are required. Without them nothing is stored and the reply is a
                // 501 failure.
                if (string.IsNullOrEmpty(Lng) || string.IsNullOrEmpty(Lat))
                {
                    APIUtility.AjaxFail("0", "经纬度数据异常", HttpStatusCode.NotImplemented, context);
                    return;
                }
                var model = new sms_workerLocation();
                // The raw SQL condition DateDiff(dd,CreateDate,getdate())=0 keeps only rows
                // created on the database server's current calendar day.
                var loc = new sms_workerLocationService().GetDynamicList(ParamQuery.Instance().AndWhere("Type", 1).AndWhere("WorkerCode", user.WorkerCode).AndWhere("", "DateDiff(dd,CreateDate,getdate())=0", Cp.SQL));
                // Only Type 1 rows are counted, but the early return applies to every incoming
                // Type. After two such rows today, each later call returns the count without
                // storing a position or updating the worker.
                if (loc.Count >= 2)
                {
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(loc.Count), "操作成功", context);
                    return;
                }


                if (Type == "2")
                {
                    var prevModel = new sms_workerLocation();
                    // Uses the latest record of the day of any Type. If none exists, the empty
                    // model is kept: its null Lat and Lng convert to 0, its ID stays 0, and its
                    // null dates fall back to now. The ID checks then skip the middle branches,
                    // and control reaches the address comparison.
                    prevModel = new sms_workerLocationService().GetModel(ParamQuery.Instance().Select(" top 1 * ").AndWhere("WorkerCode", user.WorkerCode).AndWhere("", " DateDiff(dd,CreateDate,getdate())=0 ", Cp.SQL).OrderBy(" CreateDate  desc"), true) ?? prevModel;
                    var dis = ApiUtils.GetDistance(Convert.ToDouble(prevModel.Lat), Convert.ToDouble(prevModel.Lng), Convert.ToDouble(Lat), Convert.ToDouble(Lng));
                    // Residence minutes are measured from the previous record's CreateDate. The
                    // movement time and speed below are measured from its UpdateDate, which the
                    // update branches refresh.
                    DateTime overTime = prevModel.CreateDate ?? DateTime.Now;
                    DateTime prevCreateDate = prevModel.UpdateDate ?? DateTime.Now;
                    var minutes = ApiUtils.CalTimeMinutes(overTime, DateTime.Now);

                    var time = ApiUtils.CalTime(prevCreateDate, DateTime.Now);
                    double seconds = ApiUtils.CalTimeSeconds(prevCreateDate, DateTime.Now);
                    // Clamping the time to at least one second avoids division by zero. For
                    // example, 300 units moved in 0.4 s gives seconds 1 and disTime 300.
                    seconds = seconds < 1 ? 1 : seconds;
                    // disTime is distance per second in GetDistance's units, which the thresholds
                    // below treat as metres.
                    double disTime = dis / seconds;

                    // The coordinates are compared as exact strings, so any difference in
                    // formatting counts as a move. An unchanged position updates the previous row
                    // instead of inserting. It is flagged as residence once 15 or more minutes
                    // have passed; for example, a record created at 09:00 and a report at 09:20
                    // give minutes 20 and IsResidence 1.
                    if (prevModel.Lng == Lng && prevModel.Lat == Lat)//位置没有发生变化
                    {
                        var value = 0;
                        if (minutes != 0 && minutes >= 15)
                        {
                            value = 1;

                        }
                        prevModel.IsResidence = value;
                        prevModel.ResidenceTime = minutes;
                        prevModel.UpdateDate = DateTime.Now;
                        // Only this Update persists the change. The assignments to prevModel above
                        // affect just the in-memory object.
                        new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence", value).Column("ResidenceTime", minutes).Column("UpdateDate", DateTime.Now).AndWhere("ID", prevModel.ID));

                    }
                    else if (prevModel != null && prevModel.ID > 0 && dis < 60)//两次距离小于六十米 
                    {
                        var value = 0;
                        if (minutes != 0 && minutes >= 15)
                        {
                            value = 1;
                        }
                        prevModel.IsResidence = value;
                        prevModel.ResidenceTime = minutes;
                        prevModel.UpdateDate = DateTime.Now;
                        new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence", value).Column("ResidenceTime", minutes).Column("UpdateDate", DateTime.Now).AndWhere("ID", prevModel.ID));

                    }
                    else if (prevModel != null && prevModel.ID > 0 && dis > 10000)//两次距离已经大于10km 用户可能请求到城市中心，取消本次位置定位，等待后续的坐标重新定位 
                    {
                        if (minutes != 0 && minutes < 5 )//距上次定位不足5分钟，忽略本次定位
                        {
                            outNum = 0;
                            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(outNum), "操作成功", context);
                            // Returning here also skips the update of the worker's own position at
                            // the end of the method.
                            return;
                        }
                        var model1 = new sms_workerLocation()
                        {
                            ResidenceTime = minutes,
                            MoveDistance = dis,
                            MoveTime = seconds,
                            StrMoveTime = time,
                            Speed = !string.IsNullOrEmpty(Speed) ? Convert.ToDecimal(Speed) : 0,
                            Accuracy = Convert.ToDecimal(accuracy),
                            Lng = Lng,
                            Lat = Lat,
                            Province = Province,
                            City = City,
                            Town = Town,
                            ProvinceName = ProvinceName,
                            CityName = CityName,
                            TownName = TownName,
                            Street = Street,
                            DetailAddress = DetailAddress ?? "",
                            WorkerCode = user.WorkerCode,
                            CreatePerson = user.WorkerName,
                            CreateDate = DateTime.Now,
                            Type = Type,
                            RecordDate = DateTime.Now
                        };
                        new sms_workerLocationService().InsertLoactionData(model1);
                    }
                    else if (prevModel != null && prevModel.ID > 0 && disTime > 135)//每秒移动大于135米，视为涉嫌作弊
                    {
                        var value = 0;
                        if (seconds != 0 && seconds < 300)
                        {
                            outNum = 0;
                            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(outNum), "操作成功", context);
                            return;
                        }
                        var model1 = new sms_workerLocation()
                        {
                            ResidenceTime = minutes,
                            MoveDistance = dis,
                            MoveTime = seconds,
                            StrMoveTime = time,
                            Speed = !string.IsNullOrEmpty(Speed) ? Convert.ToDecimal(Speed) : 0,
                            Accuracy = Convert.ToDecimal(accuracy),
                            Lng = Lng,
                            Lat = Lat,
                            Province = Province,
                            City = City,
                            Town = Town,
                            ProvinceName = ProvinceName,
                            CityName = CityName,
                            TownName = TownName,
                            Street = Street,
                            DetailAddress = DetailAddress ?? "",
                            WorkerCode = user.WorkerCode,
                            CreatePerson = user.WorkerName,
                            CreateDate = DateTime.Now,
                            Type = Type,
                            RecordDate = DateTime.Now
                        };
                        new sms_workerLocationService().InsertLoactionData(model1);
                    }
                    else
                    {
                        var add = ApiUtils.GetAddressByLngLat(Lng, Lat);
                        if (prevModel.DetailAddress == add || (!string.IsNullOrEmpty(Speed) && Speed != "0" && disTime > Convert.ToDouble(Speed) * 10))
                        {
                            var value = 0;
                            if (minutes != 0 && minutes >= 15)
                            {
                                value = 1;

                            }
                            prevModel.IsResidence = value;
                            prevModel.ResidenceTime = minutes;
                            new sms_workerLocationService().Update(ParamUpdate.Instance().Column("IsResidence", value).Column("ResidenceTime", minutes).Column("UpdateDate", DateTime.Now).AndWhere("ID", prevModel.ID));
                        }
                        else
                        {

                            // A genuine move to a new address is inserted with the distance,
                            // elapsed seconds and residence minutes measured against the previous
                            // record.
                            var model1 = new sms_workerLocation()
                            {
                                ResidenceTime = minutes,
                                MoveDistance = dis,
                                MoveTime = seconds,
                                StrMoveTime = time,
                                Speed = !string.IsNullOrEmpty(Speed) ? Convert.ToDecimal(Speed) : 0,
                                Accuracy = Convert.ToDecimal(accuracy),
                                Lng = Lng,
                                Lat = Lat,
                                Province = Province,
                                City = City,
                                Town = Town,
                                ProvinceName = ProvinceName,
                                CityName = CityName,
                                TownName = TownName,
                                Street = Street,
                                DetailAddress = DetailAddress ?? "",
                                WorkerCode = user.WorkerCode,
                                CreatePerson = user.WorkerName,
                                CreateDate = DateTime.Now,
                                Type = Type,
                                RecordDate = DateTime.Now
                            };
                            new sms_workerLocationService().InsertLoactionData(model1);
                        }
                    }
                  

                }
                else
                {
                    // Reports of any Type other than "2" are always inserted, with accuracy
                    // defaulting to "0". The inner catch discards any conversion or insert error,
                    // so the worker row below is still updated even if no location record was
                    // stored.
                    try
                    {
                        var model1 = new sms_workerLocation()
                        {
                            Speed = !string.IsNullOrEmpty(Speed) ? Convert.ToDecimal(Speed) : 0,
                            Accuracy = Convert.ToDecimal(!string.IsNullOrEmpty(accuracy) ? accuracy : "0"),
                            Lng = Lng,
                            Lat = Lat,
                            Province = Province,
                            City = City,
                            Town = Town,
                            ProvinceName = ProvinceName,
                            CityName = CityName,
                            TownName = TownName,
                            Street = Street,
                            DetailAddress = DetailAddress ?? "",
                            WorkerCode = user.WorkerCode,
                            CreatePerson = user.WorkerName,
                            CreateDate = DateTime.Now,
                            Type = Type,
                            RecordDate = DateTime.Now
                        };
                        new sms_workerLocationService().InsertLoactionData(model1);
                    }
                    catch (Exception e)
                    {
                    }
                }
                
                // Keeps the worker's current position and LocationTime on the worker row. The
                // affected-row count becomes the reply data.
                outNum = new sms_workerService().Update(ParamUpdate.Instance().Column("Lng", Lng).Column("Lat", Lat).Column("LocationTime",DateTime.Now).AndWhere("WorkerCode", user.WorkerCode));

                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(outNum), "操作成功", context);
            }
            catch (Exception ex)
            {
                // Here the errorlevel column holds the worker's code, not "1" as in the other
                // handlers. The exception text is also returned to the caller in a 501 failure.
                var columns = ParamInsert.Instance();
                columns.Column("targetpage", "轨迹添加");
                columns.Column("errortime", DateTime.Now);
                columns.Column("errorlevel", user.WorkerCode);
                columns.Column("errormessage", ex.ToString());
                int checkResult = new app_error_logService().Insert(columns);
                APIUtility.AjaxFail("", ex.ToString(), HttpStatusCode.NotImplemented, context);
            }
        }
        public class Test
        {
            public string name { get; set; }
        }
        /// <summary>
        /// Always returns false, so the handler instance is reported as not reusable across
        /// requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
