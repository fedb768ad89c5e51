/*
 * Lists one page of the organizations directly under the calling worker's own organization that
 * are in a given audit state. The caller's organization comes from their enabled user record. The
 * rows are then relabelled with level names and sent back as a JSON success reply.
 */
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : Bralera.Web.WebAPI.API.BaseHandler
    {
        public void GetCheckOrganizeList(HttpContext context, SecureWorker Secureuser)
        {
            sys_organizeService PointsourceService = new sys_organizeService();
            // When no Status is sent, the audit-state filter uses "0".
            string Status = context.Request["Status"] ?? "0";
            // A PageNum or PageSize that CheckNum turns into 0 falls back to page 1 and 20 rows,
            // so PageNum=3 with no PageSize gives page 3 of 20.
            int pagenum = CheckNum(context.Request["PageNum"]) == 0 ? 1 : CheckNum(context.Request["PageNum"]);
            int pagesize = CheckNum(context.Request["PageSize"]) == 0 ? 20 : CheckNum(context.Request["PageSize"]);
            sys_user suser = new sys_userService().GetModel(ParamQuery.Instance().Select("UserCode,OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1));
            // The self-join on RecommandOrganize adds the name of the recommending organization.
            // Because it is a left join, rows with no match are kept without that name.
            dynamic list = PointsourceService.GetDynamicListWithPaging(ParamQuery.Instance()
                .Select("a.OrganizeCode,a.OrganizeName,a.RecommandOrganize,a.OrganizeLevel,a.CreateDate,a.PointManageTel,a.PointManageMan,b.OrganizeName as RecommandOrganizeName").From(" sys_organize a left join sys_organize b on a.RecommandOrganize=b.OrganizeCode")
                                                                                                                                                                                   .AndWhere("a.AuditState", Status)
                                                                                                                                                                                   .AndWhere("a.UperOrganize", suser.OrganizeCode)
                                                                                                                                                                                   .OrderBy(" a.CreateDate desc ")
                                                                                                                                                                                   .Paging(pagenum, pagesize));
            foreach (var item in list.rows)
            {
                // Replaces the stored level value with its "NetPointLevel" code-table text, and a
                // null level is looked up as an empty string.
                item.OrganizeLevel = new sys_codeService().GetCodeByValueImport(item.OrganizeLevel ?? "", "NetPointLevel");
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
    }
}
