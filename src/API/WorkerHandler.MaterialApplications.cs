/*
 * Endpoints for a worker's material requisition and return slips, spending limit, stock check and
 * work-order materials. Each method reads request fields, calls a data service and writes the
 * serialized result with APIUtility. Most of them pass the caller's WorkerCode from the
 * SecureWorker, so each worker sees and changes only their own records. The detail lookup is the
 * exception and uses the bill number alone. There is no shared state between calls and no required
 * call order.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using System.Net;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 业务员相关业务
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {

        #region 领用单相关

        /// <summary>
        /// 获取领料单列表
        /// </summary>
        protected void GetWorkerApply(SecureWorker user, HttpContext context)
        {
            DateTime? StartDate = null;
            DateTime? EndDate = null;
            // An empty date leaves that bound null, so the list is not limited on that side. Text
            // that is not a date throws from Convert.ToDateTime and gets no failure reply.
            if(!string.IsNullOrEmpty(context.Request["startDate"]))
            {
                StartDate = Convert.ToDateTime(context.Request["startDate"].ToString().Trim());//获取开始时间
            }
            if (!string.IsNullOrEmpty(context.Request["endDate"]))
            {
                EndDate = Convert.ToDateTime(context.Request["endDate"].ToString().Trim());//获取结束时间
            }
            string key = context.Request["key"];//获取单号
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            // Whenever CheckNum yields 0, the page size falls back to 10 and the page number to 1.
            // So a request with neither field gets the first ten slips.
            int pageSizeNum = (CheckNum(pageSize)) == 0 ? 10 : CheckNum(pageSize);
            int pageNumNum = (CheckNum(pageNum)) == 0 ? 1 : CheckNum(pageNum);
            var result = new wsi_salesOutService().GetWorkerApply(user.WorkerCode, StartDate, EndDate, key, pageSizeNum, pageNumNum);//获取领料单列表
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }


        /// <summary>
        /// 获取退料单列表
        /// </summary>
        protected void GetWorkerBackApply(SecureWorker user, HttpContext context)
        {
            DateTime? StartDate = null;
            DateTime? EndDate = null;
            if (!string.IsNullOrEmpty(context.Request["startDate"]))
            {
                StartDate = Convert.ToDateTime(context.Request["startDate"].ToString().Trim());//获取开始时间
            }
            if (!string.IsNullOrEmpty(context.Request["endDate"]))
            {
                EndDate = Convert.ToDateTime(context.Request["endDate"].ToString().Trim());//获取结束时间
            }

            string key = context.Request["key"];//获取单号
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            int pageSizeNum = (CheckNum(pageSize)) == 0 ? 10 : CheckNum(pageSize);
            int pageNumNum = (CheckNum(pageNum)) == 0 ? 1 : CheckNum(pageNum);
            // This service takes the search key last, after the paging values, while the
            // requisition list passes it before them. Keep this order when changing either call.
            var result = new wsi_badReturnService().GetWorkerBackApply(user.WorkerCode, StartDate, EndDate, pageSizeNum, pageNumNum, key);//获取退料单列表
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        /// <summary>
        /// 获取业务员额度
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkerLimitedMoney(SecureWorker user, HttpContext context)
        {
            decimal amout = new sms_workerService().GetWorkerLimitedMoney(user.WorkerCode);
            // The limit is wrapped as a data property so the client gets an object rather than a
            // bare number.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { data = amout }), "操作成功", context);//返回额度
        }

        /// <summary>
        /// 获取领料单详情
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetWorkerApplyDetail(SecureWorker user, HttpContext context)
        {
            string billNo = context.Request["BillNo"];//获取领料单号
            var wsi_salesOutSvr = new wsi_salesOutService();
            // Header and goods lines are read by the same bill number and sent as one WorkerApply
            // object. The reply carries both parts.
            WorkerApply apply = new WorkerApply()//获取领料单详情和商品详情
            {
                ApplyDetail = wsi_salesOutSvr.GetWorkerApplyDetail(billNo),
                GoodsDetail = wsi_salesOutSvr.GetWorkerApplyGoodsDetail(billNo)
            };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(apply), "操作成功", context);
        }

        #endregion

        #region 维修工单物料相关

       
        /// <summary>
        /// 检查业务员库存
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CheckWorkerStock(SecureWorker user, HttpContext context)
        {
            var req = context.Request;
            string materialCode = req["materialCode"];//获取商品编码
            // The quantity goes through CheckNum, so the stock check gets an int and never the raw
            // request text.
            int num = CheckNum(req["num"]);//数量           
            var workerCode = user.WorkerCode;
            var svr = new wsi_warehouseStockService();
            bool result = svr.CheckWorkerStock(user.WorkerCode, materialCode, num);
            // The reply body is only the serialized true or false from the stock check.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);

        }


        #endregion

        public void DelWorkerMaterial(SecureWorker user, HttpContext context)
        {
            var req = context.Request;
            string workorder = req["workorderid"];
            string materialCode = req["materialcode"];
            // Both the work order and the material code are required. A request missing either one
            // fails before the service is called.
            if (!string.IsNullOrEmpty(workorder) && !string.IsNullOrEmpty(materialCode))
            {
                int result = new sms_WorkOrderMaterialsService().DelMaterial(workorder, materialCode, user.WorkerCode);
                // Whether DelMaterial reports a deleted row or not, the client gets the same
                // success reply.
                if (result > 0)
                {
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            }
        }

        public void UpdateStockTest(SecureWorker user, HttpContext context)
        {
            var req = context.Request;
            string workOrderId = req["workOrderId"];//工单号
            string workerCode = user.WorkerCode;//业务员编码
            // The stock update runs for this one work order with the fixed extra arguments shown.
            // The int it returns is sent back unchanged.
            int result = new wsi_warehouseStockService().UpdateWorkerSaleAndStock(null, workOrderId, workerCode, false, null, 0.0m, false);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
    }
}
