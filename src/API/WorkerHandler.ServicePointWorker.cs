/*
 * Two HTTP handlers read request parameters and build a ParamQuery filter. They run the query
 * through a service and return the rows as a JSON string via APIUtility.AjaxSuccess.
 * GetServicePointWorker lists active, approved workers of one organization, each with an index
 * taken from their name. test returns pages of goods-serial rows joined to material data for a
 * fixed worker code, with optional brand, group and keyword filters.
 */
using Bralera.Core;
using Bralera.Models;
using Bralera.Utils;
using System.Collections.Generic;
using System.Web;

namespace Bralera.Web.WebAPI.API
{
    public partial class WorkerHandler : BaseHandler
    {
        protected void GetServicePointWorker(SecureWorker user, HttpContext context)
        {
            
            List<object> list = new List<object>();
            sms_workerService sms_workerService = new sms_workerService();
            string OrganizePoint = context.Request["OrganizePoint"];
            // Single quotes are doubled so the value stays inside the quoted literals of the raw
            // SQL condition below; a missing parameter becomes an empty string.
            string safePoint = (OrganizePoint ?? "").Replace("'", "''");
            // A worker matches when either organization column equals the point, JobStatus is "1"
            // and auditstate is "passed".
            var wlist = sms_workerService.GetDynamicList(ParamQuery.Instance()
    .Select(" WorkerName,WorkerCode,WorkerNo ")
    .AndWhere("OrganizeName", $"(OrganizeName='{safePoint}' or OrganizeNameTwo='{safePoint}')", Cp.SQL).AndWhere("JobStatus", "1").AndWhere("auditstate", "passed"));
            foreach (var item in wlist)
            {
                // Workers with a null or empty name are skipped and never reach the result list.
                if (!string.IsNullOrEmpty(item.WorkerName))
                {
                    string mz = item.WorkerName;
                    WorkerMan workerMan = new WorkerMan();
                    workerMan.name = item.WorkerName;
                    workerMan.id = item.WorkerCode;
                    workerMan.WorkerNo = item.WorkerNo;
                    // The index is the result of PY.ToChineseSpell on the first character of the
                    // trimmed name.
                    workerMan.index = PY.ToChineseSpell(mz.Trim().Substring(0, 1));
                    list.Add(workerMan);
                }
            }

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }

        public void test(HttpContext context)
        {
            var bll = new wsi_goodserialService();

            string _pageSize = context.Request["pageSize"];
            string _pageNum = context.Request["pageNum"];
            // A CheckNum result of 0 falls back to the default, giving 10 rows per page and page
            // 1.
            int pageSize = CheckNum(_pageSize) == 0 ? 10 : CheckNum(_pageSize);
            int pageNum = CheckNum(_pageNum) == 0 ? 1 : CheckNum(_pageNum);

            string key = context.Request["key"];//型号
            string usedBrand = context.Request["usedBrand"];//品牌
            string type = context.Request["type"];

            ParamQuery p = new ParamQuery();
           
            p.Select("A.WorkerCode,A.MaterialCode,A.Num,B.SalePrice as UnitPrice,B.MaterialName,A.MaterialGroup,A.SerialNum\r\n,B.FactoryCode,B.FactoryCode2 AS U8,B.CompanyCode,B.InternalCode")
                .From("wsi_goodserial A left join [dbo].[sms_material] B on A.MaterialCode=B.MaterialCode ")
                .AndWhere("WorkerCode", "13800000000");
            if (!string.IsNullOrEmpty(usedBrand))
            {
                p.AndWhere("B.UsedBrand", usedBrand);
            }
            if (!string.IsNullOrEmpty(type))
            {
                // Codes "1" and "2" become group values 577 and 578; any other value is used as
                // the group unchanged.
                if (type == "1") type = "577";
                if (type == "2") type = "578";
                p.AndWhere("A.MaterialGroup", type);
            }
            if (!string.IsNullOrEmpty(key))
            {
                string safeKey = key.Replace("'", "''");
                // The keyword matches as a substring of either the material name or the factory
                // code.
                string sql = $"(B.MaterialName like '%{safeKey}%' or B.FactoryCode like '%{safeKey}%')";
                p.AndWhere("SQL", sql, Cp.SQL);
            }
            // Rows are ordered by material code before the requested page is taken.
            object list = bll.GetDynamicListWithPaging(p.Paging(pageNum, pageSize).OrderBy("A.MaterialCode asc"));

            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(list), "操作成功", context);
        }
    }
}
