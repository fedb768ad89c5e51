using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>sys_SingleSource</summary>
    public class sys_SingleSource
    {
        public string Code { get; set; }
        public string Brand { get; set; }
        public string SaleID { get; set; }
    }

    /// <summary>Rows of table sys_SingleSource.</summary>
    public class sys_SingleSourceService : ServiceBase<sys_SingleSource>
    {
    }
}
