namespace Bralera.Models
{
    /// <summary>The settled work orders of one service type: their count and money.</summary>
    public class FinanceGroup
    {
        public string ServiceType { get; set; }
        public string ServiceTypeName { get; set; }
        public int count { get; set; }
        public decimal money { get; set; }
    }
}
