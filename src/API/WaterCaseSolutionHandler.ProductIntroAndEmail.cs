/*
 * Serves product details to HTTP callers and sends e-mail with an optional attachment, as part of
 * a partial handler class. GetProductIntroduce reads MaterialCode from the request, loads the
 * matching material row, points its stored upload paths at a configured image prefix, and writes a
 * JSON success reply. Any exception becomes a NotImplemented reply carrying the exception text.
 * SendEmail fills default wording, rejects missing addresses or authorization code, and records
 * failed sends in an error log table.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using System.Net;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// 水务方案接口
    /// </summary>
    public partial class WaterCaseSolutionHandler : BaseHandler
    {
        #region  产品
        protected void GetProductIntroduce(HttpContext context)
        {
            try
            {
                var MaterialCode = context.Request["MaterialCode"];
                // Only the six listed columns are selected, so other properties of the returned
                // model stay unfilled.
                var model = new sms_materialService().GetModel(ParamQuery.Instance().Select("MaterialCode,MaterialName,Model,Pic,SalePrice,Introduce").AndWhere("MaterialCode", MaterialCode), true);
                if(model!=null)
                {
                    if(!string.IsNullOrEmpty(model.Pic))
                    {
                        // Replace is case-sensitive, so Pic matches "/Upload" while Introduce
                        // below matches "/upload"; "/Upload/a.jpg" becomes the configured prefix
                        // followed by "/a.jpg".
                        model.Pic = model.Pic.Replace("/Upload", ZConfig.GetOtherConfigString("ProductImg"));
                    }
                    if(!string.IsNullOrEmpty(model.Introduce))
                    {
                        model.Introduce = model.Introduce.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                    }
                }

                // The single picture path is wrapped in a one-element array for the ImgUrls field.
                string[] imgs = new string[] { model.Pic };
                var data = new { MediaData = model, ImgUrls = imgs };
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
            }
            catch (Exception ex)
            {
                // The reply carries the full exception text and the status marker "0".
                APIUtility.OLAjaxReturnInfo("", ex.ToString(), HttpStatusCode.NotImplemented, context, "0");
            }
        }
        #endregion

        #region  public bool SendEmail(string title,string content,string Toemail,string filepath,string FromEmail ,string EmailpPassword )

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="title">邮件标题[为空则使用"邮件名称"]</param>
        /// <param name="content">邮件内容[为空则使用"邮件内容"</param>
        /// <param name="Toemail">收件邮箱[为空直接返回false]</param>
        /// <param name="filepath">附件[为空则没有附件]</param>
        /// <param name="FromEmail">发件邮箱[为空直接返回false]</param>
        /// <param name="EmailpPassword">邮箱授权码[为空直接返回false]</param>
        /// <returns></returns>
        public bool SendEmail(string title, string content, string Toemail, string filepath, string FromEmail, string EmailpPassword)
        {
            if (string.IsNullOrEmpty(title)) { title = "邮件名称"; }
            if (string.IsNullOrEmpty(content)) { content = "邮件内容"; }

            // These checks run after the defaults, so only the addresses and authorization code
            // can cause an early false.
            if (string.IsNullOrEmpty(Toemail)) { return false; }
            if (string.IsNullOrEmpty(FromEmail)) { return false; }
            if (string.IsNullOrEmpty(EmailpPassword)) { return false; }

            string backStr = EmailStmp.SendEmailFile(FromEmail, EmailpPassword, Toemail, filepath, content, title);
            // "1" from the sender means success; any other string is treated as the error message.
            if (backStr == "1") { return true; }
            else
            {
                // The attachment path is stored in the errorlevel column, so the log row shows
                // which file was being sent.
                new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("targetpage", "SendEmail").Column("errormessage", backStr).Column("errorlevel", filepath));
                return false; 
            }
        }
        #endregion

        #region
        /// <summary>
        /// 您将需要重用任何传入此http请求够耐用的情况下
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // Returning false reports that an instance must not be reused across requests.
                return false;
            }
        }
        #endregion
    }
}
