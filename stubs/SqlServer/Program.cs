// Stand-in for SQL Server, for this machine only: no registry serves SQL Server, so this small
// server speaks enough TDS on 127.0.0.1 for System.Data.SqlClient, keeps the to-do table of
// 001_ToDoList/src/DBContexts/Schema.sql in memory and runs the four procedures that DBManager
// calls, as that file defines them. It accepts any login and offers no encryption.
// Usage: dotnet run --project stubs/SqlServer [port]   (port 14330 by default)
using System.Net;

namespace SqlServer;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
        var server = new TdsServer(new TodoDatabase());
        server.Start(port);
        Console.WriteLine($"SQL Server stand-in listening on {IPAddress.Loopback}:{server.Port}");
        Thread.Sleep(Timeout.Infinite);
    }
}
