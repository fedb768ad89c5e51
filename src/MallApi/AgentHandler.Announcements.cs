/*
 * Serves agent-facing announcement data as JSON. One handler lists announcements of type
 * "Announcement" that are visible to the calling worker's organization, optionally filtered by
 * keyword and question tag, and returns them with the enabled NoticeTags codes. Two others return
 * the child notice types under a fixed parent code. Each handler builds a ParamQuery through
 * chained Select, From and AndWhere calls, runs it through a service's GetDynamicList, and writes
 * the result with APIUtility.AjaxSuccess.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获取公告提示列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void GetAnnouncemenList(HttpContext context, SecureWorker Secureuser)
        {
            string keywords = context.Request["keywords"];
            string QuestionTag = context.Request["QuestionTag"];
            // 创建服务实例
            sms_AnnouncementService smsAnnouncement = new sms_AnnouncementService();
            ParamQuery param = new ParamQuery();
            param.Select("A.AnnouncementID,A.Title,A.Content,A.CreateDate,isnull(A.VisitNumber,0) as VisitNumber,B.Text as AnnouncementTypeName");
            // The left join keeps announcements whose type has no matching sys_code row, and their
            // AnnouncementTypeName comes back null.
            param.From("sms_Announcement A " +
                        "left join(select Value, Text from sys_code where codetype = 'AnnouncementType') B " +
                        "on A.AnnouncementType = B.Value");
            param.AndWhere("A.AnnouncementType",  "Announcement");
            //典型问题分类
            sys_codeService sysCode = new sys_codeService();
            // The tag list is queried without the request filters, so the client gets the full
            // enabled tag set whatever keywords or QuestionTag are sent.
            List<object> Tags = sysCode.GetDynamicList(ParamQuery.Instance().Select("Code,Text").AndWhere("CodeType",
                "NoticeTags").AndWhere("IsEnable","1"));

            if (!string.IsNullOrEmpty(keywords))
            {
                // Doubling apostrophes keeps the keyword inside the quoted like pattern; for
                // example "it's" becomes like '%it''s%'. Content and Title are matched against the
                // same text.
                param.AndWhere("", string.Format("A.Content like '%{0}%' or A.Title like '%{0}%'", keywords.Replace("'", "''")), Cp.SQL);
            }
            if (!string.IsNullOrEmpty(QuestionTag))
            {
                // The tag is matched as a substring anywhere in NoticeKeyWords.
                param.AndWhere("", string.Format("A.NoticeKeyWords like '%{0}%'", QuestionTag.Replace("'", "''")), Cp.SQL);
            }
            sys_userService userService = new sys_userService();
            // Only an enabled user with the worker's code is looked up, to get the organization
            // code used by the visibility filter below.
            sys_user user = userService.GetModel(ParamQuery.Instance().Select("UserCode,OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1), true);
            // The pattern requires a comma after the code, so with OrganizeCode "A01" an Organize
            // value of "B02,A01," matches but a bare "A01" does not.
            param.AndWhere("", " Organize like '%" + user.OrganizeCode + ",%' ", Cp.SQL);
            List<object> list = smsAnnouncement.GetDynamicList(param);
            string uploadPath = ZConfig.GetMapPath("");
            foreach (dynamic item in list)
            {
                // Each "/upload" in the content gets the configured path prefixed; with an
                // uploadPath of "P", "src=/upload/a.png" becomes "src=P/upload/a.png".
                item.Content = item.Content.Replace("/upload", uploadPath + "/upload");
            }
            var data = new
            {
                list = list,
                Tags = Tags
            };
            ////这样可以自动转成JSON返回
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 获取营销案例二级分类
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void GetMarketingCaseSub(HttpContext context, SecureWorker Secureuser)
        {
            // 创建服务实例
            sms_NoticeTypeService noticeType = new sms_NoticeTypeService();
            ParamQuery param = new ParamQuery();
            param.Select("NoticeType as Code,NoticeName as Text");
            // This matches the query in GetAnnouncementSub except for the parent code, and the
            // Code and Text aliases give the rows the same shape as the tag list.
            param.AndWhere("ParentCode", "MarketingCase");
            List<object> list = noticeType.GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        /// <summary>
        /// 获取公告提示列表--公告二级分类
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void GetAnnouncementSub(HttpContext context, SecureWorker Secureuser)
        {
            // 创建服务实例
            sms_NoticeTypeService noticeType = new sms_NoticeTypeService();
            ParamQuery param = new ParamQuery();
            param.Select("NoticeType as Code,NoticeName as Text");
            param.AndWhere("ParentCode", "MaterialLibrary");
            List<object> list = noticeType.GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
    }
}
