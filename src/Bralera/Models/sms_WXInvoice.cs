using System;
using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A consumer's invoice request for a work order (table sms_WXInvoice); ServiceStatus "0" while waiting.</summary>
    public class sms_WXInvoice
    {
        public string WorkorderID { get; set; }
        public string BillingWorkorderID { get; set; }
        public string BillingObj { get; set; }
        public string BillingType { get; set; }
        public string BillingHead { get; set; }
        public string BillingCode { get; set; }
        public string Email { get; set; }
        public string Mobile { get; set; }
        public string InvoiceMoney { get; set; }
        public string ServiceStatus { get; set; }
        public DateTime? CreateDate { get; set; }
    }

    public class sms_WXInvoiceService : ServiceBase<sms_WXInvoice>
    {
        /// <summary>True when the mobile has no waiting invoice request, so a new one may be made.</summary>
        public bool CheckRepeat(string mobile)
        {
            return GetField<int>(ParamQuery.Instance().Select("count(*)").AndWhere("Mobile", mobile).AndWhere("ServiceStatus", "0")) == 0;
        }

        /// <summary>Saves the request; its new ID.</summary>
        public int AddWXInvoice(sms_WXInvoice model)
        {
            return Add(model);
        }

        /// <summary>The invoice requests of the mobile, newest first.</summary>
        public List<dynamic> GetMyInvoiceByMobile(string mobile)
        {
            return GetDynamicList(ParamQuery.Instance()
                .Select("ID,WorkorderID,BillingWorkorderID,BillingObj,BillingType,BillingHead,BillingCode,Email,Mobile,InvoiceMoney,ServiceStatus,CreateDate")
                .AndWhere("Mobile", mobile).OrderBy("CreateDate desc,ID desc"));
        }
    }
}
