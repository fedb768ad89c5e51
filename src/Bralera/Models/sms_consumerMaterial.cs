using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The service packages (materials) a consumer holds (table sms_consumerMaterial).</summary>
    public class sms_consumerMaterialService : ServiceBase
    {
        /// <summary>The fixed packages the order's consumer holds (db: the caller's unit of work, if any).</summary>
        public List<object> GetPackageList(sms_WorkOrder order, object db)
        {
            return GetPackageList(order);
        }

        /// <summary>The end date of each of the consumer's packages: {MaterialCode, EndDate}.</summary>
        public List<dynamic> GetPackageListData(sms_WorkOrder order, object db)
        {
            return GetDynamicList(ParamQuery.Instance().Select("MaterialCode,EndDate").AndWhere("ConsumerID", order?.ConsumerID ?? ""));
        }

        public static sms_consumerMaterialService GetInstance()
        {
            return new sms_consumerMaterialService();
        }

        /// <summary>The fixed packages the order's consumer holds, with their material names.</summary>
        public List<object> GetPackageList(sms_WorkOrder order)
        {
            if (order == null)
                return new List<object>();
            return GetDynamicList(ParamQuery.Instance().Select("A.*,M.MaterialName").From("sms_consumerMaterial A left join sms_material M on A.MaterialCode=M.MaterialCode")
                .AndWhere("A.ConsumerID", order.ConsumerID));
        }
    }
}
