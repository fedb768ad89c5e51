/*
 * Serves three request handlers that answer with JSON through APIUtility. GetWorkerList looks up
 * the calling worker's organization and lists active, approved workers from that organization's
 * sibling organizations. SysCode returns the enabled top-level entries of a code type named by the
 * "servicecode" request field. SysCodeCount returns the same entries, each with a count of the
 * caller's unassigned work orders for that service type.
 */
using System.Collections.Generic;
using System.Web;
using Bralera.Utils;
using Bralera.Models;
using Bralera.Core;
using Newtonsoft.Json;

namespace Bralera.Web.WebAPI.API
{
    public partial class GCWorkOrderHandler : BaseHandler
    {


        /// <summary>
        /// 获取已存在的站长列表
        /// </summary>
        protected void GetWorkerList(SecureWorker user, HttpContext context)
        {
            sms_workerService workerService = new sms_workerService();
            // The caller's organization is read from their worker record. An empty value ends the
            // request with a failure response before any other query runs.
            var OrganizeName = workerService.GetModel(ParamQuery.Instance().Select("OrganizeName").AndWhere("WorkerCode", user.WorkerCode)).OrganizeName;
            if (string.IsNullOrEmpty(OrganizeName))
            {
                APIUtility.AjaxFail("0", "站长所组织不能为空！", System.Net.HttpStatusCode.NotImplemented, context);
                return;
            }

            sys_organizeService organizeService = new sys_organizeService();
            // Sibling organizations are those that share the caller's organization's ParentCode.
            // The caller's own organization has that ParentCode too, so it is included in the
            // list.
            var ParentCode = organizeService.GetModel(ParamQuery.Instance().Select("ParentCode").AndWhere("OrganizeCode", OrganizeName)).ParentCode;
            var oraginzeList = organizeService.GetModelList(ParamQuery.Instance().Select("OrganizeCode").AndWhere("ParentCode", ParentCode));
            string where = " ";
            var query = ParamQuery.Instance().Select("WorkerCode,WorkerName,WorkerNo").AndWhere("UseStatus", 1).AndWhere("JobStatus", 1).AndWhere("AuditState", "passed");
            // Builds a quoted IN list. For example, codes A01 and A02 give " 'A01','A02' ". The
            // trailing comma is trimmed off and a space is appended. When no siblings are found,
            // only the caller's own organization name is matched.
            if (oraginzeList.Count > 0)
            {
                foreach (var item in oraginzeList)
                {
                    where += "\'" + item.OrganizeCode + "\',";
                }
                where = where.TrimEnd(',') + " ";
                query.AndWhere("OrganizeName", where, Cp.In);
            }
            else
                query.AndWhere("OrganizeName", OrganizeName);
            var model = workerService.GetDynamicList(query);
            List<object> json = new List<object>();
            foreach (var item in model)
            {
                // Workers with an empty name are left out of the response.
                if (!string.IsNullOrEmpty(item.WorkerName))
                {
                    // The index is the pinyin spelling of the first character of the trimmed name.
                    var st = PY.ToChineseSpell(item.WorkerName.Trim().Substring(0, 1));
                    WorkerHandler.WorkerMan workerMan = new WorkerHandler.WorkerMan()
                    {
                        name = item.WorkerName,
                        id = item.WorkerCode,
                        WorkerNo = item.WorkerNo,
                        index = st
                    };
                    json.Add(workerMan);
                }
            }
            APIUtility.AjaxSuccess(JsonAllStringConvert.SerializeObject(json), "操作成功", context);
        }

        protected void SysCode(SecureWorker user, HttpContext context)
        {
            var servicecode = context.Request["servicecode"];
            if (string.IsNullOrEmpty(servicecode))
            {
                APIUtility.AjaxFail("0", "编码不能为空！", System.Net.HttpStatusCode.NotImplemented, context);

                return;
            }
            sys_codeService service = new sys_codeService();
            // The raw SQL condition limits the result to top-level entries, meaning those whose
            // ParentCode is empty or null. Entries are sorted by code.
            var list = service.GetDynamicList(ParamQuery.Instance().Select("Value,Text").AndWhere("CodeType", servicecode).AndWhere("IsEnable", "1").AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Cp.SQL).OrderBy(" code asc "));
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }

        protected void SysCodeCount(SecureWorker user, HttpContext context)
        {
            var servicecode = context.Request["servicecode"];
            if (string.IsNullOrEmpty(servicecode))
            {
                APIUtility.AjaxFail("0", "编码不能为空！", System.Net.HttpStatusCode.NotImplemented, context);

                return;
            }
            sys_codeService service = new sys_codeService();
            // Description is selected under the alias tit only to create the field. The loop below
            // overwrites it with a count.
            var list = service.GetDynamicList(ParamQuery.Instance().Select("Value,Text,Description as tit").AndWhere("CodeType", servicecode).AndWhere("IsEnable", "1").AndWhere("ParentCode", " (ParentCode='' or ParentCode is null) ", Cp.SQL).OrderBy(" code asc "));
            foreach (var item in list)
            {
                gc_WorkOrderService workOrderService = new gc_WorkOrderService();
                // Runs one count query per code entry. It counts non-deleted work orders with this
                // service type whose StandCode equals the caller's WorkerCode and whose WorkerCode
                // is null or empty.
                var count = workOrderService.GetField<int>(ParamQuery.Instance().Select("count(*)").From("gc_WorkOrder").AndWhere("WorkerCode", "(WorkerCode is null or WorkerCode='')", Cp.SQL).AndWhere("StandCode", user.WorkerCode).AndWhere("ServiceType", item.Value).AndWhere("Deleted", 0));
                item.tit = count;
            }
            APIUtility.AjaxSuccess(JsonConvert.SerializeObject(list), "操作成功！", context);
        }

    }
}
