/*
 * Exposes mini-program endpoints that take request form or query values, read and write consumer
 * and member records through the service classes, and answer through APIUtility. GetUserPhone
 * hands the client's session_key, encryptedData and iv to ApiUtils.GetUserPhone, logs the outcome
 * and returns the phone number or an empty string. login resolves a consumer by consumerid or by
 * phone number. It then records the mobile/openid relation, and either updates or registers that
 * consumer depending on type and site settings. For type 2 it also updates or creates a Client
 * member, and echoes both records back as JSON.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Web;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Web.Areas.Sms.Models;
using System.Web.Security;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// MallUserHandler handler 的摘要说明
    /// </summary>
    public partial class MallUserHandler : MallBaseHandler
    {
        /// <summary>
        /// 已知session获取微信手机号码
        /// </summary>
        /// <param name="context"></param>
        public void GetUserPhone(HttpContext context)
        {
            string session_key = context.Request["session_key"] ?? "";
            string encryptedData = context.Request["encryptedData"] ?? "";
            string iv = context.Request["iv"] ?? "";
            var Model = ApiUtils.GetUserPhone(session_key, encryptedData, iv);
            // The session key is written as a fixed mask, while the other inputs and the
            // serialized result go into app_error_log on every call, whether or not a number came
            // back.
            var log = "session_key:" + "***" + "encryptedData:" + encryptedData + "iv:" + iv + "model:" + JsonAllStringConvert.SerializeObject(Model);
            var loginfo = new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", log));
            string phone = "";
            try
            {
                // If ApiUtils returned null, this throws and the catch below turns it into an
                // empty phone, so the call still answers with success.
                phone = Model.phoneNumber;
            }
            catch (Exception)
            {
                phone = "";
            }
            APIUtility.AjaxSuccessMsg(phone, "操作成功", context);
        }

        /// <summary>
        /// 小程序微信登录同步乘车人账号
        /// </summary>
        /// <param name="context"></param>
        public void login(HttpContext context)
        {
            string mobile = context.Request["mobile"];
            string password = context.Request["password"];
            string createtime = context.Request["createtime"];
            string openID = context.Request["openid"];
            string name = context.Request["name"];
            string headimg = context.Request["headimg"];
            string Unionid = context.Request["Unionid"] ?? "";
            string recommendMobile = context.Request["recommendMobile"] ?? "";
            string consumerid = context.Request["consumerid"] ?? "";
            // Anything other than "1" follows the else branch below, so only "1" means the
            // passenger path.
            string type = context.Request["type"]??"1";//1--乘客小程序登录     2--会员小程序登录

            string APPID = context.Request["APPID"] ?? "";

            // At least one way to identify the consumer is needed; with both empty the request
            // stops here.
            if (string.IsNullOrEmpty(mobile) && string.IsNullOrEmpty(consumerid))
            {
                APIUtility.AjaxFail("0", "号码不能为空!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            // Reads the same APPID parameter as above but without the empty default, so it can be
            // null when absent.
            string MerchantNo = context.Request["APPID"];
            string Organize = "";
            // Organize stays empty when no app setting matches, and is then stored on any consumer
            // created below.
            var setinfo = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", MerchantNo), true);
            if (setinfo != null)
            {
                Organize = setinfo.Organize;
            }

            var worker = new sms_workerService().GetModel(ParamQuery.Instance()
               .AndWhere("IsEnable", "1").AndWhere("WorkerCode", mobile), true); //是否属于物流企业列表内
            // A number found among enabled workers is refused only when no consumerid was given; a
            // consumerid login skips this block.
            if (worker != null && !string.IsNullOrEmpty(worker.WorkerCode) && string.IsNullOrEmpty(consumerid)) //登录验证平台账号并且未绑定物流公司
            {
                APIUtility.AjaxFail("0", "该号码暂无法绑定，请联系管理员!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            var siteSetting = SettingsManager.GetMasterSettings(false);  //获取系统配置信息
            var consumer = new sms_Consumer();
            if (!string.IsNullOrEmpty(consumerid))
            {
                consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance().AndWhere("Deleted", "0").AndWhere("consumerid", consumerid), true);
                // From here on mobile is the consumer's stored number, not the request value, so
                // the relation, updates and response all use it.
                mobile =  consumer.Mobile;
            }
            else
            {
                // Single quotes are doubled because the number is pasted into the literal SQL
                // condition below; trimming means " 13800000000 " and "13800000000" find the same
                // row.
                string safeMobile = mobile.Trim().Replace("'", "''");
                // In mixed deployment the phone match is also limited to the Organize found from
                // APPID.
                if (!string.IsNullOrEmpty(siteSetting.HunHeBuShu) && siteSetting.HunHeBuShu == "true")
                {
                    //混合部署模式  物流公司编码-》Organize
                    consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance()
                       .AndWhere("Organize", Organize).AndWhere("Deleted", "0")
                       .AndWhere("Mobile", "(Mobile = '" + safeMobile + "' or tel like '%" + safeMobile + "%' or Phone='" + safeMobile + "' or SpareMobile='" + safeMobile + "' )", Cp.SQL), true) ?? new sms_Consumer(); //登录验证
                }
                else
                {
                    // Matches Mobile or Phone or SpareMobile exactly, or tel containing the
                    // number; with no match the fallback gives an empty consumer whose ConsumerID
                    // is empty, not null.
                    consumer = new sms_ConsumerService().GetModel(ParamQuery.Instance()
                       .AndWhere("Deleted", "0")
                      .AndWhere("Mobile", "(Mobile = '" + safeMobile + "' or tel like '%" + safeMobile + "%' or Phone='" + safeMobile + "' or SpareMobile='" + safeMobile + "' )", Cp.SQL), true) ?? new sms_Consumer(); //登录验证
                }
            }
            //更新会员手机号和OpenID
            {
                // Runs before any registration below, so for a number with no consumer the
                // ConsumerID passed here is still empty.
                new sms_ConsumerInformationService().AddMobileRelation(consumer.ConsumerID, mobile, "micro", openID, name, Unionid);
            }
            if (type == "1")
            {

                sms_ConsumerVisitor model = new sms_ConsumerVisitor();
                // The null test guards the consumerid path, where GetModel has no empty-object
                // fallback.
                if (consumer == null || string.IsNullOrEmpty(consumer.ConsumerID))
                {
                    //如果会员信息为空, 采用注册模式  插入成为会员
                    var newConsumerID = new sms_ConsumerService().StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                    // The in-memory object is filled to match the inserted row so the response
                    // carries the new consumer.
                    consumer.ConsumerID = newConsumerID;
                    consumer.WeiXinBindMobile = mobile;
                    consumer.Name = name;
                    consumer.Mobile = mobile;
                    var id = new sms_ConsumerService().Insert(ParamInsert.Instance().Column("Name", name)
                                   .Column("ConsumerID", newConsumerID)
                                   .Column("mobile", mobile)
                                   .Column("WeiXinBindMobile", mobile)
                                   .Column("IsWeiXinUser", 2)
                                   .Column("Unionid", Unionid)
                                   .Column("MicroOpenID", openID)
                                   .Column("Deleted", 0)
                                   .Column("Organize", Organize)
                                   .Column("ConsumerIntegral",0)
                                   .Column("BindCreateDate", DateTime.Now));

                    // A referral is recorded only for a successful insert and a non-blank
                    // recommendMobile.
                    if (id > 0 && !string.IsNullOrWhiteSpace(recommendMobile))
                    {
                        var Recommendinfo = new sms_ConsumerRecommendService().Insert(ParamInsert.Instance().Column("RecommendMobile", recommendMobile)
                                    .Column("LogonMobile", mobile)
                                    .Column("LogonDate", DateTime.Now));
                    }
                }
                else
                {                
                    //判断请求的openid是否为空
                    if (!string.IsNullOrEmpty(context.Request["openid"]))
                    {
                        // An existing consumer gets its bind mobile, Unionid and MicroOpenID
                        // refreshed, but only when an openid was sent.
                        var msg = string.Empty;
                        consumer.MicroOpenID = openID;
                        new sms_ConsumerService().Update(ParamUpdate.Instance().Column("WeiXinBindMobile", mobile).Column("Unionid", Unionid).Column("MicroOpenID", openID).AndWhere("ConsumerID", consumer.ConsumerID));
                    }
                }
            }
            else
            {
                // Outside type 1 an existing consumer is updated only if openid was sent; a found
                // consumer without openid drops to the checks below.
                if (!string.IsNullOrEmpty(consumer.ConsumerID) && !string.IsNullOrEmpty(context.Request["openid"]))
                {
                    var msg = string.Empty;
                    consumer.MicroOpenID = openID;
                    new sms_ConsumerService().Update(ParamUpdate.Instance().Column("WeiXinBindMobile", mobile).Column("Unionid", Unionid).Column("MicroOpenID", openID).AndWhere("ConsumerID", consumer.ConsumerID));

                }//如果账户为空
                else if ((siteSetting.CurrentSite != null) && !string.IsNullOrEmpty(siteSetting.CurrentSite) && siteSetting.CurrentSite == "RalbeRix")
                {
                    //如果会员信息为空, 采用注册模式  插入成为会员
                    var newConsumerID = new sms_ConsumerService().StoreKeyWithType("KH", "yymmdd", 5, "sms_Consumer", "ConsumerID");
                    consumer.ConsumerID = newConsumerID;
                    consumer.WeiXinBindMobile = mobile;
                    consumer.Name = name;
                    consumer.Mobile = mobile;
                    var id = new sms_ConsumerService().Insert(ParamInsert.Instance().Column("Name", name)
                                   .Column("ConsumerID", newConsumerID)
                                   .Column("mobile", mobile)
                                   .Column("WeiXinBindMobile", mobile)
                                   .Column("IsWeiXinUser", 2)
                                   .Column("Unionid", Unionid)
                                   .Column("MicroOpenID", openID)
                                   .Column("Deleted", 0)
                                   .Column("Organize", Organize)
                                   .Column("ConsumerIntegral",0)
                                   .Column("BindCreateDate", DateTime.Now));

                    // Same referral rule as the passenger registration above.
                    if (id > 0 && !string.IsNullOrWhiteSpace(recommendMobile))
                    {
                        var Recommendinfo = new sms_ConsumerRecommendService().Insert(ParamInsert.Instance().Column("RecommendMobile", recommendMobile)
                                    .Column("LogonMobile", mobile)
                                    .Column("LogonDate", DateTime.Now));
                    }
                }
                else
                {
                    consumer = null;
                }
            }

            // Stays null unless type is "2", so workerinfo in the response is null for other
            // types.
            Client vipuser = null;
            if (type == "2")//更新会员小程序
            {
                ClientService service = new ClientService();
                // The member lookup uses mobile, which may have been replaced by the consumer's
                // stored number above.
                vipuser = service.ClientDetail(mobile);
                if (vipuser != null && vipuser.ID > 0)
                {
                    {
                       // A referral row is added only when none exists for this mobile with
                       // plattype null, and here recommendMobile is not checked for blank.
                       var click = new sms_ConsumerRecommendService().GetDynamic(ParamQuery.Instance()
               .AndWhere("LogonMobile", mobile)
               .AndWhere("", "plattype is null", Cp.SQL), true);//老系统数据类型没有添加
                        if (click == null)
                        {
                            var Recommendinfo = new sms_ConsumerRecommendService().Insert(ParamInsert.Instance().Column("RecommendMobile", recommendMobile)
                                 .Column("LogonMobile", mobile)
                                 .Column("LogonDate", DateTime.Now));
                        }
                       
                    }
                    // The stored ClientId field receives the Unionid value.
                    service.Update(ParamUpdate.Instance().Column("OpenID", openID).Column("ClientId", Unionid).AndWhere("ID", vipuser.ID));
                }
                else
                {
                    vipuser = new Client();
                    vipuser.OpenID = openID;
                    vipuser.Name = name;
                    vipuser.Pic = headimg;
                    vipuser.Mobile = mobile;
                    vipuser.UserType = 2;
                    // New members get a fixed initial password, hashed with MD5 through
                    // FormsAuthentication and lowercased.
                    string pass = FormsAuthentication.HashPasswordForStoringInConfigFile("666666", "MD5").ToLower();
                    // Format "N" gives 32 hex digits with no hyphens.
                    string guid = Guid.NewGuid().ToString("N");
                    vipuser.Pass = pass;
                    vipuser.GUID = guid;
                    vipuser.RegTime = DateTime.Now;
                    vipuser.JiFen = 0;
                    // The returned ID decides below whether the referral row is written.
                    vipuser.ID = service.InsertClient(vipuser);
                    if (vipuser.ID > 0 && !string.IsNullOrWhiteSpace(recommendMobile))
                    {
                        //添加往级完成操作
                        var Recommendinfo = new sms_ConsumerRecommendService().Insert(ParamInsert.Instance().Column("RecommendMobile", recommendMobile)
                                    .Column("LogonMobile", mobile)
                                    .Column("LogonDate", DateTime.Now));
                    }
                }
            }

            // The JSON is assembled by hand: the serialized consumer, member and mobile sit under
            // "worker", and createtime and openID from the request are echoed as strings.
            APIUtility.AjaxSuccess("{\"worker\":" + JsonConvert.SerializeObject(new { consumerinfo = consumer, workerinfo = vipuser, mobile = mobile }) + ", \"createtime\":\"" + createtime + "\", \"openID\":\"" + openID + "\"}", "操作成功", context);
        }
    }
}
