/*
 * Builds a paged list of consumer maintenance records that are under review status 621 and due for
 * a follow-up, and returns them as a JSON success response. The current worker's enabled user
 * record supplies the organization code, the self-view flag and the user code, and these decide
 * which organization or salesman the rows are limited to. Optional request filters then narrow the
 * query further. Each returned row is enriched with up to two device records, their material
 * pictures and display names, a name spelling and the consumer's review log. All of this happens
 * only when the user record and its organization code are found.
 */
using System;
using System.Collections.Generic;
using System.Web;

using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using Bralera.Web.WebAPI.API;
using Bralera.Web.Areas.Sms.Models;

namespace Bralera.Web.WebAPI.MallApi
{
    public partial class AgentHandler : BaseHandler
    {
        /// <summary>
        /// Handles the maintenance-list request for the signed-in worker, reading paging and filter
        /// values from the request and writing the response to the same context.
        /// </summary>
        protected void GetConsumerMaintain(SecureWorker user, HttpContext context)
        {
            var list = new List<dynamic>();

            // Only an enabled user whose UserCode equals the worker code is loaded; if none is
            // found, the method writes no response at all.
            var userinfo = new sys_userService().GetModel(ParamQuery.Instance().Select("OrganizeCode,IsSelfView,UserCode").AndWhere("UserCode", user.WorkerCode).AndWhere("IsEnable", 1));
            if (userinfo != null && !string.IsNullOrEmpty(userinfo.OrganizeCode))
            {
                var pagesize = 10;
                var pageNum = 1;
                // A CheckNum result of 0 keeps the default, so the page size stays 10 and the page
                // number stays 1 unless a non-zero value comes back; for example, pageSize=25
                // gives 25.
                pagesize = base.CheckNum(context.Request["pageSize"]) == 0 ? pagesize : base.CheckNum(context.Request["pageSize"]);
                pageNum = base.CheckNum(context.Request["pageNum"]) == 0 ? pageNum : base.CheckNum(context.Request["pageNum"]);

                // Single quotes are doubled because sortWord, UserCode and source are later placed
                // inside quoted SQL text; for example, O'Neil becomes O''Neil.
                var sortWord = string.IsNullOrEmpty(context.Request["sortWord"]) ? "" : context.Request["sortWord"].Replace("'", "''");
                var UserCode = string.IsNullOrEmpty(context.Request["UserCode"]) ? "" : context.Request["UserCode"].Replace("'", "''");
                // ConsumerType, IndustryType, WarrantyTelResult and SelectOrganizeCode are not
                // quote-doubled; they are passed to AndWhere as values, not written into raw SQL
                // text.
                var ConsumerType = string.IsNullOrEmpty(context.Request["ConsumerType"]) ? "" : context.Request["ConsumerType"];
                var industryType = string.IsNullOrEmpty(context.Request["IndustryType"]) ? "" : context.Request["IndustryType"];
                var qwType = string.IsNullOrEmpty(context.Request["WarrantyTelResult"]) ? "" : context.Request["WarrantyTelResult"];
                var source = string.IsNullOrEmpty(context.Request["UserSource"]) ? "" : context.Request["UserSource"].Replace("'", "''");
                var queryOrganizeCode = string.IsNullOrEmpty(context.Request["SelectOrganizeCode"]) ? "" : context.Request["SelectOrganizeCode"];

                // Selects the distinct list columns, including RemainDay, which is the number of
                // days from today to NextMaintainTime. It keeps only review status 621 rows whose
                // UserAttribute is mapped to this user as a CustomerAttribute in
                // sys_userUniversalMap.
                var listQuery = ParamQuery.Instance().Select(
                    $" distinct  a.BusinessMan,a.BusinessManName, a.ConsumerAddressID, code.text as UserAttributeName, ConsumerAddress.DetailAddress,  a.IndustryType, b.MaterialTypeName IndustryTypeName," +
                    $"a.MaintainCaller,a.PreparationTime,a.RefuseCount,a.RecoveryTime," +
                    $"a.ConsumerID,a.MaintainRemark,a.PlanID,a.Mobile,a.Tel,a.Tags,cast(nullif(reviewdate,'') as datetime) as  reviewdate ,a.reviewperson,a.ReviewResultName,a.content,WorkerName,a.ID,a.ReviewStatus,a.OperateDate,a.OperateOrgnaize,a.NextMaintainTime,DeviceNo,a.Name,DATEDIFF(DAY,GETDATE(),NextMaintainTime) as RemainDay,cast(nullif(PushTime,'') as datetime) as  PushTime ,PushNumber,cast(nullif(NextPushTime,'') as datetime) as  NextPushTime,SmsSendDate,SmsSendNumber,a.Type,FixReturnDate,a.UserAttribute ")
                    .From(
                       "View_MaintainLog_Consumer  a left join sms_materialType b on a.IndustryType=b.MaterialType " +
                       "left join  sms_ConsumerAddress ConsumerAddress on a.consumerid=ConsumerAddress.consumerid " +
                       "left join sys_code code on code.code=a.UserAttribute ")
                    .AndWhere("a.ReviewStatus", "621")
                    .AndWhere("a.UserAttribute", string.Format("a.UserAttribute in(select [Code] from[sys_userUniversalMap]  where usercode='{0}' and type='CustomerAttribute')", userinfo.UserCode), Cp.SQL)
                    ;
                // The count query receives the same filters in parallel, except the due-date
                // condition. It joins no sys_code table.
                var listCountQuery = ParamQuery.Instance().Select(
                    $" count(*) ")
                    .From(
                       "View_MaintainLog_Consumer  a left join sms_materialType b on a.IndustryType=b.MaterialType " +
                       "left join  sms_ConsumerAddress ConsumerAddress on a.consumerid=ConsumerAddress.consumerid  " )
                    .AndWhere("a.ReviewStatus", "621")
                    .AndWhere("a.UserAttribute", string.Format("a.UserAttribute in(select [Code] from[sys_userUniversalMap]  where usercode='{0}' and type='CustomerAttribute')", userinfo.UserCode), Cp.SQL)
                    ;
                //根据公司的不同类型获取不同的经销商客服录入人员
                var NetPointType = new sys_organizeService().GetDynamic(ParamQuery.Instance().Select("NetPointType").AndWhere("", "OrganizeCode='" + userinfo.OrganizeCode + "'", Cp.SQL));
                // When the organization record is missing, the same self-view or
                // organization-prefix rule used for other network point types applies.
                if (NetPointType != null)
                {
                    var _NetPointType = Convert.ToString(NetPointType.NetPointType);
                    // For network point types 02 and 03, rows must belong to exactly the user's
                    // organization, whatever the self-view flag says.
                    if (_NetPointType == "02" || _NetPointType == "03")
                    {
                        listQuery.AndWhere("a.Organize", userinfo.OrganizeCode);
                        listCountQuery.AndWhere("a.Organize", userinfo.OrganizeCode);
                    }
                    else
                    {
                        // A self-view user sees only consumers whose address BusinessMan is that
                        // user. Otherwise the organization is compared with Cp.StartWith against
                        // the user's organization code.
                        if (userinfo.IsSelfView.GetValueOrDefault(false))
                        {
                            listQuery.AndWhere("ConsumerAddress.BusinessMan", userinfo.UserCode);
                            listCountQuery.AndWhere("ConsumerAddress.BusinessMan", userinfo.UserCode);
                        }
                        else
                        {
                            listQuery.AndWhere("a.Organize", userinfo.OrganizeCode, Cp.StartWith);
                            listCountQuery.AndWhere("a.Organize", userinfo.OrganizeCode, Cp.StartWith);
                        }
                    }
                }
                else
                {
                    if (userinfo.IsSelfView.GetValueOrDefault(false))
                    {
                        listQuery.AndWhere("ConsumerAddress.BusinessMan", userinfo.UserCode);
                        listCountQuery.AndWhere("ConsumerAddress.BusinessMan", userinfo.UserCode);
                    }
                    else
                    {
                        listQuery.AndWhere("a.Organize", userinfo.OrganizeCode, Cp.StartWith);
                        listCountQuery.AndWhere("a.Organize", userinfo.OrganizeCode, Cp.StartWith);
                    }
                }

                // Only the list query gets this due condition: NextMaintainTime or WakeUpDate must
                // be on or before now. DateTime.Now is formatted by the current culture straight
                // into the SQL text, and Cp.SQL makes the field name unused.
                listQuery.AndWhere("a.Organize", string.Format("(a.NextMaintainTime<='{0}' or a.WakeUpDate<='{0}')", DateTime.Now), Cp.SQL);

                // A chosen organization code adds a second organization condition on top of the
                // one from the user's own scope, so both must hold.
                if (!string.IsNullOrEmpty(queryOrganizeCode))
                {
                    listQuery.AndWhere("a.Organize", queryOrganizeCode, Cp.StartWith);
                    listCountQuery.AndWhere("a.Organize", queryOrganizeCode, Cp.StartWith);
                }
                // The keyword is matched as a substring against consumer ID, address, name, mobile
                // and phone, and any one of them is enough.
                if (!string.IsNullOrEmpty(sortWord))
                {
                    listQuery.AndWhere("", "(a.ConsumerID like '%" + sortWord + "%' or a.DetailAddress like '%" + sortWord + "%' or a.Name like '%" + sortWord + "%' or a.Mobile like '%" + sortWord + "%' or a.Tel like '%" + sortWord + "%' )", Cp.SQL);
                    listCountQuery.AndWhere("", "(a.ConsumerID like '%" + sortWord + "%' or a.DetailAddress like '%" + sortWord + "%' or a.Name like '%" + sortWord + "%' or a.Mobile like '%" + sortWord + "%' or a.Tel like '%" + sortWord + "%'  )", Cp.SQL);
                }
                if (!string.IsNullOrEmpty(source))
                {
                    listQuery.AndWhere("", string.Format("a.[Source]  like '%{0}%'", source), Cp.SQL);
                    listCountQuery.AndWhere("", string.Format("a.[Source]  like '%{0}%'", source), Cp.SQL);
                }
                if (!string.IsNullOrEmpty(industryType))
                {
                    listQuery.AndWhere("a.IndustryType", industryType);
                    listCountQuery.AndWhere("a.IndustryType", industryType);
                }

                if (!string.IsNullOrEmpty(qwType))
                {
                    listQuery.AndWhere("a.ReviewResult", qwType);
                    listCountQuery.AndWhere("a.ReviewResult", qwType);
                }

                if (!string.IsNullOrEmpty(ConsumerType))
                {
                    listQuery.AndWhere("a.UserAttribute", ConsumerType);
                    listCountQuery.AndWhere("a.UserAttribute", ConsumerType);
                }

                // A specific UserCode matches BusinessMan as a substring, so "12" also matches
                // "120" and "312".
                if (!string.IsNullOrEmpty(UserCode))
                {
                    if (UserCode != "all")
                    {
                        listQuery.AndWhere("", $"ConsumerAddress.BusinessMan like '%{UserCode}%'", Cp.SQL);
                        listCountQuery.AndWhere("", $"ConsumerAddress.BusinessMan like '%{UserCode}%'", Cp.SQL);
                    }
                    else
                    {
                        // With "all", the string returned by GetXiaJiSaler is placed directly
                        // inside IN (...), so it must already be a valid SQL value list for the
                        // user's subordinate salesmen.
                        string BusinessManIds = new sys_userService().GetXiaJiSaler(userinfo.UserCode, false);
                        listQuery.AndWhere("", $"ConsumerAddress.BusinessMan in ({BusinessManIds})", Cp.SQL);
                        listCountQuery.AndWhere("", $"ConsumerAddress.BusinessMan in ({BusinessManIds})", Cp.SQL);
                    }
                }
                // Every branch orders by RemainDay ascending and applies the same page, so overdue
                // records come first. For example, a record due 3 days ago (RemainDay -3) comes
                // before one due today (0).
                if (!string.IsNullOrEmpty(queryOrganizeCode) && string.IsNullOrEmpty(UserCode))
                {
                    listQuery = listQuery.OrderBy("  RemainDay asc ").Paging(pageNum, pagesize);
                    listQuery = listQuery.OrderBy("  RemainDay asc ").Paging(pageNum, pagesize);
                }
                else if (!string.IsNullOrEmpty(UserCode))
                {
                    listQuery = listQuery.OrderBy(" RemainDay asc ").Paging(pageNum, pagesize);
                }
                else
                {
                    listQuery = listQuery.OrderBy(" RemainDay asc  ").Paging(pageNum, pagesize);
                }

                // One call returns both the current page's rows and the total; total is taken from
                // this result, not from the count query.
                var listex = new View_MaintainLog_ConsumerService().GetDynamicListWithPaging(listQuery);
                var total = listex.total;
                // When total is 0, no enrichment runs and the response still carries an empty rows
                // list with total 0.
                if (listex.total > 0)
                {
                    foreach (var row in listex.rows)
                    {
                        string _ConsumerID = Convert.ToString(row.ConsumerID);
                        string _IndustryType = Convert.ToString(row.IndustryType);
                        // Loads at most two device records for this consumer whose material type
                        // equals the row's IndustryType; ProductPic starts as an empty string.
                        var listEquipment = new sms_DeviceRecordService().GetDynamicList(ParamQuery.Instance().Select(" top 2  a.ProductCode,a.Brand,a.Model,'' as ProductPic,a.Category ").From(" sms_DeviceRecord a left join sms_material b on a.ProductCode=b.MaterialCode  ").AndWhere("a.ConsumerID", _ConsumerID).AndWhere("b.MaterialType", _IndustryType));
                        foreach (var row2 in listEquipment)
                        {
                            // Each device is looked up by ProductCode. When the material exists,
                            // Brand and Category are replaced by the sys_code display texts;
                            // otherwise the device keeps its raw values.
                            var listMaterial = new sms_materialService().GetDynamic(ParamQuery.Instance().Select("pic,b.text as UsedTypeName,c.text as UsedBrandName").From("[dbo].[sms_material] a left join sys_code b on a.UsedType=b.code left join sys_code c on a.UsedBrand=c.code").AndWhere("MaterialCode", row2.ProductCode));
                            if (listMaterial != null)
                            {
                                if (!string.IsNullOrEmpty(listMaterial.pic))
                                {
                                    // Every "Upload" in the stored path is removed and the
                                    // configured ProductImg prefix is added; for example, prefix P
                                    // and "/Upload/a.jpg" give "P/a.jpg".
                                    row2.ProductPic = Bralera.Utils.ZConfig.GetOtherConfigString("ProductImg") + listMaterial.pic.Replace("Upload", "");
                                }
                                row2.Brand = listMaterial.UsedBrandName;
                                row2.Category = listMaterial.UsedTypeName;
                            }
                        }
                        // Adds a NameFirstSpell field to the dynamic row, worked out by
                        // GetStringFirstSpell from the consumer's Name.
                        string NameFirstSpell = GetStringFirstSpell(Convert.ToString(row.Name));
                        row.NameFirstSpell = NameFirstSpell;
                        // The review history for the same consumer and industry type is ordered
                        // newest first by CreateDate.
                        var listReviewLog = new sms_ReviewLogService().GetDynamicList(ParamQuery.Instance().Select("a.ReviewData,a.Remark,a.ReviewData,a.WakeUpDate,b.Text as ReviewResultName ").From(" sms_ReviewLog a left join sys_code b on a.ReviewResult=b.code ").AndWhere("a.ConsumerID", _ConsumerID).AndWhere("a.IndustryType", _IndustryType).OrderBy(" a.CreateDate desc "));
                        // isAgentView is true when the user's organization code starts with
                        // "0402". isSelfView holds the opposite of the user's IsSelfView flag,
                        // with a missing flag treated as false and so giving true.
                        list.Add(new
                        {
                            isAgentView = userinfo.OrganizeCode.ToString().StartsWith("0402") ? true : false,
                            isSelfView = userinfo.IsSelfView.GetValueOrDefault(false) ? false : true,
                            row = row,
                            materials = listEquipment,
                            log = listReviewLog,
                        });
                    }
                }
                // Serializes the enriched rows and the total with JsonAllStringConvert and sends
                // them through AjaxSuccess together with the success message.
                APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(new
                {
                    rows = list,
                    total = total
                }), "操作成功", context);
            }
        }
     }
}
