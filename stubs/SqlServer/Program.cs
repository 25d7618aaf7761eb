// SQL Server stand-in: a stub, not SQL Server. It speaks the part of TDS 7.4 that SqlClient uses
// and hands the work to SQLite. Usage: dotnet run --project stubs/SqlServer -- <port> <schema.sql>
using SqlServer;

var server = new TdsServer(File.ReadAllText(args[1]));
server.Start(int.Parse(args[0]));
Console.WriteLine($"SQL Server stand-in listening on localhost:{server.Port}");
Thread.Sleep(Timeout.Infinite);
