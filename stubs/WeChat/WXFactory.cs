// Stand-in for the WeChat Pay client factory (see WXAPI.cs).
namespace Bralera.Utils
{
    public static class WXFactory
    {
        public static WXAPI GetInstance()
        {
            return new WXAPI();
        }
    }
}
