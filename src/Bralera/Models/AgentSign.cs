namespace Bralera.Models
{
    /// <summary>A mark on an agent's home page: its type, agent level and name.</summary>
    public class AgentSign
    {
        public string type { get; set; }
        public string organizelevel { get; set; }
        public string name { get; set; }
    }
}
