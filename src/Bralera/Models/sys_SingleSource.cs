using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The companies that sell the products (table sys_SingleSource).</summary>
    public class sys_SingleSource
    {
        public string Code { get; set; }
        public string Brand { get; set; }
        public string SaleID { get; set; }
    }

    public class sys_SingleSourceService : ServiceBase<sys_SingleSource>
    {
    }
}
