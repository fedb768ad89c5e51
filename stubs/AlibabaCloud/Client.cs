// Stand-in for the AlibabaCloud privacy-number SDK client (Dyplsapi 2017-05-25): holds the key it
// was made with; the calls go through Bralera.VirtualMobile.VirtualMobile.
namespace AlibabaCloud.SDK.Dyplsapi20170525
{
    public class Client
    {
        public Client(string accessKeyId, string accessKeySecret)
        {
            AccessKeyId = accessKeyId;
            AccessKeySecret = accessKeySecret;
        }

        public string AccessKeyId { get; }
        public string AccessKeySecret { get; }
    }
}
