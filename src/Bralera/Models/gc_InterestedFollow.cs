using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A follow-up of a (interested) consumer by a seller, and when to follow him up next (table gc_InterestedFollow).</summary>
    public class gc_InterestedFollow
    {
        public string ConsumerID { get; set; }
        public int? ConsumerAddressID { get; set; }
        public string InterestedConsumerID { get; set; }
        public string TargetOrganize { get; set; }
        public string OperateOrgnaize { get; set; }
        public string OperaterCode { get; set; }
        public string Remark { get; set; }
        public DateTime? OperateDate { get; set; }
        public string NextRemark { get; set; }
        public DateTime? NextFollowDate { get; set; }
        public string InterestedDegree { get; set; }
    }

    /// <summary>Follow-ups planned with interested consumers (table gc_InterestedFollow).</summary>
    public class gc_InterestedFollowService : ServiceBase
    {
        /// <summary>Adds the follow-up; the rows written.</summary>
        public int InsertModel(gc_InterestedFollow follow)
        {
            using (var db = Db.Context())
                return db.Insert("gc_InterestedFollow", follow).AutoMap().Execute();
        }
    }
}
