using Bralera.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bralera.Models
{

    public class wsi_salesOutService : ServiceBase<wsi_salesOut>
    {
        /// <summary>
        /// A page of the materials issued to the technician (pieces summed over his audited
        /// issues): of an equipment type and brand, key search, the organize's and the shared ones.
        /// </summary>
        public dynamic GetMaterialListByWorker(string workerCode, string type, string key, string usedBrand, int pageSize, int pageNum, string organizeCode)
        {
            var query = ParamQuery.Instance()
                .Select("B.GoodNo as MaterialCode,C.MaterialName,C.Model,C.Unit,C.UsedBrand,C.UsedType,C.EquipmentType,sum(B.Num) as Num")
                .From("wsi_salesOut A inner join wsi_salesOutGoods B on B.BillNo=A.BillNo inner join sms_material C on C.MaterialCode=B.GoodNo")
                .AndWhere("A.WorkerID", workerCode ?? "").AndWhere("A.AuditState", "passed")
                .GroupBy("B.GoodNo,C.MaterialName,C.Model,C.Unit,C.UsedBrand,C.UsedType,C.EquipmentType")
                .OrderBy("B.GoodNo").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("C.EquipmentType", type);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("C.UsedBrand", usedBrand);
            if (!string.IsNullOrEmpty(key))
                query.AndWhere("", key, w =>
                {
                    var p = w.Param("%" + w.Value + "%");
                    return "(C.MaterialName like " + p + " or C.Model like " + p + " or B.GoodNo like " + p + ")";
                });
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("", organizeCode, w => "(isnull(C.Organize,'')='' or C.Organize=" + w.Param() + ")");
            return GetDynamicListWithPaging(query);
        }
        public const string Applied = "728";

        /// <summary>One page (.rows, .total) of the technician's requisitions, newest first, with the status text; from/to the dates and bill numbers containing key when given.</summary>
        public dynamic GetWorkerApply(string workerCode, DateTime? startDate, DateTime? endDate, string key, int pageSize, int pageNum)
        {
            var query = ParamQuery.Instance()
                .Select("A.BillNo,A.WorkOrderID,A.Status,C.Text as StatusName,A.TotalMoney,A.Remark,A.CreateDate,A.CheckedDate")
                .From("wsi_salesOut A left join sys_code C on C.Code=A.Status")
                .AndWhere("A.WorkerID", workerCode);
            return DatedPage(query, "A.", startDate, endDate, key, pageSize, pageNum);
        }

        /// <summary>The requisition's head with the status text.</summary>
        public object GetWorkerApplyDetail(string billNo)
        {
            return GetDynamic(ParamQuery.Instance().Select("A.*,C.Text as StatusName").From("wsi_salesOut A left join sys_code C on C.Code=A.Status").AndWhere("A.BillNo", billNo));
        }

        /// <summary>The requisition's lines with the material names.</summary>
        public List<object> GetWorkerApplyGoodsDetail(string billNo)
        {
            return GetDynamicList(ParamQuery.Instance().Select("G.GoodNo,M.MaterialName,G.Num,G.UnitPrice,G.Money")
                .From("wsi_salesOutGoods G left join sms_material M on M.MaterialCode=G.GoodNo").AndWhere("G.BillNo", billNo).OrderBy("G.ID"));
        }

        /// <summary>A page of a technician's bills (alias. = the bill table's alias) within the dates, bill numbers containing key.</summary>
        internal dynamic DatedPage(ParamQuery query, string alias, DateTime? startDate, DateTime? endDate, string key, int pageSize, int pageNum)
        {
            if (startDate != null)
                query.AndWhere(alias + "CreateDate", startDate.Value.Date, Cp.GreaterEqual);
            if (endDate != null)
                query.AndWhere(alias + "CreateDate", endDate.Value.Date.AddDays(1), Cp.Less);
            if (!string.IsNullOrEmpty(key))
                query.AndWhere(alias + "BillNo", key, Cp.Like);
            return GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy(alias + "CreateDate desc"));
        }
    }
    /// <summary>
    /// A technician's requisition of materials from the warehouse (table wsi_salesOut, lines in
    /// wsi_salesOutGoods): Status 728 = applied, 730 = sent out, then the code of "Checked" once he confirmed receipt.
    /// </summary>
    public class wsi_salesOut
    {
        public string BillNo { get; set; }
        public string WorkOrderID { get; set; }
        public string WorkerID { get; set; }
        public string Status { get; set; }
        public decimal? TotalMoney { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? CheckedDate { get; set; }
        public DateTime? BillDate { get; set; }
        public string NetPointCode { get; set; }
        public string AuditState { get; set; }
        public string CreatePerson { get; set; }
        public string Remark { get; set; }
        public int? Fid { get; set; }
        public string FOrderNo { get; set; }
    }
}
