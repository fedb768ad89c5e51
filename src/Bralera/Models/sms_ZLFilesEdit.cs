using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>Files (videos, manuals) of a material: FileName, FileUrl, ForeignFileUrl (table sms_ZLFilesEdit).</summary>
    public class sms_ZLFilesEditService : ServiceBase
    {
    }
}
