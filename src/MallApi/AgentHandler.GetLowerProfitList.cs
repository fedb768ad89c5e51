/*
 * Builds a paged list of withdrawal records for organizations whose parent is the caller's
 * organization, attaches each record's commission details, and returns the result as JSON. It
 * first looks up the caller's organization code, then queries one page of withdrawals, optionally
 * filtered by pay state. Each row's state code is turned into display text, and its commissions
 * are loaded one row at a time, with a lower organization name filled in from the matching
 * transfer or retail sales bill.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Web.WebAPI.API;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Core;

namespace Bralera.Web.WebAPI.MallApi
{
	public partial class AgentHandler : BaseHandler
	{
		public void GetLowerProfitList(HttpContext context, SecureWorker Secureuser)
		{
			sys_user sys_User = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1), true);
			int pageSize = 10;
			int pageNum = 1;
			// When CheckNum returns 0, the default stays, so a missing or zero pageSize gives 10
			// rows; pageSize=25 gives 25.
			pageSize = ((CheckNum(context.Request["pageSize"]) != 0) ? CheckNum(context.Request["pageSize"]) : pageSize);
			pageNum = ((CheckNum(context.Request["pageNum"]) != 0) ? CheckNum(context.Request["pageNum"]) : pageNum);
			string organizeCode = sys_User.OrganizeCode;
			string payState = context.Request["ButtonType"];
			sms_AgentWithDrawService sms_AgentWithDrawService = new sms_AgentWithDrawService();
			ParamQuery paramQuery = new ParamQuery();
			paramQuery.Select("B.OrganizeCode,B.OrganizeName,A.RowId,A.Remark,A.PayState,A.PayMoney,B.PointManageMan,B.PointManageTel").From("sms_AgentWithDraw A left join sys_organize B on A.OrganizeCode=B.OrganizeCode").AndWhere("B.UperOrganize", organizeCode)
				.OrderBy("B.OrganizeCode asc");
			// An empty ButtonType adds no filter, so withdrawals in every pay state are listed.
			if (payState != "")
			{
				paramQuery.AndWhere("PayState", payState);
			}
			paramQuery.Paging(pageNum, pageSize);
			dynamic dynamicListWithPaging = sms_AgentWithDrawService.GetDynamicListWithPaging(paramQuery);
			foreach (dynamic item in dynamicListWithPaging.rows)
			{
				string payStateText = item.PayState;
				// Codes other than "0" and "1" are left as they are.
				switch (payStateText)
				{
				case "0":
					payStateText = "待支付";
					break;
				case "1":
					payStateText = "已支付";
					break;
				}
				item.PayState = payStateText;
				// The paged query has already run, so the variable is reused for each row's
				// lookups.
				paramQuery = new ParamQuery();
				// The blank LowerOrganizeName column gives every commission that property, so it
				// is serialized even when no name is found.
				paramQuery.Select("CommissionType,'' as  LowerOrganizeName,OrderType,SaleOrderBillNo,RowId,CommissionFee,WithDrawMoneyState,CreateDate,Remark").From("sms_AgentCommission").AndWhere("WithDrawRowID", item.RowId);
				List<dynamic> dynamicList = sms_AgentWithDrawService.GetDynamicList(paramQuery);
				foreach (dynamic commission in dynamicList)
				{
					commission.CreateDate = commission.CreateDate.ToString("yyyy-MM-dd HH:mm");
					// Type "01" reads the name from the transfer bill; an empty or missing name
					// keeps the blank.
					if (commission.CommissionType == "01")
					{
						paramQuery = new ParamQuery();
						paramQuery.Select("OrganizeName").From("psi_Transfersapply").AndWhere("BillNO", commission.SaleOrderBillNo);
						string lowerOrganizeName = sms_AgentWithDrawService.GetField<string>(paramQuery);
						if (!string.IsNullOrEmpty(lowerOrganizeName))
						{
							commission.LowerOrganizeName = lowerOrganizeName;
						}
					}
					if (commission.CommissionType == "02")
					{
						paramQuery = new ParamQuery();
						paramQuery.Select("OrganizeName").From("psi_retailsales").AndWhere("BillNO", commission.SaleOrderBillNo);
						string lowerOrganizeName = sms_AgentWithDrawService.GetField<string>(paramQuery);
						if (!string.IsNullOrEmpty(lowerOrganizeName))
						{
							commission.LowerOrganizeName = lowerOrganizeName;
						}
					}
				}
				// The commissions are nested under the row as detaillist in the JSON output.
				item.detaillist = dynamicList;
			}
			APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dynamicListWithPaging), "操作成功", context);
		}
	}
}
