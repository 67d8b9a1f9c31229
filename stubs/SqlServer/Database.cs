// Stand-in for SQL Server, which can't be had here: runs T-SQL on SQLite, after rewriting the
// T-SQL that the project uses into SQLite's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>The outcome of one statement: its rows when it returns any, else its count.</summary>
    public class Result
    {
        public string[] Names;
        public string[] Types;
        public List<object[]> Rows = new List<object[]>();
        public int Count;
    }

    public class Database
    {
        /// <summary>
        /// The patterns run over the whole batch text, string literals included, so a literal
        /// containing GETDATE() or dbo. is rewritten too, whereas SQL Server leaves literals as
        /// written. GETDATE() here yields text rather than a datetime value. last_insert_rowid()
        /// gives 0 where SCOPE_IDENTITY() would give NULL, and it is not limited to the current
        /// scope.
        /// </summary>
        private static readonly KeyValuePair<Regex, string>[] Rewrites =
        {
            Rewrite(@"WITH\s*\(\s*NOLOCK\s*\)", ""),
            Rewrite(@"\[dbo\]\.|\bdbo\.", ""),
            Rewrite(@"\bGETDATE\(\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')"),
            Rewrite(@"\bSCOPE_IDENTITY\(\)", "last_insert_rowid()"),
            Rewrite(@"\bISNULL\(", "IFNULL("),
            Rewrite(@"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)", "INTEGER"),
            // T-SQL needs no ';' between statements: a SELECT right after a closing ')' starts one
            Rewrite(@"\)\s+(?=SELECT\b)", ");\n"),
        };

        private readonly SqliteConnection connection;

        public Database(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
        }

        private static KeyValuePair<Regex, string> Rewrite(string pattern, string replacement)
        {
            return new KeyValuePair<Regex, string>(new Regex(pattern, RegexOptions.IgnoreCase), replacement);
        }

        /// <summary>
        /// Runs each statement of the batch in turn, until one fails; error is then its message.
        /// </summary>
        public List<Result> Execute(string tsql, IDictionary<string, object> parameters, out string error)
        {
            foreach (var rewrite in Rewrites)
                tsql = rewrite.Key.Replace(tsql, rewrite.Value);

            var results = new List<Result>();
            error = null;
            lock (connection)
            {
                try
                {
                    foreach (string statement in Split(tsql))
                        results.Add(Run(statement, parameters));
                }
                catch (Exception ex) when (ex is SqliteException || ex is InvalidOperationException)
                {
                    error = ex.Message;
                }
            }
            return results;
        }

        private Result Run(string statement, IDictionary<string, object> parameters)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = statement;
                if (parameters != null)
                    foreach (var parameter in parameters)
                        if (statement.Contains(parameter.Key))
                            command.Parameters.AddWithValue(parameter.Key, ToSqlite(parameter.Value));

                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    var result = new Result();
                    if (reader.FieldCount == 0)
                    {
                        result.Count = reader.RecordsAffected;
                        return result;
                    }

                    bool any = reader.Read();
                    result.Names = new string[reader.FieldCount];
                    result.Types = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names[i] = reader.GetName(i);
                        result.Types[i] = reader.GetDataTypeName(i).ToUpperInvariant();
                    }
                    for (; any; any = reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    result.Count = result.Rows.Count;
                    return result;
                }
            }
        }

        private static object ToSqlite(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (value is decimal)
                return (double)(decimal)value;
            if (value is bool)
                return (bool)value ? 1L : 0L;
            return value ?? DBNull.Value;
        }

        /// <summary>The statements of a batch, split at each ';' outside a quoted string.</summary>
        private static IEnumerable<string> Split(string tsql)
        {
            var statement = new StringBuilder();
            bool quoted = false;
            foreach (char c in tsql)
            {
                if (c == '\'')
                    quoted = !quoted;
                if (c == ';' && !quoted)
                {
                    if (statement.ToString().Trim().Length > 0)
                        yield return statement.ToString();
                    statement.Clear();
                }
                else
                    statement.Append(c);
            }
            if (statement.ToString().Trim().Length > 0)
                yield return statement.ToString();
        }
    }
}
