using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A technician as sign-in sees him (view View_WorkerLogin over sms_worker).</summary>
    public class View_WorkerLogin
    {
        public string WorkerCode { get; set; }
        public string WorkerNo { get; set; }
        public string WorkerName { get; set; }
        public string OrganizeCode { get; set; }
    }

    public class View_WorkerLoginService : ServiceBase<View_WorkerLogin>
    {
    }
}
