using AlibabaCloud.SDK.Dyplsapi20170525;
using AlibabaCloud.SDK.Dyplsapi20170525.Models;

namespace Bralera.VirtualMobile
{
    /// <summary>Privacy (AXB) numbers through the AlibabaCloud privacy-number service.</summary>
    public static class VirtualMobile
    {
        /// <summary>Binds for three days unless an expiration (yyyy-MM-dd HH:mm:ss) is given.</summary>
        private const int DefaultDays = 3;

        public static Client CreateClient(string accessKeyId, string accessKeySecret)
        {
            return new Client(accessKeyId, accessKeySecret);
        }

        /// <summary>Binds A (the technician) and B (the consumer) in the pool behind one middle number.</summary>
        public static Bralera.Models.BindAxbResponse BindAxb(Client client, string poolKey, string phoneNoA, string phoneNoB, string expiration)
        {
            if (string.IsNullOrEmpty(expiration))
                expiration = System.DateTime.Now.AddDays(DefaultDays).ToString("yyyy-MM-dd HH:mm:ss");
            var response = client.BindAxb(poolKey, phoneNoA, phoneNoB, expiration);
            return new Bralera.Models.BindAxbResponse { StatusCode = response.StatusCode, Body = response.Body };
        }

        /// <summary>Ends a binding (subscription) of the middle number.</summary>
        public static UnbindSubscriptionResponse UnbindSubscription(Client client, string subsId, string secretNo)
        {
            return client.UnbindSubscription(subsId, secretNo);
        }

        /// <summary>Where the recording of a call through the binding can be downloaded.</summary>
        public static QueryRecordFileDownloadUrlResponse QueryRecordFileDownloadUrl(Client client, string poolKey, string callId, string subsId, string callTime)
        {
            return client.QueryRecordFileDownloadUrl(poolKey, callId, subsId, callTime);
        }
    }
}
