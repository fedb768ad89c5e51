using System;
using Bralera.Core;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bralera.Models
{
    /// <summary>A repair report a consumer made in WeChat (table sms_WXRepair), with the amount to pay.</summary>
    public class sms_WXRepair
    {
        public string RepairOrder { get; set; }
        public string Mobile { get; set; }
        public string Remark { get; set; }
        public decimal? totalPrice { get; set; }
        public bool? IsPay { get; set; }
        public string PayType { get; set; }
        public DateTime? PayDate { get; set; }
        public int ID { get; set; }
        public string SecurityProductNO { get; set; }
    }

    public class sms_WXRepairService : ServiceBase<sms_WXRepair>
    {
        /// <summary>True when the mobile (the consumer's or the contact's) has no booking for this model still waiting, so a new one may be made.</summary>
        public bool RepairCheck(string mobile, string model)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("Mobile", mobile, w => "(Mobile=" + w.Param() + " or ContactMobile=" + w.Param() + ")").AndWhere("Model", model).AndWhere("ServiceStatus", "0")) == 0;
        }

        /// <summary>
        /// Adds a waiting booking (ServiceStatus "0") under the number repairOrder: typeName/type
        /// the service's text and code, source where it came from (a WeChat push log, "sales"),
        /// area the region picked, totalPrice the amount quoted (none when no number). Rows written.
        /// </summary>
        public int RepairInsert(string mobile, string deviceNo, string address, string serviceTime, string typeName, string type, string remark,
            string repairOrder, string filterDetailed, string contactMobile, string model, string brand, string deviceName, string consumerName,
            string locationValue, string isActiveWorker, string installAddress, string installServiceType, string barCode, string buyDate,
            string pUrls, string saleManMobile, string saleManName, string maintainId, string source, string totalPrice, string area,
            string securityProductNO, string workOrderId, string organize, string consumerID)
        {
            return Insert(ParamInsert.Instance()
                .Column("RepairOrder", repairOrder).Column("Mobile", mobile).Column("DeviceNo", deviceNo).Column("Address", address)
                .Column("ServiceTime", serviceTime).Column("TypeName", typeName).Column("Type", type).Column("Remark", remark)
                .Column("FilterDetailed", filterDetailed).Column("ContactMobile", contactMobile).Column("Model", model).Column("Brand", brand)
                .Column("DeviceName", deviceName).Column("ConsumerName", consumerName).Column("LocationValue", locationValue)
                .Column("IsActiveWorker", isActiveWorker).Column("InstallAddress", installAddress).Column("InstallServiceType", installServiceType)
                .Column("BarCode", barCode).Column("BuyDate", string.IsNullOrEmpty(buyDate) ? null : buyDate).Column("Pic", pUrls)
                .Column("SaleManMobile", saleManMobile).Column("SaleManName", saleManName).Column("MaintainId", maintainId).Column("Source", source)
                .Column("totalPrice", sms_ConsumerService.Amount(totalPrice)).Column("Area", area).Column("SecurityProductNO", securityProductNO)
                .Column("WorkOrderId", workOrderId).Column("Organize", organize).Column("ConsumerID", consumerID)
                .Column("ServiceStatus", "0").Column("CreateDate", DateTime.Now));
        }

        /// <summary>
        /// Adds a consumer's waiting service order made in the mall (ServiceStatus "0"), paid less
        /// the coupon (couponCode, worth couponPrice); its new ID.
        /// </summary>
        public int RepairOrder(string mobile, string consumerName, string consumerID, string industryName, string industryCode, string area,
            string address, string repairOrder, string serviceTime, string type, string typeName, string remark, string pUrls,
            string totalPrice, string organize, string couponCode, decimal couponPrice)
        {
            using (var db = Db.Context())
            {
                db.Insert(TableName).Column("RepairOrder", repairOrder).Column("Mobile", mobile).Column("ConsumerName", consumerName)
                    .Column("ConsumerID", consumerID).Column("IndustryName", industryName).Column("IndustryCode", industryCode).Column("Area", area)
                    .Column("Address", address).Column("ServiceTime", serviceTime).Column("Type", type).Column("TypeName", typeName)
                    .Column("Remark", remark).Column("Pic", pUrls).Column("totalPrice", sms_ConsumerService.Amount(totalPrice)).Column("Organize", organize)
                    .Column("CouponCode", couponCode).Column("couponPrice", couponPrice).Column("ServiceStatus", "0").Column("CreateDate", DateTime.Now)
                    .Execute();
                return Data.RowMapper.ConvertTo<int>(db.Scalar("select SCOPE_IDENTITY()", null));
            }
        }

        /// <summary>The bookings of the mobile (those of the organize when given), newest first.</summary>
        public List<dynamic> GetRepair(string mobile, string organize)
        {
            var query = ParamQuery.Instance()
                .Select("ID,RepairOrder,Mobile,ConsumerName,DeviceNo,Address,ServiceTime,Type,TypeName,Brand,Model,Remark,Pic,totalPrice,couponPrice,IsPay,ServiceStatus,CreateDate")
                .AndWhere("Mobile", mobile).OrderBy("CreateDate desc,ID desc");
            if (!string.IsNullOrEmpty(organize))
                query.AndWhere("Organize", organize);
            return GetDynamicList(query);
        }

        /// <summary>The consumer urges his booking: it is marked urgent (now); the rows changed.</summary>
        public int UrgentOrder(string repairOrder)
        {
            return Update(ParamUpdate.Instance().Column("IsUrgent", 1).Column("UrgentDate", DateTime.Now).AndWhere("RepairOrder", repairOrder));
        }

        /// <summary>Adds a waiting booking under the number repairOrder; the rows written.</summary>
        public int RepairInsertXiu(string consumerName, string workerCode, string mobile, string address, string area, string brand, string model,
            string organize, string serviceTime, string remark, string type, string typeName, string pUrls, string vUrls, string repairOrder)
        {
            return Insert(ParamInsert.Instance()
                .Column("RepairOrder", repairOrder)
                .Column("ConsumerName", consumerName)
                .Column("WorkerCode", workerCode)
                .Column("Mobile", mobile)
                .Column("Address", address)
                .Column("Area", area)
                .Column("Brand", brand)
                .Column("Model", model)
                .Column("Organize", organize)
                .Column("ServiceTime", serviceTime)
                .Column("Remark", remark)
                .Column("Type", type)
                .Column("TypeName", typeName)
                .Column("Pic", pUrls)
                .Column("Video", vUrls)
                .Column("ServiceStatus", "0")
                .Column("CreateDate", DateTime.Now));
        }

        /// <summary>
        /// Waiting bookings made with other service points in the areas the organize serves
        /// (its towns in sys_userProvinceMap), which it may take over.
        /// </summary>
        public int GetWorkForeignUserCount(string workerCode, string organizeCode)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)")
                .AndWhere("ServiceStatus", "0")
                .AndWhere("Area", organizeCode, w => w.Column + " in (select ProvinceID from sys_userProvinceMap where UserCode=" + w.Param() + ")")
                .AndWhere("Organize", organizeCode, Cp.NotEqual));
        }

        /// <summary>
        /// One page of the organize's bookings, newest first or descending by the column sortWord;
        /// only those in status when given, and with keywords in the mobile or name when given.
        /// totalCount, pageCount and currIndex get the number of bookings, of pages and the page.
        /// </summary>
        public List<object> GetUserWXReportServiceList(string sortWord, string organizeCode, int pageIndex, int pageSize,
            ref int totalCount, ref int pageCount, ref int currIndex, string status, string keywords)
        {
            var sort = !string.IsNullOrEmpty(sortWord) && Regex.IsMatch(sortWord, "^[A-Za-z_][A-Za-z0-9_]*$") ? sortWord : "CreateDate";
            var query = ParamQuery.Instance()
                .Select("RepairOrder,ConsumerName,WorkerCode,Mobile,Address,Area,Brand,Model,ServiceTime,Remark,Type,TypeName,Pic,Video,ServiceStatus,CreateDate")
                .AndWhere("Organize", organizeCode)
                .OrderBy(sort + " desc")
                .Paging(pageIndex, pageSize);
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("ServiceStatus", status);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "%" + keywords + "%", w => "(Mobile like " + w.Param() + " or ConsumerName like " + w.Param() + ")");
            var page = GetDynamicListWithPaging(query);
            totalCount = page.total;
            pageCount = pageSize > 0 ? (totalCount + pageSize - 1) / pageSize : 0;
            currIndex = query.PageIndex;
            return (List<dynamic>)page.rows;
        }
        private List<object> Page(ParamQuery query, string keywords, string status, int pageIndex, int pageSize, ref int totalCount, ref int pageCount, ref int currIndex)
        {
            if (!string.IsNullOrEmpty(status))
                query.AndWhere("ServiceStatus", status);
            if (!string.IsNullOrEmpty(keywords))
                query.AndWhere("", "%" + keywords + "%", w => "(RepairID like " + w.Param() + " or ConsumerName like " + w.Param() + " or Mobile like " + w.Param() + " or Address like " + w.Param() + ")");
            var page = GetDynamicListWithPaging(query.Paging(pageIndex, pageSize).OrderBy("CreateDate desc"));
            totalCount = page.total;
            pageCount = pageSize > 0 ? (totalCount + pageSize - 1) / pageSize : 0;
            currIndex = pageIndex < 1 ? 1 : pageIndex;
            return (List<dynamic>)page.rows;
        }

        /// <summary>One page of the reports the service point passed on to other points, as GetUserWXReportServiceList.</summary>
        public List<object> GetForeignUserWXReportServiceList(string keywords, string organizeCode, int pageIndex, int pageSize, ref int totalCount, ref int pageCount, ref int currIndex, string status, string workerCode)
        {
            var query = ParamQuery.Instance().Select("*").AndWhere("RecommendOrganize", organizeCode).AndWhere("ServicePoint", organizeCode, Cp.NotEqual);
            if (!string.IsNullOrEmpty(workerCode))
                query.AndWhere("WorkerCode", workerCode);
            return Page(query, keywords, status, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex);
        }
        /// <summary>One page of the organization's requests (status, keywords on name/phone/number); records: how many there are.</summary>
        public List<object> GetWXReportServiceList(string keywords, string organizeCode, int pageNum, int pageSize, sys_user user, ref int records, string status)
        {
            int pageCount = 0, currIndex = 0;
            var query = ParamQuery.Instance().Select("*");
            if (!string.IsNullOrEmpty(organizeCode))
                query.AndWhere("Organize", organizeCode, Cp.StartWith);
            return Page(query, keywords, status, pageNum, pageSize, ref records, ref pageCount, ref currIndex);
        }

        /// <summary>
        /// A page of the bookings of the user's organize (one booking when repairOrder is given),
        /// keywords in mobile or name, status; totalCount, pageCount and currIndex as in
        /// GetUserWXReportServiceList; totalMoney gets the sum of their prices.
        /// </summary>
        public List<object> GetWXReportServiceList(string repairOrder, string keywords, string organizeCode, int pageIndex, int pageSize, sys_user user,
            ref int totalCount, ref int pageCount, ref int currIndex, ref int totalMoney, string status)
        {
            var query = ParamQuery.Instance()
                .Select("RepairOrder,ConsumerName,WorkerCode,Mobile,Address,Area,Brand,Model,ServiceTime,Remark,Type,TypeName,Pic,ServiceStatus,totalPrice,CreateDate")
                .AndWhere("Organize", user?.OrganizeCode ?? organizeCode ?? "");
            if (!string.IsNullOrEmpty(repairOrder))
                query.AndWhere("RepairOrder", repairOrder);
            var list = Page(query, keywords, null, pageIndex, pageSize, ref totalCount, ref pageCount, ref currIndex);
            totalMoney = Convert.ToInt32(list.Sum(r => Convert.ToDecimal((object)((dynamic)r).totalPrice ?? 0m)));
            return list;
        }

        /// <summary>
        /// Books a service (sms_WXRepair, status 0) for a consumer: what, where, device, model, the
        /// seller and installer, pictures; materials (items {GoodNo or MaterialCode, Num}) the parts to replace,
        /// kept as the booking's goods (sms_WXRepairGoods); isAddWork tells whether it is tied to a
        /// work order. 1 when written.
        /// </summary>
        public int RepairInsert(string mobile, string deviceNo, string address, string brand, string typeName, string type, string remark, string repairOrder,
            string consumerId, string contactMobile, string model, string organize, string serviceTime, string consumerName, string workerCode, string vUrls,
            string installAddress, string installServiceType, string barCode, string buyDate, string pUrls, string saleManMobile, string saleManName, string maintainId,
            string source, string totalPrice, string area, dynamic materials, string workOrderId, out bool isAddWork, string securityProductNO, string billNo, string installMan)
        {
            isAddWork = !string.IsNullOrEmpty(workOrderId);
            // A booking with no organize belongs to the salesman's organize.
            if (string.IsNullOrEmpty(organize) && !string.IsNullOrEmpty(saleManMobile))
                organize = new sys_userService().GetField<string>(ParamQuery.Instance().Select("OrganizeCode").AndWhere("UserCode", saleManMobile));
            var rows = RepairInsert(mobile, deviceNo, address, serviceTime, typeName, type, remark, repairOrder, "", contactMobile, model, brand, "", consumerName,
                "", "", installAddress, installServiceType, barCode, buyDate, pUrls, saleManMobile, saleManName, maintainId, source, totalPrice, area, securityProductNO, workOrderId, organize, consumerId);
            Update(ParamUpdate.Instance().Column("BillNo", billNo).Column("WorkerCode", string.IsNullOrEmpty(installMan) ? workerCode : installMan)
                .Column("Video", vUrls).AndWhere("RepairOrder", repairOrder));
            var goods = new List<sms_WXRepairGoods>();
            foreach (var m in materials ?? new Newtonsoft.Json.Linq.JArray())
            {
                int num = (int?)m["Num"] ?? 1;
                goods.Add(new sms_WXRepairGoods { RowId = Guid.NewGuid().ToString("N"), GoodNo = (string)(m["GoodNo"] ?? m["MaterialCode"]), BillNo = billNo,
                    quantity = num, InstallNum = num, CreateDate = DateTime.Now, CreatePerson = saleManMobile });
            }
            if (rows > 0 && goods.Count > 0)
                new sms_WXRepairGoodsService().InsertList(goods, GetField<int>(ParamQuery.Instance().Select("ID").AndWhere("RepairOrder", repairOrder)), organize);
            return rows;
        }
    }
}
