/*
 * Sends the caller's audited commission records as JSON, filtered by withdrawal state. It reads
 * the organization code from the worker's enabled user row and queries commissions joined with
 * prize-type and organization names. It then rewrites each row in place: the withdrawal state
 * becomes a display label, and the commission type sets a flag and the lower organization's name.
 */
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获得提成历史
        /// </summary>
        public void ProfitHistory(HttpContext context, SecureWorker Secureuser)
        {
            // The user row must exist and be enabled, since Myuser is dereferenced on the next
            // line.
            var Myuser = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode).AndWhere("IsEnable", 1), true);
            string MyOrganizeCode = Myuser.OrganizeCode;
            string ButtonType = context.Request["ButtonType"];//1未提现 2已提现
            var commissionService = new sms_AgentCommissionService();
            var param = new ParamQuery();
            // LowerOrganizeName is selected as an empty string so every row carries the field even
            // when no lookup below fills it.
            param.Select("B.Text as CommissionTypeName,C.OrganizeName,CommissionType,A.SaleOrderBillNo,A.OrderType,A.RowId,A.CommissionFee,A.WithDrawMoneyState,A.CreateDate, isnull(A.Remark,'') Remark ,'' as  LowerOrganizeName")
                .From("sms_AgentCommission A left join (select Value,Text from sys_code where codetype='PrizeType') B on A.CommissionType=B.Value " +
                "left join sys_organize C on A.OrganizeCode=C.OrganizeCode")
                .AndWhere("A.OrganizeCode", MyOrganizeCode)
                .AndWhere("IsAudi", "1")//审核通过
                .OrderBy("A.OrganizeCode asc");

            // Any value other than "1", including a missing parameter, falls to the withdrawn
            // branch, which matches states 1 and 2.
            if (ButtonType == "1")
            {
                param.AndWhere("WithDrawMoneyState", "0");//未提现
            }
            else
            {
                param.AndWhere("WithDrawMoneyState", "1,2", Cp.In);//已提现
            }

            var listTypes = commissionService.GetDynamicList(param);
            foreach (dynamic item in listTypes)//定义列表转换
            {
                string WithDrawMoneyState = item.WithDrawMoneyState;
                // States outside 0, 1 and 2 keep their raw value.
                if (WithDrawMoneyState == "0")
                {
                    WithDrawMoneyState = "待提现";
                }
                else if (WithDrawMoneyState == "1")
                {
                    WithDrawMoneyState = "提现中";
                }
                else if (WithDrawMoneyState == "2")
                {
                    WithDrawMoneyState = "已提现";
                }
                item.WithDrawMoneyState = WithDrawMoneyState;
                if (item.CommissionType == "01")
                {
                    item.FlagType = "货";
                    // The list query has already run, so reusing param does not change listTypes.
                    param = new ParamQuery();
                    param.Select("OrganizeName").From("psi_Transfersapply").AndWhere("BillNO", item.SaleOrderBillNo);

                    // A null or empty result leaves the empty default from the select.
                    var LowerOrganizeName = commissionService.GetField<string>(param);
                    if (!string.IsNullOrEmpty(LowerOrganizeName))
                        item.LowerOrganizeName = LowerOrganizeName;
                }
                if (item.CommissionType == "02")
                {
                    item.FlagType = "售";
                    param = new ParamQuery();
                    param.Select("OrganizeName").From("psi_retailsales").AndWhere("BillNO", item.SaleOrderBillNo);

                    var LowerOrganizeName = commissionService.GetField<string>(param);
                    if (!string.IsNullOrEmpty(LowerOrganizeName))
                        item.LowerOrganizeName = LowerOrganizeName;
                }
                if (item.CommissionType == "03")
                {
                    item.FlagType = "荐";
                    param = new ParamQuery();
                    // For type 03, SaleOrderBillNo holds an organization code, so it is matched
                    // against sys_organize.OrganizeCode.
                    param.Select("OrganizeName").From("sys_organize").AndWhere("OrganizeCode", item.SaleOrderBillNo);

                    var LowerOrganizeName = commissionService.GetField<string>(param);
                    if (!string.IsNullOrEmpty(LowerOrganizeName))
                        item.LowerOrganizeName = LowerOrganizeName;
                }

                // Types 04 and 05 get only a flag; LowerOrganizeName stays empty.
                if (item.CommissionType == "04" || item.CommissionType == "05")
                {
                    item.FlagType = "退";
                }
            }

            // listTypes holds the rows as changed by the loop, so the JSON includes FlagType where
            // set and the translated state labels.
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(listTypes), "操作成功", context);
        }
    }
}
