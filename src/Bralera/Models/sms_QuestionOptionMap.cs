using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Rows of table sms_QuestionOptionMap.</summary>
    public class sms_QuestionOptionMapService : ServiceBase
    {
    }
}
