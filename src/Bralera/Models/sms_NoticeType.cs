using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The kinds (and sub-kinds, by ParentCode) of announcements (table sms_NoticeType).</summary>
    public class sms_NoticeTypeService : ServiceBase
    {
    }
}
