using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// WeChat template messages about work orders to users, kept as they are sent (table
    /// Sms_MessageToUser); the messaging service itself is a stand-in, so a message is recorded, not sent.
    /// </summary>
    public class Sms_MessageToUserService : ServiceBase
    {
        /// <summary>
        /// Records the message of template type about the work order (and the booking it came
        /// from when isAddWork) for the user (openId); the rows written. db is not used.
        /// </summary>
        public int SendMessageToUser(object db, string type, string openId, string workOrderId, string remark, bool isAddWork)
        {
            return Insert(ParamInsert.Instance()
                .Column("MessageType", type)
                .Column("OpenID", openId)
                .Column("WorkOrderID", workOrderId)
                .Column("Remark", remark)
                .Column("IsAddWork", isAddWork)
                .Column("CreateDate", DateTime.Now));
        }
    }
}
