// Stand-in for the game's backend host: starts GameServer.Server on 127.0.0.1:<port> until Ctrl+C or SIGTERM.
namespace GameServer;

public static class Program
{
    // Usage: GameServer <port> [dataDir]
    public static int Main(string[] args)
    {
        if (args.Length < 1 || !int.TryParse(args[0], out var port))
        {
            Console.Error.WriteLine("usage: GameServer <port> [dataDir]");
            return 2;
        }

        using var server = Server.Start(port, args.Length > 1 ? args[1] : null);
        server.Log = Console.Out;
        Console.WriteLine($"GameServer listening on {server.BaseUrl}/ (data: {server.DataDir})");
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
        stop.Wait();
        return 0;
    }
}
