/*
 * Handles authenticated agent requests that edit a retail sales order, upload images, and create
 * or edit interested-customer registrations for the agent's own organization. Each JSON handler
 * reads the request body through getJson and looks up the caller's enabled sys_user row by worker
 * code. It then checks the required fields, hands the raw JSON plus that user's codes to a
 * service, and turns the service result into an APIUtility success or fail response. The image
 * upload reads multipart files instead, checks an optional target folder with IsRelativeFolder,
 * and returns the stored file ids joined by '|'. Every failure path writes its response and
 * returns at once, so nothing after it runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 修改销售订单
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void EditSalesOrder(SecureWorker user, HttpContext context)
        {
            
            String json = getJson(context);
            JObject jo = (JObject)JsonConvert.DeserializeObject(json);
            
            sys_userService ConsumerBll = new sys_userService();
            // Selects every column of the enabled user whose UserCode equals the caller's worker
            // code; the whole model goes to EditRetailsales together with the parsed JSON.
            sys_user userModel = ConsumerBll.GetModel(ParamQuery.Instance().
                Select("*").
                AndWhere(sys_user._.UserCode, user.WorkerCode).
                AndWhere(sys_user._.IsEnable, 1), true);
            // Stays null when the body has no "materials" key and is passed to the service that
            // way; otherwise it holds the JSON token as read.
            dynamic materials = null;
            if (jo["materials"] != null)
            {
                materials = jo["materials"];
            }
            string BillNo = "";
            // A missing key and an empty value are both rejected, so the service is reached only
            // with a non-empty bill number.
            if (jo["BillNo"] != null && !string.IsNullOrEmpty(jo["BillNo"].ToString()))
            {
                BillNo = jo["BillNo"].ToString();
            }
            else
            {
                APIUtility.AjaxFail("0", "销售单号不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            
            // The service reports failure by returning 0; any other value counts as success, and
            // the bill number is echoed back as the response data.
            int vflag = new gc_RetailsalesService().EditRetailsales(jo,userModel,materials,BillNo);
            if (vflag == 0)
            {
                APIUtility.AjaxFail("-1", "编辑失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
            }
            else
            {
                APIUtility.AjaxSuccessMsg(BillNo, "操作成功", context);
            }
        }

        
        /// <summary>
        /// 图片上传
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void UpLoadImageNew(SecureWorker user, HttpContext context)
        {
            // One ticks value is taken per request and passed, together with the loop index, for
            // every file, so all uploads of a single request share it.
            string dt = DateTime.Now.Ticks.ToString();
            string FilePath = "House";
            // Without a FilePath parameter the files go under "House"; a supplied path must pass
            // IsRelativeFolder, or the request fails before any file is read.
            if (!string.IsNullOrEmpty(context.Request["FilePath"]))
            {
                FilePath = context.Request["FilePath"];
                if (!IsRelativeFolder(FilePath))
                {
                    APIUtility.AjaxFail("error", "上传路径无效!", System.Net.HttpStatusCode.Forbidden, context);
                    return;
                }
            }
            if (context.Request.Files.Count == 0)
            {
                APIUtility.AjaxFail("error", "上传图片为空!", System.Net.HttpStatusCode.Forbidden, context);
                return;
            }
            else
            {
                // The result string starts from the configured ImagePath value, and each stored id
                // is appended with a trailing '|'. For example, prefix P and ids a and b give
                // "Pa|b|", which is trimmed below to "Pa|b".
                string AttID = ZConfig.GetOtherConfigString("ImagePath");
                int storedCount = 0;
                bool iswatermark = false;    //是否打水印
                HttpPostedFile file = null;
                for (int i = 0; i < context.Request.Files.Count; i++)
                {
                    file = context.Request.Files[i];
                    // Files whose lower-cased content type is not in this list are skipped without
                    // an error; they are simply left out of storedCount.
                    string types = file.ContentType.ToString().ToLower();
                    if (types == "image/jpeg"
                        || types == "image/jpg"
                        || types == "image/x-png"
                        || types == "image/gif"
                        || types == "image/bmp"
                        || types == "image/png"
                        || types == "application/octet-stream"
                        )
                    {
                        string fileUrid = UploadHelper.UploadSingleFile(file, FilePath, dt, i, "", iswatermark);
                        // An empty id from UploadSingleFile means that file was not stored, so it
                        // adds nothing to the result or the count.
                        if (!string.IsNullOrEmpty(fileUrid))
                        {
                            AttID = AttID + fileUrid + "|";
                            storedCount++;
                        }
                    }
                }
                // Drops the trailing separator. If no file was stored, the request fails even
                // though files were sent.
                AttID = AttID.TrimEnd('|');
                if (storedCount == 0)
                {
                    APIUtility.AjaxFail("error", "上传图片为空2!", System.Net.HttpStatusCode.Forbidden, context);
                    return;
                }
                APIUtility.AjaxSuccessMsg(AttID, "操作成功！", context);
            }
        }

        /// <summary>
        /// Accepts a path only if it has no invalid path characters, no colon (so no drive letter),
        /// is not rooted and has no ".." segment; "a/b" passes, while "/a", "C:a" and "a/../b"
        /// fail.
        /// </summary>
        private static bool IsRelativeFolder(string path)
        {
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || path.IndexOf(':') >= 0 || Path.IsPathRooted(path))
            {
                return false;
            }
            // Splits on both separator kinds and trims each segment, so a segment like " .. " is
            // also caught.
            return !path.Split('/', '\\').Any(s => s.Trim() == "..");
        }

        /// <summary>
        /// 经销商添加意向客户登记
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void CreateInterestedCustomerBySeller(SecureWorker user, HttpContext context)
        {

            sys_userService UserBll = new sys_userService();
            // Only OrganizeCode and UserCode are selected because only those are sent to the
            // service; a missing user or one without an organization code gets the account error.
            sys_user userModel = UserBll.GetModel(ParamQuery.Instance().
                Select("OrganizeCode,UserCode").
                AndWhere(sys_user._.UserCode, user.WorkerCode).
                AndWhere(sys_user._.IsEnable, 1), true);
            if (userModel != null && !string.IsNullOrEmpty(userModel.OrganizeCode))
            {
                String json = getJson(context);
                JObject jo = (JObject)JsonConvert.DeserializeObject(json);

                // Only an absent key or an empty string is rejected, so a value made of spaces
                // passes. Of the phone fields only Mobile is required here.
                if (jo["Name"] == null || jo["Name"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (jo["Mobile"] == null || jo["Mobile"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                //插入日志
                int errorInsId = new app_error_logService().Insert(ParamInsert.Instance()
                    .Column(app_error_log._.targetpage, "CreateInterestedCustomerBySeller")
                    .Column(app_error_log._.errortime, DateTime.Now)
                    .Column(app_error_log._.errorlevel, "")
                    .Column(app_error_log._.errormessage, "data:" + json + ",OrganizeCode:" + userModel.OrganizeCode + ",UserCode:" + userModel.UserCode));

                // The log row written just above holds the raw JSON and the caller's codes, and it
                // is inserted on every call that passes validation, before this service runs. The
                // service returns an error message; null or empty means the customer was added.
                string Msg = new sms_ConsumerService().AddInterestedCustomer(json, userModel.OrganizeCode, userModel.UserCode);

                if (!string.IsNullOrEmpty(Msg))
                {
                    APIUtility.AjaxFail("0", Msg, System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;
            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
        }

        /// <summary>
        /// 经销商修改意向客户登记
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void EditInterestedCustomerBySeller(SecureWorker user, HttpContext context)
        {
            sys_userService UserBll = new sys_userService();
            sys_user userModel = UserBll.GetModel(ParamQuery.Instance().
                Select("OrganizeCode,UserCode").
                AndWhere(sys_user._.UserCode, user.WorkerCode).
                AndWhere(sys_user._.IsEnable, 1), true);
            if (userModel != null && !string.IsNullOrEmpty(userModel.OrganizeCode))
            {
                String json = getJson(context);
                JObject jo = (JObject)JsonConvert.DeserializeObject(json);
                // ConsumerID names the registration to change and is checked before the name and
                // phone fields.
                if (jo["ConsumerID"] == null || jo["ConsumerID"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "客户档案编号不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (jo["Name"] == null || jo["Name"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人姓名不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                if (jo["Mobile"] == null || jo["Mobile"].ToString() == "")
                {
                    APIUtility.AjaxFail("0", "联系人电话1不能为空!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                // Result codes: 0 is a general failure and -1 means the registration was already
                // moved into the customer archive. -2 and -3 mean phone 1 or phone 2 already
                // belongs to an archived customer. Any other value falls through to the success
                // response.
                int iResutl = new sms_InterestedConsumerService().EditCustomerBySeller(json, userModel.OrganizeCode, userModel.UserCode);
                if (iResutl == 0)
                {
                    APIUtility.AjaxFail("0", "操作失败!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                else if (iResutl == -1)
                {
                    APIUtility.AjaxFail("0", "该意向客户登记已转客户档案里", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                else if (iResutl == -2)
                {
                    APIUtility.AjaxFail("0", "联系电话1客户已在客户档案信息里!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                else if (iResutl == -3)
                {
                    APIUtility.AjaxFail("0", "联系电话2客户已在客户档案信息里!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    return;
                }

                APIUtility.AjaxSuccess("1", "操作成功!", context);
                return;


            }
            else
            {
                APIUtility.AjaxFail("0", "账号信息错误!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
        }

    }
}
