/*
 * Request handlers for prepaid storage. Each method reads its inputs from HttpContext.Request,
 * calls a freshly created service object and answers through APIUtility.AjaxSuccess or AjaxFail,
 * so the methods share no state. Work-order prepaid entries are submitted and deleted. Consumer
 * top-ups first resolve a consumer by mobile and then write a storage log. The micro-mall path
 * creates an order number at submit time; the client sends it back to PayMicroConsumerStorageLog
 * to get a WeChat pay package. The remaining handlers return storage logs with the remaining
 * balance, a customer's package list and an announcement.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler : BaseHandler
    {
        /// <summary>
        /// Diagnostic handler that looks up sale-money storage for one fixed work order id and
        /// returns the serialized result.
        /// </summary>
        public void test(HttpContext context)
        {
            var id = "WO-20180227-0069";
            var ret = new sms_MoneyStorageService().GetWorkOrderSaleMoneyStorage(id, null);
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(ret), "操作成功！", context);
        }

        /// <summary>
        /// 提交出单预存
        /// </summary>
        /// <param name="user">工号信息</param>
        /// <param name="context">HttpContext</param>
        public void SubmitStorage(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string moneyStorage = context.Request["MoneyStorage"];
            // MoneyStorage must be a JSON array: a JSON object fails the JArray cast, and a
            // missing parameter makes DeserializeObject throw before the service is called.
            JArray moneyStorageStr = (JArray)JsonConvert.DeserializeObject(moneyStorage);
            var rows = new sms_WorkOrderMoneyStorageService().SubmitWorkOrderMoneyStorage(WorkOrderID, moneyStorageStr);
            // Only a positive row count counts as success; zero or a negative value is answered
            // with 501.
            if (rows > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.NotImplemented, context);
            }

        }

        public void DeleteStorage(SecureWorker user, HttpContext context)
        {
            string WorkOrderID = context.Request["WorkOrderID"];
            string StorageNo = context.Request["StorageNo"];
            var flag = new sms_WorkOrderMoneyStorageService().DeleteWorkOrderMoneyStorage(WorkOrderID, StorageNo);
            // Three outcomes: a positive value is success, zero reports a delete error, and a
            // negative value reports bad work-order information; both failures use status 500.
            if (flag > 0)
            {
                APIUtility.AjaxSuccess("0", "操作成功！", context);
            }
            else if (flag == 0)
            {
                APIUtility.AjaxFail("0", "删除出错!", HttpStatusCode.InternalServerError, context);
            }

            else
            {
                APIUtility.AjaxFail("0", "工单信息异常!", HttpStatusCode.InternalServerError, context);
            }


        }

        /// <summary>
        /// 查询套餐充值预存记录
        /// </summary>
        /// <param name="user">工号信息</param>
        /// <param name="context">HttpContext</param>
        public void GetConsumerStorageLog(SecureWorker user, HttpContext context)
        {
            string Mobile = context.Request["Mobile"];

            var model = new sms_ConsumerStorageLogService().GetConsumerStorageLogByMobile(Mobile);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功！", context);
        }

        /// <summary>
        /// 充值储值卡套餐
        /// </summary>
        /// <param name="user">工号信息</param>
        /// <param name="context">HttpContext</param>
        public void SubmitConsumerStorageLog(SecureWorker user, HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            string Name = context.Request["Name"];
            string Province = context.Request["Province"];
            string City = context.Request["City"];
            string Area = context.Request["Area"];
            string ReceivingAddress = context.Request["ReceivingAddress"];
            string Organize = GetUseNetPort("Organize");
            string OrganizeName = GetUseNetPort("OrganizeName");
            string TuiJianWorkerID = context.Request["TuiJianWorkerID"];
            string TaoBaoTradeNo = context.Request["TaoBaoTradeNo"];
            // Convert.ToDecimal turns a missing trueMoney into 0 but throws on non-numeric text,
            // and this happens before Mobile is checked.
            decimal StorageAmount = Convert.ToDecimal(context.Request["trueMoney"]);

            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "电话不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                var StorageNo = context.Request["StorageNo"];
                if (string.IsNullOrEmpty(StorageNo))
                {
                    // Default storage scheme number used when the request names none.
                    StorageNo = "MS-20180408-0002";
                }
                // The returned ConsumerID links the storage log to the consumer record matched or
                // created from these customer details.
                var ConsumerID = new sms_ConsumerService().IsExsitMobileAddConsumer(Mobile, Name, Province, City, Area, ReceivingAddress, Organize, OrganizeName);
                var result = new sms_ConsumerStorageLogService().SubmitConsumerStorageLog(ConsumerID, StorageNo, Mobile, TuiJianWorkerID, TaoBaoTradeNo, StorageAmount);
                if (result > 0)
                {
                    // The service result is sent back as the data string.
                    APIUtility.AjaxSuccess("" + result, "操作成功！", context);

                }
                else
                {
                    APIUtility.AjaxFail("0", "该预存方案还未启用或充值失败，请联系管理员!", HttpStatusCode.NotImplemented, context);
                }
            }


        }
        /// <summary>
        /// 微商城充值储值卡套餐
        /// </summary>
        /// <param name="user">工号信息</param>
        /// <param name="context">HttpContext</param>
        public void SubmitMicroConsumerStorageLog(SecureWorker user, HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            // Unlike SubmitConsumerStorageLog, optional customer fields fall back to an empty
            // string instead of null.
            string Name = context.Request["Name"] ?? "";
            string Province = context.Request["Province"] ?? "";
            string City = context.Request["City"] ?? "";
            string Area = context.Request["Area"] ?? "";
            string ReceivingAddress = context.Request["ReceivingAddress"] ?? "";
            string Organize = GetUseNetPort("Organize");
            string OrganizeName = GetUseNetPort("OrganizeName");
            string PayType = context.Request["PayType"] ?? "";
            // The order number is generated before Mobile is validated, so a request rejected
            // below still calls StoreKeyWithType.
            var OrderNum = new psi_salesOrderService().StoreKeyWithType("YC", "yymmdd", 5, "psi_salesOrder", "BillNo");
            // The referrer is the logged-in worker, not a request field.
            var TuiJianWorkerID = user.WorkerCode;
            decimal StorageAmount = Convert.ToDecimal(context.Request["trueMoney"]);

            if (string.IsNullOrEmpty(Mobile))
            {
                APIUtility.AjaxFail("0", "电话不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            else
            {
                var StorageNo = context.Request["StorageNo"];
                if (string.IsNullOrEmpty(StorageNo))
                {
                    StorageNo = "MS-20180408-0002";
                }
                var ConsumerID = new sms_ConsumerService().IsExsitMobileAddConsumer(Mobile, Name, Province, City, Area, ReceivingAddress, Organize, OrganizeName);
                var result = (decimal)new sms_ConsumerStorageLogService().SubmitMicroConsumerStorageLog(ConsumerID, StorageNo, Mobile, TuiJianWorkerID, OrderNum, StorageAmount, "worker", "1012", PayType);

                if (result > 0)
                {
                    // The order number is wrapped in quotes so the data field is a JSON string;
                    // the client passes it back as orderNum when requesting payment.
                    APIUtility.AjaxSuccess("\"" + OrderNum + "\"", "操作成功！", context);
                }
                else
                {
                    APIUtility.AjaxFail("0", "该预存方案还未启用或充值失败，请联系管理员!", HttpStatusCode.NotImplemented, context);
                }
            }
        }

        public void PayMicroConsumerStorageLog(SecureWorker user, HttpContext context)
        {
            var wxAppAPI = APIUtility.GetWXMallAppInstance();
            var userHost = context.Request.UserHostAddress;
            // Addresses beginning with "::", such as the IPv6 loopback ::1, are replaced by the
            // IPv4 loopback before being passed to the pay package.
            if (userHost.StartsWith("::"))
                userHost = "127.0.0.1";

            string orderNum = context.Request["orderNum"];  //订单编号
            string OpenId = context.Request["openid"];    //微信账户

            var model = new sms_ConsumerStorageLogService().GetModel(ParamQuery.Instance()
                .Select("*")
                .AndWhere("SaleOrderNo", orderNum), true);



            var result = 0;
            if (model.PayMoney > decimal.Zero)
            {

                // The payment amount is sent in cents, e.g. 12.34 becomes 1234; Convert.ToInt32
                // rounds halves to even, so 0.125 becomes 12.5 and then 12.
                result = Convert.ToInt32(model.PayMoney * 100);
                //生成微信支付链接
                Hashtable param = wxAppAPI.GetWXPayPackage(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey,
                    model.Remark, orderNum, result, userHost, AppSettingConfigGet.GetCallBackUrl(), OpenId, "utf-8");
                // The package JSON is built by concatenation: each Hashtable entry becomes a
                // string member, a comma precedes every member after the first, and orderNum is
                // appended last, giving {"k1":"v1","k2":"v2","orderNum":"..."}.
                string packageJson = "{";
                bool first = true;
                foreach (var key in param.Keys)
                {
                    if (!first) packageJson += ",";
                    packageJson += "\"" + key.ToString() + "\":\"" + param[key].ToString() + "\"";
                    first = false;
                }
                packageJson += ",\"orderNum\":\"" + orderNum + "\"";
                packageJson += "}";

                APIUtility.AjaxSuccess(packageJson, "操作成功", context);
            }
            else
            {
                // When PayMoney is zero or less, no pay package is built and the data is "1"
                // instead of a package object.
                APIUtility.AjaxSuccess("1", "操作成功", context);
            }
        }



        /// <summary>
        /// 查询储值卡历史消费记录
        /// </summary>
        public void GetHistoryCostList(SecureWorker user, HttpContext context)
        {
            string Mobile = context.Request["Mobile"];

            var ConsumerStorageLog = new sms_ConsumerStorageLogService().GetConsumerStorageLogByMobile(Mobile);
            // The balance stays 0 when GetAmountLess finds no record.
            decimal sum = 0.00M;
            var model = new sms_MoneyStorageService().GetAmountLess(Mobile, "");
            if (model != null)
            {
                sum = (decimal)model.AmountLess;
            }
            // The reply combines the storage logs (cb) and the remaining balance (sum) in one
            // object.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { cb = ConsumerStorageLog, sum = sum }), "操作成功！", context);
        }

        /// <summary>
        /// 查询客户套餐列表
        /// </summary>
        public void GetComboList(SecureWorker user, HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            // Single quotes are doubled so the value stays inside the SQL string literal, e.g.
            // O'Neil becomes O''Neil; a missing Mobile becomes empty, and like '%%' then matches
            // every consumer whose Mobile or Tel is not null.
            string safeMobile = (Mobile ?? "").Replace("'", "''");
            // The left joins attach the consumer, for filtering by phone, and sys_code, whose Text
            // describes the product's Status; products without a matching code row are still
            // listed.
            var list = new sms_consumerProductService().GetDynamicList(ParamQuery.Instance()
                .Select("A.*,C.Text")
                .From("sms_consumerProduct A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sys_code C on C.Code=A.Status")
                .AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Tel like '%{0}%' or B.Phone='{0}')", safeMobile), Cp.SQL));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功！", context);
        }

        /// <summary>
        /// 客服公告内容
        /// </summary>
        public void GetDealContent(SecureWorker user, HttpContext context)
        {
            string ID = context.Request["ID"];

            var model = new sms_AnnouncementService().GetDynamic(ParamQuery.Instance()
                .Select("Title,Content,CreateDate")
                .AndWhere("AnnouncementID", ID), true);

            // Content is URL-encoded as UTF-8 before serialization, so spaces become '+' and the
            // client must decode it.
            model.Content = HttpUtility.UrlEncode(model.Content, Encoding.UTF8);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(model), "操作成功！", context);
        }

    }
}
