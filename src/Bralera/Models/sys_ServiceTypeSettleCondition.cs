using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// How a factory's own values (e.g. its service types) match this system's codes, per brand
    /// (table sys_ServiceTypeSettleCondition).
    /// </summary>
    public class sys_ServiceTypeSettleConditionService : ServiceBase
    {
        /// <summary>The code matching the factory's value for the brand and the kind of data compared; null when none.</summary>
        public string GetCompareData(string factoryData, string usedBrand, string compareType)
        {
            return GetField<string>(ParamQuery.Instance().Select("top 1 CompareData")
                .AndWhere("FactoryData", factoryData).AndWhere("UsedBrand", usedBrand).AndWhere("CompareType", compareType));
        }
    }
}
