/*
 * Serves the service-manual API: each request is dispatched by its apiKey string to a method that
 * lists, reads, creates or updates, or deletes manual records. Request fields or a JSON body are
 * turned into ParamQuery, ParamInsert, ParamUpdate or ParamDelete builders, and those builders are
 * run by per-table service classes. Every outcome goes back to the client as JSON through
 * APIUtility.AjaxSuccess or AjaxFail. Writes are limited to the caller's OrganizeCode, and the
 * list is filtered by the organization names on the worker's record. Opening a manual's detail
 * also records, once per worker, that the worker has read it.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Web;
using Bralera.Utils;
using Bralera.Core;
using Bralera.Models;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>
    /// Overrides the four BaseHandler entry points. Unauthenticated GET is refused, unauthenticated
    /// POST is left to the base class, and the secure variants dispatch on apiKey.
    /// </summary>
    public class ServiceManualHandler : BaseHandler
    {
        protected override void HandleHttpGET(string apiKey, HttpContext context)
        {
            // Without a SecureWorker, no GET action is offered, so the answer is always
            // NotImplemented.
            APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
        }
        protected override void HandleHttpPOST(string apiKey, HttpContext context)
        {
            base.HandleHttpPOST(apiKey, context);
        }
        protected override void HandleSecureHttpGET(string apiKey, SecureWorker user, HttpContext context)
        {
            // Key matching is exact and case-sensitive, so any other key, including a different
            // casing, gets NotImplemented.
            switch (apiKey)
            {
                case "GetServiceManualList":
                    GetServiceManualList(user, context);
                    break;
                case "GetServiceManual":
                    GetServiceManual(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }
        protected override void HandleSecureHttpPOST(string apiKey, SecureWorker user, HttpContext context)
        {
            // Both write actions are reachable only through the secure POST path, so each has an
            // authenticated worker available.
            switch (apiKey)
            {
                case "AddServiceManual":
                    AddServiceManual(user, context);
                    break;
                case "DelServiceManual":
                    DelServiceManual(user, context);
                    break;
                default:
                    APIUtility.AjaxFail("0", "Not Implemented!", HttpStatusCode.NotImplemented, context);
                    break;
            }
        }

        /// <summary>
        /// 添加维修指导
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void AddServiceManual(SecureWorker user, HttpContext context)
        {
            Stream postStream = context.Request.InputStream;
            StreamReader streamReader = new StreamReader(postStream);
            string strPostData = streamReader.ReadToEnd();
            // The whole request body is read as one JSON ServiceManual object, so the Manualcode
            // field in that body decides between insert and update.
            ServiceManual model = JsonConvert.DeserializeObject<ServiceManual>(strPostData);
            string Title = model.Title;
            // The title is checked before the content; the first empty field ends the request with
            // a failure, and nothing is written.
            if (string.IsNullOrEmpty(Title))
            {
                APIUtility.AjaxFail("0", "标题不能为空", HttpStatusCode.NotImplemented, context);
            }
            else
            {
                string Content = model.Content;
                if (string.IsNullOrEmpty(Content))
                {
                    APIUtility.AjaxFail("0", "内容不能为空", HttpStatusCode.NotImplemented, context);
                }
                else
                {
                    string ManualCode = model.Manualcode;
                    bool IsNew = false;
                    // An empty Manualcode means a new record. Its key comes from StoreKeyWithType,
                    // called with the "SM" prefix, the "yymmdd" pattern, the width 5, and the
                    // target table and column.
                    if (string.IsNullOrEmpty(ManualCode))
                    {
                        IsNew = true;
                        ManualCode = new sms_ServiceManualService().StoreKeyWithType("SM", "yymmdd", 5, "sms_ServiceManual", "ManualCode");
                    }

                    int rows = 0;
                    if (IsNew)
                    {
                        // A new row is stamped with the caller's organization and worker code as
                        // creator and with the server's current time.
                        rows = new sms_ServiceManualService().Insert(ParamInsert.Instance().Column("Organize", user.OrganizeCode).Column("ManualCode", ManualCode).Column("title", Title).Column("content", Content).Column("CreateDate", DateTime.Now).Column("CreatePerson", user.WorkerCode));
                    }
                    else
                    {
                        // An update changes only the title and content, and it matches on both
                        // ManualCode and the caller's Organize. A code belonging to another
                        // organization therefore updates 0 rows.
                        rows = new sms_ServiceManualService().Update(ParamUpdate.Instance().Column("title", Title).Column("content", Content).AndWhere("ManualCode", ManualCode).AndWhere("Organize", user.OrganizeCode));
                    }
                    // The affected-row count is sent back as the data, so a client can tell a
                    // match (1) from an update that hit nothing (0).
                    APIUtility.AjaxSuccess(JsonConvert.SerializeObject(rows), "操作成功！", context);
                }
            }
        }
        /// <summary>
        /// 删除维修指导
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void DelServiceManual(SecureWorker user, HttpContext context)
        {
            // The HttpRequest indexer looks in the query string, the form, cookies and server
            // variables, so ManualCode may arrive by any of these.
            string ManualCode = context.Request["ManualCode"] ?? "";
            if (string.IsNullOrEmpty(ManualCode))
            {
                APIUtility.AjaxFail("0", "编号不能为空", HttpStatusCode.NotImplemented, context);
            }
            else
            {
                // Like the update, the delete is limited to the caller's organization, and rows is
                // 0 when no matching record exists there.
                int rows = 0;
                //清空维修指导记录
                rows = new sms_ServiceManualService().Delete(ParamDelete.Instance().AndWhere("ManualCode", ManualCode).AndWhere("Organize", user.OrganizeCode));
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(rows), "操作成功！", context);
            }
        }
        /// <summary>
        /// 获取维修指导列表
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        public void GetServiceManualList(SecureWorker user, HttpContext context)
        {
            string pageSize = context.Request["pageSize"];
            string pageNum = context.Request["pageNum"];
            string CustomClass = context.Request["CustomClass"] ?? "";
            string Title = context.Request["Title"] ?? "";
            // A CheckNum result of 0 falls back to 10 rows per page and page 1. When the result is
            // non-zero, CheckNum is called a second time to get the value.
            int intPageSize = CheckNum(pageSize) == 0 ? 10 : CheckNum(pageSize);
            int intPageNum = CheckNum(pageNum) == 0 ? 1 : CheckNum(pageNum);
            // The worker's record supplies OrganizeName and OrganizeNameTwo, which are used below
            // as the organization patterns for filtering.
            var model = new sms_workerService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode), true);
            string OrgCode = model.OrganizeName ?? "";
            string OrgCodeTwo = model.OrganizeNameTwo ?? "";

            var sm = new sms_ServiceManualService();
            string where3 = String.Empty;

            SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
            // When the HunHeBuShu setting is "true", only Organize values that start with the
            // worker's names are shown. Otherwise, records with a null or empty Organize are also
            // shown, along with any Organize that contains the first name. For example, with
            // OrgCode "A01" and no second name, the non-"true" filter keeps A01-prefixed,
            // A01-containing and unassigned records.
            if (!string.IsNullOrEmpty(OrgCodeTwo))
            {
                if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu == "true")
                {
                    where3 = string.Format(@"(Organize like '{0}%' or Organize like '{1}%')", OrgCode, OrgCodeTwo);
                }
                else
                {
                    where3 = string.Format(@"(Organize is null or Organize='' or Organize like '%{0}%' or Organize like '{1}%')", OrgCode, OrgCodeTwo);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(siteSettings.HunHeBuShu) && siteSettings.HunHeBuShu == "true")
                {
                    where3 = string.Format(@"(Organize like '{0}%')", OrgCode);
                }
                else
                {
                    where3 = string.Format(@"(Organize is null or Organize='' or Organize like '%{0}%')", OrgCode);
                }
            }

            // Style 112 renders dates as yyyymmdd, so IsNew is 1 only for records created on the
            // server's current day. Style 120 gives the display CreateDate. Three joins to
            // sys_code swap the category, brand and model codes for their text, and results come
            // newest first.
            var query = ParamQuery.Instance()
                .Select(@"case Convert(varchar,A.CreateDate,112) when Convert(varchar,getdate(),112) then 1 else 0 end IsNew ,Convert(varchar,A.CreateDate,120) CreateDate, A.ManualCode, A.Title, A.Content, A.CreatePerson, B.Text as Category, C.Text as Brand, D.Text as Model ")
                .From(@"[dbo].[sms_ServiceManual] A left join [dbo].sys_code B on A.Category=B.Code left join [dbo].sys_code C on A.Brand=C.Code left join [dbo].sys_code D on A.Model=D.Code")
                .AndWhere("", where3, Cp.SQL)
                .OrderBy("CreateDate desc")
                .Paging(intPageNum, intPageSize);
            // The optional filters are added to the same builder after Paging is set, so they
            // still narrow the paged result.
            if (!string.IsNullOrEmpty(CustomClass))
            {
                query.AndWhere("A.CustomClass", CustomClass);
            }
            if (!string.IsNullOrEmpty(Title))
            {
                // Single quotes in the title are doubled before the title goes into the LIKE text.
                query.AndWhere("", "A.Title like '%" + Title.Replace("'", "''") + "%'", Cp.SQL);
            }
            var result = sm.GetDynamicListWithPaging(query);
            // The count query repeats the organization and title filters and keeps only rows
            // created today (a DateDiff in days of 0). Here CustomClass is passed with Cp.Like,
            // while the list query uses a plain match.
            var query2 = ParamQuery.Instance()
                .Select("count(*)")
                .From(@"[dbo].[sms_ServiceManual] A left join [dbo].sys_code B on A.Category=B.Code left join [dbo].sys_code C on A.Brand=C.Code left join [dbo].sys_code D on A.Model=D.Code")
                .AndWhere("", where3, Cp.SQL)
                .AndWhere("", "(DateDiff(dd,A.CreateDate,getdate())=0)", Cp.SQL);
            if (!string.IsNullOrEmpty(CustomClass))
            {
                query2.AndWhere("A.CustomClass", CustomClass, Cp.Like);
            }
            if (!string.IsNullOrEmpty(Title))
            {
                query2.AndWhere("", "A.Title like '%" + Title.Replace("'", "''") + "%'", Cp.SQL);
            }
            int isNewCount = sm.GetField<int>(query2);

            // Only the paged list is serialized into the response.
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(result), "操作成功！", context);
        }

        /// <summary>
        /// 获取维修指导详情
        /// </summary>
        /// <param name="user"></param>
        /// <param name="context"></param>
        protected void GetServiceManual(SecureWorker user, HttpContext context)
        {
            string ManualCode = context.Request["ManualCode"];
            string ConsumerBrand = context.Request["ConsumerBrand"];
            string WorkOrderID = context.Request["WorkOrderID"];
            // Starting from an empty instance means that a request with neither ManualCode nor
            // ConsumerBrand falls into the not-found branch below.
            sms_ServiceManual model = new sms_ServiceManual();

            if (!string.IsNullOrEmpty(ManualCode))
            {
                model = new sms_ServiceManualService().GetModel(ParamQuery.Instance().AndWhere("ManualCode", ManualCode), true);
            }
            // A brand lookup replaces any result found by ManualCode, and the literal "undefined"
            // counts as no brand. It first tries the brand together with the model name of the
            // work order's product, found by BillNo, and if that fails it falls back to the brand
            // alone.
            if (!string.IsNullOrEmpty(ConsumerBrand) && ConsumerBrand != "undefined")
            {
                var woPModel = new sms_WorkOrderProductsService().GetModel(ParamQuery.Instance().AndWhere("BillNo", WorkOrderID), true);
                string modelName = woPModel == null ? "" : woPModel.Model;
                model = new sms_ServiceManualService().GetModel(ParamQuery.Instance().AndWhere("ConsumerBrand", ConsumerBrand).AndWhere("ModelName", "(ModelName like '%" + modelName + "%')", Cp.SQL), true);
                if (model == null || string.IsNullOrEmpty(model.ManualCode))
                {
                    model = new sms_ServiceManualService().GetModel(ParamQuery.Instance().AndWhere("ConsumerBrand", ConsumerBrand), true);
                }
            }
            // When nothing is found, the response is still a success, and its data is the null or
            // empty model.
            if (model == null || string.IsNullOrEmpty(model.ManualCode))
            {
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(model), "操作成功！", context);
            }
            else
            {
                // The brand, category and model values pass through CodeString before they are
                // returned.
                model.Brand = CodeString(model.Brand);
                model.Category = CodeString(model.Category);
                model.Model = CodeString(model.Model);

                SiteSettings siteSettings = SettingsManager.GetMasterSettings(false);
                // "/upload" paths in the content are rewritten to an absolute image base: a fixed
                // address for one particular CurrentSite value, and otherwise the "ProductImg"
                // config string.
                if (siteSettings != null && siteSettings.CurrentSite == "ZALVOTO")
                {
                    model.Content = model.Content.Replace("/upload", "https://service.customer.example/PassageImg/");
                }
                else
                {
                    model.Content = model.Content.Replace("/upload", ZConfig.GetOtherConfigString("ProductImg"));
                }
                // The read check matches the worker together with any one of brand, work order or
                // passage id. An empty brand or work order becomes "#" so that it cannot match
                // empty columns, and quotes are doubled.
                var readModel = new sms_WorkerReadServiceManualService().GetModel(ParamQuery.Instance().AndWhere("WorkerCode", user.WorkerCode).AndWhere("WorkerCode", string.Format("(ConsumerBrand='{0}' or WorkOrderID='{1}' or PassageID='{2}')", string.IsNullOrEmpty(ConsumerBrand) ? "#" : ConsumerBrand.Replace("'", "''"), string.IsNullOrEmpty(WorkOrderID) ? "#" : WorkOrderID.Replace("'", "''"), (ManualCode ?? "").Replace("'", "''")), Cp.SQL), true);
                if (readModel == null || string.IsNullOrEmpty(readModel.ReadGuid))
                {
                    // The read is logged only when no earlier record exists. PassageID takes the
                    // id of the manual actually found, which may differ from the ManualCode
                    // requested when the brand lookup won.
                    new sms_WorkerReadServiceManualService().Insert(
                        ParamInsert.Instance().Column("ReadGuid", ApiUtils.GetGUID()).Column("WorkOrderID", WorkOrderID).Column("WorkerCode", user.WorkerCode)
                            .Column("ConsumerBrand", ConsumerBrand).Column("PassageID", model.ManualCode).Column("CreatePerson", user.WorkerCode)
                            .Column("CreateDate", DateTime.Now));

                }
                APIUtility.AjaxSuccess(JsonConvert.SerializeObject(model), "操作成功！", context);
            }
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this handler instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
