// Stand-in for Microsoft SQL Server: rewrites T-SQL for MariaDB through MySqlConnector.
// One token, or one parenthesised group, of a T-SQL statement as the rewriter sees it.
using System.Collections.Generic;
using System.Text;

namespace Stubs.SqlServer
{
    internal enum NodeKind
    {
        Word,    // identifier or keyword, unquoted
        QIdent,  // [x], "x" or `x`; Text holds the bare name
        Str,     // '...' with its quotes
        Num,
        Param,   // @name, @0, @@var
        Op,      // operators and , . ;
        Group,   // ( ... )
        Raw      // text the rewriter produced; opaque to later rules
    }

    internal sealed class TSqlNode
    {
        public NodeKind Kind;
        public string Text = "";
        public string Pre = "";          // whitespace before the node
        public List<TSqlNode> Kids;      // Group only
        public string ClosePre = "";     // Group only: whitespace before ')'
        // Facts about a Raw node's value, used by the + / DIV / date rules.
        public bool Stringy, DateTime, Integer;

        public static TSqlNode Raw(string text, bool stringy = false, bool dateTime = false, bool integer = false)
        {
            return new TSqlNode { Kind = NodeKind.Raw, Text = text, Stringy = stringy, DateTime = dateTime, Integer = integer };
        }

        public static TSqlNode Group(List<TSqlNode> kids)
        {
            return new TSqlNode { Kind = NodeKind.Group, Kids = kids };
        }

        public bool IsWord(string w)
        {
            return Kind == NodeKind.Word && string.Equals(Text, w, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool IsOp(string op)
        {
            return Kind == NodeKind.Op && Text == op;
        }

        public string Upper { get { return Text.ToUpperInvariant(); } }

        public void AppendTo(StringBuilder sb, bool withPre)
        {
            if (withPre) sb.Append(Pre);
            switch (Kind)
            {
                case NodeKind.Group:
                    sb.Append('(');
                    foreach (var k in Kids) k.AppendTo(sb, true);
                    sb.Append(ClosePre).Append(')');
                    break;
                case NodeKind.QIdent:
                    sb.Append('`').Append(Text.Replace("`", "``")).Append('`');
                    break;
                default:
                    sb.Append(Text);
                    break;
            }
        }

        // Text of a node list; the first node's leading whitespace is dropped.
        public static string Join(List<TSqlNode> nodes, int from = 0, int to = -1)
        {
            if (to < 0) to = nodes.Count;
            var sb = new StringBuilder();
            for (int i = from; i < to; i++) nodes[i].AppendTo(sb, i > from);
            return sb.ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            AppendTo(sb, false);
            return sb.ToString();
        }
    }
}
