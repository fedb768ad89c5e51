/*
 * Serves a paged customer list for the calling worker and writes it, with totals and two rates, as
 * a JSON success response. It loads the worker's user record and chooses a visibility scope from
 * the organization's NetPointType and the IsSelfView flag. It then applies that scope, and the
 * organization and follower filters, to one list query and three count queries alike. Keyword,
 * type, source, tag, degree and follow-date filters reach only the list query, so the counts and
 * rates ignore them. Each page row is then enriched with device records, material pictures and
 * names, a name first-spell value and follow records.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Bralera.Core;
using Bralera.Models;
using Bralera.Web.Areas.Sms.Models;
using Bralera.Web.WebAPI.API;

namespace Bralera.Web.WebAPI.MallApi
{
    /// <summary>
    /// 拜访
    /// </summary>
    public partial class AgentHandler : BaseHandler
    {
        #region 客户管理器
        /// <summary>
        /// 获取客户
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetAgentInterestedConsumer(Models.SecureWorker user, HttpContext context)
        {

            // Collects one anonymous object per page row, which becomes the rows array of the
            // response.
            List<object> list = new List<object>();

            ///查询自己是否属于查看自己客户的人员
            ///查询自己的机构代码
            var model1 = new Models.sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            // When no enabled user matches the worker code, or the user has no OrganizeCode, the
            // method returns without writing any response.
            if (model1 != null && !string.IsNullOrEmpty(model1.OrganizeCode))
            {
                int pageSize = 10, pageNum = 1;
                // CheckNum is called twice per parameter; a result of 0 keeps the defaults of 10
                // rows and page 1.
                pageSize = CheckNum(context.Request["pageSize"]) == 0 ? pageSize : CheckNum(context.Request["pageSize"]);
                pageNum = CheckNum(context.Request["pageNum"]) == 0 ? pageNum : CheckNum(context.Request["pageNum"]);
                // Single quotes are doubled because these values are later placed inside quoted
                // SQL string literals. A missing parameter becomes an empty string, which later
                // means no filter.
                var word = string.IsNullOrEmpty(context.Request["sortWord"]) ? "" : context.Request["sortWord"].Replace("'", "''");

                var BusinessMan = string.IsNullOrEmpty(context.Request["UserCode"]) ? "" : context.Request["UserCode"].Replace("'", "''");
                var ConsumerType = string.IsNullOrEmpty(context.Request["ConsumerType"]) ? "" : context.Request["ConsumerType"].Replace("'", "''");
                var ConsumerTag = string.IsNullOrEmpty(context.Request["ConsumerTag"]) ? "" : context.Request["ConsumerTag"].Replace("'", "''");
                var InterestedDegree = string.IsNullOrEmpty(context.Request["InterestedDegree"]) ? "" : context.Request["InterestedDegree"].Replace("'", "''");
                var TaskInfo = string.IsNullOrEmpty(context.Request["TaskInfo"]) ? "" : context.Request["TaskInfo"];
                var UserSource = string.IsNullOrEmpty(context.Request["UserSource"]) ? "" : context.Request["UserSource"].Replace("'", "''");
                var SelectOrganizeCode = string.IsNullOrEmpty(context.Request["SelectOrganizeCode"]) ? "" : context.Request["SelectOrganizeCode"];
                // The list query's CASE labels TransferState 1577 and 1574, while its base
                // condition passes a raw SQL text that keeps only TransferState 1576 and rows not
                // deleted. The sys_code join supplies the Source text.
                var pm_list = ParamQuery.Instance().Select(string.Format(@" c.Text Source, b.BusinessManName, b.TransferState, (case b.TransferState
       when '1577' then '转订金客户' when '1574' then '转成交客户' else '' end) as TransferStateRemark,a.Type,a.CreateDate, a.ConsumerID,a.Name,a.Mobile,a.Tel,b.DetailAddress as Address, isnull(b.Address,'') as DetailAddress,b.ID,b.ProvinceName,b.CityName,b.TownName,b.ZoneName,a.InterestedDegree,a.InterestedCategoriesCode,a.InterestedCategoriesText,a.ConsumerID as KHConsumerID"))
                    .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID left join sys_code c on a.Source=c.code ")
                    .AndWhere("b.TransferState", (@"(b.TransferState='1576')"), Cp.SQL)
                   .AndWhere("b.Deleted", "0");

                // Counts the same base population as the list, with TransferState passed as a
                // plain value and no sys_code join. Its result is the total in the response and
                // the denominator of both rates.
                var pm_count = ParamQuery.Instance().Select(string.Format(@"count(*)"))
                .From("sms_Consumer a  left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID ")
                .AndWhere("b.TransferState", ("1576")).AndWhere("b.Deleted", "0"); ;

                // Counts addresses whose TransferOldState text contains 1576, which now sit in
                // state 1577 with IsTransfer 1. This feeds newtotal and the cglv rate.
                var pm_count2 = ParamQuery.Instance().Select(string.Format(@"count(*)"))
                   .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                   .AndWhere("b.TransferOldState", (@"b.TransferOldState like '%1576%'"),Cp.SQL).AndWhere("b.TransferState", ("1577")).AndWhere("b.IsTransfer", ("1")).AndWhere("b.Deleted", "0");


                // Same as the previous count but for current state 1574; it feeds cjtotal and the
                // cjlv rate.
                var pm_count3 = ParamQuery.Instance().Select(string.Format(@"count(*)"))
                 .From("sms_Consumer a left join sms_ConsumerAddress b  on a.ConsumerID=b.ConsumerID  ")
                   .AndWhere("b.TransferOldState", (@"b.TransferOldState like '%1576%'"),Cp.SQL).AndWhere("b.TransferState", ("1574")).AndWhere("b.IsTransfer", ("1"))
                   .AndWhere("b.Deleted", "0");



                ///查询密度  
                var orgModel = new Models.sys_organizeService().GetDynamic(ParamQuery.Instance().Select("NetPointType").AndWhere("OrganizeCode", model1.OrganizeCode));

                // Every scope branch adds the same condition to all four queries, so the counts
                // stay consistent with the list's scope.
                if (orgModel != null)
                {
                    string netPointType = orgModel.NetPointType;
                    // For NetPointType "02" or "03" the organization must match exactly, whatever
                    // IsSelfView says.
                    if (netPointType == "02" || netPointType == "03")
                    {
                        ///销售密度、运营销售密度

                        pm_list.AndWhere("a.Organize", model1.OrganizeCode);
                        pm_count.AndWhere("a.Organize", model1.OrganizeCode);
                        pm_count2.AndWhere("a.Organize", model1.OrganizeCode);
                        pm_count3.AndWhere("a.Organize", model1.OrganizeCode);

                    }
                    else
                    {

                        //是否是可以查看自己，如果是只能查看自己的录入的客户
                        if (model1.IsSelfView.GetValueOrDefault(false))
                        {
                            // With IsSelfView set, only addresses whose BusinessMan is this user's
                            // code are visible.
                            pm_list.AndWhere("b.BusinessMan", model1.UserCode);

                            pm_count.AndWhere("b.BusinessMan", model1.UserCode);

                            pm_count2.AndWhere("b.BusinessMan", model1.UserCode);
                            pm_count3.AndWhere("b.BusinessMan", model1.UserCode);
                        }
                        else
                        {

                            {
                                // Otherwise the organization is compared with Cp.StartWith against
                                // the user's OrganizeCode rather than by equality.
                                pm_list.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);

                                pm_count.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);

                                pm_count2.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);
                                pm_count3.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);
                            }
                        }
                    }

                }
                else
                {
                    // When the organization has no record, the same IsSelfView choice is made as
                    // in the non-"02"/"03" branch.
                    if (model1.IsSelfView.GetValueOrDefault(false))
                    {
                        pm_list.AndWhere("b.BusinessMan", model1.UserCode);

                        pm_count.AndWhere("b.BusinessMan", model1.UserCode);

                        pm_count2.AndWhere("b.BusinessMan", model1.UserCode);
                        pm_count3.AndWhere("b.BusinessMan", model1.UserCode);
                    }
                    else
                    {
                        pm_list.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);

                        pm_count.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);

                        pm_count2.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);
                        pm_count3.AndWhere("a.Organize", model1.OrganizeCode, Cp.StartWith);
                    }
                }
                // An explicit SelectOrganizeCode narrows on the address's Organize column, not the
                // consumer's, and applies to all four queries.
                if (!string.IsNullOrEmpty(SelectOrganizeCode))
                {
                    pm_list.AndWhere("b.Organize", SelectOrganizeCode, Cp.StartWith);

                    pm_count.AndWhere("b.Organize", SelectOrganizeCode, Cp.StartWith);

                    pm_count2.AndWhere("b.Organize", SelectOrganizeCode, Cp.StartWith);
                    pm_count3.AndWhere("b.Organize", SelectOrganizeCode, Cp.StartWith);
                }
                // The keyword is matched as a substring against seven consumer and address
                // columns. From here to the follower filter, conditions go on the list query only.
                if (!string.IsNullOrEmpty(word))
                {
                    pm_list.AndWhere("", $"(a.ConsumerID like '%{word}%' or b.DetailAddress like '%{word}%' or a.Name like '%{word}%' or a.Mobile like '%{word}%' or a.Tel like '%{word}%' or a.Phone like '%{word}%' or a.SpareMobile like '%{word}%' )", Cp.SQL);
                }
                if (!string.IsNullOrEmpty(ConsumerType))
                {
                    pm_list.AndWhere("", $@"a.[InterestedCategoriesCode]  like '%{ConsumerType}%'", Cp.SQL);

                }
                if (!string.IsNullOrEmpty(UserSource))
                {
                    pm_list.AndWhere("", $@"a.[Source]  like '%{UserSource}%'", Cp.SQL);

                }

                if (!string.IsNullOrEmpty(ConsumerTag))
                {
                    pm_list.AndWhere("", $@"a.tags like '%{ConsumerTag}%'", Cp.SQL);
                }

                if (!string.IsNullOrEmpty(InterestedDegree))
                {
                    pm_list.AndWhere("", $@"a.InterestedDegree like '%{InterestedDegree}%'", Cp.SQL);
                }

                // The follower filter applies to all four queries. Any value other than "all" is
                // matched as a substring of BusinessMan.
                if (!string.IsNullOrEmpty(BusinessMan))
                {
                    if (BusinessMan != "all")///跟进人
                    {
                        pm_list.AndWhere("", $@"b.BusinessMan like '%{BusinessMan}%'", Cp.SQL);
                        pm_count.AndWhere("", $@"b.BusinessMan like '%{BusinessMan}%'", Cp.SQL);
                        pm_count2.AndWhere("", $@"b.BusinessMan like '%{BusinessMan}%'", Cp.SQL);
                        pm_count3.AndWhere("", $@"b.BusinessMan like '%{BusinessMan}%'", Cp.SQL);
                    }
                    else
                    {

                        // For "all", the string from GetXiaJiSaler is placed verbatim inside in
                        // (...), so it has to be a ready SQL value list.
                        string BusinessManCodeAll = new sys_userService().GetXiaJiSaler(model1.UserCode);
                        pm_list.AndWhere("", $@"b.BusinessMan in ({BusinessManCodeAll})", Cp.SQL);

                        pm_count.AndWhere("", $@"b.BusinessMan in ({BusinessManCodeAll})", Cp.SQL);

                        pm_count2.AndWhere("", $@"b.BusinessMan in ({BusinessManCodeAll})", Cp.SQL);
                        pm_count3.AndWhere("", $@"b.BusinessMan in ({BusinessManCodeAll})", Cp.SQL);
                    }
                }
                // TaskInfo selects addresses that have a gc_InterestedFollow row with
                // NextFollowDate in a window; it affects the list only. The DateTime values are
                // embedded in their default string form, which depends on the current culture.
                if (!string.IsNullOrEmpty(TaskInfo))
                {
                    DateTime dt1 = DateTime.Now;

                    if (TaskInfo == "0")///今天
                    {

                        // b1 and b3 are both today's midnight. The window is strictly after it and
                        // before the next midnight, so a follow date of exactly midnight is left
                        // out.
                        DateTime b1 = dt1.Date;

                        DateTime b3 = dt1.Date;

                        DateTime e3 = b3.AddDays(1);

                        pm_list.AndWhere("", $@"b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate > '{b1}' and NextFollowDate < '{e3}')", Cp.SQL);

                    }

                    if (TaskInfo == "1")///本周
                    {

                        #region 本周
                        ///获取这周的周一和周天
                        ///今天是星期几
                        int thisDayWeek = Convert.ToInt32(dt1.DayOfWeek);
                        // DayOfWeek counts Sunday as 0; this turns it into days since Monday. For
                        // example Wednesday 3 becomes 2 and Sunday 0 becomes 6.
                        thisDayWeek = thisDayWeek == 0 ? 6 : thisDayWeek - 1;//今天周日及星期减1

                        ///获取本周一
                        //周一加负数  周天加整数
                        int add_day = -1 * thisDayWeek;
                        // Going back that many days lands on Monday of the current week, still
                        // with the current time of day.
                        DateTime b1 = dt1.AddDays(add_day);

                        // Formatting to yyyy-MM-dd and parsing again drops the time, giving Monday
                        // at midnight.
                        string new_time_str2 = b1.ToString("yyyy-MM-dd");
                        DateTime thisMonday = Convert.ToDateTime(new_time_str2);

                        ///本周天

                        int thatWeek = Convert.ToInt32(dt1.DayOfWeek);
                        // Sunday is treated as day 7, so 7 - thatWeek is the number of days left
                        // to Sunday. For example Wednesday 3 adds 4 and Sunday adds 0.
                        thatWeek = thatWeek == 0 ? 7 : thatWeek;
                        //周一加负数  周天加整数
                        int add_day2 = 7 - thatWeek;
                        DateTime e1 = dt1.AddDays(add_day2);

                        string new_time_str3 = e1.ToString("yyyy-MM-dd");
                        DateTime thisSunday = Convert.ToDateTime(new_time_str3);

                        #endregion

                        // Adding a day to Sunday's midnight makes the upper bound exclusive
                        // next-Monday midnight, so all of Sunday is included.
                        pm_list.AndWhere("", $@"b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate >= '{thisMonday}' and NextFollowDate < '{thisSunday.AddDays(1)}')", Cp.SQL);
                    }
                    if (TaskInfo == "2")///本月
                    {

                        // Subtracting Day - 1 days gives the first of the month. For example the
                        // 15th minus 14 days gives the 1st.
                        var firstDay = dt1.Date.AddDays(1 - dt1.Day);

                        // 获取本月的最后一天
                        DateTime thisMonth = dt1.Date.AddDays(1 - dt1.Day);
                        // The first of next month minus one day is the last day. The query adds
                        // that day back, so its bound is exclusive next-month midnight.
                        thisMonth = thisMonth.AddMonths(1);

                        DateTime lastDay2 = thisMonth.AddDays(-1);

                        pm_list.AndWhere("", $@"b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate >= '{firstDay}' and NextFollowDate < '{lastDay2.AddDays(1)}')", Cp.SQL);

                    }
                    // "99" takes raw StartTime and EndTime text with both bounds inclusive. An
                    // empty parameter is still inserted as ''.
                    if (TaskInfo == "99")
                    {
                        var startTime = string.IsNullOrEmpty(context.Request["StartTime"]) ? "" : context.Request["StartTime"].Replace("'", "''");
                        var endTime = string.IsNullOrEmpty(context.Request["EndTime"]) ? "" : context.Request["EndTime"].Replace("'", "''");

                        pm_list.AndWhere("", $@"b.[ID] in (SELECT [ConsumerAddressID] FROM [gc_InterestedFollow] where NextFollowDate >= '{startTime}' and NextFollowDate <= '{endTime}')", Cp.SQL);

                    }

                }
                // The three counts run before paging and use only the scope, organization and
                // follower conditions.
                var Consumertotal = new sms_ConsumerService().GetField<int>(pm_count);
                var newConsumertotal = new sms_ConsumerService().GetField<int>(pm_count2);
                var OrderNew = new sms_ConsumerService().GetField<int>(pm_count3);

                decimal cglv = 0;
                if (Consumertotal != 0)
                {
                    // Each rate is rounded to two decimals before "p" formatting, so it shows
                    // whole percents. For example 7 of 30 gives 0.2333, then 0.23, shown as 23.00
                    // % in the current culture's pattern. A zero total gives 0 and avoids division
                    // by zero.
                    cglv = Math.Round(newConsumertotal / (decimal)Consumertotal, 2);
                }
                else
                {
                    cglv = 0;
                }
                decimal cjlv = 0;
                if (Consumertotal != 0)
                {
                    cjlv = Math.Round(OrderNew / (decimal)Consumertotal, 2);
                }
                else
                {
                    cjlv = 0;
                }


                // An organization selection without a follower filter sorts by follower first. The
                // other two branches use the same order: IsTransfer ascending, then newest
                // created.
                if (!string.IsNullOrEmpty(SelectOrganizeCode) && string.IsNullOrEmpty(BusinessMan))
                {
                    pm_list = pm_list.OrderBy(" b.BusinessMan desc, a.CreateDate desc ").Paging(pageNum, pageSize);
                }
                else if (!string.IsNullOrEmpty(BusinessMan))
                {
                    pm_list = pm_list.OrderBy(" b.IsTransfer asc, a.CreateDate desc ").Paging(pageNum, pageSize);
                }
                else
                {
                    pm_list = pm_list.OrderBy(" b.IsTransfer asc,a.CreateDate desc  ").Paging(pageNum, pageSize);

                }
                // The paged result carries a total and the rows of the requested page. The page
                // loop runs only when that total is above zero.
                var data = new sms_ConsumerService().GetDynamicListWithPaging(pm_list);
                if (data.total > 0)
                {
                    foreach (var item in data.rows)
                    {
                        // Device records are read per address; a null address ID is replaced by
                        // "0". ProductPic starts empty and is filled from the material lookup
                        // below.
                        var pm_list_materialo = new sms_DeviceRecordService().GetDynamicList(ParamQuery.Instance().Select(" ProductCode,Brand,Model,'' as ProductPic,Category ")
                            .From(" sms_DeviceRecord ").AndWhere("ConsumerAddressId", item.ID == null ? "0" : item.ID)
                            );///查询产品型号
                        foreach (var item2 in pm_list_materialo)
                        {
                            // One material lookup per device row, joining sys_code twice to turn
                            // the UsedType and UsedBrand codes into names.
                            var pm_list_material = new sms_materialService().GetDynamic(ParamQuery.Instance().

                                Select(@"pic,b.text as UsedTypeName,c.text as UsedBrandName")

                                .From(@"[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code")
                                .AndWhere("MaterialCode", item2.ProductCode));

                            // When no material matches the product code, the device row keeps its
                            // own Brand and Category and an empty ProductPic.
                            if (pm_list_material != null)
                            {
                                if (!string.IsNullOrEmpty(pm_list_material.pic))
                                {
                                    // The picture URL is the "ProductImg" config value followed by
                                    // the stored path, with every "Upload" substring removed.
                                    item2.ProductPic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + pm_list_material.pic.Replace("Upload", "");
                                }
                                item2.Brand = pm_list_material.UsedBrandName;
                                item2.Category = pm_list_material.UsedTypeName;
                            }
                        }

                        // The Name value is converted to a string for GetStringFirstSpell, and the
                        // result is added to the row as NameFirstSpell.
                        var vb = Convert.ToString(item.Name);

                        string ChineseShengmu = this.GetStringFirstSpell(vb);
                        item.NameFirstSpell = ChineseShengmu;

                        string Consumercode = Convert.ToString(item.ConsumerID);

                        // Every gc_InterestedFollow row for the consumer is attached, with no
                        // limit or order, and matched by ConsumerID rather than by address.
                        var pm_list_records = new Bralera.Models.gc_InterestedFollowService().GetDynamicList(ParamQuery.Instance().Select("*").From(" gc_InterestedFollow ")
                            .AndWhere("ConsumerID", Consumercode));///查询客户最近的拜访记忆

                        // IsCorpData is true when the user's OrganizeCode starts with "0402".
                        // canSee is the inverse of IsSelfView, with a null IsSelfView treated as
                        // false.
                        list.Add(new
                        {
                            IsCorpData = model1.OrganizeCode.ToString().StartsWith("0402"), canSee = !model1.IsSelfView.GetValueOrDefault(false),
                            KHItem = item,
                            ModelOrder = pm_list_materialo,
                            Records = pm_list_records

                        });

                    }
                }

                // The total field is the count-query result, not data.total, so it does not
                // reflect the keyword, type, source, tag, degree or follow-date filters that
                // narrowed the rows.
                Utils.APIUtility.AjaxSuccess(Utils.JsonAllStringConvert.SerializeObject(new { rows = list, total = Consumertotal, newtotal = newConsumertotal, cglvstr = cglv.ToString("p"), cjtotal = OrderNew, cjlv = cjlv.ToString("p") }), "操作成功", context);

            }
        }

        #endregion
    }
}
