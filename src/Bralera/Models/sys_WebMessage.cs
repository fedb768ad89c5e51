using System;
using System.Linq;
using Bralera.Core;
using Bralera.Core.Enum;

namespace Bralera.Models
{
    /// <summary>A message to a back-office user (table sys_WebMessage; ConsumerID is his user code).</summary>
    public class sys_WebMessage
    {
        public string WorkOrderID { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string OrderType { get; set; }
        public string Url { get; set; }
        public DateTime? CreateDate { get; set; }
        public bool HasCheck { get; set; }
        public string ConsumerID { get; set; }
    }

    public class sys_WebMessageService : ServiceBase<sys_WebMessage>
    {
        /// <summary>Sends the message to each user in its ConsumerID (comma separated): a row each; the rows written.</summary>
        public int SendMsg(sys_WebMessage msg)
        {
            var rows = 0;
            foreach (var to in (msg.ConsumerID ?? "").Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                rows += Insert(ParamInsert.Instance()
                    .Column("WorkOrderID", msg.WorkOrderID)
                    .Column("Title", msg.Title)
                    .Column("Content", msg.Content)
                    .Column("OrderType", msg.OrderType)
                    .Column("Url", msg.Url)
                    .Column("CreateDate", msg.CreateDate ?? DateTime.Now)
                    .Column("HasCheck", msg.HasCheck)
                    .Column("ConsumerID", to));
            return rows;
        }

        /// <summary>A message of type to the organize (its ConsumerID) with the mini-program page url; sender and his organize are kept in WorkOrderID. Rows written.</summary>
        public int SendMsg(string organizeCode, AgentMessageType type, string title, string url, string sender, string senderOrganize)
        {
            return Insert(ParamInsert.Instance()
                .Column("Title", title)
                .Column("Content", title)
                .Column("OrderType", ((int)type).ToString())
                .Column("Url", url)
                .Column("WorkOrderID", sender)
                .Column("CreateDate", DateTime.Now)
                .Column("HasCheck", false)
                .Column("ConsumerID", organizeCode));
        }
    }
}
