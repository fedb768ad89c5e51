/*
 * These three handlers take a JSON "data" field sent by the Kingdee accounting interface and apply
 * it to the warehouse tables. CreateSalesOutOrder checks an outbound order, finds the worker and
 * each material, and stores a material-issue header with its goods lines. BackReturnOrder reverses
 * a passed return notice: it turns the notice's goods into work-order material rows and clears the
 * audit state. CheckReturnOrderNum overwrites returned quantities, matched by row id. Every reply
 * goes through APIUtility.OLAjaxReturnInfo, each error reply is followed by an immediate return,
 * and any exception is sent back as its text.
 */
using System;
using System.Collections.Generic;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json;
using System.Net;
using System.Web;
using Bralera.Web.Areas.Sms.Models;
using System.Linq;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 创建销售出库单(领料单)
        /// </summary>
        /// <param name="context"></param>
        protected void CreateSalesOutOrder(HttpContext context)
        {
            try
            {
                sms_materialService materialService = new sms_materialService();
                sms_SalesOutKingdeeService kingdeeServer = new sms_SalesOutKingdeeService();
                sms_workerService workerServer = new sms_workerService();
                sms_material materialModel = new sms_material();
                wsi_salesOut salesOutModel = new wsi_salesOut();
                List<wsi_salesOutGoods> salesOutGoodsModel = new List<wsi_salesOutGoods>();
                sms_worker workerModel = new sms_worker();

                // If the request has no "data" field, ToString on null throws, and the catch block
                // turns that into an error reply.
                string strData = context.Request["data"].ToString();
                sms_SalesOutKingdee thedataKingdee = JsonConvert.DeserializeObject<sms_SalesOutKingdee>(strData);
                // A zero Fid is treated as missing. Both checks run before the duplicate lookup,
                // so bad input is rejected even when the order number is already stored.
                if (thedataKingdee.Fid == 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【Fid】【出库单据ID】不能为0", HttpStatusCode.NotImplemented, context);
                    return;
                }
                if (string.IsNullOrEmpty(thedataKingdee.FOrderNo))
                {
                    APIUtility.OLAjaxReturnInfo("", "字段【FOrderNo】【出库单据编号】不能为空", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // An order number already stored, in any audit state, is answered as success
                // without creating anything, so a repeated call from the accounting system returns
                // the same result and adds no second material-issue order.
                object billNo = new wsi_salesOutService().GetDynamic(ParamQuery.Instance().Select("BillNo").AndWhere("FOrderNo", thedataKingdee.FOrderNo), true);
                //判断当前出库申请单是否已经存在wms系统中。如果不存在，则创建新的。存在，则提示
                if (billNo != null)
                {
                    // This is the same status 0 "succeed" reply as a fresh creation, so the caller
                    // cannot tell a repeat call from a new order.
                    APIUtility.OLAjaxReturnInfo(thedataKingdee.FOrderNo, "succeed", 0, context, "CreateSalesOutOrder");
                    return;
                }
                // A null lookup result is swapped for an empty worker, so "not found" is caught by
                // the WorkerCode check below. A null F_calbevo_BaseProperty throws instead and
                // ends in the catch block.
                workerModel = workerServer.GetModel(ParamQuery.Instance().AndWhere("WorkerCode", thedataKingdee.F_calbevo_BaseProperty.Number), true) ?? new sms_worker();
                if (string.IsNullOrEmpty(workerModel.WorkerCode))
                {
                    APIUtility.OLAjaxReturnInfo("", "未找到该师傅信息", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // The bill number is generated before the loop because every goods line copies it
                // into its own BillNo.
                salesOutModel.BillNo = kingdeeServer.GetNewIDs();
                salesOutModel.BillDate = System.DateTime.Now;
                salesOutModel.WorkerID = workerModel.WorkerCode;
                // The network point is taken from the worker's OrganizeName, not from the request.
                salesOutModel.NetPointCode = workerModel.OrganizeName;
                // The header total is the Money value from the request, not the sum of the line
                // amounts worked out below.
                salesOutModel.TotalMoney = thedataKingdee.Money;
                salesOutModel.Status = "728";
                salesOutModel.CreateDate = System.DateTime.Now;
                salesOutModel.CreatePerson = "金蝶接口";
                salesOutModel.Remark = thedataKingdee.FNote;
                salesOutModel.Fid = thedataKingdee.Fid;
                salesOutModel.FOrderNo = thedataKingdee.FOrderNo;
                //根据matercode 找到sellprice price
                List<sms_material> metarialList = materialService.GetModelList(ParamQuery.Instance().Select("MaterialCode,ManagementStyle,Model,SalePrice,Specifications,Unit").AndWhere("Deleted", 0).AndWhere("EquipmentType", sms_materialService.Device, Cp.NotEqual));//排除设备台帐物料
                // Any failing product returns before AddOrder, and the goods so far exist only in
                // this in-memory list, so nothing is stored.
                foreach (ProductEntity product in thedataKingdee.ProductsEntity)
                {
                    if (string.IsNullOrEmpty(product.FMATERIALID))
                    {
                        APIUtility.OLAjaxReturnInfo("", "字段【FMATERIALID】必填", HttpStatusCode.NotImplemented, context);
                        return;
                    }
                    // Only the stored code is trimmed, so an incoming code with a trailing space
                    // will not match. When several materials match, the first one is used.
                    List<sms_material> _list = metarialList.Where(p => p.MaterialCode.Trim() == product.FMATERIALID).ToList();
                    if (_list.Count == 0)
                    {
                        APIUtility.OLAjaxReturnInfo("", "设备信息错误，物料编码【" + product.FMATERIALID + "】", HttpStatusCode.NotImplemented, context);
                        return;
                    }
                    materialModel = _list[0];
                    //销售出库单物料 写入
                    salesOutGoodsModel.Add(new wsi_salesOutGoods
                    {
                        BillNo = salesOutModel.BillNo,
                        GoodNo = materialModel.MaterialCode,
                        ManagementStyle = materialModel.ManagementStyle,
                        MaterialGroup = "577",
                        Model = materialModel.Model,
                        Num = product.FQty,
                        UnitPrice = materialModel.SalePrice ?? 0,
                        Money = product.FQty * materialModel.SalePrice ?? 0,
                        RowId = ApiUtils.GetGUID(),
                        Specifications = materialModel.Specifications,
                        Unit = materialModel.Unit,
                        FEntryID = product.FEntryID
                    });

                }

                // AddOrder receives the header and all lines together. A result of zero or less is
                // reported as a failure with the order number.
                var rs = kingdeeServer.AddOrder(salesOutModel, salesOutGoodsModel);
                if (rs <= 0)
                {
                    APIUtility.OLAjaxReturnInfo(salesOutModel.FOrderNo, "领料申请单生成失败", HttpStatusCode.NotImplemented, context);
                }
                else
                {
                    APIUtility.OLAjaxReturnInfo(salesOutModel.FOrderNo, "succeed", 0, context, "CreateSalesOutOrder");
                }
                return;
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is returned to the caller.
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context);
                return;
            }
        }
        /// <summary>
        /// 退料通知单驳回
        /// </summary>
        /// <param name="context"></param>
        protected void BackReturnOrder(HttpContext context)
        {
            try
            {
                string strData = context.Request["data"].ToString();
                // The data is parsed without a fixed type. A JSON null gives null here, and a
                // missing key later reads as a null string.
                dynamic jsons = JsonConvert.DeserializeObject(strData);
                if (jsons == null)
                {
                    APIUtility.OLAjaxReturnInfo("", "传入数据格式有误", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // The request's "Operator" key is stored in Operater and written to UpdatePerson
                // at the end.
                string BillNo = jsons.BillNo;
                string Operater = jsons.Operator;
                string Remark = jsons.Remark;
                if (string.IsNullOrEmpty(BillNo))
                {
                    APIUtility.OLAjaxReturnInfo("", "退货单号不能为空", HttpStatusCode.NotImplemented, context);
                    return;
                }
                wsi_badReturnService returnServer = new wsi_badReturnService();
                wsi_badReturnGoodsService returnGoodsServer = new wsi_badReturnGoodsService();
                wsi_badReturn returnModel = returnServer.GetModel(ParamQuery.Instance().Select("BillNo,AuditState,WorkerID,TicketNo").AndWhere("BillNo", BillNo), true) ?? new wsi_badReturn();
                // A notice with a TicketNo is not a new-part return and is refused. A notice that
                // is not found has no TicketNo, so it passes here and is stopped by the BillNo
                // check.
                if (!string.IsNullOrEmpty(returnModel.TicketNo))
                {
                    APIUtility.OLAjaxReturnInfo("", "该退货单不属于新件退货单，4s不支持通过", HttpStatusCode.NotImplemented, context);
                    return;
                }
                if (string.IsNullOrEmpty(returnModel.BillNo))
                {
                    APIUtility.OLAjaxReturnInfo("", "4s不存在此退货单", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // A notice that is not "passed" gets a success reply with no change. Because a
                // successful reject clears AuditState, rejecting the same notice again is a
                // harmless success.
                if (returnModel.AuditState != "passed")
                {
                    APIUtility.OLAjaxReturnInfo(BillNo, "succeed", 0, context);
                    return;
                }

                // Only goods lines with a nonzero quantity are reversed.
                List<wsi_badReturnGoods> returnGoodsoModel = returnGoodsServer.GetModelList(ParamQuery.Instance().Select("GoodNo,Num,MaterialGroup,Unit,UnitPrice,ManagementStyle,SerialNum").AndWhere("BillNo", BillNo).AndWhere("Num", 0, Cp.NotEqual));
                if (returnGoodsoModel.Count == 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "该退货单在4s中不存在物料", HttpStatusCode.NotImplemented, context);
                    return;
                }
                int Code = 0;
                //领料子表转为退料子表
                List<sms_WorkOrderMaterials> s = new List<sms_WorkOrderMaterials>();
                sms_materialService materialServer = new sms_materialService();
                foreach (var item in returnGoodsoModel)
                {
                    // If Num holds a fraction, the int cast drops it, so 2.5 becomes 2.
                    sms_WorkOrderMaterials vregister = new sms_WorkOrderMaterials
                    {
                        BillNo = BillNo,
                        GoodNo = item.GoodNo,
                        Num = (int)item.Num.Value,
                        MaterialGroup = item.MaterialGroup,
                        Unit = item.Unit,
                        UnitPrice = item.UnitPrice,
                        ManagementStyle = item.ManagementStyle,
                        SerialNum = item.SerialNum,
                    };
                    s.Add(vregister);
                }

                // A result of 0 means the reversal failed, and the header stays passed so the
                // reject can be retried.
                Code = returnGoodsServer.BackReturn(s, BillNo, returnModel.WorkerID);
                if (Code == 0)
                {
                    APIUtility.OLAjaxReturnInfo("", "4s退料失败", HttpStatusCode.NotImplemented, context);
                    return;
                }
                // The header is reset only after BackReturn succeeds. AuditDate becomes null,
                // AuditState becomes empty and the remark gets the warehouse-reject prefix. The
                // result of this update is not checked.
                returnServer.Update(ParamUpdate.Instance().Column("AuditDate", null).Column("UpdatePerson", Operater).Column("Remark", "仓库驳回：" + Remark)
                    .Column("AuditState", "").AndWhere("BillNo", BillNo));
                APIUtility.OLAjaxReturnInfo(BillNo, "succeed", 0, context);
                return;
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context);
                return;
            }
        }
        /// <summary>
        /// 通知单实收返回实退数更新
        /// </summary>
        /// <param name="context"></param>
        protected void CheckReturnOrderNum(HttpContext context)
        {
            try
            {
                wsi_badReturnGoodsService returnGoodsServer = new wsi_badReturnGoodsService();
                wsi_badReturnGoods returnGoodsModel = new wsi_badReturnGoods();

                //请求参数
                string strData = context.Request["data"].ToString();
                // An empty list goes straight to the success reply.
                List<UpdateModelList> printgoods = JsonConvert.DeserializeObject<List<UpdateModelList>>(strData);

                foreach (UpdateModelList model in printgoods)
                {
                    // A missing F_RowId stops the loop, but rows already updated earlier in the
                    // list stay changed.
                    if (string.IsNullOrEmpty(model.F_RowId))
                    {
                        APIUtility.OLAjaxReturnInfo("", "字段【F_RowId】必填", HttpStatusCode.NotImplemented, context);
                        return;
                    }
                    // An unknown RowId is skipped without any error reply.
                    returnGoodsModel = returnGoodsServer.GetModel(ParamQuery.Instance().AndWhere("RowId", model.F_RowId), true) ?? new wsi_badReturnGoods();
                    if (!string.IsNullOrEmpty(returnGoodsModel.RowId))
                    {
                        // The stored Num is replaced by FBaseSumRetQty, not added to it.
                        int code = returnGoodsServer.Update(ParamUpdate.Instance().Column("Num", model.FBaseSumRetQty).AndWhere("RowId", returnGoodsModel.RowId));
                        // The log entry is written before the update result is checked, and it is
                        // marked successful whatever code was returned.
                        new sms_WorkOrderService().InsertKingdeeLog(returnGoodsModel.BillNo, "", JsonConvert.SerializeObject(model), "", JsonConvert.SerializeObject(model), "CheckReturnOrderNum", code, "", "更新退货通知单", true, "成功");

                        if (code <= 0)
                        {
                            APIUtility.OLAjaxReturnInfo("", "更新退货数量失败", HttpStatusCode.NotImplemented, context);
                            return;
                        }
                    }
                }
                // Success is reported only after every row has been processed.
                APIUtility.OLAjaxReturnInfo("", "succeed", 0, context, "CheckReturnOrderNum");
                return;
            }
            catch (Exception ex)
            {
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context);
                return;
            }

        }
    }
}
