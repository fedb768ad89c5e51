using Bralera.Core;

namespace Bralera.Web.Areas.Sms.Models
{
    /// <summary>Materials (spare parts and products) (table sms_material).</summary>
    public class sms_materialService : ServiceBase
    {
        /// <summary>
        /// One page (.rows, .total) of a technician's stock with the materials' data: type "1" the
        /// new parts he holds, "2" the old (returned) ones, else both; only the brand usedBrand and
        /// materials whose name or factory code contain key, when given.
        /// </summary>
        public dynamic GetRebackStck(string workerCode, string usedBrand, string type, string key, int pageNum, int pageSize)
        {
            var query = ParamQuery.Instance()
                .Select("A.WorkerCode,A.MaterialCode,A.NormalNum,A.RecoveryNum,A.Num,B.SalePrice as UnitPrice,B.MaterialName,B.Model,B.Unit,B.UsedBrand,B.FactoryCode")
                .From("view_warehouseStock A left join sms_material B on A.MaterialCode=B.MaterialCode")
                .AndWhere("A.WorkerCode", workerCode);
            if (!string.IsNullOrEmpty(usedBrand))
                query.AndWhere("B.UsedBrand", usedBrand);
            if (type == "1")
                query.AndWhere("A.NormalNum", 0, Cp.Greater);
            else if (type == "2")
                query.AndWhere("A.RecoveryNum", 0, Cp.Greater);
            if (!string.IsNullOrEmpty(key))
                query.AndWhere("", "%" + key + "%", w => "(B.MaterialName like " + w.Param() + " or B.FactoryCode like " + w.Param() + ")");
            return GetDynamicListWithPaging(query.Paging(pageNum, pageSize).OrderBy("A.MaterialCode asc"));
        }
    }
}
