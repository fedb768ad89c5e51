/*
 * Serves three read-only JSON endpoints for consumer lookup and stored-money data. Each method
 * builds a ParamQuery, passes it to a service for execution and writes the rows back through
 * APIUtility.AjaxSuccess. Request values embedded in SQL have their single quotes doubled. The
 * storage-log endpoint runs a second consumer query first, to turn a phone number into a list of
 * consumer IDs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler : BaseHandler
    {
        public void GetConsumerList(SecureWorker user, HttpContext context)
        {
            var keyWords = context.Request["KeyWords"];
            // An empty keyword would make every LIKE '%%' match, so the search is refused before
            // any query is built.
            if (string.IsNullOrEmpty(keyWords))
            {
                APIUtility.AjaxFail("-1", "输入关键字查询", HttpStatusCode.NotAcceptable, context);
                return;
            }

            // Doubling apostrophes keeps a quote in the input from ending the SQL string literal
            // it is placed in.
            var safeKeyWords = keyWords.Replace("'", "''");

            // One keyword is tested against mobile, tel, name, exact phone and exact ID at once.
            // The left join keeps consumers without an address, with DetailAddress null.
            ParamQuery paramQuery = ParamQuery.Instance().Select("B.ConsumerID,B.Name,B.Mobile,C.DetailAddress").From(@"sms_Consumer B left join [dbo].[sms_ConsumerAddress] C on B.ConsumerID=C.ConsumerID").
                                                                    AndWhere("B.Deleted", "0").
                                                                    AndWhere("", $"(B.Mobile like '%{safeKeyWords}%' or B.Tel like '%{safeKeyWords}%' or B.Phone='{safeKeyWords}' or B.Name like '%{safeKeyWords}%' or B.ConsumerID='{safeKeyWords}')", Cp.SQL);
            var list = new sms_DeviceRecordService().GetDynamicList(paramQuery);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
        public void GetConsumerStorageLogList(SecureWorker user, HttpContext context)
        {
            string personCode = user.WorkerCode;
            string Mobile = context.Request["Mobile"] == null ? "" : context.Request["Mobile"];

            int pageSize = 10;
            int pageNum = 1;
            // When CheckNum yields 0, the defaults stay, giving 10 rows of page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            ParamQuery info = ParamQuery.Instance();

            // Results are filtered by the caller's worker code, so a worker without one gets an
            // error instead of a query.
            if (string.IsNullOrEmpty(personCode))
            {
                
                APIUtility.AjaxFail("0", "参数信息有误,请联系管理员！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // Shows only logs where the caller is TuiJianID and the platform is worker, excluding
            // one pay status. The results are newest first and paged.
            info.Select("A.ConsumerID,B.Name as ConsumerName,B.Mobile,(A.InterestsMoney+A.PrincipalMoney) as PrestoreMoney,CONVERT(varchar(100), A.CreateDate, 20) as CreateDate,A.InterestsMoney,A.PrincipalMoney,A.SaleOrderNo,A.TuiJianID").From("sms_ConsumerStorageLog A left join sms_Consumer B on A.ConsumerID=B.ConsumerID").AndWhere("A.TuiJianID", personCode).AndWhere("platform", "worker").AndWhere("", "A.PayStatus<>'1013'", Cp.SQL)
           .OrderBy("CreateDate Desc").Paging(pageNum, pageSize);

            // The second check skips the consumer lookup for a whitespace-only Mobile.
            if (!string.IsNullOrEmpty(Mobile) && !string.IsNullOrEmpty(Mobile.Trim()))
            {
                string safeMobile = Convert.ToString(Mobile).Trim().Replace("'", "''");
                List<sms_Consumer> cons = new List<sms_Consumer>();
                 cons = new sms_ConsumerService().GetModelList(ParamQuery.Instance().Select("ConsumerID").From("sms_Consumer").AndWhere("", $"(Mobile = '{safeMobile}' or Tel like '%{safeMobile}%' or Phone = '{safeMobile}' or SpareMobile like '%{safeMobile}%')", Cp.SQL).OrderBy("CreateDate desc"));

                string strCon = "" ;
                string con = "";

                if (cons.Count > 0)
                {
                    foreach (sms_Consumer consumer in cons)
                    {
                        strCon = strCon + "'"+Convert.ToString(consumer.ConsumerID).Replace("'", "''")+"',";
                    }
                     con = "A.ConsumerID in ( "+ strCon.TrimEnd(',') + ") ";
                    info .AndWhere("A.ConsumerID", con, Cp.SQL);
                }
                else
                {
                    // When no consumer matches, the ID condition gets the literal '#' rather than
                    // being left off.
                    info.AndWhere("A.ConsumerID","#");

                }
            }

            var list = new sms_ConsumerStorageLogService().GetDynamicListWithPaging(info);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }

        public void GetMoneyStorageList(HttpContext context)
        {
            // Lists audited plans whose start and end dates enclose the current server time,
            // adding TotalMoney as principal plus interest.
            ParamQuery paramQuery = ParamQuery.Instance().Select("B.*,(B.PrestoreAmount+B.InterestsMoney) as TotalMoney").From("sms_MoneyStorage B ").AndWhere("B.AuditState", "已审核").AndWhere("", "B.StartDate<=getdate() and B.EndDate>=getdate()", Cp.SQL);
            var list = new sms_MoneyStorageService().GetDynamicList(paramQuery);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }
    }
}
