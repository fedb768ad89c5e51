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
			// Only an enabled user record supplies the organize code.
			sys_user sys_User = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1), true);
			int num = 10;
			int num2 = 1;
			// When CheckNum gives 0, the defaults of 10 rows and page 1 stay.
			num = ((CheckNum(context.Request["pageSize"]) != 0) ? CheckNum(context.Request["pageSize"]) : num);
			num2 = ((CheckNum(context.Request["pageNum"]) != 0) ? CheckNum(context.Request["pageNum"]) : num2);
			string organizeCode = sys_User.OrganizeCode;
			string queryJson = context.Request["ButtonType"];
			sms_AgentWithDrawService sms_AgentWithDrawService = new sms_AgentWithDrawService();
			ParamQuery paramQuery = new ParamQuery();
			paramQuery.Select("B.OrganizeCode,B.OrganizeName,A.RowId,A.Remark,A.PayState,A.PayMoney,B.PointManageMan,B.PointManageTel").From("sms_AgentWithDraw A left join sys_organize B on A.OrganizeCode=B.OrganizeCode").AndWhere("B.UperOrganize", organizeCode)
				.OrderBy("B.OrganizeCode asc");
			if (queryJson != "")
			{
				paramQuery.AndWhere("PayState", queryJson);
			}
			paramQuery.Paging(num2, num);
			dynamic dynamicListWithPaging = sms_AgentWithDrawService.GetDynamicListWithPaging(paramQuery);
			foreach (dynamic item in dynamicListWithPaging.rows)
			{
				string text = item.PayState;
				switch (text)
				{
				// "0" shows as awaiting payment and "1" as paid; any other code passes through
				// unchanged.
				case "0":
					text = "待支付";
					break;
				case "1":
					text = "已支付";
					break;
				}
				item.PayState = text;
				paramQuery = new ParamQuery();
				// LowerOrganizeName starts as an empty string so every detail row carries the
				// field, even when no branch name is found for it.
				paramQuery.Select("CommissionType,'' as  LowerOrganizeName,OrderType,SaleOrderBillNo,RowId,CommissionFee,WithDrawMoneyState,CreateDate,Remark").From("sms_AgentCommission").AndWhere("WithDrawRowID", item.RowId);
				List<dynamic> dynamicList = sms_AgentWithDrawService.GetDynamicList(paramQuery);
				foreach (dynamic item2 in dynamicList)
				{
					// CreateDate is replaced by its text form, so code after this sees a string,
					// not a date.
					item2.CreateDate = item2.CreateDate.ToString("yyyy-MM-dd HH:mm");
					// Type "01" takes the branch name from the transfer application with the same
					// bill number, and "02" takes it from the retail sale; any other type keeps
					// the empty name.
					if (item2.CommissionType == "01")
					{
						paramQuery = new ParamQuery();
						paramQuery.Select("OrganizeName").From("psi_Transfersapply").AndWhere("BillNO", item2.SaleOrderBillNo);
						string text2 = sms_AgentWithDrawService.GetField<string>(paramQuery);
						// A missing or empty name leaves the empty placeholder in place.
						if (!string.IsNullOrEmpty(text2))
						{
							item2.LowerOrganizeName = text2;
						}
					}
					if (item2.CommissionType == "02")
					{
						paramQuery = new ParamQuery();
						paramQuery.Select("OrganizeName").From("psi_retailsales").AndWhere("BillNO", item2.SaleOrderBillNo);
						string text2 = sms_AgentWithDrawService.GetField<string>(paramQuery);
						if (!string.IsNullOrEmpty(text2))
						{
							item2.LowerOrganizeName = text2;
						}
					}
				}
				item.detaillist = dynamicList;
			}
			APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(dynamicListWithPaging), "操作成功", context);
		}
	}
}
