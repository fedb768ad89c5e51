using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A system (back-office) user (table sys_user).</summary>
    public class sys_user
    {
        public string UserCode { get; set; }
        public string UserMobile { get; set; }
        public string OrganizeCode { get; set; }
        /// <summary>The user sees only the consumers he handles himself.</summary>
        public bool? IsSelfView { get; set; }
        public string UserName { get; set; }
    }

    public class sys_userService : ServiceBase<sys_user>
    {
    }
}
