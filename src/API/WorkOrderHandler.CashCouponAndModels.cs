/*
 * Checks a cash coupon for a work order and returns its amounts as JSON. CashCouponMoney reads
 * three request values and passes them to the consumer service for a check. If that check returns
 * "1", it loads the coupon row by its deal code and writes a success response; otherwise it writes
 * a failure response. The file also holds a dictionary lookup helper, a handler-reuse flag and
 * plain data classes for work order views, payment totals and pictures.
 */
using System.Web;
using System.Collections.Generic;
using System.Net;

using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;


namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 工单处理
    /// </summary>
    public partial class WorkOrderHandler : BaseHandler
    {
        /// <summary>
        /// 兑换现金券金额
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CashCouponMoney(SecureWorker user, HttpContext context)
        {
            string CashCouponCode = context.Request["CashCouponCode"];
            string ConsumerID = context.Request["ConsumerID"];
            string WorkOrderID = context.Request["WorkOrderID"];
            // All three values must be present; if any one is null or empty, the code skips the
            // service call and sends the fixed failure message below.
            if (!string.IsNullOrEmpty(CashCouponCode) && !string.IsNullOrEmpty(ConsumerID) && !string.IsNullOrEmpty(WorkOrderID))
            {
                string cashcoupondate = new sms_ConsumerService().GetCashcouponInfo(ConsumerID, WorkOrderID, CashCouponCode);
                // Only the exact string "1" counts as success; any other returned text is sent
                // back to the client as the failure message.
                if (cashcoupondate == "1")
                {
                    // Looks up the coupon whose DealCode equals the submitted code and selects
                    // only its two amount columns.
                    sms_ClientCashCouponList ClientCashCouponList = new sms_ClientCashCouponListService().GetModel(
                        ParamQuery.Instance().Select("CashCouponMoney,UseToMoney")
                        .AndWhere("DealCode", CashCouponCode), true);
                    // The JSON is built by string concatenation, so the decimals appear unquoted;
                    // for example, amounts 50 and 200 give
                    // {"CashCouponMoney":50,"UseToMoney":200}.
                    APIUtility.AjaxSuccess("{\"CashCouponMoney\":" + ClientCashCouponList.CashCouponMoney + ",\"UseToMoney\":" + ClientCashCouponList.UseToMoney + "}", "操作成功！", context);
                    return;
                }
                else
                {
                    APIUtility.AjaxFail("0", cashcoupondate, HttpStatusCode.NotAcceptable, context);
                    return;
                }
            }
            else
            {
                APIUtility.AjaxFail("0", "核销参数不可为空！", HttpStatusCode.NotAcceptable, context);
                return;
            }
        }

        /// <summary>
        /// Maps text through dir: null or empty text gives "", a known key gives its value, and an
        /// unknown key gives null; for example, "A" with {A:"x"} gives "x".
        /// </summary>
        public string change(string text, Dictionary<string, string> dir)
        {
            string value = "";
            if (!string.IsNullOrEmpty(text))
            {
                value = dir.ContainsKey(text) ? dir[text] : null;
            }
            return value;
        }

        /// <summary>
        /// Always false; under ASP.NET's IHttpHandler contract, this tells the runtime not to reuse
        /// one instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Pairs a work order view with untyped lists of materials, products and services, so each
        /// list can hold any row shape.
        /// </summary>
        public class MyWorkOrderView
        {
            public Bralera.Models.view_WorkOrder view_WorkOrder;

            public List<object> material;

            public List<object> product;

            public List<object> service;
        }
        /// <summary>
        /// 订单支付信息传输类
        /// </summary>
        public class MyPayMsg
        {
            /// <summary>
            /// 物料总价
            /// </summary>
            public decimal MaterialTotalMoney;
            /// <summary>
            /// 物料列表
            /// </summary>
            public List<object> MaterialList;
            /// <summary>
            /// 产品总价
            /// </summary>
            public decimal ProductTotalMoney;
            /// <summary>
            /// 产品列表
            /// </summary>
            public List<object> ProductList;
        }
        /// <summary>
        /// 工单图片信息
        /// </summary>
        public class OrderPictures
        {
            /// <summary>
            /// 图片信息
            /// </summary>
            public List<PictureInfo> InfoList;
        }
        /// <summary>
        /// 图片地址
        /// </summary>
        public class PictureInfo
        {
            /// <summary>
            /// 订单编号
            /// </summary>
            public string FBillNo;
            /// <summary>
            /// 图片名称
            /// </summary>
            public string FPictureName;
            /// <summary>
            /// 图片ID
            /// </summary>
            public string FileId;
        }
    }
}
