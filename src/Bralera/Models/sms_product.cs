using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// The products and service items that are sold as such (table sms_product; IsService marks
    /// the service items a work order can carry).
    /// </summary>
    public class sms_productService : ServiceBase
    {
        /// <summary>A new product code of a product type: the type and a 4-digit sequence.</summary>
        public string GetNewProductCode(string productType)
        {
            return StoreKeyWithType(productType, "", 4, "sms_product", "ProductCode");
        }

        private static ParamQuery Offered()
        {
            return ParamQuery.Instance().Select("ProductCode,ProductName,Model,Unit,Price,IsService").AndWhere("IsEnable", 1).AndWhere("Deleted", 0);
        }

        /// <summary>The maintenance (保养) service items offered, with their prices.</summary>
        public List<dynamic> GetMaintainFees()
        {
            return GetDynamicList(Offered().AndWhere("IsService", 1).AndWhere("ProductName", "保养", Cp.Like).OrderBy("Seq,ProductCode"));
        }

        /// <summary>All service items offered.</summary>
        public List<dynamic> GetAllServiceForIndexList()
        {
            return GetDynamicList(Offered().AndWhere("IsService", 1).OrderBy("Seq,ProductCode"));
        }

        /// <summary>A page of the products offered whose name, model or code contains key.</summary>
        public dynamic GetProductPage(string key, int pageSize, int pageNum)
        {
            var query = Offered().OrderBy("Seq,ProductCode").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(key))
                query.AndWhere("", key, w =>
                {
                    var p = w.Param("%" + w.Value + "%");
                    return "(ProductName like " + p + " or Model like " + p + " or ProductCode like " + p + ")";
                });
            return GetDynamicListWithPaging(query);
        }
    }
}
