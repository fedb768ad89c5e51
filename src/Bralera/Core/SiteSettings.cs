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
        /// <summary>SMS gateway for verify codes: "0" Alibaba Cloud, "1" cloud message, "2" none (code 666666).</summary>
        public string AliYunMsgSend { get; set; }
        /// <summary>Mobiles (any separator) that get the fixed verify code 666666 without an SMS.</summary>
        public string MessageWhiteSheet { get; set; }
        /// <summary>"true" when stock movements are posted to the Kingdee ERP.</summary>
        public string IsKingdeeSite { get; set; }
        /// <summary>Privacy-number provider: "true" (virtual-number platform) or "aliVirtualMobile" (AlibabaCloud).</summary>
        public string VirtualMobile { get; set; }
        public string VirtualMobileKeyId { get; set; }
        public string VirtualMobileKeySecret { get; set; }
        /// <summary>The AlibabaCloud number pool (pool key).</summary>
        public string MobileGroupKey { get; set; }
    }
}
