

namespace Bralera.Models
{
    /// <summary>A return line whose returned quantity the Kingdee ERP reports.</summary>
    public class UpdateModelList
    {
        public string F_RowId { get; set; }
        public decimal FBaseSumRetQty { get; set; }
    }
}
