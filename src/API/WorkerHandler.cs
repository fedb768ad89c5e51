/*
 * Serves the worker-facing web API, routing each request to a handler method by its API key. Four
 * overrides split traffic by HTTP verb and by whether the base handler has already resolved a
 * SecureWorker for the caller. Unknown keys on the open GET/POST paths go back to the base class,
 * while the secure paths answer 501 themselves. The shown handlers page through repair records for
 * the caller's organize code, and build a service-point QR code image, sometimes composed onto a
 * poster template by Draw. Results are written to the response as JSON through
 * APIUtility.AjaxSuccess rather than returned.
 */
using System;
using System.IO;
using Bralera.Core;
using Bralera.Models;
using System.Drawing;
using System.Net;
using System.Web;
using Bralera.Utils;
using Bralera.WeChat.MP.app;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>
        /// Routes GET requests that carry no SecureWorker, so each target here reads only the
        /// HttpContext. Matching is an exact, case-sensitive string switch, so a differently cased
        /// key falls to the default branch.
        /// </summary>
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "test":
                    this.test(context);
                    break;
                case "GetWorkOrderInfo": //报修单详情
                    this.GetWorkOrderInfo(context);
                    break;
                case "WorkerSysCode":
                    this.WorkerSysCode(context);
                    break;
                case "RegPolicy": //注册协议
                    this.RegPolicy(context);
                    break;
                case "VirtualAXBBindRecord"://通话记录
                    this.VirtualAXBBindRecord(context);
                    break;
                case "GetContractFee"://合同应缴费用查询
                    this.GetContractFee(context);
                    break;
                case "SubmitWorkerContractFeePay":
                    this.SubmitWorkerContractFeePay(context);
                    break;
                case "PayWorkerContractFeePay":
                    this.PayWorkerContractFeePay(context);
                    break;
                case "GetWorkerInfo":
                    this.GetWorkerInfo(context);
                    break;
                case "GetOrganizeInfo":
                    this.GetOrganizeInfo(context);
                    break;
                default:
                    // Keys not listed here are handed to BaseHandler, which decides how to answer
                    // them.
                    base.HandleHttpGET(apiKey, context);
                    break;
            }
        }

        /// <summary>
        /// Routes POST requests that carry no SecureWorker, such as the registration and
        /// verification-code steps.
        /// </summary>
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            switch (apiKey)
            {
                case "WorkerStepOne": //验证
                    this.WorkerStepOne(context);
                    break;
                case "WorkerStepTwo": //验证
                    this.WorkerStepTwo(context);
                    break;
                case "WorkerReg": //注册
                    this.WorkerReg(context);
                    break;
                case "SubImage": //上传图片
                    this.SubImage(context);
                    break;

                case "SendWorkerVerifyCode":
                    this.SendWorkerVerifyCode(context); //发送验证码
                    break;
                case "SubmitWorkerContractFeePay"://合同应缴费用下载；
                    this.SubmitWorkerContractFeePay(context);
                    break;
                // The zero-amount confirmation key and the payment key below both call
                // PayWorkerContractFeePay, so that one method serves both keys.
                case "PayWorkerContractFeeZero"://合同应缴费用确认;
                    this.PayWorkerContractFeePay(context);
                    break;
                case "PayWorkerContractFeePay"://合同应缴费用支付;
                    this.PayWorkerContractFeePay(context);
                    break;
                default:
                    base.HandleHttpPOST(apiKey, context);
                    break;

            }
        }


        /// <summary>
        /// Routes GET requests after the base class has produced a SecureWorker, and passes it to
        /// each handler as the caller's identity.
        /// </summary>
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {

                //虚拟电话
                case "VirtualAXBBind"://绑定无显号码
                    this.VirtualAXBBind(user, context);
                    break;
                case "VirtualAXBUnBind"://解绑定无显号码
                    this.VirtualAXBUnBind(user, context);
                    break;

                case "BindingSecond"://绑定二类客户
                    this.BindingSecond(user, context);
                    break;
                case "UpdateBinding":
                    this.UpdateBinding(user, context);
                    break;

                case "GetWorkerStock": //网点领料
                    this.GetWorkerStock(user, context);
                    break;
                case "GetWorkerAllStock"://工程师领料
                    this.GetWorkerAllStock(user, context);
                    break;
                case "GetWorkerApply"://领料信息查询
                    this.GetWorkerApply(user, context);
                    break;
                case "GetWorkerBackApply"://领料退货信息
                    this.GetWorkerBackApply(user, context);
                    break;
                case ("GetWorkerLimitedMoney")://上门取件服务费
                    this.GetWorkerLimitedMoney(user, context);
                    break;

                case "GetServicePointWorker":
                    this.GetServicePointWorker(user, context);
                    break;

                case "ApplyMaterialRecycle":
                    this.ApplyMaterialRecycle(user, context);
                    break;
                case "ApplyMaterial":
                    this.ApplyMaterial(user, context);
                    break;
                case "CheckWorkerStock":
                    this.CheckWorkerStock(user, context);
                    break;
                case "UpdateStockTest":
                    UpdateStockTest(user, context);
                    break;
                case "GetWorkerPerformance":
                    this.GetWorkerPerformance(user, context);
                    break;
                case "RecordTDSByWorker":
                    this.RecordTDSByWorker(user, context);
                    break;
                case "GetLessMoneyLimited":
                    this.GetLessMoneyLimited(user, context);
                    break;
                case "GetWorkerMemoList":
                    this.GetWorkerMemoList(user, context);
                    break;
                case "GetWorkerMemoDetail":
                    this.GetWorkerMemoDetail(user, context);
                    break;
                case "GetWorkerSign":
                    this.GetWorkerSign(user, context);
                    break;
                case "AddWorker":
                    this.AddWorker(user, context);
                    break;
                case "GetWorkerInfo":
                    this.GetWorkerInfo(user, context);
                    break;
                case "GetWorkerLeftDay":
                    this.GetWorkerLeftDay(user, context);
                    break;

                case "WorkerList":
                    this.WorkerList(user, context);
                    break;
                case "PayList":
                    this.PayList(user, context);
                    break;

                case "WorkerStatic":
                    this.WorkerStatic(user, context);
                    break;
                case "GetIntegralList":
                    this.GetIntegralList(user, context);
                    break;
                case "GetIntegralRule":
                    this.GetIntegralRule(user, context);
                    break;
                case "GetIntegralRuleRadio":
                    this.GetIntegralRuleRadio(user, context);
                    break;
                case "GetServicePointCode"://获取服务网点推荐二维码
                    this.GetServicePointCode(user, context);
                    break;
                case "GetUserRepairList":
                    this.GetUserRepairList(user, context);
                    break;
                case "GetForeignUserRepairList":
                    this.GetForeignUserRepairList(user, context);
                    break;
                default:
                    // Any key not in this list gets a 501 NotImplemented failure, and return ends
                    // the method here.
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    return;
            }
        }



        /// <summary>
        /// Routes authenticated POST requests. Several keys also appear on the secure GET switch
        /// and reach the same methods, so those handlers accept either verb.
        /// </summary>
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            switch (apiKey)
            {
                //虚拟电话
                case "VirtualAXBBind"://绑定无显号码
                    this.VirtualAXBBind(user, context);
                    break;
                case "VirtualAXBUnBind"://解绑定无显号码
                    this.VirtualAXBUnBind(user, context);
                    break;
                case "BindingSecond"://绑定二类客户
                    this.BindingSecond(user, context);
                    break;
                case "UpdateBinding":
                    this.UpdateBinding(user, context);
                    break;

                case "ApplyMaterial": //领料申请
                    this.ApplyMaterial(user, context);
                    break;
                case "ApplyMaterialRecycle": //退料申请
                    this.ApplyMaterialRecycle(user, context);
                    break;
                case "ApplyChecked": //审批
                    this.ApplyChecked(user, context);
                    break;
                case "GetWorkerPerformance":
                    this.GetWorkerPerformance(user, context);
                    break;
                case "DelWorkerMaterial"://删除工单备件
                    this.DelWorkerMaterial(user, context);
                    break;
                case "RecordTDSByWorker"://录入tds
                    this.RecordTDSByWorker(user, context);
                    break;
                case "GetWorkerMemoList":
                    this.GetWorkerMemoList(user, context);
                    break;
                case "GetWorkerMemoDetail":
                    this.GetWorkerMemoDetail(user, context);
                    break;
                case "GetWorkerSign":
                    this.GetWorkerSign(user, context);
                    break;
                case "GetWorkerTuiList":
                    this.GetWorkerTuiList(user, context);
                    break;
                case "GetWorkertQRCode":
                    this.GetWorkertQRCode(user, context);
                    break;
                case "GetOneMaterialALLWorkerStock":
                    this.GetOneMaterialALLWorkerStock(user, context);
                    break;
                case "AddWorkerMemo"://创建备忘录
                    this.AddWorkerMemo(user, context);
                    break;
                case "AddWorkerSign":
                    this.AddWorkerSign(user, context);
                    break;
                case "FinishWorkerMemo":
                    this.FinishWorkerMemo(user, context);
                    break;
                case "DeleteWorkerMemo"://删除备忘录
                    this.DeleteWorkerMemo(user, context);
                    break;
                case "DelWorkerSign":
                    this.DelWorkerSign(user, context);
                    break;
                case "AddWorker":
                    this.AddWorker(user, context);
                    break;

                case "EditWorker":
                    this.EditWorker(user, context);
                    break;
                case "DelWorker":
                    this.DelWorker(user, context);
                    break;
                case "WorkerList":
                    this.WorkerList(user, context);
                    break;
                case "EditWorkerInfo":
                    this.EditWorkerInfo(user, context);
                    break;
                case "WorkerSignIn":
                    this.WorkerSignIn(user, context);
                    break;
                case "EditPayInfo":
                    this.EditPayInfo(user, context);
                    break;
                case "SubmitWorkerContractFeePay"://合同应缴费用下载；
                    // On this secure path SubmitWorkerContractFeePay gets the user argument as
                    // well, while the open GET and POST switches call the overload that takes only
                    // the context.
                    this.SubmitWorkerContractFeePay(user, context);
                    break;

                default:
                    APIUtility.AjaxFail("0", "Not Implemented！", HttpStatusCode.NotImplemented, context);
                    return;
            }
        }


        /// <summary>
        /// 读取工程师个人报修点记单
        /// </summary>
        /// <param name="Secureuser"></param>
        /// <param name="context"></param>
        public void GetUserRepairList(SecureWorker Secureuser, HttpContext context)
        {
            // totalCount, pageCount and currIndex start at zero and are filled by reference by the
            // service call below. They are then echoed beside the list.
            int totalCount = 0;
            int pageCount = 0;
            int currIndex = 0;
            int pageSize = 10;
            int pageIndex = 1;
            var sortWord = context.Request["sortWord"];
            var Status = context.Request["Status"];
            // Whenever CheckNum returns 0 for a parameter, the default of 10 rows per page or page
            // 1 is kept. CheckNum is called a second time to get the value that is actually used.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageIndex = CheckNum(context.Request["pageNum"]) == 0 ? pageIndex : CheckNum(context.Request["pageNum"]);
            // The search is scoped to the caller's OrganizeCode, not to any organize code in the
            // request. Status filters the records and the last argument is always an empty string.
            var list = new sms_WXRepairService().GetUserWXReportServiceList(sortWord, Secureuser.OrganizeCode, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex, Status, "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { list= list, totalCount, pageCount, currIndex }), "操作成功", context);
        }

        /// <summary>
        /// 读取工程师个人报修点记单
        /// </summary>
        /// <param name="Secureuser"></param>
        /// <param name="context"></param>
        public void GetForeignUserRepairList(SecureWorker Secureuser, HttpContext context)
        {
            int totalCount = 0;
            int pageCount = 0;
            int currIndex = 0;
            int pageSize = 10;
            int pageIndex = 1;
            // Same paging flow as GetUserRepairList, but the search text comes from the keywords
            // parameter, and the query goes to GetForeignUserWXReportServiceList.
            var sortWord = context.Request["keywords"];
            var Status = context.Request["Status"];
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageIndex = CheckNum(context.Request["pageNum"]) == 0 ? pageIndex : CheckNum(context.Request["pageNum"]);
            var list = new sms_WXRepairService().GetForeignUserWXReportServiceList(sortWord, Secureuser.OrganizeCode, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex, Status, "");
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { list = list, totalCount, pageCount, currIndex }), "操作成功", context);
        }


        /// <summary>
        /// 获取服务网点推荐二维码
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetServicePointCode(SecureWorker user, HttpContext context)
        {
            string organizecode = context.Request["organizecode"];
            // Defaults to "0" only when the parameter is missing, so the later IsNullOrEmpty check
            // skips the level lookup only when an empty string is sent explicitly.
            string organizelevel = context.Request["organizelevel"] ?? "0";//推荐等级
            string OfficeAddress = "";
            string APPID = context.Request["APPID"];
            string Secret = "";
            // APPID is matched against MerchantNo to find the app settings whose MerchantSecretKey
            // decides which WeChat app instance generates the code.
            var appsetting = new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", APPID), true);
            // Selects the organize row with aliased columns (myLevel, tuiLevel, QRCodePic), and
            // those properties are overwritten before the row is returned. The code reads
            // OrganizeID from the result directly, so it expects the lookup to find a row.
            var result = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("OrganizeID,OrganizeCode,OrganizeName,OrganizeLevel as myLevel,PointManageMan,RecommandOrganize as tuiLevel,OfficeAddressPic as QRCodePic").AndWhere("OrganizeCode", organizecode), true);

            // The OrganizeID goes into the QR scene string as "id@WorkerCode". For example, ID 42
            // and worker W001 give "42@W001".
            int organizeinfo = result.OrganizeID;

            // With matching app settings, the code comes from the agent app built with that secret
            // and is stored as a plain image, without a poster.
            if (appsetting != null)
            {
                Secret = appsetting.MerchantSecretKey;
                WXAppAPI appService = APIUtility.GetAgentAppInstance(APPID, Secret);
                //获取二维码
                Image img = appService.GetWXACodeUnlimited("pagesB/declarationform/declarationform", organizeinfo.ToString() + "@" + user.WorkerCode);
                // Saves the code image under the organize code and level, and returns a path that
                // later steps reuse.
                OfficeAddress = UploadHelper.MicroServicePointImage(organizecode, organizelevel, img);
            }
            // Runs when no settings matched or their secret was empty. In the second case both
            // blocks run, and this block's poster path replaces the image saved above.
            if (string.IsNullOrEmpty(Secret))
            {
                // The fallback app instance comes from GetWXAppInstance with an empty argument,
                // and only this branch passes the saved image through Draw.
                WXAppAPI appService = APIUtility.GetWXAppInstance("");
                //获取二维码
                Image img = appService.GetWXACodeUnlimited("pagesB/declarationform/declarationform", organizeinfo.ToString() + "@" + user.WorkerCode);
                OfficeAddress = UploadHelper.MicroServicePointImage(organizecode, organizelevel, img);
                // The worker code is passed as Draw's mobile argument, so it is the text printed
                // after the hotline label on the poster.
                OfficeAddress = Draw(OfficeAddress, user.WorkerCode, organizecode);
            }
            if (!string.IsNullOrEmpty(organizelevel))
            {
                // Turns the level value into its NetPointLevel code text, and that text replaces
                // the tuiLevel column read from the organize row.
                var tuilevel = new sys_codeService().GetCodeByValueImport(organizelevel, "NetPointLevel"); //上一级推荐等级
                result.tuiLevel = tuilevel;
            }
            var mylevel = ""; //自己的等级
            // myLevel is always blanked, so the OrganizeLevel value selected from the database
            // never reaches the client.
            result.myLevel = mylevel;
            // The client receives whichever image path the branches above produced last, or an
            // empty string if neither branch ran.
            result.QRCodePic = OfficeAddress;
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(result), "操作成功", context);

        }

        /// <summary>
        /// Composes a poster from a fixed template image, a downsized QR image and two lines of
        /// text. It saves the poster as a JPEG under the organize folder and returns its public
        /// URL.
        /// </summary>
        public string Draw(string strpic,string mobile, string organizecode)
        {
            //初始模板
            string templateImage = HttpContext.Current.Server.MapPath("/MicroAPI/static/templatexiu.png");

            // The template is loaded from a site-root path, and everything is drawn onto this
            // image before it is saved.
            Image image = Image.FromFile(templateImage);
            //二维码
            string image_path = HttpContext.Current.Server.MapPath("../" + strpic);
            Image newImage = ApiUtils.ReduceImage(image_path, 300, 300);
            // The QR image is shrunk through ReduceImage with 300 by 300 as the target, then drawn
            // with its right edge 50 px and its bottom edge 80 px in from the template's edges.
            // For example, a 600 by 900 template and a 300 by 300 code put its top-left corner at
            // (250, 520).
            using (Graphics tu = Graphics.FromImage(image))
            {
                //绘制素材
                //二维码  
                tu.DrawImage(newImage, new Rectangle(image.Width - newImage.Width - 50, image.Height - newImage.Height - 80, newImage.Width, newImage.Height), 0, 0, newImage.Width, newImage.Height, GraphicsUnit.Pixel);
                Font font1 = new Font("Microsoft YaHei", 14, FontStyle.Regular);
                // Both text lines use fixed pixel positions, at (125, 330) and (75, 355), so a
                // template of a different size would need these coordinates changed.
                tu.DrawString(" 报修报装  扫一扫 ", font1, new SolidBrush(Color.Black), 125, 330);

                Font font2 = new Font("Microsoft YaHei", 16, FontStyle.Regular);
                tu.DrawString("服务热线：" + mobile, font2, new SolidBrush(ColorTranslator.FromHtml("#24208b")), 75, 355);
            }

            // Each organize code has one poster file, so a new call for the same code writes over
            // the previous poster.
            string filePath = "/UploadImg/ServicePoint/" + organizecode + "/poster_" + organizecode + ".jpg";  //获取、初始化文件保存目录和文件名称
            string PhysicAll = Path.GetFullPath(HttpContext.Current.Server.MapPath(filePath)); //根据目录和文件名称初始化文件的绝对路径
            // The root is normalized to end in exactly one separator, so a sibling folder whose
            // name merely starts with ServicePoint cannot pass the prefix test below.
            string posterRoot = Path.GetFullPath(HttpContext.Current.Server.MapPath("/UploadImg/ServicePoint/")).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // An organize code containing path segments that resolve outside the ServicePoint
            // folder makes Draw throw ArgumentException before anything is written.
            if (!PhysicAll.StartsWith(posterRoot, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid organize code.", "organizecode");
            }
            // Save writes into the organize code's subfolder, and this code never creates that
            // folder, so it has to exist already.
            image.Save(PhysicAll, System.Drawing.Imaging.ImageFormat.Jpeg);

            // The returned value is the ImagePath config setting joined to the virtual path, not
            // the physical path the image was saved to.
            string configdomainpath = ZConfig.GetOtherConfigString("ImagePath");
            PhysicAll = configdomainpath + filePath;
            return PhysicAll;
        }

    }
}
