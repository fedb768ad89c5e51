/*
 * Registers a new service point or edits an existing one from a JSON request body, storing it as a
 * row in sys_organize. The raw payload is logged first. A non-empty OrganizeCode in the request
 * updates that row. Otherwise the parent organization is looked up by the OrganizeID sent as
 * UperOrganize, and the new code is built by appending a two-digit sequence to the parent's code.
 * The new row is then inserted and a review message is sent to the parent, and the result is
 * returned through APIUtility.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using Bralera.Core;
using Bralera.Core.Enum;
using Bralera.Models;
using Bralera.Utils;
using System.Net;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// AgentHandler 的摘要说明
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {

        /**************************服务网点入住API开始******************************************************/

        public void SubmitOrganize(HttpContext context)
        {
            int iResult = 0;
            var JSONParam = getJson(context);
            // Every field below is read by key from this parsed object and stored as a string.
            dynamic _dynamic = (JObject)JsonConvert.DeserializeObject(JSONParam);
            string PointShortName;
            PointShortName = _dynamic["OrganizeName"]; //服务网点名称
            string PointManageMan;
            PointManageMan = _dynamic["PointManageMan"]; //网点管理员
            string PointManageTel;
            PointManageTel = _dynamic["PointManageTel"]; //网点电话
            string PointAddress;
            PointAddress = _dynamic["PointAddress"]; //网点地址
            string Industry;
            Industry = _dynamic["Industry"]; //行业
            string IsPractice;
            IsPractice = _dynamic["IsPractice"]; //是否为手机维修

            string OrganizeLevel;
            OrganizeLevel = _dynamic["OrganizeLevel"]; //网点级别

            string UperOrganize;
            UperOrganize = _dynamic["UperOrganize"]; //上级机构

            string MicroOpenID;
            MicroOpenID = _dynamic["MicroOpenID"]; //招募员 

            string PicUrl;
            PicUrl = _dynamic["PicUrl"];
            string OrganizeCode = "";

            // The raw JSON is logged with the page name before any branching, so each call is
            // recorded, including edits and rejected adds.
            var service = new app_error_logService();
            service.Insert(ParamInsert.Instance()
                .Column("errortime", DateTime.Now)
                .Column("errormessage", JSONParam)
                .Column("targetpage", "SubmitOrganize"));
            

            // A present, non-empty OrganizeCode selects the edit path; a missing or empty one
            // falls through to creating a new point.
            if (_dynamic["OrganizeCode"] != null && _dynamic["OrganizeCode"] != "")
            {
                //是编辑
                OrganizeCode = _dynamic["OrganizeCode"];
                sys_organizeService serviceOrg = new sys_organizeService();
                // Only the listed columns are rewritten, and IsValidPoint and IsServicePoint are
                // forced to "1"; PointManageTel, OrganizeLevel, UperOrganize and MicroOpenID keep
                // their stored values. The success reply is sent whatever iResult holds.
                iResult = serviceOrg.Update(ParamUpdate.Instance()
                    .Column("PointShortName", PointShortName)
                    .Column("OrganizeName", PointShortName)
                    .Column("PointManageMan", PointManageMan)
                    .Column("PointAddress", PointAddress)
                    .Column("Industry", Industry)
                    .Column("IsPractice", IsPractice)
                     .Column("IsValidPoint", "1")
                    .Column("PicUrl", PicUrl)
                    .Column("IsServicePoint", "1")
                    .AndWhere("OrganizeCode", OrganizeCode));
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject("修改:" + OrganizeCode), "操作成功", context);

            }
            else
            {
                //新增
                var OrgEntity = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*")
                    .From("sys_organize ").AndWhere("OrganizeID", UperOrganize));
                // Without a parent row that has a code, no child code can be derived, so the
                // request ends with a fail response.
                if (OrgEntity == null || string.IsNullOrEmpty(OrgEntity.OrganizeCode))
                {
                    APIUtility.AjaxFail("0", "未设置经销商网点!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
                string UpOrganizeCode;
                UpOrganizeCode = OrgEntity.OrganizeCode;
                // This takes the largest two-character segment right after the parent code among
                // codes starting with it. For parent "01" with children "0101" and "0102", the SQL
                // substring starts at position 3 and yields "02"; the parent's own row contributes
                // an empty segment.
                var OrganizeNum = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("max(substring(organizecode,(" + (UpOrganizeCode.Length + 1).ToString() + "),2)) as Num")
                    .From("sys_organize ").AndWhere("", "organizecode like '" + UpOrganizeCode + "%'", Cp.SQL));
                var PUserCode = UperOrganize;

                //0101     0102

                //媒介查找
                var app = new sys_organizeService().GetModel(ParamQuery.Instance().Select("*")
                    .From("sys_organize ").AndWhere("OrganizeID", UperOrganize));
                // Levels are compared as integers. When the parent's level is at least the
                // requested one, the parent's level is read again by code, with "01" used if it is
                // empty, and PUserCode is cleared if that level is still at least the requested
                // one.
                if (Convert.ToInt32(app.OrganizeLevel) >= Convert.ToInt32(OrganizeLevel))
                {
                    //直接找上级
                    var POrganizeCode = app.OrganizeCode;

                    var POrgLevel = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("OrganizeLevel")
                    .From("sys_organize ").AndWhere("OrganizeCode", POrganizeCode));
                    string LastLevel = (!string.IsNullOrEmpty(POrgLevel.OrganizeLevel) ? POrgLevel.OrganizeLevel : "01");
                    if (POrgLevel != null && Convert.ToInt32(LastLevel) >= Convert.ToInt32(OrganizeLevel))
                    {
                        PUserCode = "";
                    }
                }
                string dOrganizeName;

                dOrganizeName = "";
                // The parent's name is stored below as RecommandOrganizeName.
                if (app != null)
                {
                    dOrganizeName = app.OrganizeName;
                }

                string AddOrganizeCode;
                string strAddNum = "01";
                // An empty maximum means the parent has no children yet, so the sequence stays
                // "01".
                if (OrganizeNum.Num != "")
                {
                    // The next number is zero-padded to two digits: "02" becomes "03", and "09"
                    // becomes "10" with no padding.
                    if (Convert.ToInt16(OrganizeNum.Num) + 1 < 10)
                    {
                        strAddNum = ("0" + (Convert.ToInt16(OrganizeNum.Num) + 1)).ToString();
                    }
                    else
                    {
                        strAddNum = (Convert.ToInt16(OrganizeNum.Num) + 1).ToString();
                    }
                }

                // Example: parent "01" plus "03" gives "0103", which is used for the insert, the
                // message and the reply.
                AddOrganizeCode = UpOrganizeCode + strAddNum.ToString();

                OrganizeCode = AddOrganizeCode;

                sys_organizeService service1 = new sys_organizeService();
                // The parent code fills ParentCode, RecommandOrganize and UperOrganize. OrganizeID
                // is derived from the new code and name, and the row is stored with NetPointType
                // "03" and AuditState "1".
                iResult = service1.Insert(ParamInsert.Instance().Column("OrganizeCode", OrganizeCode)
                        .Column("ParentCode", UpOrganizeCode)
                        .Column("PointShortName", PointShortName)
                        .Column("OrganizeName", PointShortName)
                        .Column("PointManageMan", PointManageMan)
                        .Column("PointManageTel", PointManageTel)
                        .Column("PointAddress", PointAddress)
                        .Column("Industry", Industry)
                        .Column("IsPractice", IsPractice)
                        .Column("IsValidPoint", "1")
                        .Column("OrganizeLevel", OrganizeLevel)
                        .Column("RecommandOrganize", UpOrganizeCode)
                        .Column("RecommandOrganizeName", dOrganizeName)
                        .Column("UperOrganize", UpOrganizeCode)
                        .Column("MicroOpenID", MicroOpenID)
                        .Column("PicUrl", PicUrl)
                        .Column("OrganizeID", ApiUtils.GetOrganizeID(OrganizeCode, PointShortName))
                        .Column("NetPointType", "03")
                        .Column("AuditState", "1")
                        .Column("IsServicePoint", "1"));
                // Only a successful insert sends the review message. It goes to the OrganizeID
                // from the request, with a link built from the new code.
                if (iResult > 0)
                {
                    sys_WebMessageService webMsgService = new sys_WebMessageService();
                    webMsgService.SendMsg(UperOrganize, AgentMessageType.RegAgent, PointManageMan + "加盟审核",
                        string.Format(AgentMicroPath.RegAgent, OrganizeCode), PointManageMan, OrganizeCode);
                }


                // The reply carries "新增:" followed by the generated code.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject("新增:" + OrganizeCode), "操作成功", context);

            }





        }
        /**************************服务网点入住APIB结束******************************************************/




    }
}
