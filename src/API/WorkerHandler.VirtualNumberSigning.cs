using System;
using System.Collections;
using System.Linq;
using System.Web;
using Bralera.Core;
using Bralera.Utils;

namespace Bralera.Web.WebAPI.API
{
    /// <summary>Signing and calling for the privacy-number platforms.</summary>
    public partial class WorkerHandler : BaseHandler
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        protected long GetCurrentTimeUnix()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>Puts a request parameter to be signed (an empty name is left out).</summary>
        protected void setParameter(Hashtable parameters, string name, string value)
        {
            if (!string.IsNullOrEmpty(name))
                parameters[name] = value ?? "";
        }

        /// <summary>The number pool's sign: MD5 (upper-case hex) of the non-empty parameters as k=v sorted by name, joined by &amp;, then &amp;key=secret.</summary>
        protected string createSign(Hashtable parameters, HttpContext context, string secret)
        {
            var pairs = parameters.Keys.Cast<object>().Select(k => k.ToString()).OrderBy(k => k, StringComparer.Ordinal)
                .Where(k => k != "sign" && !string.IsNullOrEmpty(parameters[k] as string))
                .Select(k => k + "=" + parameters[k]);
            return NewKey.GetMd5HashStr(string.Join("&", pairs) + "&key=" + secret);
        }

        /// <summary>The virtual-number platform's sign: MD5 (lower-case hex) of secret, nonce and timestamp.</summary>
        protected string createSign(string secret, string nonce, string timestamp)
        {
            return NewKey.GetMd5HashStr(secret + nonce + timestamp).ToLower();
        }

        /// <summary>Has the virtual-number platform call the consumer through the middle number just bound.</summary>
        protected void VirtualDial(string agentId, string secret, string middleNumber, string consumerMobile, HttpContext context)
        {
            string nonce = ApiUtils.RandomString(8, false, 1);
            string timestamp = GetCurrentTimeUnix().ToString();
            string body = "{\"did\":\"" + middleNumber + "\",\"called\":\"" + consumerMobile + "\"}";
            WebRequestHelper.PostVirtualTel(body, ZConfig.GetConfigString("AccessUrl") + "/admin/sdk/virtual_number/dial", agentId, nonce, timestamp, createSign(secret, nonce, timestamp));
        }
    }
}
