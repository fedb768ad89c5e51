/*
 * Returns one announcement of the requested AnnouncementType as JSON for the policy endpoint. The
 * record is read by type, then given up to three tag entries from sys_code matched against its
 * keywords and a list of image URLs built from its HeadImage field. Body links and the date are
 * rewritten before serialization, and a missing record produces a Forbidden failure response.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using System.Net;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 政策接口
    /// </summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>强制认证政策宣传接口api/Worker/RegPolicy</summary>
        public void RegPolicy(HttpContext context)
        {
            string AnnouncementType = context.Request["AnnouncementType"];

            sms_AnnouncementService sms_AnnouncementService = new sms_AnnouncementService();

            ParamQuery query = new ParamQuery();

            // VisitNumber falls back to 0 when null, and PicUrl is selected as an empty column.
            query.Select("AnnouncementID,Title,Content,CreateDate,isnull(VisitNumber,0) as VisitNumber,HeadImage,'' as PicUrl,NoticeKeyWords,AnnouncementSubType");
            query.AndWhere("AnnouncementType", AnnouncementType);
            var item = sms_AnnouncementService.GetDynamic(query);
            if (item != null)
            {
                string keyword = "";
                List<dynamic> keywordDynamic = new List<dynamic>();

                //产品标签
                if (item.NoticeKeyWords != null && item.NoticeKeyWords != "")
                {
                    // Stored keywords are pipe-separated, so they become a comma-separated list
                    // for the IN filter on code.
                    keyword = ApiUtils.StringToDeleteSQLNoBrace(item.NoticeKeyWords.Replace("|", ","));
                    query = new ParamQuery();
                    query.Select("top(3) Code,Text").From("sys_code");
                    query.AndWhere("codetype", "NoticeTags").AndWhere("code", keyword, Cp.In);
                    keywordDynamic = sms_AnnouncementService.GetDynamicList(query);
                }
                // Set even when there are no keywords, so the response always carries a list,
                // possibly empty.
                item.NoticeTagslist = keywordDynamic;

                var PicUrlList = new List<Dictionary<string, object>>();

                //产品图片    
                if (item.HeadImage != null)
                {
                    string[] headimages = item.HeadImage.Split('|');
                    for (int i = 0; i < headimages.Length; i++)
                    {
                        Dictionary<string, object> dr = new Dictionary<string, object>();
                        // For example "../../Upload/a.jpg" becomes "/Upload/a.jpg", then "/a.jpg",
                        // and is then prefixed with the ProductImg setting.
                        dr.Add("PicUrl", ZConfig.GetConfigString("ProductImg") + headimages[i].Replace("../../", "/").Replace("/Upload", "").Replace("/upload", ""));
                        PicUrlList.Add(dr);
                    }
                }
                item.PicUrlList = PicUrlList;

                if (!string.IsNullOrEmpty(item.Content))
                {
                    item.Content = item.Content.Replace("/upload", ZConfig.GetConfigString("ProductImg"));
                }

                // Overwrites the date with its text form, so the serialized value holds only
                // "yyyy-MM-dd".
                item.CreateDate = item.CreateDate.ToString("yyyy-MM-dd"); //时间字段处理

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(item), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail("0", "未设置相关信息", HttpStatusCode.Forbidden, context);
            }
        }
    }
}
