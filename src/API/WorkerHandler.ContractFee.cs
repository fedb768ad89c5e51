/*
 * Handles a worker's prepaid contract-fee top-up and a material stock lookup.
 * SubmitWorkerContractFeePay resolves the organisation, records the top-up and returns its serial
 * FeeID. The client sends that FeeID back as orderNum, either to PayWorkerContractFeeZero, which
 * settles zero-amount records through PayNotify, or to PayWorkerContractFeePay, which builds a
 * WeChat Pay package for positive amounts. GetContractFee lists the enabled plans, leaving out the
 * plan already held by the worker's zero-amount record.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.WeChat.MP.app;


namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler: BaseHandler
    {

        /// <summary>
        /// 提交安装工服务费预存款
        /// </summary>
        /// <param name="context"></param>
        public void SubmitWorkerContractFeePay(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            string RuleNo = context.Request["RuleNo"] ?? "";
            string organizeCode = "";
            string id = context.Request["id"] ?? "";
            // An id of "0" looks up the station-leader worker by mobile and takes its
            // OrganizeName. Any other id reads the organisation record by ID. A missing record
            // falls back to an empty model, so organizeCode stays empty and the request is
            // rejected below.
            if (id == "0")
            {
                var worker = new sms_workerService().GetModel(ParamQuery.Instance().Select("*").AndWhere("mobile", Mobile).AndWhere("IsStationLeader", "1"), true) ?? new sms_worker();
                organizeCode = worker.OrganizeName;
            }
            else
            {
                var WorkerOrganize = new sms_WorkerOrganizeService().GetModel(ParamQuery.Instance().Select("*").AndWhere("ID", id), true) ?? new sms_WorkerOrganize();
                organizeCode = WorkerOrganize.OrganizeCode;
            }

            decimal PayMoney = -1;
            //获取流水号
            string FeeID = new sms_WorkerContractFeePayListService().StoreKeyWithType("CF", "yymmdd", 5, "sms_WorkerContractFeePayList", "FeeID");
            // Convert.ToDecimal turns a missing trueMoney into 0 and throws on non-numeric text.
            decimal OldPayAmount = Convert.ToDecimal(context.Request["trueMoney"]);
            if (string.IsNullOrEmpty(Mobile) || string.IsNullOrEmpty(organizeCode))
            {
                Utils.APIUtility.AjaxFail("0", "电话和机构信息不可为空！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }
            //获取实际充值金额
            PayMoney = (decimal)new sms_WorkerContractFeePayListService().SubmitWorkerContractFeePay(organizeCode, "", 
                RuleNo, Mobile, "", FeeID, OldPayAmount, "worker", "1012", "");
            // Only a positive result counts as success, so a zero or negative amount from the
            // service gets the failure reply.
            if (PayMoney > 0)
            {
                //返回流水号,供微信支付使用
                Utils.APIUtility.AjaxSuccess("\"" + FeeID + "\"", "操作成功！", context);
            }
            else
            {
                Utils.APIUtility.AjaxFail("0", "该预存方案还未启用或充值失败，请联系管理员!", System.Net.HttpStatusCode.NotImplemented, context);
            }
        }

        /// <summary>
        /// 0元微信支付请求提交
        /// </summary>
        /// <param name="context"></param>
        public void PayWorkerContractFeeZero(HttpContext context)
        {
            string OrderNum = context.Request["orderNum"], openid = context.Request["openid"];

            sms_WorkerContractFeePayList db = new sms_WorkerContractFeePayListService().GetModel(ParamQuery.Instance().Select("*").AndWhere("FeeID", OrderNum), true);
            // The record is fetched first and then checked. Only an existing record whose PayMoney
            // is zero or below goes on to PayNotify.
            if (string.IsNullOrEmpty(OrderNum) || db == null || db.PayMoney > 0)
            {
                Utils.APIUtility.AjaxFail("0", "订单不存在或金额不为0！", System.Net.HttpStatusCode.NotAcceptable, context);
                return;
            }

            new sms_WorkerContractFeePayListService().PayNotify(OrderNum, openid);   //充值成功了的情况下
            Utils.APIUtility.AjaxSuccess("1", "操作成功", context);
        }

        /// <summary>
        /// 提交安装工服务费预存款微信支付
        /// </summary>
        /// <param name="context"></param>
        public void PayWorkerContractFeePay(HttpContext context)
        {
            // PayMoney is in yuan and WeChat expects fen, so 12.34 becomes 1234.
            int subunitRate = 100;
            WXAppAPI wxAppInstance = Utils.APIUtility.GetWXAppInstance("");
            string ip = context.Request.UserHostAddress;
            if (ip.StartsWith("::"))
                ip = "127.0.0.1";

            string OrderNum = context.Request["orderNum"];
            string openid = context.Request["openid"];
            sms_WorkerContractFeePayList db = new sms_WorkerContractFeePayListService().GetModel(ParamQuery.Instance().Select("*").AndWhere("FeeID", OrderNum), true);
            //转成分
            int totalFee = 0;
            // Amounts of zero or below skip WeChat entirely and just return success.
            if (db.PayMoney > 0)
            {
                totalFee = Convert.ToInt32(db.PayMoney * subunitRate);
                System.Collections.Hashtable hashPackage = wxAppInstance.GetWXPayPackage(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey, db.Remark, OrderNum, totalFee, ip, AppSettingConfigGet.GetCallBackUrl(), openid, "utf-8");
                // Builds the JSON object by hand. bAdd suppresses the comma before the first
                // package key, and orderNum is appended last with a leading comma.
                string strbb = "{";
                bool bAdd = true;
                foreach (var key in hashPackage.Keys)
                {
                    if (!bAdd)
                        strbb += ",";
                    strbb += "\"" + key.ToString() + "\":\"" + hashPackage[key].ToString() + "\"";
                    bAdd = false;
                }
                strbb += ",\"orderNum\":\"" + OrderNum + "\"";
                strbb += "}";

                Utils.APIUtility.AjaxSuccess(strbb, "操作成功", context);
            }
            else
            {
                Utils.APIUtility.AjaxSuccess("1", "操作成功", context);
            }
        }

        /// <summary>
        /// 获取合同方案
        /// </summary>
        /// <param name="context"></param>
        public void GetContractFee(HttpContext context)
        {
            string Mobile = context.Request["Mobile"];
            List<dynamic> ls = new List<dynamic>();
            List<dynamic> All = new sms_WorkerContractFeeService().GetDynamicList(ParamQuery.Instance().
                Select("RuleName,RuleNo,FullAmount,AmountReduced,Description").AndWhere("IsEnable", "1").
            OrderBy(" FullAmount asc "));
            // Fetches one zero-PayMoney record for this worker, if there is one. Its StorageNo
            // names the plan the worker already holds.
            dynamic Worker = new sms_WorkerContractFeePayListService().GetDynamic(
                ParamQuery.Instance().Select("PayMoney,FeeID,StorageNo").AndWhere("PayMoney", 0).AndWhere("WorkerCode", Mobile), true);
            foreach (dynamic Item in All)
            {
                // A plan is dropped only when such a record exists and its StorageNo equals the
                // plan's RuleNo. For example, with plans R1 and R2 and a record holding R1, only
                // R2 is returned; with no record, both are returned.
                if (!(Worker != null && Worker.StorageNo == Item.RuleNo))
                    ls.Add(Item);
            }
            Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ls), "操作成功", context);
        }
        /// <summary>
        /// Takes the worker code from the authenticated SecureWorker, not from the request, and
        /// returns the stock list for the requested MaterialCode as JSON.
        /// </summary>
        public void GetOneMaterialALLWorkerStock(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;
            string OrganizeCode = user.OrganizeCode;
            string Workername = user.WorkerName;
            string MaterialCode = context.Request["MaterialCode"];

            var stockList = new sms_workerService().GetOneMaterialALLWorkerStock(WorkerCode, MaterialCode);
            Bralera.Utils.APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(stockList), "操作成功", context);
        }

    }
}
