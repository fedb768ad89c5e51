using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// Goods on their way from OutWarehouse to Warehouse (table psi_transfer); ApproveState wait
    /// until the receiver confirms (passed) or refuses (reject).
    /// </summary>
    public class psi_transferService : ServiceBase
    {
    }
}
