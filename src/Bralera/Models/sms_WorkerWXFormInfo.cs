using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The latest WeChat form_id of each technician, for template messages (table sms_WorkerWXFormInfo).</summary>
    public class sms_WorkerWXFormInfoService : ServiceBase
    {
        /// <summary>Keeps formId as the technician's form_id (adds his row the first time); the rows written.</summary>
        public int UpdateWXFormId(string formId, string workerCode)
        {
            var rows = Update(ParamUpdate.Instance().Column("FormId", formId).Column("CreateDate", DateTime.Now).AndWhere("WorkerCode", workerCode));
            return rows > 0 ? rows : Insert(ParamInsert.Instance().Column("WorkerCode", workerCode).Column("FormId", formId).Column("CreateDate", DateTime.Now));
        }
    }
}
