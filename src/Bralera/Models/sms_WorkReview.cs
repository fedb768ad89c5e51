using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A return-visit questionnaire of a work order (table sms_WorkReview).</summary>
    public class sms_WorkReview
    {
        public string WorkReviewID { get; set; }
        public string WorkOrderID { get; set; }
        public string ReviewState { get; set; }
        public bool? IsAppAnswer { get; set; }
    }

    public class sms_WorkReviewService : ServiceBase<sms_WorkReview>
    {
    }
}
