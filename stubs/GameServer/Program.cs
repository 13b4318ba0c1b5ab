// The game server stand-in (not the real server): the command line.
// dotnet run --project stubs/GameServer [data folder]
namespace GameServer;

public static class Program
{
    const int TcpPort = 10000; // the client's Loader.ServerPort
    const int HttpPort = 80;   // the client's static-files URL names no port

    public static void Main(string[] args)
    {
        string dataDir = args.Length > 0 ? args[0] : FindData();
        Server server = new Server();
        server.Start(TcpPort, HttpPort, dataDir);
        Console.WriteLine("Game server stand-in listening on 127.0.0.1: TCP " + TcpPort + ", HTTP " + HttpPort + " (data: " + dataDir + ")");
        Thread.Sleep(Timeout.Infinite);
    }

    // data/ of the repository: looked for upwards from the working folder and from the program's folder.
    static string FindData()
    {
        foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "data", "statics.json")))
                    return Path.Combine(d.FullName, "data");
        throw new DirectoryNotFoundException("data/statics.json not found; pass the data folder as argument");
    }
}
