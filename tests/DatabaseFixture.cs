using SqlServer;

namespace Tests;

/// <summary>Starts the SQL Server stand-in with the program's schema, once for all tests.</summary>
public class DatabaseFixture
{
    public DatabaseFixture()
    {
        var server = new TdsServer(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Schema.sql")));
        server.Start(0);
        ConnectionString = $"Server=localhost,{server.Port};User Id=sa;Password=stand-in;Encrypt=False";
    }

    public string ConnectionString { get; }
}
