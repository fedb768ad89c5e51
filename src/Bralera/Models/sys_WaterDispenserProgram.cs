using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// A drinking-water program for a water type, use and process (table sys_WaterDispenserProgram;
    /// AuditState "passed" when approved, PicLog its flow charts separated by |).
    /// </summary>
    public class sys_WaterDispenserProgram
    {
        public int EmployeesID { get; set; }
        public string ProvideWaterType { get; set; }
        public string ProvideWaterTypeName { get; set; }
        public string PicLog { get; set; }
    }

    public class sys_WaterDispenserProgramService : ServiceBase<sys_WaterDispenserProgram>
    {
    }
}
