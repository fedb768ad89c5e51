using System.Collections.Generic;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>
    /// An organize (table sys_organize): the company, its branches and the service points under
    /// them, linked by ParentCode ("0", null or empty at the top). A service point is marked by
    /// IsServicePoint = 1 or by NetPointType "02"/"03" (net points).
    /// </summary>
    public class sys_organize
    {
        public string OrganizeCode { get; set; }
        public string OrganizeName { get; set; }
        public string ParentCode { get; set; }
        public string NetPointType { get; set; }
        public bool? IsServicePoint { get; set; }
        public string ManageBrandName { get; set; }
        public string Department { get; set; }
        public int? OrganizeID { get; set; }
        /// <summary>The agent level of a dealer (sms_AgentStandard.OrganizeLevel).</summary>
        public string OrganizeLevel { get; set; }
        public string UperOrganize { get; set; }
        public string PointManageMan { get; set; }
        public string PointManageTel { get; set; }
        public string PointServiceTel { get; set; }
        public string MicroOpenID { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string OrganizeCode = "OrganizeCode";
        }
    }

    /// <summary>Companies, branches and service points (table sys_organize).</summary>
    public class sys_organizeService : ServiceBase<sys_organize>
    {
        /// <summary>
        /// The company the organize belongs to: the organize itself or the nearest one up its
        /// ParentCode chain that is no service point. Null when the code is unknown or the chain
        /// ends (or loops) before such an organize.
        /// </summary>
        public sys_organize GetHomeCompanyOrgnazie(string organizeCode)
        {
            var seen = new HashSet<string>();
            var code = organizeCode;
            while (!string.IsNullOrEmpty(code) && code != "0" && seen.Add(code))
            {
                var organize = GetModel(ParamQuery.Instance()
                    .Select("OrganizeCode,OrganizeName,ParentCode,NetPointType,IsServicePoint")
                    .AndWhere("OrganizeCode", code));
                if (organize == null)
                    return null;
                if (!IsPoint(organize))
                    return organize;
                code = organize.ParentCode;
            }
            return null;
        }

        /// <summary>The organizes of an attribute (NetPointType; all when none) as value/text options.</summary>
        public List<object> GetInstitutionalAttributesSelect(string attribute)
        {
            var query = ParamQuery.Instance().Select("OrganizeCode as value,OrganizeName as text,NetPointType").OrderBy("OrganizeCode asc");
            if (!string.IsNullOrEmpty(attribute))
                query.AndWhere("NetPointType", attribute);
            return GetDynamicList(query);
        }

        private static bool IsPoint(sys_organize organize)
        {
            return organize.IsServicePoint == true || organize.NetPointType == "02" || organize.NetPointType == "03";
        }
    }
}
