// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Rewrites one T-SQL command text into MariaDB SQL, following shared/tsql.md (sections 1 and 4).
// A tokenizer builds a tree of ( ) groups; passes run on each group, innermost first,
// so a function's arguments are already rewritten when the function itself is.
// Rewritten pieces become Raw nodes that no later rule touches again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    internal sealed class TSqlRewriter
    {
        // Words that end an expression or start a clause; never column names here.
        static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "IN", "IS", "NULL", "LIKE", "AS", "ON", "JOIN",
            "LEFT", "RIGHT", "INNER", "OUTER", "CROSS", "FULL", "GROUP", "BY", "ORDER", "HAVING", "UNION",
            "ALL", "DISTINCT", "TOP", "CASE", "WHEN", "THEN", "ELSE", "END", "BETWEEN", "EXISTS", "INSERT",
            "INTO", "VALUES", "UPDATE", "SET", "DELETE", "ASC", "DESC", "WITH", "OVER", "PARTITION", "LIMIT",
            "OFFSET", "FETCH", "APPLY", "ESCAPE", "INTERVAL", "DIV", "MOD", "COLLATE", "EXCEPT", "INTERSECT",
            "ANY", "SOME", "USING", "OPTION", "CREATE", "ALTER", "DROP", "TABLE", "IF", "REGEXP", "RLIKE",
            "XOR", "TRUE", "FALSE", "CURRENT_TIMESTAMP", "DECLARE", "EXEC", "EXECUTE", "BEGIN", "RETURN"
        };

        // Keywords that are also function names when a '(' follows.
        static readonly HashSet<string> FunctionKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "LEFT", "RIGHT", "IF", "INSERT", "MOD"
        };

        static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "REPLACE", "SUBSTRING", "SUBSTR", "LEFT", "RIGHT", "LTRIM", "RTRIM", "TRIM", "UPPER", "LOWER",
            "CONCAT", "CONCAT_WS", "DATE_FORMAT", "REPEAT", "REPLICATE", "SPACE", "REVERSE", "CHAR", "NCHAR",
            "LPAD", "RPAD", "STUFF", "INSERT", "GROUP_CONCAT", "UUID", "NEWID", "QUOTENAME", "STR", "DATENAME"
        };

        // Functions whose result has the type of their arguments.
        static readonly HashSet<string> PassFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "IFNULL", "ISNULL", "COALESCE", "NULLIF", "MAX", "MIN", "IF", "IIF", "SUM", "ABS"
        };

        static readonly HashSet<string> IntFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "COUNT", "COUNT_BIG", "YEAR", "MONTH", "DAY", "DAYOFMONTH", "DATEDIFF", "CHAR_LENGTH", "LENGTH",
            "LEN", "LOCATE", "CHARINDEX", "QUARTER", "HOUR", "MINUTE", "SECOND", "TO_DAYS", "DAYOFWEEK",
            "DAYOFYEAR", "WEEK", "ROW_NUMBER", "RANK", "DENSE_RANK", "SIGN", "DATALENGTH"
        };

        static readonly HashSet<string> DateFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOW", "GETDATE", "CURDATE", "SYSDATE", "DATE_ADD", "DATE_SUB", "TIMESTAMPADD", "LAST_DAY",
            "STR_TO_DATE", "UTC_TIMESTAMP", "DATEADD", "SYSDATETIME"
        };

        static readonly HashSet<string> TableHints = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "REPEATABLEREAD", "SERIALIZABLE", "UPDLOCK",
            "ROWLOCK", "HOLDLOCK", "NOWAIT", "READPAST", "XLOCK", "PAGLOCK", "TABLOCK", "TABLOCKX",
            "FORCESEEK", "INDEX", "READCOMMITTEDLOCK"
        };

        const string NumericPattern = "^[[:space:]]*[-+]?([0-9]+([.][0-9]*)?|[.][0-9]+)([eE][-+]?[0-9]+)?[[:space:]]*$";

        static readonly Regex UsDate = new Regex(
            @"^'(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{2})(?::(\d{2}))? ?([AaPp][Mm])?)?'$", RegexOptions.CultureInvariant);

        public readonly List<string> Problems = new List<string>();
        public bool IsDdl;

        readonly Func<ICollection<string>, SchemaInfo> schemaSource;
        readonly Func<string, object> paramValue;
        SchemaInfo schema;
        bool schemaTried;
        // alias (or table name) -> table; null when it names a derived table or is ambiguous.
        readonly Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly HashSet<string> tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public TSqlRewriter(Func<ICollection<string>, SchemaInfo> schemaSource, Func<string, object> paramValue)
        {
            this.schemaSource = schemaSource;
            this.paramValue = paramValue;
        }

        public string Rewrite(string sql)
        {
            var root = TSqlTokenizer.Parse(sql, Problems);
            var l = root.Kids;
            for (int i = 0; i < l.Count; i++)
            {
                if ((i == 0 || l[i - 1].IsOp(";")) &&
                    (l[i].IsWord("CREATE") || l[i].IsWord("ALTER") || l[i].IsWord("DROP") || l[i].IsWord("RENAME")))
                    IsDdl = true;
            }
            PrePass(l);
            CollectTables(l);
            Process(l, false);
            var sb = new StringBuilder();
            foreach (var n in l) n.AppendTo(sb, true);
            sb.Append(root.ClosePre);
            return sb.ToString();
        }

        // ---------------------------------------------------------------- pass 1-3: names, hints, APPLY

        void PrePass(List<TSqlNode> l)
        {
            foreach (var n in l)
                if (n.Kind == NodeKind.Group) PrePass(n.Kids);

            for (int i = 0; i < l.Count; i++)
            {
                var n = l[i];
                // dbo. / [dbo]. schema prefix
                if ((n.Kind == NodeKind.Word || n.Kind == NodeKind.QIdent) && n.Text.Equals("dbo", StringComparison.OrdinalIgnoreCase)
                    && i + 2 < l.Count && l[i + 1].IsOp("."))
                {
                    l[i + 2].Pre = n.Pre;
                    l.RemoveRange(i, 2);
                    i--;
                    continue;
                }
                // from[x]: add the space a reader expects
                if (n.Kind == NodeKind.QIdent && n.Pre.Length == 0 && i > 0 && l[i - 1].Kind == NodeKind.Word)
                    n.Pre = " ";
                // WITH (NOLOCK) and bare (NOLOCK) table hints
                if (n.IsWord("WITH") && i + 1 < l.Count && l[i + 1].Kind == NodeKind.Group && IsHintList(l[i + 1].Kids))
                {
                    // Table hints are dropped rather than obeyed, unlike SQL Server. A NOLOCK read
                    // here runs at the connection's own isolation level instead of reading
                    // uncommitted rows, and hints such as UPDLOCK or HOLDLOCK take none of the
                    // locks they ask for in SQL Server.
                    l.RemoveRange(i, 2);
                    i--;
                    continue;
                }
                if (n.Kind == NodeKind.Group && i > 0 && IsName(l[i - 1]) && IsHintList(n.Kids))
                {
                    l.RemoveAt(i);
                    i--;
                    continue;
                }
                if ((n.IsWord("OUTER") || n.IsWord("CROSS")) && i + 1 < l.Count && l[i + 1].IsWord("APPLY"))
                {
                    if (!RewriteApply(l, i)) Problems.Add("APPLY of a shape other than (SELECT TOP 1 cols FROM t WHERE t.k = x.k) alias");
                    continue;
                }
                if (n.IsWord("SET") && i + 2 < l.Count && l[i + 1].IsWord("NOCOUNT") && (l[i + 2].IsWord("ON") || l[i + 2].IsWord("OFF")))
                {
                    int cnt = i + 3 < l.Count && l[i + 3].IsOp(";") ? 4 : 3;
                    // SET NOCOUNT is removed, not obeyed: where SQL Server with NOCOUNT ON stops
                    // sending row counts, MariaDB still reports them.
                    l.RemoveRange(i, cnt);
                    i--;
                    continue;
                }
                // Temporary tables, MERGE, PIVOT, DECLARE, EXEC, OUTPUT, SELECT ... INTO, FOR XML
                // and UPDATE ... FROM are only noted in Problems. This pass leaves them as they
                // are, so MariaDB receives the T-SQL form that SQL Server would run.
                if (n.Kind == NodeKind.Word && n.Text.StartsWith("#"))
                    Problems.Add("temporary table " + n.Text);
                else if (n.IsWord("MERGE") || n.IsWord("PIVOT") || n.IsWord("UNPIVOT") || n.IsWord("DECLARE") || n.IsWord("EXEC") || n.IsWord("EXECUTE"))
                    Problems.Add("T-SQL statement " + n.Upper + " is not rewritten");
                else if (n.IsWord("OUTPUT") && i + 1 < l.Count && (l[i + 1].Text.StartsWith("inserted", StringComparison.OrdinalIgnoreCase) || l[i + 1].Text.StartsWith("deleted", StringComparison.OrdinalIgnoreCase)))
                    Problems.Add("OUTPUT clause is not rewritten");
                else if (n.IsWord("INTO") && i > 0 && !l[i - 1].IsWord("INSERT") && !l[i - 1].IsWord("MERGE"))
                    Problems.Add("SELECT ... INTO is not rewritten");
                else if (n.IsWord("FOR") && i + 1 < l.Count && l[i + 1].IsWord("XML"))
                    Problems.Add("FOR XML is not rewritten");
                else if (n.IsWord("FROM") && StatementStartsWith(l, i, "UPDATE"))
                    Problems.Add("UPDATE ... FROM is not rewritten");
            }
        }

        // True when the statement holding position i (at this level) starts with the given word.
        static bool StatementStartsWith(List<TSqlNode> l, int i, string word)
        {
            int s = i;
            while (s > 0 && !l[s - 1].IsOp(";")) s--;
            return l[s].IsWord(word);
        }

        static bool IsHintList(List<TSqlNode> kids)
        {
            bool any = false;
            for (int i = 0; i < kids.Count; i++)
            {
                var k = kids[i];
                if (k.Kind == NodeKind.Word && TableHints.Contains(k.Text)) any = true;
                else if (k.IsOp(",")) { }
                else if (k.Kind == NodeKind.Group && i > 0 && kids[i - 1].IsWord("INDEX")) { }
                else return false;
            }
            return any;
        }

        // OUTER|CROSS APPLY (SELECT TOP 1 c1, .. FROM t [a] WHERE k = X.k) B
        //   -> LEFT|INNER JOIN (SELECT k, MIN(c1) AS c1, .. FROM t [a] GROUP BY k) B ON B.k = X.k
        bool RewriteApply(List<TSqlNode> l, int i)
        {
            int p = i + 2;
            if (p >= l.Count || l[p].Kind != NodeKind.Group) return false;
            int q = p + 1;
            if (q < l.Count && l[q].IsWord("AS")) q++;
            if (q >= l.Count || !IsName(l[q])) return false;
            string alias = l[q].ToString();
            var g = l[p].Kids;
            int k = 0;
            if (!At(g, k, "SELECT") || !At(g, k + 1, "TOP")) return false;
            k += 2;
            if (k >= g.Count || LimitValue(g, k) != "1") return false;
            k++;
            var items = new List<KeyValuePair<string, string>>();   // expression, output name
            var itemCols = new List<string>();
            while (true)
            {
                int e = NameEnd(g, k);
                if (e <= k || e >= g.Count) return false;
                string expr = TSqlNode.Join(g, k, e), col = g[e - 1].Text, outName = col;
                k = e;
                if (g[k].IsWord("AS")) k++;
                if (k < g.Count && IsName(g[k])) { outName = g[k].Text; k++; }
                items.Add(new KeyValuePair<string, string>(expr, outName));
                itemCols.Add(col);
                if (k < g.Count && g[k].IsOp(",")) { k++; continue; }
                break;
            }
            if (!At(g, k, "FROM")) return false;
            k++;
            int te = NameEnd(g, k);
            if (te <= k) return false;
            string table = TSqlNode.Join(g, k, te), innerName = g[te - 1].Text, innerAlias = null;
            k = te;
            if (At(g, k, "AS")) k++;
            if (k < g.Count && IsName(g[k])) { innerAlias = g[k].ToString(); innerName = g[k].Text; k++; }
            if (!At(g, k, "WHERE")) return false;
            k++;
            int le = NameEnd(g, k);
            if (le <= k || le >= g.Count || !g[le].IsOp("=")) return false;
            int re = NameEnd(g, le + 1);
            if (re <= le + 1 || re != g.Count) return false;
            bool leftInner = IsInnerSide(g, k, le, innerName), rightInner = IsInnerSide(g, le + 1, re, innerName);
            if (leftInner == rightInner) return false;
            int ks = leftInner ? k : le + 1, ke = leftInner ? le : re;
            string keyExpr = TSqlNode.Join(g, ks, ke), keyCol = g[ke - 1].Text;
            string outer = leftInner ? TSqlNode.Join(g, le + 1, re) : TSqlNode.Join(g, k, le);

            var sb = new StringBuilder();
            sb.Append(l[i].IsWord("CROSS") ? "INNER JOIN" : "LEFT JOIN");
            sb.Append(" (SELECT ").Append(keyExpr).Append(" AS ").Append(Quote(keyCol));
            for (int j = 0; j < items.Count; j++)
            {
                if (items[j].Value.Equals(keyCol, StringComparison.OrdinalIgnoreCase))
                {
                    if (itemCols[j].Equals(keyCol, StringComparison.OrdinalIgnoreCase)) continue;
                    return false;
                }
                // Each column takes its own MIN over the key's group, while SQL Server's TOP 1
                // returns every column from one row. With several inner rows per key, the joined
                // values can come from different rows.
                sb.Append(", MIN(").Append(items[j].Key).Append(") AS ").Append(Quote(items[j].Value));
            }
            sb.Append(" FROM ").Append(table);
            if (innerAlias != null) sb.Append(' ').Append(innerAlias);
            sb.Append(" GROUP BY ").Append(keyExpr).Append(") ").Append(alias);
            sb.Append(" ON ").Append(alias).Append('.').Append(Quote(keyCol)).Append(" = ").Append(outer);

            var repl = TSqlTokenizer.Parse(sb.ToString(), Problems).Kids;
            repl[0].Pre = l[i].Pre;
            l.RemoveRange(i, q + 1 - i);
            l.InsertRange(i, repl);
            return true;
        }

        static bool IsInnerSide(List<TSqlNode> g, int s, int e, string innerName)
        {
            if (e - s == 1) return true;   // unqualified names are the inner table's
            return g[e - 3].Text.Equals(innerName, StringComparison.OrdinalIgnoreCase);
        }

        static string Quote(string name)
        {
            return "`" + name.Replace("`", "``") + "`";
        }

        static bool At(List<TSqlNode> l, int i, string word)
        {
            return i < l.Count && l[i].IsWord(word);
        }

        // ---------------------------------------------------------------- tables and aliases

        void CollectTables(List<TSqlNode> l)
        {
            foreach (var n in l)
                if (n.Kind == NodeKind.Group) CollectTables(n.Kids);
            for (int i = 0; i < l.Count; i++)
            {
                var n = l[i];
                if (!(n.IsWord("FROM") || n.IsWord("JOIN") || n.IsWord("UPDATE") || n.IsWord("INTO"))) continue;
                int p = i + 1;
                while (p < l.Count)
                {
                    string table = null;
                    if (l[p].Kind == NodeKind.Group) p++;
                    else
                    {
                        int e = NameEnd(l, p);
                        if (e <= p) break;
                        table = l[e - 1].Text;
                        tables.Add(table);
                        AddAlias(table, table);
                        p = e;
                    }
                    if (At(l, p, "AS")) p++;
                    if (p < l.Count && IsName(l[p]) && !(p + 1 < l.Count && l[p + 1].Kind == NodeKind.Group))
                    {
                        AddAlias(l[p].Text, table);
                        p++;
                    }
                    if (n.IsWord("FROM") && p < l.Count && l[p].IsOp(",")) { p++; continue; }
                    break;
                }
            }
        }

        void AddAlias(string alias, string table)
        {
            string seen;
            if (aliases.TryGetValue(alias, out seen) && !string.Equals(seen, table, StringComparison.OrdinalIgnoreCase))
                aliases[alias] = null;
            else
                aliases[alias] = table;
        }

        SchemaInfo Schema()
        {
            if (!schemaTried)
            {
                schemaTried = true;
                if (schemaSource != null) schema = schemaSource(tables);
            }
            return schema;
        }

        ColKind ColumnKind(string qualifier, string column)
        {
            var s = Schema();
            if (s == null || column == "*") return ColKind.Unknown;
            if (qualifier != null)
            {
                string t;
                if (aliases.TryGetValue(qualifier, out t) && t != null && s.Tables.ContainsKey(t)) return s.Lookup(t, column);
                return s.Lookup(null, column);
            }
            var found = ColKind.Unknown;
            bool any = false, anyKnownTable = false;
            foreach (var t in tables)
            {
                Dictionary<string, ColKind> cols;
                if (!s.Tables.TryGetValue(t, out cols)) continue;
                anyKnownTable = true;
                ColKind k;
                if (!cols.TryGetValue(column, out k)) continue;
                if (!any) { found = k; any = true; }
                else if (found != k) return ColKind.Unknown;
            }
            if (any) return found;
            return anyKnownTable ? ColKind.Unknown : s.Lookup(null, column);
        }

        // ---------------------------------------------------------------- per-group passes

        void Process(List<TSqlNode> l, bool afterIn)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (l[i].Kind == NodeKind.Group)
                {
                    bool inList = i > 0 && (l[i - 1].IsWord("IN") || l[i - 1].IsWord("ANY") || l[i - 1].IsWord("SOME") || l[i - 1].IsWord("ALL"));
                    Process(l[i].Kids, inList);
                }
            }
            Functions(l);
            Expressions(l);
            Literals(l);
            Paging(l, afterIn);
            SelectStar(l);
        }

        // ---------------------------------------------------------------- pass 4: functions

        void Functions(List<TSqlNode> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                var n = l[i];
                if (n.Kind == NodeKind.Param)
                {
                    // LAST_INSERT_ID() gives the id of the first row of a multi-row insert, while
                    // SQL Server's @@IDENTITY gives the last. After a SELECT, ROW_COUNT() is -1,
                    // while @@ROWCOUNT is the number of rows returned.
                    if (n.Text.Equals("@@IDENTITY", StringComparison.OrdinalIgnoreCase)) l[i] = WithPre(TSqlNode.Raw("LAST_INSERT_ID()", integer: true), n.Pre);
                    else if (n.Text.Equals("@@ROWCOUNT", StringComparison.OrdinalIgnoreCase)) l[i] = WithPre(TSqlNode.Raw("ROW_COUNT()", integer: true), n.Pre);
                    continue;
                }
                if (n.Kind != NodeKind.Word || i + 1 >= l.Count || l[i + 1].Kind != NodeKind.Group || !IsFunctionName(n.Text)) continue;
                if (i > 0 && l[i - 1].IsOp(".")) continue;
                var g = l[i + 1];
                var r = RewriteCall(n.Upper, g);
                if (r != null)
                {
                    l[i] = WithPre(r, n.Pre);
                    l.RemoveAt(i + 1);
                }
                else
                {
                    g.Pre = "";   // MariaDB wants no space between a function name and '('
                }
            }
        }

        static TSqlNode WithPre(TSqlNode n, string pre)
        {
            n.Pre = pre;
            return n;
        }

        TSqlNode RewriteCall(string name, TSqlNode g)
        {
            var args = SplitArgs(g.Kids);
            switch (name)
            {
                case "ISNULL":
                    if (args.Count != 2) break;
                    // IFNULL takes its result type from both arguments. SQL Server's ISNULL
                    // returns the type of the first argument and can truncate a longer replacement
                    // to fit it.
                    return TSqlNode.Raw("IFNULL" + g, ExprStringy(args[0]) || ExprStringy(args[1]), ExprDate(args[0]),
                        ExprInteger(args[0]) && ExprInteger(args[1]));
                case "GETDATE":
                case "SYSDATETIME":
                    // NOW() without a precision has whole seconds, while GETDATE() and
                    // SYSDATETIME() in SQL Server keep fractions of a second.
                    return TSqlNode.Raw("NOW()", dateTime: true);
                case "GETUTCDATE":
                case "SYSUTCDATETIME":
                    return TSqlNode.Raw("UTC_TIMESTAMP()", dateTime: true);
                case "DATEDIFF":
                case "DATEDIFF_BIG":
                    return DateDiff(args);
                case "DATEADD":
                    return DateAdd(args);
                case "DATEPART":
                    return DatePart(args);
                case "CONVERT":
                case "TRY_CONVERT":
                    return Convert(args);
                case "CAST":
                case "TRY_CAST":
                    return Cast(g.Kids);
                case "LEN":
                    if (args.Count != 1) break;
                    return TSqlNode.Raw("CHAR_LENGTH(RTRIM(" + Text(args[0]) + "))", integer: true);
                case "DATALENGTH":
                    // LENGTH counts bytes in the value's character set, while SQL Server counts
                    // two bytes per UTF-16 unit for nvarchar. N'abc' gives 6 there, but 'abc' in
                    // UTF-8 gives 3 here.
                    return TSqlNode.Raw("LENGTH" + g, integer: true);
                case "ISNUMERIC":
                    if (args.Count != 1) break;
                    // The pattern accepts only plain decimal and exponent notation. SQL Server's
                    // ISNUMERIC also returns 1 for currency signs such as '$'.
                    return TSqlNode.Raw("IFNULL((" + Text(args[0]) + ") REGEXP '" + NumericPattern + "', 0)", integer: true);
                case "CONCAT":
                    return TSqlNode.Raw("CONCAT_WS(''" + string.Concat(args.Select(a => ", " + Text(a))) + ")", stringy: true);
                case "IIF":
                    if (args.Count != 3) break;
                    return TSqlNode.Raw("IF" + g, ExprStringy(args[1]) || ExprStringy(args[2]), ExprDate(args[1]),
                        ExprInteger(args[1]) && ExprInteger(args[2]));
                case "CHARINDEX":
                    return TSqlNode.Raw("LOCATE" + g, integer: true);
                case "NEWID":
                    // UUID() gives the text in lower case, while SQL Server converts a
                    // uniqueidentifier to upper-case text.
                    return TSqlNode.Raw("UUID()", stringy: true);
                case "STUFF":
                    // INSERT returns the string unchanged when the start position lies outside it,
                    // while STUFF returns NULL there.
                    return TSqlNode.Raw("INSERT" + g, stringy: true);
                case "SCOPE_IDENTITY":
                    // With no insert yet on the connection, LAST_INSERT_ID() is 0, where
                    // SCOPE_IDENTITY() is NULL.
                    return TSqlNode.Raw("LAST_INSERT_ID()", integer: true);
                case "REPLICATE":
                    return TSqlNode.Raw("REPEAT" + g, stringy: true);
                case "COUNT_BIG":
                    return TSqlNode.Raw("COUNT" + g, integer: true);
                case "SQUARE":
                    if (args.Count != 1) break;
                    return TSqlNode.Raw("POW(" + Text(args[0]) + ", 2)");
                case "EOMONTH":
                    if (args.Count != 1) break;
                    return TSqlNode.Raw("LAST_DAY(" + Text(args[0]) + ")", dateTime: true);
                case "ROUND":
                    if (args.Count != 3) return null;
                    return TSqlNode.Raw((Text(args[2]) == "0" ? "ROUND(" : "TRUNCATE(") + Text(args[0]) + ", " + Text(args[1]) + ")");
                case "CHOOSE":
                    return TSqlNode.Raw("ELT" + g);
                case "STRING_AGG":
                    if (args.Count != 2) break;
                    return TSqlNode.Raw("GROUP_CONCAT(" + Text(args[0]) + " SEPARATOR " + Text(args[1]) + ")", stringy: true);
                case "PATINDEX":
                case "DATENAME":
                case "FORMAT":
                case "STR":
                case "IDENT_CURRENT":
                case "OBJECT_ID":
                case "DATEFROMPARTS":
                case "TRY_PARSE":
                case "PARSE":
                case "DB_NAME":
                    Problems.Add("T-SQL function " + name + "() is not rewritten");
                    return null;
                default:
                    return null;
            }
            Problems.Add(name + "() with an unexpected number of arguments");
            return null;
        }

        static List<List<TSqlNode>> SplitArgs(List<TSqlNode> kids)
        {
            var args = new List<List<TSqlNode>>();
            var cur = new List<TSqlNode>();
            foreach (var k in kids)
            {
                if (k.IsOp(",")) { args.Add(cur); cur = new List<TSqlNode>(); }
                else cur.Add(k);
            }
            if (cur.Count > 0 || args.Count > 0) args.Add(cur);
            return args;
        }

        static string Text(List<TSqlNode> nodes)
        {
            return TSqlNode.Join(nodes).Trim();
        }

        // Date part names of DATEDIFF/DATEADD/DATEPART, normalised.
        static string Unit(List<TSqlNode> arg)
        {
            if (arg.Count != 1 || (arg[0].Kind != NodeKind.Word && arg[0].Kind != NodeKind.QIdent)) return null;
            switch (arg[0].Text.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "dayofyear";
                case "day": case "dd": case "d": return "day";
                case "week": case "wk": case "ww": return "week";
                case "weekday": case "dw": case "w": return "weekday";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                case "millisecond": case "ms": return "millisecond";
                default: return null;
            }
        }

        // A date argument, parenthesised; T-SQL reads 'YYYY' as Jan 1 and '' as 1900-01-01.
        string DateArg(List<TSqlNode> arg)
        {
            if (arg.Count == 1 && arg[0].Kind == NodeKind.Str)
            {
                string s = arg[0].Text;
                if (s == "''") return "'1900-01-01'";
                if (Regex.IsMatch(s, @"^'\d{4}'$")) return s.Substring(0, 5) + "-01-01'";
                return UsDateToIso(s) ?? s;
            }
            string text = Text(arg);
            int e = OperandEnd(arg, 0);
            if (e == arg.Count && IsName(arg[0]) && NameKind(arg, 0, e) == ColKind.String)
                return "IF(" + text + " = '', '1900-01-01', " + text + ")";
            return e == arg.Count ? text : "(" + text + ")";
        }

        TSqlNode DateDiff(List<List<TSqlNode>> args)
        {
            if (args.Count != 3) { Problems.Add("DATEDIFF with " + args.Count + " arguments"); return null; }
            string unit = Unit(args[0]);
            string a = DateArg(args[1]), b = DateArg(args[2]);
            string r;
            switch (unit)
            {
                case "day": case "dayofyear": case "weekday":
                    r = "DATEDIFF(" + b + ", " + a + ")"; break;
                case "month":
                    r = "((YEAR(" + b + ") - YEAR(" + a + ")) * 12 + MONTH(" + b + ") - MONTH(" + a + "))"; break;
                case "year":
                    r = "(YEAR(" + b + ") - YEAR(" + a + "))"; break;
                case "quarter":
                    r = "((YEAR(" + b + ") - YEAR(" + a + ")) * 4 + QUARTER(" + b + ") - QUARTER(" + a + "))"; break;
                case "week":
                    r = "((TO_DAYS(" + b + ") - 1) DIV 7 - (TO_DAYS(" + a + ") - 1) DIV 7)"; break;
                case "hour":
                    r = TruncDiff("HOUR", "%Y-%m-%d %H:00:00", a, b); break;
                case "minute":
                    r = TruncDiff("MINUTE", "%Y-%m-%d %H:%i:00", a, b); break;
                case "second":
                    r = TruncDiff("SECOND", "%Y-%m-%d %H:%i:%s", a, b); break;
                case "millisecond":
                    // Elapsed microseconds divided by 1000 count whole milliseconds passed, while
                    // SQL Server counts millisecond boundaries crossed. From .0009 to .0011
                    // seconds this gives 0 and SQL Server gives 1.
                    r = "(TIMESTAMPDIFF(MICROSECOND, " + a + ", " + b + ") DIV 1000)"; break;
                default:
                    Problems.Add("DATEDIFF unit " + Text(args[0]) + " is not rewritten");
                    return null;
            }
            return TSqlNode.Raw(r, integer: true);
        }

        static string TruncDiff(string unit, string fmt, string a, string b)
        {
            return "TIMESTAMPDIFF(" + unit + ", DATE_FORMAT(" + a + ", '" + fmt + "'), DATE_FORMAT(" + b + ", '" + fmt + "'))";
        }

        TSqlNode DateAdd(List<List<TSqlNode>> args)
        {
            if (args.Count != 3) { Problems.Add("DATEADD with " + args.Count + " arguments"); return null; }
            string unit = Unit(args[0]), n = Text(args[1]), d = DateArg(args[2]);
            switch (unit)
            {
                case "year": case "quarter": case "month": case "week": case "day": case "hour": case "minute": case "second":
                    break;
                case "dayofyear": case "weekday":
                    unit = "day"; break;
                case "millisecond":
                    unit = "microsecond"; n = "(" + n + ") * 1000"; break;
                default:
                    Problems.Add("DATEADD unit " + Text(args[0]) + " is not rewritten");
                    return null;
            }
            return TSqlNode.Raw("TIMESTAMPADD(" + unit.ToUpperInvariant() + ", " + n + ", " + d + ")", dateTime: true);
        }

        TSqlNode DatePart(List<List<TSqlNode>> args)
        {
            if (args.Count != 2) { Problems.Add("DATEPART with " + args.Count + " arguments"); return null; }
            string d = DateArg(args[1]), r;
            switch (Unit(args[0]))
            {
                case "year": r = "YEAR(" + d + ")"; break;
                case "quarter": r = "QUARTER(" + d + ")"; break;
                case "month": r = "MONTH(" + d + ")"; break;
                case "dayofyear": r = "DAYOFYEAR(" + d + ")"; break;
                case "day": r = "DAYOFMONTH(" + d + ")"; break;
                // Weeks here start on Sunday, with week 1 holding January 1, and DAYOFWEEK counts
                // Sunday as 1. Both match SQL Server only under the default DATEFIRST 7. When
                // January 1 is a Saturday, January 2 gives (2 + 7 - 2) DIV 7 + 1 = 2.
                case "week": r = "((DAYOFYEAR(" + d + ") + DAYOFWEEK(MAKEDATE(YEAR(" + d + "), 1)) - 2) DIV 7 + 1)"; break;
                case "weekday": r = "DAYOFWEEK(" + d + ")"; break;
                case "hour": r = "HOUR(" + d + ")"; break;
                case "minute": r = "MINUTE(" + d + ")"; break;
                case "second": r = "SECOND(" + d + ")"; break;
                case "millisecond": r = "(MICROSECOND(" + d + ") DIV 1000)"; break;
                default:
                    Problems.Add("DATEPART unit " + Text(args[0]) + " is not rewritten");
                    return null;
            }
            return TSqlNode.Raw(r, integer: true);
        }

        // Target type of CONVERT/CAST: name in lower case, and the text inside its parentheses.
        static bool ParseType(List<TSqlNode> t, out string name, out string size)
        {
            name = null;
            size = null;
            if (t.Count == 0 || t.Count > 2 || (t[0].Kind != NodeKind.Word && t[0].Kind != NodeKind.QIdent)) return false;
            name = t[0].Text.ToLowerInvariant();
            if (t.Count == 2)
            {
                if (t[1].Kind != NodeKind.Group) return false;
                size = TSqlNode.Join(t[1].Kids).Trim();
            }
            return true;
        }

        static bool IsCharType(string name)
        {
            switch (name)
            {
                case "varchar": case "nvarchar": case "char": case "nchar": case "text": case "ntext": case "sysname":
                    return true;
            }
            return false;
        }

        // CHAR(n) for a char target; T-SQL's default length in CAST/CONVERT is 30.
        static string CharTarget(string size)
        {
            if (size == null) return "CHAR(30)";
            if (size.Equals("max", StringComparison.OrdinalIgnoreCase)) return "CHAR";
            return "CHAR(" + size + ")";
        }

        // MariaDB CAST target for a T-SQL type (not a char type).
        static string MapType(string name, string size, out ColKind kind)
        {
            kind = ColKind.Other;
            switch (name)
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint":
                    // SIGNED is a 64-bit cast for every integer type. A value outside the int,
                    // smallint or tinyint range therefore comes through here, where SQL Server
                    // raises an overflow error.
                    kind = ColKind.Int; return "SIGNED";
                case "bit":
                    // UNSIGNED keeps the number, while SQL Server's bit turns any nonzero value
                    // into 1. CAST(5 AS bit) is 1 there and 5 here, and -1 wraps to
                    // 18446744073709551615 here.
                    kind = ColKind.Int; return "UNSIGNED";
                case "float":
                    return "DOUBLE";
                case "real":
                    return "FLOAT";
                case "decimal": case "numeric": case "dec":
                    return "DECIMAL(" + (size ?? "18,0") + ")";
                case "money":
                    return "DECIMAL(19,4)";
                case "smallmoney":
                    return "DECIMAL(10,4)";
                case "datetime": case "datetime2": case "smalldatetime": case "datetimeoffset":
                    // DATETIME here has whole seconds, so the fractions that SQL Server keeps in
                    // datetime and datetime2 are lost. smalldatetime is not rounded to minutes,
                    // and datetimeoffset loses its offset.
                    kind = ColKind.DateTime; return "DATETIME";
                case "date":
                    kind = ColKind.DateTime; return "DATE";
                case "time":
                    return "TIME";
                case "uniqueidentifier":
                    // CHAR(36) accepts any text, while SQL Server raises an error on a string that
                    // is not a valid uniqueidentifier.
                    kind = ColKind.String; return "CHAR(36)";
                case "binary": case "varbinary":
                    // Without a size, BINARY keeps the whole value, while SQL Server's CAST and
                    // CONVERT to binary default to a length of 30.
                    return size == null || size.Equals("max", StringComparison.OrdinalIgnoreCase) ? "BINARY" : "BINARY(" + size + ")";
            }
            return null;
        }

        static TSqlNode CastNode(string x, string target, ColKind kind)
        {
            return TSqlNode.Raw("CAST(" + x + " AS " + target + ")", kind == ColKind.String, kind == ColKind.DateTime, kind == ColKind.Int);
        }

        // T-SQL date styles for CONVERT to a char type: DATE_FORMAT pattern and result length.
        static bool DateStyle(string style, out string fmt, out int length)
        {
            length = 10;
            switch (style)
            {
                case "20": case "120": fmt = "%Y-%m-%d %H:%i:%s"; length = 19; return true;
                case "21": case "121": case "25": fmt = "%Y-%m-%d %H:%i:%s.%f"; length = 23; return true;
                // Style 126 here never shows fractional seconds, while SQL Server appends .mmm
                // when the milliseconds are not zero.
                case "126": fmt = "%Y-%m-%dT%H:%i:%s"; length = 19; return true;
                case "23": fmt = "%Y-%m-%d"; return true;
                case "112": fmt = "%Y%m%d"; length = 8; return true;
                case "12": fmt = "%y%m%d"; length = 6; return true;
                case "111": fmt = "%Y/%m/%d"; return true;
                case "11": fmt = "%y/%m/%d"; length = 8; return true;
                case "101": fmt = "%m/%d/%Y"; return true;
                case "1": fmt = "%m/%d/%y"; length = 8; return true;
                case "102": fmt = "%Y.%m.%d"; return true;
                case "103": fmt = "%d/%m/%Y"; return true;
                case "104": fmt = "%d.%m.%Y"; return true;
                case "105": fmt = "%d-%m-%Y"; return true;
                case "110": fmt = "%m-%d-%Y"; return true;
                case "8": case "108": case "24": fmt = "%H:%i:%s"; length = 8; return true;
            }
            fmt = null;
            return false;
        }

        TSqlNode Convert(List<List<TSqlNode>> args)
        {
            string name, size;
            if (args.Count < 2 || args.Count > 3 || !ParseType(args[0], out name, out size))
            {
                Problems.Add("CONVERT of an unexpected shape");
                return null;
            }
            var x = args[1];
            string xs = Text(x), style = args.Count == 3 ? Text(args[2]) : null;
            if (IsCharType(name))
            {
                int len;
                bool limited = size != null && int.TryParse(size, out len);
                int max = limited ? int.Parse(size) : (size == null ? 30 : int.MaxValue);
                // T-SQL ignores the style when the source is already a string.
                if (style != null && !ExprStringy(x))
                {
                    string fmt;
                    int flen;
                    if (DateStyle(style, out fmt, out flen))
                    {
                        string e = "DATE_FORMAT(" + xs + ", '" + fmt + "')";
                        if (fmt.EndsWith("%f")) e = "LEFT(" + e + ", 23)";
                        if (max < flen) e = "LEFT(" + e + ", " + max + ")";
                        return TSqlNode.Raw(e, stringy: true);
                    }
                    if (style != "0" && style != "100") Problems.Add("CONVERT style " + style + " is not rewritten");
                }
                if ((style == null || style == "0" || style == "100") && ExprDate(x))
                {
                    // T-SQL default: 'mon dd yyyy hh:miAM'
                    string e = "CONCAT(DATE_FORMAT(" + xs + ", '%b '), LPAD(DAY(" + xs + "), 2, ' '), DATE_FORMAT(" + xs +
                               ", ' %Y '), LPAD(DATE_FORMAT(" + xs + ", '%l'), 2, ' '), DATE_FORMAT(" + xs + ", ':%i%p'))";
                    if (max < 19) e = "LEFT(" + e + ", " + max + ")";
                    return TSqlNode.Raw(e, stringy: true);
                }
                return CastNode(xs, CharTarget(size), ColKind.String);
            }
            ColKind kind;
            string target = MapType(name, size, out kind);
            if (target == null)
            {
                Problems.Add("CONVERT to type " + name + " is not rewritten");
                return null;
            }
            return CastNode(xs, target, kind);
        }

        TSqlNode Cast(List<TSqlNode> kids)
        {
            int at = -1;
            for (int i = 0; i < kids.Count; i++)
                if (kids[i].IsWord("AS")) at = i;
            string name, size;
            if (at < 1 || !ParseType(kids.GetRange(at + 1, kids.Count - at - 1), out name, out size))
            {
                Problems.Add("CAST of an unexpected shape");
                return null;
            }
            string xs = TSqlNode.Join(kids, 0, at).Trim();
            if (IsCharType(name)) return CastNode(xs, CharTarget(size), ColKind.String);
            ColKind kind;
            string target = MapType(name, size, out kind);
            if (target == null)
            {
                Problems.Add("CAST to type " + name + " is not rewritten");
                return null;
            }
            return CastNode(xs, target, kind);
        }

        // ---------------------------------------------------------------- passes 5-7: + and / in expressions

        sealed class Term
        {
            public int Start, End;
            public readonly List<int[]> Operands = new List<int[]>();  // [start, end)
            public readonly List<int> MulOps = new List<int>();        // indexes of * / % DIV between operands
            public bool Single { get { return Operands.Count == 1 && Operands[0][0] == Start; } }
        }

        sealed class Expr
        {
            public int Start, End;
            public readonly List<Term> Terms = new List<Term>();
            public readonly List<int> Ops = new List<int>();            // indexes of + and - between terms
        }

        static bool IsName(TSqlNode n)
        {
            return n.Kind == NodeKind.QIdent || (n.Kind == NodeKind.Word && !Keywords.Contains(n.Text));
        }

        static bool IsFunctionName(string w)
        {
            return !Keywords.Contains(w) || FunctionKeywords.Contains(w);
        }

        // End of a dotted name a.b.c starting at k (k itself when there is none).
        static int NameEnd(List<TSqlNode> l, int k)
        {
            if (k >= l.Count || !IsName(l[k])) return k;
            int e = k + 1;
            while (e + 1 < l.Count && l[e].IsOp(".") && (IsName(l[e + 1]) || l[e + 1].IsOp("*"))) e += 2;
            return e;
        }

        // End of one operand (literal, parameter, name, call, group) starting at i, or -1.
        static int OperandEnd(List<TSqlNode> l, int i)
        {
            if (i >= l.Count) return -1;
            var n = l[i];
            switch (n.Kind)
            {
                case NodeKind.Str: case NodeKind.Num: case NodeKind.Param: case NodeKind.Raw: case NodeKind.Group:
                    return i + 1;
                case NodeKind.Word:
                    if (n.IsWord("NULL") || n.IsWord("TRUE") || n.IsWord("FALSE") || n.IsWord("CURRENT_TIMESTAMP")) return i + 1;
                    if (i + 1 < l.Count && l[i + 1].Kind == NodeKind.Group && IsFunctionName(n.Text)) return i + 2;
                    if (Keywords.Contains(n.Text)) return -1;
                    break;
                case NodeKind.QIdent:
                    break;
                default:
                    return -1;
            }
            return NameEnd(l, i);
        }

        static bool IsMulOp(TSqlNode n)
        {
            return n.IsOp("*") || n.IsOp("/") || n.IsOp("%") || n.IsWord("DIV") || n.IsWord("MOD");
        }

        static bool IsUnary(TSqlNode n)
        {
            return n.IsOp("-") || n.IsOp("+") || n.IsOp("~");
        }

        static Term ParseTerm(List<TSqlNode> l, int j)
        {
            var t = new Term { Start = j };
            int k = j;
            while (k < l.Count && IsUnary(l[k])) k++;
            int e = OperandEnd(l, k);
            if (e < 0) return null;
            t.Operands.Add(new[] { k, e });
            while (e < l.Count && IsMulOp(l[e]))
            {
                int k2 = e + 1;
                while (k2 < l.Count && IsUnary(l[k2])) k2++;
                int e2 = OperandEnd(l, k2);
                if (e2 < 0) break;
                t.MulOps.Add(e);
                t.Operands.Add(new[] { k2, e2 });
                e = e2;
            }
            t.End = e;
            return t;
        }

        static Expr ParseExpr(List<TSqlNode> l, int i)
        {
            var x = new Expr { Start = i, End = i };
            int j = i;
            while (true)
            {
                var t = ParseTerm(l, j);
                if (t == null)
                {
                    if (x.Terms.Count == 0) return null;
                    x.Ops.RemoveAt(x.Ops.Count - 1);
                    break;
                }
                x.Terms.Add(t);
                x.End = t.End;
                if (t.End < l.Count && (l[t.End].IsOp("+") || l[t.End].IsOp("-")))
                {
                    x.Ops.Add(t.End);
                    j = t.End + 1;
                    continue;
                }
                break;
            }
            return x;
        }

        void Expressions(List<TSqlNode> l)
        {
            int i = 0;
            while (i < l.Count)
            {
                var x = ParseExpr(l, i);
                if (x == null) { i++; continue; }
                if (l[i].IsOp("+") && i > 0 && l[i - 1].IsWord("END"))
                    Problems.Add("'+' after CASE ... END is not rewritten");
                if (x.End + 1 < l.Count && l[x.End].IsOp("+") && l[x.End + 1].IsWord("CASE"))
                    Problems.Add("'+' before CASE ... END is not rewritten");
                i = Math.Max(HandleExpr(l, x), i + 1);
            }
        }

        // Applies date arithmetic, integer division and string concatenation to one expression.
        // Returns the index just after it.
        int HandleExpr(List<TSqlNode> l, Expr x)
        {
            if (x.Terms.Count == 1 && x.Terms[0].Operands.Count == 1) return x.End;

            // Integer division: a / b -> a DIV b when both sides are integers.
            foreach (var t in x.Terms)
            {
                if (t.MulOps.Count == 0) continue;
                bool intSoFar = OpInteger(l, t.Operands[0]);
                for (int m = 0; m < t.MulOps.Count; m++)
                {
                    int op = t.MulOps[m];
                    bool rInt = OpInteger(l, t.Operands[m + 1]);
                    if (l[op].IsOp("/"))
                    {
                        if (intSoFar && rInt)
                        {
                            l[op] = new TSqlNode { Kind = NodeKind.Word, Text = "DIV", Pre = " " };
                            if (l[op + 1].Pre.Length == 0) l[op + 1].Pre = " ";
                        }
                        else intSoFar = false;
                    }
                    else intSoFar = intSoFar && rInt;
                }
            }
            if (x.Ops.Count == 0) return x.End;

            // Date arithmetic: <datetime> +/- n means days in T-SQL.
            var first = x.Terms[0];
            if (first.Single && OpDate(l, first.Operands[0]))
            {
                for (int m = 0; m < x.Ops.Count; m++)
                {
                    var t = x.Terms[m + 1];
                    var n = l[t.Start];
                    if (t.Single && (n.Kind == NodeKind.Num || (n.Kind == NodeKind.Param && ParamKind(n.Text) == ColKind.Int)))
                    {
                        bool fraction = n.Kind == NodeKind.Num && (n.Text.Contains(".") || n.Text.Contains("e") || n.Text.Contains("E"));
                        l[t.Start] = WithPre(TSqlNode.Raw(fraction ? "INTERVAL " + n.Text + " * 86400 SECOND" : "INTERVAL " + n.Text + " DAY"), n.Pre);
                    }
                    else Problems.Add("datetime arithmetic not rewritten: " + TSqlNode.Join(l, x.Start, x.End));
                }
                return x.End;
            }

            // String concatenation: a + 'b' + c -> CONCAT(a, 'b', c). As in T-SQL, one numeric
            // operand makes it an addition (the strings are converted to numbers).
            bool anyPlus = x.Ops.Any(o => l[o].IsOp("+")), anyMinus = x.Ops.Any(o => l[o].IsOp("-"));
            if (!anyPlus) return x.End;
            bool stringy = x.Terms.Any(t => t.Single && OpStringy(l, t.Operands[0]));
            if (stringy && x.Terms.Any(t => !t.Single || OpNumeric(l, t.Operands[0]))) return x.End;
            if (stringy)
            {
                if (anyMinus)
                {
                    Problems.Add("'+' string concatenation mixed with '-' is not rewritten");
                    return x.End;
                }
                var parts = x.Terms.Select(t => TSqlNode.Join(l, t.Start, t.End).Trim());
                var r = WithPre(TSqlNode.Raw("CONCAT(" + string.Join(", ", parts) + ")", stringy: true), l[x.Start].Pre);
                l.RemoveRange(x.Start, x.End - x.Start);
                l.Insert(x.Start, r);
                return x.Start + 1;
            }
            foreach (var t in x.Terms)
            {
                if (t.Single && IsName(l[t.Start]) && OperandEnd(l, t.Start) == NameEnd(l, t.Start)
                    && NameKind(l, t.Start, t.End) == ColKind.Unknown)
                {
                    Problems.Add("'+' with an operand of unknown type (kept as addition): " + TSqlNode.Join(l, x.Start, x.End));
                    break;
                }
            }
            return x.End;
        }

        ColKind NameKind(List<TSqlNode> l, int s, int e)
        {
            if (e - s >= 3) return ColumnKind(l[e - 3].Text, l[e - 1].Text);
            return ColumnKind(null, l[e - 1].Text);
        }

        ColKind ParamKind(string marker)
        {
            object v = paramValue == null ? null : paramValue(marker);
            if (v == null || v is DBNull) return ColKind.Unknown;
            if (v is string || v is char || v is Guid) return ColKind.String;
            if (v is DateTime || v is DateTimeOffset) return ColKind.DateTime;
            if (v is int || v is long || v is short || v is byte || v is sbyte || v is uint || v is ulong || v is ushort || v is bool || v is Enum)
                return ColKind.Int;
            if (v is decimal || v is double || v is float)
                return ColKind.Number;
            return ColKind.Other;
        }

        // Function name of an operand that is a call, else null.
        static string CallName(List<TSqlNode> l, int s, int e)
        {
            if (e - s == 2 && l[s].Kind == NodeKind.Word && l[s + 1].Kind == NodeKind.Group) return l[s].Text;
            return null;
        }

        bool OpStringy(List<TSqlNode> l, int[] op)
        {
            int s = op[0], e = op[1];
            var n = l[s];
            if (e - s == 1)
            {
                switch (n.Kind)
                {
                    case NodeKind.Str: return true;
                    case NodeKind.Raw: return n.Stringy;
                    case NodeKind.Param: return ParamKind(n.Text) == ColKind.String;
                    case NodeKind.Group: return ExprStringy(n.Kids);
                    case NodeKind.Num: return false;
                }
            }
            string fn = CallName(l, s, e);
            if (fn != null)
            {
                if (StringFunctions.Contains(fn)) return true;
                if (!PassFunctions.Contains(fn)) return false;
                var args = SplitArgs(l[s + 1].Kids);
                bool isIf = fn.Equals("IF", StringComparison.OrdinalIgnoreCase) || fn.Equals("IIF", StringComparison.OrdinalIgnoreCase);
                return args.Skip(isIf ? 1 : 0).Any(ExprStringy);
            }
            return IsName(n) && NameKind(l, s, e) == ColKind.String;
        }

        bool OpDate(List<TSqlNode> l, int[] op)
        {
            int s = op[0], e = op[1];
            var n = l[s];
            if (e - s == 1)
            {
                switch (n.Kind)
                {
                    case NodeKind.Raw: return n.DateTime;
                    case NodeKind.Param: return ParamKind(n.Text) == ColKind.DateTime;
                    case NodeKind.Group: return ExprDate(n.Kids);
                    case NodeKind.Word: if (n.IsWord("CURRENT_TIMESTAMP")) return true; break;
                    case NodeKind.Str: case NodeKind.Num: return false;
                }
            }
            string fn = CallName(l, s, e);
            if (fn != null)
            {
                if (DateFunctions.Contains(fn)) return true;
                if (!PassFunctions.Contains(fn)) return false;
                var args = SplitArgs(l[s + 1].Kids);
                return args.Count > 0 && ExprDate(args[0]);
            }
            return IsName(n) && NameKind(l, s, e) == ColKind.DateTime;
        }

        bool OpInteger(List<TSqlNode> l, int[] op)
        {
            int s = op[0], e = op[1];
            var n = l[s];
            if (e - s == 1)
            {
                switch (n.Kind)
                {
                    case NodeKind.Num: return n.Text.All(char.IsDigit);
                    case NodeKind.Raw: return n.Integer;
                    case NodeKind.Param: return ParamKind(n.Text) == ColKind.Int;
                    case NodeKind.Group: return ExprInteger(n.Kids);
                    case NodeKind.Str: return false;
                }
            }
            string fn = CallName(l, s, e);
            if (fn != null)
            {
                if (IntFunctions.Contains(fn)) return true;
                if (!PassFunctions.Contains(fn)) return false;
                var args = SplitArgs(l[s + 1].Kids);
                bool isIf = fn.Equals("IF", StringComparison.OrdinalIgnoreCase) || fn.Equals("IIF", StringComparison.OrdinalIgnoreCase);
                var vals = args.Skip(isIf ? 1 : 0).ToList();
                return vals.Count > 0 && vals.All(ExprInteger);
            }
            return IsName(n) && NameKind(l, s, e) == ColKind.Int;
        }

        static readonly HashSet<string> NumberFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ROUND", "ABS", "SUM", "AVG", "FLOOR", "CEILING", "CEIL", "POWER", "POW", "SQRT", "PI", "SIN", "COS",
            "TAN", "ASIN", "ACOS", "ATAN", "ATN2", "ATAN2", "EXP", "LOG", "LOG10", "RAND", "TRUNCATE"
        };

        bool OpNumeric(List<TSqlNode> l, int[] op)
        {
            int s = op[0], e = op[1];
            var n = l[s];
            if (e - s == 1)
            {
                switch (n.Kind)
                {
                    case NodeKind.Num: return true;
                    case NodeKind.Raw: return n.Integer;
                    case NodeKind.Param: var k = ParamKind(n.Text); return k == ColKind.Int || k == ColKind.Number;
                    case NodeKind.Group: return ExprInteger(n.Kids);
                    case NodeKind.Str: return false;
                }
            }
            string fn = CallName(l, s, e);
            if (fn != null) return IntFunctions.Contains(fn) || NumberFunctions.Contains(fn);
            if (!IsName(n)) return false;
            var kind = NameKind(l, s, e);
            return kind == ColKind.Int || kind == ColKind.Number;
        }

        bool ExprStringy(List<TSqlNode> l)
        {
            if (l.Count == 0) return false;
            if (l[0].IsWord("CASE"))
            {
                for (int i = 1; i < l.Count - 1; i++)
                {
                    if (!l[i].IsWord("THEN") && !l[i].IsWord("ELSE")) continue;
                    var x = ParseExpr(l, i + 1);
                    if (x != null && x.Terms.Any(t => t.Single && OpStringy(l, t.Operands[0]))) return true;
                }
                return false;
            }
            int start = 0;
            if (l[0].IsWord("SELECT"))
            {
                start = 1;
                if (At(l, start, "DISTINCT")) start++;
            }
            var e = ParseExpr(l, start);
            return e != null && e.Terms.Any(t => t.Single && OpStringy(l, t.Operands[0]));
        }

        bool ExprDate(List<TSqlNode> l)
        {
            var x = ParseExpr(l, 0);
            return x != null && x.Terms[0].Single && OpDate(l, x.Terms[0].Operands[0]);
        }

        bool ExprInteger(List<TSqlNode> l)
        {
            var x = ParseExpr(l, 0);
            if (x == null || x.End != l.Count) return false;
            foreach (var t in x.Terms)
            {
                foreach (var m in t.MulOps)
                    if (l[m].IsOp("/")) return false;
                foreach (var op in t.Operands)
                    if (!OpInteger(l, op)) return false;
            }
            return true;
        }

        // ---------------------------------------------------------------- pass 8: literals

        static bool IsComparison(TSqlNode n)
        {
            return n.Kind == NodeKind.Op && (n.Text == "=" || n.Text == "<>" || n.Text == "!=" || n.Text == "<" ||
                                            n.Text == ">" || n.Text == "<=" || n.Text == ">=");
        }

        void Literals(List<TSqlNode> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                var n = l[i];
                if (n.Kind != NodeKind.Str) continue;
                var prev = i > 0 ? l[i - 1] : null;
                var next = i + 1 < l.Count ? l[i + 1] : null;
                bool eqPrev = prev != null && (prev.IsOp("=") || prev.IsOp("<>") || prev.IsOp("!="));
                bool eqNext = next != null && (next.IsOp("=") || next.IsOp("<>") || next.IsOp("!="));
                string lower = n.Text.ToLowerInvariant();
                if ((lower == "'true'" || lower == "'false'") && (eqPrev || eqNext))
                {
                    l[i] = new TSqlNode { Kind = NodeKind.Num, Text = lower == "'true'" ? "1" : "0", Pre = n.Pre };
                    continue;
                }
                if ((prev != null && (IsComparison(prev) || prev.IsWord("BETWEEN") || prev.IsWord("AND"))) || (next != null && IsComparison(next)))
                {
                    string iso = UsDateToIso(n.Text);
                    if (iso != null) n.Text = iso;
                }
                if (prev != null && prev.IsWord("LIKE") && n.Text.Contains("["))
                {
                    string pattern = LikeEscapes(n.Text);
                    if (pattern == null) continue;
                    if (next != null && next.IsWord("ESCAPE"))
                    {
                        Problems.Add("LIKE with T-SQL [..] escapes and its own ESCAPE clause is not rewritten");
                        continue;
                    }
                    n.Text = pattern;
                    l.Insert(i + 1, new TSqlNode { Kind = NodeKind.Word, Text = "ESCAPE", Pre = " " });
                    l.Insert(i + 2, new TSqlNode { Kind = NodeKind.Str, Text = "'!'", Pre = " " });
                    i += 2;
                }
            }
        }

        // T-SQL escapes [[] [%] [_] in a LIKE pattern -> '!' escapes; null when there are none.
        static string LikeEscapes(string literal)
        {
            var sb = new StringBuilder();
            bool changed = false;
            for (int i = 0; i < literal.Length; i++)
            {
                string three = i + 3 <= literal.Length ? literal.Substring(i, 3) : "";
                if (three == "[[]") { sb.Append('['); i += 2; changed = true; }
                else if (three == "[%]") { sb.Append("!%"); i += 2; changed = true; }
                else if (three == "[_]") { sb.Append("!_"); i += 2; changed = true; }
                else if (literal[i] == '!') sb.Append("!!");
                else sb.Append(literal[i]);
            }
            return changed ? sb.ToString() : null;
        }

        // 'M/d/yyyy h:mm:ss AM' (en-US or invariant DateTime.ToString()) -> 'yyyy-MM-dd HH:mm:ss'
        static string UsDateToIso(string literal)
        {
            var m = UsDate.Match(literal);
            if (!m.Success) return null;
            // The month is read first whatever the session's DATEFORMAT is. This matches SQL
            // Server only under mdy, the us_english default.
            int month = int.Parse(m.Groups[1].Value), day = int.Parse(m.Groups[2].Value);
            if (month > 12 || day > 31) return null;
            string date = m.Groups[3].Value + "-" + month.ToString("00") + "-" + day.ToString("00");
            if (!m.Groups[4].Success) return "'" + date + "'";
            int hour = int.Parse(m.Groups[4].Value);
            string ampm = m.Groups[7].Value.ToUpperInvariant();
            if (ampm == "PM" && hour < 12) hour += 12;
            if (ampm == "AM" && hour == 12) hour = 0;
            string sec = m.Groups[6].Success ? m.Groups[6].Value : "00";
            return "'" + date + " " + hour.ToString("00") + ":" + m.Groups[5].Value + ":" + sec + "'";
        }

        // ---------------------------------------------------------------- pass 9: TOP and paging

        // A TOP / OFFSET / FETCH count: a number or parameter, possibly in parentheses.
        static string LimitValue(List<TSqlNode> l, int k)
        {
            if (k >= l.Count) return null;
            var n = l[k];
            if (n.Kind == NodeKind.Group && n.Kids.Count == 1) n = n.Kids[0];
            return n.Kind == NodeKind.Num || n.Kind == NodeKind.Param ? n.Text : null;
        }

        void Paging(List<TSqlNode> l, bool afterIn)
        {
            bool limited = false;
            // OFFSET n ROWS [FETCH NEXT m ROWS ONLY] -> LIMIT m OFFSET n
            for (int i = 0; i < l.Count; i++)
            {
                if (!l[i].IsWord("OFFSET")) continue;
                string n = LimitValue(l, i + 1), m = null;
                int p = i + 2;
                if (n == null || !(At(l, p, "ROWS") || At(l, p, "ROW")))
                {
                    Problems.Add("OFFSET with an expression is not rewritten");
                    continue;
                }
                p++;
                if (At(l, p, "FETCH"))
                {
                    m = LimitValue(l, p + 2);
                    if (!(At(l, p + 1, "NEXT") || At(l, p + 1, "FIRST")) || m == null ||
                        !(At(l, p + 3, "ROWS") || At(l, p + 3, "ROW")) || !At(l, p + 4, "ONLY"))
                    {
                        Problems.Add("FETCH with an expression is not rewritten");
                        continue;
                    }
                    p += 5;
                }
                var r = WithPre(TSqlNode.Raw("LIMIT " + (m ?? "18446744073709551615") + " OFFSET " + n), l[i].Pre);
                l.RemoveRange(i, p - i);
                l.Insert(i, r);
                limited = true;
            }

            // [SELECT [DISTINCT] | UPDATE | DELETE] TOP n ... -> ... LIMIT n at the end of the query block
            for (int i = 0; i < l.Count; i++)
            {
                bool select = l[i].IsWord("SELECT");
                if (!select && !l[i].IsWord("UPDATE") && !l[i].IsWord("DELETE")) continue;
                int j = i + 1;
                if (select && (At(l, j, "DISTINCT") || At(l, j, "ALL"))) j++;
                if (!At(l, j, "TOP")) continue;
                string count = LimitValue(l, j + 1);
                if (count == null)
                {
                    Problems.Add("TOP with an expression is not rewritten");
                    continue;
                }
                int end = j + 2;
                bool percent = false;
                if (At(l, end, "PERCENT")) { percent = true; end++; }
                // Rows that tie with the last one on the ORDER BY columns are left out, while SQL
                // Server's WITH TIES returns them as well.
                if (At(l, end, "WITH") && At(l, end + 1, "TIES"))
                {
                    Problems.Add("TOP ... WITH TIES is rewritten as a plain LIMIT");
                    end += 2;
                }
                l.RemoveRange(j, end - j);
                if (percent)
                {
                    if (count != "100") Problems.Add("TOP " + count + " PERCENT is not rewritten");
                    continue;
                }
                int b = i + 1;
                while (b < l.Count && !l[b].IsOp(";") && !l[b].IsWord("UNION") && !l[b].IsWord("EXCEPT") && !l[b].IsWord("INTERSECT")) b++;
                var limit = WithPre(TSqlNode.Raw("LIMIT " + count), " ");
                bool inUnion = (b < l.Count && !l[b].IsOp(";")) || (i > 0 && (l[i - 1].IsWord("UNION") || l[i - 1].IsWord("ALL")));
                if (inUnion)
                {
                    // A member of a UNION takes its own LIMIT only inside parentheses.
                    var kids = l.GetRange(i, b - i);
                    kids.Add(limit);
                    var g = WithPre(TSqlNode.Group(kids), l[i].Pre);
                    l[i].Pre = "";
                    l.RemoveRange(i, b - i);
                    l.Insert(i, g);
                }
                else
                {
                    l.Insert(b, limit);
                    limited = true;
                }
            }

            // MariaDB rejects LIMIT directly inside IN (...): wrap it in a derived table.
            if (afterIn && limited)
            {
                string text = TSqlNode.Join(l);
                l.Clear();
                l.Add(TSqlNode.Raw("SELECT * FROM (" + text + ") AS tsql_limited"));
            }
        }

        // ---------------------------------------------------------------- SELECT x, * (T-SQL) -> SELECT x, t.*

        void SelectStar(List<TSqlNode> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                if (!l[i].IsWord("SELECT")) continue;
                int from = i + 1;
                while (from < l.Count && !l[from].IsWord("FROM") && !l[from].IsWord("SELECT") && !l[from].IsOp(";")) from++;
                for (int j = i + 2; j < from; j++)
                {
                    if (!l[j].IsOp("*") || !l[j - 1].IsOp(",") || !(j + 1 == from || l[j + 1].IsOp(","))) continue;
                    var refs = FromRefs(l, from);
                    if (refs.Count == 0)
                    {
                        Problems.Add("'*' after other select items without a FROM table");
                        continue;
                    }
                    l[j] = WithPre(TSqlNode.Raw(string.Join(", ", refs.Select(r => r + ".*"))), l[j].Pre);
                }
            }
        }

        // Names (alias, else table) of the table references of the FROM clause starting at 'from'.
        static List<string> FromRefs(List<TSqlNode> l, int from)
        {
            var refs = new List<string>();
            if (from >= l.Count || !l[from].IsWord("FROM")) return refs;
            for (int i = from; i < l.Count; i++)
            {
                var n = l[i];
                if (n.IsWord("WHERE") || n.IsWord("GROUP") || n.IsWord("ORDER") || n.IsWord("HAVING") || n.IsWord("UNION") || n.IsOp(";")) break;
                if (!(n.IsWord("FROM") || n.IsWord("JOIN") || n.IsOp(","))) continue;
                int p = i + 1;
                string name = null;
                if (p < l.Count && l[p].Kind == NodeKind.Group) p++;
                else
                {
                    int e = NameEnd(l, p);
                    if (e <= p) continue;
                    name = l[e - 1].ToString();
                    p = e;
                }
                if (At(l, p, "AS")) p++;
                if (p < l.Count && IsName(l[p])) name = l[p].ToString();
                if (name != null) refs.Add(name);
            }
            return refs;
        }
    }
}
