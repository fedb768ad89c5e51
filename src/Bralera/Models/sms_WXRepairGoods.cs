using Bralera.Core;
using System;
using System.Collections.Generic;

namespace Bralera.Models
{

    public class sms_WXRepairGoodsService : ServiceBase<sms_WXRepairGoods>
    {
        /// <summary>Saves the items of the booking wxRepairId (of the organize), all or none; the rows written.</summary>
        public int InsertList(List<sms_WXRepairGoods> goods, int wxRepairId, string organize)
        {
            var rows = 0;
            using (var db = Db.Context().UseTransaction(true))
            {
                foreach (var item in goods)
                    rows += db.Insert(TableName, item).AutoMap().Column("WXRepairID", wxRepairId).Column("Organize", organize).Execute();
                db.Commit();
            }
            return rows;
        }
    }
    /// <summary>A product or service item of a consumer's booking (table sms_WXRepairGoods; WXRepairID is the booking's ID).</summary>
    public class sms_WXRepairGoods
    {
        public string RowId { get; set; }
        public string GoodNo { get; set; }
        public string BillNo { get; set; }
        public string productName { get; set; }
        public string serviceName { get; set; }
        public string serviceVal { get; set; }
        public string ServiceTime { get; set; }
        public int? quantity { get; set; }
        public int? InstallNum { get; set; }
        public string DeviceNo { get; set; }
        public string Remark { get; set; }
        public string envImages { get; set; }
        public string images { get; set; }
        public string videos { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreatePerson { get; set; }
        public string UpdatePerson { get; set; }
    }
}
