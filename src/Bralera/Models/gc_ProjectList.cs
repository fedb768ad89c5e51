using System;
using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Projects (table gc_ProjectList), and the kinds of project orders with their counts.</summary>
    public class gc_ProjectListService : ServiceBase
    {
        /// <summary>Orders of the worker as technician or as station leader.</summary>
        private static readonly Func<WhereData, string> Mine = w => "(A.WorkerCode=" + w.Param() + " or A.StandCode=" + w.Param() + ")";

        /// <summary>The projects to choose from.</summary>
        public List<dynamic> GetCommunityListSource()
        {
            return GetDynamicList(ParamQuery.Instance().Select("ProjectNO,ProjectName").OrderBy("ProjectNO"));
        }

        /// <summary>The industries (only industryType when given), each with the Count of the orders the query finds in it.</summary>
        private static List<dynamic> IndustryCounts(string industryType, Func<ParamQuery> orders)
        {
            var industries = new sms_materialTypeService().GetValueTextByGCType()
                .Where(i => string.IsNullOrEmpty(industryType) || i.IndustryType == industryType).ToList();
            foreach (var industry in industries)
                industry.Count = new gc_WorkOrderService().GetField<int>(orders().AndWhere("A.IndustryType", (string)industry.IndustryType));
            return industries;
        }

        /// <summary>The industries with the count of the worker's undeleted orders.</summary>
        public List<dynamic> GetMaterialTypeList(string workerCode)
        {
            return IndustryCounts(null, () => gc_WorkOrderService.CountOrders().AndWhere("A.Deleted", 0).AndWhere("", workerCode, Mine));
        }

        /// <summary>The project service types (sys_code GCServiceType), with the count of the worker's undeleted orders of the industry.</summary>
        public List<dynamic> GetServiceTypeList(string workerCode, string industryType)
        {
            var types = new sys_codeService().GetDynamicList(ParamQuery.Instance().Select("Value,Text").AndWhere("CodeType", "GCServiceType").AndWhere("IsEnable", 1).OrderBy("Code"));
            foreach (var type in types)
                type.Count = new gc_WorkOrderService().GetField<int>(gc_WorkOrderService.CountOrders().AndWhere("A.Deleted", 0).AndWhere("", workerCode, Mine)
                    .AndWhere("A.IndustryType", industryType).AndWhere("A.ServiceType", (string)type.Value));
            return types;
        }

        /// <summary>The industries with the count of the station's undeleted orders in the audit state (see gc_WorkOrderService.Audit).</summary>
        public List<dynamic> GetGCAuditWorkTypeList(string standCode, string industryType, string auditStatus)
        {
            return IndustryCounts(industryType, () => gc_WorkOrderService.Audit(gc_WorkOrderService.CountOrders().AndWhere("A.StandCode", standCode).AndWhere("A.Deleted", 0), auditStatus));
        }

        /// <summary>The industries with the count of the technician's finished orders (since fromDate, holding content, when given).</summary>
        public List<dynamic> GetGCFinishedWorkTypeList(string workerCode, string fromDate, string content)
        {
            return IndustryCounts(null, () =>
            {
                var orders = gc_WorkOrderService.Finish(gc_WorkOrderService.CountOrders(), workerCode, null).AndWhere("", content, gc_WorkOrderService.Search);
                return string.IsNullOrEmpty(fromDate) ? orders : orders.AndWhere("A.FinishDate", fromDate, Cp.GreaterEqual);
            });
        }
    }
}
