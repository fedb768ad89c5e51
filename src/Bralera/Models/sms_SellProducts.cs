using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The products of the points mall (table sms_SellProducts); Integral is the price in points.</summary>
    public class sms_SellProductsService : ServiceBase
    {
        private const string Fields = "ProductsNo,ProductsName,ProductsType,Integral,Stock,Pic,CreateDate";

        /// <summary>One page of the enabled products of a type (all types when none), in Seq order: .rows and .total.</summary>
        public dynamic GetShopProductInfo(int pageNum, int pageSize, string productType)
        {
            var query = ParamQuery.Instance().Select(Fields).AndWhere("IsEnable", 1).OrderBy("Seq asc,ProductsNo asc").Paging(pageNum, pageSize);
            if (!string.IsNullOrEmpty(productType))
                query.AndWhere("ProductsType", productType);
            return GetDynamicListWithPaging(query);
        }

        /// <summary>The product with its description, or null.</summary>
        public dynamic GetProductsDetailInfo(string productsNo)
        {
            return GetDynamic(ParamQuery.Instance().Select(Fields + ",Introduce").AndWhere("ProductsNo", productsNo));
        }
    }
}
