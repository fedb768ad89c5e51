/*
 * Serves two worker requests. GetWorkerPerformance totals the worker's fees for the current month
 * to date and for the whole previous month, grouped by pay type, and for pay type 120 splits each
 * month into cash and stored-balance amounts using consumer storage logs. RecordTDSByWorker checks
 * a TDS reading and its address fields, resolves province, city and town to address-code rows
 * level by level, and saves an sms_TDSLocation record. Each request sends its result through
 * APIUtility.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Utils;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// WorkerHandler 的摘要说明
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// 获取师傅本月及上月业绩
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkerPerformance(SecureWorker user, HttpContext context)
        {
            // The worker row is reloaded by code, and its WorkerCode is the one used in every
            // later query. Single quotes are doubled because workerCode is pasted straight into
            // the SumPerformance subquery text.
            sms_worker worker = new sms_workerService().GetModel(Core.ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
            string workerCode = (worker.WorkerCode ?? "").Replace("'", "''");
            //1、当月1日日期2、当月时间3，是上个月1号日期4、上个月最后一天
            DateTime time1 = DateTime.Now;
            // The bounds are yyyyMMdd integers, matching SQL style 112. thisMonthFisrt is today's
            // year and month with day 01, and thisMonthLast is today, so the current month runs
            // only up to now.
            string nowDay = Convert.ToDateTime(time1).ToString("yyyyMMdd");
            int thisMonthFisrt = Int32.Parse(nowDay.Substring(0, 6) + "01"), thisMonthLast = Int32.Parse(nowDay), lastMonthFisrt, lastMonthLast;

            // Moving to the 1st and then back one month gives the previous month's 1st. Stepping
            // back one day from the 1st gives its last day. DateTime handles month lengths and the
            // January-to-December year change.
            var dtNow = time1.AddDays(1 - time1.Day);
            dtNow = Convert.ToDateTime(dtNow.AddMonths(-1));
            lastMonthFisrt = Int32.Parse(dtNow.ToString("yyyyMMdd"));
            dtNow = time1.AddDays(1 - time1.Day);
            dtNow = Convert.ToDateTime(dtNow.AddDays(-1));
            lastMonthLast = Int32.Parse(dtNow.ToString("yyyyMMdd"));

            // Rows are grouped by pay type, with an empty type name shown as '线下支付'. PayDemo
            // starts empty so it can be filled later. SumPerformance is the whole month's total
            // over all pay types, repeated on each row. Both date bounds are inclusive.
            dynamic rs = new sms_WorkOrderService().GetDynamicListWithPaging(Core.ParamQuery.Instance()
                  .Select($@"(case ISNULL(PayTypeName,'') when '' then '线下支付' else PayTypeName end) as PayTypeName,PayType,'' as PayDemo,sum(getuserfee) as Performance
,(select sum(getuserfee) from sms_WorkOrder  where finishdate is not null and workerid='{workerCode}'   and CONVERT(varchar(12),finishdate,112)>={thisMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={thisMonthLast}) as SumPerformance")
                 .AndWhere("workerid", worker.WorkerCode)
                 .AndWhere("", $@"CONVERT(varchar(12),finishdate,112)>={thisMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={thisMonthLast}", Core.Cp.SQL).GroupBy("PayTypeName,PayType"));

            // Same query as rs, but bounded by the previous month's first and last day.
            dynamic rs1 = new sms_WorkOrderService().GetDynamicListWithPaging(Core.ParamQuery.Instance()
                  .Select($@"(case ISNULL(PayTypeName,'') when '' then '线下支付' else PayTypeName end) as PayTypeName,PayType,'' as PayDemo,sum(getuserfee) as Performance
,(select sum(getuserfee) from sms_WorkOrder  where finishdate is not null and workerid='{workerCode}'   and CONVERT(varchar(12),finishdate,112)>={lastMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={lastMonthLast}) as SumPerformance")
                 .AndWhere("workerid", worker.WorkerCode)
                 .AndWhere("", $@"CONVERT(varchar(12),finishdate,112)>={lastMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={lastMonthLast}", Core.Cp.SQL).GroupBy("PayTypeName,PayType"));
            // These counters are reused for both months and are reset to zero further down.
            decimal cashFee = 0;
            decimal moneyFee = 0;
            var dtInto = new sms_WorkOrderService().GetModelList(Core.ParamQuery.Instance().Select("getuserfee,workorderid").AndWhere("workerid", worker.WorkerCode).AndWhere("PayType", "120")
                .AndWhere("", $@"CONVERT(varchar(12),finishdate,112)>={thisMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={thisMonthLast}", Core.Cp.SQL));
            foreach (sms_WorkOrder dr in dtInto)
            {
                // The newest type-1351 storage log for the order, found by ID descending, gives
                // the balance part. With no log, an empty model gives PrestoreMoney 0, so the
                // whole fee counts as cash.
                sms_ConsumerStorageLog model = new sms_ConsumerStorageLogService().GetModel(Core.ParamQuery.Instance().Select("top 1 PrestoreMoney").AndWhere("SaleOrderNo", dr.WorkOrderID).AndWhere("Type", "1351").OrderBy(" ID desc "), true) ?? new sms_ConsumerStorageLog();
                // PrestoreMoney is negated before use. With GetUserFee 100 and PrestoreMoney -30,
                // moneyFee grows by 30 and cashFee by 100 + (-30) = 70.
                moneyFee += -(model.PrestoreMoney ?? 0);
                cashFee += (dr.GetUserFee - -(model.PrestoreMoney ?? 0));
            }
            // The breakdown text is written only when the month has type-120 orders, and only onto
            // rs rows whose PayType is "120".
            if (dtInto.Count > 0)
            {
                foreach (dynamic dr in rs.rows)
                {
                    if (dr.PayType == "120")
                    {
                        dr.PayDemo = "其中现金支付：" + cashFee.ToString() + ",余额支付:" + moneyFee.ToString();
                    }
                }
            }

            // Reset so the previous month's split does not include current-month amounts.
            cashFee = 0;
            moneyFee = 0;
            var dtIntoLast = new sms_WorkOrderService().GetModelList(Core.ParamQuery.Instance().Select("getuserfee,workorderid").AndWhere("workerid", worker.WorkerCode).AndWhere("PayType", "120")
                 .AndWhere("", $@"CONVERT(varchar(12),finishdate,112)>={lastMonthFisrt} and CONVERT(varchar(12),finishdate,112)<={lastMonthLast}", Core.Cp.SQL));
            foreach (sms_WorkOrder dr in dtIntoLast)
            {
                // Same lookup as the current-month loop, but on the previous month's type-120
                // orders.
                sms_ConsumerStorageLog model = new sms_ConsumerStorageLogService().GetModel(Core.ParamQuery.Instance().Select("PrestoreMoney").AndWhere("SaleOrderNo", dr.WorkOrderID).AndWhere("Type", "1351"), true) ?? new sms_ConsumerStorageLog();
                moneyFee += -(model.PrestoreMoney ?? 0);
                cashFee += (dr.GetUserFee - -(model.PrestoreMoney ?? 0));
            }
            if (dtIntoLast.Count > 0)
            {
                foreach (dynamic dr in rs1.rows)
                {
                    if (dr.PayType == "120")
                    {
                        dr.PayDemo = "其中现金支付：" + cashFee.ToString() + ",余额支付:" + moneyFee.ToString();
                    }
                }
            }

            // The client receives both paged results, with PayDemo already filled, under
            // currentMonth and lastMonth.
            var newdata = new { currentMonth = rs, lastMonth = rs1 };
            APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(newdata), "操作成功", context);
        }

        /// <summary>
        /// 记录TDS
        /// </summary>
        /// <param name="context"></param>
        protected void RecordTDSByWorker(SecureWorker user, HttpContext context)
        {
            string TDS = context.Request["TDS"];
            // TDS must be present and greater than zero. A non-numeric value makes
            // Convert.ToDecimal throw before any reply is written.
            if (string.IsNullOrEmpty(TDS) || Convert.ToDecimal(TDS) <= 0)
            {
                APIUtility.AjaxFail("0", "TDS值不符合规范", HttpStatusCode.NotAcceptable, context);
                return;
            }
            sys_addressCodeService address = new sys_addressCodeService();
            string Province = context.Request["Province"];
            // All three address levels are required before any lookup, so a missing City or Town
            // fails here and never reaches the Substring calls below.
            if (string.IsNullOrEmpty(Province) || string.IsNullOrEmpty(context.Request["City"]) || string.IsNullOrEmpty(context.Request["Town"]))
            {
                APIUtility.AjaxFail("0", "地址信息不符合规范", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // A province is a row with pid 0, matched with the Like comparison on only the first
            // two characters of the submitted name. A name shorter than two characters makes
            // Substring throw.
            sys_addressCode model = address.GetModel(Core.ParamQuery.Instance().Select("id,name").AndWhere("pid", 0).AndWhere("name", Province.Substring(0, 2), Core.Cp.Like), true);
            if (model == null)
            {
                APIUtility.AjaxFail("0", "地址信息不符合规范", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string Province1 = model.id;
            string ProvinceName = model.name;
            string City = context.Request["City"];
            // The city search is limited to children of the matched province, so the same name
            // under another province cannot match.
            sys_addressCode model1 = address.GetModel(Core.ParamQuery.Instance().Select("id,name").AndWhere("pid", model.id).AndWhere("name", City.Substring(0, 2), Core.Cp.Like), true);
            if (model1 == null)
            {
                APIUtility.AjaxFail("0", "地址信息不符合规范", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string City1 = model1.id;
            string CityName = model1.name;
            string Town = context.Request["Town"];
            // The town is searched under the matched city in the same way. Any level with no match
            // ends the request with the same address error.
            sys_addressCode model2 = address.GetModel(Core.ParamQuery.Instance().Select("id,name").AndWhere("pid", model1.id).AndWhere("name", Town.Substring(0, 2), Core.Cp.Like), true);
            if (model2 == null)
            {
                APIUtility.AjaxFail("0", "地址信息不符合规范", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string Town1 = model2.id;
            string TownName = model2.name;
            string Street = context.Request["Street"];
            string Lng = context.Request["Lng"];
            string Lat = context.Request["Lat"];
            // Longitude and latitude are required, while Street and Remark may be empty.
            if (string.IsNullOrEmpty(Lng) || string.IsNullOrEmpty(Lat))
            {
                APIUtility.AjaxFail("0", "经纬度值不能为空", HttpStatusCode.NotAcceptable, context);
                return;
            }
            string Remark = context.Request["Remark"];
            // DetailAddress joins the raw request text, not the matched names stored in
            // ProvinceName, CityName and TownName.
            string DetailAddress = Province + City + Town + Street;
            sms_TDSLocationService service = new sms_TDSLocationService();
            // TDSNo comes from StoreKeyWithType, using the prefix LO, the pattern yymmdd and
            // length 5, against the TDSNo column of sms_TDSLocation.
            string No = service.StoreKeyWithType("LO", "yymmdd", 5, "sms_TDSLocation", "TDSNo");
            sms_TDSLocation item = new sms_TDSLocation
            {
                TDSNo = No,
                WorkerID = user.WorkerCode,
                TDS = Convert.ToInt32(Convert.ToDecimal(TDS)),
                Province = Province1,
                City = City1,
                Town = Town1,
                ProvinceName = ProvinceName,
                CityName = CityName,
                TownName = TownName,
                Street = Street,
                DetailAddress = DetailAddress,
                Lng = Lng,
                Lat = Lat,
                Remark = Remark,
                CreatePerson = user.WorkerCode,
                CreateDate = DateTime.Now,
                UpdatePerson = user.WorkerCode,
                UpdateDate = DateTime.Now
            };
            // A positive result means the row was saved, and -1 is reported to the client as an
            // already recorded location. Any other value is reported as an insert failure.
            int rs = service.CreateData(item);
            if (rs > 0)
                APIUtility.AjaxSuccess("1", "操作成功", context);
            else if (rs == -1)
                APIUtility.AjaxFail("0", "该地点的TDS录入采集成功，无需重复操作", HttpStatusCode.NotAcceptable, context);
            else
                APIUtility.AjaxFail("0", "插入失败", HttpStatusCode.NotAcceptable, context);

        }

        /// <summary>
        /// Plain data holder with public string fields for a worker's name, id, WorkerNo and index.
        /// </summary>
        public class WorkerMan
        {
            public string name;
            public string id;
            public string WorkerNo;
            public string index;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Holds an apply request's detail as an untyped object, alongside a list of goods entries.
        /// </summary>
        public class WorkerApply
        {
            public object ApplyDetail;
            public List<object> GoodsDetail;
        }

    }
}
