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
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        /// <summary>
        /// The check-in rule as text, from the enabled IntegralSignIn codes (Value "days,points": the
        /// first row's points every day, a row's points on reaching its days); "" when there is none.
        /// </summary>
        public string GetIntegralRule()
        {
            var rows = GetModelList(ParamQuery.Instance().AndWhere("CodeType", "IntegralSignIn").AndWhere("IsEnable", 1));
            if (rows.Count == 0)
                return "";
            var steps = rows.Select(r => r.Value.Split(',')).ToList();
            return "每日签到获得" + steps[0][1] + "积分；" + string.Join("；", steps.Select(v => "连续签到" + v[0] + "天获得" + v[1] + "积分"));
        }

        /// <summary>The Code of the code of this type whose Text is text; "" when there is none.</summary>
        public string GetCodeByTextImport(string text, string codeType)
        {
            return GetField<string>(ParamQuery.Instance().Select("Code").AndWhere("CodeType", codeType).AndWhere("Text", text)) ?? "";
        }

        /// <summary>The enabled codes under a parent code as { value, text }, without an empty first entry.</summary>
        public List<dynamic> GetValueTextListByParentCodeNoNull(string parentCode)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Value as value,Text as text")
                .AndWhere("ParentCode", parentCode).AndWhere("IsEnable", 1).OrderBy("Code"));
        }
    }
}
