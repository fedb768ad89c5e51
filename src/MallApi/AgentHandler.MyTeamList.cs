/*
 * Builds the team dashboard for the calling worker and writes it as JSON. The worker's enabled
 * user record supplies an organize code, and every valid subordinate organization is found by
 * matching UperOrganize as a prefix of that code. A level list from the NetPointLevel code table
 * groups those organizations into per-level counts with the three newest of each. The response
 * also carries the five newest organizations with their passed transfer-out totals, a count of all
 * matches, and a retail sales ranking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void MyTeamList(HttpContext context, SecureWorker Secureuser)
        {
            string UserCode = Secureuser.WorkerCode;
            // A missing or disabled user yields an empty sys_user, so the UserCode check below
            // catches both cases.
            var user = new sys_userService().GetModel(ParamQuery.Instance().Select("UserCode,OrganizeCode").AndWhere("UserCode", UserCode).AndWhere("IsEnable", 1), true) ?? new sys_user();
            if (string.IsNullOrEmpty(user.UserCode)) { APIUtility.AjaxFail("0", "账号不存在，请联系管理员!", HttpStatusCode.MethodNotAllowed, context); return; }
            // Single quotes are doubled because the code is placed inside SQL string literals for
            // the LIKE prefix filters.
            string orgCodeSql = (user.OrganizeCode ?? string.Empty).Replace("'", "''");
            List<object> teamlist = new List<object>();
            List<object> lastAdd = new List<object>();
            List<object> total = new List<object>();
            List<object> organizeRankingList = new List<object>();
            List<sys_organize> allList = new List<sys_organize>();
            List<RecommandOrganize> recommondList = new List<RecommandOrganize>();
            allList = new sys_organizeService().GetModelList(ParamQuery.Instance().Select("OrganizeCode,OrganizeName,OrganizeLevel,PicUrl,CreateDate").AndWhere("UperOrganize", "UperOrganize like '{0}%'".FormatWith(orgCodeSql), Cp.SQL).AndWhere("IsValidPoint", 1));
            int seq = 0;
            // Returns the value used as sys_code's OrganizeCode in every NetPointLevel lookup, and
            // sets seq through the ref argument.
            string OrganizeLevel = new sys_userService().GetUserOrgnaize(UserCode, ref seq);
            string levelSql = (OrganizeLevel ?? string.Empty).Replace("'", "''");
            var levellist = new sys_codeService().GetValueTextListByTypeNoCache("NetPointLevel", OrganizeLevel);
            // Keeps only levels whose Seq is at least the user's seq; with seq 2, levels with Seq
            // 0 and 1 are dropped.
            levellist = levellist.Where(p => p.Seq >= seq).ToList();
            foreach (var item in levellist)
            {
                string myobejctCode = item.value;
                string myobejctName = item.text;
                RecommandOrganize recommand = new RecommandOrganize();
                recommand.code = myobejctCode;
                recommand.name = myobejctName;
                // Counting and the top-three pick run in memory on allList, so only levels present
                // in the code table appear.
                recommand.count = allList.Where(p => p.OrganizeLevel==myobejctCode).Count();
                recommand.list = allList.Where(p => p.OrganizeLevel == myobejctCode).OrderByDescending(p=>p.CreateDate).Take(3).ToList();
                recommondList.Add(recommand);
            }
            // SumMoney starts as 0 in the query so each dynamic row already has the member that
            // the loop below overwrites.
            lastAdd = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select("top 5 A.OrganizeCode,A.OrganizeName,c.text as OrganizeLevelName,0 as SumMoney,A.PicUrl ").From("sys_organize A left join (select value,text from sys_code where codetype='NetPointLevel' and OrganizeCode ='{0}') c on c.value=A.Organizelevel".FormatWith(levelSql)).AndWhere("A.UperOrganize", "UperOrganize like '{0}%'".FormatWith(orgCodeSql), Cp.SQL).AndWhere("A.IsValidPoint",1).OrderBy(" A.createdate desc "));
            foreach (dynamic dir  in lastAdd)
            {
                string myOrganizecode = dir.OrganizeCode;
                // An organization with no mapped warehouse gets an empty sys_warehouse, and its
                // WarehouseCode still goes into the sum query.
                var whosrc = new sys_warehouseService().GetModel(ParamQuery.Instance().Select("A.*").From("sys_warehouse A INNER JOIN sys_warehouseOrganizeMap B on A.WarehouseCode=B.WarehouseCode ").AndWhere("B.OrganizeCode", myOrganizecode), true) ?? new sys_warehouse();
                var itemSumhouse= new psi_transferOutService().GetField<decimal>(ParamQuery.Instance().Select("sum(TotalMoney)").AndWhere("AuditState", "passed").AndWhere("ReceiveWarehouse", whosrc.WarehouseCode));
                dir.SumMoney = itemSumhouse;
            }
            // The full list is loaded and then counted in memory, and the result goes out as
            // total.
            var total1 = new sys_organizeService().GetModelList(ParamQuery.Instance().Select("A.OrganizeCode,A.OrganizeName,c.text as OrganizeLevelName").From("sys_organize A left join (select value,text from sys_code where codetype='NetPointLevel'  and OrganizeCode ='{0}') c on c.value=A.Organizelevel".FormatWith(levelSql)).AndWhere("UperOrganize", "A.UperOrganize like '{0}%'".FormatWith(orgCodeSql), Cp.SQL).AndWhere("A.IsValidPoint", 1)).Count();
            // Unlike the other queries, this matches FrontOrganize exactly against the user's own
            // code, and sums PayMoeny per organization name, level name and picture, highest
            // first.
            organizeRankingList= new psi_retailsalesService().GetDynamicList(ParamQuery.Instance().Select(@" a.organizename,sum(PayMoeny) as SumMoney,c.text as OrganizeLevelName,b.PicUrl  ").From(@" psi_retailsales a left join sys_organize b on a.Organize=b.OrganizeCode left join (select value,text from sys_code where codetype='NetPointLevel'  and OrganizeCode ='{0}') c on c.value=b.Organizelevel".FormatWith(levelSql)).AndWhere("FrontOrganize", user.OrganizeCode).GroupBy(" a.organizename,c.text,b.PicUrl ").OrderBy(" sum(PayMoeny)  desc"));
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { recommondList, organizeRankingList, lastAdd, total = total1 }), "操作成功", context);
        }
    }
}
