// Stand-in for the privacy-number platform (AlibabaCloud Dyplsapi): unbinding is recorded in
// Unbinds and answered as the platform answers: Code "OK" for a binding made with a key, else an error.
using System.Collections.Generic;
using AlibabaCloud.SDK.Dyplsapi20170525;

namespace Bralera.VirtualMobile
{
    public static class VirtualMobile
    {
        public class ResponseBody
        {
            public string Code { get; set; }
            public string Message { get; set; }
            public string RequestId { get; set; }
        }

        public class UnbindSubscriptionResponse
        {
            public ResponseBody Body { get; set; }
        }

        /// <summary>The bindings released: subscription id and the X number.</summary>
        public static readonly List<KeyValuePair<string, string>> Unbinds = new List<KeyValuePair<string, string>>();

        public static Client CreateClient(string accessKeyId, string accessKeySecret)
        {
            return new Client(accessKeyId, accessKeySecret);
        }

        public static UnbindSubscriptionResponse UnbindSubscription(Client client, string subsId, string secretNo)
        {
            var body = new ResponseBody { RequestId = System.Guid.NewGuid().ToString() };
            if (client == null || string.IsNullOrEmpty(client.AccessKeyId))
            {
                body.Code = "isv.ACCOUNT_ABNORMAL";
                body.Message = "access key missing";
            }
            else if (string.IsNullOrEmpty(subsId) || string.IsNullOrEmpty(secretNo))
            {
                body.Code = "isv.NO_AVAILABLE_NUMBER";
                body.Message = "subsId and secretNo are required";
            }
            else
            {
                lock (Unbinds)
                    Unbinds.Add(new KeyValuePair<string, string>(subsId, secretNo));
                body.Code = "OK";
                body.Message = "OK";
            }
            return new UnbindSubscriptionResponse { Body = body };
        }
    }
}
