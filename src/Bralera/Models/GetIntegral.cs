namespace Bralera.Models
{
    /// <summary>The points the WeChat shop holds for a mobile (its CustomerIntegral answer).</summary>
    public class GetIntegral
    {
        public int JiFen { get; set; }
    }
}
