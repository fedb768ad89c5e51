using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Extended-warranty cards (table sms_SecurityCard); each card sells one warranty product (ProductID).</summary>
    public class sms_SecurityCardService : ServiceBase
    {
        /// <summary>
        /// The card with its warranty product: Products (the product's Number, null when the card
        /// has none), RepairCode ("0": the extension runs on from the current end) and
        /// ExtendYearName (days added). Null for an unknown card.
        /// </summary>
        public dynamic GetYBModel(string cardNumber)
        {
            return GetDynamic(ParamQuery.Instance()
                .Select("A.CardNumber,B.Number as Products,B.RepairCode,B.ExtendYearName")
                .From("sms_SecurityCard A left join sms_SecurityProduct B on A.ProductID=B.Number")
                .AndWhere("A.CardNumber", cardNumber));
        }
    }
}
