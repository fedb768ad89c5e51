using System;
using Bralera.Core;
using Bralera.Data;

namespace Bralera.Models
{
    /// <summary>Return visits (questionnaires) due on work orders (table sms_Questionnaire).</summary>
    public class sms_QuestionnaireService : ServiceBase
    {
        /// <summary>
        /// Puts a passed project order up for its return visit, once, on db (or a context of its
        /// own when null): the rows added, 0 when it is there already.
        /// </summary>
        public int GetGCQuestionnaire(IDbContext db, gc_WorkOrder order)
        {
            using (var own = db == null ? Db.Context() : null)
            {
                var context = db ?? own;
                if (context.Sql("select count(*) from sms_Questionnaire where WorkOrderID=@0", order.WorkOrderID).QuerySingle<int>() > 0)
                    return 0;
                return context.Sql("insert into sms_Questionnaire (WorkOrderID,ProjectNO,IndustryType,ServiceType,ServicePoint,WorkerCode,ManagerCode,VisitState,CreateDate) values (@0,@1,@2,@3,@4,@5,@6,@7,@8)",
                    order.WorkOrderID, order.ProjectNO, order.IndustryType, order.ServiceType, order.ServicePoint, order.WorkerCode, order.ManagerCode, "0", DateTime.Now).Execute();
            }
        }
    }
}
