using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>The materials a technician means to use (checked against his stock).</summary>
    public class UserFeeObject
    {
        public List<OrderListVM> list { get; set; }
    }
}
