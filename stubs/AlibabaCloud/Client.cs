// Stand-in for the AlibabaCloud privacy-number (Dyplsapi 2017-05-25) service client: keeps the
// AXB bindings it made in memory (also the number pool's, see WebRequestHelper.PostJsonDataMobile),
// hands out a middle number (X) per binding.
using System;
using System.Collections.Generic;
using AlibabaCloud.SDK.Dyplsapi20170525.Models;

namespace AlibabaCloud.SDK.Dyplsapi20170525
{
    public class Client
    {
        static readonly Dictionary<string, SecretBindDTO> Bindings = new Dictionary<string, SecretBindDTO>();
        static readonly Dictionary<string, string> PhoneNoB = new Dictionary<string, string>();
        static long nextSubs = 1000;

        public Client(string accessKeyId, string accessKeySecret)
        {
            AccessKeyId = accessKeyId;
            AccessKeySecret = accessKeySecret;
        }

        public string AccessKeyId { get; }
        public string AccessKeySecret { get; }

        static ResponseBody Body(string code, string message) =>
            new ResponseBody { Code = code, Message = message, RequestId = Guid.NewGuid().ToString("N") };

        bool Signed() => !string.IsNullOrEmpty(AccessKeyId) && !string.IsNullOrEmpty(AccessKeySecret);

        /// <summary>Binds A and B in the pool behind one middle number.</summary>
        public BindAxbResponse BindAxb(string poolKey, string phoneNoA, string phoneNoB, string expiration)
        {
            lock (Bindings)
            {
                // This stub accepts any non-empty key pair, unlike the real service, which rejects
                // a key it does not know or a request whose signature does not match the secret.
                if (!Signed())
                    return new BindAxbResponse { StatusCode = 400, Body = Body("InvalidAccessKeyId.NotFound", "Specified access key is not found.") };
                if (string.IsNullOrEmpty(poolKey) || string.IsNullOrEmpty(phoneNoA) || string.IsNullOrEmpty(phoneNoB))
                    return new BindAxbResponse { StatusCode = 400, Body = Body("isv.InvalidParameters", "PoolKey, PhoneNoA and PhoneNoB are required") };
                // The middle number is made here from an in-memory counter ("170" followed by the
                // counter padded to eight digits), whereas the real service assigns a number the
                // pool holds. All bindings live only in static memory for the life of the process.
                var subs = (++nextSubs).ToString();
                var dto = new SecretBindDTO { SubsId = subs, SecretNo = "170" + subs.PadLeft(8, '0') };
                Bindings[subs] = dto;
                PhoneNoB[subs] = phoneNoB;
                var response = new BindAxbResponse { StatusCode = 200, Body = Body("OK", "OK") };
                response.Body.SecretBindDTO = dto;
                return response;
            }
        }

        public UnbindSubscriptionResponse UnbindSubscription(string subsId, string secretNo)
        {
            lock (Bindings)
            {
                var known = subsId != null && Bindings.TryGetValue(subsId, out var dto) && dto.SecretNo == secretNo;
                if (known)
                {
                    Bindings.Remove(subsId);
                    PhoneNoB.Remove(subsId);
                }
                return new UnbindSubscriptionResponse { StatusCode = 200, Body = known ? Body("OK", "OK") : Body("isv.NO_AVAILABLE_NUMBER", "The binding does not exist") };
            }
        }

        /// <summary>
        /// The number pool's view of a binding: whether subsId is bound (to B phoneNoB when one is
        /// given); B becomes newB when one is given.
        /// </summary>
        internal static bool Holds(string subsId, string phoneNoB, string newB)
        {
            lock (Bindings)
            {
                if (subsId == null || !PhoneNoB.TryGetValue(subsId, out var b) || (phoneNoB != null && b != phoneNoB))
                    return false;
                if (newB != null)
                    PhoneNoB[subsId] = newB;
                return true;
            }
        }

        /// <summary>The address to download the recording of a call made through a binding.</summary>
        public QueryRecordFileDownloadUrlResponse QueryRecordFileDownloadUrl(string poolKey, string callId, string subsId, string callTime)
        {
            lock (Bindings)
            {
                var response = new QueryRecordFileDownloadUrlResponse { StatusCode = 200 };
                if (subsId == null || !Bindings.ContainsKey(subsId))
                    response.Body = Body("isv.NoRecord", "No recording for this binding");
                else
                {
                    response.Body = Body("OK", "OK");
                    response.Body.DownloadUrl = "http://127.0.0.1/dyplsapi/record/" + poolKey + "/" + subsId + ".mp3";
                }
                return response;
            }
        }
    }
}

namespace AlibabaCloud.SDK.Dyplsapi20170525.Models
{
    public class SecretBindDTO
    {
        public string SubsId { get; set; }
        public string SecretNo { get; set; }
    }

    public class ResponseBody
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string RequestId { get; set; }
        public SecretBindDTO SecretBindDTO { get; set; }
        public string DownloadUrl { get; set; }
    }

    /// <summary>What every call answers: the HTTP status and the body.</summary>
    public class Response
    {
        public int StatusCode { get; set; }
        public ResponseBody Body { get; set; }
    }

    public class BindAxbResponse : Response { }

    public class UnbindSubscriptionResponse : Response { }

    public class QueryRecordFileDownloadUrlResponse : Response { }
}
