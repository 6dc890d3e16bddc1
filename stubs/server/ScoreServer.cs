// Stand-in for the game's update server and score server: a small HTTP server on loopback that
// answers the URLs the game asks for, which reach it through the http_proxy setting.
// Usage: server [PORT] [VERSION]   (the version that version-android.txt gives; 1.0 by default)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class ScoreServer
{
    public string version;
    public int port;
    readonly Dictionary<string, string> names = new Dictionary<string, string>();
    readonly Dictionary<string, Dictionary<string, ulong>> scores = new Dictionary<string, Dictionary<string, ulong>>();
    TcpListener listener;

    public ScoreServer(string version) { this.version = version; }

    public static void Main(string[] args)
    {
        ScoreServer server = new ScoreServer(args.Length > 1 ? args[1] : "1.0");
        server.Start(args.Length > 0 ? int.Parse(args[0]) : 8765);
        Console.WriteLine("server stand-in on 127.0.0.1:" + server.port + ", version " + server.version);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on loopback; port 0 takes a free one.</summary>
    public void Start(int listenport)
    {
        listener = new TcpListener(IPAddress.Loopback, listenport);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            string[] request = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            string body = null;
            if (request.Length > 1)
            {
                // Through a proxy the target is the whole URL, else only its path.
                Uri uri = new Uri(new Uri("http://localhost"), request[1]);
                lock (this) body = Answer(uri.AbsolutePath, HttpUtility.ParseQueryString(uri.Query));
            }
            byte[] content = Encoding.UTF8.GetBytes(body ?? "not found");
            string head = "HTTP/1.1 " + (body == null ? "404 Not Found" : "200 OK") +
                "\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
            stream.Write(Encoding.ASCII.GetBytes(head));
            stream.Write(content);
        }
    }

    /// <summary>The reply to one request, or null for an unknown one.</summary>
    public string Answer(string path, NameValueCollection query)
    {
        string device = query["uudid"] ?? "";
        string name;
        switch (path.Substring(path.LastIndexOf('/') + 1))
        {
            case "version-android.txt":
                return version;
            case "checkuser.php":
                return names.TryGetValue(device, out name) ? "SUCCESS\n" + name : "Fail";
            case "init.php":
                name = query["username"];
                if (string.IsNullOrEmpty(name) || names.Any(n => n.Value == name && n.Key != device))
                    return "Fail";
                names[device] = name;
                return "SUCCESS\n" + name;
            case "scorepost.php":
                string crc = query["crc"] ?? "";
                ulong score = ulong.Parse(query["score"] ?? "0");
                if (!scores.ContainsKey(crc)) scores[crc] = new Dictionary<string, ulong>();
                if (!scores[crc].TryGetValue(device, out ulong best) || score > best) scores[crc][device] = score;
                return "SUCCESS";
            case "rank.php":
                List<KeyValuePair<string, ulong>> board = scores.GetValueOrDefault(query["crc"] ?? "", new Dictionary<string, ulong>())
                    .OrderByDescending(s => s.Value).ToList();
                int place = board.FindIndex(s => s.Key == device) + 1;
                StringBuilder text = new StringBuilder("RANK " + (place > 0 ? place.ToString() : "-") + "/" + board.Count + "\n");
                foreach (KeyValuePair<string, ulong> s in board.Take(10))
                    text.Append(names.GetValueOrDefault(s.Key, s.Key) + " " + s.Value + "\n");
                return text.ToString();
        }
        return null;
    }
}
