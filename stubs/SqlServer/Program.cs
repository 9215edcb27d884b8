// Stand-in for SQL Server, the system database "SolverenSystem": a TDS server on 127.0.0.1 that the add-in's
// unchanged SqlClient code talks to. Storage is a PostgreSQL database (schema.sql); the stored procedures the code
// calls are in Procedures.cs, and plain statements are run there after a few T-SQL forms are rewritten.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace SqlServerStandIn;

public class Settings
{
    public int Port { get; set; } = 14330;
    public string ServerName { get; set; } = "SOLVERENSQL";
    public string Database { get; set; } = "SolverenSystem";
    public string Login { get; set; } = "solveren";
    public string Password { get; set; } = "solveren";
    public string Storage { get; set; } = "";
}

public static class Program
{
    /// <summary>
    /// SqlServerStandIn [settings.json]: the settings beside the program unless another file is named.
    /// </summary>
    public static int Main(string[] args)
    {
        var settingsFile = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
        var settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsFile));
        var storage = new Storage(settings.Storage, settings.ServerName);
        storage.CreateSchema(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));

        var listener = new TcpListener(IPAddress.Loopback, settings.Port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + settings.Port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, settings, storage).Run()) { IsBackground = true }.Start();
        }
    }
}
