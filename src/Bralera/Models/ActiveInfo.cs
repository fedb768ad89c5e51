namespace Bralera.Models
{
    /// <summary>The outcome of an extended-warranty card check or activation: state "1" done, "0" refused; res the days or message.</summary>
    public class ActiveInfo
    {
        public string state { get; set; }
        public string res { get; set; }
    }
}
