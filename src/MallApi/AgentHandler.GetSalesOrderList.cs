/*
 * Lists retail sales orders for a worker or for their subordinates one page at a time, with grand
 * totals of contract, paid, unpaid and extra money over every matching order. Two queries are
 * built side by side with the same filters: query fetches the page of rows and query2 sums the
 * money columns, so each filter must be added to both for the totals to match the list. For each
 * order on the page, its goods, the status of a linked work order and a repair number are looked
 * up separately and merged into one object.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        public void GetSalesOrderList(SecureWorker user, HttpContext context)
        {
            decimal contractmoney = 0;
            decimal paymoney = 0;
            decimal notpaymoney = 0;
            decimal addothermoney = 0;
            // Absent filters become empty strings, which the checks below treat as no filter.
            string sDate = (string.IsNullOrEmpty(context.Request["DateInfo"]) ? "" : context.Request["DateInfo"]);
            string payStatus = (string.IsNullOrEmpty(context.Request["paystatus"]) ? "" : context.Request["paystatus"]);
            string auditStatus = (string.IsNullOrEmpty(context.Request["auditstatus"]) ? "" : context.Request["auditstatus"]);
            string Organize = (string.IsNullOrEmpty(context.Request["SelectOrganizeCode"]) ? "" : context.Request["SelectOrganizeCode"]);
            int pagesize = 10;
            int pagenum = 1;
            // Page size defaults to 10 and page number to 1 whenever CheckNum gives 0 for the
            // request value.
            pagesize = CheckNum(context.Request["pageSize"]) == 0 ? pagesize : CheckNum(context.Request["pageSize"]);
            pagenum = CheckNum(context.Request["pageNum"]) == 0 ? pagenum : CheckNum(context.Request["pageNum"]);
            string username = context.Request["UserCode"];
            ParamQuery query = ParamQuery.Instance();
            ParamQuery query2 = ParamQuery.Instance();
            // Without UserCode the caller's own orders are listed; UserCode "all" lists those of
            // all subordinates; any other UserCode must be one of the caller's subordinates.
            if (string.IsNullOrEmpty(username))
            {
                username = user.WorkerCode;
                // DoPerson is matched against "0|" followed by the user code.
                query.Select("isnull(A.AuditPerson, '') AuditPerson, isnull(A.AuditDate, '') AuditDate,isnull(A.AuditState, '') AuditState ,isnull(A.AuditReason, '') AuditReason ,  C.BusinessManName,A.ContractPic,A.ContractMoney,A.PayMoney,A.NotPayMoney,A.AddOtherMoney,A.BillNo,A.CreateDate,A.PayProgess,C.DetailAddress,B.Name as ClientName,B.Mobile as ClientMobile").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", "0|" + username).OrderBy("A.CreateDate desc");
                query2.Select("sum(A.ContractMoney) as ContractMoney,sum(A.PayMoney) as PayMoney,sum(A.NotPayMoney) as NotPayMoney,sum(A.AddOtherMoney) as AddOtherMoney").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", "0|" + username);
            }
            else if (username != "all")
            {
                // The requested code is wrapped in single quotes, with inner quotes doubled, and
                // must equal one comma-separated item of the subordinate list; for example ab is
                // looked for as 'ab'.
                if (!new sys_userService().GetXiaJiSaler(user.WorkerCode, true).Split(',').Contains("'" + username.Replace("'", "''") + "'"))
                {
                    APIUtility.AjaxFail("0", "该号码无权限访问，请联系平台核实", System.Net.HttpStatusCode.MethodNotAllowed, context);
                    // Returning here keeps any order data from following the failure answer.
                    return;
                }
                query.Select("isnull(A.AuditPerson, '') AuditPerson, isnull(A.AuditDate, '') AuditDate,isnull(A.AuditState, '') AuditState ,isnull(A.AuditReason, '') AuditReason ,C.BusinessManName,A.ContractPic,A.ContractMoney,A.PayMoney,A.NotPayMoney,A.AddOtherMoney,A.BillNo,A.CreateDate,A.PayProgess,C.DetailAddress,B.Name as ClientName,B.Mobile as ClientMobile").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", "0|" + username).OrderBy("A.CreateDate desc");
                query2.Select("sum(A.ContractMoney) as ContractMoney,sum(A.PayMoney) as PayMoney,sum(A.NotPayMoney) as NotPayMoney,sum(A.AddOtherMoney) as AddOtherMoney").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", "0|" + username);
            }
            else
            {
                string XiaJiStr = new sys_userService().GetXiaJiSaler(user.WorkerCode, true);
                // For "all", the same subordinate list is placed inside an IN clause as raw SQL,
                // so its items are read as SQL literals.
                query.Select("isnull(A.AuditPerson, '') AuditPerson, isnull(A.AuditDate, '') AuditDate,isnull(A.AuditState, '') AuditState ,isnull(A.AuditReason, '') AuditReason ,C.BusinessManName,A.ContractPic,A.ContractMoney,A.PayMoney,A.NotPayMoney,A.AddOtherMoney,A.BillNo,A.CreateDate,A.PayProgess,C.DetailAddress,B.Name as ClientName,B.Mobile as ClientMobile").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", string.Format("A.DoPerson in ({0})", XiaJiStr), Cp.SQL).OrderBy("A.CreateDate desc");
                query2.Select("sum(A.ContractMoney) as ContractMoney,sum(A.PayMoney) as PayMoney,sum(A.NotPayMoney) as NotPayMoney,sum(A.AddOtherMoney) as AddOtherMoney").From("[dbo].gc_Retailsales A left join sms_Consumer B on B.ConsumerID=A.ConsumerID left join sms_ConsumerAddress C on C.ID=A.ConsumerAddressId").AndWhere("A.Deleted", "0").AndWhere("A.DoPerson", string.Format("A.DoPerson in ({0})", XiaJiStr), Cp.SQL);
            }
            if (!string.IsNullOrEmpty(sDate))
            {
                if (!string.IsNullOrEmpty(sDate))
                {
                    // DateInfo "0" keeps orders created this calendar month, "1" this quarter and
                    // "2" this year, by datediff against getdate(); any other value adds no date
                    // filter.
                    if (sDate == "0")
                    {
                        query.AndWhere("", " datediff(Month,A.CreateDate,getdate())=0 ", Cp.SQL);
                        query2.AndWhere("", " datediff(Month,A.CreateDate,getdate())=0 ", Cp.SQL);
                    }
                    if (sDate == "1")
                    {
                        query.AndWhere("", " datediff(qq,A.CreateDate,getdate())=0  ", Cp.SQL);
                        query2.AndWhere("", " datediff(qq,A.CreateDate,getdate())=0  ", Cp.SQL);
                    }
                    if (sDate == "2")
                    {
                        query.AndWhere("", " DATEDIFF(YEAR, A.CreateDate,getdate())= 0 ", Cp.SQL);
                        query2.AndWhere("", " DATEDIFF(YEAR, A.CreateDate,getdate())= 0 ", Cp.SQL);
                    }
                }
            }
            DateTime? startDate = null;
            DateTime? endDate = null;
            if (!string.IsNullOrEmpty(context.Request["StartTime"]))
            {
                // StartTime and EndTime can be combined with DateInfo; an unparsable value makes
                // Convert.ToDateTime throw, and the parsed value is written into the SQL in its
                // default string form.
                startDate = new DateTime?(Convert.ToDateTime(context.Request["StartTime"].ToString().Trim()));
                query.AndWhere("", "A.CreateDate>='" + startDate + "' ", Cp.SQL);
                query2.AndWhere("", "A.CreateDate>='" + startDate + "' ", Cp.SQL);
            }
            if (!string.IsNullOrEmpty(context.Request["EndTime"]))
            {
                endDate = new DateTime?(Convert.ToDateTime(context.Request["EndTime"].ToString().Trim()));
                // A date-only EndTime parses to midnight at the start of that day, so orders
                // created later that day are not included.
                query.AndWhere("", "A.CreateDate<='" + endDate + "' ", Cp.SQL);
                query2.AndWhere("", "A.CreateDate<='" + endDate + "' ", Cp.SQL);
            }
           if (!string.IsNullOrEmpty(Organize))
            {
                // SelectOrganizeCode is matched as a prefix of the order's organization code.
                query.AndWhere("a.Organize", Organize, Cp.StartWith);
                query2.AndWhere("a.Organize", Organize, Cp.StartWith);
            }

            if (!string.IsNullOrEmpty(payStatus))
            {
                query.AndWhere("A.paystatus", payStatus);
                query2.AndWhere("A.paystatus", payStatus);
            }
            if (!string.IsNullOrEmpty(auditStatus))
            {
                query.AndWhere("A.AuditState", auditStatus);
                query2.AndWhere("A.AuditState", auditStatus);
            }
            if (!string.IsNullOrEmpty(context.Request["KeyWord"]))
            {
                // KeyWord is trimmed, has quotes doubled and is matched anywhere in client mobile,
                // name, phone or delivery address.
                query.AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Name like '%{0}%' or B.Tel like '%{0}%' or C.DetailAddress like '%{0}%')", context.Request["KeyWord"].Trim().Replace("'", "''")), Cp.SQL);
                query2.AndWhere("", string.Format("(B.Mobile like '%{0}%' or B.Name like '%{0}%' or B.Tel like '%{0}%'  or C.DetailAddress like '%{0}%')", context.Request["KeyWord"].Trim().Replace("'", "''")), Cp.SQL);
            }
            // The totals run on query2, which never gets paging, so they cover every matching
            // order and not just this page; null sums, as when nothing matches, leave the totals
            // at 0.
            var dynamic = new gc_RetailsalesService().GetDynamic(query2, true);
            if (dynamic != null)
            {
                if (dynamic.ContractMoney != null) contractmoney = Convert.ToDecimal(dynamic.ContractMoney);
                if (dynamic.PayMoney != null) paymoney = Convert.ToDecimal(dynamic.PayMoney);
                if (dynamic.NotPayMoney != null) notpaymoney = Convert.ToDecimal(dynamic.NotPayMoney);
                if (dynamic.AddOtherMoney != null) addothermoney = Convert.ToDecimal(dynamic.AddOtherMoney);
            }
           // The sort adds c.BusinessMan descending after creation date only when UserCode was
           // sent; paging is applied here, after the totals were taken.
           if (!string.IsNullOrEmpty(context.Request["UserCode"]))
                query = query.OrderBy(" a.CreateDate desc ,c.BusinessMan desc ").Paging(pagenum, pagesize);
            else 
                query = query.OrderBy(" a.CreateDate desc ").Paging(pagenum, pagesize);
            var result1 = new gc_RetailsalesService().GetDynamicListWithPaging(query);
            List<object> list = new List<object>();
            if (result1.rows.Count > 0)
            {
                foreach (var item in result1.rows)
                {
                    // One goods query is issued per order on the page, selecting the goods of that
                    // BillNo with material, brand and usage type text.
                    List<object> list2 = new sys_organizeService().GetDynamicList(ParamQuery.Instance().Select("B.Pic,B.MaterialName as Name ,B.Model,D.Text Brand,H.Text as UsedTypeName,A.DealPrice,A.SalesPrice,A.Num").From("gc_RetailsalesGoods A inner join gc_Retailsales C on A.BillNo=C.BillNo left join sms_material B on B.MaterialCode = A.GoodNo left join sys_code D on B.UsedBrand = D.Code  left join sys_code H on B.UsedType = H.Code").AndWhere("A.BillNo", item.BillNo));
                    foreach (dynamic item2 in list2)
                    {
                        if (!string.IsNullOrEmpty(item2.Pic))
                        {
                            // Goods pictures get the ProductImg prefix from GetOtherConfigString
                            // with "/Upload" removed from the stored path; empty pictures stay as
                            // they are.
                            item2.Pic = ZConfig.GetOtherConfigString("ProductImg") + item2.Pic.Replace("/Upload", "");
                        }
                    }

                    #region 返回上门安装维修工单编号
                    string BillNo = item.BillNo;
                    string orderno = "";

                    //增加上门安装编号
                    dynamic doorOrder = new sms_WorkOrderService().GetDynamic(ParamQuery.Instance()
                        .Select("myorder.WorkOrderID,D.Text as ServiceStatus")
                        .From("sms_WorkOrder myorder left join dbo.sys_code D on myorder.Status = D.Code")
                        .AndWhere("myorder.SaleOrderNum", BillNo).AndWhere("myorder.ServiceType", "116"), true);
                    // BillStatus gets the status text of a work order with ServiceType "116" whose
                    // SaleOrderNum is this bill, or stays empty when none is found or its status
                    // has no text.
                    if (doorOrder != null)
                    {
                        if (doorOrder.ServiceStatus != null)
                        {
                            orderno = doorOrder.ServiceStatus;
                        }
                    }

                    string remarks = "";
                    //增加销售的维修编号
                    var wxrepairmodel = new sms_WXRepairService().GetModel(ParamQuery.Instance()
                        .Select("RepairOrder")
                        .From("sms_WXRepair")
                        .AndWhere("BillNo", BillNo).AndWhere("ServiceStatus", "2", Cp.NotEqual), true
                );
                    // Remarks gets the RepairOrder of a sms_WXRepair row for this bill whose
                    // ServiceStatus is not "2", or stays empty.
                    if (wxrepairmodel != null)
                    {
                        if (wxrepairmodel.RepairOrder != null)
                        {
                            remarks = wxrepairmodel.RepairOrder;
                        }
                    }

                    #endregion
                    bool IsWeb;
                    // IsWeb marks whether the request named a UserCode, including "all".
                    if (string.IsNullOrEmpty(context.Request["UserCode"])) IsWeb = false; else IsWeb = true;
                    var objs = new
                    {
                        IsWeb = IsWeb,
                        BusinessManName = item.BusinessManName,
                        ContractMoney = item.ContractMoney,
                        PayMoney = item.PayMoney,
                        NotPayMoney = item.NotPayMoney,
                        AddOtherMoney = item.AddOtherMoney,
                        BillNo = item.BillNo,
                        CreateDate = item.CreateDate,
                        DetailAddress = item.DetailAddress,
                        SalesGoods = list2,
                        BillStatus = orderno,
                        Remarks = remarks,
                        ClientName = item.ClientName ?? "",
                        ClientMobile = item.ClientMobile ?? "",
                        AuditPerson = item.AuditPerson,
                        AuditDate = item.AuditDate,
                        AuditState = item.AuditState,
                        AuditReason = item.AuditReason
                    };


                    list.Add(objs);
                }
            }

            // agentlist holds only this page while the four money totals cover all matching
            // orders, so an empty page still returns the totals.
            var val = new { agentlist = list, ContractMoney = contractmoney, PayMoney = paymoney, NotPayMoney = notpaymoney, AddOtherMoney = addothermoney };
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(val), "操作成功", context);
        }
    }
}
