using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>
    /// A technician of the team doing a project order (table gc_WorkOrderWorkerMembers): the leader
    /// the order was given to and the members he adds; Rate is his share of the work in percent.
    /// </summary>
    public class gc_WorkOrderWorkerMembers
    {
        public int ID { get; set; }
        public string WorkOrderID { get; set; }
        public string WorkerCode { get; set; }
        public string WorkerName { get; set; }
        public bool? IsLeader { get; set; }
        public int? Rate { get; set; }
    }

    public class gc_WorkOrderWorkerMembersService : ServiceBase<gc_WorkOrderWorkerMembers>
    {
        /// <summary>Adds a technician to the order's team, on db; the leader gets the whole share.</summary>
        public int AddMember(IDbContext db, string workOrderId, string workerCode, string workerName, bool leader)
        {
            return db.Sql("insert into gc_WorkOrderWorkerMembers (WorkOrderID,WorkerCode,WorkerName,IsLeader,Rate) values (@0,@1,@2,@3,@4)",
                workOrderId, workerCode, workerName, leader, leader ? (object)100 : null).Execute();
        }
    }
}
