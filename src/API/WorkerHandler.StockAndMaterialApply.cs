/*
 * Serves a worker's stock lookups and material bills: paged stock listings, material applications
 * checked against a spending limit, material returns, and confirming receipt of an outbound bill.
 * Each method reads its inputs from the request and calls one or more services. It then writes a
 * single JSON success or failure response through APIUtility. The methods share no state beyond
 * the worker passed in and the site settings each one reads.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Models;
using System.Net;
using Bralera.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralera.Web.WebAPI.API
{
    ///<summary>
    ///师傅WEBAPI
    ///</summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// Lists the worker's stock from the warehouse stock view, one page at a time. A neworold
        /// value of "new" keeps rows with NormalNum above 0. Any other value, including a missing
        /// one, keeps rows with RecoveryNum above 0 instead.
        /// </summary>
        protected void GetWorkerStock(SecureWorker user, HttpContext context)
        {
            var servie = new view_warehouseStockService();
            var pageSize = context.Request["pageSize"];
            var pageNum = context.Request["pageNum"];
            var neworold = context.Request["neworold"];//new old
            //设置分页参数
            int pagesize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            // When CheckNum yields 0, paging falls back to a page size of 10 and page 1. For
            // example, pageSize "0" and pageNum "3" give 10 rows from page 3.
            int pagenum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);

                ParamQuery param = new ParamQuery();
            // The left join to sys_code replaces the unit code with its text. A stock row with no
            // matching code is still returned, with Unit as null.
            param.Select("A.WorkerCode,A.MaterialCode,A.Num,A.UnitPrice,A.NormalNum,A.RecoveryNum,A.MaterialName,B.Text as Unit")
                .From("[dbo].[view_warehouseStock] A left join [dbo].sys_code B on A.Unit=B.Code")
                .AndWhere("WorkerCode", user.WorkerCode);
            if (neworold == "new")
            {
                param.AndWhere("A.NormalNum", "A.NormalNum>0", Cp.SQL);
            }
            else {
                param.AndWhere("A.RecoveryNum", "A.RecoveryNum>0", Cp.SQL);
            }
            // Ordering by MaterialCode keeps page boundaries stable between calls.
            var list = servie.GetDynamicListWithPaging(param.Paging(pagenum, pagesize).OrderBy("A.MaterialCode asc"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        /// <summary>
        /// Leaves the search key, brand, normal-or-returned type and paging to GetRebackStck, and
        /// returns its result as it comes back.
        /// </summary>
        protected void GetWorkerAllStock(SecureWorker user, HttpContext context)
        {
            var pageSize = context.Request["pageSize"];
            var pageNum = context.Request["pageNum"];
            //设置分页参数
            int pagesize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int pagenum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);

            string key = context.Request["key"];//搜索
            string usedBrand = context.Request["usedBrand"];//品牌
            string type = context.Request["type"];//正常或回退

            var servie = new sms_materialService();

            var stock = servie.GetRebackStck(user.WorkerCode, usedBrand, type, key, pagenum, pagesize);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(stock), "操作成功", context);
        }
        /// <summary>
        /// 师傅物料领用
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void ApplyMaterial(SecureWorker user, HttpContext context)
        {
            // The JSON item array is read from "material", and the bill reference from
            // "WorkOrderID", which is held in materialstr.
            object WorkOrderID = context.Request["material"];
            string materialstr = context.Request["WorkOrderID"];
            string remark = context.Request["remark"];
            var materiallist = JsonConvert.DeserializeObject(WorkOrderID.ToString());
            // The cast needs the JSON to be an array. Each element must carry MaterialCode, and an
            // element without Num counts as quantity 0.
            var materialArray = (JArray)materiallist;
            var Num = 0;
            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            var sitecode = siteSettings.CurrentSite;
            decimal Applytotalbudget = 0;
            // The budget is the sum of SalePrice × Num. For example, items priced 12.5 × 4 and 3 ×
            // 10 give 50 + 30 = 80.
            foreach (var item in materialArray)
            {
                var MaterialCode = item["MaterialCode"].ToString().Trim();
                var num = item["Num"] == null ? 0 : Convert.ToDecimal(item["Num"]);
                var price = new sms_materialService().GetField<decimal>(ParamQuery.Instance().Select("SalePrice").AndWhere("MaterialCode", MaterialCode));
                Applytotalbudget += price * num;
            }
            var userLimitedAndStock = new sms_UsedAmoutService().GetLessMoneyLimited(user.WorkerCode);
            // A negative limit skips the check. Otherwise the room left is limited − stock. With a
            // limit of 1000 and stock of 950 the room is 50, so a budget of 80 is refused before
            // any bill is written.
            if (userLimitedAndStock.limited >= 0)
            {
                decimal myprice = (decimal)(userLimitedAndStock.limited - userLimitedAndStock.stock);
                if (Applytotalbudget > myprice)
                {
                    APIUtility.AjaxFail("0", "师傅剩余额度不足！[当前可调配额度：" + $"{myprice}" + "]", HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }

            // Site XHX always gets a new single bill. Other sites first look for an open bill to
            // reuse.
            if (!string.IsNullOrEmpty(sitecode) && sitecode == "XHX")
            {
                Num = new wsi_salesOutGoodsService().CreateSalesOutBySingle(user.WorkerCode, materialstr, materialArray, remark);
            }
            else
            {
                var salesOutService = new wsi_salesOutService();
                // A bill is reused only if it belongs to this worker, has no audit state, has a
                // status that is null or Applied, and has a CreateDate later than yesterday's date
                // string. If one is found, the items go onto it through CreateSalesOut. If none is
                // found, the empty model has no BillNo and a new bill is created.
                var model = salesOutService.GetModel(ParamQuery.Instance().Select("top 1 *").AndWhere("WorkerID", user.WorkerCode).AndWhere("", " isnull(AuditState,'')=''", Cp.SQL).AndWhere("", "(Status is null or Status='" + wsi_salesOutService.Applied + "')", Cp.SQL).AndWhere("CreateDate", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), Cp.Greater), true) ?? new wsi_salesOut();
                if (string.IsNullOrEmpty(model.BillNo))
                    Num = new wsi_salesOutGoodsService().CreateSalesOutBySingle(user.WorkerCode, materialstr, materialArray, remark);
                else
                    Num = new wsi_salesOutGoodsService().CreateSalesOut(user.WorkerCode, materialstr, materialArray, remark, model);
            }

            // Num is the count returned by the service, and only a positive value is reported as
            // success.
            if (Num > 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Num), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "领料单申请报错", HttpStatusCode.NotAcceptable, context);
            }
        }
        /// <summary>
        /// 师傅物料退货
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void ApplyMaterialRecycle(SecureWorker user, HttpContext context)
        {
            var Num = 0;
            object WorkOrderID = context.Request["material"];
            string materialstr = context.Request["WorkOrderID"];
            string remark = context.Request["remark"];

            var materiallist = JsonConvert.DeserializeObject(WorkOrderID.ToString());
            var materialArray = (JArray)materiallist;
            List<string> AutoKingdeeList = new List<string>();

            wsi_badReturnService wsi_badReturnService = new wsi_badReturnService();
            wsi_badReturnGoodsService wsi_badReturnGoodsService = new wsi_badReturnGoodsService();
            wsi_warehouseStockService wsi_warehouseStockService = new wsi_warehouseStockService();

            // CreateReturn returns the new return bill number. An empty result leaves Num at 0,
            // which reports failure.
            var retbillno = new wsi_badReturnGoodsService().CreateReturn(user.WorkerCode, materialArray, materialstr, remark);

            if (!string.IsNullOrEmpty(retbillno))
            {
                SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
                string mykingdee_isopen_str = siteSettings.IsKingdeeSite;
                // When IsKingdeeSite converts to true, the new bill is posted onward and that
                // step's count decides success. Otherwise creating the bill alone counts as
                // success, with Num 1.
                if (!string.IsNullOrEmpty(mykingdee_isopen_str) && Convert.ToBoolean(mykingdee_isopen_str))
                {
                    AutoKingdeeList.Add(retbillno);
                    Num = wsi_warehouseStockService.CheckAndPostKingdeeByReturn(AutoKingdeeList, "", false);
                }
                else
                {
                    Num = 1;
                }
            }
            if (Num > 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Num), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败联系管理员或系统正在进行信用重算，不允许执行当前操作", HttpStatusCode.NotAcceptable, context);
            }
        }
        /// <summary>
        /// 领料NB完成验收
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void ApplyChecked(SecureWorker user, HttpContext context)
        {
            string BillNo = context.Request["BillNo"];
          

            var wsi_salesOutService = new wsi_salesOutService();
            // The query matches both BillNo and WorkerID, so a worker can only confirm their own
            // bill. When no row is found, the empty fallback model has a null BillNo.
            var model = wsi_salesOutService.GetModel(ParamQuery.Instance().AndWhere("BillNo", BillNo).AndWhere("WorkerID", user.WorkerCode), true) ?? new wsi_salesOut();
            // Only a bill whose Status is 730 can be confirmed. Any other status, or a missing
            // bill, is rejected before anything is written.
            if (model.BillNo == null || model.Status != 730.ToString())
            {
                APIUtility.AjaxFail("0", "补货申请单异常", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // The new status is whichever sys_code row has the Value "Checked".
            string checkvalue = new sys_codeService().GetField<string>(ParamQuery.Instance().AndWhere("Value", "Checked"));
            // The update repeats the worker filter and stamps CheckedDate with the time of this
            // call.
            var Num = wsi_salesOutService.Update(ParamUpdate.Instance()
                .Column("Status", checkvalue)
                .Column("CheckedDate", DateTime.Now)
                .AndWhere("BillNo", BillNo)
                .AndWhere("WorkerID", user.WorkerCode));
            if (Num > 0)
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Num), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "操作失败", HttpStatusCode.NotAcceptable, context);
            }

        }
    }
}
