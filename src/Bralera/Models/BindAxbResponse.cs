namespace Bralera.Models
{
    /// <summary>The privacy-number service's answer to an AXB binding (Body.Code "OK", Body.SecretBindDTO).</summary>
    public class BindAxbResponse : AlibabaCloud.SDK.Dyplsapi20170525.Models.BindAxbResponse
    {
    }
}
