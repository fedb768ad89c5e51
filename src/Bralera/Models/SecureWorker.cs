namespace Bralera.Models
{
    /// <summary>The signed-in technician (or system user) a token stands for.</summary>
    public class SecureWorker
    {
        public string WorkerCode { get; set; }
        public string WorkerNo { get; set; }
        public string WorkerName { get; set; }
        public string OrganizeCode { get; set; }
    }
}
