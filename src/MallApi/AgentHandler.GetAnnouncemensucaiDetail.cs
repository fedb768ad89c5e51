/*
 * Loads one announcement row by the AnnouncementID request value, adds up to three tag entries
 * matched from its keywords, splits its header image field into a list of URL objects, rewrites
 * upload paths in its content to the configured "ProductImg" prefix, formats its date and writes
 * the record as a JSON success response. Each step sets a property on the same dynamic result
 * before it is serialized.
 */
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 获取公告详细
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void GetAnnouncemensucaiDetail(HttpContext context, SecureWorker Secureuser)
        {
            string sid = context.Request["AnnouncementID"];
            sms_AnnouncementService bll = new sms_AnnouncementService();
            ParamQuery pq = new ParamQuery();
            // PicUrl is selected only as an empty placeholder column, and VisitNumber falls back
            // to 0 when null.
            pq.Select("AnnouncementID,Title,Content,CreateDate,isnull(VisitNumber,0) as VisitNumber,HeadImage,'' as PicUrl,NoticeKeyWords,AnnouncementSubType");
            pq.AndWhere("AnnouncementID", sid);
            dynamic result = bll.GetDynamic(pq);
            string noticeKeyWords = "";
            List<dynamic> list = new List<dynamic>();

            if (result.NoticeKeyWords != null && result.NoticeKeyWords != "")
            {
                // Keywords are stored pipe-separated, so "a|b" becomes "a,b" before the helper
                // call and the In condition below.
                noticeKeyWords = ApiUtils.StringToDeleteSQLNoBrace(result.NoticeKeyWords.Replace("|", ","));
                ParamQuery pq1 = new ParamQuery();
                pq1.Select("top(3) Code,Text").From("sys_code");
                pq1.AndWhere("codetype", "NoticeTags")
                   .AndWhere("code", noticeKeyWords, Cp.In);
                list = bll.GetDynamicList(pq1);
            }
            // Set even when there are no keywords, so the response carries an empty list in that
            // case.
            result.NoticeTagslist = list;

            #region 获取头像轮播图列表重组
            Dictionary<string, dynamic> dic = new Dictionary<string, dynamic>();
            List<Dictionary<string, dynamic>> DicList = new List<Dictionary<string, dynamic>>();
            if (result.HeadImage != null)
            {
                string[] picUrlList = result.HeadImage.Split('|');
                foreach (var p in picUrlList)
                {
                    dic = new Dictionary<string, dynamic>();

                    // Example: "../../Upload/x.jpg" becomes "/Upload/x.jpg", then "/x.jpg", then
                    // gets the ProductImg setting as prefix.
                    dic.Add("PicUrl", ZConfig.GetConfigString("ProductImg") + p.Replace("../../", "/").Replace("/Upload", "").Replace("/upload", ""));

                    DicList.Add(dic);
                }
            }
            result.PicUrlList = DicList;
            #endregion
            if (!string.IsNullOrEmpty(result.Content))
            {
                result.Content = result.Content.Replace("/upload", ZConfig.GetConfigString("ProductImg"));
            }
            result.CreateDate = result.CreateDate.ToString("yyyy-MM-dd");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }
    }
}
