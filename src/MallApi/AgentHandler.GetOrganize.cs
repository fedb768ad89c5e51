/*
 * Returns one organization's profile, found by MicroOpenID when one is given and otherwise by
 * OrganizeCode, and joined to its upper organization to pick up that parent's manager phone. The
 * row is reshaped in place: the contract period, contract code and authorizing unit are rewritten
 * as display text. Audit state and phones are copied to top-level fields, a level name is added,
 * and all of it goes out as one JSON success answer.
 */
using System;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;


using Bralera.Web.WebAPI.API;



namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void GetOrganize(HttpContext context)
        {
            String openid = context.Request["MicroOpenID"];
            string oztype = context.Request["OrganizeLevel"];
            string OrganizeCode = context.Request["OrganizeCode"];
            string appid = context.Request["appid"];

            // Records the three incoming identifiers in app_error_log under targetpage "openID"
            // before any lookup.
            new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", openid + "," + oztype + "," + OrganizeCode).Column("targetpage", "openID"));
            sys_organizeService s = new sys_organizeService();
            dynamic i = new System.Dynamic.ExpandoObject();
            // A non-empty MicroOpenID wins, so OrganizeCode is ignored whenever both are sent.
            if (!String.IsNullOrEmpty(openid))
            {
                    i = s.GetDynamic(ParamQuery.Instance()
               .Select("A.PointManageTel,A.AuditState,CONCAT(A.OrganizeName,'为',A.OrganizeLevelName)as OrganizeName,A.AuditDate as Date ,A.CreateDate as ContractCode,'' as AuthorizedUnit,B.PointManageTel as ParentPointManageTel,A.UperOrganize,A.RecommandOrganize,A.OrganizeLevel,A.PointContactBeginTime,A.PointContactEndTime ")

               .From("sys_organize A left join sys_organize B on A.UperOrganize=B.OrganizeCode")
               .AndWhere("A.MicroOpenID", openid)
               , true);
            }
            else
            {
                i = s.GetDynamic(ParamQuery.Instance()
               .Select("A.PointManageTel,A.AuditState,CONCAT(A.OrganizeName,'为',A.OrganizeLevelName)as OrganizeName,A.AuditDate as Date ,A.CreateDate as ContractCode,'' as AuthorizedUnit,B.PointManageTel as ParentPointManageTel,A.UperOrganize,A.RecommandOrganize,A.OrganizeLevel,A.PointContactBeginTime,A.PointContactEndTime ")

               .From("sys_organize A left join sys_organize B on A.UperOrganize=B.OrganizeCode")
               .AndWhere("A.OrganizeCode", OrganizeCode)
               , true);
            }
            // These defaults are what the answer carries when no organization row is found.
            String IsValidate = "0";
            String ParentPointManageTel = "0";
            String point = "";
            if (i != null)
            {
                // A row with no audit state is reported as "1".
                if (i.AuditState == null)
                {
                    IsValidate = "1";
                }
                else
                {
                    IsValidate = i.AuditState;
                }
                // Date is overwritten with the contract period only when both ends exist, as two
                // "yyyy年M月d日" dates joined by "至"; otherwise it becomes an empty string, not the
                // audit date.
                if (i.PointContactBeginTime != null && i.PointContactEndTime != null)
                {
                    DateTime t1 = i.PointContactBeginTime;
                    DateTime t2 = i.PointContactEndTime;
                    i.Date = t1.ToString("yyyy年M月d日") + "至" + t2.ToString("yyyy年M月d日");
                }
                else
                {
                    i.Date = "";
                }
                // ContractCode held CreateDate, so the result is "S" followed by its 14 digits in
                // yyyyMMddHHmmss order.
                i.ContractCode = "S" + i.ContractCode.ToString("yyyyMMddHHmmss");
                // The UseCompany setting is used when no appid is sent or no
                // sys_OrganizeAppSettings row has it as MerchantNo; otherwise the setting keyed by
                // the appid itself is used.
                if (appid == null || new sys_OrganizeAppSettingsService().GetDynamic(ParamQuery.Instance().AndWhere("MerchantNo", appid), true) == null)
                {
                    i.AuthorizedUnit = ZConfig.GetConfigString("UseCompany");
                }
                else
                {
                    i.AuthorizedUnit = ZConfig.GetConfigString(appid);
                }
                ParentPointManageTel = i.ParentPointManageTel;
                point = i.PointManageTel;
            }
         // The level name is looked up under NetPointLevel from the OrganizeLevel request value,
         // not from the row's own level, and a missing value is passed as "".
         String jbjb= new sys_codeService().GetCodeByValueImport(oztype == null ? "" : oztype, "NetPointLevel");
            new app_error_logService().Insert(ParamInsert.Instance().Column("errortime", DateTime.Now).Column("errormessage", jbjb).Column("targetpage", "openID"));
          
            var ob = new
            {
                IsValidate,
                ParentPointManageTel,
                point,
                data = i
                ,PointLevel= jbjb
            };

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(ob), "操作成功", context);
        }
    }
}
