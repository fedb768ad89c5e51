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
        /// <summary>Verify-code sender: "0" Alibaba Cloud SMS, "1" the Yun gateway, "2" none (code 666666).</summary>
        public string AliYunMsgSend { get; set; }
        /// <summary>Mobiles (test numbers) exempt from the verify-code rate limits.</summary>
        public string MessageWhiteSheet { get; set; }
    }
}
