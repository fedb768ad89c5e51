using System;
using System.Collections.Generic;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// The materials used on project orders (table gc_WorkOrderMaterials, lines approved with
    /// AuditState "passed"), and their return: the technician applies to send some back (BackNum,
    /// BackState "applied"), then confirms the parcel sent ("delivered").
    /// </summary>
    public class gc_WorkOrderMaterialsService : ServiceBase
    {
        public List<dynamic> GetGcWorkOrderMaterials(string workOrderId, string auditState)
        {
            return GetDynamicList(ParamQuery.Instance().Select("ID,WorkOrderID,GoodNo,Name,Model,Unit,Num,BackNum,BackState")
                .AndWhere("WorkOrderID", workOrderId).AndWhere("AuditState", auditState).OrderBy("ID"));
        }

        /// <summary>
        /// Applies to return materials [{"ID": line, "Num": how many}, …] of the order: approved
        /// lines, no more than used less those already returned. The lines applied; 0, with nothing
        /// written, when one does not fit.
        /// </summary>
        public int CreateReturn(string workerCode, JArray materials, string logisticsCompany, string logisticsBillNo, string workOrderId, string remark)
        {
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var item in materials)
                {
                    var num = (int?)item["Num"] ?? 0;
                    var line = db.Sql("select Num,BackNum from gc_WorkOrderMaterials where ID=@0 and WorkOrderID=@1 and AuditState='passed'", (string)item["ID"], workOrderId).QuerySingle();
                    if (line == null || num <= 0 || num + (line.BackNum ?? 0) > (line.Num ?? 0))
                        return 0;
                    db.Sql("update gc_WorkOrderMaterials set BackNum=isnull(BackNum,0)+@0,BackState='applied',BackWorker=@1,LogisticsCompany=@2,LogisticsBillNo=@3,BackRemark=@4,BackDate=@5 where ID=@6",
                        num, workerCode, logisticsCompany, logisticsBillNo, remark, DateTime.Now, (string)item["ID"]).Execute();
                }
                db.Commit();
                return materials.Count;
            }
        }

        /// <summary>Confirms the technician's applied returns of the order sent (express company and number, his signature): the lines confirmed.</summary>
        public int UpdateGcReturn(string workOrderId, string workerCode, string expressCompany, string expressNumber, string userSign, string remark)
        {
            return Update(ParamUpdate.Instance().Column("BackState", "delivered").Column("LogisticsCompany", expressCompany).Column("LogisticsBillNo", expressNumber)
                .Column("UserSign", userSign).Column("FinishRemark", remark).Column("FinishDate", DateTime.Now)
                .AndWhere("WorkOrderID", workOrderId).AndWhere("BackWorker", workerCode).AndWhere("BackState", "applied"));
        }
    }
}
