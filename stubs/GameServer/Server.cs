// Stand-in for the game's backend and file server (ABP tokenauth and frontendPlayer endpoints, file download), answering from a data folder over HttpListener.
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed class Server : IDisposable
{
    private const string FrontendPlayer = "/api/services/app/frontendplayer/";

    private readonly HttpListener _listener = new HttpListener();
    // Access token -> user name; tokens live as long as the server.
    private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
    private readonly List<JObject> _gameResults = new List<JObject>();

    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";
    public string DataDir { get; }
    // When set, one line per request is written here.
    public TextWriter Log { get; set; }

    // Bodies received by sendGameResults, oldest first.
    public IReadOnlyList<JObject> GameResults
    {
        get { lock (_gameResults) return _gameResults.ToList(); }
    }

    private Server(int port, string dataDir)
    {
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        Port = port;
        DataDir = Path.GetFullPath(dataDir);
        _listener.Prefixes.Add($"{BaseUrl}/");
        _listener.Start();
        _ = Loop();
    }

    // Listens on 127.0.0.1:port (0 picks a free port); dataDir defaults to the "data" folder beside this assembly.
    public static Server Start(int port, string dataDir = null)
    {
        return new Server(port, dataDir ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data"));
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task Loop()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch
            {
                return;
            }

            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
        try
        {
            switch (request.HttpMethod + " " + path)
            {
                case "POST /api/tokenauth/authenticate": Authenticate(request, response); break;
                case "GET " + FrontendPlayer + "getprofile": GetProfile(request, response); break;
                case "GET " + FrontendPlayer + "getavailableinvestigations": GetAvailableInvestigations(response); break;
                case "GET " + FrontendPlayer + "getlatestinvestigationpackage": GetLatestInvestigationPackage(request, response); break;
                case "GET " + FrontendPlayer + "getticketdetails": GetTicketDetails(request, response); break;
                case "POST " + FrontendPlayer + "sendgameresults": SendGameResults(request, response); break;
                case "GET /api/file/download": Download(request, response); break;
                default: SendJson(response, 404, Envelope(false, null, Error("Not found"))); break;
            }
        }
        catch (Exception e)
        {
            try
            {
                SendJson(response, 500, Envelope(false, null, Error(e.Message)));
            }
            catch
            {
            }
        }
        finally
        {
            Log?.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {response.StatusCode}");
            response.Close();
        }
    }

    private void Authenticate(HttpListenerRequest request, HttpListenerResponse response)
    {
        var input = ReadBody(request);
        var userName = Value(input, "username");
        var user = Users().FirstOrDefault(o =>
            (Same(Value(o, "userName"), userName) || Same(Value(o["profile"], "emailAddress"), userName))
            && Value(o, "password") == Value(input, "password"));
        if (user == null)
        {
            SendJson(response, 500, Envelope(false, null, Error("Login failed!", "Invalid user name or password")));
            return;
        }

        var token = Guid.NewGuid().ToString("N");
        lock (_tokens) _tokens[token] = Value(user, "userName");
        SendJson(response, 200, Envelope(true, new JObject
        {
            ["accessToken"] = token,
            ["encryptedAccessToken"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(token))
        }));
    }

    private void GetProfile(HttpListenerRequest request, HttpListenerResponse response)
    {
        var user = CurrentUser(request);
        if (user == null)
        {
            SendJson(response, 401, Envelope(false, null, Error("Current user did not login to the application!"), true));
            return;
        }

        SendJson(response, 200, Envelope(true, user["profile"]));
    }

    private void GetAvailableInvestigations(HttpListenerResponse response)
    {
        SendJson(response, 200, Envelope(true, new JArray(Investigations().Select(o => o["investigation"]))));
    }

    // An unknown investigation or format gives a null result.
    private void GetLatestInvestigationPackage(HttpListenerRequest request, HttpListenerResponse response)
    {
        var format = request.QueryString["packageFormatVersion"];
        var package = Investigations()
            .Where(o => SameId(Value(o["investigation"], "id"), request.QueryString["investigationId"]))
            .Select(o => (JObject)o["package"].DeepClone())
            .FirstOrDefault(o => string.IsNullOrEmpty(format) || Value(o, "packageFormatVersion") == format);
        package?.Remove("folder");
        SendJson(response, 200, Envelope(true, package));
    }

    // An unknown ticket or wrong secret gives { invalid: true }.
    private void GetTicketDetails(HttpListenerRequest request, HttpListenerResponse response)
    {
        var ticket = Tickets().FirstOrDefault(o =>
            Value(o, "ticketIdentifier") == request.QueryString["ticketIdentifier"]
            && Value(o, "ticketPassword") == request.QueryString["ticketPassword"]);
        var result = ticket != null ? (JObject)ticket["details"].DeepClone() : new JObject();
        result["invalid"] = ticket == null;
        SendJson(response, 200, Envelope(true, result));
    }

    private void SendGameResults(HttpListenerRequest request, HttpListenerResponse response)
    {
        var input = ReadBody(request);
        lock (_gameResults) _gameResults.Add(input);
        var ticket = Tickets().FirstOrDefault(o => SameId(Value(o["details"], "teamPlayerId"), Value(input, "teamPlayerId")));
        SendJson(response, 200, Envelope(true, new JObject
        {
            ["notAuthenticated"] = CurrentUser(request) == null,
            ["noTeamPlayerFound"] = ticket == null,
            ["notValidated"] = ticket != null && !(bool)ticket["validated"],
            ["multipleTeamPlayersFound"] = null
        }));
    }

    // A package file id sends its folder zipped; any other id sends the package file of that name.
    private void Download(HttpListenerRequest request, HttpListenerResponse response)
    {
        var id = request.QueryString["id"];
        byte[] bytes = null;
        foreach (var package in Investigations().Select(o => o["package"]))
        {
            var folder = Path.Combine(DataDir, Value(package, "folder"));
            if (SameId(Value(package, "fileId"), id))
            {
                bytes = Zip(folder, true);
                break;
            }

            if (Guid.TryParse(id, out var fileId) && File.Exists(Path.Combine(folder, fileId.ToString())))
            {
                bytes = File.ReadAllBytes(Path.Combine(folder, fileId.ToString()));
                break;
            }
        }

        if (bytes == null)
        {
            SendJson(response, 404, Envelope(false, null, Error("File not found")));
            return;
        }

        response.StatusCode = 200;
        response.ContentType = "application/octet-stream";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }

    // Top level: files as root entries (InvestigationDataStore flattens by name) and each sub-folder as an
    // inner zip named after it (a scene's analysis web content, unpacked by the app into "<fileId>_dir").
    private static byte[] Zip(string folder, bool topLevel)
    {
        using var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            var files = Directory.GetFiles(folder, "*", topLevel ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories);
            foreach (var file in files.OrderBy(o => o, StringComparer.Ordinal))
            {
                zip.CreateEntryFromFile(file, Path.GetRelativePath(folder, file).Replace('\\', '/'));
            }

            if (topLevel)
            {
                foreach (var directory in Directory.GetDirectories(folder))
                {
                    using var entry = zip.CreateEntry(Path.GetFileName(directory)).Open();
                    entry.Write(Zip(directory, false));
                }
            }
        }

        return stream.ToArray();
    }

    private JObject CurrentUser(HttpListenerRequest request)
    {
        var authorization = request.Headers["Authorization"];
        if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        string userName;
        lock (_tokens)
        {
            if (!_tokens.TryGetValue(authorization.Substring(7).Trim(), out userName))
            {
                return null;
            }
        }

        return Users().FirstOrDefault(o => Value(o, "userName") == userName);
    }

    // Data files are read at each request, so a test can change them while the server runs.
    private IEnumerable<JObject> Users() => ReadData("users.json");
    private IEnumerable<JObject> Tickets() => ReadData("tickets.json");
    private IEnumerable<JObject> Investigations() => ReadData("investigations.json");

    private IEnumerable<JObject> ReadData(string name)
    {
        return JArray.Parse(File.ReadAllText(Path.Combine(DataDir, name))).OfType<JObject>();
    }

    private static JObject ReadBody(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        var text = reader.ReadToEnd();
        return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text) as JObject ?? new JObject();
    }

    // Property names are matched whatever their case: the app sends camelCase or PascalCase.
    private static string Value(JToken token, string name)
    {
        var value = (token as JObject)?.GetValue(name, StringComparison.OrdinalIgnoreCase);
        return value == null || value.Type == JTokenType.Null ? null : (string)value;
    }

    private static bool Same(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private static bool SameId(string a, string b) => Guid.TryParse(a, out var x) && Guid.TryParse(b, out var y) && x == y;

    // The ABP response envelope.
    private static JObject Envelope(bool success, JToken result, JToken error = null, bool unAuthorizedRequest = false)
    {
        return new JObject
        {
            ["success"] = success,
            ["result"] = result ?? JValue.CreateNull(),
            ["error"] = error ?? JValue.CreateNull(),
            ["unAuthorizedRequest"] = unAuthorizedRequest
        };
    }

    private static JObject Error(string message, string details = null)
    {
        return new JObject { ["code"] = 0, ["message"] = message, ["details"] = details };
    }

    private static void SendJson(HttpListenerResponse response, int status, JToken body)
    {
        var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        response.StatusCode = status;
        response.ContentType = "application/json; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }
}
