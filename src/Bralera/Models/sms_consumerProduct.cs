using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The products a consumer bought (table sms_consumerProduct).</summary>
    public class sms_consumerProductService : ServiceBase
    {
        /// <summary>The consumer's products (of the device, when given; of the sales order saleId, when given).</summary>
        public List<dynamic> GetConsumerProduct(string saleId, string consumerId, string deviceNo, string workerCode)
        {
            var query = ParamQuery.Instance().Select("A.*,M.MaterialName,M.Model").From("sms_consumerProduct A left join sms_material M on A.ProductCode=M.MaterialCode")
                .AndWhere("A.ConsumerID", consumerId);
            if (!string.IsNullOrEmpty(deviceNo))
                query.AndWhere("A.DeviceNo", deviceNo);
            if (!string.IsNullOrEmpty(saleId))
                query.AndWhere("A.SaleOrderID", saleId);
            return GetDynamicList(query);
        }

        /// <summary>The materials (parts, packages) the consumer holds, of the product with this serial number when given.</summary>
        public List<dynamic> GetConsumerMaterials(string consumerId, string serialNum, string workerCode)
        {
            var query = ParamQuery.Instance().Select("A.*,M.MaterialName,M.Model").From("sms_consumerMaterial A left join sms_material M on A.MaterialCode=M.MaterialCode")
                .AndWhere("A.ConsumerID", consumerId);
            if (!string.IsNullOrEmpty(serialNum))
                query.AndWhere("A.SerialNum", serialNum);
            return new sms_consumerMaterialService().GetDynamicList(query);
        }
    }
}
