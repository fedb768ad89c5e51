using System.Collections.Generic;
using System;
using Bralera.Core;

namespace Bralera.Models
{
    /// <summary>A code of the system's code lists (table sys_code).</summary>
    public class sys_code
    {
        public string Code { get; set; }
        public string CodeType { get; set; }
        public string Text { get; set; }
        public string ParentCode { get; set; }
        public string Description { get; set; }
        public string PicUrl { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string value = "value";
        }
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        private List<dynamic> ValueText(ParamQuery query)
        {
            return GetDynamicList(query.AndWhere("IsEnable", 1).OrderBy("Seq,Code"));
        }

        private static ParamQuery OfType(string codeType, string fields = "Code as value,Text as text")
        {
            return ParamQuery.Instance().Select(fields).AndWhere("CodeType", codeType);
        }

        /// <summary>The enabled codes of the type as {value, text}; parentCode narrows to its children when given.</summary>
        public List<dynamic> GetValueTextListByTypeMicro(string codeType, string parentCode = "")
        {
            var query = OfType(codeType);
            if (!string.IsNullOrEmpty(parentCode))
                query.AndWhere("ParentCode", parentCode);
            return ValueText(query);
        }

        /// <summary>The enabled codes of the type as {value, text}.</summary>
        public List<object> GetValueTextListByType(string codeType)
        {
            return ValueText(OfType(codeType));
        }

        /// <summary>The fee codes of the type: {value, text, money} (the amount kept in the code's value).</summary>
        public List<dynamic> GetValueTextListByTypeFee(string codeType)
        {
            return ValueText(OfType(codeType, "Code as value,Text as text,value as money"));
        }

        /// <summary>The codes of the type as {value: the code's value, text}; parentCode narrows to its children.</summary>
        public List<dynamic> GetValueValueTextListByType(string codeType, string parentCode = "")
        {
            var query = OfType(codeType, "value as value,Text as text");
            if (!string.IsNullOrEmpty(parentCode))
                query.AndWhere("ParentCode", parentCode);
            return ValueText(query);
        }

        /// <summary>The top codes of the type (no parent) as {value, text}.</summary>
        public List<object> GetParentValueTextListByType(string codeType)
        {
            return ValueText(OfType(codeType).AndWhere("", "(ParentCode is null or ParentCode='')", Cp.SQL));
        }

        /// <summary>As GetParentValueTextListByType.</summary>
        public List<dynamic> GetParentValueTextListByTypeNoNull(string codeType)
        {
            return ValueText(OfType(codeType).AndWhere("", "(ParentCode is null or ParentCode='')", Cp.SQL));
        }

        /// <summary>The children of a code as {value, text}.</summary>
        public List<dynamic> GetValueTextListByParentCodeNoNull(string parentCode)
        {
            return ValueText(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("ParentCode", parentCode ?? ""));
        }

        /// <summary>The service types (top codes of the type) as {value, text}.</summary>
        public List<object> GetServiceType(string codeType)
        {
            return GetParentValueTextListByType(codeType);
        }

        /// <summary>The brands of the type, parts brands (PeiJian) left out.</summary>
        public List<object> GetValueTextListByTypeNoPeiJianBrand(string codeType)
        {
            return ValueText(OfType(codeType).AndWhere("", "isnull(Description,'')<>'PeiJian'", Cp.SQL));
        }

        /// <summary>The codes of the type, read afresh (organize: the caller's organization; the codes are shared).</summary>
        public List<object> GetCodeTextListByTypeNoCache(string codeType, string organize)
        {
            return ValueText(OfType(codeType));
        }

        /// <summary>Every code with its text.</summary>
        public Dictionary<string, string> GetTextbyCode()
        {
            var texts = new Dictionary<string, string>();
            foreach (var row in GetDynamicList(ParamQuery.Instance().Select("Code,Text")))
                texts[(string)row.Code] = (string)row.Text;
            return texts;
        }

        /// <summary>The text of the code; "" when the code is unknown.</summary>
        public string GetTextByCode(string code)
        {
            return GetField<string>(ParamQuery.Instance().Select("Text").AndWhere("Code", code)) ?? "";
        }
    }
}
