/*
 * Handles the payment side of repair reports and package sales: quoting what a repair order owes,
 * starting a WeChat payment for it, recording an offline choice, or charging it to the customer's
 * stored balance. The repair endpoints each load one sms_WXRepair by its RepairOrder number and
 * branch on IsPay and totalPrice, with null read as false or zero. The package endpoints first
 * resolve a consumer code from the mobile and address fields, then create a sales order through
 * SetShopOrderList. PayMicroTaoCanInfo later prices a sales order found by BillNo. The three
 * WeChat payment paths follow one pattern: the amount times 100 as an int, a payment package from
 * the service, and that package flattened into a JSON object with orderNum added.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.API
{
    public partial class SellTaoCanHandler : BaseHandler
    {

        /// <summary>
        /// Replies with the repair order's due amount and the customer's remaining stored balance;
        /// both stay 0 when the order is missing or has no mobile, so a missing order and a zero
        /// amount give the same reply.
        /// </summary>
        public void GetUserPayMoney(SecureWorker user, HttpContext context)
        {
            string repairOrder = context.Request["orderNum"];
            string openId = context.Request["openid"];

            decimal AmountLess = 0M;
            decimal totalPrice = 0M;
            sms_WXRepairService WxSer = new sms_WXRepairService();
            sms_WXRepair wxModel = WxSer.GetModel(ParamQuery.Instance().Select("*").AndWhere("RepairOrder", repairOrder), true);

            if (wxModel != null && !string.IsNullOrEmpty(wxModel.Mobile))
            {
                sms_MoneyStorageService MonSer = new sms_MoneyStorageService();
                // The balance is looked up by the repair record's mobile with an empty second
                // argument; a null result leaves AmountLess at 0.
                var userLess = MonSer.GetAmountLess(wxModel.Mobile, "");
                if (userLess != null)
                {
                    AmountLess = userLess.AmountLess;
                }
                // A null totalPrice counts as 0.
                totalPrice = wxModel.totalPrice.GetValueOrDefault(0);
            }
            var returnObj = new
            {
                DueMoney = totalPrice,
                AmountLess = AmountLess
            };

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(returnObj), "操作成功！", context);
        }


        /// <summary>
        /// 提交工单信息,获取支付金额
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubmitWXRepairOrder(SecureWorker user, HttpContext context)
        {
            // Multiplier applied to totalPrice below before the amount goes into the payment
            // package.
            int WxAppPrice = 100;


            string repairOrder = context.Request["RepairOrder"];
            string openId = context.Request["openid"];
            var service = APIUtility.GetWXInstance();

            string userIp = context.Request.UserHostAddress;
            if (userIp.StartsWith("::"))
                userIp = "127.0.0.1";

            // A null or empty RepairOrder fails here, before any database lookup.
            if (string.IsNullOrEmpty(repairOrder))
            {
                APIUtility.AjaxFail("0", "微信报单编码不能为空！", HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                sms_WXRepairService WxSer = new sms_WXRepairService();
                // Every column is read, because Remark is the payment description and totalPrice
                // is the amount.
                sms_WXRepair wxModel = WxSer.GetModel(ParamQuery.Instance().Select("*").AndWhere("RepairOrder", repairOrder), true);
                int pay_total_fee = 0;

                if (wxModel == null)
                {
                    APIUtility.AjaxFail("0", "微信报单不存在！", HttpStatusCode.NotAcceptable, context);
                }
                else if (wxModel.totalPrice > 0M)
                {
                    // Convert.ToInt32 on a decimal rounds to the nearest integer with halves going
                    // to even, e.g. 12.34 × 100 gives 1234, 12.345 × 100 = 1234.5 gives 1234 and
                    // 12.355 × 100 = 1235.5 gives 1236.
                    pay_total_fee = Convert.ToInt32(wxModel.totalPrice * WxAppPrice);//物品总价格
                    // The record's Remark is the payment description and the repair order number
                    // is the payment's order number.
                    var payPackage = service.GetWXPayPackage(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey, wxModel.Remark, repairOrder, pay_total_fee, userIp, AppSettingConfigGet.GetCallBackUrl(), openId);

                    string returnJson = "{";

                    // isFirst keeps the comma off the first pair, so the output reads
                    // "k1":"v1","k2":"v2"; every value, numeric or not, is written as a quoted
                    // string through ToString.
                    bool isFirst = true;
                    foreach (var key in payPackage.Keys)
                    {
                        if (!isFirst)
                            returnJson += ",";

                        returnJson += "\"" + key.ToString() + "\":\"" + payPackage[key].ToString() + "\"";
                        isFirst = false;
                    }
                    // orderNum is added after the package keys so the client can tie the payment
                    // back to its repair order.
                    returnJson += ",\"orderNum\":\"" + repairOrder + "\"";
                    returnJson += "}";

                    APIUtility.AjaxSuccess(returnJson, "操作成功", context);

                }
                else
                {
                    // Reached when totalPrice is null or 0, because a lifted comparison with null
                    // is false; it replies success with "1" and builds no payment.
                    APIUtility.AjaxSuccess("1", "操作成功", context);
                }
            }
        }

        /// <summary>
        /// 提交订单信息并通知反馈信息
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubmitTaoCanInfo(SecureWorker user, HttpContext context)
        {
            string mobile = context.Request["Mobile"];
            string name = context.Request["Name"] ?? "";//收货人姓名

            string province = context.Request["Province"] ?? ""; //省份
            string city = context.Request["City"] ?? "";//地市
            string area = context.Request["Area"] ?? "";//区县
            string receivingAddress = string.IsNullOrEmpty(context.Request["ReceivingAddress"]) ? "" : context.Request["ReceivingAddress"];//收货地址
            string Organize = GetUseNetPort("Organize");
            string OrganizeName = GetUseNetPort("OrganizeName");

            string productCode = context.Request["productCode"];//套餐套码 rows 里面有 id  salePrice bussKind 
            string isPointStock = context.Request["isPointStock"] ?? ""; //是否低耗料套餐，这个是预留字段，先不动，
            string OrderPeopleName = context.Request["OrderPeopleName"];
            string beinviteWorkerNo = string.IsNullOrEmpty(context.Request["TaoBaoTradeNo"]) ? "" : context.Request["TaoBaoTradeNo"];//页面传过来的邀请人手机号，对协议客户无效
            string TuiJianWorkerID = string.IsNullOrEmpty(context.Request["TuiJianWorkerID"]) ? "" : context.Request["TuiJianWorkerID"];//页面传过来的推荐人ID，对自己的协议客户有效,对其他客户无效
            #region 新 通过用户id生成 客户id


            // The consumer code comes from the mobile number, name and address, together with the
            // organisation read through GetUseNetPort, before the order is created.
            string ConsumerCode = new sms_ConsumerService().IsExsitMobileAddConsumer(mobile, name, province, city, area, receivingAddress, Organize, OrganizeName);
            #endregion

            // Pay type is fixed to "102" and the last two arguments are empty, where
            // SubmitMicroTaoCanInfo passes its device number and remark; the inviter value is read
            // from the TaoBaoTradeNo field.
            string shopOrderNo = new psi_salesOrderService().SetShopOrderList(productCode, isPointStock, Organize,

                                                                                ConsumerCode, "102", OrderPeopleName, beinviteWorkerNo, TuiJianWorkerID, "", "");

            if (!string.IsNullOrEmpty(shopOrderNo))
            {
                // Success replies only "1"; the created order number is not returned, unlike
                // SubmitMicroTaoCanInfo.
                APIUtility.AjaxSuccess("1", "操作成功！", context);

            }
            else
            {
                APIUtility.AjaxFail("0", "该购买套餐失败，请联系管理员!", HttpStatusCode.NotImplemented, context);
            }
        }
        /// <summary>
        /// 小程序下单的时候
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void SubmitMicroTaoCanInfo(SecureWorker user, HttpContext context)
        {
            string mobile = context.Request["Mobile"];
            string name = context.Request["Name"] ?? "";//收货人姓名

            string province = context.Request["Province"] ?? ""; //省份
            string city = context.Request["City"] ?? "";//地市
            string area = context.Request["Area"] ?? "";//区县
            string receivingAddress = string.IsNullOrEmpty(context.Request["ReceivingAddress"]) ? "" : context.Request["ReceivingAddress"];//收货地址
            string Organize = GetUseNetPort("Organize");
            string OrganizeName = GetUseNetPort("OrganizeName");

            string productCode = context.Request["productCode"];//套餐套码 rows 里面有 id  salePrice bussKind 
            string payType = context.Request["paytype"]; //购买方式
            string isPointStock = string.IsNullOrEmpty(context.Request["isPointStock"]) ? "" : context.Request["isPointStock"];  //预留字段，是否低能料套餐
            string OrderPeopleName = string.IsNullOrEmpty(context.Request["OrderPeopleName"]) ? "" : context.Request["OrderPeopleName"];//客户意向姓名
            string beinviteWorkerNo = string.IsNullOrEmpty(context.Request["TaoBaoTradeNo"]) ? "" : context.Request["TaoBaoTradeNo"];//页面传过来的邀请人手机号，对协议客户无效
            // The logged-in worker's code goes in the slot where SubmitTaoCanInfo passes the
            // referrer ID.
            var WorkCode = user.WorkerCode;
            // The "0" default applies only when DeviceNO is absent; an empty value is passed on as
            // empty.
            string DeviceNO = context.Request["DeviceNO"] ?? "0";//设备绑定串码
            string ConsumerID = string.IsNullOrEmpty(context.Request["ConsumerID"]) ? "" : context.Request["ConsumerID"];//客户编码，有这个则用，没有则通过IsExsitMobileAddConsumer 来生成

            string Remark = string.IsNullOrEmpty(context.Request["Remark"]) ? "" : context.Request["Remark"];//备注
            #region 新 通过用户id生成 客户id


            // A supplied ConsumerID is used as it is; only when it is missing or empty is one
            // resolved from the mobile and address fields.
            if (string.IsNullOrEmpty(ConsumerID))
            {
                ConsumerID = new sms_ConsumerService().IsExsitMobileAddConsumer(mobile, name, province, city, area, receivingAddress, Organize, OrganizeName);
            }
            #endregion
            string shopOrderNo = new psi_salesOrderService().SetShopOrderList(productCode, isPointStock, Organize, ConsumerID, payType, OrderPeopleName,
                                                                                 beinviteWorkerNo, WorkCode, DeviceNO, Remark);

            if (!string.IsNullOrEmpty(shopOrderNo))
            {
                // The order number is wrapped in quotes so the reply data is a JSON string, e.g.
                // abc becomes "abc".
                APIUtility.AjaxSuccess("\"" + shopOrderNo + "\"", "操作成功！", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "该购买套餐失败，请联系管理员!", HttpStatusCode.NotImplemented, context);
            }
        }

        /// <summary>
        /// 选择线下支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void PayOfflineWorkSheet(SecureWorker user, HttpContext context)
        {
            string repairOrder = context.Request["orderNum"];
            string openId = context.Request["openid"];

            sms_WXRepairService WxSer = new sms_WXRepairService();
            sms_WXRepair wxModel = WxSer.GetModel(ParamQuery.Instance().Select("*").AndWhere("RepairOrder", repairOrder), true);
            // A missing record fails before the paid check is made.
            if (wxModel == null)
            {
                APIUtility.AjaxFail("0", "微信报单不存在！", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // A null IsPay counts as unpaid.
            if (wxModel.IsPay.GetValueOrDefault(false))
            {
                APIUtility.AjaxFail("1", "该报单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
                return;
            }
            else
            {
                // Only the ispay flag and the PayType text change. ispay is written as 0, so the
                // record still reads unpaid, and the reply data is the number of rows updated.
                int updateResult = WxSer.Update(ParamUpdate.Instance().Column("ispay", 0).Column("PayType", "线下支付").AndWhere("RepairOrder", repairOrder));
                APIUtility.AjaxSuccess(updateResult.ToString(), "操作成功，师傅将上门服务完成后进行收费！", context);
            }

        }





        /// <summary>
        /// 工单保养滤芯费用微信支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void PayUserWorkSheet(SecureWorker user, HttpContext context)
        {
            // Uses the WX app instance with an empty argument, unlike the GetWXInstance used by
            // SubmitWXRepairOrder.
            var service = APIUtility.GetWXAppInstance("");

            string userIp = context.Request.UserHostAddress;
            if (userIp.StartsWith("::"))
                userIp = "127.0.0.1";
            string repairOrder = context.Request["orderNum"];
            string openId = context.Request["openid"];

            sms_WXRepairService WxSer = new sms_WXRepairService();
            // A missing record becomes an empty model. It passes the paid check and, having no
            // totalPrice, gets the amount error reply rather than a not-found reply.
            sms_WXRepair wxModel = WxSer.GetModel(ParamQuery.Instance().Select("*").AndWhere("RepairOrder", repairOrder), true) ?? new sms_WXRepair();
            if (wxModel.IsPay.GetValueOrDefault(false))
            {
                APIUtility.AjaxFail("1", "该报单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
                return;
            }
            else
            {
                if (wxModel.totalPrice.GetValueOrDefault(0) > 0)
                {
                    // Same ×100 scaling and rounding as SubmitWXRepairOrder, with a fixed
                    // description text in place of the record's Remark.
                    int pay_total_fee = Convert.ToInt32(wxModel.totalPrice.GetValueOrDefault(0) * 100);//物品总价格
                    var payPackage = service.GetWXPayPackage(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey, "保养滤芯费用支付", repairOrder, pay_total_fee, userIp, AppSettingConfigGet.GetCallBackUrl(), openId);
                    string returnJson = "{";

                    bool isFirst = true;
                    // Flattened the same way as in SubmitWXRepairOrder, with orderNum appended
                    // last.
                    foreach (var key in payPackage.Keys)
                    {
                        if (!isFirst)
                            returnJson += ",";

                        returnJson += "\"" + key.ToString() + "\":\"" + payPackage[key].ToString() + "\"";
                        isFirst = false;
                    }
                    returnJson += ",\"orderNum\":\"" + repairOrder + "\"";
                    returnJson += "}";
                    APIUtility.AjaxSuccess(returnJson, "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxFail("1", "费用金额有问题", HttpStatusCode.NotImplemented, context);
                }
            }

        }

        /// <summary>
        /// 使用账户余额进行支付 
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void PayLeftMoneyWorkSheet(SecureWorker user, HttpContext context)
        {
            string repairOrder = context.Request["orderNum"];
            string openId = context.Request["openid"];

            sms_WXRepairService WxSer = new sms_WXRepairService();
            // As in PayUserWorkSheet, a missing record becomes an empty model.
            sms_WXRepair wxModel = WxSer.GetModel(ParamQuery.Instance().Select("*").AndWhere("RepairOrder", repairOrder), true) ?? new sms_WXRepair();
            if (wxModel.IsPay.GetValueOrDefault(false))
            {
                APIUtility.AjaxFail("1", "该报单已经支付，请误重新支付", HttpStatusCode.NotImplemented, context);
                return;
            }
            else
            {
                int updateResult = 0;
                // An empty model has no RepairOrder, so nothing is charged and the reply is
                // success with "0".
                if (wxModel != null && !string.IsNullOrEmpty(wxModel.RepairOrder))
                {
                    // The balance charge is handed off: the record's mobile, its totalPrice (null
                    // read as 0), its order number and the record itself go to
                    // ConsumerBaoYangMoneyUpdate, and its integer result becomes the reply data.
                    updateResult = new sms_ConsumerPrestoreMapService().ConsumerBaoYangMoneyUpdate(null, wxModel.Mobile, "", wxModel.totalPrice.GetValueOrDefault(0), wxModel.RepairOrder, wxModel, null);
                }
                APIUtility.AjaxSuccess(updateResult.ToString(), "操作成功", context);
            }
        }
        /// <summary>
        /// 提交小程序的订单后，进入微信支付
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void PayMicroTaoCanInfo(SecureWorker user, HttpContext context)
        {
            // Sales order payments use the mall app instance, not the instances used for repair
            // orders.
            var service = APIUtility.GetWXMallAppInstance();
            //客户端IP

            string userIp = context.Request.UserHostAddress;
            if (userIp.StartsWith("::"))
                userIp = "127.0.0.1";
            string orderNo = context.Request["orderNum"];

            //返回获取到的用户openId
            string openId = context.Request["openid"];
            //根据订单号获取订单及商品名称
            psi_salesOrder orderModel = new psi_salesOrderService().GetModel(ParamQuery.Instance().Select("*").AndWhere("BillNo", orderNo), true);
            // Only GoodName is read, from the single goods row GetModel returns for the order, and
            // it becomes the payment description.
            psi_salesOrderGoods goodModel = new psi_salesOrderGoodsService().GetModel(ParamQuery.Instance().Select("GoodName").AndWhere("BillNo", orderNo), true);

            int pay_total_fee = 0;
            // A null PayMoeny compares as not greater than 0, so it takes the amount error branch.
            if (orderModel.PayMoeny > 0)
            {
                // Same ×100 conversion and rounding as the repair payments, e.g. 99.90 gives 9990.
                pay_total_fee = Convert.ToInt32(orderModel.PayMoeny.GetValueOrDefault(0) * 100);
                //物品总价格
                var payPackage = service.GetWXPayPackage(AppSettingConfigGet.WxSupplyID, AppSettingConfigGet.WxSupplyKey, goodModel.GoodName, orderNo, pay_total_fee, userIp,

                                                        AppSettingConfigGet.GetCallBackUrl(), openId);
                string returnJson = "{";
                bool isFirst = true;
                // The package keys and values become quoted JSON pairs as in the repair payment
                // methods, followed by the sales order number as orderNum.
                foreach (var key in payPackage.Keys)
                {
                    if (!isFirst)
                        returnJson += ",";


                    returnJson += "\"" + key.ToString() + "\":\"" + payPackage[key].ToString() + "\"";
                    isFirst = false;
                }
                returnJson += ",\"orderNum\":\"" + orderNo + "\"";
                returnJson += "}";
                APIUtility.AjaxSuccess(returnJson, "操作成功", context);

            }
            else
            {
                APIUtility.AjaxFail("1", "费用金额有问题", HttpStatusCode.NotImplemented, context);
            }
        }
        /// <summary>
        /// 获取套餐类型
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetTaoCanTypeList(SecureWorker user, HttpContext context)
        {
            //资费类型
            var tempMan = new sys_codeService().GetValueTextListByParentCodeNoNull("732");
            // Returns the codes whose parent code is "732", serialized with Json.NET directly
            // rather than with JsonAllStringConvert.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(tempMan), "操作成功！", context);

        }
        /// <summary>
        /// 获取滤芯套餐列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetCaoTanList(SecureWorker user, HttpContext context)
        {
            // brand and usedtype are passed on without checks and are null when absent from the
            // request.
            string brand = context.Request["brand"];
            string usedtype = context.Request["usedtype"];
            //获取滤芯套餐包
            var returndata = new sms_materialService().GetPackageList(brand, usedtype);

            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(returndata), "操作成功！", context);
        }
    }
}
