/*
 * Handles two jobs on one page: saving an organization submitted as JSON, and drawing a promotion
 * poster. SubmitOrganize first logs the raw JSON to the error log table. It then either updates
 * the record named by OrganizeCode or inserts a child under UperOrganize, whose code is the parent
 * code plus a two-digit sequence, and messages the parent. Draw stamps a stored QR image, an
 * avatar and three text lines onto a template image and saves the poster in the QR image's folder.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;
using Bralera.Utils;
using DateTime = System.DateTime;

namespace Bralera.Web.WebAPI
{
    public class TestTop : System.Web.UI.Page
    {
        /// <summary>
        /// Does nothing on load, so the other members run only when something calls them directly.
        /// </summary>
        protected async void Page_Load(object sender, EventArgs e)
        {
           
		}

        /// <summary>
        /// 提交机构
        /// </summary>
        /// <param name="data"></param>
        public void SubmitOrganize(string data)
        {
            int rst = 0;
            // Read through dynamic, each indexer result converts implicitly to string, and a key
            // that is absent gives null.
            dynamic jsonBody = (JObject)JsonConvert.DeserializeObject(data);
            //站点名称
            string OrganizeName = jsonBody["OrganizeName"];
            //负责人名称
            string PointManageMan = jsonBody["PointManageMan"];
            //联系电话
            string PointManageTel = jsonBody["PointManageTel"];
            //门店地址
            string PointAddress = jsonBody["PointAddress"];
            //行业类型
            string Industry = jsonBody["Industry"];
            //是否线下实体经营
            string IsPractice = jsonBody["IsPractice"];
            //机构级别
            string OrganizeLevel = jsonBody["OrganizeLevel"];
            //上级机构
            string UperOrganize = jsonBody["UperOrganize"];
            string MicroOpenID = jsonBody["MicroOpenID"];

            string PicUrl = jsonBody["PicUrl"];

            string OrganizeCode = "";

            // Runs before any branching, so every call leaves a log row holding the full request
            // body, even when the insert branch later returns early.
            new app_error_logService().Insert(
                Bralera.Core.ParamInsert.Instance()
                .Column("errortime", DateTime.Now)
                .Column("errormessage", data)
                .Column("targetpage", "SubmitOrganize"));

            //传递了编码，则修改数据
            if (jsonBody["OrganizeCode"] != null && jsonBody["OrganizeCode"] != "")
            {
                OrganizeCode = jsonBody["OrganizeCode"];

                // Leaves phone, level and parent unchanged, forces the valid and service flags to
                // "1", and stores the returned row count in rst.
                rst = new sys_organizeService().Update(
                            Bralera.Core.ParamUpdate.Instance()
                            .Column("PointShortName", OrganizeName)
                            .Column("OrganizeName", OrganizeName)
                            .Column("PointManageMan", PointManageMan)
                            .Column("PointAddress", PointAddress)
                            .Column("Industry", Industry)
                            .Column("IsPractice", IsPractice)
                            .Column("IsValidPoint", "1")
                            .Column("PicUrl", PicUrl)
                            .Column("IsServicePoint", "1")
                            .AndWhere("OrganizeCode", OrganizeCode)
                        );
            }
            else
            {
                // The insert path needs at least one organization with NetPointType "03" to exist;
                // otherwise it returns silently with nothing inserted and no message sent.
                sys_organize organize = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").From("sys_organize ")
                   .AndWhere("NetPointType", "03"), true);
                if (organize == null || string.IsNullOrEmpty(organize.OrganizeCode))
                {
                    return;
                }

                // The LIKE prefix keeps only the letters and digits of UperOrganize, while the
                // substring offset below uses the unfiltered length.
                string likeUperOrganize = new string(UperOrganize.Where(char.IsLetterOrDigit).ToArray());

                //父机构编码  
                dynamic result = new sys_organizeService().GetDynamic(ParamQuery.Instance()
                    .Select("max(" + ("substring(organizecode,(" + (UperOrganize.Length + 1).ToString() + "),2)")
                    + ") as Num")
                    .From("sys_organize ")
                    .AndWhere("", "organizecode like '" + likeUperOrganize + "%'", Cp.SQL), true);

                string AddOrganizeCode = UperOrganize;

                //上级用户
                sys_organize organizeModel =
                    new sys_organizeService().GetModel(
                        ParamQuery.Instance().Select("*").From("sys_organize ").AndWhere("OrganizeCode", UperOrganize), true);

                // If the parent's level number is not below the requested level, the grandparent's
                // level is looked up, with "01" as the default when it is blank; if that is also
                // not below the requested level, AddOrganizeCode is cleared. Convert.ToInt32
                // throws on non-numeric level text.
                if (organizeModel != null && Convert.ToInt32(organizeModel.OrganizeLevel) >= Convert.ToInt32(OrganizeLevel))
                {
                    string nUperOrganize = organizeModel.UperOrganize;
                    dynamic organizeLevel =
                        new sys_organizeService().GetDynamic(ParamQuery.Instance()
                            .Select("OrganizeLevel")
                            .From("sys_organize ")
                            .AndWhere("OrganizeCode", nUperOrganize), true);

                    string nLevel = organizeLevel != null && !string.IsNullOrEmpty(organizeLevel.OrganizeLevel) ? organizeLevel.OrganizeLevel : "01";

                    if (organizeLevel != null && Convert.ToInt32(nLevel) >= Convert.ToInt32(OrganizeLevel))
                    {
                        AddOrganizeCode = "";
                    }
                }

                string RecommandOrganizeName = "";
                // The recommender name stays empty when no organization has the given parent code.
                if (organizeModel != null)
                {
                    RecommandOrganizeName = organizeModel.OrganizeName;
                }

                //2位规则
                string Num_1 = "01";
                // An empty Num keeps "01" as the first child number; otherwise the maximum plus
                // one is padded to two digits: "07" becomes "08" and "09" becomes "10", but "99"
                // becomes "100", a three-digit suffix.
                if (result.Num != "")
                {
                    Num_1 = (Convert.ToInt16(result.Num) + 1 < 10
                        ? "0" + (Convert.ToInt16(result.Num) + 1)
                        : Convert.ToInt16(result.Num) + 1).ToString();
                }

                //自编码 
                OrganizeCode = UperOrganize + Num_1.ToString();

                // The new code is UperOrganize followed by Num_1, and UperOrganize also fills the
                // parent, recommender and upper columns. The record is written as type "03" with
                // audit state "1".
                rst = new sys_organizeService().Insert(
                ParamInsert.Instance()
                .Column("OrganizeCode", OrganizeCode)
                .Column("ParentCode", UperOrganize)
                .Column("PointShortName", OrganizeName)
                .Column("OrganizeName", OrganizeName)
                .Column("PointManageMan", PointManageMan)
                .Column("PointManageTel", PointManageTel)
                .Column("PointAddress", PointAddress)
                .Column("Industry", Industry)
                .Column("IsPractice", IsPractice)
                .Column("IsValidPoint", "1")
                .Column("OrganizeLevel", OrganizeLevel)
                .Column("RecommandOrganize", UperOrganize)
                .Column("RecommandOrganizeName", RecommandOrganizeName)
                .Column("UperOrganize", UperOrganize)
                .Column("MicroOpenID", MicroOpenID)
                .Column("PicUrl", PicUrl)
                .Column("OrganizeID", ApiUtils.GetOrganizeID(OrganizeCode, OrganizeName))
                .Column("NetPointType", "03")
                .Column("AuditState", "1")
                .Column("IsServicePoint", "1"));

                // The join-review message goes only after a successful insert. It is addressed to
                // the parent code and carries a link formatted with the new code.
                if (rst > 0)
                {
                    //发送消息
                    new sys_WebMessageService().SendMsg(UperOrganize, AgentMessageType.RegAgent, PointManageMan + "加盟审核",
                        string.Format(AgentMicroPath.RegAgent, OrganizeCode), PointManageMan, OrganizeCode);
                }
            }
        }

        /// <summary>
        /// 制作推广二维码
        /// </summary>
        /// <returns></returns>
        public string Draw(string myorganizecode, string myorganizename, string tuiorganizename, string level, string headimgurl, string nickname)
        {
            // The template is loaded and drawn on in memory; the result is saved under another
            // name, so the template file itself stays unchanged.
            var TempFileName = Server.MapPath("/MallApi/static/home/template.jpg");

            using (System.Drawing.Image TempImage = System.Drawing.Image.FromFile(TempFileName))
            {
                // The QR image must already exist at /UploadImg/Agent/{code}/{level}/{code}.jpg
                // and is scaled to a 360 by 360 box.
                var fileName = Server.MapPath("/UploadImg/Agent/" + myorganizecode + "/" + level + "/" + myorganizecode + ".jpg");
                //缩放二维码图片
                using (System.Drawing.Image CodeImage = ApiUtils.ReduceImage(fileName, 360, 360))
                {
                    //缩放头像图片
                    headimgurl = "https://thirdwx.qlogo.cn/mmopen/vi_32/Q0j4TwGTfTLvDC4niccQ2ywph3bTJoLxicMmzaJeK3tMzD8F4Cq521Go0iaQFtcviade4bohbfuDNo1kxCqCDDOmqA/132";
                    using (System.Drawing.Image avatarImage = ApiUtils.CircleImage(headimgurl, 100, 100))
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(TempImage))
                    {
                        // The QR code is placed from the template's bottom-right corner: for a 750
                        // by 1334 template and a 360-pixel code, x = 750-360-195 = 195 and y =
                        // 1334-360-480 = 494.
                        g.DrawImage(CodeImage, new System.Drawing.Rectangle(TempImage.Width - CodeImage.Width - 195, TempImage.Height - CodeImage.Height - 480, CodeImage.Width, CodeImage.Height), 0, 0, CodeImage.Width, CodeImage.Height, System.Drawing.GraphicsUnit.Pixel);
                        // The avatar and the white nickname below it use fixed pixel positions, so
                        // a template with a different layout would need new coordinates.
                        g.DrawImage(avatarImage, 330, 90, avatarImage.Width, avatarImage.Height);

                        //绘制昵称
                        using (System.Drawing.Font nameFont = new System.Drawing.Font("Microsoft YaHei", 22, System.Drawing.FontStyle.Regular))
                        using (System.Drawing.SolidBrush nameBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
                        {
                            g.DrawString(nickname, nameFont, nameBrush, 350, 210);
                        }

                        // The organization name, the fixed invitation phrase and the recommended
                        // organization name share one text colour and sit at y 270, 370 and 430.
                        using (System.Drawing.SolidBrush textBrush = new System.Drawing.SolidBrush(System.Drawing.ColorTranslator.FromHtml("#24208b")))
                        {
                            using (System.Drawing.Font cardnameFont = new System.Drawing.Font("Microsoft YaHei", 22, System.Drawing.FontStyle.Regular))
                            {
                                g.DrawString(myorganizename, cardnameFont, textBrush, 290, 270);
                            }

                            using (System.Drawing.Font tempFont = new System.Drawing.Font("Microsoft YaHei", 26, System.Drawing.FontStyle.Regular))
                            {
                                g.DrawString("邀请您成为", tempFont, textBrush, 275, 370);
                            }

                            using (System.Drawing.Font tempFont2 = new System.Drawing.Font("Microsoft YaHei", 26, System.Drawing.FontStyle.Regular))
                            {
                                g.DrawString(tuiorganizename, tempFont2, textBrush, 290, 430);
                            }
                        }
                    }
                }
                //保存文件
                string FilePath = Server.MapPath("/UploadImg/Agent/" + myorganizecode + "/" + level + "/poster_" + myorganizecode + ".jpg");
                // Saved as a JPEG with a "poster_" prefix beside the QR image, overwriting any
                // earlier poster for the same code and level.
                TempImage.Save(FilePath, System.Drawing.Imaging.ImageFormat.Jpeg);

                // Returns the physical server path produced by MapPath, not a URL.
                return FilePath;
            }
        }

        /// <summary>
        /// Writes an HTML line break to the response.
        /// </summary>
        private void HandleWorkOrder(JObject item)
        {
            //售后单
            var workOrderService = new sms_WorkOrderService();

            Response.Write("<br/>");
        }
    }
}
