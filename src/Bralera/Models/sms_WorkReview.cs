using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>The satisfaction questionnaire of a work order (table sms_WorkReview); ReviewState 620 once answered.</summary>
    public class sms_WorkReview
    {
        public string WorkReviewID { get; set; }
        public string WorkOrderID { get; set; }
        public string ReviewState { get; set; }
        public bool? IsAppAnswer { get; set; }
        public string Satisfaction { get; set; }
        public string Remark { get; set; }
    }

    public class sms_WorkReviewService : ServiceBase<sms_WorkReview>
    {
    }
}
