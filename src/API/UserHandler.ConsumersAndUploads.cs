/*
 * Implements three handler actions of the partial UserHandler class, each reading HttpContext
 * request values and answering through APIUtility.AjaxSuccess or AjaxFail. GetConsumerList loads
 * the consumer-recommendation rows for one recommending mobile, can narrow them by a title text,
 * then fills each row's order count and commission from a per-row work-order query. SubImage and
 * SubVideo pass every posted file to UploadHelper and join the returned paths onto the configured
 * ImagePath value. SubImage can also look up an address from posted coordinates and logs those
 * values before uploading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Messages;

namespace Bralera.Web.WebAPI.API
{
    public partial class UserHandler : BaseHandler
    {

        //我的消费返佣金额按照人计算，要求去重
        public void GetConsumerList(HttpContext context) {
            var mobile = context.Request["Mobile"];
            var title = context.Request["title"]??"";
            // The empty-string columns exist only so each dynamic row already has commission,
            // orderCount, orderAmount and LastTime members; the loop below fills commission and
            // orderCount, and the other two stay empty.
            var param = ParamQuery.Instance()
                .Select("A.RecommendMobile,A.LogonMobile,A.LogonDate,'' as commission,'' as orderCount,'' as orderAmount,B.WorkerName as Name,'' as LastTime")
                .From("sms_ConsumerRecommend A left join sms_worker B on B.WorkerCode = A.LogonMobile")
                .AndWhere("A.RecommendMobile", mobile)
                .AndWhere("A.PlatType", null, Cp.NotFitNULL)
                .AndWhere("A.PlatType", "1");
            if (!string.IsNullOrWhiteSpace(title))
            {
                // Doubles single quotes and bracket-wraps [, % and _ so the text matches literally
                // inside the SQL Server LIKE pattern built on the next line.
                var safeTitle = title.Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("_", "[_]");
                // Cp.SQL with an empty field name appends the fragment as raw SQL, which is why
                // the title is escaped by hand above.
                param = param.AndWhere("","(A.LogonMobile like '%"+ safeTitle +"%' or B.WorkerName like '%"+ safeTitle +"%')",Cp.SQL);
            }
            var data = new Areas.Sms.Models.sms_ConsumerRecommendService().GetDynamicList(param);
            if (data.Any())
            {
                foreach (dynamic item in data)
                {
                            
                    var commission = 0M;
                    var orderAmount = 0M;
                    // Rows with no LogonMobile keep the empty-string placeholders.
                    if (item.LogonMobile != null)
                    {
                        //我的订单
                        List<dynamic> orderList = new sms_WorkOrderService().GetDynamicList(ParamQuery.Instance().Select("WorkOrderID,WorkerID").AndWhere("WorkerID", item.LogonMobile));
                        //订单数量
                        if (orderList.Any())
                        {
                            // Despite its name, orderAmount holds the number of orders, not a
                            // money sum.
                            orderAmount = orderList.Count();
                            //按师傅去重计数
                            var count = orderList.GroupBy(g => g.WorkerID).Select(t => t.First()).Count();
                            // Each distinct WorkerID in the order list adds 5; for example, 3
                            // orders with 2 distinct WorkerID values give 2 * 5 = 10.00.
                            commission = Math.Round((count * 5M), 2);
                        }
                        item.commission = commission;
                        item.orderCount = orderAmount;
                    }
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(data), "操作成功", context);
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="context"></param>
        public void SubImage(HttpContext context)
        {
            string WorkOrderID = "13888888888";
            string Mobile = "13888888888";
            if (string.IsNullOrEmpty(WorkOrderID))
            {
                APIUtility.AjaxFail("error", "手机号码不能为空", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            string singRealTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");



            //获取经纬度
            string reqlat = context.Request["lat"];
            string reqlng = context.Request["lng"];
            string address = "";
            //判断经纬度是否为空，进行获取地址
            if (!string.IsNullOrEmpty(reqlat) && !string.IsNullOrEmpty(reqlng))
            {
                // Longitude is passed before latitude.
                address = MapQQUtils.GetAddressByLngLat(reqlng, reqlat);
            }

            // Uploaded paths are appended directly after this configured value, with no separator
            // between them.
            string ImagePath = ZConfig.GetOtherConfigString("ImagePath");

       
            bool objwatermark = false;            //是否加水印
            if (address == "")
            {
                objwatermark = false;
            }

            // Writes the coordinates, resolved address and watermark flag to the app_error_log
            // table with level "11" on every call, before any file is saved.
            int reslutid = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "SubImage_lat_and_lng").Column("errortime", DateTime.Now).Column("errorlevel", "11").Column("errormessage", "lat:" + reqlat + ",lng:" + reqlng + ",详细地址:" + address + ",是否水印:" + objwatermark.ToString()));


            // Collects only the paths added by this request, so the success test below ignores the
            // configured prefix.
            string ImagePathAdd = "";
            HttpPostedFile file = null;
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                file = context.Request.Files[i];
                string extend = file.ContentType.ToString().ToLower();
                // Files with any other content type are skipped without an error; a request
                // holding only such files fails with the second empty-upload message.
                if (extend == "image/jpeg" || extend == "image/jpg" || extend == "image/x-png" || extend == "image/gif" || extend == "image/bmp" || extend == "image/png" || extend == "application/octet-stream")
                {
                    //保存上传图片
                    string sinReString = UploadHelper.UploadSingleFile(file, Mobile, WorkOrderID, i, address, objwatermark);
                    if (!string.IsNullOrEmpty(sinReString))
                    {
                        // With an empty configured prefix and uploads returning "a.jpg" and
                        // "b.jpg", this builds "a.jpg|b.jpg|", and the trim below turns it into
                        // "a.jpg|b.jpg".
                        ImagePath += sinReString + "|";
                        ImagePathAdd += sinReString + "|";
                    }
                }
            }
            ImagePath = ImagePath.TrimEnd('|');
            if (string.IsNullOrEmpty(ImagePathAdd))
            {
                APIUtility.AjaxFail("error", "上传图片为空2!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            else
            {
                // The path is wrapped in quotes so the response data is a JSON string.
                APIUtility.AjaxSuccess("\"" + ImagePath + "\"", "操作成功！", context);
                return;
            }

        }

        /// <summary>
        /// 上传视频
        /// </summary>
        /// <param name="context"></param>
        public void SubVideo(HttpContext context)
        {
            string WorkerCode = context.Request["WorkerCode"];
            // OrganizeCode is not checked and is passed to the upload helper as received, possibly
            // null.
            string OrganizeCode = context.Request["OrganizeCode"];

            if (string.IsNullOrEmpty(WorkerCode))
            {
                APIUtility.AjaxFail("error", "二维码绑定失效!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传视频为空!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }

            string ImagePath = ZConfig.GetOtherConfigString("ImagePath");

            HttpPostedFile file = null;
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                file = context.Request.Files[i];
                string extend = file.ContentType.ToString().ToLower();
                // Unlike SubImage, every file goes to the helper whatever its content type, and no
                // separator is added between results.
                var sinReString = UploadHelper.UploadSingleVideoFile(file, OrganizeCode, WorkerCode, i);
                ImagePath += sinReString;

            }
            ImagePath = ImagePath.TrimEnd('|');
            // This test is on the combined string, so a non-empty configured prefix alone counts
            // as a result even if no upload returned a path.
            if (string.IsNullOrEmpty(ImagePath))
            {
                APIUtility.AjaxFail("error", "上传视频为空2!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            else
                APIUtility.AjaxSuccess("\"" + ImagePath + "\"", "操作成功！", context);
            return;


        }


    }
}
