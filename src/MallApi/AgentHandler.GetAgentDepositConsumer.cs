/*
 * Serves a paged customer list for the calling worker, limited to addresses whose current state is
 * 1577 (labelled 订金客户 in the query), together with three summary counts and a conversion rate. It
 * loads the worker's user record and builds one list query and three count queries. It then
 * narrows all four queries by the worker's visibility scope and by optional request filters,
 * though several search filters narrow the list only. After running the counts and the paged list,
 * it adds each row's device records (filled in from materials) and follow-up records, then writes
 * everything as one JSON success response.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 代理商端接口处理程序类
    /// </summary> 
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// APP客户列表-经销商版
        /// </summary>
        public void GetAgentDepositConsumer(SecureWorker user, HttpContext context)
        {
            // Collects one anonymous object per returned row, holding the row, its devices, its
            // follow-ups and two display flags. It stays empty when the page has no rows.
            List<dynamic> Consumers = new List<dynamic>();


            // Only an enabled user matching the caller's worker code is loaded. If none is found,
            // or the user has no organize code, the method returns without writing any response.
            var User = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode")
                                                        .AndWhere("UserCode", user.WorkerCode)
                                                        .AndWhere("IsEnable", 1), true);
            if (User != null && !string.IsNullOrEmpty(User.OrganizeCode))
            {
                int pageSize = 10;
                int pageNum = 1;
                // A zero result from CheckNum for a missing or unparsable value keeps the default,
                // so the first page of 10 rows is served when neither parameter is sent.
                pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
                pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
                // Single quotes are doubled because these values are later concatenated into
                // quoted SQL LIKE literals. An absent parameter becomes an empty string, which
                // later means no filter.
                string NameOrMobile = string.IsNullOrEmpty(context.Request["sortWord"]) ? "" : context.Request["sortWord"].Replace("'", "''");
                string ConsumerType = string.IsNullOrEmpty(context.Request["ConsumerType"]) ? "" : context.Request["ConsumerType"].Replace("'", "''");
                string Tag = string.IsNullOrEmpty(context.Request["ConsumerTag"]) ? "" : context.Request["ConsumerTag"].Replace("'", "''");
                string InterestedDegree = string.IsNullOrEmpty(context.Request["InterestedDegree"]) ? "" : context.Request["InterestedDegree"].Replace("'", "''");
                // Only the values "0", "1" and "2" add a follow-date filter further down; any
                // other value is ignored.
                string Stage = string.IsNullOrEmpty(context.Request["TaskInfo"]) ? "" : context.Request["TaskInfo"];
                // The value "all" switches the salesman filter from a LIKE match to the list
                // returned by GetXiaJiSaler. In one branch below it also drops the organize prefix
                // scope.
                string Businessman = string.IsNullOrEmpty(context.Request["UserCode"]) ? "" : context.Request["UserCode"].Replace("'", "''");
                string Source = string.IsNullOrEmpty(context.Request["UserSource"]) ? "" : context.Request["UserSource"].Replace("'", "''");
                string OrganizeCode = string.IsNullOrEmpty(context.Request["SelectOrganizeCode"]) ? "" : context.Request["SelectOrganizeCode"];

                // List query over non-deleted consumers joined to their addresses and source code
                // text, restricted to addresses currently in state 1577. Because b is filtered in
                // the WHERE part, only consumers with a matching address row are returned.
                var Params = ParamQuery.Instance().Select($@" E.Text Source,E.Code SourceCode,
                            b.BusinessManName, (case b.TransferState
                   when '1577' then '订金客户' when '1574' then '转合同客户' else '' end) as TransferStateRemark,b.TransferState,b.CommunityName,b.Building,b.Unit,b.Layer,b.Room,a.Type,a.CreateDate,
                                    a.ConsumerID,a.Name,a.Mobile,a.Tel,b.DetailAddress as Address,
                                     isnull(b.Address,'') as DetailAddress,b.ID,b.ProvinceName,b.CityName,b.TownName,b.ZoneName,a.InterestedDegree,a.InterestedCategoriesCode,
                                    a.InterestedCategoriesText,b.Designer")
                    .From(" sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID" +
                    "  left join sys_code E on E.Code=A.Source ")
                                                                        .AndWhere("a.Deleted", "0")
                  .AndWhere("b.TransferState", "1577");

                // Counts addresses that are in state 1577 now or have 1577 in their
                // TransferOldState history. This count is returned as total and is the rate's
                // denominator.
                ParamQuery DepositParams = ParamQuery.Instance().Select($@" count(*)")
                 .From("sms_Consumer a  left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID ")
                  .AndWhere("a.Deleted", "0")
                  .AndWhere("b.TransferOldState", "(b.TransferOldState like '%1577%'  or b.TransferState=1577)", Cp.SQL);

                // Counts transferred addresses that passed through 1577 and are now in state 1574
                // (转合同客户). It is returned as totalTrans and is the rate's numerator.
                ParamQuery trans1574Params = ParamQuery.Instance().Select($@" count(*)")
                     .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                    .AndWhere("a.Deleted", "0")
                    .AndWhere("b.TransferOldState", "(b.TransferOldState like '%1577%')", Cp.SQL)
                    .AndWhere("b.TransferState", "1574")
                    .AndWhere("b.IsTransfer", "1");

                // Counts transferred addresses with 1576 in their history that are now in state
                // 1577. It is returned as totalAll.
                ParamQuery trans1576Params = ParamQuery.Instance().Select($@" count(*)")
                    .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                    .AndWhere("a.Deleted", "0")
                    .AndWhere("b.TransferOldState", "(b.TransferOldState like '%1576%')", Cp.SQL)
                    .AndWhere("b.TransferState", "1577")
                    .AndWhere("b.IsTransfer", "1");

                // The organization's NetPointType decides the scope. "02" or "03" restricts all
                // four queries to that exact organize code; any other value leaves the choice to
                // the user's IsSelfView flag.
                var OrgInfo = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("NetPointType").AndWhere("OrganizeCode", User.OrganizeCode), true);

                if (OrgInfo != null)
                {
                    string NetPointType = OrgInfo.NetPointType;
                    if (NetPointType == "02" || NetPointType == "03")
                    {
                        Params.AndWhere("b.Organize", User.OrganizeCode);
                        DepositParams.AndWhere("b.Organize", User.OrganizeCode);
                        trans1574Params.AndWhere("b.Organize", User.OrganizeCode);
                        trans1576Params.AndWhere("b.Organize", User.OrganizeCode);
                    }
                    else
                    {
                        // Self-view users see only addresses where they are the salesman. Others
                        // see every address whose organize code starts with theirs, unless they
                        // asked for "all"; then the salesman IN list added below is the only
                        // scope.
                        if (User.IsSelfView.GetValueOrDefault(false))
                        {
                            Params.AndWhere("b.BusinessMan", User.UserCode);
                            DepositParams.AndWhere("b.BusinessMan", User.UserCode);
                            trans1574Params.AndWhere("b.BusinessMan", User.UserCode);
                            trans1576Params.AndWhere("b.BusinessMan", User.UserCode);
                        }
                        else
                        {
                            if (Businessman != "all")
                            {
                                Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                                DepositParams.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                                trans1574Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                                trans1576Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                            }
                        }
                    }
                }
                else
                {
                    // Without an organization record the "all" exception does not apply. A
                    // non-self-view user always gets the organize prefix scope here and may also
                    // get the IN list below.
                    if (User.IsSelfView.GetValueOrDefault(false))
                    {
                        Params.AndWhere("b.BusinessMan", User.UserCode);
                        DepositParams.AndWhere("b.BusinessMan", User.UserCode);
                        trans1574Params.AndWhere("b.BusinessMan", User.UserCode);
                        trans1576Params.AndWhere("b.BusinessMan", User.UserCode);
                    }
                    else
                    {
                        Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                        DepositParams.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                        trans1574Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                        trans1576Params.AndWhere("b.Organize", User.OrganizeCode, Cp.StartWith);
                    }
                }

                // The search word matches any of seven columns, so a partial phone number finds
                // customers by Mobile, Tel, Phone or SpareMobile alike. It narrows the list only,
                // not the three counts.
                if (!string.IsNullOrEmpty(NameOrMobile))
                {
                    Params.AndWhere("", "(a.ConsumerID like '%" + NameOrMobile + "%' or b.DetailAddress like '%" + NameOrMobile + "%' or a.Name like '%" + NameOrMobile + "%' or a.Mobile like '%" + NameOrMobile + "%' or a.Tel like '%" + NameOrMobile + "%' or a.Phone like '%" + NameOrMobile + "%' or a.SpareMobile like '%" + NameOrMobile + "%' )", Cp.SQL);
                }

                // A selected organize code must hold together with the scope above. Unlike the
                // text filters, it narrows the counts too.
                if (!string.IsNullOrEmpty(OrganizeCode))
                {
                    Params.AndWhere("b.Organize", OrganizeCode, Cp.StartWith);
                    DepositParams.AndWhere("b.Organize", OrganizeCode, Cp.StartWith);
                    trans1576Params.AndWhere("b.Organize", OrganizeCode, Cp.StartWith);
                    trans1574Params.AndWhere("b.Organize", OrganizeCode, Cp.StartWith);
                }

                // Type, tag, source and interest-degree filters are substring matches on the list
                // query only. The totals therefore follow the scope and salesman filters but not
                // these.
                if (!string.IsNullOrEmpty(ConsumerType))
                {
                    Params.AndWhere("", $@"a.UserAttribute like '%{ConsumerType}%'", Cp.SQL);
                }


                if (!string.IsNullOrEmpty(Tag))
                {
                    Params.AndWhere("", $@"a.tags like '%{Tag}%'", Cp.SQL);
                }

                if (!string.IsNullOrEmpty(Source))
                {
                    Params.AndWhere("", $@"a.[Source]  like '%{Source}%'", Cp.SQL);
                }

                if (!string.IsNullOrEmpty(InterestedDegree))
                {
                    Params.AndWhere("", $@"a.InterestedDegree like '%{InterestedDegree}%'", Cp.SQL);
                }

                // The salesman filter is applied to all four queries, so the totals follow the
                // chosen salesman.
                if (!string.IsNullOrEmpty(Businessman))
                {
                    if (Businessman != "all")
                    {
                        Params.AndWhere("", $@"b.BusinessMan like '%{Businessman}%'", Cp.SQL);
                        DepositParams.AndWhere("", $@"b.BusinessMan like '%{Businessman}%'", Cp.SQL);
                        trans1574Params.AndWhere("", $@"b.BusinessMan like '%{Businessman}%'", Cp.SQL);
                        trans1576Params.AndWhere("", $@"b.BusinessMan like '%{Businessman}%'", Cp.SQL);
                    }
                    else
                    {
                        // The returned string goes straight between the parentheses of an IN
                        // clause, so it must already be a ready value list.
                        string managerNames = new sys_userService().GetXiaJiSaler(User.UserCode, false);
                        Params.AndWhere("", $@"b.BusinessMan in ({managerNames})", Cp.SQL);
                        DepositParams.AndWhere("", $@"b.BusinessMan in ({managerNames})", Cp.SQL);
                        trans1574Params.AndWhere("", $@"b.BusinessMan in ({managerNames})", Cp.SQL);
                        trans1576Params.AndWhere("", $@"b.BusinessMan in ({managerNames})", Cp.SQL);
                    }
                }

                if (!string.IsNullOrEmpty(Stage))
                {
                    // Each stage keeps addresses that have at least one follow-up whose
                    // NextFollowDate falls in the period, and it narrows the list query alone.
                    // Dates are concatenated using the current culture's DateTime format.
                    DateTime Now = DateTime.Now;
                    DateTime End;
                    // Today runs from midnight, matched with a strict greater-than, up to the next
                    // midnight, exclusive.
                    if (Stage == "0")
                    {
                        //本日
                        DateTime Start = Now.Date;
                        End = Now.Date;
                        End = End.AddDays(1);
                        Params.AndWhere("", " b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate > '" + Start + "' and NextFollowDate < '" + End + "')", Cp.SQL);
                    }
                    if (Stage == "1")
                    {
                        //本周
                        int DayOfWeek = System.Convert.ToInt32((int)Now.DayOfWeek);
                        // The week runs Monday to Sunday. On Wednesday, DayOfWeek 3 becomes 2, so
                        // Start is two days back (Monday), and DayEnd is 7-3=4 (Sunday). On
                        // Sunday, 0 becomes 6 for the start and 7 for the end, giving the past
                        // Monday and today. The upper bound is the day after Sunday, exclusive.
                        DayOfWeek = DayOfWeek == 0 ? 6 : DayOfWeek - 1;
                        int DayStart = -1 * DayOfWeek;
                        End = Now.AddDays(DayStart);
                        string StartTime = End.ToString("yyyy-MM-dd");
                        DateTime Start = System.Convert.ToDateTime(StartTime);
                        int DayOfWeek2 = System.Convert.ToInt32((int)Now.DayOfWeek);
                        DayOfWeek2 = DayOfWeek2 == 0 ? 7 : DayOfWeek2;
                        int DayEnd = 7 - DayOfWeek2;
                        End = Now.AddDays(DayEnd);
                        string EndTime = End.ToString("yyyy-MM-dd");
                        DateTime EndDate = System.Convert.ToDateTime(EndTime);
                        Params.AndWhere("", " b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate >= '" + Start + "' and NextFollowDate < '" + EndDate.AddDays(1) + "')", Cp.SQL);
                    }
                    if (Stage == "2")
                    {
                        //本月
                        DateTime Start = Now.Date.AddDays(1 - Now.Day);
                        // On the 15th, AddDays(1-15) gives the 1st, and End becomes the 1st of
                        // next month. EndDate steps back one day and AddDays(1) steps forward
                        // again, so that same 1st is the exclusive bound.
                        End = Now.Date.AddDays(1 - Now.Day);
                        End = End.AddMonths(1);
                        DateTime EndDate = End.AddDays(-1);
                        Params.AndWhere("", "b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate >= '" + Start + "' and NextFollowDate < '" + EndDate.AddDays(1) + "')", Cp.SQL);
                    }
                }



                // The counts run as separate queries before the list gets ordering and paging.
                // They are therefore totals for the whole scope, independent of pageNum and
                // pageSize.
                int totalDeposit = new sms_ConsumerService().GetField<int>(DepositParams);//总定金数
                int totalTrans = new sms_ConsumerService().GetField<int>(trans1574Params);//总转合同数
                int totalTrans1576 = new sms_ConsumerService().GetField<int>(trans1576Params);

                // With an organize code chosen, rows are ordered by salesman descending, then
                // newest first. Otherwise they are newest first, with IsTransfer ascending on
                // ties.
                if (!string.IsNullOrEmpty(OrganizeCode))
                {
                    Params = Params.OrderBy(" b.BusinessMan desc,a.CreateDate desc ").Paging(pageNum, pageSize);
                }
                else
                {
                    Params = Params.OrderBy(" a.CreateDate desc,b.IsTransfer asc  ").Paging(pageNum, pageSize);
                }

                var Result = new sms_ConsumerService().GetDynamicListWithPaging(Params);

                // Each row issues one device query, one material query per device and one
                // follow-up query. For example, 10 rows with 3 devices each cost 10+30+10 = 50
                // extra queries.
                if (Result.total > 0)
                {
                    foreach (var item in Result.rows)
                    {
                        // A null address ID is sent as "0" so the lookup still runs. ProductPic is
                        // selected as an empty placeholder to be filled from the material.
                        var device = new sms_DeviceRecordService().GetDynamicList(ParamQuery.Instance().Select(" ProductCode,Brand,Model,'' as ProductPic,Category ").From(" sms_DeviceRecord ").AndWhere("ConsumerAddressId", item.ID != null ? item.ID : "0"));

                        foreach (var d in device)
                        {
                            var material = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("pic,b.text as UsedTypeName,c.text as UsedBrandName")
                                            .From("[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code")
                                            .AndWhere("MaterialCode", d.ProductCode));
                            // When a material matches, Brand and Category are overwritten with the
                            // joined code texts even if those are null. ProductPic is filled only
                            // when pic is non-empty, as the ProductImg setting followed by the
                            // stored path with every "Upload" removed.
                            if (material != null)
                            {
                                if (!string.IsNullOrEmpty(material.pic))
                                {
                                    d.ProductPic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + material.pic.Replace("Upload", "");
                                }
                                d.Brand = material.UsedBrandName;

                                d.Category = material.UsedTypeName;
                            }
                        }
                        // The value from GetStringFirstSpell is stored on the row itself as
                        // NameFirstSpell, so it is serialized with the consumer.
                        string Name = GetStringFirstSpell(Convert.ToString(item.Name));

                        item.NameFirstSpell = Name;
                        string MobileTemp = Convert.ToString(item.ConsumerID) != "" ? Convert.ToString(item.ConsumerID) : "";
                        string recID = Convert.ToString(item.ID) != "" ? Convert.ToString(item.ID) : "";
                        // Follow-ups are matched on both consumer ID and address ID, so a consumer
                        // with several addresses gets only this address's records.
                        var follow = new gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance().Select("a.*").From(" gc_InterestedFollow a left join sms_ConsumerAddress b on a.ConsumerAddressID=b.ID").AndWhere("A.ConsumerID", MobileTemp).AndWhere("B.ID", recID));
                        // junior is true when the user's organize code starts with "0402", and
                        // showDep is the inverse of IsSelfView. Both are the same for every row.
                        Consumers.Add(new
                        {
                            junior = User.OrganizeCode.ToString().StartsWith("0402") ? true : false,
                            showDep = User.IsSelfView.GetValueOrDefault(false) ? false : true,
                            consumer = item,
                            devices = device,
                            follow = follow
                        });
                    }
                }
                // The rate stays 0 when there are no deposits, avoiding a division by zero.
                // Otherwise 3 of 8, for example, gives 0.375, rounded to two places (0.38) and
                // formatted with the current culture's percentage format.
                decimal rateDeposit = 0;
                if (totalDeposit != 0)
                {
                    rateDeposit = Math.Round(((decimal)totalTrans / (decimal)totalDeposit), 2);
                }

                // Here total is the deposit count, not the number of list rows. The list's own row
                // count from Result is not sent.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new { Consumers, total = totalDeposit, totalAll = totalTrans1576, totalTrans = totalTrans, rate = rateDeposit.ToString("p") }), "操作成功", context);
            }
        }
    }

}
