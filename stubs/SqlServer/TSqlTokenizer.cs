// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// Splits T-SQL text into a tree of nodes: tokens, with ( ... ) as nested groups.
// String literals are single opaque tokens; a backslash in them is an ordinary character.
using System;
using System.Collections.Generic;
using System.Text;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Splits T-SQL text into a tree of tokens; unlike SQL Server, which rejects a batch with an
    /// unbalanced parenthesis or an unterminated literal, each such error here is added to problems
    /// and a tree is still returned.
    /// </summary>
    internal static class TSqlTokenizer
    {
        // Returns the statement as a root group; its ClosePre holds the trailing whitespace.
        public static TSqlNode Parse(string sql, List<string> problems)
        {
            var root = TSqlNode.Group(new List<TSqlNode>());
            var stack = new Stack<TSqlNode>();
            stack.Push(root);
            var pre = new StringBuilder();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                char d = i + 1 < n ? sql[i + 1] : '\0';
                if (char.IsWhiteSpace(c)) { pre.Append(c); i++; continue; }
                if (c == '-' && d == '-')
                {
                    // Line comment: dropped (MariaDB wants a space after --).
                    while (i < n && sql[i] != '\n' && sql[i] != '\r') i++;
                    pre.Append(' ');
                    continue;
                }
                if (c == '/' && d == '*')
                {
                    // Block comment, nested as in T-SQL: dropped.
                    int depth = 0;
                    while (i < n)
                    {
                        if (sql[i] == '/' && i + 1 < n && sql[i + 1] == '*') { depth++; i += 2; }
                        else if (sql[i] == '*' && i + 1 < n && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) break; }
                        else i++;
                    }
                    pre.Append(' ');
                    continue;
                }

                var cur = stack.Peek();
                TSqlNode node = null;
                if (c == '(')
                {
                    var g = TSqlNode.Group(new List<TSqlNode>());
                    g.Pre = pre.ToString(); pre.Clear();
                    cur.Kids.Add(g);
                    stack.Push(g);
                    i++;
                    continue;
                }
                if (c == ')')
                {
                    if (stack.Count > 1)
                    {
                        cur.ClosePre = pre.ToString(); pre.Clear();
                        stack.Pop();
                        i++;
                        continue;
                    }
                    problems.Add("unbalanced ')'");
                    node = new TSqlNode { Kind = NodeKind.Op, Text = ")" };
                    i++;
                }
                else if (c == '\'' || ((c == 'N' || c == 'n') && d == '\''))
                {
                    if (c != '\'') i++;            // N'..' is an ordinary string here
                    int start = i;
                    i++;
                    while (true)
                    {
                        if (i >= n) { problems.Add("unterminated string literal"); break; }
                        if (sql[i] == '\'')
                        {
                            if (i + 1 < n && sql[i + 1] == '\'') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    node = new TSqlNode { Kind = NodeKind.Str, Text = sql.Substring(start, i - start) };
                    // An unterminated literal is closed with a quote so that the node still holds
                    // a whole string, where SQL Server would reject the text.
                    if (!node.Text.EndsWith("'") || node.Text.Length < 2) node.Text += "'";
                }
                else if (c == '[' || c == '"' || c == '`')
                {
                    // Double quotes and backticks always delimit identifiers here; T-SQL has no
                    // backtick quoting, and SQL Server reads double-quoted text as a string when
                    // QUOTED_IDENTIFIER is OFF.
                    char close = c == '[' ? ']' : c;
                    var name = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= n) { problems.Add("unterminated quoted identifier"); break; }
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { name.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        name.Append(sql[i]);
                        i++;
                    }
                    node = new TSqlNode { Kind = NodeKind.QIdent, Text = name.ToString() };
                }
                else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d) && !GluedToName(cur, pre)))
                {
                    int start = i;
                    if (c == '0' && (d == 'x' || d == 'X'))
                    {
                        i += 2;
                        while (i < n && Uri.IsHexDigit(sql[i])) i++;
                    }
                    else
                    {
                        while (i < n && char.IsDigit(sql[i])) i++;
                        if (i < n && sql[i] == '.') { i++; while (i < n && char.IsDigit(sql[i])) i++; }
                        if (i < n && (sql[i] == 'e' || sql[i] == 'E'))
                        {
                            int j = i + 1;
                            if (j < n && (sql[j] == '+' || sql[j] == '-')) j++;
                            if (j < n && char.IsDigit(sql[j]))
                            {
                                i = j;
                                while (i < n && char.IsDigit(sql[i])) i++;
                            }
                        }
                    }
                    node = new TSqlNode { Kind = NodeKind.Num, Text = sql.Substring(start, i - start) };
                }
                else if (c == '@')
                {
                    int start = i;
                    i++;
                    if (i < n && sql[i] == '@') i++;
                    while (i < n && IsNameChar(sql[i])) i++;
                    node = new TSqlNode { Kind = NodeKind.Param, Text = sql.Substring(start, i - start) };
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    int start = i;
                    while (i < n && IsNameChar(sql[i])) i++;
                    node = new TSqlNode { Kind = NodeKind.Word, Text = sql.Substring(start, i - start) };
                }
                else
                {
                    string two = i + 1 < n ? sql.Substring(i, 2) : "";
                    if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "!<" || two == "!>" || two == "||")
                    {
                        node = new TSqlNode { Kind = NodeKind.Op, Text = two };
                        i += 2;
                    }
                    else
                    {
                        node = new TSqlNode { Kind = NodeKind.Op, Text = c.ToString() };
                        i++;
                    }
                }
                node.Pre = pre.ToString();
                pre.Clear();
                cur.Kids.Add(node);
            }
            if (stack.Count > 1)
            {
                problems.Add("unbalanced '('");
                while (stack.Count > 1) stack.Pop();
            }
            root.ClosePre = pre.ToString();
            return root;
        }

        static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';
        }

        // "t.5" style: a dot right after a name is a separator, not the start of a number.
        static bool GluedToName(TSqlNode cur, StringBuilder pre)
        {
            if (pre.Length > 0 || cur.Kids.Count == 0) return false;
            var last = cur.Kids[cur.Kids.Count - 1];
            return last.Kind == NodeKind.Word || last.Kind == NodeKind.QIdent;
        }
    }
}
