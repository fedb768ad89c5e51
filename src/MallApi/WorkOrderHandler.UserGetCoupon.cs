/*
 * Handles a request in which a logged-in mobile number claims one or more coupons. The
 * organizeCode and couponId lists are paired by position. For each pair, the consumer with that
 * mobile in that store is looked up, and created if absent. The named coupon is then issued to
 * that consumer through AddCashCouponUtil. The reply is a success or failure message written by
 * APIUtility.
 */
using System;
using Bralera.Core;
using Bralera.Data;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core.Enum;
using Bralera.Web.WebAPI.API;
using System.Web;
using System.Net;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        /// <summary>
        /// 领取优惠券
        /// </summary>
        protected void UserGetCoupon(HttpContext context)
        {
            // Any exception thrown by a lookup, insert or conversion below is caught, and its
            // message is returned as a failure with status NotAcceptable.
            try
            {
                #region 参数
                var mobile = context.Request["Mobile"];
                if (string.IsNullOrWhiteSpace(mobile))
                {
                    APIUtility.AjaxFail("0", "请先登录后领取", HttpStatusCode.NotAcceptable, context);
                    return;
                }

                var organizeCodeStr = context.Request["organizeCode"] ?? "";
                // When organizeCode is missing or blank, the list holds a single empty string, so
                // exactly one couponId is expected and the consumer is matched on an empty store
                // code.
                string[] organizeCodes = new string[] { "" };
                if (!string.IsNullOrWhiteSpace(organizeCodeStr))
                {
                    organizeCodes = organizeCodeStr.Split(',');
                }

                var couponId = context.Request["couponId"];
                if (string.IsNullOrWhiteSpace(couponId))
                {
                    APIUtility.AjaxFail("0", "请选择要领取得优惠券", HttpStatusCode.NotAcceptable, context);
                    return;
                }

                var couponIds = couponId.Split(',');
                // The lists must be the same length because index i of one pairs with index i of
                // the other. For example, organizeCode "A,B" with couponId "7,9" gives coupon 7 in
                // store A and coupon 9 in store B. A count mismatch rejects the request before
                // anything is written.
                if (organizeCodes.Length != couponIds.Length)
                {
                    APIUtility.AjaxFail("0", "参数错误", HttpStatusCode.NotAcceptable, context);
                    return;
                }
                #endregion

                for (int i = 0; i < organizeCodes.Length; i++)
                {
                    //判断是否有此客户
                    var item = new sms_ConsumerService().GetDynamic(ParamQuery.Instance()
                    .Select("ConsumerID,Name,Mobile")
                    .From("[dbo].[sms_Consumer]")
                    .AndWhere("Mobile", mobile)
                    .AndWhere("organize", organizeCodes[i]), true);

                    #region 增加客户

                    // customerid holds either the existing consumer's ID or the newly generated
                    // one, so the coupon below is always tied to the consumer for this store.
                    string customerid = string.Empty;
                    if (item == null)
                    {
                        //自动新客户
                        sms_Consumer entityConsumer = new sms_Consumer();
                        entityConsumer.Name = mobile;
                        entityConsumer.Mobile = mobile;
                        entityConsumer.Deleted = false;
                        // The new key is assigned to both the entity and customerid in one step.
                        // Both Name and Mobile are set to the mobile number.
                        customerid = entityConsumer.ConsumerID = new sms_ConsumerService().GetModelKey(KeyType.Guid, "ConsumerID", "KH", "", 1);
                        entityConsumer.Status = "正常";
                        entityConsumer.Type = "1574";
                        entityConsumer.IsWeiXinUser = 1;
                        entityConsumer.CreateDate = DateTime.Now;
                        entityConsumer.CreatePerson = mobile;
                        entityConsumer.Organize = organizeCodes[i];//门店


                        DbContext dbcontext = new DbContext();
                        var resultConsumer = new sms_ConsumerService().InsertConsumer(dbcontext, entityConsumer);
                    }
                    else
                    {
                        customerid = item.ConsumerID;
                    }
                    #endregion

                    #region 插入我的优惠券

                    // A blank coupon id at this position skips issuing, but the consumer lookup or
                    // creation above has still happened.
                    if (!string.IsNullOrWhiteSpace(couponIds[i]))
                    {
                        //积分兑换流水号
                        string Code = new sms_CashCouponService().GetChargeCode();
                        // Only a coupon row with DeleteFlag 0 is matched. Its fields are passed to
                        // AddCashCouponUtil mostly as strings, with Months converted to an int,
                        // together with the Code from GetChargeCode.
                        dynamic ccouponitem = new sms_CashCouponService().GetDynamic(ParamQuery.Instance()
                    .AndWhere("ID", couponIds[i])
                    .AndWhere("DeleteFlag", 0), true);
                        //新增收银券
                        new sms_ConsumerService().AddCashCouponUtil(ccouponitem.ID + "", ccouponitem.CouponName + "", "0", "0", Convert.ToInt32(ccouponitem.Months), "", ccouponitem.CouponMoney + "", mobile, ccouponitem.CouponCode, ccouponitem.UseToMoney + "", Code, customerid);
                    }
                    #endregion

                }


                // Success is reported only after every pair has been processed.
                APIUtility.AjaxSuccess(null, "操作成功", context);
            }
            catch (Exception e)
            {
                APIUtility.AjaxFail("0", e.Message, HttpStatusCode.NotAcceptable, context);
            }
        }
    }
}
