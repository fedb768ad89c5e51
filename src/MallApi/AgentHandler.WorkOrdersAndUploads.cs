/*
 * Serves mobile agent requests: sign options, image uploads, work order lists and details, and pay
 * types. Most handlers find the caller's organization from the worker or user code, ask a service
 * for data, and write one JSON reply through APIUtility's success or fail calls. The two upload
 * methods repeat the same steps and differ only in the folder name passed to UploadHelper: the
 * worker code or "reg". The handlers keep no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
 
namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : Bralera.Web.WebAPI.API.BaseHandler
    {
        /// <summary>
        /// The reply lists two fixed entries first, type "3" and then type "2", both with an empty
        /// organizelevel. After them comes one type "1" entry for each NetPointLevel code of the
        /// caller's organization.
        /// </summary>
        public void GetAgentSign(SecureWorker user, HttpContext context)
        {
            List<AgentSign> list = new List<AgentSign>();
            AgentSign model = new AgentSign();
            model.type = "3";
            model.organizelevel = "";
            model.name = "进货";
            list.Add(model);
            AgentSign model2 = new AgentSign();
            model2.type = "2";
            model2.organizelevel = "";
            model2.name = "销售";
            list.Add(model2);
            int issub = 0;
            string workCode = user.WorkerCode;
            string orgcode = new sys_userService().GetUserOrgnaize(workCode, ref issub);
            List<object> codeList = new sys_codeService().GetValueTextListByTypeNoCache("NetPointLevel", orgcode);
            // Each code item is dynamic and is read through its value and text members. The items
            // are added in the order the service returns them.
            foreach (dynamic code in codeList)
            {
                AgentSign model1 = new AgentSign();
                model1.type = "1";
                model1.organizelevel = code.value;
                model1.name = code.text;
                list.Add(model1);
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list),"操作成功", context);
        }

        protected void UpLoadMiroImage(SecureWorker user, HttpContext context)
        {
            // The tick count serves both as the batch id passed to UploadHelper and as the work
            // order id in the watermark lookup below.
            string caseid = DateTime.Now.Ticks.ToString();  
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", HttpStatusCode.Forbidden, context);
                    return;
            }
            // filepath starts as the configured ImagePath prefix, and each saved name is appended
            // with a trailing "|". For prefix "P" and uploads "a" and "b", this gives "Pa|b|",
            // which the trim turns into "Pa|b". Only the first path carries the prefix.
            string filepath = ZConfig.GetOtherConfigString("ImagePath");
            bool flag = false;
            dynamic photoSetting = new Bralera.Models.sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("B.IsPhotoPosition").From("sms_WorkOrder A inner join sys_organize B on A.servicepoint = B.OrganizeCode")
                    .AndWhere("A.workorderid", caseid), true);
            // flag becomes true only when a row is found and its IsPhotoPosition is the string
            // "1". UploadHelper receives it for every file.
            if (photoSetting != null)//有需要水印
            {
                if (photoSetting.IsPhotoPosition == "1")
                {
                    flag = true;
                }
            }    
            HttpPostedFile pfb = null;
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                pfb = context.Request.Files[i];
                string filetype = pfb.ContentType.ToString().ToLower();
                // The content type is lowercased before it is compared. Files of any other type
                // are skipped without failing the request.
                if (filetype == "image/jpeg" || filetype == "image/jpg" || filetype == "image/x-png" || filetype == "image/gif" || filetype == "image/bmp" || filetype == "image/png" || filetype == "application/octet-stream")
                {
                   string uploaded = UploadHelper.UploadSingleFile(pfb, user.WorkerCode, caseid, i, "",flag);
                    if (!string.IsNullOrEmpty(uploaded))
                    {
                        filepath += uploaded + "|";
                    }
                }
            }
            filepath = filepath.TrimEnd(new char[] { '|' });
            // When no upload returned a name, the string is back to the bare prefix, so the
            // request fails. This also happens when every file had a rejected type.
            if (filepath == ZConfig.GetOtherConfigString("ImagePath"))
            {
                APIUtility.AjaxFail("error", "上传图片为空2!", HttpStatusCode.Forbidden, context);
            }
            else
            {
                APIUtility.AjaxSuccessMsg(filepath,"操作成功！", context);
            }
        }

        /// <summary>
        /// This overload takes no worker and saves under the fixed folder "reg". Every other step
        /// matches the worker version above.
        /// </summary>
        protected void UpLoadMiroImage(HttpContext context)
        {
            string caseid = DateTime.Now.Ticks.ToString();
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", HttpStatusCode.Forbidden, context);
                return;
            }
            string filepath = ZConfig.GetOtherConfigString("ImagePath");
            bool flag = false;

            dynamic photoSetting = new Bralera.Models.sms_WorkOrderService().GetDynamic(ParamQuery.Instance().Select("B.IsPhotoPosition").From("sms_WorkOrder A inner join sys_organize B on A.servicepoint = B.OrganizeCode")
                    .AndWhere("A.workorderid", caseid), true);
            if (photoSetting != null)//有需要水印
            {
                if (photoSetting.IsPhotoPosition == "1")
                {
                    flag = true;
                }
            }
            HttpPostedFile pfb = null;
            for (int i = 0; i < context.Request.Files.Count; i++)
            {
                pfb = context.Request.Files[i];
                string filetype = pfb.ContentType.ToString().ToLower();
                if (filetype == "image/jpeg" || filetype == "image/jpg" || filetype == "image/x-png" || filetype == "image/gif" || filetype == "image/bmp" || filetype == "image/png" || filetype == "application/octet-stream")
                {
                    string uploaded = UploadHelper.UploadSingleFile(pfb, "reg", caseid, i, "",flag);
                    if (!string.IsNullOrEmpty(uploaded))
                    {
                        filepath += uploaded + "|";
                    }
                }
            }
            filepath = filepath.TrimEnd(new char[] { '|' });
            if (filepath == ZConfig.GetOtherConfigString("ImagePath"))
            {
                APIUtility.AjaxFail("error", "上传图片为空2!", HttpStatusCode.Forbidden, context);
            }
            else
            {
                APIUtility.AjaxSuccessMsg(filepath, "操作成功！", context);
            }
        }

        public void GetWorkOrderList(SecureWorker user, HttpContext context)
        {
            HttpRequest request = context.Request;
            sms_MallConsumerMapService smc = sms_MallConsumerMapService.GetInstance();
            string status = (request["Status"] ?? "");
            string isback = (request["BackStates"] ?? "");
            string servicetype = (request["servicetype"] ?? "");
            string keywords = (request["keywords"] ?? "");
            string dateOffset = (request["timevalue"] ?? "");
            string industryType = (request["industryType"] ?? "");
            int pageSize = 10;
            int pageNum = 1;
            // A CheckNum result of 0 keeps the defaults of 10 rows per page and page 1.
            pageSize = (CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]));
            pageNum = (CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]));
            // Only an enabled user matches. The OrganizeCode on that row sets the organization
            // whose work orders are listed.
            sys_user user1 = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if ((user1 != null && !string.IsNullOrEmpty(user1.OrganizeCode)))
            {
                sys_organize model = new sys_organizeService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("OrganizeCode", user1.OrganizeCode), true);
                // Type is passed straight from the request and may be null. The other filters
                // above default to "" instead.
                var list = new sys_organizeService().GetWorkOrderListByMobile(pageSize, pageNum, model.OrganizeCode, model.PointServiceTel, servicetype, dateOffset, keywords, request["Type"],status, isback, industryType, user1);
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
            }
            else
            {
                // A missing or disabled user, or one without an organization code, gets code "0"
                // with status 405.
                APIUtility.AjaxFail("0", "机构信息有误!", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        public void GetWorkOrderDetail(SecureWorker user, HttpContext context)
        {
            HttpRequest request = context.Request;
            sms_MallConsumerMapService smc = sms_MallConsumerMapService.GetInstance();
            // A null OrganizeCode on the worker is passed on as an empty string.
            var structureInfo =smc.GetWorkOrderDetailByMobile(request["ServiceNumber"], user.OrganizeCode ?? "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(structureInfo), "操作成功", context);
        }

        protected void GetPayType(HttpContext context, SecureWorker user)
        {
            sys_codeService ss= new sys_codeService();
            int issub = 0;
            string orgcode = new sys_userService().GetUserOrgnaize(user.WorkerCode, ref issub);
            // PayType codes for the caller's organization are tried first. An empty list falls
            // back to GetValueValueTextPicListByType, which is called with no organization.
            List<object> structureInfo = new sys_codeService().GetValueTextListByTypeNoCache("PayType", orgcode);
            if (structureInfo.Count == 0)
            {
                structureInfo= ss.GetValueValueTextPicListByType("PayType");
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(structureInfo), "操作成功！", context);
        }
    }
}
