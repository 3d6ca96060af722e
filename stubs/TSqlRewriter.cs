// Stand-in for SQL Server's dialect: the given native SQL was written in T-SQL and PostgreSQL stands
// in for SQL Server here. This rewrites exactly the T-SQL forms that PostgreSQL lacks, nothing else:
// COUNT(...) typed int as T-SQL types it, CROSS APPLY as CROSS JOIN LATERAL, TOP(n) as LIMIT n.
using System.Text.RegularExpressions;

namespace com.Daldezo.Stubs
{
    public static class TSqlRewriter
    {
        private static readonly Regex Count = new Regex(@"\bcount\s*\(([^()]*)\)", RegexOptions.IgnoreCase);
        private static readonly Regex CrossApply = new Regex(@"\bcross\s+apply\b", RegexOptions.IgnoreCase);
        private static readonly Regex Top = new Regex(@"\btop\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);

        public static string Rewrite(string sql)
        {
            sql = Count.Replace(sql, "CAST(COUNT($1) AS int)");
            sql = CrossApply.Replace(sql, "CROSS JOIN LATERAL");
            Match top;
            while ((top = Top.Match(sql)).Success)
            {
                // LIMIT closes the query that holds TOP: the end of its parentheses, or of the text.
                int end = top.Index + top.Length, depth = 0;
                for (; end < sql.Length; end++)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')' && depth-- == 0) break;
                }
                sql = sql.Substring(0, top.Index) + " " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length)
                    + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }
    }
}
