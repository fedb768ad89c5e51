using System;
using System.Linq;
using Bralera.Core;
using Newtonsoft.Json;

namespace Bralera.Models
{
    /// <summary>Extended-warranty cards (table sms_SecurityCard); each card sells one warranty product (ProductID).</summary>
    public class sms_SecurityCardService : ServiceBase
    {
        /// <summary>
        /// The card with its warranty product: Products (the product's Number, null when the card
        /// has none), RepairCode ("0": the extension runs on from the current end) and
        /// ExtendYearName (days added). Null for an unknown card.
        /// </summary>
        public dynamic GetYBModel(string cardNumber)
        {
            return GetDynamic(ParamQuery.Instance()
                .Select("A.CardNumber,B.Number as Products,B.RepairCode,B.ExtendYearName,A.DeviceNo")
                .From("sms_SecurityCard A left join sms_SecurityProduct B on A.ProductID=B.Number")
                .AndWhere("A.CardNumber", cardNumber));
        }

        /// <summary>
        /// Why the card cannot extend the device's warranty (of the consumer, when given), or null:
        /// the card is unknown, used, has no product, the device is unknown, or its model is not
        /// among those the product covers (sms_SecurityContrast).
        /// </summary>
        private string Refusal(dynamic card, sms_DeviceRecord device)
        {
            if (card == null)
                return "该卡号不存在!";
            if (!string.IsNullOrEmpty((string)card.DeviceNo))
                return "该卡号已激活!";
            if (string.IsNullOrEmpty((string)card.Products))
                return "该卡号未指定延保范围，请检查延保规则是否包含此类型设备！";
            if (device == null)
                return "设备不存在!";
            var models = new sms_SecurityContrastService().GetProductNo((string)card.Products);
            if (!models.Any(m => (m.Model ?? "").Split(',').Contains(device.Model)))
                return "该设备型号不在此延保卡的延保范围内!";
            return null;
        }

        private static sms_DeviceRecord Device(string deviceNo, string consumerID)
        {
            var query = ParamQuery.Instance().Select("DeviceNo,Model,LastSecurityTime").AndWhere("DeviceNo", deviceNo ?? "");
            if (consumerID != null)
                query.AndWhere("ConsumerID", consumerID);
            return new sms_DeviceRecordService().GetModel(query);
        }

        /// <summary>Whether the card can extend the consumer's device: state "1" with res the days it adds, else state "0" with res the reason.</summary>
        public ActiveInfo GetSecurityCardInfo(string cardNumber, string deviceNo, string consumerID)
        {
            var card = GetYBModel(cardNumber);
            string refusal = Refusal(card, Device(deviceNo, consumerID ?? ""));
            return refusal != null ? new ActiveInfo { state = "0", res = refusal } : new ActiveInfo { state = "1", res = Convert.ToString(card.ExtendYearName) };
        }

        /// <summary>
        /// Activates the card on the device: its warranty end (LastSecurityTime) moves on by the
        /// product's days from the current end while that runs (or, RepairCode "0", from an end
        /// already passed), else from now; the card is marked used. ActiveInfo as JSON text.
        /// </summary>
        public string ActiveSecurityCard(string cardNumber, string deviceNo)
        {
            var card = GetYBModel(cardNumber);
            var device = Device(deviceNo, null);
            string refusal = Refusal(card, device);
            if (refusal != null)
                return JsonConvert.SerializeObject(new ActiveInfo { state = "0", res = refusal });
            var now = DateTime.Now;
            var end = device.LastSecurityTime;
            var from = end > now || (end != null && (string)card.RepairCode == "0") ? end.Value : now;
            var until = from.AddDays(Convert.ToDouble(card.ExtendYearName ?? 0));
            using (var db = Db.Context().UseTransaction(true))
            {
                db.Sql("update sms_DeviceRecord set LastSecurityTime=@0 where DeviceNo=@1", until, deviceNo).Execute();
                db.Sql("update sms_SecurityCard set DeviceNo=@0,ActiveDate=@1 where CardNumber=@2", deviceNo, now, cardNumber).Execute();
                db.Commit();
            }
            return JsonConvert.SerializeObject(new ActiveInfo { state = "1", res = "激活成功，延保至" + until.ToString("yyyy-MM-dd") });
        }
    }
}
