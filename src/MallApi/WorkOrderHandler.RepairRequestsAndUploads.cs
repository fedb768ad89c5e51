/*
 * Request handlers for mall work-order and repair endpoints, each reading its inputs from the
 * HttpContext request and answering through APIUtility.AjaxSuccess or AjaxFail. They cover listing
 * usable cash coupons, listing repair records, making keys, marking an order urgent, storing image
 * paths and accepting base64 or multipart uploads. The methods share no fields: each builds its
 * own service objects, so they can be called in any order.
 */
using System;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class WorkOrderHandler : MallBaseHandler
    {
        protected void SubmitOrderCoupon(HttpContext context)
        {
            try
            {
                // Without a mobile number the caller is not logged in, so it fails with 406 before
                // any database lookup.
                var mobile = context.Request["Mobile"];
                if (string.IsNullOrWhiteSpace(mobile))
                {
                    APIUtility.AjaxFail("0", "请先登录后报单", System.Net.HttpStatusCode.NotAcceptable, context);
                    return;
                }
                // conID stays empty when no consumer matches both the mobile and the organize
                // code, and the coupon lookup below still runs with that empty id.
                var conID = string.Empty;
                var totalPrice = context.Request["totalPrice"] ?? "0";
                string serviceType = context.Request["serviceType"];
                string organizeCode = context.Request["organizeCode"] ?? "";
                var consumer = new sms_ConsumerService().GetDynamic(ParamQuery.Instance()
                    .Select("ConsumerID,Name,Mobile")
                    .From("[dbo].[sms_Consumer]")
                    .AndWhere("Mobile", mobile).AndWhere("organize", organizeCode));
                if (consumer != null)
                {
                    conID = consumer.ConsumerID;
                }
                // totalPrice falls back to "0" only when the parameter is missing, so a blank
                // value skips the coupon step and no response is written.
                if (!string.IsNullOrWhiteSpace(totalPrice))
                {
                    // A value that is not a number makes decimal.Parse throw, and the catch below
                    // turns that into a 406 failure carrying the exception message.
                    var price = decimal.Parse(totalPrice);
                    var model = new sms_ConsumerService().GetCashCouponInList(mobile, conID);
                    // Keeps coupons whose threshold is met and whose state is 0: for a price of
                    // 100, a coupon with UseToMoney 80 is kept and one with 120 is dropped.
                    var canUse = model.Where(t => t.UseToMoney <= price && t.State == 0).ToList();
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(canUse), "操作成功", context);
                }
            }
            catch (Exception ex)
            {
                APIUtility.AjaxFail("0", ex.Message, System.Net.HttpStatusCode.NotAcceptable, context);
            }

        }

        protected void GetRepair(HttpContext context)
        {
            var mobile = context.Request["Mobile"];
            string APPID = context.Request["APPID"] ?? "";
            string mName = "";
            // The APPID is matched against MerchantNo to find the organization name used to filter
            // repairs; when none matches, mName stays empty.
            var organize = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID));
            if (organize != null)
            {
                mName = organize.Organize;
            }
            if (string.IsNullOrEmpty(mobile))
            {
                APIUtility.AjaxFail("0", "手机号码为空", System.Net.HttpStatusCode.NotAcceptable, context);
            }
            else
            {
                var list = new sms_WXRepairService().GetRepair(mobile, mName);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }

        }


        protected void GetNewId(HttpContext context)
        {
            var field = context.Request["field"];
            var prefix = context.Request["prefix"];
            var service = new sms_WXRepairService();
            // Builds a key of the NumberMonth kind from the caller's field and prefix and returns
            // it as JSON.
            var newID = service.GetModelKey(Core.Enum.KeyType.NumberMonth, field, prefix);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(newID), "操作成功", context);
        }
        protected void UrgentOrder(HttpContext context)
        {
            var order = context.Request["order"];
            var service = new sms_WXRepairService();
            var id = service.UrgentOrder(order);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(id), "操作成功", context);
        }

        protected void UpdateImage(HttpContext context)
        {
            var repairOrder = context.Request["repairOrder"];
            string pUrls = context.Request["pUrls"];
            // Overwrites the Pic column with the given URL string on every sms_WXRepair row for
            // that repair order, and returns whatever the service's Update gives back.
            var update = ParamUpdate.Instance().Update("sms_WXRepair").Column("Pic", pUrls).AndWhere("repairOrder", repairOrder);
            var id = new sms_WXRepairService().Update(update);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(id), "操作成功", context);
        }
        protected void UpLoadSignImage(HttpContext context)
        {
            string Img_File_Arr = context.Request["src_data"].ToString();
            string workorderID = context.Request["workorderID"].ToString();
            // Saves the base64 image and returns its relative path, which is then prefixed with
            // the HomeUrl setting and a slash before being stored as the worker's signature for
            // the work order.
            string savepath = ZImage.Base64StrToImage(Img_File_Arr, "", workorderID);
            APIUtility.AjaxSuccess(new sms_WorkOrderInfoService().UpdateSignWorkerInfo(GetUseNetPort("HomeUrl") + "/" + savepath, workorderID).ToString() ?? "", "操作成功", context);
        }


        protected void UpLoadMiroImage(HttpContext context)
        {
            // The work-order id here comes from the current clock ticks, not from the request, and
            // it is both the lookup key and the file-naming key below.
            string workOrderID = DateTime.Now.Ticks.ToString();
            string OpenID = context.Request["OpenID"];
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            string GotPicture = ZConfig.GetOtherConfigString("ImagePath");
            HttpPostedFile file = null;
            bool IsPhotoPosition = false;
            var so = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance()
                .Select("B.IsPhotoPosition")
                .From("sms_WorkOrder A inner join sys_organize B on A.servicepoint = B.OrganizeCode")
                .AndWhere("A.workorderid", workOrderID));
            // Photo-position handling is turned on only when the organization linked to the work
            // order's service point has IsPhotoPosition set to "1".
            if (so != null && so.IsPhotoPosition != null && so.IsPhotoPosition == "1")
            {
                IsPhotoPosition = true;
            }
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                file = context.Request.Files[i];
                var fileType = file.ContentType.ToString().ToLower();
                // Files whose content type is not in this image and video list, apart from
                // octet-stream, are skipped with no error.
                if (fileType == "image/jpeg" || fileType == "image/jpg" || fileType == "image/x-png" || fileType == "image/gif" || fileType == "image/bmp"
                    || fileType == "image/png" || fileType == "video/mp4" || fileType == "video/quicktime" || fileType == "video/x-msvideo"
                    || fileType == "video/x-ms-wmv" || fileType == "video/webm" || fileType == "video/x-flv" || fileType == "video/3gpp" || fileType == "video/x-matroska" || fileType == "application/octet-stream")
                {
                    var savefilePath = UploadHelper.UploadSingleFile(file, OpenID, workOrderID, i, "", IsPhotoPosition);
                    if (!string.IsNullOrEmpty(savefilePath))
                    {
                        // Each saved path is appended to the ImagePath setting with a trailing
                        // pipe: with an empty setting, saving a.jpg and b.mp4 gives "a.jpg|b.mp4|"
                        // and then "a.jpg|b.mp4" after the trim.
                        GotPicture = GotPicture + savefilePath + "|";
                    }

                }

            }
            GotPicture = GotPicture.TrimEnd('|');
            if (string.IsNullOrEmpty(GotPicture))
            {
                APIUtility.AjaxFail("error", "上传图片为空2!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            // The joined paths are wrapped in quotes so the data is sent as a JSON string.
            APIUtility.AjaxSuccess("\"" + GotPicture + "\"", "操作成功！", context);
        }


    }
}
