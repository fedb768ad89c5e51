// Stand-in for the WeChat Pay client factory (see WXAPI.cs): the client of the site's official account.
using System.Configuration;

namespace Bralera.Utils
{
    public static class WXFactory
    {
        public static WXAPI GetInstance()
        {
            return new WXAPI(ConfigurationManager.AppSettings["WxAppID"], ConfigurationManager.AppSettings["WxAppSecret"]);
        }
    }
}
