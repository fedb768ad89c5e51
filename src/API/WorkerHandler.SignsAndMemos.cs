/*
 * Serves worker endpoints for referral sharing, personal tags, code lists, image upload, memo
 * completion and deletion, and login verification codes. Each handler reads its fields from the
 * request and answers through APIUtility. Handlers that take a SecureWorker scope their reads and
 * writes to that worker's WorkerCode. The referral pair is linked: GetWorkertQRCode embeds the
 * worker code in a WeChat mini-program code, and GetWorkerTuiList lists the workers whose
 * TuiMobile column holds that code. SendWorkerVerifyCode either forwards the request to another
 * host, or picks a code, sends it through a configured SMS gateway and records the attempt in
 * sms_SendMsg.
 */
using System;
using System.Collections.Generic;
using System.Web;
#region


using Bralera.Core;
using Bralera.Utils;
using Bralera.Models;
using System.Net;
using Bralera.Messages;
using Bralera.WeChat.MP.app;
using System.Drawing;



#endregion
namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        public void GetWorkertQRCode(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;
            string OrganizeCode = user.OrganizeCode;
            string WorkerName = user.WorkerName;
            WXAppAPI api = APIUtility.GetWXAppInstance("");
            // The scene string joins the two codes as
            // "tuimobile=<WorkerCode>@tjcode=<OrganizeCode>", with '@' between the pairs.
            Image img = api.GetWXACodeUnlimited("tuimobile=" + WorkerCode + "@tjcode=" + OrganizeCode);

            // The image is saved under the organize and worker codes. The returned relative path
            // is appended to the ImagePath setting to form WXSharePic.
            string strsavedir = UploadHelper.MicroSoftQRImage(OrganizeCode, WorkerCode, img);
            // The '' WXSharePic column only reserves the field on the dynamic row so that it can
            // be set below.
            dynamic result = new sms_workerService().GetDynamic(ParamQuery.Instance().Select("WorkerCode,WorkerName, '' WXSharePic").AndWhere("WorkerCode", WorkerCode), true);
            var imagePath = ZConfig.GetOtherConfigString("ImagePath");

            result.WXSharePic = imagePath + strsavedir;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);
        }

        public void GetWorkerTuiList(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;
            //调出参数
            int totalRecord = 0;
            //以下为适应pi接口服务,
            int pageSize = 10;
            int pageIndex = 1;
            // A CheckNum result of 0 keeps the defaults, 10 per page and page 1.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageIndex = CheckNum(context.Request["pageNum"]) == 0 ? pageIndex : CheckNum(context.Request["pageNum"]);
            string keywords=context.Request["keywords"];

            // The filter matches a.TuiMobile to the caller's WorkerCode, so it returns the workers
            // who named the caller as referrer, newest first. Address names are joined from
            // sys_addressCode for each level, and AuditState 'passed' shows as 已审核 while anything
            // else shows as 未审核.
            ParamQuery param = ParamQuery.Instance().
                 Paging(pageIndex, pageSize).OrderBy(" A.CreateDate desc ").
                 Select("a.WorkerCode,a.WorkerName,(case AuditState  when 'passed' then '已审核' else '未审核' end) as AuditStateName," +
                 "a.Province,a.City,a.Town,b.name ProvinceName,c.name CityName,d.name TownName").
                 From("sms_worker a left join sys_addressCode b on a.Province=b.id left join " +
                 "sys_addressCode c on a.City=c.id " +
                 "left join sys_addressCode d on a.Town=d.id ").
                AndWhere("a.TuiMobile", user.WorkerCode);
                if (!string.IsNullOrEmpty(keywords))
                {
                    // The keyword goes into raw SQL with its single quotes doubled, so ab'c
                    // becomes like '%ab''c%' on both WorkerCode and WorkerName.
                    param = param.AndWhere("", string.Format("(WorkerCode like '%{0}%' or WorkerName like '%{0}%')",keywords.Replace("'", "''")), Cp.SQL);
                }

            dynamic results = new sms_workerService().GetDynamicList(param);
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(results), "操作成功！", context); // 返回体
        }



        public void AddWorkerSign(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;
            string SignName = context.Request["SignName"];
            // The row id is made here so that it can be returned to the client, which passes it
            // back to DelWorkerSign to delete the tag.
            string rowid = Guid.NewGuid().ToString("N");

            //插入数据
            new sms_WorkerSignService().Insert(ParamInsert.Instance().
                Column("RowId", rowid)
                .Column("WorkerCode", WorkerCode).Column("SignName", SignName));

            APIUtility.AjaxSuccessMsg(rowid, "添加完成", context);
        }
        
        public void DelWorkerSign(SecureWorker user, HttpContext context)
        {
            // Deletion also matches WorkerCode, so a RowId that belongs to another worker removes
            // nothing. Success is reported either way.
            string rowid = context.Request["RowId"];
            //删除数据
            new sms_WorkerSignService().Delete(ParamDelete.Instance().
                AndWhere("RowId",rowid).AndWhere("WorkerCode", user.WorkerCode));

            APIUtility.AjaxSuccess("1", "删除完成", context);
        }

        public void GetWorkerSign(SecureWorker user, HttpContext context)
        {
            string WorkerCode = user.WorkerCode;

   

            // Rows are renamed to value and text so the client gets option pairs.
            dynamic results = new sms_WorkerSignService().GetDynamicList(ParamQuery.Instance().Select("RowId as value,SignName as text").
                AndWhere("WorkerCode",WorkerCode));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(results), "操作成功！", context); // 返回体

        }


        public void WorkerSysCode(HttpContext context)
        {
            var who = new List<dynamic>();
            var unit = new List<dynamic>();
            var service = new sys_codeService();
            // Three code lists are returned together: shop types, the sys_code entries whose
            // ParentCode is "618", and worker jobs.
            List<object> Worker = service.GetValueTextListByTypeMicro("WorkerShopType", "");
            List<object> Unit = service.GetDynamicList(ParamQuery.Instance().Select("code as value,text as text").AndWhere("ParentCode","618"));
            List<object> Job = service.GetValueTextListByTypegendan("WorkerJob",false);

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { Worker = Worker, Unit = Unit, Job = Job }),
                "操作成功！", context);
        }

        public void SubImage(HttpContext context)
        {
            // Here WorkerCode comes from the form rather than from a signed-in user, and it is
            // passed to UploadHelper for each saved file.
            string workercode = context.Request["WorkerCode"];
            if (string.IsNullOrEmpty(workercode))
            {
                APIUtility.AjaxFail("error", "手机号码不能为空", HttpStatusCode.Forbidden, context);
                return;
            }
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", HttpStatusCode.Forbidden, context);
                return;
            }

            //水印拍摄时间
            string takingTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string XCoord = context.Request["lat"];
            string YCoord = context.Request["lng"];
            string detailAdd = "";
            // An address is looked up only when both coordinates are present. lng is passed first
            // and lat second.
            if (!string.IsNullOrEmpty(XCoord) && !string.IsNullOrEmpty(YCoord))//坐标不为空则转换地址
            {
                detailAdd = MapQQUtils.GetAddressByLngLat(YCoord, XCoord);
            }
            var imagePath = ZConfig.GetOtherConfigString("ImagePath");
            bool isWaterMark = false;//是否进行水印
            if (detailAdd == "")
            {
                isWaterMark = false;
            }
            else
            {
                isWaterMark = false;
            }
            // Every call logs the coordinates, the resolved address and the watermark flag to
            // app_error_log at level "11" before any file is handled.
            int qItem = new app_error_logService().Insert(ParamInsert.Instance().Column("targetpage", "SubImage_lat_and_lng").
                Column("errortime", DateTime.Now).Column("errorlevel", "11").Column("errormessage", "lat:" + XCoord + ",lng:" + YCoord + ",详细地址:" + detailAdd
                + ",是否水印:" + isWaterMark.ToString()));
            string MicroSoftQRsaveDir = "";
            HttpPostedFile file = null;
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                file = context.Request.Files[i];
                var contentType = file.ContentType.ToString().ToLower();
                // Files with other content types are skipped without an error.
                // application/octet-stream is accepted alongside the image types.
                if (contentType == "image/jpeg" || contentType == "image/jpg" || contentType == "image/x-png" ||
                    contentType == "image/gif" || contentType == "image/bmp" || contentType == "image/png" ||
                    contentType == "application/octet-stream")
                {
                    //上传文件
                    string relativeDir = UploadHelper.UploadSingleFile(file, workercode, System.DateTime.Now.ToString("yyyyMMddHHmmss"), i
                            ,detailAdd, isWaterMark);
                    // Each saved path gets a trailing '|', but the ImagePath prefix appears only
                    // once, before the first path. Paths a and b therefore give "<prefix>a|b"
                    // after the trim.
                    if (!string.IsNullOrEmpty(relativeDir))
                    {
                        imagePath += relativeDir + "|";
                        MicroSoftQRsaveDir += relativeDir + "|";
                    }
                }
            }
            imagePath = imagePath.TrimEnd('|');

            // The check uses MicroSoftQRsaveDir because imagePath always holds at least the
            // prefix. When no file was saved, the request fails with Forbidden.
            if (string.IsNullOrEmpty(MicroSoftQRsaveDir))
            {
                APIUtility.AjaxFail("error", "上传图片为空2!", HttpStatusCode.Forbidden, context);
                return;
            }

            // The joined paths are wrapped in double quotes so that the payload is a JSON string.
            APIUtility.AjaxSuccess("\"" + imagePath + "\"", "操作成功！", context);

        }


        /// <summary>
		/// 删除店员备忘
		/// </summary>
		/// <param name="user"></param>
		/// <param name="context"></param>
        protected void DeleteWorkerMemo(SecureWorker user, HttpContext context)
        {
            string memoId = context.Request["MemoID"];
            // The memo is only flagged Deleted, not removed, and only when it belongs to the
            // caller.
            new sms_WorkerMemoService().Update(ParamUpdate.Instance().Column("Deleted", true).AndWhere("MemoID", memoId).AndWhere("WorkerCode", user.WorkerCode));
            APIUtility.AjaxSuccess("1", "删除成功", context); // 返回体
        }

        /// <summary>
        /// 确认备忘
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void FinishWorkerMemo(SecureWorker user, HttpContext context)
        {
            string memoId = context.Request["MemoID"];
            string fremark = context.Request["Remark"];
            // The submitted remark overwrites both FinishRemark and Remark. Status becomes "1",
            // and the current time is stored as FinishTime.
            new sms_WorkerMemoService().Update(ParamUpdate.Instance().Column("FinishRemark", fremark).Column("FinishTime", DateTime.Now)
                .Column("Status", "1").Column("Remark", fremark).AndWhere("MemoID", memoId).AndWhere("WorkerCode", user.WorkerCode));
            APIUtility.AjaxSuccess("1", "完成", context); // 返回体
        }

        #region 发送登陆验证码
        protected void SendWorkerVerifyCode(HttpContext context)
        {
            string mobile = context.Request["mobile"];


            string keyvalue = string.Empty, createtime = string.Empty;
            // The mobile must be exactly 11 characters, and keyvalue and createtime must both be
            // present, before anything is forwarded or sent.
            if (string.IsNullOrEmpty(mobile) || mobile.Length != 11)
            {
                APIUtility.AjaxFail("0", "手机号码格式错误", HttpStatusCode.NotAcceptable, context);
                return;
            }

            mobile = mobile.Trim();
            if (!string.IsNullOrEmpty(context.Request["keyvalue"]))
            {
                keyvalue = (context.Request["keyvalue"]).Trim(); // 加密数据;
            }

            if (!string.IsNullOrEmpty(context.Request["createtime"]))
            {
                createtime = (context.Request["createtime"].Trim()); // 加密常数
            }
            if (string.IsNullOrEmpty(keyvalue) || string.IsNullOrEmpty(createtime))
            {
                APIUtility.AjaxFail("0", "获取参数错误", HttpStatusCode.NotAcceptable, context);
                return;
            }
            // With UseNetPort set to "1", the same fields plus token and api are posted to the
            // InternatAddress host and its reply is written back unchanged. No local code or
            // record is made in that case.
            if (GetUseNetPort("UseNetPort") == "1")//外网登陆
            {
                string result = WebRequestHelper.PostData("mobile=" + mobile + "&keyvalue=" + keyvalue + "&createtime=" + createtime + "&token=" + context.Request["token"] + "&api=" + context.Request["api"]
               , GetUseNetPort("InternatAddress") + "/MicroAPI/UserHandler.ashx");
                context.Response.Write(result);
                return;
            }

            View_WorkerLogin user = new View_WorkerLoginService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", mobile), true);
            SiteSettings setting = SettingsManager.GetMasterSettings(false);
            // The code is generated before the white-list check, but white-listed numbers and
            // gateway setting "2" use the fixed 666666 instead.
            string msgValue = ApiUtils.Str_char(6, false);

            Dictionary<string, string> sendApi = new Dictionary<string, string>();

            string whiteStr = "";
            if (setting.MessageWhiteSheet != null && !string.IsNullOrEmpty(setting.MessageWhiteSheet))
            {
                whiteStr = setting.MessageWhiteSheet;
            }
            // A white-listed mobile gets the fixed code in the response with isview "1", and no
            // SMS is sent. The send record is inserted only after the response has been written.
            if (ApiUtils.InWhiteSheet(whiteStr, mobile))
            {
                APIUtility.AjaxSuccess("{\"verifycode\":\"666666\",\"isview\":\"1\"}"
                    , "操作成功", context);
                int sendMResult = new sms_SendMsgService().Insert(ParamInsert.Instance().Column("GUID", ApiUtils.GetGUID())
                       .Column("Moblie", mobile).Column("SendTime", System.DateTime.Now).Column("Code", "666666")
                       .Column("Method", "workerlogin").Column("TimeToken", createtime).Column("IP", ApiUtils.GetClientIp()));
            }
            else//用短信网关发送信息
            {
                // AliYunMsgSend picks the gateway. "1" uses SendYunMessage, "2" skips sending and
                // fakes an OK result with the fixed code, and "0" or any other value uses
                // AliYunSMS.
                switch (setting.AliYunMsgSend)
                {
                    case "0":
                        sendApi = AliYunSMS.SendLoginVerifyCode(mobile, msgValue);
                        break;
                    case "1":
                        sendApi = SendYunMessage.getSMSCallBack(mobile, msgValue);
                        break;
                    case "2":
                        sendApi = new Dictionary<string, string>() { { "Code", "OK" } };
                        msgValue = "666666";
                        break;
                    default:
                        sendApi = AliYunSMS.SendLoginVerifyCode(mobile, msgValue);
                        break;
                }

                // A non-OK gateway result is logged with IsSucceed false and the gateway's code
                // placed before the generated value in the Code column. The request is then
                // answered with Conflict.
                if (sendApi["Code"] != "OK")
                {
                    int sendMResult = new sms_SendMsgService().Insert(ParamInsert.Instance().Column("GUID", ApiUtils.GetGUID())
                    .Column("IsSucceed", false)
                        .Column("Moblie", mobile).Column("SendTime", System.DateTime.Now).Column("Code", sendApi["Code"] + msgValue)
                        .Column("Method", "workerlogin").Column("TimeToken", createtime).Column("IP", ApiUtils.GetClientIp()));

                    APIUtility.AjaxFail("{\"verifycode\":\"\"}"
                 , "短信发送失败", HttpStatusCode.Conflict, context);

                    return;
                }
                int msgInfo = new sms_SendMsgService().Insert(ParamInsert.Instance().Column("GUID", ApiUtils.GetGUID()).Column("IsSucceed", true)
                    .Column("Moblie", mobile).Column("SendTime", System.DateTime.Now).Column("Code", msgValue)
                        .Column("Method", "workerlogin").Column("TimeToken", createtime).Column("IP", ApiUtils.GetClientIp()));

                // The code reaches the client only when it is the fixed value; a gateway-sent code
                // is returned empty with isview "0". A failed insert answers Conflict even though
                // the SMS has already gone out.
                if (msgInfo > 0)
                {
                    if (msgValue != "666666")
                    {
                        APIUtility.AjaxSuccess("{\"verifycode\":\"\",\"isview\":\"0\"}"
                              , "操作成功", context);
                    }
                    else
                    {
                        APIUtility.AjaxSuccess("{\"verifycode\":\"" + msgValue + "\",\"isview\":\"1\"}"
                                  , "操作成功", context);
                    }

                }
                else
                {
                    APIUtility.AjaxFail("{\"verifycode\":\"\"}"
                 , "插入记录失败", HttpStatusCode.Conflict, context);
                }
            }
        }
        #endregion
    }
}
