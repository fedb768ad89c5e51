using Newtonsoft.Json.Linq;
using System;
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
        public string Satisfaction { get; set; }
        public string Remark { get; set; }
    }

    public class sms_WorkReviewService : ServiceBase<sms_WorkReview>
    {
        /// <summary>
        /// Saves the consumer's answers (array of {QuestionNo, Answer}) to the return visit and marks
        /// it answered in the app with the remark; the answers saved.
        /// </summary>
        public int SubmitAnswer(JArray answers, string workReviewId, string remark)
        {
            var count = 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from sms_QuestionAnswer where WorkReviewID=@0", workReviewId).Execute();
                foreach (var answer in answers ?? new JArray())
                    count += db.Sql("insert into sms_QuestionAnswer (WorkReviewID,QuestionNo,Answer,CreateDate) values (@0,@1,@2,@3)",
                        workReviewId, (string)answer["QuestionNo"], (string)answer["Answer"], DateTime.Now).Execute();
                db.Sql("update sms_WorkReview set IsAppAnswer=1,ReviewState=@1,Remark=@2,ReviewDate=@3 where WorkReviewID=@0", workReviewId, "1", remark, DateTime.Now).Execute();
                db.Commit();
            }
            return count;
        }
    }
}
