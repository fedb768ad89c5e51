/*
 * Books a WeChat repair order from request fields. It parses the optional goods list, finds or
 * creates the consumer by mobile and organize code, and turns the industry and service type codes
 * into their sys_code texts. It also checks an optional coupon against the total price and its
 * used state. Inside the try it creates the repair order with a "WX" key, then inserts the goods,
 * marks the coupon used and notifies the target users. The coupon is marked only after the order
 * is created, so a failed booking leaves it unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Web.WebAPI.API;
using Bralera.Utils;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Data;
using Bralera.Models;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// 提交工单
        /// </summary>
        protected void SubmitOrder(HttpContext context)
        {
            #region 参数

            var appRequest = context.Request;
            var mobile = appRequest["mobile"];//客户手机
            var serviceTime = appRequest["serviceTime"];//预约时间
            var remark = appRequest["remark"];//备注
            var serviceType = appRequest["serviceType"];//业务类型
            // A literal "undefined" sent as the remark is stored as an empty remark.
            if (!string.IsNullOrEmpty(remark) && remark == "undefined")
            {
                remark = "";
            }
            string brand = appRequest["brand"] ?? "";//品牌
            string industryCode = appRequest["industryCode"] ?? "";//行业
            string consumerName = appRequest["consumerName"] ?? "";//客户姓名
            var addressArea = appRequest["addressArea"];//省市
            var address = appRequest["address"];//详细地址
            string pUrls = appRequest["pUrls"] ?? "";//环境图片
            // totalPrice defaults to "0" because the coupon check parses it with decimal.Parse.
            // Non-numeric text throws there, which is before the try block.
            string totalPrice = appRequest["totalPrice"] ?? "0";//金额
            string appID = appRequest["APPID"] ?? "";
            //添加商品
            string goodsFormList = appRequest["goodsFormList"] ?? "";
            string couponCode = appRequest["couponCode"] ?? ""; //优惠券
            var goodslists = new List<sms_WXRepairGoods>();
            if (!string.IsNullOrWhiteSpace(goodsFormList))
            {
                // goodsFormList must be a JSON array of objects, and each element's fields are
                // read by name through dynamic access.
                var glist = (dynamic)JsonConvert.DeserializeObject(goodsFormList);
                foreach (var g in glist)
                {
                    // Each goods row gets new RowId and GoodNo values as 32-digit hex GUIDs ("N"
                    // format). productType is stored in BillNo, and quantity fills both quantity
                    // and InstallNum.
                    var goods = new sms_WXRepairGoods()
                    {
                        RowId = Guid.NewGuid().ToString("N"),
                        GoodNo = Guid.NewGuid().ToString("N"),
                        CreateDate = DateTime.Now,
                        CreatePerson = mobile,
                        UpdatePerson = mobile,
                        Remark = g.remark,
                        envImages = g.envImages,
                        images = g.images,
                        videos = g.videos,
                        BillNo = g.productType,
                        productName = g.productName,
                        serviceName = g.serviceName,
                        ServiceTime = g.serviceTime,
                        serviceVal = g.serviceVal,
                        quantity=g.quantity,
                        InstallNum=g.quantity,
                        DeviceNo=g.deviceNo
                    };
                    goodslists.Add(goods);
                }
            }
            var org = appRequest["organizeCode"] ?? "";
            string consumerID = "";
            // The consumer is matched on mobile and organize together, so the same mobile under
            // another organize code leads to a new consumer.
            var consumer = new sms_ConsumerService().GetDynamic(ParamQuery.Instance()
                .Select("ConsumerID,Name,Mobile").From("[dbo].[sms_Consumer]")
                .AndWhere("Mobile", mobile).AndWhere("organize", org), true);
            if(consumer==null)
            {
                sms_Consumer con = new sms_Consumer();
                con.Name = consumerName;
                con.Mobile = mobile;
                con.Deleted = false;
                // The new key is kept in consumerID because the coupon lookups below match on it.
                consumerID = con.ConsumerID = new sms_ConsumerService().GetModelKey(Core.Enum.KeyType.KeyString, "ConsumerID", "KH", "", 1);
                con.Address = address;
                // Area and address are joined with no separator; for example "GuangdongShenzhen"
                // plus "Road 1" gives "GuangdongShenzhenRoad 1".
                con.DetailAddress = addressArea + address;
                con.Status = "正常";
                con.Type = "1574"; //个人
                con.IsWeiXinUser = 1;
                con.CreateDate = DateTime.Now;
                con.CreatePerson = mobile;
                con.Organize = org;
                new sms_ConsumerService().InsertConsumer(new DbContext(), con, addressArea);
            }
            else
            {
                consumerID = consumer.ConsumerID;
            }
            #endregion

            #region 参数转换

            //行业
            var industryName = "";
            if (!string.IsNullOrEmpty(industryCode))
            {
                // industryName stays empty when no industryCode was sent; serviceTypeName below
                // follows the same rule.
                industryName = new sys_codeService().GetField<string>(ParamQuery.Instance()
                    .Select("Text").From("[dbo].[sys_code]").AndWhere("Code", industryCode));
            }

            //业务类型
            string serviceTypeName = string.Empty;
            if (!string.IsNullOrEmpty(serviceType))
            {
                serviceTypeName = new sys_codeService().GetField<string>(ParamQuery.Instance()
                    .Select("Text").From("[dbo].[sys_code]").AndWhere("Code", serviceType));
            }


            #endregion
            var buydate = appRequest["BuyDate"] ?? "";
            var api = new sms_WXRepairService();
            var goodsapi = new sms_WXRepairGoodsService();
            var web = new sys_WebMessageService();

            //优惠券金额
            var workOrder = new sms_WorkOrderService();
            var codeService = new sys_codeService();
            // The discount stays 0 when no coupon code is given or no coupon matches this mobile,
            // consumer and code. An unknown coupon code does not stop the booking.
            decimal CashCouponMoney = 0; 
            if (!string.IsNullOrWhiteSpace(couponCode))
            {
                var couponModel = new sms_ClientCashCouponListService().GetDynamic(ParamQuery.Instance() 
                    .AndWhere("ClientMobile", mobile)
                    .AndWhere("ConsumerID", consumerID)
                    .AndWhere("DealCode", couponCode)
                    , true);
                if (couponModel != null)
                {
                    //是否不满足满减金额
                    bool isfull = couponModel.UseToMoney > decimal.Parse(totalPrice);
                    if (isfull == true)
                    {
                        APIUtility.AjaxFail("0", "优惠券不满足满减!", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                    // State "2" is the value this method writes after a successful booking, so a
                    // coupon already marked that way is refused.
                    if (Convert.ToString(couponModel.State) == "2")
                    {
                        APIUtility.AjaxFail("0", "优惠券已使用!", HttpStatusCode.NotAcceptable, context);
                        return;
                    }
                    CashCouponMoney = couponModel.CashCouponMoney;
                }
            }

            try
            {
                var oldRepair = ParamQuery.Instance()
                    .Select("ID,Type,RepairOrder")
                    .From("sms_WXRepair")
                    .AndWhere("mobile", mobile)
                    .AndWhere("Type", serviceType)
                    .AndWhere("ServiceStatus", "0");
                var modelRepair = api.GetModel(oldRepair, true);
                // This "WX" key is the repair order number. It is returned to the client on
                // success and is used in the notification.
                var key = api.GetModelKey(Core.Enum.KeyType.KeyString, "RepairOrder", "WX");
                // A positive result counts as success and is also passed to InsertList together
                // with the goods rows.
                int rowAffected = api.RepairOrder(mobile, consumerName, consumerID, industryName, industryCode, addressArea, address, key, serviceTime, serviceType, serviceTypeName, remark, pUrls, totalPrice, org, couponCode,CashCouponMoney);
                    if (rowAffected > 0)
                    {
                        //添加
                        if (goodslists.Any())
                        {
                            goodsapi.InsertList(goodslists, rowAffected, org);
                        }
                        //使用优惠券
                        if (!string.IsNullOrWhiteSpace(couponCode))
                        {
                            // The coupon is read again and set to State 2 only after the repair
                            // order was recorded.
                            var couponModel = new sms_ClientCashCouponListService().GetDynamic(ParamQuery.Instance()
                                .AndWhere("ClientMobile", mobile)
                                .AndWhere("ConsumerID", consumerID)
                                .AndWhere("DealCode", couponCode),true);
                            if (couponModel != null)
                            {
                                new sms_ClientCashCouponListService().Update(ParamUpdate.Instance().Column("State", 2).AndWhere("ID", couponModel.ID));
                            }
                        }
                    //工作通知
                    var listTargetUser = web.GetTargetUser("WXWebMessageService", "", serviceTypeName);
                    var userstr = string.Empty;
                    if (listTargetUser.Count > 0)
                    {
                        for (int i = 0; i < listTargetUser.Count; i++)
                        {
                            userstr = userstr + listTargetUser[i].ToString() + ",";
                        }
                        var msginfo = new sys_WebMessage()
                        {
                            WorkOrderID = key,
                            Content = "【" + key + "】微信报单有新工单",
                            OrderType = serviceTypeName,
                            Url = "/sms/WXRepair/Index?id=",
                            CreateDate = DateTime.Now,
                            Title = "微信报单",
                            HasCheck = false,
                            ConsumerID = userstr.TrimEnd(',')
                        };
                        web.SendMsg(msginfo);
                    }
                }
                else
                {
                    APIUtility.AjaxFail("0", "预约失败!", HttpStatusCode.NotAcceptable, context);
                }
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(key), "操作成功",context);
            }
            catch (Exception ex)
            {
                // The failure is logged to app_error_log with a page tag, the mobile, the service
                // type name, the remark and the full exception text.
                var rows = new app_error_logService().Insert(ParamInsert.Instance()
                    .Column("targetpage", "微信报单," + serviceTypeName)
                    .Column("errortime", DateTime.Now)
                    .Column("errorlevel", mobile + "," + mobile)
                    .Column("stacktrace", serviceTypeName + "," + remark)
                    .Column("errormessage", ex.ToString()));
                APIUtility.AjaxFail("0", "预约失败!", HttpStatusCode.NotAcceptable, context);
            }


            // This block runs after the try/catch whatever its outcome, and it writes a failure
            // response when serviceType is empty.
            if (!string.IsNullOrEmpty(serviceType))
            {
                serviceTypeName = new sys_codeService().GetTextByCode(serviceType);
            }
            else
            {
                APIUtility.AjaxFail("0", "未获取业务类型，请刷新页面重或拨打客服热线下单!", HttpStatusCode.NotAcceptable, context);
            }
        }


    }
}
