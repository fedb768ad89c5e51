using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>A group of the materials a technician means to use (checked against his stock).</summary>
    public class OrderListVM
    {
        public List<UserFeeObject> list { get; set; }
    }
}
