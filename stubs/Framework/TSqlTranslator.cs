// Stand-in for SQL Server under the vendor ORM (neither can be had): turns the T-SQL forms the
// plug-in's given SQL uses into SQLite's, each by a rule general for its form.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Forks.EnterpriseServices.DomainObjects2
{
    /// <summary>One statement; an "if [not] exists (Condition) Body" has a Condition.</summary>
    internal class TSqlStatement
    {
        public string Sql;
        public string Condition;
        public bool Negate;
        public TSqlStatement Body;
    }

    internal static class TSqlTranslator
    {
        private static readonly string[] sStatementWords = { "delete", "update", "insert", "if", "alter", "drop", "create", "select" };

        public static List<TSqlStatement> Translate(string sql)
        {
            var segments = Split(sql);
            var statements = new List<TSqlStatement>();
            for (int i = 0; i < segments.Count; i++)
                statements.Add(Statement(segments, ref i));
            return statements;
        }

        private static TSqlStatement Statement(List<string> segments, ref int i)
        {
            var text = segments[i];
            var m = Regex.Match(text, @"^\s*if\s+(not\s+)?exists\s*\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success)
                return new TSqlStatement { Sql = Rewrite(text) };
            i++;
            if (i >= segments.Count)
                throw new Exception("An if has no statement: " + text);
            return new TSqlStatement
            {
                Condition = Rewrite(m.Groups[2].Value),
                Negate = m.Groups[1].Success,
                Body = Statement(segments, ref i),
            };
        }

        /// <summary>The forms of one statement: N'', [dbo]., top N, sys.indexes, delete, alter table.</summary>
        private static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = ReplaceOutsideStrings(sql, @"\[dbo\]\.", "");
            sql = ReplaceOutsideStrings(sql, @"\bsys\.indexes\b",
                "(SELECT name, tbl_name AS object_id FROM sqlite_master WHERE type = 'index')");
            sql = Top(sql);
            var m = Regex.Match(sql, @"^\s*delete\s+(?!from\b)(\S+)\s+from\s+(.*?)\s+where\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
                return string.Format("DELETE FROM {0} WHERE EXISTS (SELECT 1 FROM {1} WHERE {2})", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
            m = Regex.Match(sql, @"^\s*delete\s+(?!from\b)(\S+)\s+where\s+(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
                return string.Format("DELETE FROM {0} WHERE {1}", m.Groups[1].Value, m.Groups[2].Value);
            // A unique constraint stands as a unique index here.
            m = Regex.Match(sql, @"^\s*alter\s+table\s+\S+\s+drop\s+constraint\s+(\S+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Any constraint name becomes DROP INDEX, whatever its kind, whereas SQL Server's
            // ALTER TABLE DROP CONSTRAINT also removes primary key, foreign key, check and default
            // constraints.
            if (m.Success)
                return "DROP INDEX " + m.Groups[1].Value;
            return sql;
        }

        /// <summary>"select top N ..." becomes "select ... limit N", the limit closing that select.</summary>
        private static string Top(string sql)
        {
            var m = Regex.Match(sql, @"\bselect\s+top\s+(\d+)\s+", RegexOptions.IgnoreCase);
            if (!m.Success)
                return sql;
            var rest = sql.Substring(m.Index + m.Length);
            int end = rest.Length, depth = 0;
            foreach (var token in Scan(rest))
            {
                if (token.Item2 == "(") depth++;
                else if (token.Item2 == ")" && --depth < 0) { end = token.Item1; break; }
            }
            return Top(sql.Substring(0, m.Index) + "select " + rest.Substring(0, end) + " limit " + m.Groups[1].Value + " " + rest.Substring(end));
        }

        /// <summary>Splits a text at ';' and at each statement's first word, outside parentheses.</summary>
        private static List<string> Split(string sql)
        {
            var segments = new List<string>();
            int start = 0, depth = 0;
            string first = null;
            foreach (var token in Scan(sql))
            {
                var word = token.Item2.ToLowerInvariant();
                if (word == "(") depth++;
                else if (word == ")") depth--;
                else if (depth == 0 && (word == ";" || (sStatementWords.Contains(word) && first != null
                    && !(word == "select" && first == "insert") && first != "create" && first != "drop" && first != "alter")))
                {
                    segments.Add(sql.Substring(start, token.Item1 - start));
                    start = word == ";" ? token.Item1 + 1 : token.Item1;
                    first = word == ";" ? null : word;
                    continue;
                }
                if (first == null && depth == 0 && char.IsLetter(word[0]))
                    first = word;
            }
            segments.Add(sql.Substring(start));
            return segments.Where(s => s.Trim().Length > 0).ToList();
        }

        /// <summary>Words and parentheses with their positions, passing over strings and quoted names.</summary>
        private static IEnumerable<Tuple<int, string>> Scan(string sql)
        {
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '\'' || c == '"' || c == '[')
                {
                    char close = c == '[' ? ']' : c;
                    for (i++; i < sql.Length; i++)
                    {
                        if (sql[i] != close)
                            continue;
                        if (close == ']' || i + 1 == sql.Length || sql[i + 1] != close)
                            break;
                        i++;
                    }
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '.' || sql[i] == '@'))
                        i++;
                    yield return Tuple.Create(start, sql.Substring(start, i - start));
                }
                else
                {
                    if (c == '(' || c == ')' || c == ';')
                        yield return Tuple.Create(i, c.ToString());
                    i++;
                }
            }
        }

        private static string ReplaceOutsideStrings(string sql, string pattern, string replacement)
        {
            var result = new StringBuilder();
            foreach (var part in Regex.Split(sql, @"('(?:[^']|'')*')"))
                result.Append(part.StartsWith("'") ? part : Regex.Replace(part, pattern, replacement, RegexOptions.IgnoreCase));
            return result.ToString();
        }
    }
}
