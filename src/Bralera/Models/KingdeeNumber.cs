

namespace Bralera.Models
{
    /// <summary>A Kingdee base-data reference ({Number}).</summary>
    public class KingdeeNumber
    {
        public string Number { get; set; }
    }
}
