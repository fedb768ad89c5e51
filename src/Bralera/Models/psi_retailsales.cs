using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A retail (mall) order (table psi_retailsales; its lines are psi_retailsalesGoods rows with
    /// the same BillNo), paid to the merchant of its organize.
    /// </summary>
    public class psi_retailsales
    {
        public string BillNo { get; set; }
        public string ConsumerID { get; set; }
        public string Organize { get; set; }
        public decimal? PayMoeny { get; set; }
        public string PayStatus { get; set; }
    }

    public class psi_retailsalesService : ServiceBase<psi_retailsales>
    {
    }
}
