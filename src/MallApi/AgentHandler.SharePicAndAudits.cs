/*
 * Serves agent-mall requests that build a shareable invitation poster or record headquarters audit
 * decisions on shipping, retail, retail-return and recycling bills. Each handler first loads the
 * caller's enabled user row by worker code and goes on only when that row has an organize code.
 * SharePic looks up level display names and passes them to Draw, which paints a QR image, a round
 * avatar and text onto a template picture, saves it under the agent upload folder and returns a
 * URL built from a configured image root. The audit handlers pass the bill number to a service's
 * Audit, most then stamp audit columns, and each answers success only when its final count is
 * exactly one.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Net;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Web.WebAPI.API;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获取分享图
        /// </summary>
        public void SharePic(SecureWorker user, HttpContext context)
        {
            var doCount = 0;
            sys_userService userservice = new sys_userService();
            // Only OrganizeCode is selected. A disabled or unknown worker gives no row, and this
            // method then writes no response at all.
            var userinfo = userservice.GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (userinfo != null && !String.IsNullOrEmpty(userinfo.OrganizeCode))
            {
                sys_organizeService organizeService = new sys_organizeService();
                // The caller's organization supplies its code and level, and that level selects
                // the caller's display name from the agent standard table.
                var org = organizeService.GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("OrganizeCode", userinfo.OrganizeCode), true);
                var myorganizecode= org.OrganizeCode;
                var myorglevel = org.OrganizeLevel;
                var displayname = new sms_AgentStandardService().GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("OrganizeLevel", myorglevel), true).OrganizeLevelName;
                // The OrganizeLevel request field names the tier offered to the invitee. The same
                // value, defaulted to "0" when absent, also becomes a folder segment in Draw.
                var tuiorganizename = new sms_AgentStandardService().GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("OrganizeLevel", context.Request["OrganizeLevel"]), true).OrganizeLevelName;
                // A missing avatar URL or nickname falls back to an empty string before drawing.
                var headimgurl= context.Request["headimgurl"] ?? "";
                var nickname= context.Request["nickname"] ?? "";
                // Draw's returned URL is sent back as the success payload.
                var joinshopone = Draw(myorganizecode, displayname, tuiorganizename, context.Request["OrganizeLevel"] ?? "0",headimgurl, nickname);
                APIUtility.AjaxSuccessMsg(joinshopone, "操作成功！", context);
            }
        }

        /// <summary>
        /// Needs HttpContext.Current because every path is mapped from the site root. The QR source
        /// is expected at /UploadImg/Agent/{code}/{level}/{code}.jpg, and the poster is written
        /// beside it as poster_{code}.jpg.
        /// </summary>
        public string Draw(string myorganizecode, string myorganizename, string tuiorganizename,string level, string headimgurl, string nickname)
        {
            string bgimgpath = HttpContext.Current.Server.MapPath("/MallApi/static/home/template.jpg");//背景路径
            var bgimg = System.Drawing.Image.FromFile(bgimgpath);//底图

            // Both file paths embed the level taken from the request, so each is checked against
            // this root before the file is used. A value such as "../x" that resolves outside the
            // root makes EnsureInsideFolder throw.
            string agentRoot = HttpContext.Current.Server.MapPath("/UploadImg/Agent/");
            string path2=HttpContext.Current.Server.MapPath("/UploadImg/Agent/" + myorganizecode + "/" + level + "/" + myorganizecode + ".jpg");
            EnsureInsideFolder(path2, agentRoot);
            // ReduceImage is asked for 360x360 and CircleImage for 100x100. The placement below
            // uses the returned images' real sizes.
            var qrcode = ApiUtils.ReduceImage(path2, 360, 360);

            var headpicture = ApiUtils.CircleImage(headimgurl, 100, 100);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bgimg))
            {
                // The QR is placed from the bottom-right: x = width - qrWidth - 195, y = height -
                // qrHeight - 480. For example, a 750x1334 template with a 360x360 QR puts its
                // top-left at (195, 494).
                g.DrawImage(qrcode,
                    new System.Drawing.Rectangle(bgimg.Width - qrcode.Width - 195,
                        bgimg.Height - qrcode.Height - 480, qrcode.Width, qrcode.Height), 0, 0, qrcode.Width,
                    qrcode.Height, System.Drawing.GraphicsUnit.Pixel);
                // Each source image is disposed right after it is drawn, because nothing later
                // needs it.
                qrcode.Dispose();
                //添加头像
                g.DrawImage(headpicture, 330, 90, headpicture.Width, headpicture.Height);
                headpicture.Dispose();
                //添加昵称
                System.Drawing.Font fontnickname = new System.Drawing.Font("Microsoft YaHei", 22, System.Drawing.FontStyle.Regular);
                g.DrawString(nickname, fontnickname, new System.Drawing.SolidBrush(System.Drawing.Color.White), 350, 210);
                //标题文字左边
                System.Drawing.Font font4 = new System.Drawing.Font("Microsoft YaHei", 22, System.Drawing.FontStyle.Regular);
                // The text lines sit at fixed positions (y 270, 370, 430), so longer names are not
                // wrapped or re-centred.
                g.DrawString(myorganizename, font4, new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml("#24208b")), 290, 270);
                //标题文字右边
                System.Drawing.Font font00 = new System.Drawing.Font("Microsoft YaHei", 26, System.Drawing.FontStyle.Regular);
                g.DrawString("邀请您成为", font00, new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml("#24208b")),275,370);
                System.Drawing.Font font0 = new System.Drawing.Font("Microsoft YaHei", 26, System.Drawing.FontStyle.Regular);
                g.DrawString(tuiorganizename, font0, new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml("#24208b")),290,430);
            }

            // The poster path is built on its own, separately from path2, so it gets its own
            // containment check.
            string saveimgpath = HttpContext.Current.Server.MapPath("/UploadImg/Agent/" + myorganizecode  + "/" + level + "/poster_" + myorganizecode + ".jpg");//海报保存路径
            EnsureInsideFolder(saveimgpath, agentRoot);
            // Image.FromFile keeps the template file open until the image is disposed, so the
            // dispose follows the save.
            bgimg.Save(saveimgpath, System.Drawing.Imaging.ImageFormat.Jpeg);
            bgimg.Dispose();
            // path2 is reused as the site-relative poster path. With config root R, code A1 and
            // level 2, the result is R + "/UploadImg/Agent/A1/2/poster_A1.jpg".
            path2 = "/UploadImg/Agent/" + myorganizecode + "/" + level + "/poster_" + myorganizecode + ".jpg";
            string tmpRootDir = ZConfig.GetOtherConfigString("ImagePath");
            saveimgpath = tmpRootDir + path2;
            return saveimgpath;
        }

        /// <summary>
        /// GetFullPath resolves ".." segments first. The root is trimmed and given exactly one
        /// trailing separator, so a sibling such as "Agent2" cannot pass as inside "Agent". The
        /// prefix test ignores case, and failure throws instead of returning a flag.
        /// </summary>
        private static void EnsureInsideFolder(string path, string folder)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid image path.", "path");
            }
        }

        /// <summary>
        /// 总部发货单审核
        /// </summary>
        public void SaleSendAudit(SecureWorker user, HttpContext context)
        {
            var doCount = 0;
            sys_user worker = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (worker != null && !String.IsNullOrEmpty(worker.OrganizeCode))
            {
                // The raw body is written to the error log table under targetpage SaleSendAudit
                // before parsing, so each attempt is recorded even if parsing then throws.
                var curjson = getJson(context);
                new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", curjson).Column("targetpage", "SaleSendAudit"));
                // The body must be a JSON object. A missing logisticscompany, logisticsbillno or
                // billno key gives null for that value.
                dynamic jsonObj = (JObject)JsonConvert.DeserializeObject(curjson);
                string logisticscompany = jsonObj["logisticscompany"];
                string logisticsbillno = jsonObj["logisticsbillno"];
                string billno = jsonObj["billno"];

                psi_salesOutGoodsService outGoodsService = new psi_salesOutGoodsService();
                // The caller's organization must map to a warehouse, whose code goes to Audit
                // together with the bill number.
                var warehouseCode = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance()
                .Select("*").AndWhere("OrganizeCode", worker.OrganizeCode), true);
                doCount = outGoodsService.Audit(billno, warehouseCode.WarehouseCode);
                // Audit columns are stamped "passed" only after a positive Audit count. doCount
                // then takes this Update's row count, so success needs exactly one outbound row
                // with that BillNo; the logistics update's count is not checked.
                if (doCount > 0)
                {
                    doCount = new psi_salesOutboundService().Update(ParamUpdate.Instance().Column("AuditState", "passed")
                        .Column("AuditReason", "同意发货")
                        .Column("AuditPerson", user.WorkerCode)
                        .Column("AuditDate", DateTime.Now)
                        .AndWhere("BillNo", billno));
                    //更新网物流单号、物流公司
                    new psi_salesOutboundService().Update(ParamUpdate.Instance()
                        .Column("LogisticsBillNo", logisticsbillno)
                        .Column("LogisticsCompany", logisticscompany)
                        .AndWhere("BillNo", billno));
                }
            }
            if (doCount == 1)
            {
                APIUtility.AjaxSuccessMsg(doCount.ToString(), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(doCount.ToString(), "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// 总部零售单审核
        /// </summary>
        public void SalesAudit(SecureWorker user, HttpContext context)
        {
            // billno and reason are declared out here so the stamping Update after the success
            // check can use them.
            var doCount = 0;
            var reason = "";
            var billno = "";
            sys_user worker = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (worker != null && !String.IsNullOrEmpty(worker.OrganizeCode))
            {
                billno = context.Request["billno"];
                reason = context.Request["remark"];
                psi_retailsalesGoodsService outGoodsService = new psi_retailsalesGoodsService();
                // Audit gets null as its second argument, and only a count of exactly 1 leads on
                // to stamping.
                doCount = outGoodsService.Audit(billno, null);

            }
            if (doCount == 1)
            {
                psi_retailsalesService outService = new psi_retailsalesService();
                // Success is reported once Audit has returned 1, and the payload then carries this
                // Update's row count.
                doCount = outService.Update(ParamUpdate.Instance().Column("AuditState", "passed")
                        .Column("AuditReason", reason)
                        .Column("AuditPerson", user.WorkerCode)
                        .Column("AuditDate", DateTime.Now)
                        .AndWhere("BillNo", billno));
                APIUtility.AjaxSuccessMsg(doCount.ToString(), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(doCount.ToString(), "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// 总部零售单退货审核
        /// </summary>
        public void SalesBackAudit(SecureWorker user, HttpContext context)
        {
            var doCount = 0;
            var reason = "";
            var billno = "";
            var comment = "";
            sys_user worker = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (worker != null && !String.IsNullOrEmpty(worker.OrganizeCode))
            {
                billno = context.Request["billno"];
                reason = context.Request["remark"];
                // The request field "reason" is passed as status, while "remark" is passed as
                // comment.
                comment = context.Request["reason"];
                psi_warehousingGoodsService serivce = new psi_warehousingGoodsService();
                dynamic wareCalcParams = new ExpandoObject();
                wareCalcParams.status = comment;
                wareCalcParams.comment = reason;
                // No audit columns are stamped here; the response rests only on Audit returning 1.
                doCount = serivce.Audit(billno, wareCalcParams);
            }
            if (doCount == 1)
            {
                APIUtility.AjaxSuccessMsg(doCount.ToString(), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(doCount.ToString(), "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }

        /// <summary>
        /// 回收退货审核
        /// </summary>
        public void RecyclingAudit(SecureWorker user, HttpContext context)
        {
            var doCount = 0;
            sys_user worker = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1), true);
            if (worker != null && !String.IsNullOrEmpty(worker.OrganizeCode))
            {
                var billno = context.Request["billno"];
                var reason = context.Request["reason"];
                // ispass picks the branch: "1" runs Audit and then marks the bill passed, "0" only
                // marks it reject, and any other value leaves doCount at 0 and fails.
                var ispass = context.Request["ispass"];
                psi_recyclingService recyclingservice = new psi_recyclingService();
                if (ispass == "1")
                {
                    doCount = recyclingservice.Audit(billno);
                    if (doCount > 0)
                    {
                        // doCount becomes this Update's count, and the notification below is sent
                        // whatever that count is.
                        doCount = recyclingservice.Update(ParamUpdate.Instance().Column("AuditState", "passed")
                            .Column("AuditReason", reason)
                            .Column("AuditPerson", user.WorkerCode)
                            .Column("AuditDate", DateTime.Now)
                            .AndWhere("BillNo", billno));
                        //通知
                        psi_recycling psirecycing = recyclingservice.GetModel(ParamQuery.Instance().Select("*")
                        .AndWhere("BillNo", billno), true);
                        if (psirecycing != null)
                        {
                            var warehouse = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance().Select("*")
                            .AndWhere("WarehouseCode", psirecycing.Warehouse), true);
                            new sys_WebMessageService().SendMsg(warehouse.OrganizeCode, AgentMessageType.OutStock, "退货审核通过", string.Format(AgentMicroPath.OutStock, billno, psirecycing.Warehouse), worker.UserCode, worker.OrganizeCode);
                        }
                    }
                }
                else if (ispass == "0")
                {
                    // Rejection skips Audit entirely: the bill is only stamped, and its
                    // warehouse's organization is told the return was not passed.
                    doCount = recyclingservice.Update(ParamUpdate.Instance().Column("AuditState", "reject")
                        .Column("AuditReason", reason)
                        .Column("AuditPerson", user.WorkerCode)
                        .Column("AuditDate", DateTime.Now)
                        .AndWhere("BillNo", billno));
                    //通知
                    psi_recycling psirecycing = recyclingservice.GetModel(ParamQuery.Instance().Select("*")
                    .AndWhere("BillNo", billno), true);
                    if (psirecycing != null)
                    {
                        var warehouse = new sys_warehouseOrganizeMapService().GetModel(ParamQuery.Instance().Select("*")
                        .AndWhere("WarehouseCode", psirecycing.Warehouse), true);
                        new sys_WebMessageService().SendMsg(warehouse.OrganizeCode, AgentMessageType.OutStock, "退货审核不通过", string.Format(AgentMicroPath.OutStock, billno, psirecycing.Warehouse), worker.UserCode, worker.OrganizeCode);
                    }
                }
            }
            // As in the other audits, only exactly one updated row counts as success.
            if (doCount == 1)
            {
                APIUtility.AjaxSuccessMsg(doCount.ToString(), "操作成功", context);
            }
            else
            {
                APIUtility.AjaxFail(doCount.ToString(), "操作失败", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
