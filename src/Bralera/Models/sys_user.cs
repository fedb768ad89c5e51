using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A system (back-office) user (table sys_user).</summary>
    public class sys_user
    {
        public string UserCode { get; set; }
        public string UserMobile { get; set; }
        public string OrganizeCode { get; set; }
        public string UserId { get; set; }
        public string MicroOpenID { get; set; }
    }

    public class sys_userService : ServiceBase<sys_user>
    {
    }
}
