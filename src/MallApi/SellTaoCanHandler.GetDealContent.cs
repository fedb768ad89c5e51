/*
 * Looks up one announcement by the ID request parameter and returns its title, content and
 * creation date as a JSON success response, with the content URL-encoded first.
 */
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 套餐购买接口
    /// </summary>
    public partial class SellTaoCanHandler : MallBaseHandler
    {
        #region 查看平台公告

        public void GetDealContent(HttpContext context)
        {
            string ID = context.Request["ID"];
            dynamic Data = new sms_AnnouncementService().GetDynamic(ParamQuery.Instance()
                .Select("Title,Content,CreateDate")
                .AndWhere("AnnouncementID", ID), true);
            // Content is UTF-8 URL-encoded before serialization, so callers must URL-decode it to
            // recover the original text.
            Data.Content = HttpUtility.UrlEncode(Data.Content, System.Text.Encoding.UTF8);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(Data), "操作成功！", context);
        }
        #endregion
    }
}
