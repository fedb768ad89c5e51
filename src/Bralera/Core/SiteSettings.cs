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
        /// <summary>Which SMS gateway sends codes: "0" AliYun, "1" the Yun gateway, "2" none (code 666666).</summary>
        public string AliYunMsgSend { get; set; }
        /// <summary>The site's name, company, copyright line and login logo, as the big screen shows them.</summary>
        public string webname { get; set; }
        public string webcompany { get; set; }
        public string webcopyright { get; set; }
        public string webloginlogo { get; set; }
    }
}
