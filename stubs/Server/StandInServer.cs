// Stand-in for the game's exercise server: a plain replacement answering from data/, not a rebuild of the real server.
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

/// <summary>
/// Small in-memory exercise server for the game: accounts and tokens, exercise groups, exercises,
/// classroom codes, exercise states and the game websockets. Each instance loads its own copy of
/// the files in data/ and keeps everything it is sent in memory only.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    static readonly JsonSerializerOptions JsonOut = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    sealed class Account { public string Username = "", Email = "", Password = ""; public bool Privacy; }

    sealed class Group
    {
        public string Id = "";
        public Dictionary<string, string> Names = new();
        public int Position;
        public List<string> Children = new(), Exercises = new(), Pending = new();
    }

    readonly object gate = new(); // guards every collection below except sockets
    readonly Dictionary<string, Account> accounts = new(StringComparer.OrdinalIgnoreCase);
    readonly Dictionary<string, string> tokens = new(); // token -> username
    readonly Dictionary<string, string> codes = new(StringComparer.OrdinalIgnoreCase); // classroom code -> group id
    readonly HashSet<(string User, string Code)> joined = new();
    readonly Dictionary<string, JsonObject> states = new(); // username -> {exerciseId: state object or true}
    readonly Dictionary<string, Group> groups = new();
    readonly Dictionary<string, JsonObject> exercises = new(); // read-only after loading
    readonly ConcurrentDictionary<WebSocket, SemaphoreSlim> sockets = new(); // open game sockets and their send locks
    string demoId = "", personalId = "";
    WebApplication app = null!;
    int stopped, upgrading; // upgrading: sockets between handshake and registration

    /// <summary>The address the server actually listens on, e.g. http://127.0.0.1:41234.</summary>
    public Uri BaseAddress { get; private set; } = null!;

    StandInServer() { }

    /// <summary>Loads data/, starts Kestrel on the loopback address with the url's port (0 = any free port) and returns once listening.</summary>
    public static async Task<StandInServer> StartAsync(string url = "http://127.0.0.1:0")
    {
        var s = new StandInServer();
        s.Load(Path.Combine(AppContext.BaseDirectory, "data"));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(LoopbackUrl(url));
        s.app = builder.Build();
        s.MapRoutes();
        await s.app.StartAsync();
        string bound = s.app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        s.BaseAddress = new Uri(bound);
        return s;
    }

    /// <summary>Keeps only the port of the given url (first one if several); the host is always 127.0.0.1, default port 5080.</summary>
    static string LoopbackUrl(string url)
    {
        var m = Regex.Match(url.Split(';')[0].Trim().TrimEnd('/'), @":(\d+)$");
        return $"http://127.0.0.1:{(m.Success ? m.Groups[1].Value : "5080")}";
    }

    /// <summary>Completes when the host begins shutting down (Ctrl+C, SIGTERM or StopAsync).</summary>
    internal Task WaitForShutdownAsync()
    {
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        app.Lifetime.ApplicationStopping.Register(() => done.TrySetResult());
        return done.Task;
    }

    public async Task StopAsync()
    {
        if (Interlocked.Exchange(ref stopped, 1) == 1) return;
        foreach (var (ws, sendLock) in sockets) // say goodbye to the games; remaining sockets are aborted by the stop
        {
            await sendLock.WaitAsync();
            try { await ws.CloseOutputAsync(WebSocketCloseStatus.EndpointUnavailable, "server stopping", new CancellationTokenSource(1000).Token); }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException or ObjectDisposedException) { }
            finally { sendLock.Release(); }
        }
        for (int i = 0; i < 50 && !sockets.IsEmpty; i++) await Task.Delay(10); // let the games answer the close
        await app.StopAsync();
        await app.DisposeAsync();
    }

    public async ValueTask DisposeAsync() => await StopAsync();

    // ---------- data ----------

    /// <summary>Reads accounts, classroom codes, groups and exercise files into this instance's memory.</summary>
    void Load(string dir)
    {
        JsonNode Read(string file) => JsonNode.Parse(File.ReadAllText(Path.Combine(dir, file)))!;
        static List<string> Strings(JsonNode? n) => n?.AsArray().Select(x => (string)x!).ToList() ?? new();

        foreach (var a in Read("accounts.json").AsArray())
            accounts[(string)a!["username"]!] = new Account
            {
                Username = (string)a["username"]!, Email = (string?)a["email"] ?? "", Password = (string)a["password"]!,
                Privacy = (bool?)a["privacy_accepted"] ?? false,
            };
        foreach (var c in Read("classrooms.json").AsArray())
            codes[(string)c!["code"]!] = (string)c["group"]!;

        var g = Read("groups.json");
        demoId = (string)g["demo"]!;
        personalId = (string)g["personal"]!;
        foreach (var n in g["groups"]!.AsArray())
        {
            var group = new Group
            {
                Id = (string)n!["id"]!, Position = (int?)n["position"] ?? 0,
                Names = n["names"]?.AsObject().ToDictionary(p => p.Key, p => (string)p.Value!) ?? new(),
                Children = Strings(n["children"]), Exercises = Strings(n["exercises"]), Pending = Strings(n["pending"]),
            };
            groups[group.Id] = group;
        }

        foreach (var file in Directory.GetFiles(Path.Combine(dir, "exercises"), "*.json"))
            exercises[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file))!.AsObject();
    }

    /// <summary>Ids of the group and every group below it.</summary>
    HashSet<string> Tree(string rootId)
    {
        var seen = new HashSet<string>();
        var todo = new Stack<string>([rootId]);
        while (todo.TryPop(out var id))
            if (groups.TryGetValue(id, out var g) && seen.Add(id))
                g.Children.ForEach(todo.Push);
        return seen;
    }

    /// <summary>The language block to use: the requested one if the exercise has it, else en.</summary>
    static string LangOf(JsonObject e, string lang) =>
        e["locale"] is JsonObject l && l.ContainsKey(lang) && e[lang] is JsonObject ? lang : "en";

    /// <summary>Group form: id, name, position and recursively children and exercise entries.</summary>
    JsonObject GroupForm(Group g, string lang) => new()
    {
        ["id"] = g.Id,
        ["name"] = g.Names.GetValueOrDefault(lang) ?? g.Names.GetValueOrDefault("en") ?? g.Id,
        ["position"] = g.Position,
        ["children"] = new JsonArray(g.Children.Where(groups.ContainsKey).Select(c => (JsonNode)GroupForm(groups[c], lang)).ToArray()),
        ["exercises"] = new JsonArray(g.Exercises.Select(e => (JsonNode)ExerciseEntry(e, lang)).ToArray()),
    };

    /// <summary>An exercise as listed inside a group: id, name in lang, position and version from its file.</summary>
    JsonObject ExerciseEntry(string id, string lang)
    {
        if (!exercises.TryGetValue(id, out var e))
            return new() { ["id"] = id, ["name"] = id, ["position"] = 0, ["version"] = 1 };
        return new()
        {
            ["id"] = id,
            ["name"] = (string?)e[LangOf(e, lang)]?["name"] ?? id,
            ["position"] = e["position"]?.DeepClone() ?? 0,
            ["version"] = e["version"]?.DeepClone() ?? 1,
        };
    }

    /// <summary>The exercise file with only one language block left and locale reduced to that language.</summary>
    static JsonObject ExerciseForm(JsonObject e, string lang)
    {
        string l = LangOf(e, lang);
        var reply = e.DeepClone().AsObject();
        var locale = e["locale"] as JsonObject;
        foreach (var key in locale?.Select(p => p.Key).Where(k => k != l) ?? [])
            reply.Remove(key);
        reply["locale"] = new JsonObject { [l] = locale?[l]?.DeepClone() ?? l };
        return reply;
    }

    /// <summary>Moves the pending exercises of the personal tree into the exercise lists (the stdin line "new").</summary>
    void MovePending()
    {
        lock (gate)
            foreach (var id in Tree(personalId))
            {
                var g = groups[id];
                g.Exercises.AddRange(g.Pending.Where(p => !g.Exercises.Contains(p)));
                g.Pending.Clear();
            }
    }

    // ---------- http helpers ----------

    static IResult Json(object value, int status = 200) => Results.Json(value, JsonOut, statusCode: status);

    static IResult Error(int status, string code, string description) =>
        Json(new { error = code, error_description = description }, status);

    static IResult NoToken() => Error(401, "invalid_token", "The access token is missing or unknown.");

    static IResult NotFound(string what) => Error(404, "not_found", $"There is no {what}.");

    static string Lang(HttpContext c)
    {
        string l = c.Request.Query["lang"].ToString().Trim().ToLowerInvariant().Split('-', '_')[0];
        return l == "" ? "en" : l;
    }

    /// <summary>The user behind the bearer token (or, for the websocket, the access_token query), null if none.</summary>
    string? UserOf(HttpContext c, bool allowQuery = false)
    {
        string header = c.Request.Headers.Authorization.ToString();
        string? token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
        if (token == null && allowQuery) token = c.Request.Query["access_token"].ToString();
        lock (gate) return token != null && tokens.TryGetValue(token, out var user) ? user : null;
    }

    /// <summary>The request body as a JSON object, null if it is not one.</summary>
    static async Task<JsonObject?> BodyObject(HttpContext c)
    {
        try { return await JsonNode.ParseAsync(c.Request.Body) as JsonObject; }
        catch (JsonException) { return null; }
    }

    static string? Text(JsonObject o, string key) =>
        o[key] is JsonValue v && v.TryGetValue(out string? s) && s.Trim() != "" ? s.Trim() : null;

    IResult Grant(string user)
    {
        string token = Guid.NewGuid().ToString("N");
        lock (gate) tokens[token] = user;
        return Json(new { access_token = token, token_type = "bearer", expires_in = 86400 });
    }

    JsonObject StatesOf(string user) =>
        states.TryGetValue(user, out var s) ? s : states[user] = new JsonObject();

    // ---------- endpoints ----------

    void MapRoutes()
    {
        app.UseWebSockets();
        app.MapPost("/oauth/token", (Delegate)Token);
        app.MapPost("/api/register", (Delegate)Register);
        app.MapGet("/api/me", (HttpContext c) =>
        {
            if (UserOf(c) is not string u) return NoToken();
            lock (gate) return Json(new { username = u, privacy_accepted = accounts[u].Privacy });
        });
        app.MapPost("/api/privacy", (HttpContext c) =>
        {
            if (UserOf(c) is not string u) return NoToken();
            lock (gate) accounts[u].Privacy = true;
            return Json(new { accepted = true });
        });
        app.MapGet("/api/groups/{**id}", (HttpContext c, string id) => UserOf(c) is null ? NoToken() : GroupReply(id, Lang(c), false));
        app.MapGet("/api/public/groups/{**id}", (HttpContext c, string id) => GroupReply(id, Lang(c), true));
        app.MapGet("/api/exercises/{id}", (HttpContext c, string id) => UserOf(c) is null ? NoToken() : ExerciseReply(id, Lang(c), false));
        app.MapGet("/api/public/exercises/{id}", (HttpContext c, string id) => ExerciseReply(id, Lang(c), true));
        app.MapPost("/api/classrooms/join", (Delegate)Join);
        app.MapPut("/api/states/{exerciseId}", PutState);
        app.MapPost("/api/states", (Delegate)PostStates);
        app.MapGet("/api/states", (HttpContext c) =>
        {
            if (UserOf(c) is not string u) return NoToken();
            lock (gate) return Json(StatesOf(u).DeepClone());
        });
        app.Map("/ws", Socket);
    }

    /// <summary>POST /oauth/token: password grant against the known accounts.</summary>
    async Task<IResult> Token(HttpContext c)
    {
        if (!c.Request.HasFormContentType) return Error(400, "invalid_request", "Expected a form-urlencoded body.");
        var form = await c.Request.ReadFormAsync();
        if (form["grant_type"] != "password") return Error(400, "unsupported_grant_type", "Only grant_type=password is supported.");
        lock (gate)
            if (accounts.TryGetValue(form["username"].ToString(), out var a) && a.Password == form["password"])
                return Grant(a.Username);
        return Error(400, "invalid_grant", "Invalid username or password.");
    }

    /// <summary>POST /api/register: creates the account and answers like a token grant.</summary>
    async Task<IResult> Register(HttpContext c)
    {
        if (await BodyObject(c) is not JsonObject body) return Error(400, "invalid_request", "Expected a JSON object.");
        foreach (var key in new[] { "username", "email", "password" })
            if (Text(body, key) == null) return Error(400, "invalid_request", $"The field '{key}' is missing.");
        string user = Text(body, "username")!;
        lock (gate)
        {
            if (accounts.ContainsKey(user)) return Error(409, "user_exists", "This user name is already taken.");
            accounts[user] = new Account { Username = user, Email = Text(body, "email")!, Password = (string)body["password"]! };
        }
        return Grant(user);
    }

    /// <summary>Groups: "demo"/"me" give the id only; a path "a/b/c" looks up its last id; public replies only serve "demo/..." inside the demo tree.</summary>
    IResult GroupReply(string id, string lang, bool isPublic)
    {
        string[] parts = id.Split('/', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 1 && parts[0] == "demo") return Json(new { id = demoId });
        if (parts.Length == 1 && parts[0] == "me" && !isPublic) return Json(new { id = personalId });
        if (parts.Length == 0 || (isPublic && (parts[0] != "demo" || parts.Length < 2))) return NotFound($"group '{id}'");
        string gid = parts[^1];
        lock (gate)
        {
            if (!groups.TryGetValue(gid, out var g) || (isPublic && !Tree(demoId).Contains(gid))) return NotFound($"group '{id}'");
            return Json(GroupForm(g, lang));
        }
    }

    /// <summary>Exercises in server form for one language; public ones only from the demo tree.</summary>
    IResult ExerciseReply(string id, string lang, bool isPublic)
    {
        if (!exercises.TryGetValue(id, out var e)) return NotFound($"exercise '{id}'");
        if (isPublic)
            lock (gate)
                if (!Tree(demoId).Any(g => groups[g].Exercises.Contains(id))) return NotFound($"exercise '{id}'");
        return Json(ExerciseForm(e, lang));
    }

    /// <summary>POST /api/classrooms/join: records that the user joined the code's classroom.</summary>
    async Task<IResult> Join(HttpContext c)
    {
        if (UserOf(c) is not string u) return NoToken();
        if (await BodyObject(c) is not JsonObject body || Text(body, "code") is not string code)
            return Error(400, "invalid_request", "The field 'code' is missing.");
        lock (gate)
        {
            if (!codes.ContainsKey(code)) return Error(404, "unknown_code", "There is no classroom with this code.");
            if (!joined.Add((u, code.ToUpperInvariant()))) return Error(409, "already_joined", "You have already joined this classroom.");
        }
        return Results.NoContent();
    }

    /// <summary>PUT /api/states/{exerciseId}: stores the state object of one exercise for the user.</summary>
    async Task<IResult> PutState(HttpContext c, string exerciseId)
    {
        if (UserOf(c) is not string u) return NoToken();
        if (await BodyObject(c) is not JsonObject body) return Error(400, "invalid_request", "Expected a JSON object.");
        lock (gate) StatesOf(u)[exerciseId] = body;
        return Results.NoContent();
    }

    /// <summary>POST /api/states: merges the solved-exercise list; a stored state object is not replaced.</summary>
    async Task<IResult> PostStates(HttpContext c)
    {
        if (UserOf(c) is not string u) return NoToken();
        if (await BodyObject(c) is not JsonObject body) return Error(400, "invalid_request", "Expected a JSON object.");
        lock (gate)
        {
            var mine = StatesOf(u);
            foreach (var (key, value) in body)
                if (mine[key] is not JsonObject) mine[key] = value?.DeepClone();
        }
        return Results.NoContent();
    }

    /// <summary>GET /ws: keeps the game socket open for pushes, reads and ignores what the game sends.</summary>
    async Task Socket(HttpContext c)
    {
        if (UserOf(c, allowQuery: true) is null) { await NoToken().ExecuteAsync(c); return; }
        if (!c.WebSockets.IsWebSocketRequest) { await Error(400, "invalid_request", "Expected a websocket upgrade.").ExecuteAsync(c); return; }
        Interlocked.Increment(ref upgrading);
        WebSocket ws;
        var sendLock = new SemaphoreSlim(1, 1);
        try { ws = await c.WebSockets.AcceptWebSocketAsync(); sockets[ws] = sendLock; }
        finally { Interlocked.Decrement(ref upgrading); }
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(c.RequestAborted, app.Lifetime.ApplicationStopping);
        var buffer = new byte[4096];
        try
        {
            while (ws.State == WebSocketState.Open)
            {
                var r = await ws.ReceiveAsync(buffer, cancel.Token);
                if (r.MessageType != WebSocketMessageType.Close) continue;
                sockets.TryRemove(ws, out _);
                await sendLock.WaitAsync();
                try { if (ws.State == WebSocketState.CloseReceived) await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
                finally { sendLock.Release(); }
            }
        }
        catch (Exception e) when (e is OperationCanceledException or WebSocketException) { }
        finally { sockets.TryRemove(ws, out _); ws.Dispose(); }
    }

    // ---------- pushes ----------

    /// <summary>
    /// Sends one line verbatim as a text message to every open game socket and returns how many were reached.
    /// Empty lines are ignored; "new" first moves the pending personal exercises into their group.
    /// </summary>
    public async Task<int> PushAsync(string line)
    {
        if (string.IsNullOrWhiteSpace(line)) return 0;
        if (line.Trim() == "new") MovePending();
        // A game whose handshake already got its answer may not be registered yet: wait a moment for it.
        for (int i = 0; i < 100 && Volatile.Read(ref upgrading) > 0; i++) await Task.Delay(10);
        byte[] bytes = Encoding.UTF8.GetBytes(line);
        int reached = 0;
        foreach (var (ws, sendLock) in sockets)
        {
            await sendLock.WaitAsync();
            try
            {
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                if (ws.State != WebSocketState.Open) continue;
                await ws.SendAsync(bytes, WebSocketMessageType.Text, true, timeout.Token);
                reached++;
            }
            catch (Exception e) when (e is OperationCanceledException or WebSocketException or ObjectDisposedException) { }
            finally { sendLock.Release(); }
        }
        return reached;
    }
}
