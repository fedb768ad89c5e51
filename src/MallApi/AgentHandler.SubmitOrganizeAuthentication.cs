/*
 * Handles an organisation certification submission: it parses the JSON request body, logs the
 * submitted fields, and updates the sys_organize row whose OrganizeCode matches the request. A
 * Type of "0" stores organisation details, and any other Type stores details of the certifying
 * person. It then replies with success, or with a failure at HTTP 405 when OrganizeCode is
 * missing.
 */
using Newtonsoft.Json.Linq;
using Bralera.Core;
using Bralera.Models;
using System;
using System.Net;
using System.Web;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 代理商相关
    /// </summary>
    public partial class AgentHandler : API.BaseHandler
    {
        /// <summary>
        /// 组织机构认证提交
        /// </summary>
        public void SubmitOrganizeAuthentication(HttpContext context)
        {
            int result = 0;
            string json = getJson(context);
            // The body is read as a dynamic JObject, so a property absent from the request becomes
            // a null string below.
            dynamic obj = JObject.Parse(json);

            //状态（0：默认;1：已提交信息;2：认证通过;3：认证失败/重新认证）
            string State = "1";
            string Type = obj.Type;
            string PointManageMan = obj.PointManageMan;
            string PointManageTel = obj.PointManageTel;
            string CertificationPeopleName = obj.CertificationPeopleName;
            string CertificationPeopleCard = obj.CertificationPeopleCard;
            string FRIDCardPic = obj.FRIDCardPic;
            string OrganizeName = obj.OrganizeName;
            string BusinessLicenseCard = obj.BusinessLicenseCard;
            string FRAccountPic = obj.FRAccountPic;
            string Remark = obj.Remark;
            string org = "";

            // The raw fields are written to the error log joined by commas, before OrganizeCode is
            // checked, so rejected calls are recorded too.
            new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", Type + "," + PointManageMan + "," + PointManageTel + "," + CertificationPeopleName + "," + CertificationPeopleCard + "," + FRIDCardPic + "," + Remark + "," + obj.OrganizeCode).Column("targetpage", "SubmitOrganizeAuthentication"));

            // Both a null and an empty OrganizeCode are rejected; for example {"OrganizeCode":""}
            // takes the failure branch.
            if (obj.OrganizeCode != null && obj.OrganizeCode != "")
            {
                org = obj.OrganizeCode;

                // Only Type "0" selects the organisation columns; any other value, including null,
                // selects the person columns, and each branch leaves the other branch's columns
                // unchanged.
                if (Type == "0")
                {
                    result = new sys_organizeService().Update(ParamUpdate.Instance()
                         .Column("State", State)
                        .Column("Type", Type)
                        .Column("PointManageMan", PointManageMan)
                        .Column("PointManageTel", PointManageTel)
                        .Column("OrganizeName", OrganizeName)
                        .Column("BusinessLicenseCard", BusinessLicenseCard)
                        .Column("FRAccountPic", FRAccountPic)
                        .Column("Remark", Remark)
                        .AndWhere("OrganizeCode", org)
                    );
                }
                else
                {
                    result = new sys_organizeService().Update(ParamUpdate.Instance()
                         .Column("State", State)
                        .Column("Type", Type)
                        .Column("PointManageMan", PointManageMan)
                        .Column("PointManageTel", PointManageTel)
                        .Column("CertificationPeopleName", CertificationPeopleName)
                        .Column("CertificationPeopleCard", CertificationPeopleCard)
                        .Column("FRIDCardPic", FRIDCardPic)
                        .Column("Remark", Remark)
                        .AndWhere("OrganizeCode", org)
                    );
                }

                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject("1"), "操作成功", context);
            }
            else
            {
                // The failure reply carries code "0" with status 405.
                APIUtility.AjaxFail("0", "组织机构编码不能为空,请检查参数信息!", HttpStatusCode.MethodNotAllowed, context);
            }
        }
    }
}
