using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A solution (package WaterSolutions) of a program (EmployeesID) for device counts (table sys_WaterDispenserProgramDetail).</summary>
    public class sys_WaterDispenserProgramDetail
    {
        public string WaterSolutions { get; set; }
        public string WaterSolutionsName { get; set; }
    }

    public class sys_WaterDispenserProgramDetailService : ServiceBase<sys_WaterDispenserProgramDetail>
    {
    }
}
