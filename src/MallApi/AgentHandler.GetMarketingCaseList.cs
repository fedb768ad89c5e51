/*
 * Returns marketing-case announcements as JSON, filtered by an optional subtype from the request
 * and by the calling worker's organization. It builds one ParamQuery and fetches the matching rows
 * as dynamic objects. It then adds up to three tag records, a picture URL and a formatted date to
 * each row, and serializes the whole list in one success response.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Models;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 门店
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 获取营销案例数据列表
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void GetMarketingCaseList(HttpContext context, SecureWorker Secureuser)
        {
            sms_AnnouncementService sms_AnnouncementService = new sms_AnnouncementService();
            string AnnouncementSubType = context.Request["AnnouncementSubType"];
            ParamQuery paramQuery = new ParamQuery();
            // PicUrl is selected as an empty column so each row already has a slot for the loop to
            // fill, and a null VisitNumber comes back as 0.
            paramQuery.Select("AnnouncementID,Title,Content,CreateDate,isnull(VisitNumber,0) as VisitNumber,HeadImage,'' as PicUrl,NoticeKeyWords");
            //type不为空，按照类型筛选数据，否则，取当前type，在数据字典对应值下的所有数据
            if (!string.IsNullOrEmpty(AnnouncementSubType))
            {
                paramQuery.AndWhere("AnnouncementType", AnnouncementSubType);
            }
            else
            {
                // With no subtype given, rows match any notice type whose parent code is
                // MarketingCase.
                paramQuery.AndWhere("", "AnnouncementType in (select NoticeType from sms_NoticeType where ParentCode='MarketingCase')", Cp.SQL);
            }
            //根据组织进行权限控制
            sys_userService sys_userService = new sys_userService();
            sys_user sys_user = sys_userService.GetModel(ParamQuery.Instance().Select("UserCode,OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1));
            // Organize is matched as a substring of the user's code plus a comma, so code A1
            // matches a value like X,A1,.
            paramQuery.AndWhere("", " Organize like '%" + sys_user.OrganizeCode + ",%' ", Cp.SQL);
            List<object> infos = sms_AnnouncementService.GetDynamicList(paramQuery);
            foreach (dynamic item in infos)
            {
                string StringToDelete = "";
                List<object> NoticeTagslist = new List<object>();
                if (item.NoticeKeyWords != null && item.NoticeKeyWords != "")
                {
                    // Keywords are pipe-separated and become a comma list for the IN filter below.
                    StringToDelete = ApiUtils.StringToDeleteSQLNoBrace(item.NoticeKeyWords.Replace("|", ","));
                    ParamQuery paramQuery1 = new ParamQuery();
                    // top(3) limits each row to at most three tags.
                    paramQuery1.Select("top(3) Code,Text").From("sys_code");
                    paramQuery1.AndWhere("codetype", "NoticeTags").AndWhere("code", StringToDelete, Cp.In);
                    NoticeTagslist = sms_AnnouncementService.GetDynamicList(paramQuery1);
                }
                //将标签赋值进去
                item.NoticeTagslist = NoticeTagslist;

                //有图片时，多张图片取第一张，并拼接图片地址
                if (item.HeadImage != null)
                {
                    // For a value like a.jpg|b.jpg only a.jpg is kept.
                    var images = item.HeadImage.Split('|');
                    if (images.Length > 1)
                    {
                        item.HeadImage = images[0];
                    }
                    item.HeadImage = item.HeadImage.Replace("../../", "/");
                    // The upload folder segment is removed before the configured ProductImg base
                    // is prefixed.
                    item.PicUrl = ZConfig.GetConfigString("ProductImg") + item.HeadImage.Replace("/Upload", "").Replace("/upload", "");
                }
                //处理日期显示格式为yyyy-MM-dd
                item.CreateDate = item.CreateDate.ToString("yyyy-MM-dd");

            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(infos), "操作成功", context);

        }



    }
}
