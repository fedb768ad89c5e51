using System;

namespace Bralera.Core
{
    /// <summary>The site's own settings, kept in config/SiteSettings.config under the web root.</summary>
    [Serializable]
    public class SiteSettings
    {
        /// <summary>The key partner factories send with their orders.</summary>
        public string OLKey { get; set; }
        /// <summary>"true" where several companies share one deployment.</summary>
        public string HunHeBuShu { get; set; }
        public string CurrentSite { get; set; }
        /// <summary>"true" to mask customers' phone numbers in the apps.</summary>
        public string MobileSecret { get; set; }
        /// <summary>"false" where a consumer may be sold a package before he has a device on record.</summary>
        public string IsConsumerHaveDevice { get; set; }
        /// <summary>Mobiles (any separator) that sign in with the fixed code 666666, no SMS sent.</summary>
        public string MessageWhiteSheet { get; set; }
        /// <summary>SMS gateway for codes: "0" (or empty) AliYun, "1" the Yun gateway, "2" none (code 666666).</summary>
        public string AliYunMsgSend { get; set; }
        /// <summary>"1": a coupon taken also hands the taker's mobile to the unclaimed coupons of its state.</summary>
        public string SupplyNewCashCoupon { get; set; }
        /// <summary>The site's name, company, copyright line and login logo, as the big screen shows them.</summary>
        public string webname { get; set; }
        public string webcompany { get; set; }
        public string webcopyright { get; set; }
        public string webloginlogo { get; set; }
        /// <summary>"true" when stock movements are posted to the Kingdee ERP.</summary>
        public string IsKingdeeSite { get; set; }
        /// <summary>Privacy-number provider: "true" (virtual-number platform) or "aliVirtualMobile" (AlibabaCloud).</summary>
        public string VirtualMobile { get; set; }
        public string VirtualMobileKeyId { get; set; }
        public string VirtualMobileKeySecret { get; set; }
        /// <summary>The AlibabaCloud number pool (pool key).</summary>
        public string MobileGroupKey { get; set; }
        public string XinHaiXuSet { get; set; }
        public string ThirdWxPay { get; set; }
        public string OffLinePay { get; set; }
        public string MaintainDictionary { get; set; }
        public string IsCompanySite { get; set; }
    }
}
