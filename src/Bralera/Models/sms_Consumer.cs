using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Consumers (customers) of the agents and technicians (table sms_Consumer); Deleted marks removed ones.</summary>
    public class sms_ConsumerService : ServiceBase
    {
    }
}
