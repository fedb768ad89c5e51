using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Material issues to technicians (table wsi_salesOut, goods in wsi_salesOutGoods).</summary>
    public class wsi_salesOutService : ServiceBase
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
    }
}
