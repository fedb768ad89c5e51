using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A dealer's shopping list of materials before he applies for stock (table psi_AgentShoppingCart).</summary>
    public class psi_AgentShoppingCartService : ServiceBase
    {
    }
}
