using Bralera.Core;
using System;
using System.Collections.Generic;

namespace Bralera.Models
{

    public class sms_WorkerMemoService : ServiceBase<sms_WorkerMemo>
    {
        /// <summary>
        /// One page of memos not deleted, pinned first then newest: the technician's own, or those of
        /// every technician of organizeCode when his account sees more than his own (IsSelfView false).
        /// Only Status when given; keywords in name, mobiles, remark or address. recordCount = memos
        /// found, pageCount = pages, openCount = his memos not done yet.
        /// </summary>
        public List<dynamic> GetWorkerMemoList(string workerCode, string memoId, string keywords, string organizeCode, int pageNum, int pageSize, sys_user account,
            ref int recordCount, ref int pageCount, ref int openCount, string status)
        {
            var query = Visible(ParamQuery.Instance().Select("*").AndWhere("Deleted", 0), workerCode, organizeCode, account);
            if (!string.IsNullOrEmpty(memoId))
                query.AndWhere("MemoID", memoId);
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("Status", status);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "%" + keywords + "%", w => "(Name like " + w.Param() + " or Mobile like " + w.Param() + " or tel like " + w.Param()
                    + " or Remark like " + w.Param() + " or DetailAddress like " + w.Param() + ")");
            var page = GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy("IsTop desc,CreateDate desc"));
            recordCount = page.total;
            pageCount = pageSize > 0 ? (recordCount + pageSize - 1) / pageSize : 0;
            openCount = GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("WorkerCode", workerCode).AndWhere("Deleted", 0).AndWhere("Status", "0"));
            return page.rows;
        }

        /// <summary>The memo when GetWorkerMemoList would show it to the technician (account as there); else null.</summary>
        public sms_WorkerMemo GetMemo(string memoId, string workerCode, sys_user account)
        {
            return GetModel(Visible(ParamQuery.Instance().AndWhere("MemoID", memoId), workerCode, account?.OrganizeCode, account), true);
        }

        /// <summary>The technician's own memos, or those of every technician of organizeCode when his account sees more than his own.</summary>
        private static ParamQuery Visible(ParamQuery query, string workerCode, string organizeCode, sys_user account)
        {
            if (account != null && account.IsSelfView == false && !string.IsNullOrEmpty(organizeCode))
                return query.AndWhere("WorkerCode", organizeCode, w => w.Column + " in (select WorkerCode from sms_worker where OrganizeName=" + w.Param() + ")");
            return query.AndWhere("WorkerCode", workerCode);
        }
    }
    /// <summary>A technician's memo about a (possible) customer (table sms_WorkerMemo); Status "1" = done.</summary>
    public class sms_WorkerMemo
    {
        public string MemoID { get; set; }
        public string WorkerCode { get; set; }
        public string Name { get; set; }
        public string Mobile { get; set; }
        public string tel { get; set; }
        public string InfoSource { get; set; }
        public string DeviceModel { get; set; }
        public string MemoPicture { get; set; }
        public string Remark { get; set; }
        public string IsTop { get; set; }
        public DateTime? RemindTime { get; set; }
        public string Tags { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public string Zone { get; set; }
        public string ProvinceName { get; set; }
        public string CityName { get; set; }
        public string TownName { get; set; }
        public string ZoneName { get; set; }
        public string Address { get; set; }
        public string DetailAddress { get; set; }
        public string Status { get; set; }
        public string FinishRemark { get; set; }
        public DateTime? FinishTime { get; set; }
        public DateTime? CreateDate { get; set; }
    }
}
