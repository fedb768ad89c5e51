using System;
using System.Collections.Generic;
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
        /// <summary>
        /// The users who take the messages of a service (sys_WebMessageSetting ServiceName) about
        /// orders of this type (or of every type); with a town, only those whose organize serves it
        /// (sys_userProvinceMap).
        /// </summary>
        public List<string> GetTargetUser(string serviceName, string town, string orderType)
        {
            using (var db = Db.Context())
                return db.Sql("select distinct S.UserCode from sys_WebMessageSetting S left join sys_user U on U.UserCode=S.UserCode"
                    + " where S.ServiceName=@0 and (isnull(S.OrderType,'')='' or S.OrderType=@2)"
                    + " and (@1='' or U.OrganizeCode in (select UserCode from sys_userProvinceMap where ProvinceID=@1)) order by S.UserCode",
                    serviceName, town ?? "", orderType ?? "").QueryMany<string>();
        }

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

        /// <summary>
        /// An agent message to the organize toOrganize: its type (a code of the list
        /// AgentMessageType), title, the mini-program page it opens (url), who sent it and the
        /// bill or organize it is about. The rows written.
        /// </summary>
        public int SendMsg(string toOrganize, AgentMessageType type, string title, string url, string sender, string about)
        {
            return Insert(ParamInsert.Instance()
                .Column("WorkOrderID", about)
                .Column("Title", title)
                .Column("Content", title)
                .Column("OrderType", ((int)type).ToString())
                .Column("Url", url)
                .Column("CreateDate", DateTime.Now)
                .Column("HasCheck", false)
                .Column("ConsumerID", toOrganize)
                .Column("CreatePerson", sender));
        }
    }
}
