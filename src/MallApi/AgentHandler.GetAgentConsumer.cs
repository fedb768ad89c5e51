/*
 * Serves a paged list of consumer addresses whose TransferState is 1574, along with summary
 * counts, two ratios and a sales total, and writes them back as one JSON success response.
 * GetAgentConsumer first loads the caller's enabled user record and writes nothing at all if that
 * record is missing or has no organize code. It then builds five ParamQuery objects side by side:
 * the page query, three count queries and a sales sum. It gives all five the same visibility
 * scope, chosen from the organization's NetPointType and the user's IsSelfView flag. Request
 * filters are then added, some to every query and some only to the list or the sum, before the
 * counts run, the page is fetched and each row gets its name spelling and follow-up records.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /***
         * 获取经纪人会员列表
         * **/
        public void GetAgentConsumer(SecureWorker user, HttpContext context)
        { 
            // Collects one wrapper object per page row; it stays empty when the page has no rows.
            List<object> data = new List<object>();
            // Only OrganizeCode, IsSelfView and UserCode are selected, so later code must not read
            // other fields of userModel.
            sys_user userModel = new sys_userService().GetModel(
                 ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode")
                 .AndWhere(sys_user._.UserCode, user.WorkerCode)
                 .AndWhere(sys_user._.IsEnable, 1)
                 , true);
            // Without a user or an organize code the method returns without calling AjaxSuccess,
            // so the client receives no response body from it.
            if (userModel!=null&&!string.IsNullOrEmpty(userModel.OrganizeCode))
            {
                int dataRows = 10;
                int pageIndex = 1;
                // Page size defaults to 10 and page number to 1 whenever CheckNum yields 0 for the
                // parameter. For example, pageSize=20 with no pageNum gives page 1 of 20 rows.
                dataRows = CheckNum(context.Request["pageSize"]) == 0 ? dataRows : CheckNum(context.Request["pageSize"]);
				pageIndex = CheckNum(context.Request["pageNum"]) == 0 ? pageIndex : CheckNum(context.Request["pageNum"]);
				// Doubling single quotes keeps each value inside the quoted SQL literal it is
				// later spliced into.
				string sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "" : context.Request["sortWord"].Replace("'", "''");
				string UserCode = string.IsNullOrEmpty(context.Request["UserCode"]) ? "" : context.Request["UserCode"].Replace("'", "''");
				string type = string.IsNullOrEmpty(context.Request["ConsumerType"]) ? "" : context.Request["ConsumerType"].Replace("'", "''"); //客户类型
				string tags = string.IsNullOrEmpty(context.Request["ConsumerTag"]) ? "" : context.Request["ConsumerTag"].Replace("'", "''"); //客户标签 多选
				string InterestedDegree = string.IsNullOrEmpty(context.Request["InterestedDegree"]) ? "" : context.Request["InterestedDegree"].Replace("'", "''"); //关注度
				// TaskInfo is only compared against "0", "1" and "2" below and never spliced into
				// SQL.
				string TaskInfo = string.IsNullOrEmpty(context.Request["TaskInfo"]) ? "" : context.Request["TaskInfo"]; //统计周期
                string UserSource = string.IsNullOrEmpty(context.Request["UserSource"]) ? "" : context.Request["UserSource"].Replace("'", "''"); //来源
                string SelectOrganizeCode= string.IsNullOrEmpty(context.Request["SelectOrganizeCode"]) ? "" : context.Request["SelectOrganizeCode"]; //部门code


                // The list query is joined to sms_ConsumerAddress and sys_code. The WHERE
                // condition on b.TransferState drops consumers that have no address row, despite
                // the left join. The CASE turns TransferState into a text label.
                ParamQuery query = ParamQuery.Instance().Select(@"  E.Text Source,E.Code SourceCode,  b.BusinessManName, (case b.TransferState
       when '1577' then '订金客户' when '1574' then '合同客户' else '' end) as TransferStateRemark,b.CommunityName,b.Building,b.Unit,b.Layer,b.Room,a.Type,a.CreateDate, a.ConsumerID,a.Name,a.Mobile,a.Tel,b.DetailAddress as Address, isnull(b.Address,'') as DetailAddress,b.ID,b.ProvinceName,b.CityName,b.TownName,b.ZoneName,a.InterestedDegree,a.InterestedCategoriesCode,a.InterestedCategoriesText,b.Designer")
                    .From(@"sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID left join sys_code E on E.Code=A.Source ")
                    .AndWhere("a." + sms_Consumer._.Deleted, "0")
                     .AndWhere("b." + sms_ConsumerAddress._.TransferState, "1574");
                // The sales sum joins gc_Retailsales per address. Its condition on C.Deleted drops
                // addresses that have no sales row.
                ParamQuery qu1 = ParamQuery.Instance().Select(@"sum(c.TotalMoney) sumTotalMoney")
                    .From(@"sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  left join gc_Retailsales c on b.id=c.ConsumerAddressId ")
                    .AndWhere("C." + gc_Retailsales._.Deleted, "0")
                    .AndWhere("a." + sms_Consumer._.Deleted,"0")
                     .AndWhere("b." + sms_ConsumerAddress._.TransferState, "1574");
               //累计客户数量
                ParamQuery queryCount = ParamQuery.Instance().Select(@"count(*)")
               .From(@"sms_Consumer a  left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID ")
                     .AndWhere("a." + sms_Consumer._.Deleted,"0")
                   .AndWhere("b." + sms_ConsumerAddress._.TransferState,"1574");

                //仅转化客户
                ParamQuery queryTranCount = ParamQuery.Instance().Select(@"count(*)")
               .From(@"sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                     .AndWhere("a." + sms_Consumer._.Deleted, "0")
                   .AndWhere("b." + sms_ConsumerAddress._.TransferState, "1574")
                   .AndWhere("b." + sms_ConsumerAddress._.TransferOldState, "0")
                   .AndWhere("b." + sms_ConsumerAddress._.IsTransfer, "1");

                //新销比客户
                ParamQuery queryAllCust = ParamQuery.Instance().Select(@"count(*)")
               .From(@"sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                     .AndWhere("a." + sms_Consumer._.Deleted, "0")
                   .AndWhere("b." + sms_ConsumerAddress._.TransferState, "1574")
                   .AndWhere("b." + sms_ConsumerAddress._.TransferOldState, "b."+sms_ConsumerAddress._.TransferOldState+" like '1577%'", Cp.SQL)//订金客户
                   .AndWhere("b." + sms_ConsumerAddress._.IsTransfer, "1");

                // Only NetPointType is read. The organize code comes from the user record, not
                // from the request.
                dynamic organize = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("NetPointType").AndWhere("", "OrganizeCode='" + userModel.OrganizeCode + "'", Cp.SQL), true);
                // netPointType is null when no organize row matches, so neither branch of the next
                // test matches it.
                string netPointType = organize != null ? (string)organize.NetPointType : null;
                if (netPointType=="02" || netPointType=="03")//运营中心和部
                {

                    // For these network point types the scope is an exact organize match on all
                    // five queries.
                    query.AndWhere("b."+sms_ConsumerAddress._.Organize, userModel.OrganizeCode);
                    queryCount.AndWhere("b." + sms_ConsumerAddress._.Organize,userModel.OrganizeCode);
                    queryTranCount.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode);
                    queryAllCust.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode);
                    qu1.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode);
                }
                else
                {

                    // A null IsSelfView counts as false.
                    if (userModel.IsSelfView ?? false)
                    {
                        // Self-view restricts every query to addresses whose BusinessMan is the
                        // caller.
                        query.AndWhere("b." + sms_ConsumerAddress._.BusinessMan, userModel.UserCode);
                        queryCount.AndWhere("b." + sms_ConsumerAddress._.BusinessMan, userModel.UserCode);
                        queryTranCount.AndWhere("b." + sms_ConsumerAddress._.BusinessMan, userModel.UserCode);
                        queryAllCust.AndWhere("b." + sms_ConsumerAddress._.BusinessMan, userModel.UserCode);
                        qu1.AndWhere("b." + sms_ConsumerAddress._.BusinessMan, userModel.UserCode);
                    }
                    else if (organize != null || string.IsNullOrEmpty(UserCode))
                    {
                        // Here the scope is a prefix match on the organize code, so addresses in
                        // any organize code starting with the caller's are included. When organize
                        // is null and a UserCode is supplied, no scope filter is added here and
                        // the UserCode filter below narrows the results instead.
                        query.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode, Cp.StartWith);
                        queryCount.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode, Cp.StartWith);
                        queryTranCount.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode, Cp.StartWith);
                        queryAllCust.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode, Cp.StartWith);
                        qu1.AndWhere("b." + sms_ConsumerAddress._.Organize, userModel.OrganizeCode, Cp.StartWith);
                    }
                }

                // The keyword search narrows only the list and the sales sum. The three counts,
                // and so both ratios, ignore it.
                if (!string.IsNullOrEmpty(sortWord))
                {
                    // Matches the keyword anywhere in the consumer ID, address, name or any of the
                    // phone columns.
                    query.AndWhere("","(a.ConsumerID like '%" + sortWord + "%' or b.DetailAddress like '%" + sortWord
                              + "%' or a.Name like '%" + sortWord + "%' or a.Mobile like '%" + sortWord + "%' or a.Tel like '%" + sortWord + "%' or a.Phone like '%" + sortWord + "%' or a.SpareMobile like '%" + sortWord + "%' )", Cp.SQL);

                    qu1.AndWhere("", "(a.ConsumerID like '%" + sortWord + "%' or b.DetailAddress like '%" + sortWord
                           + "%' or a.Name like '%" + sortWord + "%' or a.Mobile like '" + sortWord + "' or a.Tel like '%" + sortWord + "%' or a.Phone like '%" + sortWord + "%' or a.SpareMobile like '%" + sortWord + "%' )", Cp.SQL);
                }
                // A selected department further narrows all five queries by organize prefix, on
                // top of the scope above. It also changes the page ordering further down.
                if (!string.IsNullOrEmpty(SelectOrganizeCode))
                {
                    query.AndWhere("b."+sms_ConsumerAddress._.Organize, SelectOrganizeCode, Cp.StartWith);
                    qu1.AndWhere("b." + sms_ConsumerAddress._.Organize, SelectOrganizeCode, Cp.StartWith);
                    queryCount.AndWhere("b." + sms_ConsumerAddress._.Organize, SelectOrganizeCode, Cp.StartWith);
                    queryTranCount.AndWhere("b." + sms_ConsumerAddress._.Organize, SelectOrganizeCode, Cp.StartWith);
                    queryAllCust.AndWhere("b." + sms_ConsumerAddress._.Organize, SelectOrganizeCode, Cp.StartWith);
                }
                // Customer type narrows the list and the sales sum but not the counts.
                if (!string.IsNullOrEmpty(type))
                {
                    query.AndWhere("", string.Format("a.UserAttribute like '%{0}%'", type), Cp.SQL);
                    qu1.AndWhere("", string.Format("a.Type like '%{0}%'", type), Cp.SQL);
                }
                //标签
                if (!string.IsNullOrEmpty(tags))
                {
                    // Tags are matched as one substring, so a multi-select value only matches if
                    // stored in the same order.
                    query.AndWhere("", string.Format("a.tags like '%{0}%'", tags), Cp.SQL);
                    qu1.AndWhere("", string.Format("a.tags like '%{0}%'", tags), Cp.SQL);
                }
                // Source narrows only the list.
                if (!string.IsNullOrEmpty(UserSource))
                {
                    query.AndWhere("", string.Format("a.[Source]  like '%{0}%'", UserSource), Cp.SQL);
                }
                // Interest degree narrows the list and the sales sum.
                if (!string.IsNullOrEmpty(InterestedDegree))
                {
                    query.AndWhere("", string.Format("a.InterestedDegree like '%{0}%'", InterestedDegree), Cp.SQL);
                    qu1.AndWhere("", string.Format("a.InterestedDegree like '%{0}%'", InterestedDegree), Cp.SQL);
                }
                // A specific UserCode is matched as a substring of BusinessMan on all five
                // queries. For example, "A1" would also match "A10".
                if (!string.IsNullOrEmpty(UserCode))
                {
                    if (UserCode != "all")
                    {
                        query.AndWhere("", string.Format("b.BusinessMan like '%{0}%'", UserCode), Cp.SQL);
                        qu1.AndWhere("", string.Format("b.BusinessMan like '%{0}%'", UserCode), Cp.SQL);
                        queryCount.AndWhere("", string.Format("b.BusinessMan like '%{0}%'", UserCode), Cp.SQL);
                        queryTranCount.AndWhere("", string.Format("b.BusinessMan like '%{0}%'", UserCode), Cp.SQL);
                        queryAllCust.AndWhere("", string.Format("b.BusinessMan like '%{0}%'", UserCode), Cp.SQL);
                    }
                    else
                    {
                         // For "all", GetXiaJiSaler's returned string is spliced directly into an
                         // IN list on all five queries.
                         string BusinessManList= new sys_userService().GetXiaJiSaler(userModel.UserCode,false);
                        query.AndWhere("", string.Format("b.BusinessMan in ({0})", BusinessManList), Cp.SQL);
                        qu1.AndWhere("", string.Format("b.BusinessMan in ({0})", BusinessManList), Cp.SQL);
                        queryCount.AndWhere("", string.Format("b.BusinessMan in ({0})", BusinessManList), Cp.SQL);
                        queryTranCount.AndWhere("", string.Format("b.BusinessMan in ({0})", BusinessManList), Cp.SQL);
                        queryAllCust.AndWhere("", string.Format("b.BusinessMan in ({0})", BusinessManList), Cp.SQL);
                    }
                }



                // The period filter applies only to the sales sum, on the retail sale's
                // CreateDate.
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    if (TaskInfo == "0")  //0表示本月   1表示本季度  2表示本年
                    {
                        // DATEDIFF counts boundaries crossed, so 0 means the same calendar month
                        // as now. The next two branches do the same for the quarter and the year.
                        qu1.AndWhere("", $@" datediff(Month,c.CreateDate,getdate())=0 ", Cp.SQL);

                    }
                    if (TaskInfo == "1")  //0表示本月   1表示本季度  2表示本年
                    {
                        qu1.AndWhere("", $@" datediff(qq,c.CreateDate,getdate())=0  ", Cp.SQL);
                    }
                    if (TaskInfo == "2")  //0表示本月   1表示本季度  2表示本年
                    {
                        qu1.AndWhere("", $@" DATEDIFF(YEAR, c.CreateDate,getdate())= 0 ", Cp.SQL);

                    }
                }
                DateTime? dtBegin = null;
                DateTime? dtEnd = null;
                // The start and end times also bound only the sales sum. Both ends are inclusive.
                if (!string.IsNullOrEmpty(context.Request["StartTime"]))
                {

                    // Convert.ToDateTime throws on text it cannot parse, which ends the method
                    // before any response is written.
                    DateTime date = Convert.ToDateTime(context.Request["StartTime"].ToString().Trim());
                    dtBegin = date;
                    // The parsed DateTime is turned back into text with its default string form
                    // inside the SQL literal.
                    qu1.AndWhere("", "c." + gc_Retailsales._.CreateDate + ">='" + dtBegin + @"' ", Cp.SQL);

                }

                if (!string.IsNullOrEmpty(context.Request["EndTime"]))
                {
                    DateTime date = Convert.ToDateTime(context.Request["EndTime"].ToString().Trim());
                    dtEnd = date;
                    qu1.AndWhere("", "c." + gc_Retailsales._.CreateDate + "<='" + dtEnd + @"' ", Cp.SQL);
                }
                // q1 is the scoped total number of customers and is the denominator for both
                // ratios.
                int q1 = new sms_ConsumerService().GetField<int>(queryCount);
                // q2 counts addresses with IsTransfer 1 and TransferOldState 0.
                int q2 = new sms_ConsumerService().GetField<int>(queryTranCount); 

                 decimal transrate =0;
                //转化率
                if (q1!=0)
                {
                    // The ratio is rounded to two decimals with Math.Round's default
                    // midpoint-to-even rule. For example, q2=3 and q1=8 gives 0.375, which rounds
                    // to 0.38.
                    transrate = Math.Round((Convert.ToDecimal(q2) / Convert.ToDecimal(q1)), 2);
                }
                // q3 counts transferred addresses whose TransferOldState starts with 1577.
                int q3 = new sms_ConsumerService().GetField<int>(queryAllCust);
                decimal decis =0;
                if (q1 != 0)
                {
                    // If q1 is 0, both ratios stay 0 instead of dividing by zero. For example,
                    // q3=1 and q1=4 gives 0.25.
                    decis = Math.Round(Convert.ToDecimal(q3) / Convert.ToDecimal(q1), 2);
                }
                // The sum is taken only after all sales-only filters have been added.
                decimal q4 = new sms_ConsumerService().GetField<decimal>(qu1);
                if (!string.IsNullOrEmpty(SelectOrganizeCode))
                {
                    // With a department selected, rows are grouped by salesperson and then ordered
                    // newest first. Otherwise they are ordered newest first only.
                    query = query.OrderBy(" b.BusinessMan desc,a.CreateDate desc ").Paging(pageIndex, dataRows);
                }
                else
                {
                    query = query.OrderBy(" a.CreateDate desc ").Paging(pageIndex, dataRows);
                }

                // Paging applies only to this list query. The counts and the sum cover all
                // matching rows.
                var jsonData = new sms_ConsumerService().GetDynamicListWithPaging(query);

                if (jsonData.total > 0)
                {
                    foreach (dynamic tempData in jsonData.rows)
                    {
                        // Adds a NameFirstSpell field to the dynamic row, derived from the
                        // consumer's name.
                        string customerPinYin = GetStringFirstSpell(Convert.ToString(tempData.Name));
                        tempData.NameFirstSpell = customerPinYin;
                        string consumerId = Convert.ToString(tempData.ConsumerID);
                        string consumerAddressId = Convert.ToString(tempData.ID);
                        // Runs one follow-up query per page row, keyed by both the consumer ID and
                        // the address ID, so cost grows with the page size.
                        var followData= new gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance().Select("a.*")
                            .From(" gc_InterestedFollow a left join sms_ConsumerAddress b on a.ConsumerAddressID=b.ID")
                            .AndWhere("A.ConsumerID", consumerId)
                            .AndWhere("B.ID", consumerAddressId));
                        // show is the inverse of IsSelfView, and workerinfo is always an empty
                        // object.
                        data.Add(new
                        {
                            show =( userModel.IsSelfView ?? false) ? false : true,
                            item = tempData,
                            workerinfo = new System.Dynamic.ExpandoObject(),
                            followRecord = followData
                        });
                    }
                }
                // Both ratios are sent as percentage strings using the "p" format for the current
                // culture, while counts and the sales total are sent as numbers.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    item = data,
                    custCount = q1,
                    newCount = q3,
                    transCount = q2,
                    newRate = decis.ToString("p"),
                    transRate = transrate.ToString("p"),
                    newAmount = q4
                }), "操作成功", context);

            }
        }
    }
}
