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
        public string VirtualMobile { get; set; }
        public string VirtualMobileKeyId { get; set; }
        public string VirtualMobileKeySecret { get; set; }
        public string XinHaiXuSet { get; set; }
        public string ThirdWxPay { get; set; }
        public string OffLinePay { get; set; }
        public string MaintainDictionary { get; set; }
        public string IsCompanySite { get; set; }
    }
}
