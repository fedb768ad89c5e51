using System.Collections.Generic;

namespace Bralera.Models
{
    /// <summary>The dealers of one agent level under an organize: the level code, its name, their count and list.</summary>
    public class RecommandOrganize
    {
        public string code { get; set; }
        public string name { get; set; }
        public int count { get; set; }
        public List<sys_organize> list { get; set; }
    }
}
