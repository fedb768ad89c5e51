using System.Collections.Generic;
using System.Linq;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A code of the system's code lists (table sys_code).</summary>
    public class sys_code
    {
        public string Code { get; set; }
        public string CodeType { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
        public bool? IsEnable { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string CodeType = "CodeType";
            public const string IsEnable = "IsEnable";
        }
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        /// <summary>The code whose Value is value in the list codeType, or "".</summary>
        public string GetCodeByValueImport(string value, string codeType)
        {
            return GetField<string>(ParamQuery.Instance().Select("Code").AndWhere("Value", value).AndWhere("CodeType", codeType)) ?? "";
        }

        /// <summary>The daily check-in rule in words, from the enabled IntegralSignIn codes ("days,points"); "" when none is enabled.</summary>
        public string GetIntegralRule()
        {
            var rules = GetModelList(ParamQuery.Instance().AndWhere(sys_code._.CodeType, "IntegralSignIn").AndWhere(sys_code._.IsEnable, 1))
                .Select(c => (c.Value ?? "").Split(','))
                .Where(v => v.Length > 1)
                .Select(v => "连续签到" + v[0] + "天奖励" + v[1] + "小休币");
            return string.Join("；", rules);
        }

        /// <summary>The enabled codes of a list as {value = Code, text = Text}, in code order.</summary>
        public List<object> GetValueTextListByType(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code")).Cast<object>().ToList();
        }

        /// <summary>As GetValueTextListByType, for the mini programs: only the codes under parentCode when one is given.</summary>
        public List<object> GetValueTextListByTypeMicro(string codeType, string parentCode)
        {
            var query = ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code");
            if (!string.IsNullOrEmpty(parentCode))
                query.AndWhere("ParentCode", parentCode);
            return GetDynamicList(query).Cast<object>().ToList();
        }

        /// <summary>The enabled codes of a list as {value = Value, text = Text} (lists whose rows are matched by Value, e.g. WorkerJob); first an "all" item (value "") when withAll.</summary>
        public List<object> GetValueTextListByTypegendan(string codeType, bool withAll)
        {
            var list = GetDynamicList(ParamQuery.Instance().Select("Value as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code")).Cast<object>().ToList();
            if (withAll)
                list.Insert(0, new { value = "", text = "全部" });
            return list;
        }
    }
}
