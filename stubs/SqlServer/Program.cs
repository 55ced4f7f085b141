// Stand-in for Microsoft SQL Server (stubs/): speaks enough TDS for Mono's SqlClient on loopback and runs the SQL on SQLite. Not part of the site.
using System.Net;
using System.Net.Sockets;

namespace SqlServerStub;

static class Program
{
    public static bool Log = Environment.GetEnvironmentVariable("SQLSTUB_LOG") == "1";

    static int Main(string[] args)
    {
        int port = 1433;
        string data = "data";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
            else if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else { Console.Error.WriteLine("usage: SqlServerStub [--port N] [--data DIR]"); return 2; }
        }
        data = Path.GetFullPath(data);
        Directory.CreateDirectory(data);
        foreach (var sys in Engine.SystemDatabases)
            if (Engine.FindDatabase(data, sys) == null) Engine.CreateFile(data, sys);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SqlServerStub listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
        Console.Out.Flush();
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() => new Session(client, data).Run()) { IsBackground = true }.Start();
        }
    }
}
