/*
 * Serves work-order requests from the customer service terminal: counts of orders per service
 * type, creating an order from a device serial number, submitting order information, order
 * details, and a paged list of unfinished orders. Each handler reads its input from the
 * HttpContext request and checks the UseNetPort setting. When that setting is "1", the handler
 * rebuilds the parameters into a query or form string, sends them to a MicroAPI handler under the
 * InternatAddress setting, and writes the remote reply back verbatim. Otherwise it queries the
 * local services and answers through APIUtility.AjaxSuccess or AjaxFail. The count handlers return
 * a dictionary keyed by service-type number as text, plus a "999" entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 客户服务终端工单操作部分
    /// </summary>
    public partial class GCWorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 获取派工网点和特约网点工单数量
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkTypeCount(SecureWorker user, HttpContext context)
        {
            // In forwarding mode only token and api are sent. The reply string is written as
            // received, so the response envelope comes from the remote handler and not from
            // AjaxSuccess.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                String str = WebRequestHelper.GetData("token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }

            gc_WorkOrderService workOrderService = new gc_WorkOrderService();
            // The service builds the per-type counts for this worker. The extra "999" entry is
            // added afterwards; Dictionary.Add throws ArgumentException if the returned dictionary
            // already has that key.
            Dictionary<String, int> data = workOrderService.GetWorkTypeCount(user.WorkerCode);

            // Counts orders assigned to this worker whose status is PENDING, REFUSE or BACK. The
            // three alternatives are one parenthesised SQL fragment passed with Cp.SQL, so they
            // join the worker condition as a single group.
            int Select999 = workOrderService.GetField<int>(
                ParamQuery.Instance().Select("count(*)")
                .From("gc_WorkOrder A")
                .AndWhere("A.WorkerCode", user.WorkerCode)
                .AndWhere("A.Status", String.Format("(A.Status='{0}' or A.Status='{1}' or A.Status='{2}')", WorkOrderStatus.PENDING.ToString(), WorkOrderStatus.REFUSE.ToString(), WorkOrderStatus.BACK.ToString()), Cp.SQL)
            );

            data.Add("999", Select999);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取派工和特约工单数量
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetDistributeWorkCount(SecureWorker user, HttpContext context)
        {
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                // This handler forwards to WorkOrderHandler.ashx, while the other handlers here
                // forward to GCWorkOrderHandler.ashx.
                String str = WebRequestHelper.GetData("token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/WorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }

            String WorkerCode = user.WorkerCode;
            sms_workerService workerService = new sms_workerService();
            Dictionary<String, int> data = new Dictionary<string, int>();

            //判断是否为站长
            bool IsStationLeader = workerService.GetField<bool>(
                ParamQuery.Instance()
                .Select("IsStationLeader")
                .From("sms_worker ")
                .AndWhere("WorkerCode", WorkerCode)
            );

            // Only station leaders get counts. For any other worker the dictionary stays empty and
            // the reply is still a success carrying an empty object.
            if (IsStationLeader)
            {
                gc_WorkOrderService workOrderService = new gc_WorkOrderService();
                // Counts unassigned orders (WorkerCode null or empty) at the leader's station,
                // where StandCode matches the leader's own WorkerCode, that are not deleted and
                // are of the installation type. The dictionary key is the enum's integer value
                // turned into text by appending "".
                int Select9 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.INSTALLATION)
                    .AndWhere("Deleted", 0)
                    .AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL)
                );
                data.Add((int)gc_ServiceType.INSTALLATION + "", Select9);

                // Same query for the maintenance type. Each per-type query differs only in its
                // ServiceType value.
                int Select10 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.MAINTAIN)
                    .AndWhere("Deleted", 0)
                    .AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL)
                );
                data.Add((int)gc_ServiceType.MAINTAIN + "", Select10);

                int Select13 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.EXCHANGE)
                    .AndWhere("Deleted", 0)
                    .AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL)
                );
                data.Add((int)gc_ServiceType.EXCHANGE + "", Select13);

                int Select16 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.WITHDRAWAL)
                    .AndWhere("Deleted", 0)
                    .AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL)
                );
                data.Add((int)gc_ServiceType.WITHDRAWAL + "", Select16);


                // Drops the ServiceType filter, so this total covers every service type. It can
                // exceed the sum of the four per-type counts when orders of other types exist.
                int Select999 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("Deleted", 0)
                    .AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL)
                );
                data.Add("999", Select999);
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// 获取派件和特约待分配的的工单数量（从网点角度）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetDistributeAgainWorkCount(SecureWorker user, HttpContext context)
        {
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                // Forwards only token and api, like the other count handlers, so the remote side
                // works out the station from the token.
                String str = WebRequestHelper.GetData("token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }

            String WorkerCode = user.WorkerCode;
            sms_workerService workerService = new sms_workerService();
            Dictionary<String, int> data = new Dictionary<string, int>();

            //判断是否为站长
            bool IsStationLeader = workerService.GetField<bool>(
                ParamQuery.Instance().Select("IsStationLeader").From("sms_worker ").AndWhere("WorkerCode", WorkerCode)
            );

            if (IsStationLeader)
            {
                // An sms_WorkOrderService runs these queries, but each one names gc_WorkOrder in
                // its From clause, so the counts come from the same table as
                // GetDistributeWorkCount.
                sms_WorkOrderService workOrderService = new sms_WorkOrderService();

                // Mirror of the unassigned counts: orders that already have a WorkerCode but are
                // still PENDING at this station, per service type.
                int Select9 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("Deleted", 0)
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.INSTALLATION)
                    .AndWhere("WorkerCode", "(WorkerCode is not null and WorkerCode<>'')", Cp.SQL)
                    .AndWhere("Status", WorkOrderStatus.PENDING.ToString())
                );
                data.Add((int)gc_ServiceType.INSTALLATION + "", Select9);

                int Select10 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("Deleted", 0)
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.MAINTAIN)
                     .AndWhere("WorkerCode", "(WorkerCode is not null and WorkerCode<>'')", Cp.SQL)
                    .AndWhere("Status", WorkOrderStatus.PENDING.ToString())
                );
                data.Add((int)gc_ServiceType.MAINTAIN + "", Select10);

                int Select13 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("Deleted", 0)
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.EXCHANGE)
                     .AndWhere("WorkerCode", "(WorkerCode is not null and WorkerCode<>'')", Cp.SQL)
                    .AndWhere("Status", WorkOrderStatus.PENDING.ToString())
                );
                data.Add((int)gc_ServiceType.EXCHANGE + "", Select13);

                int Select16 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("Deleted", 0)
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("ServiceType", (int)gc_ServiceType.WITHDRAWAL)
                     .AndWhere("WorkerCode", "(WorkerCode is not null and WorkerCode<>'')", Cp.SQL)
                    .AndWhere("Status", WorkOrderStatus.PENDING.ToString())
                );
                data.Add((int)gc_ServiceType.WITHDRAWAL + "", Select16);


                // The PENDING filter is written here as a raw SQL fragment, while the per-type
                // queries pass the status as a plain value; both restrict to PENDING. Like the
                // other "999" total, this one has no service-type filter.
                int Select999 = workOrderService.GetField<int>(
                    ParamQuery.Instance().Select("count(*)")
                    .From("gc_WorkOrder")
                    .AndWhere("Deleted", 0)
                    .AndWhere("StandCode", WorkerCode)
                    .AndWhere("Status", "(Status= '" + WorkOrderStatus.PENDING.ToString() + "' )", Cp.SQL)
                    .AndWhere("WorkerCode", "(WorkerCode is not null and WorkerCode<>'')", Cp.SQL)
                );
                data.Add("999", Select999);
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }

        /// <summary>
        /// 根据产品的序列号和工单类型创建（新增）工单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CreateOrder(SecureWorker user, HttpContext context)
        {
            String SerialNum = context.Request["SerialNum"];
            String ServiceType = context.Request["ServiceType"];

            // The serial number is checked before the forwarding branch, so an empty value is
            // rejected locally in both modes.
            if (String.IsNullOrEmpty(SerialNum))
            {
                APIUtility.AjaxFail("0", "序列号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            //调用微服务
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];
                
                // SerialNum, ServiceType, token and api are posted to the microservice.
                String str = WebRequestHelper.PostData("SerialNum=" + SerialNum + "&ServiceType=" + HttpUtility.UrlEncode(ServiceType) + "&token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }


            //本系统执行
            gc_WorkOrderService service = new gc_WorkOrderService();
            // An existence check: it looks for any non-deleted order whose DeviceNo equals the
            // serial number. Only WorkOrderID is selected because just the row count is used.
            List<gc_WorkOrder> list = service.GetModelList(
                ParamQuery.Instance().Select("WorkOrderID")
                .AndWhere("DeviceNo", SerialNum)
                .AndWhere("Deleted", 0)
            );

            if (list.Count() == 0)
            {
                APIUtility.AjaxFail("0", "不存在此序列码，该设备未被纳入系统内！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                // The service creates the new order from the serial number and service type. An
                // empty WorkOrderID in the result signals failure, and the reason is then read
                // from Remark and returned with code "0".
                gc_WorkOrder orderInfo = service.GetWorkOrderDetailBySerialNumAndAddWorkOrder(SerialNum, ServiceType, user);
                if (String.IsNullOrEmpty(orderInfo.WorkOrderID))
                {
                    APIUtility.AjaxFail("0", orderInfo.Remark, HttpStatusCode.NotAcceptable, context);
                }
                else
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(orderInfo), "操作成功！", context);
                }
            }
        }

        /// <summary>
        /// 提交数据到客户的他们系统（引用自sms_WorkOrderInfoService的方法）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubWorkInfoMsg(SecureWorker user, HttpContext context)
        {
            String WorkOrderID = context.Request["WorkOrderID"];
            // WorkOrderID is required in both modes. Remark and msg may be null and are passed on
            // as they are.
            if (String.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            String Remark = context.Request["Remark"];
            String msg = context.Request["msg"];

            // Address defaults to "" so the service never receives null. It is included in the
            // forwarded post.
            String Address = context.Request["Address"] == null ? "" : context.Request["Address"];

            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                // Address is part of the forwarded form data in microservice mode.
                String str = WebRequestHelper.PostData("WorkOrderID=" + WorkOrderID + "&Remark=" + HttpUtility.UrlEncode(Remark) + "&msg=" + HttpUtility.UrlEncode(msg) + "&Address=" + HttpUtility.UrlEncode(Address) + "&token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }

            app_error_logService logService = new app_error_logService();
            // Before processing, the raw msg and Remark are written to app_error_log with
            // targetpage "GCorder", errorlevel set to Remark and the current server time.
            int Row1 = logService.Insert(ParamInsert.Instance().Column("targetpage", "GCorder").Column("errortime", DateTime.Now).Column("errorlevel", Remark).Column("errormessage", msg));

            // Untyped deserialization gives a Json.NET token, such as an object or array, which is
            // handed to the service as is.
            object da = JsonConvert.DeserializeObject(msg);

            sms_WorkOrderInfoService service = new sms_WorkOrderInfoService();
            // The service returns an empty or null string on success. Any text is treated as an
            // error message and returned with code "-1".
            String msge = service.SubGCWorkInfoMsgMicro(WorkOrderID, user.WorkerCode, da, Remark, Address);

            if (!String.IsNullOrEmpty(msge))
            {
                APIUtility.AjaxFail("-1", msge, HttpStatusCode.NotAcceptable, context);
                return;
            }

            // On success the data payload is the literal "0".
            APIUtility.AjaxSuccess("0", "操作成功！", context);
        }

        /// <summary>
        /// 查看工单详情
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetWorkOrderDetail(SecureWorker user, HttpContext context)
        {
            String WorkOrderID = context.Request["WorkOrderID"];
            // The ID is required before either branch, so forwarding never happens without it.
            if (String.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("0", "工单号不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }

            //微服务调用
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                String str = WebRequestHelper.GetData("WorkOrderID=" + WorkOrderID + "&token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }


            //本系统执行
            gc_WorkOrderService service = new gc_WorkOrderService();

            // The detail comes back as a dynamic object and is serialized without further shaping
            // here.
            dynamic data = service.GetWorkOrderDetail(WorkOrderID, user);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取未完成工单（带搜索条件）
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetUnFinishWork(SecureWorker user, HttpContext context)
        {
            int pageSize = 10; //每页显示记录数
            int pageNum = 1; //当前页数

            // A CheckNum result of 0 keeps the default. For example, pageSize "20" gives 20 and
            // pageSize "0" gives 10; pageNum follows the same rule with a default of 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            // This prefix always comes first in the ORDER BY. The requested sortWord only orders
            // rows that share a WorkOrderID. For example, sortWord A.CreateDate with sort "1"
            // gives "A.WorkOrderID desc,A.CreateDate desc".
            String OrderSql = "A.WorkOrderID desc,";

            String sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "A.CreateDate" : context.Request["sortWord"];
            String servicetype = context.Request["servicetype"];
            String sort = context.Request["sort"] == null ? "asc" : context.Request["sort"];

            dynamic condition = null;
            // The condition is parsed only when present and stays null otherwise. The cast expects
            // a JSON object, so a JSON array here makes the cast throw InvalidCastException.
            if (!String.IsNullOrEmpty(context.Request["condition"]))
                condition = (JObject)JsonConvert.DeserializeObject(context.Request["condition"]);

            // The numeric codes "0" and "1" map to asc and desc. Other text passes through to the
            // normalisation below.
            if (sort == "0")
            {
                sort = "asc";
            }
            else if (sort == "1")
            {
                sort = "desc";
            }

            //排序字段和方向只允许合法值
            if (!Regex.IsMatch(sortWord, @"^[A-Za-z0-9_\.]+$"))
                sortWord = "A.CreateDate";
            // Only letters, digits, underscores and dots are kept for the sort field, so text like
            // "A.CreateDate;x" falls back to A.CreateDate. Any direction other than a
            // case-insensitive "desc" becomes "asc": "DESC" gives "desc", "up" gives "asc".
            sort = sort.Equals("desc", StringComparison.OrdinalIgnoreCase) ? "desc" : "asc";

            // Normalisation runs before this branch, so the remote handler receives the corrected
            // sort, sortWord and page values. The condition is re-encoded from the raw request
            // text, not from the parsed object.
            if (GetUseNetPort("UseNetPort") == "1")
            {
                String token = context.Request["token"];
                String api = context.Request["api"];

                String str = WebRequestHelper.GetData("condition=" + HttpUtility.UrlEncode(context.Request["condition"]) + "&servicetype=" + servicetype + "&sort=" + sort + "&pageSize=" +
                pageSize + "&pageNum=" + pageNum + "&sortWord=" + sortWord + "&token=" + token + "&api=" + api, GetUseNetPort("InternatAddress") + "/MicroAPI/GCWorkOrderHandler.ashx");
                context.Response.Write(str);
                return;
            }

            gc_WorkOrderService service = new gc_WorkOrderService();
            // The service receives the worker code, the raw servicetype text, the paging values,
            // the composed ORDER BY text and the parsed condition (null when it was absent).
            dynamic data = service.GetWorkCompleteList(user.WorkerCode, servicetype, pageNum, pageSize, OrderSql + sortWord + " " + sort, condition);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功！", context);
        }
    }
}
