using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>The keys the switch names that no other piece defines.</summary>
    public partial class AgentHandler
    {
        /// <summary>Sends a sign-in code by SMS, as the mall's users get it.</summary>
        protected void SendVerifyCode(HttpContext context)
        {
            new MallUserHandler().SendVerifyCode(context);
        }

        /// <summary>The WeChat phone number of the mini-program session, as the mall's users get it.</summary>
        public void GetUserPhone(HttpContext context)
        {
            new MallUserHandler().GetUserPhone(context);
        }

        /// <summary>A marketing case: an announcement, read as any announcement of the material library is.</summary>
        public void GetMarketingCaseDetail(HttpContext context, SecureWorker Secureuser)
        {
            GetAnnouncemensucaiDetail(context, Secureuser);
        }

        /// <summary>
        /// The material library (announcements of the subtype AnnouncementSubType, or of every kind
        /// under MaterialLibrary) that the user's organize may see, newest first.
        /// </summary>
        public void GetAnnouncemensucaiList(HttpContext context, SecureWorker Secureuser)
        {
            string subType = context.Request["AnnouncementSubType"];
            var query = ParamQuery.Instance().Select("AnnouncementID,Title,CreateDate,isnull(VisitNumber,0) as VisitNumber,HeadImage,NoticeKeyWords");
            if (!string.IsNullOrEmpty(subType))
                query.AndWhere("AnnouncementType", subType);
            else
                query.AndWhere("", "AnnouncementType in (select NoticeType from sms_NoticeType where ParentCode='MaterialLibrary')", Cp.SQL);
            sys_user user = new sys_userService().GetModel(ParamQuery.Instance().Select("UserCode,OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1)) ?? new sys_user();
            query.AndWhere("Organize", "%" + user.OrganizeCode + ",%", w => "Organize like " + w.Param());
            List<dynamic> list = new sms_AnnouncementService().GetDynamicList(query.OrderBy("CreateDate desc"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
    }
}
