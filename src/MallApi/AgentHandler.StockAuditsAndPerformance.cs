/*
 * Backs the stock-audit and performance endpoints of the dealer mini-program. Each handler first
 * looks up the enabled sys_user for the logged-in worker to get its organize code, then reads
 * request values, calls the psi_/sms_/sys_ services, and writes a JSON success or failure through
 * APIUtility. The three audit handlers change transfer documents and report an integer row result.
 * GetAgentPerformance adds up counts and money by dealer level for the current organisation.
 * GetAgentRepairList returns one page of repair orders. No state is shared between calls, because
 * every handler creates its own service instances.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using Bralera.Utils;
using System.Linq;
using System.Net;
using Bralera.Core.Enum;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 【经销商小程序接口】
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        #region 出库审核_接口_
        /// <summary>
        /// 出库审核
        /// </summary>
        /// <param name="user">安全授 权登录用户</param>
        /// <param name="context">请求HTTP上下文</param>
        public void StockSendAudit(SecureWorker user, HttpContext context)
        {
            // Starts at 0, so when the user lookup finds nothing the request falls through to the
            // failure response.
            var result = 0;
            // Selects only OrganizeCode for an enabled user with this worker code; if there is no
            // row or the code is empty, nothing is audited.
            sys_user model = new sys_userService().GetModel(ParamQuery
                .Instance()
                .Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                // Unlike the other two audit handlers, this one reads its values from a JSON body,
                // using lower-case keys.
                var query = getJson(context);
                dynamic json = (JObject)JsonConvert.DeserializeObject(query);
                string logisticsCompany = json["logisticscompany"];   //快递公司名称
                string logisticsBillNo = json["logisticsbillno"];     //物流单号
                string billNo = json["billno"];        //出库单号

                psi_transferOutGoodsService transferOutgoodsService = new psi_transferOutGoodsService();
                var d = new Dictionary<string, object>();
                // The comment and status are fixed: this call always records an approval.
                d["comment"] = "同意发货";
                d["status"] = "passed";
                // The logistics fields are written only when Audit returns a positive count.
                result = transferOutgoodsService.Audit(billNo, d, user.WorkerCode);
                if (result > 0)
                {
                    psi_transferOutService transferOutService = new psi_transferOutService();
                    // Stores the courier and tracking number on the psi_transferOut row with the
                    // same BillNo; the update's return value is ignored, so the response depends
                    // only on the audit result.
                    transferOutService.Update(ParamUpdate
                        .Instance()
                        .Column("LogisticsBillNo", logisticsBillNo)
                        .Column("LogisticsCompany", logisticsCompany)
                        .AndWhere("BillNo", billNo));
                }
            }
            // Success needs exactly 1; for example, an audit result of 2 still runs the logistics
            // update but replies with failure code "2".
            if (result == 1)
            {
                APIUtility.AjaxSuccessMsg(result + "", "操作成功", context);
            }
            else
            {
                // Failures reply with HTTP 405 and send the numeric result back as a string.
                APIUtility.AjaxFail(result + "", "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion

        /// <summary>
        /// 经销商审核调拨申请单
        /// </summary>
        /// <param name="user">安全授 权登录用户</param>
        /// <param name="context">请求HTTP上下文</param>
        #region 经销商审核调拨申请单
        public void StockCheckInAudit(SecureWorker user, HttpContext context)
        {
            var result = 0;
            sys_user model = new sys_userService().GetModel(ParamQuery
                .Instance()
                .Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                // These values come from Request (query or form), not from a JSON body; ispass is
                // "1" to approve and "0" to reject.
                var ispass = context.Request["ispass"];   //1同意，0拒绝
                var billNo = context.Request["billno"];
                var reason = context.Request["reason"];        //同意或拒绝原因
                psi_transfersapplyGoodsService transfersAgoodsService = new psi_transfersapplyGoodsService();
                psi_transfersapplyService transfersService = new psi_transfersapplyService();
                // The application header is loaded before branching, because both branches use its
                // Organize and TransfersapplyPerson for the notification.
                var nmodel = new psi_transfersapplyService().GetModel(ParamQuery.Instance().AndWhere("BillNo", billNo), true);

                // Any ispass other than "1" or "0" leaves result at 0 and ends in the failure
                // response.
                if (ispass == "1")
                {
                    // Finds the warehouse mapped to the current user's organisation; its
                    // WarehouseCode is passed to Audit.
                    var w = new sys_warehouseOrganizeMapService().GetModel(ParamQuery
                        .Instance()
                        .Select("*")
                        .AndWhere("OrganizeCode", model.OrganizeCode), true);
                    var dict = new Dictionary<string, object>();
                    dict["comment"] = reason;
                    dict["status"] = "passed";
                    result = transfersAgoodsService.Audit(billNo, w.WarehouseCode, dict);
                    sys_WebMessageService mes = new sys_WebMessageService();
                    // The approval message goes to the applying organisation, with a path built
                    // from billNo and the applicant; it is sent whatever Audit returned, and the
                    // current user and organisation are the sender.
                    mes.SendMsg(nmodel.Organize, AgentMessageType.InStock, "进货审核通过", string.Format(AgentMicroPath.InStock, billNo, nmodel.TransfersapplyPerson), model.UserCode, model.OrganizeCode);
                }
                else if (ispass == "0")
                {
                    // A rejection only updates the header row directly, setting state, reason,
                    // auditor and time; result is the update's return value.
                    result = transfersService.Update(ParamUpdate
                        .Instance()
                        .Column("AuditState", "reject")
                        .Column("AuditReason", reason)
                        .Column("AuditPerson", user.WorkerCode)
                        .Column("AuditDate", DateTime.Now)
                        .AndWhere("BillNo", billNo));
                    sys_WebMessageService mes = new sys_WebMessageService();
                    mes.SendMsg(nmodel.Organize, AgentMessageType.InStock, "进货审核不通过", string.Format(AgentMicroPath.InStock, billNo, nmodel.TransfersapplyPerson), model.UserCode, model.OrganizeCode);
                }
            }
            // As in StockSendAudit, only a result of exactly 1 counts as success.
            if (result == 1)
            {
                APIUtility.AjaxSuccessMsg(result + "", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(result + "", "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion

        #region 确认收货
        /// <summary>
        /// 确认收货
        /// </summary>
        /// <param name="user">安全授 权登录用户</param>
        /// <param name="context">请求HTTP上下文</param>
        public void StockCheckInConfirm(SecureWorker user, HttpContext context)
        {
            var result = 0;
            sys_user model = new sys_userService().GetModel(ParamQuery
                          .Instance()
                          .Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode)
                          .AndWhere("IsEnable", 1), true);
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                var ispass = context.Request["ispass"];
                var billNo = context.Request["billno"];
                var reason = context.Request["reason"];
                psi_transferGoodsService transfersAgoodsService = new psi_transferGoodsService();
                psi_transferService transfersService = new psi_transferService();
                // Writes the raw ispass, billNo and reason into app_error_log on every call,
                // before any branching.
                new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", ispass + "," + billNo + "," + reason).Column("targetpage", "StockCheckInConfirm"));
                if (ispass == "1")
                {
                    var w = new sys_warehouseOrganizeMapService().GetModel(ParamQuery
                        .Instance()
                        .Select("*")
                        .AndWhere("OrganizeCode", model.OrganizeCode), true);

                    var dict = new Dictionary<string, object>();
                    dict["comment"] = reason;
                    dict["status"] = "passed";

                    // The approval path passes the warehouse mapped to the user's organisation and
                    // the worker code to the goods audit.
                    result = transfersAgoodsService.Audit(billNo, w.WarehouseCode, dict, user.WorkerCode);
                }
                else if (ispass == "0")
                {
                    // The reject path also builds a "passed" status dictionary and hands it,
                    // together with the reason, to CreateTransfer.
                    var dict = new Dictionary<string, object>();
                    dict["comment"] = reason;
                    dict["status"] = "passed";
                    //重新生成出库单
                    result = transfersAgoodsService.CreateTransfer(billNo, reason, dict, user.WorkerCode);
                }


            }
            // Unlike the other two handlers, any positive result is success here, and the reply
            // code is always "1".
            if (result > 0)
            {
                APIUtility.AjaxSuccessMsg("1", "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(result + "", "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion

        #region 获取经销商业绩
        /// <summary>
        /// 获取经销商业绩
        /// </summary>
        /// <param name="Secureuser">登录用户</param>
        /// <param name="context">请求HTTP上下文</param>
        public void GetAgentPerformance(SecureWorker Secureuser, HttpContext context)
        {
            // These three lists collect per-level recommended-dealer counts, sales money and stock
            // money, in that order.
            List<TuiJianPerformance> result = new List<TuiJianPerformance>();  //销售
            List<TuiJianPerformance> result2 = new List<TuiJianPerformance>();  //进货
            List<TuiJianPerformance> result3 = new List<TuiJianPerformance>();  //发货
            sys_user model = new sys_userService().GetModel(ParamQuery
                 .Instance()
                 .Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode)
                 .AndWhere("IsEnable", 1), true);
            if (model != null && !string.IsNullOrEmpty(model.OrganizeCode))
            {
                // organIDs keeps growing across every level iteration and is used after the loop
                // for the commission lists.
                var organIDs = "";
                var myLevel = 0;
                // Returns the user's organisation string and sets myLevel through the ref
                // parameter.
                string userOrg = new sys_userService().GetUserOrgnaize(Secureuser.WorkerCode, ref myLevel);
                // Picks the standard levels whose OrganizeCode starts with userOrg and whose
                // OrderNum is at least myLevel; the condition is passed as raw SQL with Cp.SQL.
                var listFentLevel = new sms_AgentStandardService().GetModelList(ParamQuery.Instance().Select("OrganizeLevel,OrganizeLevelName").AndWhere("OrganizeCode", "OrganizeCode like '" + userOrg + "%' and OrderNum>=" + myLevel, Cp.SQL));
                foreach (var myStandard in listFentLevel)   //达标等级
                {
                    // Loads the organisations recommended by the current one; the same query runs
                    // again on every level.
                    var listTuiJianOrganize = new sys_organizeService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("RecommandOrganize", model.OrganizeCode));
                    TuiJianPerformance performance = new TuiJianPerformance();
                    performance.organizeName = myStandard.OrganizeLevelName;
                    performance.organizeLevel = myStandard.OrganizeLevel;
                    // Counts the recommended organisations at this level, so every level gets an
                    // entry, even with a count of 0.
                    performance.performanceCount = listTuiJianOrganize.Where(p => p.OrganizeLevel == myStandard.OrganizeLevel).ToList().Count();
                    result.Add(performance);

                    //后台统计（当前经销商推荐的经销商）
                    var listOrgani = new sys_organizeService().GetModelList(ParamQuery.Instance().Select("*").AndWhere("UperOrganize", model.OrganizeCode));
                    foreach (var item in listOrgani)
                    {
                        organIDs += item.OrganizeCode + ",";
                    }
                    // organIDs1 is rebuilt for each level and holds only the children at this
                    // level.
                    listOrgani = listOrgani.Where(p => p.OrganizeLevel == myStandard.OrganizeLevel).ToList();
                    var organIDs1 = "";
                    foreach (var item in listOrgani)
                    {
                        organIDs1 += item.OrganizeCode + ",";
                    }

                    // 销售业绩
                    if (!string.IsNullOrEmpty(organIDs1))
                    {
                        // Sums PayMoeny over passed retail sales of this level's children; the
                        // trailing comma is trimmed and the list is turned into the in-clause by
                        // ApiUtils.StringToDeleteSQL.
                        var sellMoneySum = new psi_retailsalesService().GetField<decimal>(ParamQuery.Instance().Select("sum(PayMoeny)").AndWhere("AuditState", "passed").AndWhere("Organize", "Organize in " + ApiUtils.StringToDeleteSQL(organIDs1.TrimEnd(',')), Cp.SQL));
                        TuiJianPerformance performance2 = new TuiJianPerformance();
                        performance2.organizeName = myStandard.OrganizeLevelName;
                        performance2.organizeLevel = myStandard.OrganizeLevel;
                        performance2.performanceSaleMoney = sellMoneySum;
                        result2.Add(performance2);
                    }

                    //进货业绩
                    if (!string.IsNullOrEmpty(organIDs1))
                    {
                        // Sums TotalMoney of passed outbound transfers whose receiving warehouse
                        // maps, through sys_warehouseOrganizeMap, to one of this level's children.
                        var stockMoneySum = new psi_transferOutService().GetField<decimal>(ParamQuery.Instance().Select("sum(TotalMoney)")
                            .From(" psi_transferOut a left join sys_warehouseOrganizeMap b on a.ReceiveWarehouse=b.WarehouseCode  ")
                            .AndWhere("AuditState", "passed").AndWhere("Organize", "b.OrganizeCode in " + ApiUtils.StringToDeleteSQL(organIDs1.TrimEnd(',')), Cp.SQL));
                        TuiJianPerformance performance3 = new TuiJianPerformance();
                        performance3.organizeName = myStandard.OrganizeLevelName;
                        performance3.organizeLevel = myStandard.OrganizeLevel;
                        performance3.performanceStockMoney = stockMoneySum;
                        result3.Add(performance3);
                    }
                }
                //更新到所有用户,后台getSaleList处理
                var sale = new sms_AgentCommissionService().GetSaleList(ApiUtils.StringToDeleteSQL(organIDs.TrimEnd(',')), model.OrganizeCode);  //零售
                var stock = new sms_AgentCommissionService().GetStockList(ApiUtils.StringToDeleteSQL(organIDs.TrimEnd(',')), model.OrganizeCode);   //进货
                var recommand = new sms_AgentCommissionService().GetRecommandList(ApiUtils.StringToDeleteSQL(organIDs.TrimEnd(',')), model.OrganizeCode);  //推荐经销商

                // The JSON field names below are what the mini-program receives.
                var ret = new
                {
                    recommandList = result,
                    sellList = result2,
                    stockList = result3,
                    saleCommission = sale,  //零售，这个方法返回对象列表
                    stockCommission = stock, //进货，这个方法返回对象列表
                    recommandCommission = recommand,  //推荐经销商，这个方法返回对象列表  
                };
                // Serialised with JsonAllStringConvert before being sent.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ret), "操作成功", context);

            }
            else
            {
                // Reached when the worker has no enabled user or the user has no organisation
                // code.
                APIUtility.AjaxFail("0", "经销商账号不存在!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
        #endregion
        #region 获取维修订单（经销商小程序用）获取经销商自己和子经销商的服务
        /// <summary>
        /// 获取维修订单（经销商小程序用）获取经销商自己和子经销商的服务
        /// </summary>
        /// <param name="Secureuser">登录用户</param>
        /// <param name="context">请求HTTP上下文</param>
        public void GetAgentRepairList(SecureWorker Secureuser, HttpContext context)
        {

            // Also selects IsSelfView and UserCode, because the whole userModel is passed on to
            // the repair query.
            sys_user userModel = new sys_userService().GetModel(ParamQuery
               .Instance()
               .Select("OrganizeCode,IsSelfView,UserCode")
               .AndWhere("UserCode", Secureuser.WorkerCode)
               .AndWhere("IsEnable", 1), true);
            // Despite its name, userCode holds the organisation code, which is the filter passed
            // to the repair service.
            var userCode = userModel.OrganizeCode;
            var totalRows = 0;
            int pageSize = 10;
            int pageNum = 1;
            var recordCount = 0;
            var pageCount = 0;
            // totalMoney is an int, and the service fills it through ref.
            var totalMoney = 0;
            var sWord = context.Request["keywords"]; //查询关键词
            var status = context.Request["Status"]; //下单、接单、服务中、服务完成
                                                    //进来，还是审核状态 pending未审核通过 、 passed审核通过
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);

            // The first argument is an empty string; totalRows, recordCount, pageCount and
            // totalMoney come back through ref parameters.
            var listrepair = new sms_WXRepairService().GetWXReportServiceList("", sWord, userCode, pageNum, pageSize, userModel, ref totalRows, ref recordCount, ref pageCount, ref totalMoney, status);

            var ret = new
            {
                list = listrepair,
                totalRows = totalRows,
                recordCount = recordCount,
                PageCount = pageCount,
                TotalMoney = totalMoney
            };

            // Always replies with success, with the page of rows plus the counters filled by the
            // service.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ret), "操作成功", context);

        }
        #endregion
    }
}
