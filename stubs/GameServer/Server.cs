// The game server stand-in (not the real server): TCP (raw BSON documents back to back) and
// HTTP (/meta/ and /battlestar/meta/ serve the .defs files), both on 127.0.0.1 only.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace GameServer;

public class Server
{
    TcpListener tcp, http;
    readonly List<Connection> connections = new List<Connection>();
    string dataDir;
    public Game Game { get; private set; }

    public void Start(int tcpPort, int httpPort, string dataDir)
    {
        this.dataDir = dataDir;
        Game = new Game(Zip.ReadJson(Path.Combine(dataDir, "statics.json")));
        tcp = new TcpListener(IPAddress.Loopback, tcpPort);
        http = new TcpListener(IPAddress.Loopback, httpPort);
        tcp.Start();
        http.Start();
        new Thread(AcceptGame) { IsBackground = true }.Start();
        new Thread(AcceptHttp) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        tcp?.Stop();
        http?.Stop();
        lock (connections)
        {
            foreach (Connection c in connections) c.Close();
            connections.Clear();
        }
    }

    void AcceptGame()
    {
        try
        {
            while (true)
            {
                Connection c = new Connection(this, tcp.AcceptTcpClient());
                lock (connections) connections.Add(c);
                new Thread(c.Run) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    // For tests: a document the server pushes on its own to every connected client (progress made elsewhere).
    public void Push(BsonDocument doc) { lock (connections) foreach (Connection c in connections) c.Send(doc); }

    internal void Closed(Connection c) { lock (connections) connections.Remove(c); }

    // The player logged in on another connection: the older ones are told to log out.
    internal void LoggedIn(Connection c)
    {
        lock (connections)
            foreach (Connection other in connections)
                if (other != c && other.Player == c.Player)
                    other.Send(new BsonDocument { { "meta", "ClientCmdLogout" }, { "id", 0 }, { "errorCode", -1 } });
    }

    // Sends a document to the player's connections.
    internal void Push(string playerId, BsonDocument doc)
    {
        lock (connections)
            foreach (Connection c in connections)
                if (c.Player?.Id == playerId) c.Send(doc);
    }

    void AcceptHttp()
    {
        try
        {
            while (true)
            {
                TcpClient client = http.AcceptTcpClient();
                new Thread(() => ServeHttp(client)) { IsBackground = true }.Start();
            }
        }
        catch (Exception) { }
    }

    // One GET per connection: /meta/<kind>_<lang>.defs (also under /battlestar/), then close.
    void ServeHttp(TcpClient client)
    {
        using (client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                StringBuilder head = new StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    int b = stream.ReadByte();
                    if (b < 0) return;
                    head.Append((char)b);
                }
                string path = head.ToString().Split(' ')[1].Split('?')[0];
                byte[] body = path == "/mobile/mobilepay.php" ? Payment(stream, head.ToString()) : File(path);
                string status = body == null ? "404 Not Found" : "200 OK";
                body ??= Array.Empty<byte>();
                byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
                    + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(header);
                stream.Write(body);
            }
            catch (Exception) { }
        }
    }

    // The payment server: a form POST with the user, the pack and the store receipt ("request"); a receipt a test
    // marked paid (Game.MarkPaid) is answered "ok" and the credit pushed to the payer, any other refused as unpaid.
    byte[] Payment(NetworkStream stream, string head)
    {
        string length = head.Split("\r\n").First(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Substring(15);
        byte[] data = new byte[int.Parse(length.Trim())];
        for (int read = 0; read < data.Length;) read += stream.Read(data, read, data.Length - read);
        Dictionary<string, string> form = Encoding.UTF8.GetString(data).Split('&').Select(f => f.Split('='))
            .ToDictionary(f => Uri.UnescapeDataString(f[0]), f => Uri.UnescapeDataString(f[1]));
        BsonDocument push;
        Player payer;
        lock (Game) push = Game.PayPack(long.Parse(form["user"]), form["packid"], form.GetValueOrDefault("request", ""), out payer);
        if (push == null) return Encoding.ASCII.GetBytes("unpaid");
        lock (connections)
            foreach (Connection c in connections)
                if (c.Player == payer) c.Send(push);
        return Encoding.ASCII.GetBytes("ok");
    }

    byte[] File(string path)
    {
        if (path.StartsWith("/battlestar/")) path = path.Substring("/battlestar".Length);
        if (!path.StartsWith("/meta/") || !path.EndsWith(".defs")) return null;
        string name = path.Substring(6, path.Length - 11);
        string json;
        if (name.StartsWith("statics_")) json = Path.Combine(dataDir, "statics.json");
        else if (name.StartsWith("localization_"))
        {
            json = Path.Combine(dataDir, name + ".json");
            if (!System.IO.File.Exists(json)) json = Path.Combine(dataDir, "localization_en.json");
        }
        else return null;
        return Zip.Pack(Zip.ReadJson(json));
    }
}

public static class Zip
{
    // JSON to BSON: a number with a decimal point or exponent is a double, any other an int32 (int64 if too big).
    public static BsonDocument ReadJson(string path) => BsonDocument.Parse(System.IO.File.ReadAllText(path));

    // The whole document as BSON, the one entry of a standard zip.
    internal static byte[] Pack(BsonDocument doc)
    {
        MemoryStream ms = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
        using (Stream entry = zip.CreateEntry("data.bson").Open())
            entry.Write(doc.ToBson());
        return ms.ToArray();
    }
}

// One client: reads documents, answers through the Game, pushes ClientCmdKeepAlive.
class Connection
{
    const int KeepAliveSeconds = 5;

    readonly Server server;
    readonly TcpClient client;
    readonly NetworkStream stream;
    Timer keepAlive;
    int keepAliveId;
    public Player Player;
    internal Server Server => server;

    public Connection(Server server, TcpClient client)
    {
        this.server = server;
        this.client = client;
        stream = client.GetStream();
    }

    public void Run()
    {
        keepAlive = new Timer(_ => Send(new BsonDocument { { "meta", "ClientCmdKeepAlive" }, { "id", 0 }, { "errorCode", -1 },
            { "cmdId", Interlocked.Increment(ref keepAliveId) } }), null, 0, KeepAliveSeconds * 1000);
        try
        {
            byte[] len = new byte[4];
            while (true)
            {
                stream.ReadExactly(len);
                byte[] data = new byte[BitConverter.ToInt32(len, 0)];
                len.CopyTo(data, 0);
                stream.ReadExactly(data, 4, data.Length - 4);
                BsonDocument cmd = BsonSerializer.Deserialize<BsonDocument>(data);
                if (cmd["meta"].AsString == "ServerCmdLogout") break;
                BsonDocument resp;
                lock (server.Game) resp = server.Game.Handle(this, cmd);
                if (resp != null) Send(resp);
                if (cmd["meta"].AsString == "ServerCmdLogin" && Player != null) server.LoggedIn(this);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is EndOfStreamException) { }
        catch (Exception e) { Console.WriteLine("GameServer: " + e); }
        Close();
        server.Closed(this);
    }

    public void Send(BsonDocument doc)
    {
        byte[] bytes = doc.ToBson();
        try { lock (stream) stream.Write(bytes); }
        catch (Exception) { Close(); }
    }

    public void Close()
    {
        keepAlive?.Dispose();
        client.Close();
    }
}
