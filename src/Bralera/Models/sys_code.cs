using System;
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
        public string ParentCode { get; set; }
        public string Value { get; set; }
        public bool? IsEnable { get; set; }

        /// <summary>Column names.</summary>
        public static class _
        {
            public const string CodeType = "CodeType";
            public const string IsEnable = "IsEnable";
            public const string value = "value";
    }
        public string Description { get; set; }
        public string PicUrl { get; set; }
    }

    public class sys_codeService : ServiceBase<sys_code>
    {
        /// <summary>The text of the code; the value itself when no code matches ("" for none).</summary>
        public string GetTextByCode(string code)
        {
            return GetField<string>(ParamQuery.Instance().Select("Text").AndWhere("Code", code)) ?? code ?? "";
        }

        /// <summary>Enabled codes (Code as value, Text as text) in Seq order.</summary>
        private ParamQuery Codes(string codeType)
        {
            var query = ParamQuery.Instance().Select("Code as value,Text as text,ParentCode").AndWhere("IsEnable", 1).OrderBy("Seq,Code");
            if (codeType != null)
                query.AndWhere("CodeType", codeType);
            return query;
        }

        /// <summary>Only the organize's own codes and those shared by all (no organize).</summary>
        private static ParamQuery OfOrganize(ParamQuery query, string organize)
        {
            return query.AndWhere("OrganizeCode", organize ?? "", w => "(isnull(OrganizeCode,'')='' or OrganizeCode=" + w.Param() + ")");
        }

        /// <summary>The enabled children of a code that have a text.</summary>
        public List<dynamic> GetValueTextListByParentCodeNoNull(string parentCode)
        {
            return GetDynamicList(Codes(null).AndWhere("ParentCode", parentCode).AndWhere("Text", null, Cp.NotFitNULL));
        }

        /// <summary>The codes of a type for an organize (its own and the shared ones), read anew.</summary>
        public List<object> GetCodeTextListByTypeNoCache(string codeType, dynamic organize)
        {
            return GetDynamicList(OfOrganize(Codes(codeType), (string)organize));
        }

        /// <summary>The codes of a type for an organize (its own and the shared ones).</summary>
        public IEnumerable<dynamic> GetInterfaceValueTextListByType(string codeType, string organize)
        {
            return GetDynamicList(OfOrganize(Codes(codeType), organize));
        }

        /// <summary>The top codes of a type (no parent).</summary>
        public List<dynamic> GetFirstUsedType(string codeType)
        {
            return GetDynamicList(Codes(codeType).AndWhere("ParentCode", null, Cp.FitNULL));
        }

        /// <summary>All codes of a type with their parents, read anew.</summary>
        public List<dynamic> GetValueTextListByTypeParentNoCache(string codeType)
        {
            return GetDynamicList(Codes(codeType));
        }

        /// <summary>The codes of a type under a parent.</summary>
        public List<dynamic> GetSecondUsedType(string codeType, string parentCode)
        {
            return GetDynamicList(Codes(codeType).AndWhere("ParentCode", parentCode));
        }

        /// <summary>The codes of a type under a parent, for an organize (its own and the shared ones).</summary>
        public List<dynamic> GetValueTextListByTypeAndParentCodeInterface(string codeType, string parentCode, dynamic organize)
        {
            return GetDynamicList(OfOrganize(Codes(codeType).AndWhere("ParentCode", parentCode), (string)organize));
        }

        /// <summary>The enabled codes of a type as {value (the code's Value), text, pic}, in code order.</summary>
        public List<object> GetValueValueTextPicListByType(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Value as value,Text as text,PicUrl as pic").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code"));
        }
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
        /// <summary>The enabled top-level codes of a type (no ParentCode) as value/text with their picture, in Seq order.</summary>
        public List<dynamic> GetParentValueTextListByTypeNoNull(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text,PicUrl")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1)
                .AndWhere("ParentCode", null, Cp.FitNULL).OrderBy("Seq asc"));
        }

        /// <summary>The enabled codes of a type as value/text for the mini programs, in Seq order.</summary>
        public List<object> GetValueTextListByTypeMicro(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Seq asc"));
        }
        /// <summary>The code whose Value is value in the list codeType, or "".</summary>
        public string GetCodeByValueImport(string value, string codeType)
        {
            return GetField<string>(ParamQuery.Instance().Select("Code").AndWhere("Value", value).AndWhere("CodeType", codeType)) ?? "";
        }

        /// <summary>The enabled codes of a list as {value = Code, text = Text}, in code order.</summary>
        public List<object> GetValueTextListByType(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code"));
        }

        /// <summary>As GetValueTextListByType, for the mini programs: only the codes under parentCode when one is given.</summary>
        public List<object> GetValueTextListByTypeMicro(string codeType, string parentCode)
        {
            var query = ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code");
            if (!string.IsNullOrEmpty(parentCode))
                query.AndWhere("ParentCode", parentCode);
            return GetDynamicList(query);
        }

        /// <summary>The enabled codes of a list as {value = Value, text = Text} (lists whose rows are matched by Value, e.g. WorkerJob); first an "all" item (value "") when withAll.</summary>
        public List<object> GetValueTextListByTypegendan(string codeType, bool withAll)
        {
            var list = GetDynamicList(ParamQuery.Instance().Select("Value as value,Text as text")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1).OrderBy("Code"));
            if (withAll)
                list.Insert(0, new { value = "", text = "全部" });
            return list;
        }
        private List<dynamic> ValueText(ParamQuery query)
        {
            return GetDynamicList(query.AndWhere("IsEnable", 1).OrderBy("Seq,Code"));
        }

        private static ParamQuery OfType(string codeType, string fields = "Code as value,Text as text")
        {
            return ParamQuery.Instance().Select(fields).AndWhere("CodeType", codeType);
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

        /// <summary>The service types (top codes of the type) as {value, text}.</summary>
        public List<object> GetServiceType(string codeType)
        {
            return GetParentValueTextListByType(codeType);
        }

        /// <summary>The enabled codes of a list as {value, text}, less those of parts (配件, e.g. the parts brand).</summary>
        public List<object> GetValueTextListByTypeNoPeiJianBrand(string codeType)
        {
            return GetDynamicList(Codes(codeType).AndWhere("isnull(Text,'')", "%配件%", w => w.Column + " not like " + w.Param()));
        }

        /// <summary>Every code with its text.</summary>
        public Dictionary<string, string> GetTextbyCode()
        {
            var texts = new Dictionary<string, string>();
            foreach (var row in GetDynamicList(ParamQuery.Instance().Select("Code,Text")))
                texts[(string)row.Code] = (string)row.Text;
            return texts;
        }

        /// <summary>The enabled codes of a list as {value = Value, text = Text}.</summary>
        public List<object> GetValueValueTextListByType(string codeType)
        {
            return GetValueTextListByTypegendan(codeType, false);
        }

        /// <summary>The enabled codes under parentCode as {value, text}.</summary>
        public List<object> GetValueTextListByParentCodeAndCode(string parentCode)
        {
            return GetDynamicList(Codes(null).AndWhere("ParentCode", parentCode));
        }

        /// <summary>The options of an MUI picker: the enabled codes of a list under parentCode, as {value, text}.</summary>
        public List<object> GetMuiPickerCode(string codeType, string parentCode)
        {
            return GetValueTextListByTypeMicro(codeType, parentCode);
        }

        /// <summary>
        /// The brands (the organize's and the shared ones) with the categories of their devices on
        /// offer (sms_material, EquipmentType 618): [{value, text, children: [{value, text}]}].
        /// </summary>
        public List<object> GetBrandCategory(string organize)
        {
            var pairs = GetDynamicList(ParamQuery.Instance().Select("distinct B.Code as BrandCode,B.Text as BrandName,T.Code as TypeCode,T.Text as TypeName,B.Seq")
                .From("sms_material M inner join sys_code B on B.Code=M.UsedBrand inner join sys_code T on T.Code=M.UsedType")
                .AndWhere("M.Deleted", 0).AndWhere("M.IsEnable", 1).AndWhere("M.EquipmentType", Bralera.Web.Areas.Sms.Models.sms_materialService.Device).AndWhere("B.IsEnable", 1).AndWhere("T.IsEnable", 1)
                .AndWhere("", organize ?? "", w => "(isnull(B.OrganizeCode,'')='' or B.OrganizeCode=" + w.Param() + ")")
                .OrderBy("B.Seq,B.Code,T.Code"));
            return pairs.GroupBy(p => (string)p.BrandCode).Select(g => (object)new
            {
                value = g.Key,
                text = (string)g.First().BrandName,
                children = g.Select(p => new { value = (string)p.TypeCode, text = (string)p.TypeName }).ToList()
            }).ToList();
        }

        /// <summary>
        /// The enabled codes of the list type as {value, text}; with a brand, only the codes its
        /// devices on offer use (e.g. the categories of the brand), the brand list itself stays whole.
        /// </summary>
        public List<object> GetBrandOrCategory(string type, string brand)
        {
            var query = Codes(type ?? "");
            if (!string.IsNullOrEmpty(brand) && !string.Equals(type, "UsedBrand", StringComparison.OrdinalIgnoreCase))
                query.AndWhere("Code", brand, w => w.Column + " in (select UsedType from sms_material where Deleted=0 and UsedBrand=" + w.Param() + ")");
            return GetDynamicList(query);
        }

        /// <summary>The enabled codes of a type for an organize (its own and the shared ones) as {value (Value), text, Seq}, in Seq order, read anew.</summary>
        public List<dynamic> GetValueTextListByTypeNoCache(string codeType, string organize)
        {
            return GetDynamicList(OfOrganize(ParamQuery.Instance().Select("Value as value,Text as text,Seq")
                .AndWhere("CodeType", codeType).AndWhere("IsEnable", 1), organize).OrderBy("Seq asc"));
        }

        /// <summary>The enabled codes of a type with a text as {value, text}, in Seq order.</summary>
        public List<object> GetValueTextListByTypeNoNull(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code as value,Text as text").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1)
                .AndWhere("Text", null, Cp.NotFitNULL).OrderBy("Seq asc"));
        }

        /// <summary>The company's pay accounts of a type: {value (the account, Value), text (its name), description (bank)}.</summary>
        public List<object> GetPayAccountListByType(string codeType)
        {
            return GetDynamicList(ParamQuery.Instance().Select("Code,Value as value,Text as text,Description as description").AndWhere("CodeType", codeType).AndWhere("IsEnable", 1)
                .OrderBy("Seq asc"));
        }
    }
}
