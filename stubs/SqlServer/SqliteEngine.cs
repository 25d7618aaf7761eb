// Part of the SQL Server stand-in (a stub): runs the T-SQL schema and its procedures on SQLite.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public record ResultSet(string[] Names, string[] Types, List<object?[]> Rows);

/// <summary>A table-valued parameter: the rows, their values in column order.</summary>
public record TableValue(List<object?[]> Rows);

public class SqliteEngine
{
    public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";
    private readonly SqliteConnection _connection = new("Data Source=:memory:");
    private readonly Dictionary<string, (string Parameters, string Body)> _procedures = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, string> _tableTypes = new(StringComparer.OrdinalIgnoreCase);

    public SqliteEngine(string schema)
    {
        _connection.Open();
        foreach (var batch in Regex.Split(schema, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            var sql = Rewrite(batch);
            var procedure = Regex.Match(sql, @"CREATE\s+PROCEDURE\s+(\w+)(.*?)\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var tableType = Regex.Match(sql, @"CREATE\s+TYPE\s+(\w+)\s+AS\s+TABLE\s*\((.*)\)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (procedure.Success)
                _procedures[procedure.Groups[1].Value] = (procedure.Groups[2].Value, procedure.Groups[3].Value);
            else if (tableType.Success)
                _tableTypes[tableType.Groups[1].Value] = tableType.Groups[2].Value;
            else if (!string.IsNullOrWhiteSpace(sql))
                Run(sql, new Dictionary<string, object?>());
        }
    }

    /// <summary>The few rewrites that SQLite needs to run the schema's T-SQL.</summary>
    private static string Rewrite(string sql)
    {
        sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bSCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
    }

    /// <summary>The parameters are bound by name, ignoring case as the dictionary's comparer does.</summary>
    public List<ResultSet> CallProcedure(string name, Dictionary<string, object?> parameters)
    {
        name = name.Split('.').Last().Trim('[', ']');
        if (!_procedures.TryGetValue(name, out var procedure))
            throw new InvalidOperationException($"Could not find stored procedure '{name}'.");

        var body = procedure.Body;
        // Each table-valued parameter becomes a temporary table of its table type.
        foreach (Match declared in Regex.Matches(procedure.Parameters, @"@(\w+)\s+(\w+)\s+READONLY", RegexOptions.IgnoreCase))
        {
            var table = "tvp_" + declared.Groups[1].Value;
            Run($"DROP TABLE IF EXISTS temp.{table}; CREATE TEMP TABLE {table} ({_tableTypes[declared.Groups[2].Value]})", parameters);
            var value = parameters.GetValueOrDefault(declared.Groups[1].Value) as TableValue;
            foreach (var row in value?.Rows ?? new())
            {
                var values = Enumerable.Range(0, row.Length).ToDictionary(i => "v" + i, i => row[i]);
                Run($"INSERT INTO {table} VALUES ({string.Join(", ", values.Keys.Select(k => "@" + k))})", values);
            }
            body = Regex.Replace(body, $@"\b(FROM|JOIN)\s+@{declared.Groups[1].Value}\b", $"$1 {table}", RegexOptions.IgnoreCase);
        }
        return Run(body, parameters);
    }

    public List<ResultSet> Run(string sql, Dictionary<string, object?> parameters)
    {
        using var command = _connection.CreateCommand();
        command.CommandText = sql;
        foreach (var name in Regex.Matches(sql, @"@(\w+)").Select(m => m.Groups[1].Value).Distinct())
        {
            var value = parameters.GetValueOrDefault(name);
            command.Parameters.AddWithValue("@" + name, value switch
            {
                null => DBNull.Value,
                DateTime date => date.ToString(DateFormat, CultureInfo.InvariantCulture),
                decimal number => (double)number,
                _ => value,
            });
        }

        var results = new List<ResultSet>();
        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0)
                continue;
            var names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            var declared = Enumerable.Range(0, reader.FieldCount).Select(reader.GetDataTypeName).ToArray();
            var rows = new List<object?[]>();
            while (reader.Read())
            {
                var row = new object?[reader.FieldCount];
                for (var i = 0; i < row.Length; i++)
                {
                    row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    // An expression has no declared type: SQLite tells the type of its value.
                    if (row[i] is not null && declared[i] == "BLOB")
                        declared[i] = reader.GetDataTypeName(i);
                }
                rows.Add(row);
            }
            var types = Enumerable.Range(0, names.Length).Select(i => ColumnType(declared[i], rows.Select(r => r[i]).Where(v => v is not null))).ToArray();
            results.Add(new ResultSet(names, types, rows));
        } while (reader.NextResult());
        return results;
    }

    /// <summary>
    /// The type SQL Server would give the column: from SQLite's declared column type, and for an
    /// expression from its values. One of INT, BIGINT, BIT, DATETIME, DECIMAL, FLOAT, NVARCHAR.
    /// </summary>
    private static string ColumnType(string declared, IEnumerable<object?> values)
    {
        declared = declared.ToUpperInvariant();
        if (declared.Contains("INT"))
            return values.All(v => Convert.ToInt64(v) is >= int.MinValue and <= int.MaxValue) ? "INT" : "BIGINT";
        if (declared.Contains("BIT"))
            return "BIT";
        if (declared.Contains("DATE"))
            return "DATETIME";
        if (declared.Contains("DEC") || declared.Contains("NUM"))
            return "DECIMAL";
        if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
            return "FLOAT";
        if (declared == "TEXT" && values.Any() && values.All(v => DateTime.TryParseExact(v as string, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _)))
            return "DATETIME";
        return "NVARCHAR";
    }
}
