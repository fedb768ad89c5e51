using System.Web;
using System.Xml.Linq;

namespace Bralera.Core
{
    /// <summary>
    /// A query described in XML (settings: defaultOrderBy, select, from, where fields) and filled
    /// from the request: each where field whose request value is set adds "name = value"
    /// (cp "like" adds a like); ignoreEmpty fields without a value add nothing.
    /// </summary>
    public class RequestWrapper
    {
        private XElement settings;

        public static RequestWrapper Instance()
        {
            return new RequestWrapper();
        }

        public RequestWrapper LoadSettingXmlString(string xml)
        {
            settings = XElement.Parse(xml);
            return this;
        }

        public ParamQuery ToParamQuery()
        {
            var query = ParamQuery.Instance();
            if (settings == null)
                return query;
            query.Select(((string)settings.Element("select") ?? "*").Trim());
            var from = ((string)settings.Element("from") ?? "").Trim();
            if (from.Length > 0)
                query.From(from);
            var orderBy = (string)settings.Attribute("defaultOrderBy");
            if (!string.IsNullOrEmpty(orderBy))
                query.OrderBy(orderBy);
            var request = HttpContext.Current?.Request;
            var where = settings.Element("where");
            if (where == null || request == null)
                return query;
            foreach (var field in where.Elements("field"))
            {
                var name = (string)field.Attribute("name");
                var value = request[name];
                if (string.IsNullOrEmpty(value))
                    continue;
                var cp = (string)field.Attribute("cp") ?? (string)where.Attribute("defaultCp") ?? "equal";
                query.AndWhere(name, value, cp == "like" ? Cp.Like : null);
            }
            return query;
        }
    }
}
