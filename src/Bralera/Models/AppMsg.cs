using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>In-app messages to technicians (table AppMsg); IsView is set once the message is opened.</summary>
    public class AppMsgService : ServiceBase
    {
        /// <summary>One page of the technician's messages, newest first (.rows, .total).</summary>
        public dynamic GetMsgList(string workerCode, int pageSize, int pageNum)
        {
            return GetDynamicListWithPaging(ParamQuery.Instance()
                .Select("ID,Title,Content,MsgType,IsView,ViewDate,CreateDate")
                .AndWhere("WorkerCode", workerCode)
                .OrderBy("CreateDate desc,ID desc")
                .Paging(pageNum, pageSize));
        }

        /// <summary>Marks the technician's message read; the rows changed.</summary>
        public int ViewMsg(int id, string workerCode)
        {
            return Update(ParamUpdate.Instance().Column("IsView", true).Column("ViewDate", DateTime.Now).AndWhere("ID", id).AndWhere("WorkerCode", workerCode));
        }

        /// <summary>Deletes the technician's message; the rows deleted.</summary>
        public int Delete(int id, string workerCode)
        {
            return Delete(ParamDelete.Instance().AndWhere("ID", id).AndWhere("WorkerCode", workerCode));
        }
    }
}
