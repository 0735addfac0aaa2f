// Part of the SQL Server stand-in (see Program.cs): one client's session, which runs T-SQL
// batches on SQLite. Beyond SQLite's own dialect it takes only what EMSLog and its schema send.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

/// <summary>What one statement gave: a result set (Names set) or a count of rows changed.</summary>
sealed class Result
{
    public string[]? Names;
    /// <summary>Wire type of each column: i int, l bigint, f float, d datetime, s nvarchar.</summary>
    public char[] Types = [];
    public List<object?[]> Rows = [];
    /// <summary>Rows changed, or -1 where there is no count to report.</summary>
    public int Affected = -1;
}

sealed class Session(string dataDir) : IDisposable
{
    const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly string[] DateFormats =
    [
        "M/d/yyyy H:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyy/M/d H:mm:ss", "yyyy-M-d H:mm:ss",
        "M/d/yyyy", "yyyy/M/d", "yyyy-M-d",
    ];
    const string StoredDate = "yyyy-MM-dd HH:mm:ss";

    SqliteConnection? db;
    long transactionId;

    /// <summary>The id of the open transaction, 0 when none is open.</summary>
    public long TransactionId => transactionId;

    public void Use(string name)
    {
        string path = Path.Combine(dataDir, name + ".db");
        if (!File.Exists(path))
            throw new Exception($"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        db?.Dispose();
        db = new SqliteConnection($"Data Source={path}");
        db.Open();
    }

    public long Begin()
    {
        Query("begin", null);
        return transactionId = Environment.TickCount64;
    }

    public long End(bool commit)
    {
        long id = transactionId;
        transactionId = 0;
        Query(commit ? "commit" : "rollback", null);
        return id;
    }

    /// <summary>Runs a batch; what its statements gave goes to results, until one throws.</summary>
    public void Run(string batch, List<Result> results)
    {
        batch = Regex.Replace(batch, @"^\s*--.*$", "", RegexOptions.Multiline).Trim();
        // A procedure is its batch's only statement: its body runs to the batch's end.
        Match m = Regex.Match(batch, @"^create\s+proc(?:edure)?\s+\[?(\w+)\]?(.*?)\s+as\s+(.*?);?$", Options);
        if (m.Success)
        {
            string parameters = string.Join(",", Regex.Matches(m.Groups[2].Value, @"@\w+").Select(p => p.Value));
            Query("insert into sysprocedures(name, params, body) values(@n, @p, @b)",
                new() { ["@n"] = m.Groups[1].Value, ["@p"] = parameters, ["@b"] = m.Groups[3].Value });
            results.Add(new Result());
            return;
        }
        foreach (string statement in Split(batch, ';'))
        {
            if (statement.Trim().Length > 0)
                results.Add(Execute(statement.Trim()));
        }
    }

    Result Execute(string statement)
    {
        Match m = Regex.Match(statement, @"^create\s+database\s+\[?(\w+)\]?$", Options);
        if (m.Success)
        {
            string path = Path.Combine(dataDir, m.Groups[1].Value + ".db");
            if (File.Exists(path))
                throw new Exception($"Database '{m.Groups[1].Value}' already exists. Choose a different database name.");
            using var created = new SqliteConnection($"Data Source={path}");
            created.Open();
            using var command = created.CreateCommand();
            command.CommandText = "create table sysprocedures(name text primary key, params text, body text);"
                + "create view sysobjects as select name, 'U' as xtype from sqlite_master"
                + " where type = 'table' and name not in ('sqlite_sequence', 'sysprocedures');";
            command.ExecuteNonQuery();
            return new Result();
        }
        m = Regex.Match(statement, @"^use\s+\[?(\w+)\]?$", Options);
        if (m.Success)
        {
            Use(m.Groups[1].Value);
            return new Result();
        }
        m = Regex.Match(statement, @"^exec(?:ute)?\s+\[?(\w+)\]?(.*)$", Options);
        if (m.Success)
        {
            Result found = Query("select params, body from sysprocedures where name = @n", new() { ["@n"] = m.Groups[1].Value });
            if (found.Rows.Count == 0)
                throw new Exception($"Could not find stored procedure '{m.Groups[1].Value}'.");
            string[] names = ((string)found.Rows[0][0]!).Split(',', StringSplitOptions.RemoveEmptyEntries);
            var values = new Dictionary<string, object>();
            int i = 0;
            foreach (Match arg in Regex.Matches(m.Groups[2].Value, @"N?'((?:[^']|'')*)'"))
            {
                if (i == names.Length)
                    throw new Exception($"Procedure {m.Groups[1].Value} has too many arguments specified.");
                values[names[i++]] = arg.Groups[1].Value.Replace("''", "'");
            }
            if (i < names.Length)
                throw new Exception($"Procedure {m.Groups[1].Value} expects parameter '{names[i]}', which was not supplied.");
            return Query(Translate((string)found.Rows[0][1]!), values);
        }
        return Query(Translate(statement), null);
    }

    Result Query(string sql, Dictionary<string, object>? parameters)
    {
        if (db == null)
            throw new Exception("No database is in use.");
        using var command = db.CreateCommand();
        command.CommandText = sql;
        foreach (var p in parameters ?? [])
            command.Parameters.AddWithValue(p.Key, p.Value);
        using var reader = command.ExecuteReader();
        if (reader.FieldCount == 0)
            return new Result { Affected = reader.RecordsAffected };

        var result = new Result { Names = new string[reader.FieldCount], Types = new char[reader.FieldCount] };
        bool more = reader.Read();
        // The declared type where the column has one, else that of the first row's value.
        for (int i = 0; i < reader.FieldCount; i++)
        {
            result.Names[i] = reader.GetName(i);
            result.Types[i] = WireType(DeclaredType(reader, i));
        }
        for (; more; more = reader.Read())
        {
            var row = new object?[reader.FieldCount];
            for (int i = 0; i < row.Length; i++)
                row[i] = reader.IsDBNull(i) ? null : Convert(reader.GetValue(i), result.Types[i]);
            result.Rows.Add(row);
        }
        return result;
    }

    static string DeclaredType(SqliteDataReader reader, int i)
    {
        try { return reader.GetDataTypeName(i); }
        catch (Exception) { return ""; }
    }

    static char WireType(string declared)
    {
        declared = declared.ToLowerInvariant();
        if (declared.Contains("bigint")) return 'l';
        if (declared.Contains("int")) return 'i';
        if (declared.Contains("date") || declared.Contains("time")) return 'd';
        if (declared.Contains("float") || declared.Contains("real") || declared.Contains("double")) return 'f';
        return 's';
    }

    static object Convert(object value, char type) => type switch
    {
        'i' => System.Convert.ToInt32(value, CultureInfo.InvariantCulture),
        'l' => System.Convert.ToInt64(value, CultureInfo.InvariantCulture),
        'f' => System.Convert.ToDouble(value, CultureInfo.InvariantCulture),
        'd' => value is string s && DateTime.TryParseExact(s, StoredDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? d : DateTime.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture),
        _ => System.Convert.ToString(value, CultureInfo.InvariantCulture)!,
    };

    /// <summary>
    /// T-SQL to SQLite: int IDENTITY(1,1) becomes an auto-numbered key, a table's (n)varchar(n)
    /// column refuses longer text as SQL Server does and (max) sets no length, N'' becomes a plain
    /// literal, and a literal that is wholly a date or date-time is stored as yyyy-MM-dd HH:mm:ss.
    /// </summary>
    static string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+primary\s+key)?",
            "integer primary key autoincrement", Options);
        if (Regex.IsMatch(sql, @"^create\s+table\b", Options))
        {
            sql = Regex.Replace(sql, @"(\[\w+\]|\b\w+)\s+(n?varchar)\s*\(\s*(\d+)\s*\)", "$1 $2($3) check(length($1) <= $3)", Options);
            sql = Regex.Replace(sql, @"\b(n?varchar)\s*\(\s*max\s*\)", "$1", Options);
        }
        var parts = Split(sql, '\'');
        var text = new StringBuilder();
        for (int i = 0; i < parts.Count; i++)
        {
            string part = parts[i];
            if (i % 2 == 0)
            {
                // Outside a literal: drop the N of N'...'.
                if (i + 1 < parts.Count && Regex.IsMatch(part, @"(^|\W)N$", RegexOptions.IgnoreCase))
                    part = part[..^1];
                text.Append(part);
            }
            else
            {
                bool isDate = DateTime.TryParseExact(part, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d);
                text.Append('\'').Append(isDate ? d.ToString(StoredDate, CultureInfo.InvariantCulture) : part).Append('\'');
            }
        }
        return text.ToString();
    }

    /// <summary>
    /// Splits at each separator outside literals and [names]. With ' as the separator, the odd
    /// parts are the literals' texts, '' kept as it is.
    /// </summary>
    static List<string> Split(string sql, char separator)
    {
        var parts = new List<string>();
        var part = new StringBuilder();
        bool quoted = false, bracketed = false;
        for (int i = 0; i < sql.Length; i++)
        {
            char c = sql[i];
            if (separator == '\'' && c == '\'' && quoted && i + 1 < sql.Length && sql[i + 1] == '\'')
            {
                part.Append("''");
                i++;
                continue;
            }
            if (c == '\'' && !bracketed) quoted = !quoted;
            else if (c == '[' && !quoted) bracketed = true;
            else if (c == ']' && !quoted) bracketed = false;
            if (c == separator && (separator == '\'' || !quoted && !bracketed))
            {
                parts.Add(part.ToString());
                part.Clear();
                continue;
            }
            part.Append(c);
        }
        parts.Add(part.ToString());
        return parts;
    }

    public void Dispose()
    {
        db?.Dispose();
    }
}
