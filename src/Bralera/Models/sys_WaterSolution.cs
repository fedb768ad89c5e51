using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A water-treatment solution written for a company (table sys_WaterSolution; Solution is its HTML).</summary>
    public class sys_WaterSolution
    {
        public int EmployeesID { get; set; }
        public string WaterSolutionID { get; set; }
        public string WaterSolutionName { get; set; }
        public string Company { get; set; }
        public string DealCraftName { get; set; }
        public string Solution { get; set; }
    }

    public class sys_WaterSolutionService : ServiceBase<sys_WaterSolution>
    {
        /// <summary>A new solution key: FA, today (yymmdd) and a 4-digit sequence.</summary>
        public string GetWaterSolutionID()
        {
            return StoreKeyWithType("FA", "yymmdd", 4, "sys_WaterSolution", "WaterSolutionID");
        }
    }
}
