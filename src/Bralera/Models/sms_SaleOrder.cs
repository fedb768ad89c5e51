using System;
using Bralera.Core;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
namespace Bralera.Models
{
    /// <summary>A sales order pushed by the Kingdee ERP (JSON body with the partner key).</summary>
    public class sms_SaleOrder
    {
        public string key { get; set; }
        public int Fid { get; set; }
        public string FBillno { get; set; }
        public string FCustId { get; set; }
        public string FNote { get; set; }
        public string FSHNote { get; set; }
        public bool FISINVOICEARLIER1 { get; set; }
        public bool F_wzrj_NeedBring { get; set; }
        public string F_wzrj_Address { get; set; }
        public string F_wzrj_CustName { get; set; }
        public string F_wzrj_TelNo { get; set; }
        public string F_wzrj_TelNo2 { get; set; }
        public DateTime? F_wzrj_InstallDate { get; set; }
        public decimal? F_wzrj_AZYsAmount { get; set; }
        public KingdeeNumber FSalerId { get; set; }
        public KingdeeNumber F_wzrj_Assistant { get; set; }
        public KingdeeNumber F_wzrj_Assistant2 { get; set; }
        public KingdeeNumber F_wzrj_Assistant3 { get; set; }
        public KingdeeNumber F_wzrj_Assistant4 { get; set; }
        public List<ProductEntity> ProductsEntity { get; set; }
        public string WorkOrderID { get; set; }
    }

    /// <summary>Sales orders pushed by the Kingdee ERP (table sms_SaleOrder: the order's head, its JSON and work order).</summary>
    public class sms_SaleOrderService : ServiceBase<sms_SaleOrder>
    {
        /// <summary>Saves the pushed order (again: an order of the same Fid is replaced); the rows written.</summary>
        public int AddOrder(sms_SaleOrder order)
        {
            Delete(ParamDelete.Instance().AndWhere("Fid", order.Fid));
            return Insert(ParamInsert.Instance().Column("Fid", order.Fid).Column("FBillno", order.FBillno).Column("FCustId", order.FCustId)
                .Column("WorkOrderID", order.WorkOrderID).Column("FNote", order.FNote).Column("OrderJson", JsonConvert.SerializeObject(order))
                .Column("CreateDate", DateTime.Now));
        }
    }
}
