/*
 * Pays a batch of agent withdrawal requests posted as JSON. It gathers the selected request ids,
 * requires every request to belong to one organization and none to be paid already, then inserts
 * one payment row under a new GUID. Next it marks the requests as paid and links them to that
 * payment, moves sumPrice from the agent account's pending total to its drawn total, and flags the
 * linked commissions. The reply is sent through APIUtility and carries the last update count.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Net;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {

        /// <summary>
        /// 提现付款
        /// </summary>
        /// <param name="context"></param>
        public void WithDrawMoneyPay(SecureWorker Secureuser, HttpContext context)
        {
            string Jsonstr = getJson(context);//是json
            dynamic parameter = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(Jsonstr);

            // Each RowIdList element must carry RowId and OrganizeCode. The other fields go into
            // the payment row as they are, except sumPrice, which is converted to decimal for the
            // account totals.
            var RowIdList = parameter["RowIdList"];
            string PayPic = parameter["PayPic"];
            string PayMoney = parameter["PayMoney"];
            string Remark = parameter["Remark"];
            string PayTime = parameter["PayTime"];
            string sumPrice = parameter["sumPrice"];


            // Collects the ids as a quoted, comma-separated list with a trailing comma, doubling
            // any single quote. For example, A and O'B give "'A','O''B',", and TrimEnd(',') turns
            // this into the value used by every Cp.In filter below.
            string RowId = "";

            string OrganizeCode = "";

            string OrganizeName = "";


            // Holds the distinct organization codes in the order first seen. OrganizeCode and
            // OrganizeName keep the most recently added code, which is the only one once the count
            // check passes.
            List<string> OrganizeCodeList = new List<string>();
            foreach (var item in RowIdList)
            {
                RowId += "'" + Convert.ToString((object)item.RowId).Replace("'", "''") + "',";

                var IsExist = false;

                // Linear scan so that each organization is added, and looked up, only once.
                for (int i = 0; i < OrganizeCodeList.Count; i++)
                {
                    if (item.OrganizeCode == OrganizeCodeList[i])
                    {
                        IsExist = true;
                        break;
                    }
                }
                if (!IsExist)
                {
                    OrganizeCodeList.Add(item.OrganizeCode.ToString());

                    OrganizeCode = item.OrganizeCode.ToString();

                    sys_organizeService orgservice = new sys_organizeService();
                    // Loads only OrganizeName for the newly seen code.
                    sys_organize org = orgservice.GetModel(ParamQuery.Instance()
                                                                 .Select("OrganizeName")
                                                                 .AndWhere("OrganizeCode", OrganizeCode), true);

                    OrganizeName = org.OrganizeName;


                }


            }


            // More than one distinct organization rejects the batch before anything is written.
            if (OrganizeCodeList.Count > 1)
            {
                APIUtility.AjaxFail("0", "请选择同一经销商的提现申请进行支付!", HttpStatusCode.MethodNotAllowed, context);
                return;
            }

            if (!string.IsNullOrEmpty(RowId))
            {
                // If any selected request already has PayState 1, the whole batch is rejected.
                var paidDraw = new sms_AgentWithDrawService().GetModel(ParamQuery.Instance()
                                                                     .Select("RowId")
                                                                     .AndWhere("RowId", RowId.TrimEnd(','), Cp.In)
                                                                     .AndWhere("PayState", "1"), true);
                if (paidDraw != null)
                {
                    APIUtility.AjaxFail("0", "所选提现申请已支付!", HttpStatusCode.MethodNotAllowed, context);
                    return;
                }
            }



            sys_userService userService = new sys_userService();

            // Finds the enabled user whose UserCode matches the caller's WorkerCode; the payment
            // row's CreatePerson comes from this record.
            sys_user uservo = userService.GetModel(ParamQuery.Instance()
                                                                  .Select("OrganizeCode")

                                                                  .AndWhere("UserCode", Secureuser.WorkerCode)
                                                                  .AndWhere("IsEnable", 1), true);

            string CreateUserOrganizeCode = uservo.OrganizeCode;


            sms_AgentWithDrawPayService ser = new sms_AgentWithDrawPayService();


            // The new GUID is both the payment row's key and the WithDrawRowPayID written into
            // each request, which links them.
            string RowId2 = ApiUtils.GetGUID();



            ser.Insert(ParamInsert.Instance()

                   .Column("RowId", RowId2)
                   .Column("PayPic", PayPic)
                   .Column("PayMoney", PayMoney)
                   .Column("Remark", Remark)
                   .Column("PayTime", PayTime)
                   .Column("OrganizeCode", OrganizeCode)
                   .Column("OrganizeName", OrganizeName)
                   .Column("CreateDate", DateTime.Now)
                   .Column("CreatePerson", uservo.UserCode)
                   );


            sms_AgentWithDrawService sms_service = new sms_AgentWithDrawService();


            ParamUpdate update = new ParamUpdate();



            // RowId is empty only when RowIdList had no items.
            if (string.IsNullOrEmpty(RowId))
            {
                APIUtility.AjaxFail("0", "缺少参数请联系管理员!", HttpStatusCode.MethodNotAllowed, context);

                return;
            }

            // Sets PayState 1 and AuditState 2 on every request in the list; count receives the
            // number of rows Update reports.
            int count = sms_service.Update(ParamUpdate.Instance()


                                       .Column("WithDrawRowPayID", RowId2)
                                       .Column("PayState", "1")
                                       .Column("AuditState", "2")

                                       .AndWhere("RowId", RowId.TrimEnd(','), Cp.In));


            if (count >= 0)
            {
                sms_AgentAccountService as_service = new sms_AgentAccountService();
                // Reads the account of the single organization. With 500 drawn, 800 pending and
                // sumPrice 300, the totals become 800 drawn and 500 pending. The account update is
                // skipped when no account row exists.
                sms_AgentAccount sms_Agent = new sms_AgentAccountService().GetModel(ParamQuery.Instance()
                                                                                             .Select("*")
                                                                                             .AndWhere("OrganizeCode", OrganizeCodeList[0]), true);
                if (sms_Agent != null)
                {
                    count = as_service.Update(ParamUpdate.Instance()
                                              .Column("AlreadyDrawMoneySum", sms_Agent.AlreadyDrawMoneySum + Convert.ToDecimal(sumPrice))
                                              .Column("PrepareDrawMoneySum", sms_Agent.PrepareDrawMoneySum - Convert.ToDecimal(sumPrice))
                                              .AndWhere("OrganizeCode", OrganizeCodeList[0]));
                }

                sms_AgentCommissionService sacs = new sms_AgentCommissionService();

                // Sets WithDrawMoneyState 2 on commissions whose WithDrawRowID is one of the paid
                // requests; count now holds this update's result.
                count = sacs.Update(ParamUpdate.Instance()
                                              .Column("WithDrawMoneyState", "2")
                                              .AndWhere("WithDrawRowID", RowId.TrimEnd(','), Cp.In));


                // Only the message depends on count; both branches call AjaxSuccess with the
                // serialized count as data.
                if (count >= 0)
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(count), "操作成功", context);
                }
                else
                {
                    APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(count), "操作失败", context);
                }


            }
            else
            {
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(count), "操作失败", context);
            }

        }
    }
}
