using System;
using Bralera.Core;
using Bralera.Data;
using System.Collections.Generic;
using System.Linq;
using Bralera.Utils;
using Newtonsoft.Json.Linq;
using Stubs.WeChat;

namespace Bralera.Models
{
    /// <summary>A consumer (customer) of the agents and technicians (table sms_Consumer); Deleted marks removed ones;
    /// his addresses are sms_ConsumerAddress rows.</summary>
    public class sms_Consumer
    {
        public string ConsumerID { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string Tel { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Province { get; set; }
        public string ProvinceName { get; set; }
        public string City { get; set; }
        public string CityName { get; set; }
        public string Town { get; set; }
        public string TownName { get; set; }
        public string Zone { get; set; }
        public string ZoneName { get; set; }
        public string Community { get; set; }
        public string CommunityName { get; set; }
        public string DetailAddress { get; set; }
        public string Area { get; set; }
        public bool Deleted { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
        public string UpdatePerson { get; set; }
        public DateTime? UpdateDate { get; set; }
        public int ConsumerIntegral { get; set; }
        public string WeiXinBindMobile { get; set; }
        public string MicroOpenID { get; set; }
        public string Organize { get; set; }
        public string OrganizeName { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string Deleted = "Deleted";
            public const string OpenID = "OpenID";
            public const string ConsumerID = "ConsumerID";
    }
        public string Phone { get; set; }
        public string SpareMobile { get; set; }
        public string RVPerson { get; set; }
        public string Address { get; set; }
        public int? IsWeiXinUser { get; set; }
    }

    public class sms_ConsumerService : ServiceBase<sms_Consumer>
    {
        /// <summary>
        /// The ConsumerID of the (not deleted) consumer with this mobile; a consumer not there yet
        /// is created (ConsumerID KHyymmdd#####) with the address as his first address. "" when
        /// the mobile is empty.
        /// </summary>
        public string IsExsitMobileAddConsumer(string mobile, string name, string province, string city, string area, string address, string organize, string organizeName)
        {
            if (string.IsNullOrWhiteSpace(mobile))
                return "";
            var consumer = GetModel(ParamQuery.Instance().Select("ConsumerID").AndWhere("Mobile", mobile).AndWhere("Deleted", 0).OrderBy("CreateDate"));
            if (consumer != null)
                return consumer.ConsumerID;
            var consumerID = StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
            var now = DateTime.Now;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("insert into sms_Consumer (ConsumerID,Name,Mobile,Province,City,Area,DetailAddress,Organize,OrganizeName,Deleted,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10)",
                    consumerID, name, mobile, province, city, area, address, organize, organizeName, 0, now).Execute();
                db.Sql("insert into sms_ConsumerAddress (ConsumerID,Name,Mobile,Province,City,Area,DetailAddress,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7)",
                    consumerID, name, mobile, province, city, area, address, now).Execute();
                db.Commit();
            }
            return consumerID;
        }
        /// <summary>
        /// Saves a new consumer on the given context (a context of its own when null); area is the
        /// region text the consumer's Area takes when it has none. Rows written.
        /// </summary>
        public int InsertConsumer(IDbContext db, sms_Consumer consumer, string area = "")
        {
            if (string.IsNullOrEmpty(consumer.Area) && !string.IsNullOrEmpty(area))
                consumer.Area = area;
            if (db != null)
                return db.Insert(TableName, consumer).AutoMap().Execute();
            using (var own = Db.Context())
                return own.Insert(TableName, consumer).AutoMap().Execute();
        }

        /// <summary>Saves an address of a consumer (table sms_ConsumerAddress); its new ID, 0 when nothing was written.</summary>
        public int InsertInfo(sms_ConsumerAddress address)
        {
            using (var db = Db.Context())
                return InsertInfo(db, address);
        }

        /// <summary>As InsertInfo(address), on the given context (a context of its own when null).</summary>
        public int InsertInfo(IDbContext db, sms_ConsumerAddress address)
        {
            if (db == null)
                return InsertInfo(address);
            if (db.Insert("sms_ConsumerAddress", address).AutoMap("ID").Execute() <= 0)
                return 0;
            return RowMapper.ConvertTo<int>(db.Scalar("select SCOPE_IDENTITY()", null));
        }

        /// <summary>The most consumers one WeChat account (openid) may be bound to.</summary>
        public const int MaxWeiXinConsumers = 5;

        /// <summary>
        /// Binds the WeChat account (openid, unionId) to the consumer with this mobile; a mobile no
        /// consumer has yet is registered as a new consumer named name. 1 when bound, 0 when it was
        /// bound already, -1 when the account is bound to MaxWeiXinConsumers other consumers, -2 when
        /// the database refused.
        /// </summary>
        public int UpdateConsumerWeiXin(string mobile, string openid, string name, string unionId)
        {
            try
            {
                using (var db = Db.Context())
                {
                    if (db.Sql("select count(*) from sms_Consumer where OpenID=@0 and Mobile<>@1 and Deleted=0", openid ?? "", mobile ?? "").QuerySingle<int>() >= MaxWeiXinConsumers)
                        return -1;
                    var consumer = db.Sql("select ConsumerID,OpenID from sms_Consumer where Mobile=@0 and Deleted=0", mobile ?? "").QuerySingle();
                    var now = DateTime.Now;
                    if (consumer == null)
                    {
                        var consumerID = StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                        return db.Sql("insert into sms_Consumer (ConsumerID,Name,Mobile,OpenID,Unionid,IsWeiXinUser,WeiXinBindMobile,BindCreateDate,Deleted,CreateDate) values (@0,@1,@2,@3,@4,1,@2,@5,0,@5)",
                            consumerID, name, mobile, openid, unionId, now).Execute() > 0 ? 1 : 0;
                    }
                    if ((string)consumer.OpenID == openid)
                        return 0;
                    return db.Sql("update sms_Consumer set OpenID=@0,Unionid=@1,IsWeiXinUser=1,WeiXinBindMobile=@2,BindCreateDate=@3 where Mobile=@2 and Deleted=0",
                        openid, unionId, mobile, now).Execute() > 0 ? 1 : 0;
                }
            }
            catch (System.Data.Common.DbException)
            {
                return -2;
            }
        }

        /// <summary>Unbinds the WeChat account openid from the consumers with this mobile. Rows changed.</summary>
        public int RemoveConsumerWeiXin(string mobile, string openid, string name)
        {
            return Update(ParamUpdate.Instance().Column("OpenID", null).Column("Unionid", null).Column("IsWeiXinUser", 0)
                .AndWhere("Mobile", mobile ?? "").AndWhere("OpenID", openid ?? "").AndWhere("Deleted", 0));
        }
        /// <summary>The key other systems send with points changes (sys_config IntegralKey); null when not set.</summary>
        public string GetIntegralKey()
        {
            using (var db = Db.Context())
                return db.Sql("select SettingValue from sys_config where SettingCode=@0", "IntegralKey").QuerySingle<string>();
        }

        /// <summary>
        /// Gives a consumer a coupon: a row of sms_ClientCashCouponList valid for months months from
        /// now; amounts that are no number stay empty. The rows written.
        /// </summary>
        public int AddCashCouponUtil(string cashCouponID, string cashCouponName, string clientID, string state, int months, string openID,
            string cashCouponMoney, string clientMobile, string couponCode, string useToMoney, string dealCode, string consumerID)
        {
            return new sms_ClientCashCouponListService().Insert(ParamInsert.Instance()
                .Column("CashCouponID", cashCouponID)
                .Column("CashCouponName", cashCouponName)
                .Column("ClientID", clientID)
                .Column("State", state)
                .Column("EndDate", DateTime.Now.AddMonths(months))
                .Column("OpenID", openID)
                .Column("CashCouponMoney", Amount(cashCouponMoney))
                .Column("ClientMobile", clientMobile)
                .Column("CouponCode", couponCode)
                .Column("UseToMoney", Amount(useToMoney))
                .Column("DealCode", dealCode)
                .Column("ConsumerID", consumerID)
                .Column("CreateDate", DateTime.Now));
        }

        internal static decimal? Amount(string text)
        {
            return decimal.TryParse(text, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : (decimal?)null;
        }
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
        private static ParamInsert InsertOf(object model, params string[] skip)
        {
            var insert = ParamInsert.Instance();
            foreach (var prop in model.GetType().GetProperties())
                if (Array.IndexOf(skip, prop.Name) < 0 && prop.GetValue(model) != null)
                    insert.Column(prop.Name, prop.GetValue(model));
            return insert;
        }

        /// <summary>
        /// "1" when the consumer's cash coupon (code: its DealCode) may be used on the order: it
        /// exists, is his, is unused and not expired, and fits the order where its rule (RuleNo =
        /// its CouponCode) names repair types (Sms_CashCouponRepairTypeMap) or brands of the
        /// order's products (Sms_CashCouponBrandMap); else why not.
        /// </summary>
        public string GetCashcouponInfo(string consumerId, string workOrderId, string code)
        {
            var coupon = new sms_ClientCashCouponListService().GetDynamic(ParamQuery.Instance().AndWhere("DealCode", code ?? ""));
            if (coupon == null)
                return "代金券不存在";
            if (!string.IsNullOrEmpty((string)coupon.ConsumerID) && (string)coupon.ConsumerID != consumerId)
                return "代金券不属于该用户";
            if (Convert.ToString(coupon.State) != "0")
                return "代金券已使用";
            if (coupon.EndDate != null && Convert.ToDateTime(coupon.EndDate) < DateTime.Now)
                return "代金券已过期";
            using (var db = Db.Context())
                if (db.Sql("select count(*) from sms_WorkOrder W where W.WorkOrderID=@0 and ((exists (select 1 from Sms_CashCouponRepairTypeMap where RuleNo=@1)"
                    + " and not exists (select 1 from Sms_CashCouponRepairTypeMap where RuleNo=@1 and RepairType=W.RepairType)) or (exists (select 1 from Sms_CashCouponBrandMap where RuleNo=@1)"
                    + " and not exists (select 1 from Sms_CashCouponBrandMap B join sms_WorkOrderProducts P on P.Brand=B.Brand where B.RuleNo=@1 and P.BillNo=W.WorkOrderID)))",
                    workOrderId ?? "", (string)coupon.CouponCode ?? "").QuerySingle<int>() > 0)
                    return "代金券不适用于该工单";
            return "1";
        }

        /// <summary>
        /// The coupons the mall hands out (not deleted), with how many of each the mobile holds
        /// (HasGet), the newest first.
        /// </summary>
        public List<dynamic> GetCashCouponNewList(string mobile)
        {
            using (var db = Db.Context())
                return db.Sql("select A.ID,A.CouponName,A.CouponCode,A.CouponMoney,A.UseToMoney,A.Months,A.Organize,"
                    + "(select count(*) from sms_ClientCashCouponList B where B.CashCouponID=A.ID and B.ClientMobile=@0) as HasGet"
                    + " from sms_CashCoupon A where A.DeleteFlag=0 order by A.ID desc", mobile ?? "").QueryMany<dynamic>();
        }

        /// <summary>
        /// The consumer's coupons not yet expired, used or not: those given to his mobile and
        /// those of his ConsumerID when one is known; the soonest to expire first.
        /// </summary>
        public List<sms_ClientCashCouponList> GetCashCouponInList(string mobile, string consumerID)
        {
            using (var db = Db.Context())
                return db.Sql("select ID,CashCouponID,CashCouponName,CouponCode,DealCode,CashCouponMoney,UseToMoney,State,EndDate from sms_ClientCashCouponList"
                    + " where EndDate>@0 and (ClientMobile=@1 or (@2<>'' and ConsumerID=@2)) order by EndDate",
                    DateTime.Now, mobile, consumerID ?? "").QueryMany<sms_ClientCashCouponList>();
        }

        /// <summary>A seller adds a consumer who bought (TransferState 1574); "" when added, else why not.</summary>
        public string CreateCustomerBySeller(string json, string organizeCode, string userCode)
        {
            return AddBySeller(json, organizeCode, userCode, "1574");
        }

        /// <summary>A seller adds a consumer who paid a deposit (TransferState 1577); "" when added, else why not.</summary>
        public string CreateDepositCustomerBySeller(string json, string organizeCode, string userCode)
        {
            return AddBySeller(json, organizeCode, userCode, "1577");
        }

        /// <summary>A seller adds an interested consumer (TransferState 1576, also in sms_InterestedConsumer); "" when added, else why not.</summary>
        public string AddInterestedCustomer(string json, string organizeCode, string userCode)
        {
            return AddBySeller(json, organizeCode, userCode, "1576");
        }

        /// <summary>As AddInterestedCustomer, the first time the seller meets him (from the first visit page).</summary>
        public string AddInterestedCustomerFirst(string json, string organizeCode, string userCode)
        {
            return AddBySeller(json, organizeCode, userCode, "1576");
        }

        /// <summary>
        /// The consumer of the body (Name, Mobile, Tel, Remark, InterestedDegree, InterestedCategoriesCode
        /// and Text, Tags, Designer, UserAttribute; address: Province, City, Town (codes) and their names,
        /// CommunityName, Address, DetailAddress) with his address of the seller in state; a consumer of
        /// the organize with the same mobile is refused.
        /// </summary>
        private string AddBySeller(string json, string organizeCode, string userCode, string state)
        {
            var body = JObject.Parse(json);
            string Text(string name) => (string)body[name] ?? "";
            using (var db = Db.Context().UseTransaction(true))
            {
                if (db.Sql("select count(*) from sms_Consumer where Mobile=@0 and Organize=@1 and Deleted=0", Text("Mobile"), organizeCode).QuerySingle<int>() > 0)
                    return "该手机号的客户已存在!";
                var consumerId = StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                var sellerName = db.Sql("select UserName from sys_user where UserCode=@0", userCode).QuerySingle<string>();
                db.Sql("insert into sms_Consumer (ConsumerID,Name,Mobile,Tel,Remark,Type,UserAttribute,InterestedDegree,InterestedCategoriesCode,InterestedCategoriesText,Tags,Designer,Source,Organize,DoPerson,Deleted,CreatePerson,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,0,@14,@15)",
                    consumerId, Text("Name"), Text("Mobile"), Text("Tel"), Text("Remark"), state, Text("UserAttribute"), Text("InterestedDegree"),
                    Text("InterestedCategoriesCode"), Text("InterestedCategoriesText"), Text("Tags"), Text("Designer"), Text("Source"), organizeCode, userCode, DateTime.Now).Execute();
                db.Sql("insert into sms_ConsumerAddress (ConsumerID,Province,ProvinceName,City,CityName,Town,TownName,CommunityName,Address,DetailAddress,Organize,BusinessMan,BusinessManName,TransferState,TransferOldState,IsTransfer,deleted,CreateDate) "
                    + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@13,0,0,@14)",
                    consumerId, Text("Province"), Text("ProvinceName"), Text("City"), Text("CityName"), Text("Town"), Text("TownName"), Text("CommunityName"),
                    Text("Address"), Text("DetailAddress"), organizeCode, userCode, sellerName, state, DateTime.Now).Execute();
                if (state == "1576")
                    db.Sql("insert into sms_InterestedConsumer (ConsumerID,Name,Mobile,Tel,Remark,Tags,Designer,InterestedDegree,InterestedCategoriesCode,InterestedCategoriesText,Organize,CreatePerson,CreateDate) "
                        + "values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12)",
                        consumerId, Text("Name"), Text("Mobile"), Text("Tel"), Text("Remark"), Text("Tags"), Text("Designer"), Text("InterestedDegree"),
                        Text("InterestedCategoriesCode"), Text("InterestedCategoriesText"), organizeCode, userCode, DateTime.Now).Execute();
                db.Commit();
            }
            return "";
        }

        /// <summary>A seller changes a consumer of the organize (body ConsumerID and fields as AddBySeller; TransferState moves him on). 1 when changed.</summary>
        public int EditCustomerBySeller(string json, string organizeCode, string userCode)
        {
            var body = JObject.Parse(json);
            string Text(string name) => (string)body[name] ?? "";
            using (var db = Db.Context().UseTransaction(true))
            {
                var rows = db.Sql("update sms_Consumer set Name=@0,Mobile=@1,Tel=@2,Remark=@3,InterestedDegree=@4,InterestedCategoriesCode=@5,InterestedCategoriesText=@6,Tags=@7,Designer=@8,UpdatePerson=@9,UpdateDate=@10 "
                    + "where ConsumerID=@11 and Organize=@12 and Deleted=0",
                    Text("Name"), Text("Mobile"), Text("Tel"), Text("Remark"), Text("InterestedDegree"), Text("InterestedCategoriesCode"), Text("InterestedCategoriesText"),
                    Text("Tags"), Text("Designer"), userCode, DateTime.Now, Text("ConsumerID"), organizeCode).Execute();
                if (rows == 0)
                    return 0;
                var state = Text("TransferState");
                if (state.Length > 0)
                    db.Sql("update sms_ConsumerAddress set TransferOldState=concat(isnull(TransferOldState,''),',',@0),TransferState=@0,IsTransfer=1 where ConsumerID=@1 and isnull(TransferState,'')<>@0",
                        state, Text("ConsumerID")).Execute();
                db.Commit();
                return rows;
            }
        }
    }
}
