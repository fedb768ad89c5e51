using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Bralera.Core;
using Bralera.Utils;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// A project (engineering) work order (table gc_WorkOrder): work of ServiceType on a device
    /// (DeviceNo) of a project (ProjectNO); StandCode is the station leader who assigns it,
    /// WorkerCode the technician (leader of its team) doing it.
    /// </summary>
    public class gc_WorkOrder
    {
        public string WorkOrderID { get; set; }
        public string ProjectNO { get; set; }
        public string DeviceNo { get; set; }
        public string IndustryType { get; set; }
        public string ServiceType { get; set; }
        public string ServicePoint { get; set; }
        public string StandCode { get; set; }
        public string ManagerCode { get; set; }
        public string WorkerCode { get; set; }
        public string Status { get; set; }
        public string StatusName { get; set; }
        public string Address { get; set; }
        public string UserName { get; set; }
        public string UserPhone { get; set; }
        public string UserPhone1 { get; set; }
        public string Remark { get; set; }
        public DateTime? CreateDate { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string WorkOrderID = "WorkOrderID", Status = "Status", StatusName = "StatusName", ApproveState = "ApproveState",
                ApprovePerson = "ApprovePerson", ApproveDate = "ApproveDate", BackRemark = "BackRemark", UpdatePerson = "UpdatePerson", UpdateDate = "UpdateDate";
        }
    }

    /// <summary>Project (engineering) work orders (table gc_WorkOrder).</summary>
    public class gc_WorkOrderService : ServiceBase<gc_WorkOrder>
    {
        /// <summary>Adds a line to a work order's history (table sms_serviceLog).</summary>
        public int InsertWorkOrderLog(string workOrderId, string remark, string serviceStatus, string operaterCode, string organize, string operateType)
        {
            return new sms_serviceLogService().Insert(ParamInsert.Instance()
                .Column("WorkOrderID", workOrderId)
                .Column("Remark", remark)
                .Column("ServiceStatus", serviceStatus)
                .Column("OperaterCode", operaterCode)
                .Column("OperateOrgnaize", organize)
                .Column("OperateType", operateType)
                .Column("OperateDate", DateTime.Now));
        }

        /// <summary>The statuses of an order the technician has done.</summary>
        public static readonly string[] FinishedStatus = new[]
        {
            SystemCodes.WorkOrderStatus.SignedContract, SystemCodes.WorkOrderStatus.GCApproval, SystemCodes.WorkOrderStatus.GCSucceed,
            SystemCodes.WorkOrderStatus.QaApproval, SystemCodes.WorkOrderStatus.QaSucceed, SystemCodes.WorkOrderStatus.XffkSucceed
        }.Select(s => ((int)s).ToString()).ToArray();

        private static readonly string Finished = "'" + string.Join("','", FinishedStatus) + "'";

        private const string Fields = "A.WorkOrderID,A.ProjectNO,A.DeviceNo,A.IndustryType,B.MaterialTypeName as IndustryTypeName,A.ServiceType,C.Text as ServiceTypeName,"
            + "A.Status,A.StatusName,A.ApproveState,A.Address,A.UserName,A.UserPhone,A.UserPhone1,A.WorkerCode,D.WorkerName,A.StandCode,A.AssignTime,A.CreateDate,A.Remark";

        private const string Tables = "gc_WorkOrder A left join sms_materialType B on B.MaterialType=A.IndustryType"
            + " left join sys_code C on C.CodeType='GCServiceType' and C.Value=A.ServiceType left join sms_worker D on D.WorkerCode=A.WorkerCode";

        /// <summary>Orders whose number, project, device, user, phone or address holds the text (all when it is empty).</summary>
        public static readonly Func<WhereData, string> Search = w => string.IsNullOrEmpty(w.Value as string) ? "" : "(" + string.Join(" or ",
            new[] { "A.WorkOrderID", "A.ProjectNO", "A.DeviceNo", "A.UserName", "A.UserPhone", "A.Address" }.Select(c => c + " like " + w.Param("%" + w.Value + "%"))) + ")";

        /// <summary>A count of orders (alias A).</summary>
        public static ParamQuery CountOrders()
        {
            return ParamQuery.Instance().Select("count(*)").From("gc_WorkOrder A");
        }

        /// <summary>The technician's finished orders (of the project, when given).</summary>
        public static ParamQuery Finish(ParamQuery query, string workerCode, string projectNo)
        {
            query.AndWhere("A.WorkerCode", workerCode).AndWhere("A.Status", "A.Status in (" + Finished + ")", Cp.SQL);
            return string.IsNullOrEmpty(projectNo) ? query : query.AndWhere("A.ProjectNO", projectNo);
        }

        /// <summary>Orders in an audit state: "audit" (waiting for it), "passed", "rejected", else that status; all when empty.</summary>
        public static ParamQuery Audit(ParamQuery query, string auditStatus)
        {
            if (auditStatus == "audit")
                return query.AndWhere("A.Status", ((int)SystemCodes.WorkOrderStatus.GCApproval).ToString());
            if (auditStatus == "passed" || auditStatus == "rejected")
                return query.AndWhere("A.ApproveState", auditStatus);
            return string.IsNullOrEmpty(auditStatus) ? query : query.AndWhere("A.Status", auditStatus);
        }

        private Dictionary<string, int> CountByType(Func<ParamQuery> orders)
        {
            var counts = new Dictionary<string, int>();
            foreach (int type in Enum.GetValues(typeof(gc_ServiceType)))
                counts[type.ToString()] = GetField<int>(orders().AndWhere("A.ServiceType", type.ToString()));
            return counts;
        }

        /// <summary>Per service type, the technician's orders waiting for him (pending, refused or sent back).</summary>
        public Dictionary<string, int> GetWorkTypeCount(string workerCode)
        {
            return CountByType(() => CountOrders().AndWhere("A.WorkerCode", workerCode).AndWhere("A.Deleted", 0).AndWhere("A.Status",
                string.Format("A.Status in ('{0}','{1}','{2}')", WorkOrderStatus.PENDING, WorkOrderStatus.REFUSE, WorkOrderStatus.BACK), Cp.SQL));
        }

        /// <summary>Per service type, the technician's finished orders (of the project, when given).</summary>
        public Dictionary<string, int> GetFinishWorkTypeCount(string workerCode, string projectNo)
        {
            return CountByType(() => Finish(CountOrders(), workerCode, projectNo));
        }

        /// <summary>
        /// One page of the undeleted orders the query finds, of the service type and industry when
        /// given, and of condition {"column": value, …} (equal values), with the names of the
        /// industry, service type and technician: {rows, total}.
        /// </summary>
        private dynamic Page(ParamQuery query, string serviceType, string industryType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            query.Select(Fields).From(Tables).AndWhere("A.Deleted", 0);
            if (!string.IsNullOrEmpty(serviceType))
                query.AndWhere("A.ServiceType", serviceType);
            if (!string.IsNullOrEmpty(industryType))
                query.AndWhere("A.IndustryType", industryType);
            foreach (var filter in condition?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                if (Regex.IsMatch(filter.Name, "^[A-Za-z_][A-Za-z0-9_]*$") && filter.Value.ToString().Length > 0)
                    query.AndWhere("A." + filter.Name, filter.Value.ToString());
            }
            return GetDynamicListWithPaging(query.OrderBy(orderBy).Paging(pageIndex, pageSize));
        }

        /// <summary>The technician's orders not done yet.</summary>
        public dynamic GetGCWorkUnCompleteList(string workerCode, string serviceType, string industryType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return Page(ParamQuery.Instance().AndWhere("A.WorkerCode", workerCode).AndWhere("A.Status", "A.Status not in (" + Finished + ")", Cp.SQL),
                serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The technician's orders still to complete, of any industry.</summary>
        public dynamic GetWorkCompleteList(string workerCode, string serviceType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return GetGCWorkUnCompleteList(workerCode, serviceType, null, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The technician's finished orders.</summary>
        public dynamic GetGCWorkCompleteList(string workerCode, string serviceType, string industryType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return Page(Finish(ParamQuery.Instance(), workerCode, null), serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The technician's finished orders of the project, holding the text (see Search).</summary>
        public dynamic GetHistoryWork(string workerCode, string industryType, string serviceType, string projectNo, int pageIndex, int pageSize, string orderBy, JObject condition, string content)
        {
            return Page(Finish(ParamQuery.Instance(), workerCode, projectNo).AndWhere("", content, Search), serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The station's orders no technician has yet.</summary>
        public dynamic GetWorkderDistributeList(string standCode, string serviceType, string industryType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return Page(ParamQuery.Instance().AndWhere("A.StandCode", standCode).AndWhere("A.WorkerCode", "(A.WorkerCode is null or A.WorkerCode='')", Cp.SQL),
                serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The station's orders given to a technician who has not done them yet (PENDING): they can be given again.</summary>
        public dynamic GetWorkderAgainDistributeList(string standCode, string serviceType, string industryType, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return Page(ParamQuery.Instance().AndWhere("A.StandCode", standCode).AndWhere("A.WorkerCode", "(A.WorkerCode is not null and A.WorkerCode<>'')", Cp.SQL)
                .AndWhere("A.Status", WorkOrderStatus.PENDING.ToString()), serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The station's orders in an audit state (see Audit).</summary>
        public dynamic GetGCAuditWorkOrderList(string standCode, string serviceType, string industryType, string auditStatus, int pageIndex, int pageSize, string orderBy, JObject condition)
        {
            return Page(Audit(ParamQuery.Instance().AndWhere("A.StandCode", standCode), auditStatus), serviceType, industryType, pageIndex, pageSize, orderBy, condition);
        }

        /// <summary>The undeleted order with its names and its team (Members, the leader first), or null.</summary>
        public dynamic GetWorkOrderDetail(string workOrderId, SecureWorker user)
        {
            var order = GetDynamic(ParamQuery.Instance().Select(Fields + ",A.ManagerCode,A.ServicePoint,A.ApprovePerson,A.ApproveDate,A.BackRemark")
                .From(Tables).AndWhere("A.WorkOrderID", workOrderId).AndWhere("A.Deleted", 0));
            if (order != null)
                order.Members = new gc_WorkOrderWorkerMembersService().GetModelList(ParamQuery.Instance().AndWhere("WorkOrderID", workOrderId).OrderBy("IsLeader desc,ID"));
            return order;
        }

        /// <summary>
        /// Gives the order to the technician workerCode (PENDING), his team reset to him as leader:
        /// "0", else why not.
        /// </summary>
        public string DistributeWorkerOrder(string workOrderId, string assignerCode, string workerCode, SecureWorker user)
        {
            if (string.IsNullOrEmpty(workerCode))
                return "请选择施工人员！";
            var order = GetModel(ParamQuery.Instance().Select("WorkOrderID,ServicePoint").AndWhere("WorkOrderID", workOrderId).AndWhere("Deleted", 0));
            if (order == null)
                return "工单不存在！";
            var worker = new sms_workerService().GetWorkerModel(workerCode);
            if (worker == null)
                return "施工人员不存在！";
            var status = WorkOrderStatus.PENDING.ToString();
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("update gc_WorkOrder set WorkerCode=@0,Assigner=@1,AssignTime=@2,Status=@3,StatusName=@4,UpdatePerson=@5,UpdateDate=@6 where WorkOrderID=@7",
                    workerCode, assignerCode, DateTime.Now, status, "待处理", user.WorkerName, DateTime.Now, workOrderId).Execute();
                db.Sql("delete from gc_WorkOrderWorkerMembers where WorkOrderID=@0", workOrderId).Execute();
                new gc_WorkOrderWorkerMembersService().AddMember(db, workOrderId, workerCode, worker.WorkerName, true);
                db.Commit();
            }
            InsertWorkOrderLog(workOrderId, user.WorkerName + "分配工单给" + worker.WorkerName, status, user.WorkerCode, order.ServicePoint, "");
            return "0";
        }

        /// <summary>
        /// The device's order of this service type not done yet; else a new one for the technician
        /// (leader of its team), a copy of the device's latest order (project, place, contacts,
        /// station). On failure an order without WorkOrderID whose Remark says why.
        /// </summary>
        public gc_WorkOrder GetWorkOrderDetailBySerialNumAndAddWorkOrder(string serialNum, string serviceType, SecureWorker user)
        {
            if (string.IsNullOrEmpty(serviceType))
                return new gc_WorkOrder { Remark = "服务类型不可为空！" };
            var open = GetModel(ParamQuery.Instance().AndWhere("DeviceNo", serialNum).AndWhere("ServiceType", serviceType).AndWhere("Deleted", 0)
                .AndWhere("Status", "Status not in (" + Finished + ")", Cp.SQL));
            if (open != null)
                return open;
            var last = GetModel(ParamQuery.Instance().Select("top 1 *").AndWhere("DeviceNo", serialNum).AndWhere("Deleted", 0).OrderBy("CreateDate desc"));
            if (last == null)
                return new gc_WorkOrder { Remark = "不存在此序列码！" };
            var id = StoreKeyWithType("GC", "yyyymmdd", 4, "gc_WorkOrder", "WorkOrderID");
            var status = WorkOrderStatus.PENDING.ToString();
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("insert into gc_WorkOrder (WorkOrderID,ProjectNO,DeviceNo,IndustryType,ServiceType,ServicePoint,StandCode,ManagerCode,WorkerCode,Assigner,AssignTime,"
                    + "Status,StatusName,Address,UserName,UserPhone,UserPhone1,CreatePerson,CreateDate,Deleted) values (@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@10,@11,@12,@13,@14,@15,@16,@17,@18,0)",
                    id, last.ProjectNO, serialNum, last.IndustryType, serviceType, last.ServicePoint, last.StandCode, last.ManagerCode, user.WorkerCode, user.WorkerCode,
                    DateTime.Now, status, "待处理", last.Address, last.UserName, last.UserPhone, last.UserPhone1, user.WorkerName, DateTime.Now).Execute();
                new gc_WorkOrderWorkerMembersService().AddMember(db, id, user.WorkerCode, user.WorkerName, true);
                db.Commit();
            }
            InsertWorkOrderLog(id, user.WorkerName + "创建工单", status, user.WorkerCode, last.ServicePoint, "");
            return GetModel(ParamQuery.Instance().AndWhere("WorkOrderID", id));
        }
    }
}
