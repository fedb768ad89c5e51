using System;
using System.Collections.Generic;
using Bralera.Core;
using Newtonsoft.Json.Linq;

namespace Bralera.Models
{
    /// <summary>
    /// What the IoT platform reports about the devices (table sms_IOT_DeviceRenewReminder): renewal
    /// and filter-replacement reminders, alarms and the alarm report, one row per reported item
    /// (ReminderType tells them apart, Content keeps the item as sent).
    /// </summary>
    public class sms_IOT_DeviceRenewReminderService : ServiceBase
    {
        public int ResetDeviceRenewReminder(dynamic data) => Reset("DeviceRenewReminder", (JToken)data);
        public int ResetFilterReplaceReminder(dynamic data) => Reset("FilterReplaceReminder", (JToken)data);
        public int ResetDeviceAlarms(dynamic data) => Reset("DeviceAlarms", (JToken)data);
        public int ResetDeviceAlarmReport(dynamic data) => Reset("DeviceAlarmReport", (JToken)data);

        /// <summary>Replaces the stored items of the type by the ones sent (an array or one object); 1 when done.</summary>
        private int Reset(string type, JToken data)
        {
            var items = data is JArray array ? (IEnumerable<JToken>)array : data == null || data.Type == JTokenType.Null ? new JToken[0] : new[] { data };
            var now = DateTime.Now;
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("delete from sms_IOT_DeviceRenewReminder where ReminderType=@0", type).Execute();
                foreach (var item in items)
                {
                    var deviceNo = item is JObject o ? (string)o.GetValue("DeviceNo", StringComparison.OrdinalIgnoreCase) : null;
                    db.Sql("insert into sms_IOT_DeviceRenewReminder (ReminderType,DeviceNo,Content,ImportDate) values (@0,@1,@2,@3)",
                        type, deviceNo, item.ToString(Newtonsoft.Json.Formatting.None), now).Execute();
                }
                db.Commit();
            }
            return 1;
        }
    }
}
