// The storage of the SQL Server stand-in: a PostgreSQL database. Plain statements are run after a few T-SQL forms are
// rewritten to PostgreSQL's; procedures are looked up in Procedures.
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn;

public class ProcResult
{
    public List<DataTable> Tables = new();
    public int ReturnValue;
    public int Affected;
}

public class Storage
{
    private readonly string _connectionString;
    private readonly string _serverName;

    public Storage(string connectionString, string serverName)
    {
        _connectionString = connectionString;
        _serverName = serverName;
    }

    public NpgsqlConnection Open()
    {
        var connection = new NpgsqlConnection(_connectionString);
        connection.Open();
        return connection;
    }

    public void CreateSchema(string sql)
    {
        using var connection = Open();
        new NpgsqlCommand(sql, connection).ExecuteNonQuery();
    }

    /// <summary>
    /// T-SQL as the add-in sends it, rewritten where PostgreSQL differs: @@SERVERNAME, getdate(), TOP n, OUTPUT
    /// inserted.x, [names] and N'...' strings.
    /// </summary>
    public string Translate(string sql)
    {
        sql = Regex.Replace(sql, @"@@SERVERNAME", "'" + _serverName + "'", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"@@trancount", "0", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bgetdate\(\)", "localtimestamp", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"\bN'", "'");
        sql = Regex.Replace(sql, @"\[([^\]]*)\]", "$1");
        var top = Regex.Match(sql, @"\bselect\s+top\s+\(?(\d+)\)?\s+", RegexOptions.IgnoreCase);
        if (top.Success) sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "select ").TrimEnd(' ', ';', '\r', '\n') + " limit " + top.Groups[1].Value;
        var output = Regex.Match(sql, @"\boutput\s+inserted\.(\w+)\s*", RegexOptions.IgnoreCase);
        if (output.Success) sql = sql.Remove(output.Index, output.Length).TrimEnd(' ', ';', '\r', '\n') + " returning " + output.Groups[1].Value;
        return sql;
    }

    /// <summary>
    /// A statement, or "EXEC procedure @a, @b", which calls the procedure with the statement's parameters by name.
    /// </summary>
    public (List<DataTable> Tables, int Affected) Execute(string tsql, IEnumerable<TdsParameter> parameters)
    {
        var exec = Regex.Match(tsql, @"^\s*exec(ute)?\s+([\w.\[\]]+)", RegexOptions.IgnoreCase);
        if (!exec.Success) return Run(Translate(tsql), parameters);
        var result = Call(exec.Groups[2].Value, parameters.ToList());
        return (result.Tables, result.Affected);
    }

    private const string Declare = @"\bdeclare\s+@(\w+)\s+([\w.]+)\s*;";

    /// <summary>
    /// Runs PostgreSQL statements with the parameters bound by name; every result set comes back as a table. A table
    /// variable, declared ("declare @t type;") or sent as a table-valued parameter that the statements name, is a
    /// temporary table of its user-defined table type (a composite type of schema.sql), which holds the parameter's
    /// rows; the statements read it in its place.
    /// </summary>
    public (List<DataTable> Tables, int Affected) Run(string sql, IEnumerable<TdsParameter> parameters)
    {
        using var connection = Open();
        var variables = Regex.Matches(sql, Declare, RegexOptions.IgnoreCase).Select(m => (Name: m.Groups[1].Value, Type: m.Groups[2].Value, Rows: new DataTable()))
            .Concat(parameters.Where(p => p.Value is DataTable && Regex.IsMatch(sql, p.Name + @"\b", RegexOptions.IgnoreCase))
                .Select(p => (Name: p.Name.TrimStart('@'), Type: p.TypeName, Rows: (DataTable)p.Value))).ToList();
        sql = Regex.Replace(sql, Declare, "", RegexOptions.IgnoreCase);
        foreach (var variable in variables)
        {
            new NpgsqlCommand("create temp table " + variable.Name + " of " + variable.Type, connection).ExecuteNonQuery();
            foreach (DataRow row in variable.Rows.Rows)
            {
                using var insert = new NpgsqlCommand("insert into pg_temp." + variable.Name + " values (" +
                    string.Join(", ", row.ItemArray.Select((_, i) => "@c" + i)) + ")", connection);
                for (var i = 0; i < row.ItemArray.Length; i++) insert.Parameters.AddWithValue("c" + i, row[i]);
                insert.ExecuteNonQuery();
            }
            sql = Regex.Replace(sql, "@" + variable.Name + @"\b", "pg_temp." + variable.Name, RegexOptions.IgnoreCase);
        }
        using var command = new NpgsqlCommand(sql, connection);
        foreach (var p in parameters.Where(p => p.Value is not DataTable))
        {
            var name = p.Name.TrimStart('@');
            if (!command.Parameters.Contains(name)) command.Parameters.AddWithValue(name, p.Value ?? DBNull.Value);
        }
        var tables = new List<DataTable>();
        var affected = 0;
        using (var reader = command.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount == 0) continue;
                var table = new DataTable();
                for (var i = 0; i < reader.FieldCount; i++) table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                tables.Add(table);
            } while (reader.NextResult());
            affected = Math.Max(reader.RecordsAffected, 0);
        }
        return (tables, affected);
    }

    public ProcResult Call(string name, List<TdsParameter> parameters)
    {
        name = Regex.Replace(name, @"[\[\]]", "");
        name = name.Substring(name.LastIndexOf('.') + 1);
        if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
        {
            var (tables, affected) = Execute((string)parameters[0].Value, parameters.Skip(2));
            return new ProcResult { Tables = tables, Affected = affected };
        }
        if (!Procedures.All.TryGetValue(name, out var procedure)) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
        return procedure(new ProcCall(this, parameters));
    }
}

/// <summary>
/// One call of a procedure: its parameters by name (with or without "@", any case) and the storage.
/// </summary>
public class ProcCall
{
    private readonly Storage _storage;

    public ProcCall(Storage storage, List<TdsParameter> parameters)
    {
        _storage = storage;
        Parameters = parameters;
    }

    public List<TdsParameter> Parameters { get; }

    private TdsParameter Find(string name) =>
        Parameters.FirstOrDefault(p => p.Name.TrimStart('@').Equals(name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));

    public object this[string name] => Find(name)?.Value;

    public void Set(string name, object value)
    {
        var p = Find(name);
        if (p != null) p.Value = value;
    }

    public bool Has(string name) => Find(name) != null;

    /// <summary>
    /// The rows of a table-valued parameter; none when it was not sent.
    /// </summary>
    public DataTable Table(string name) => this[name] as DataTable ?? new DataTable();

    /// <summary>
    /// The call's parameters and the extra ones, which also stand in for parameters the call left out.
    /// </summary>
    private List<TdsParameter> With((string Name, object Value)[] extra) =>
        Parameters.Concat(extra.Where(e => !Has(e.Name))
            .Select(e => new TdsParameter { Name = e.Name, Value = e.Value })).ToList();

    /// <summary>
    /// The first result set of the statements, the parameters bound by name.
    /// </summary>
    public DataTable Query(string sql, params (string Name, object Value)[] extra) => _storage.Run(sql, With(extra)).Tables.FirstOrDefault() ?? new DataTable();

    public int Execute(string sql, params (string Name, object Value)[] extra) => _storage.Run(sql, With(extra)).Affected;

    public ProcResult Write(string sql) => new ProcResult { Affected = Execute(sql) };

    public ProcResult Result(params DataTable[] tables) => new ProcResult { Tables = tables.ToList() };

    public Storage Storage => _storage;
}
