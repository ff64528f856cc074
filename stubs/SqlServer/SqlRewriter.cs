// Stand-in for SQL Server's T-SQL dialect: rewrites what MariaDB (sql_mode=MSSQL) lacks for the SQL that EF6 and the code send.
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Elrovia.Stubs.SqlServer
{
    public static class SqlRewriter
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        public static string Rewrite(string sql)
        {
            var literals = new List<string>();
            string code = MaskLiterals(sql, literals);
            code = RemoveDboSchema(code);
            code = IdentityAndRowCount(code);
            code = CastTypes(code);
            code = DeleteFrom(code);
            code = SeparateStatements(code);
            code = TopToLimit(code);
            return Regex.Replace(code, @"'(\d+)'", m => literals[int.Parse(m.Groups[1].Value)]);
        }

        /// <summary>
        /// Replaces each string literal by '<index>' so that no rewrite touches its text; drops the N of N'...'
        /// (MariaDB's national literal is utf8mb3) and doubles backslashes; keeps [identifiers] and -- comments as they are.
        /// </summary>
        private static string MaskLiterals(string sql, List<string> literals)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '[' || (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-'))
                {
                    int end = sql.IndexOf(c == '[' ? ']' : '\n', i);
                    end = end < 0 ? sql.Length - 1 : end;
                    sb.Append(sql, i, end - i + 1);
                    i = end;
                    continue;
                }
                if (c != '\'')
                {
                    sb.Append(c);
                    continue;
                }
                int start = i++;
                while (i < sql.Length && !(sql[i] == '\'' && (i + 1 == sql.Length || sql[i + 1] != '\'')))
                {
                    i += sql[i] == '\'' ? 2 : 1; // '' is a quote inside the literal
                }
                if (sb.Length > 0 && char.ToUpperInvariant(sb[sb.Length - 1]) == 'N' && (sb.Length == 1 || !IsWordChar(sb[sb.Length - 2])))
                {
                    sb.Length--;
                }
                sb.Append('\'').Append(literals.Count).Append('\'');
                // A backslash is plain text in T-SQL, an escape in MariaDB's default mode.
                literals.Add(sql.Substring(start, System.Math.Min(i + 1, sql.Length) - start).Replace("\\", "\\\\"));
            }
            return sb.ToString();
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$' || c == ']' || c == '.';

        /// <summary>[dbo].X and dbo.X: the schema dbo is the current database.</summary>
        private static string RemoveDboSchema(string code) =>
            Regex.Replace(code, @"(?<![\w\].@#$])(\[dbo\]|dbo)\s*\.\s*(?=[\[\w])", "", Options);

        /// <summary>scope_identity()/@@IDENTITY after EF6's identity inserts and @@ROWCOUNT.</summary>
        private static string IdentityAndRowCount(string code)
        {
            code = Regex.Replace(code, @"\bscope_identity\s*\(\s*\)|@@IDENTITY\b", "LAST_INSERT_ID()", Options);
            return Regex.Replace(code, @"@@ROWCOUNT\b", "ROW_COUNT()", Options);
        }

        /// <summary>CAST(... AS nvarchar(max)) (EF6's ToString(), LOWER(...) for a Guid) and CAST(... AS bit).</summary>
        private static string CastTypes(string code) =>
            Regex.Replace(code, @"\bAS\s+(n?varchar|n?char|bit)\b(\s*\(\s*(max|\d+)\s*\))?", m =>
                m.Groups[1].Value.ToLowerInvariant() == "bit" ? "AS DECIMAL(1,0)" // read back as bit, see TdsColumn
                : m.Groups[3].Value.Length == 0 || m.Groups[3].Value.ToLowerInvariant() == "max" ? "AS CHAR"
                : "AS CHAR(" + m.Groups[3].Value + ")", Options);

        /// <summary>EF6's "DELETE [dbo].[X] WHERE ...": MariaDB needs FROM.</summary>
        private static string DeleteFrom(string code) =>
            Regex.Replace(code, @"(?<=(^|[;\n])\s*)DELETE\s+(?!FROM\b)", "DELETE FROM ", Options);

        /// <summary>
        /// T-SQL needs no ';' between statements, MariaDB does: a line starting with SELECT/INSERT/UPDATE/DELETE outside
        /// parentheses starts a new statement unless it continues a set operation or an INSERT without VALUES
        /// (EF6: "INSERT ... VALUES (...)" then "SELECT [Id] ... WHERE @@ROWCOUNT > 0 AND [Id] = scope_identity()").
        /// </summary>
        private static string SeparateStatements(string code)
        {
            var sb = new StringBuilder();
            var statement = new StringBuilder();
            int depth = 0;
            string previous = "";
            foreach (string line in Regex.Split(code, @"(?<=\n)"))
            {
                string text = line.Trim();
                if (depth == 0 && statement.Length > 0 && Regex.IsMatch(text, @"^(SELECT|INSERT|UPDATE|DELETE)\b", Options)
                    && !Regex.IsMatch(previous, @"(\bUNION|\bALL|\bEXCEPT|\bINTERSECT|[;(,])$", Options)
                    && !Regex.IsMatch(statement.ToString(), @"^\s*(WITH\b|INSERT\b(?![\s\S]*\bVALUES\b))", Options))
                {
                    sb.Append(';');
                    statement.Clear();
                }
                sb.Append(line);
                statement.Append(line);
                foreach (char c in line)
                {
                    depth += c == '(' ? 1 : c == ')' ? -1 : 0;
                }
                previous = text.Length > 0 ? text : previous;
            }
            return sb.ToString();
        }

        /// <summary>SELECT [DISTINCT] TOP (n) ... → SELECT [DISTINCT] ... LIMIT n, at the end of that query block.</summary>
        private static string TopToLimit(string code)
        {
            var top = new Regex(@"\bSELECT(\s+DISTINCT)?\s+TOP\s*(\(\s*([^()]+?)\s*\)|(\d+))\s*", Options);
            for (Match m; (m = top.Match(code)).Success;)
            {
                string limit = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
                int end = m.Index + m.Length, depth = 0;
                for (; end < code.Length && depth >= 0 && code[end] != ';'; end++)
                {
                    depth += code[end] == '(' ? 1 : code[end] == ')' ? -1 : 0;
                }
                if (depth < 0)
                {
                    end--;
                }
                while (end > 0 && char.IsWhiteSpace(code[end - 1]))
                {
                    end--;
                }
                code = code.Substring(0, m.Index) + "SELECT" + m.Groups[1].Value + " " + code.Substring(m.Index + m.Length, end - m.Index - m.Length)
                    + " LIMIT " + limit + code.Substring(end);
            }
            return code;
        }
    }
}
