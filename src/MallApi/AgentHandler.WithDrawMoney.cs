/*
 * Handles an agent's withdrawal request: reads the JSON body, finds the caller's organization, and
 * checks the requested sum against that organization's account. On success it inserts a withdrawal
 * record under a new GUID, links the listed commission rows to it, then moves the sum from the
 * drawable to the pending balance. New balances are computed from the account row read before any
 * write.
 */
using System;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralera.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Secureuser supplies the worker code for the organization lookup; context supplies the
        /// body and receives the response.
        /// </summary>
        public void WithDrawMoney(SecureWorker Secureuser, HttpContext context)
        {

            var jsonData = getJson(context);
            dynamic o = (JObject)JsonConvert.DeserializeObject(jsonData);

            // RowIdList is read as an array of objects with a RowId property.
            var RowIdList = o["RowIdList"];
            string BankAccount = o["BankAccount"];
            string BankUserName = o["BankUserName"];
            string AliPayName = o["AliPayName"];
            string Remark = o["Remark"];
            string sumPrice = o["sumPrice"];
            string InvoiceClass = o["InvoiceClass"];

            string s = "";
            foreach (var o1 in RowIdList)
            {
                string rowId = (string)o1.RowId;
                // Builds a quoted, comma-joined list for an IN filter, doubling embedded quotes;
                // RowIds a and b give "'a','b',", which TrimEnd later turns into "'a','b'".
                s += "'" + (rowId ?? "").Replace("'", "''") + "',";

            }

            //获取机构
            sys_user User = new sys_userService().GetModel(Bralera.Core.ParamQuery.Instance().Select("OrganizeCode").
                AndWhere("UserCode", Secureuser.WorkerCode).
             AndWhere("IsEnable", 1), true
            );
            // This organization code scopes every later query and write.
            var OrganizeCode = User.OrganizeCode;

            sms_AgentAccountService accountService = new sms_AgentAccountService();
            var model = new sms_AgentAccountService().GetModel(Bralera.Core.ParamQuery.Instance().Select("*").AndWhere("OrganizeCode", OrganizeCode), true);
            decimal drawAmount;




            sms_AgentWithDrawService drawService = new sms_AgentWithDrawService();
            // An empty list means no rows were sent, so nothing is written.
            if (string.IsNullOrEmpty(s))
            {
                Bralera.Utils.APIUtility.AjaxFail("0", "缺少参数请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            else if (string.IsNullOrEmpty(sumPrice) || !decimal.TryParse(sumPrice, out drawAmount) || drawAmount <= 0
                || model == null || !(drawAmount <= model.CanDrawMoneySum))
            {
                // Reached when sumPrice is missing, unparsable, not positive, no account row
                // exists, or it exceeds CanDrawMoneySum; with 500 drawable, 600 fails and 500
                // passes.
                Bralera.Utils.APIUtility.AjaxFail("0", "提现金额不正确,请联系管理员!", System.Net.HttpStatusCode.MethodNotAllowed, context);
                return;
            }
            else
            {
                var DrawRowId = Bralera.Utils.ApiUtils.GetGUID();
                drawService.Insert(Bralera.Core.ParamInsert.Instance().

                    Column("RowId", DrawRowId).Column("BankAccount", BankAccount).Column("BankUserName", BankUserName).Column("AliPayName", AliPayName)
                    .Column("Remark", Remark).Column("OrganizeCode", OrganizeCode).Column("AuditState", "1").Column("IsDelete", "0").
                    Column("PayState", "0").Column("Remark", Remark).Column("PayMoney", sumPrice).Column("InvoiceClass", InvoiceClass)
                   );

                //修改代理商金额
                var CommisService = new sms_AgentCommissionService();
                Bralera.Core.ParamUpdate par = new Bralera.Core.ParamUpdate();
                // Only this organization's rows still in state 0 switch to state 1 and get
                // DrawRowId; n holds the affected-row count.
                var n = CommisService.Update(Bralera.Core.ParamUpdate.Instance().Column("WithDrawRowID", DrawRowId)
               .Column("WithDrawMoneyState", "1")
               .AndWhere("RowId", s.TrimEnd(','), Bralera.Core.Cp.In)
               .AndWhere("OrganizeCode", OrganizeCode)
               .AndWhere("WithDrawMoneyState", "0"));

                if (n >= 0)
                {

                    // model was checked non-null above; with 500 drawable, 0 pending and sumPrice
                    // 200, the account becomes 300 drawable and 200 pending.
                    if (model != null)
                    {
                        //待提现增加
                        n = accountService.Update(Bralera.Core.ParamUpdate.Instance().
                            Column("PrepareDrawMoneySum", model.PrepareDrawMoneySum + Convert.ToDecimal(sumPrice)).
                           Column("CanDrawMoneySum", model.CanDrawMoneySum - Convert.ToDecimal(sumPrice)).
                          AndWhere("OrganizeCode", OrganizeCode));
                    }
                    // Both outcomes are sent through AjaxSuccess and differ only in the message.
                    if (n >= 0)
                    {
                        Bralera.Utils.APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(n), "操作成功", context);
                    }
                    else
                    {
                        Bralera.Utils.APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(n), "操作失败", context);
                    }
                }
                else
                {
                    Bralera.Utils.APIUtility.AjaxSuccess(Bralera.Utils.JsonAllStringConvert.SerializeObject(n), "操作失败", context);
                }
            }

        }





    }
}
