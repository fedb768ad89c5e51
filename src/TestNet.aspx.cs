/*
 * Creates or updates organization records from JSON and renders invitation poster images.
 * SubmitOrganize reads the fields of a JSON object and logs the raw text. If an OrganizeCode is
 * given, it updates that record. Otherwise it builds a new child code under UperOrganize, inserts
 * the row and, if the insert succeeds, sends a join-review message to the parent. Draw composes a
 * template, a QR image, a circular avatar and text, and saves the result to the agent's upload
 * folder. Both methods work on their own, with no shared state and no required call order.
 */
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;
using Bralera.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Bralera.Web.WebAPI
{
    /// <summary>
    /// Page class whose work is in its public methods; its load handler does nothing.
    /// </summary>
    public class TestNet : System.Web.UI.Page
    {
        protected async void Page_Load(object sender, EventArgs e)
        {
        }

        //协议提交
        public void SubmitOrganize(string data)
        {
            int ret = 0;
            // The text must parse to a JSON object, or the cast throws; any missing key gives a
            // null string below.
            dynamic jo = (JObject)JsonConvert.DeserializeObject(data);
            string OrganizeName = jo["OrganizeName"];
            string PointManageMan = jo["PointManageMan"];
            string PointManageTel = jo["PointManageTel"];
            string PointAddress = jo["PointAddress"];
            string Industry = jo["Industry"];
            string IsPractice = jo["IsPractice"];
            string OrganizeLevel = jo["OrganizeLevel"];
            string UperOrganize = jo["UperOrganize"];
            string MicroOpenID = jo["MicroOpenID"];
            string PicUrl = jo["PicUrl"];
            string ID = "";

            // Stores the raw request text in the error log table, tagged "SubmitOrganize", before
            // anything is validated or written.
            new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", data).Column("targetpage", "SubmitOrganize"));

            // A non-empty OrganizeCode selects the update path; anything else creates a new
            // record.
            if (jo["OrganizeCode"] != null && jo["OrganizeCode"] != "")
            {
                ID = jo["OrganizeCode"];

                // Only these columns change; the phone, level, parent and OpenID are left as they
                // are, and the service-point flags are set to "1".
                ret = new sys_organizeService().Update(ParamUpdate.Instance()
                .Column("PointShortName", OrganizeName)
                .Column("OrganizeName", OrganizeName)
                .Column("PointManageMan", PointManageMan)

                .Column("PointAddress", PointAddress)
                .Column("Industry", Industry)
                .Column("IsPractice", IsPractice)
                .Column("IsValidPoint", "1")
                .Column("PicUrl", PicUrl)
                .Column("IsServicePoint", "1")


                .AndWhere("OrganizeCode", ID));
            }
            else
            {

                // A new record is created only if some organization with NetPointType "03" exists;
                // otherwise the method returns and nothing is written.
                Models.sys_organize regAgent = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").From("sys_organize ").AndWhere("NetPointType", "03"));
                if (regAgent == null || string.IsNullOrEmpty(regAgent.OrganizeCode))
                {
                    return;
                }

                // Reads the highest two-character segment that follows the parent code among codes
                // starting with it. For example, with UperOrganize "0102", SQL substring starts at
                // position 5, so existing "010201" and "010203" give Num "03". Quotes are doubled
                // so the parent code stays inside the LIKE literal, and UperOrganize must not be
                // null here.
                dynamic maxCode = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("max(substring(organizecode,(" + (UperOrganize.Length + 1).ToString() + "),2)) as Num").From("sys_organize ").AndWhere("", "organizecode like '" + UperOrganize.Replace("'", "''") + "%'", Cp.SQL));
                string parentcode = UperOrganize;
                Models.sys_organize model = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*").From("sys_organize ").AndWhere("OrganizeCode", UperOrganize));
                if (model != null && Convert.ToInt32(model.OrganizeLevel) >= Convert.ToInt32(OrganizeLevel))
                {
                    string UperOrganizeCode = model.UperOrganize;

                    dynamic uperLevel = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("OrganizeLevel").From("sys_organize ").AndWhere("OrganizeCode", UperOrganizeCode));
                    string OrganizeLevel1 = uperLevel != null && !string.IsNullOrEmpty(uperLevel.OrganizeLevel) ? uperLevel.OrganizeLevel : "01";
                    if (uperLevel != null && Convert.ToInt32(OrganizeLevel1) >= Convert.ToInt32(OrganizeLevel))
                    {
                        parentcode = "";
                    }
                }
                string RecommandOrganizeName = "";
                // The parent's name is stored as the recommender name, or left empty if the parent
                // code has no record.
                if (model != null)
                {
                    RecommandOrganizeName = model.OrganizeName;
                }
                string dcl = "01";
                // Next sequence is Num+1, padded with a leading zero below 10: "03" gives "04",
                // "09" gives "10". A non-numeric Num makes Convert.ToInt16 throw.
                if (maxCode.Num != "")
                {
                    dcl = (Convert.ToInt16(maxCode.Num) + 1 < 10 ? "0" + (Convert.ToInt16(maxCode.Num) + 1) : Convert.ToInt16(maxCode.Num) + 1).ToString();
                }

                // The new code is parent plus sequence, e.g. "0102" + "04" = "010204".
                ID = UperOrganize + dcl.ToString();

                //生成表数据
                ret = new sys_organizeService().Insert(ParamInsert.Instance()
                    .Column("OrganizeCode", ID)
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
                    .Column("PicUrl",PicUrl)
                    .Column("OrganizeID", ApiUtils.GetOrganizeID(ID, OrganizeName))
                    .Column("NetPointType", "03")
                    .Column("AuditState", "1")
                    .Column("IsServicePoint", "1")
                    );
                // The message goes to the parent only after a successful insert, and carries a
                // path formatted with the new code.
                if (ret > 0)
                {
                    new sys_WebMessageService().SendMsg(UperOrganize, AgentMessageType.RegAgent, PointManageMan + "加盟审核", String.Format(AgentMicroPath.RegAgent, ID), PointManageMan, ID);
                }
            }

        }

        /// <summary>
        /// Returns the physical path of the saved poster, "poster_" plus the code, in the same
        /// folder as the QR image.
        /// </summary>
        public string Draw(string myorganizecode, string myorganizename, string tuiorganizename, string level, string headimgurl, string nickname)
        {
            string path = Server.MapPath("/MallApi/static/home/template.jpg");
            // The QR image must already exist at UploadImg/Agent/{code}/{level}/{code}.jpg before
            // this runs.
            string path1 = Server.MapPath("/UploadImg/Agent/" + myorganizecode + "/" + level + "/" + myorganizecode + ".jpg");
            headimgurl = "https://thirdwx.qlogo.cn/mmopen/vi_32/Q0j4TwGTfTLvDC4niccQ2ywph3bTJoLxicMmzaJeK3tMzD8F4Cq521Go0iaQFtcviade4bohbfuDNo1kxCqCDDOmqA/132";
            using (Image fromImage = Image.FromFile(path))
            using (Image qrImage = ApiUtils.ReduceImage(path1, 360, 360))
            using (Image image = ApiUtils.CircleImage(headimgurl, 100, 100))
            {
                using (Graphics g = Graphics.FromImage(fromImage))
                using (Font font = new Font("Microsoft YaHei", 22, FontStyle.Regular))
                using (Font font3 = new Font("Microsoft YaHei", 26, FontStyle.Regular))
                using (SolidBrush white = new SolidBrush(Color.White))
                using (SolidBrush blue = new SolidBrush(ColorTranslator.FromHtml("#24208b")))
                {

                    // Places the QR image relative to the template's bottom-right: for a 750×1334
                    // template and a 360×360 QR, x = 750−360−195 = 195 and y = 1334−360−480 = 494.
                    g.DrawImage(qrImage, new Rectangle((fromImage.Width - qrImage.Width) - 195, (fromImage.Height - qrImage.Height) - 480, qrImage.Width, qrImage.Height), 0, 0, qrImage.Width, qrImage.Height, GraphicsUnit.Pixel);

                    // Avatar, nickname and the organization lines are drawn at fixed pixel
                    // positions, so a resized template moves them out of place.
                    g.DrawImage(image, 330, 90, image.Width, image.Height);
                    g.DrawString(nickname, font, white, 350, 210);

                    g.DrawString(myorganizename, font, blue, 290, 270);


                    g.DrawString("邀请您成为", font3, blue, 275, 370);

                    g.DrawString(tuiorganizename, font3, blue, 290, 430);
                }

                // Saving happens after the Graphics block has been disposed, so all drawing is
                // finished before the file is written.
                string path2 = Server.MapPath("/UploadImg/Agent/" + myorganizecode + "/" + level + "/poster_" + myorganizecode + ".jpg");
                fromImage.Save(path2, ImageFormat.Jpeg);
                return path2;
            }
        }

        /// <summary>
        /// Only writes an HTML line break into the page response.
        /// </summary>
        private void HandleWorkOrder(JObject item)
        {
            sms_WorkOrderService ser = new sms_WorkOrderService();
            Response.Write("<br/>");
        }
    }
}
