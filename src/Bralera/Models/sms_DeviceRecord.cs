using System.Collections.Generic;
using Bralera.Core;
using System;
using System.Linq;
using System.Web;
using Bralera.Data;
using Bralera.Utils;
using Newtonsoft.Json.Linq;
using Stubs.Iot;

namespace Bralera.Models
{

    public class sms_DeviceRecordService : ServiceBase<sms_DeviceRecord>
    {
        /// <summary>
        /// The filter maintenance of the device: each material replaced on its work orders, with
        /// how often and when it was last replaced (the finish date of the work order), latest first.
        /// </summary>
        public List<object> GetDeviceFilterMantaince(string deviceNo)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("B.GoodNo,max(B.Name) as Name,max(B.Model) as Model,count(*) as ReplaceCount,max(A.FinishDate) as LastReplaceDate")
                .From("sms_WorkOrder A inner join sms_WorkOrderMaterials B on B.BillNo=A.WorkOrderID")
                .AndWhere("A.DeviceNo", deviceNo)
                .GroupBy("B.GoodNo")
                .OrderBy("max(A.FinishDate) desc"));
        }

        /// <summary>The devices (A) with their consumer (K), brand and category texts, address and product.</summary>
        internal static ParamQuery Devices()
        {
            return ParamQuery.Instance().Select("A.DeviceNo,A.DeviceNickName,A.ProductCode,A.Model,A.Brand,B.Text as BrandName,A.Category,C.Text as CategoryName,"
                    + "A.SerialNum,A.NetDeviceID,A.DevicePositionCode,A.DeviceType,A.BillingMode,A.Organize,A.BuyDate,A.ServiceBeginTime,A.ServiceEndTime,A.LastSecurityTime,"
                    + "A.UsedFlow,A.RemainFlow,A.ConsumerID,K.Name as ConsumerName,K.Mobile,A.ConsumerAddressId,D.DetailAddress as Address,M.MaterialName,M.Pic")
                .From("sms_DeviceRecord A left join sms_Consumer K on K.ConsumerID=A.ConsumerID left join sys_code B on B.Code=A.Brand "
                    + "left join sys_code C on C.Code=A.Category left join sms_ConsumerAddress D on D.ID=A.ConsumerAddressId "
                    + "left join sms_material M on M.MaterialCode=A.ProductCode");
        }

        /// <summary>The rows with the product picture as a full address (ProductImg, the "/Upload" prefix left out).</summary>
        internal static List<dynamic> WithPic(List<dynamic> rows)
        {
            foreach (IDictionary<string, object> row in rows)
            {
                if (row.TryGetValue("Pic", out var pic) && pic is string path && path.Length > 0)
                    row["Pic"] = ZConfig.GetOtherConfigString("ProductImg") + path.Replace("/Upload", "");
            }
            return rows;
        }

        private dynamic First(ParamQuery query)
        {
            return WithPic(GetDynamicList(query)).FirstOrDefault();
        }

        /// <summary>
        /// The devices in use (not deleted: DeviceStatus 0) of the consumers with this mobile (also as
        /// Tel or Phone), newest first: only the device deviceNo and of DeviceType type when given;
        /// fields the columns to read when given.
        /// </summary>
        public List<dynamic> GetMyDevices(string mobile, string deviceNo, string type, string fields)
        {
            var query = Devices().AndWhere("", mobile ?? "", w => { var p = w.Param(); return "(K.Mobile=" + p + " or K.Tel=" + p + " or K.Phone=" + p + ")"; })
                .AndWhere("K.Deleted", 0).AndWhere("isnull(A.DeviceStatus,0)", 0).OrderBy("A.CreateDate desc");
            if (!string.IsNullOrEmpty(fields))
                query.Select(fields);
            if (!string.IsNullOrEmpty(deviceNo))
                query.AndWhere("A.DeviceNo", deviceNo);
            if (!string.IsNullOrEmpty(type))
                query.AndWhere("A.DeviceType", type);
            return WithPic(GetDynamicList(query));
        }

        /// <summary>The devices grouped by their address: [{ConsumerAddressId, Address, Devices}].</summary>
        public List<object> MyDevicesByAddress(List<dynamic> devices)
        {
            return devices.GroupBy(d => (string)Convert.ToString(d.ConsumerAddressId))
                .Select(g => (object)new { ConsumerAddressId = g.Key, Address = g.First().Address, Devices = g.ToList() }).ToList();
        }

        /// <summary>The devices of the consumer with this mobile.</summary>
        public List<object> GetMyDeviceList(string mobile)
        {
            return GetMyDevices(mobile, "", "", "");
        }

        /// <summary>The consumer's devices that have an extended warranty (LastSecurityTime set).</summary>
        public List<object> GetMySecurityDeviceList(string mobile)
        {
            return GetMyDevices(mobile, "", "", "").Where(d => d.LastSecurityTime != null).ToList();
        }

        /// <summary>All the consumer's devices, each with SecurityStatus "1" while its extended warranty runs, else "0".</summary>
        public List<object> GetMySecurityDeviceListNew(string mobile)
        {
            var devices = GetMyDevices(mobile, "", "", "");
            foreach (var d in devices)
                d.SecurityStatus = d.LastSecurityTime != null && (DateTime)d.LastSecurityTime >= DateTime.Now ? "1" : "0";
            return devices;
        }

        /// <summary>The device with its consumer and product; only when it is the consumer's with this mobile, when one is given. Null when none.</summary>
        public dynamic GetDeviceRecordDetail(string deviceNo, string mobile)
        {
            var query = Devices().AndWhere("A.DeviceNo", deviceNo ?? "");
            if (!string.IsNullOrEmpty(mobile))
                query.AndWhere("K.Mobile", mobile);
            return First(query);
        }

        /// <summary>The device whose IoT code (NetDeviceID) this is; null when none.</summary>
        public dynamic GetDeviceByDeviceId(string deviceId)
        {
            return First(Devices().AndWhere("A.NetDeviceID", deviceId ?? ""));
        }

        /// <summary>The device a scanned code names: its DeviceNo, SerialNum or DevicePositionCode; null when none.</summary>
        public dynamic GetDeviceByBarCode(string barCode)
        {
            return First(Devices().AndWhere("", barCode ?? "", w => { var p = w.Param(); return "(A.DeviceNo=" + p + " or A.SerialNum=" + p + " or A.DevicePositionCode=" + p + ")"; }));
        }

        /// <summary>The device with this serial number (its brand and category); null when none.</summary>
        public dynamic GetDeviceBySerialNum(string serialNum)
        {
            return First(Devices().AndWhere("A.SerialNum", serialNum ?? ""));
        }

        /// <summary>The IoT code (NetDeviceID) of the device; "" when it has none.</summary>
        public string GetDeviceIdByDeviceNo(string deviceNo)
        {
            return GetField<string>(ParamQuery.Instance().Select("NetDeviceID").AndWhere("DeviceNo", deviceNo ?? "")) ?? "";
        }

        /// <summary>
        /// The filters of the device: the goods of its product's BOM (of that material only, when
        /// given) with their life (LimitedTime, days), when each was last replaced (the latest work
        /// order on the device that used it, else the install, buy or record date), when it is due
        /// (NextReplaceDate) and the days left (RemainDays, 0 when due).
        /// </summary>
        internal static List<dynamic> Filters(string deviceNo, string materialCode = null)
        {
            using (var db = Db.Context())
            {
                var device = db.Sql("select ProductCode,InstallDate,BuyDate,CreateDate from sms_DeviceRecord where DeviceNo=@0", deviceNo ?? "").QuerySingle();
                if (device == null)
                    return new List<dynamic>();
                var filters = db.Sql("select G.GoodNo as MaterialCode,M.MaterialName,M.Model,M.LimitedTime,G.Num from sms_productGoods G left join sms_material M on M.MaterialCode=G.GoodNo "
                    + "where G.BillNo=@0 and G.deleted=0 and (@1='' or G.GoodNo=@1) order by G.Seq,G.GoodNo", (string)device.ProductCode ?? "", materialCode ?? "").QueryMany<dynamic>();
                var replaced = db.Sql("select B.GoodNo,max(A.FinishDate) as LastDate from sms_WorkOrder A inner join sms_WorkOrderMaterials B on B.BillNo=A.WorkOrderID "
                    + "where A.DeviceNo=@0 and A.FinishDate is not null group by B.GoodNo", deviceNo).QueryMany<dynamic>()
                    .ToDictionary(r => (string)r.GoodNo, r => (DateTime)r.LastDate, StringComparer.OrdinalIgnoreCase);
                DateTime? since = device.InstallDate ?? device.BuyDate ?? device.CreateDate;
                foreach (var f in filters)
                {
                    DateTime? last = replaced.TryGetValue((string)f.MaterialCode, out var d) ? d : since;
                    DateTime? next = last == null || f.LimitedTime == null ? null : (DateTime?)last.Value.AddDays(Convert.ToInt32(f.LimitedTime));
                    f.LastReplaceDate = last;
                    f.NextReplaceDate = next;
                    f.RemainDays = next == null ? null : (int?)Math.Max(0, (next.Value.Date - DateTime.Today).Days);
                }
                return filters;
            }
        }

        /// <summary>The filters of the device (see Filters) as JSON text.</summary>
        public string GetDeviceFilterList(string deviceNo)
        {
            return JsonAllStringConvert.SerializeObject(Filters(deviceNo));
        }

        /// <summary>The device whose DeviceNo or DevicePositionCode is code, with its filters: {Device, Items}; null when none.</summary>
        public object GetDeviceAndItemsInfo(string code)
        {
            var device = First(Devices().AndWhere("", code ?? "", w => { var p = w.Param(); return "(A.DeviceNo=" + p + " or A.DevicePositionCode=" + p + ")"; }));
            return device == null ? null : new { Device = device, Items = Filters((string)device.DeviceNo) };
        }

        /// <summary>
        /// Adds days of service to the IoT device (NetDeviceID): its service end moves on from the
        /// current end, or from now when that has passed; a first service starts now. Rows changed.
        /// </summary>
        public int UpdateDeviceRecordDetail(string deviceId, int days)
        {
            var device = GetModel(ParamQuery.Instance().Select("DeviceNo,ServiceBeginTime,ServiceEndTime").AndWhere("NetDeviceID", deviceId ?? ""));
            if (device == null)
                return 0;
            var now = DateTime.Now;
            var from = device.ServiceEndTime > now ? device.ServiceEndTime.Value : now;
            return Update(ParamUpdate.Instance().Column("ServiceBeginTime", device.ServiceBeginTime ?? now).Column("ServiceEndTime", from.AddDays(days))
                .AndWhere("NetDeviceID", deviceId));
        }

        /// <summary>
        /// The IoT devices (NetDeviceID set) of the organize of the back-office user mobile, filtered
        /// by the request's BillingMode, NetStatus ("1" service running, "2" not renewed) and KeyWord
        /// (nickname, IoT code, consumer name or mobile); one page when PageSize is given. total: all
        /// the devices that match.
        /// </summary>
        public List<object> MyDeviceListByNet(string mobile, HttpContext context, ref int total)
        {
            var request = context.Request;
            var organize = new sys_userService().GetField<string>(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", mobile ?? ""));
            var query = Devices().AndWhere("A.Organize", organize ?? "").AndWhere("A.NetDeviceID", null, Cp.NotFitNULL).OrderBy("A.CreateDate desc");
            if (!string.IsNullOrEmpty(request["BillingMode"]))
                query.AndWhere("A.BillingMode", request["BillingMode"]);
            if (request["NetStatus"] == "1")
                query.AndWhere("A.ServiceEndTime", DateTime.Now, Cp.GreaterEqual);
            else if (request["NetStatus"] == "2")
                query.AndWhere("", DateTime.Now, w => "(A.ServiceEndTime is null or A.ServiceEndTime<" + w.Param() + ")");
            if (!string.IsNullOrEmpty(request["KeyWord"]))
                query.AndWhere("", "%" + request["KeyWord"] + "%", w => { var p = w.Param(); return "(A.DeviceNickName like " + p + " or A.NetDeviceID like " + p + " or K.Name like " + p + " or K.Mobile like " + p + ")"; });
            int.TryParse(request["PageSize"], out var pageSize);
            if (pageSize <= 0)
            {
                var all = WithPic(GetDynamicList(query));
                total = all.Count;
                return all;
            }
            int.TryParse(request["PageNum"], out var pageNum);
            var page = GetDynamicListWithPaging(query.Paging(pageNum, pageSize));
            total = page.total;
            return WithPic(page.rows).Cast<object>().ToList();
        }

        /// <summary>Saves a new device record (each property that holds a value). Rows written.</summary>
        public int InsertDeviceRecord(sms_DeviceRecord device)
        {
            using (var db = Db.Context())
                return db.Insert(TableName, device).AutoMap().Execute();
        }

        /// <summary>A service of the IoT device cloud with its arguments (name, value, …); its answer, null when there is none.</summary>
        private static JObject Iot(string method, params string[] args)
        {
            var pairs = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                pairs[args[i]] = args[i + 1] ?? "";
            var answer = IotCloud.Request(method, pairs);
            try
            {
                return string.IsNullOrEmpty(answer) ? null : JObject.Parse(answer);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }
        }

        /// <summary>The cloud's answer about the device ({ret, data, msg}); null when the cloud knows no such device.</summary>
        public JObject GetForeignDeviceInfo(string method, string deviceId)
        {
            var answer = Iot(method, "deviceId", deviceId);
            return answer != null && (int?)answer["ret"] == 200 && answer["data"] is JObject ? answer : null;
        }

        /// <summary>A power/mode command to the IoT device; the cloud's answer, null when there is none.</summary>
        public JObject SetDevicePower(string method, string deviceId, string mode)
        {
            return Iot(method, "deviceId", deviceId, "mode", mode);
        }

        /// <summary>Activates the IoT device with its billing mode and the lives of its filters (total and left, comma-separated); the cloud's answer, null when there is none.</summary>
        public JObject GetActiveDevice(string method, string deviceId, string billingMode, string filterLives, string filterLeftLives)
        {
            return Iot(method, "deviceId", deviceId, "billingMode", billingMode, "filterLives", filterLives, "filterLeftLives", filterLeftLives);
        }

        private static readonly string[] DeviceStates = { "制水", "水满", "缺水", "漏水", "关机", "检修", "待激活" };

        /// <summary>The text of an IoT device's status (dStatus): 4 off, 6 waiting for activation; "未知" for others.</summary>
        public string GetForeignDeviceType(int status)
        {
            return status >= 0 && status < DeviceStates.Length ? DeviceStates[status] : "未知";
        }

        private const string DeviceFields = "A.DeviceNo,A.ConsumerID,A.ConsumerAddressID,A.ProductCode,A.Brand,A.Category,A.Model,A.DeviceStatus,A.DeviceStatusName,A.InstallDate,A.BuyDate,B.MaterialName,B.Pic";

        /// <summary>The consumer's devices with their materials' names and pictures.</summary>
        public List<object> GetMyDevicesByConsumerID(string consumerId)
        {
            return GetDynamicList(ParamQuery.Instance().Select(DeviceFields).From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode")
                .AndWhere("A.ConsumerID", consumerId ?? "").OrderBy("A.CreateDate desc"));
        }

        /// <summary>The devices at one address of a consumer.</summary>
        public List<object> GetMyDevicesByConsumerAddressId(string consumerAddressId)
        {
            return GetDynamicList(ParamQuery.Instance().Select(DeviceFields).From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode")
                .AndWhere("A.ConsumerAddressID", consumerAddressId ?? "").OrderBy("A.CreateDate desc"));
        }

        /// <summary>
        /// A page (request pageSize, pageNum; keywords in device, consumer name or mobile; DeviceStatus)
        /// of the devices of the organize's consumers; count gets their number.
        /// </summary>
        public List<object> MyDeviceListByNetAgent(string organizeCode, System.Web.HttpContext context, out int count)
        {
            var request = context.Request;
            int.TryParse(request["pageSize"], out var pageSize);
            int.TryParse(request["pageNum"], out var pageNum);
            var query = ParamQuery.Instance().Select(DeviceFields + ",C.Name,C.Mobile")
                .From("sms_DeviceRecord A left join sms_material B on B.MaterialCode=A.ProductCode left join sms_Consumer C on C.ConsumerID=A.ConsumerID")
                .AndWhere("", organizeCode ?? "", w => "(A.Organize=" + w.Param() + " or C.Organize=" + w.Param() + ")");
            if (!string.IsNullOrEmpty(request["keywords"]))
                query.AndWhere("", "%" + request["keywords"] + "%", w => "(A.DeviceNo like " + w.Param() + " or C.Name like " + w.Param() + " or C.Mobile like " + w.Param() + ")");
            if (!string.IsNullOrEmpty(request["DeviceStatus"]))
                query.AndWhere("A.DeviceStatus", request["DeviceStatus"]);
            var page = GetDynamicListWithPaging(query.OrderBy("A.CreateDate desc").Paging(pageNum < 1 ? 1 : pageNum, pageSize < 1 ? 10 : pageSize));
            count = page.total;
            return (List<dynamic>)page.rows;
        }
    }
    /// <summary>A device installed at a consumer (table sms_DeviceRecord).</summary>
    public class sms_DeviceRecord
    {
        public string DeviceNo { get; set; }
        public string ConsumerID { get; set; }
        public string ProductCode { get; set; }
        public string Model { get; set; }
        public DateTime? BuyDate { get; set; }
        public DateTime? LastSecurityTime { get; set; }
        public int? ConsumerAddressId { get; set; }
        public string Brand { get; set; }
        public string SerialNum { get; set; }
        public string PurchasingChannel { get; set; }
        public DateTime? InstallDate { get; set; }
        public string DeviceNickName { get; set; }
        public string Organize { get; set; }
        public string BillingMode { get; set; }
        public string Category { get; set; }
        public string DeviceNum { get; set; }
        public string InstallAddr { get; set; }
        public string CreatePerson { get; set; }
        public DateTime? CreateDate { get; set; }
        public string Province { get; set; }
        public string City { get; set; }
        public string Town { get; set; }
        public int? DeviceStatus { get; set; }
        public string DeviceStatusName { get; set; }
        public string DeviceType { get; set; }
        /// <summary>The device's code at the IoT cloud.</summary>
        public string NetDeviceID { get; set; }
        public DateTime? ServiceBeginTime { get; set; }
        public DateTime? ServiceEndTime { get; set; }
    }
}
