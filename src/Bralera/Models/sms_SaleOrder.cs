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
}
