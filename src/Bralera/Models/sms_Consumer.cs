using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Utils;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;

namespace Bralera.Models
{
    /// <summary>A consumer (member) of the mall (table sms_Consumer).</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string WeiXinBindMobile { get; set; }
        public string MicroOpenID { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string Deleted = "Deleted";
            public const string OpenID = "OpenID";
        }
    }

    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
        /// <summary>Whether points are on: sys_config IsOpenIntegral is "true".</summary>
        public bool CheckIsOpenIntegral()
        {
            return new sys_configService().GetField<bool>(ParamQuery.Instance().Select("SettingValue").AndWhere("SettingCode", "IsOpenIntegral"));
        }

        /// <summary>
        /// The consumer's usable coupons (state "0", not expired): those given to his mobile, and
        /// those of his ConsumerID when one is known; the soonest to expire first.
        /// </summary>
        public List<dynamic> GetCashCouponList(string mobile, string consumerID)
        {
            using (var db = Db.Context())
                return db.Sql("select ID,CouponCode,DealCode,CashCouponName,CashCouponMoney,UseToMoney,State,EndDate from sms_ClientCashCouponList"
                    + " where State='0' and EndDate>@0 and (ClientMobile=@1 or (@2<>'' and ConsumerID=@2)) order by EndDate",
                    DateTime.Now, mobile, consumerID ?? "").QueryMany<dynamic>();
        }

        /// <summary>
        /// Tells the consumer of a mall order (psi_retailsales) by mini-program message that his
        /// payment is in; 1 when WeChat took the message, 0 otherwise (no such order, no openid).
        /// </summary>
        public int SendShopWxPayMessage(string orderNum)
        {
            dynamic order;
            using (var db = Db.Context())
                order = db.Sql("select a.BillNo,a.PayMoeny,b.MicroOpenID from psi_retailsales a left join sms_Consumer b on b.ConsumerID=a.ConsumerID where a.BillNo=@0", orderNum).QuerySingle();
            if (order == null)
                return 0;
            var data = new Dictionary<string, string>
            {
                ["character_string1"] = (string)order.BillNo,
                ["amount2"] = Convert.ToDecimal(order.PayMoeny ?? 0m).ToString("0.00") + "元",
                ["time3"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm")
            };
            var answer = MiniProgram.SendSubscribeMessage(ZConfig.GetConfigString("MallWxAppID"), ZConfig.GetConfigString("MallWxAppSecret"),
                (string)order.MicroOpenID, ZConfig.GetConfigString("ShopPayTemplateID"), data);
            return (int)JObject.Parse(answer)["errcode"] == 0 ? 1 : 0;
        }
    }
}
