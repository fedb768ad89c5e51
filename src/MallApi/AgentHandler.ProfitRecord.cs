/*
 * Serves an agent's paged list of withdrawal records, each with its commission details, plus the
 * bonus-accounting notice text. ProfitRecord finds the caller's organization from the enabled
 * sys_user row for the worker code. It then pages that organization's withdrawal rows, optionally
 * filtered by audit state, and counts them with the same filters. Dates become display strings,
 * audit codes become labels, and linked sms_AgentCommission rows are attached before notice, rows
 * and count are serialized as one tuple.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using System;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    ///  代理人业务接口
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// 获取业绩记录
        /// </summary>
        /// <param name="context"></param>
        /// <param name="Secureuser"></param>
        public void ProfitRecord(HttpContext context, SecureWorker Secureuser)
        {
            int pageSize = 10;  //每页行数
            int pageNumber = 1; //页码	
            // A CheckNum result of 0 keeps the default, so a missing or zero pageSize gives 10
            // rows, while a result such as 20 is used as given.
            pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
            pageNumber = CheckNum(context.Request["pageNum"]) == 0 ? pageNumber : CheckNum(context.Request["pageNum"]);
            // OrganizeCode comes only from an enabled user row whose UserCode equals the worker
            // code, and it scopes the withdrawal query below.
            var model = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", Secureuser.WorkerCode)
                .AndWhere("IsEnable", 1), true);
            sms_AgentWithDrawService service = new sms_AgentWithDrawService();
            string LowerOrganizeCode = model.OrganizeCode;
            //说明
            var notice = service.GetDynamic(new ParamQuery().Select("Content").From("sms_Announcement")
                .AndWhere("AnnouncementType", "AgentMoney")
                .AndWhere("Title", "奖金核算"), true);

            string btnType = context.Request["ButtonType"];

            ParamQuery query = new ParamQuery();
            query.Select("RowId,AuditDate,CreateDate,Remark,AuditState,PayMoney")
                .AndWhere("", "AuditState is not null", Cp.SQL)
            .AndWhere("OrganizeCode", LowerOrganizeCode);

            // Any ButtonType other than the empty string is added as an exact AuditState filter,
            // e.g. 1 lists only pending records.
            if (btnType != "")
                query.AndWhere("AuditState", btnType);


            query.OrderBy("CreateDate Desc");
            query.Paging(pageNumber, pageSize);

            dynamic data = service.GetDynamicListWithPaging(query);


            // Reusing the same query object keeps the page's filters for the count, with only the
            // select list replaced; the result is returned as the tuple's third item.
            query.Select("count(*)");
            int pageCount = service.GetField<int>(query);

            foreach (var item in data.rows)
            {
                item.CreateDate = item.CreateDate.ToString("yyyy-MM-dd HH:mm");

                if (item.AuditDate != null)
                    item.AuditDate = item.AuditDate.ToString("yyyy-MM-dd HH:mm");
                else
                    item.AuditDate = "";

                string AuditState = item.AuditState.ToString();

                // Codes 0, 1 and 2 become cancelled, pending and withdrawn labels; any other code
                // is passed on as its plain string.
                switch (AuditState)
                {
                    case "0":
                        AuditState = "已取消";
                        break;
                    case "1":
                        AuditState = "待处理";
                        break;
                    case "2":
                        AuditState = "已提现";
                        break;

                    default:
                        break;
                }

                item.AuditState = AuditState;
                query = new ParamQuery();

                // LowerOrganizeName is selected as an empty placeholder so the column exists on
                // the detail rows even when no name is found.
                query.Select("CommissionType,'' as  LowerOrganizeName,OrderType,SaleOrderBillNo,RowId,CommissionFee,WithDrawMoneyState,CreateDate,Remark").From("sms_AgentCommission")
                    .AndWhere("WithDrawRowID", item.RowId);

                List<dynamic> Inoutlist = service.GetDynamicList(query);

                foreach (var items in Inoutlist)
                {
                    items.CreateDate = items.CreateDate.ToString("yyyy-MM-dd HH:mm");

                    // Type 01 takes the name from the transfer application with the same bill
                    // number, type 02 from the retail sale; an empty or missing name leaves the
                    // placeholder.
                    if (items.CommissionType == "01")
                    {
                        query = new ParamQuery();
                        query.Select("OrganizeName").From("psi_Transfersapply").AndWhere("BillNO", items.SaleOrderBillNo);
                        string OrganizeName = service.GetField<string>(query);
                        if (!string.IsNullOrEmpty(OrganizeName))
                            items.LowerOrganizeName = OrganizeName;
                    }
                    else if (items.CommissionType == "02")
                    {
                        query = new ParamQuery();
                        query.Select("OrganizeName").From("psi_retailsales").AndWhere("BillNO", items.SaleOrderBillNo);
                        string OrganizeName = service.GetField<string>(query);
                        if (!string.IsNullOrEmpty(OrganizeName))
                            items.LowerOrganizeName = OrganizeName;
                    }
                }
                item.detaillist = Inoutlist;
            }
            // A missing notice is sent as an empty string rather than null.
            object str = notice==null? "":notice.Content;

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new Tuple<object, object, int>(str, data.rows, pageCount)), "操作成功", context);
        }
    }
}
