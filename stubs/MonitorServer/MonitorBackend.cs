// Stand-in for the monitor back end: serves every URL the phone app calls, from data.json, on 127.0.0.1 only,
// and keeps what the app sends (sessions, locks, qualifications, comments, user reports, API log).
using System.Globalization;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace MonitorServer;

/// <summary>Starts the back end in-process (tests) or from Program.</summary>
public static class MonitorBackend
{
    /// <param name="port">the port on 127.0.0.1 (0 = a free port).</param>
    /// <param name="qrImagePath">where the QR environment's PNG goes (default: a file in the temp folder).</param>
    /// <param name="dataPath">a data file to use instead of the data.json built into the assembly.</param>
    public static WebApplication Start(int port = 0, string? qrImagePath = null, string? dataPath = null)
    {
        using var res = typeof(Backend).Assembly.GetManifestResourceStream("MonitorServer.data.json")!;
        var backend = new Backend(dataPath != null ? File.ReadAllText(dataPath) : new StreamReader(res).ReadToEnd());
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        builder.Services.AddSingleton(backend);
        var app = builder.Build();
        backend.Map(app);
        app.Start();
        backend.Url = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/');
        backend.QrImagePath = MonitorServer.Backend.WriteQr(qrImagePath ?? Path.Combine(Path.GetTempPath(), $"monitor-qr-{new Uri(backend.Url).Port}.png"), backend.QrText);
        return app;
    }
    public static Backend Backend(this WebApplication app) => app.Services.GetRequiredService<Backend>();
}

public sealed class Session
{
    public string Token = Guid.NewGuid().ToString().ToUpperInvariant(), Bridge = "", User = "", Login = "", Node = "", Module = "";
    public string? Role;
}

public sealed class Backend
{
    public const string PendingType = "33E1FC38-E1DB-4994-A96C-3244093DBA63";
    const string NoSession = "La sesión no es válida o expiró; inicie sesión de nuevo";
    public JObject Data { get; }
    /// <summary>The Server URL (http://127.0.0.1:PORT); the demo-server setting takes this, the monitor-API setting this + "/monitorapi".</summary>
    public string Url { get; internal set; } = "";
    public string QrImagePath { get; internal set; } = "";
    /// <summary>The QR payload: the first environment's app token and the Server URL.</summary>
    public string QrText => JsonConvert.SerializeObject(new { uuidToken = S(Data["environments"]![0]!["appToken"]), srv = Url });
    readonly object gate = new();
    readonly Dictionary<string, RSA> keys = new();
    readonly Dictionary<string, Session> sessions = new();
    readonly Dictionary<string, string> locks = new();
    readonly Dictionary<string, JObject> quals = new();
    readonly Dictionary<string, List<JObject>> comments = new();
    readonly List<JToken> userReports = new(), apiLog = new();
    readonly List<string> calls = new();

    public Backend(string json)
    {
        Data = JObject.Parse(json);
        foreach (var p in (Data["comments"] as JObject)?.Properties() ?? []) comments[p.Name] = p.Value.Select(c => (JObject)c.DeepClone()).ToList();
    }

    // ---- helpers -------------------------------------------------------------------------------------
    static string S(JToken? t) => t == null || t.Type == JTokenType.Null ? "" : (string)t!;
    static bool Has(IEnumerable<JToken?>? list, string v) => list?.Any(x => S(x) == v) == true;
    static IResult J(object o, int status = 200) => Results.Text(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status);
    static IResult Fail(string message, int status = 200) => J(new { success = false, code = "0", message }, status);
    static object Ok(string message = "") => new { success = true, code = "1", message };
    static IResult Ok(object extra, string message = "") { var o = JObject.FromObject(Ok(message)); o.Merge(JObject.FromObject(extra)); return J(o); }
    JToken? Find(string list, string? uuid) => Data[list]!.FirstOrDefault(x => S(x["uuid"]) == uuid);
    JToken User(Session s) => Find("users", s.User)!;
    Session? Auth(JObject b, string field = "uuidToken") => sessions.GetValueOrDefault(S(b[field]));
    IEnumerable<JToken> Visible(Session s) => Data["structures"]!.Where(x => Has(x["nodes"], s.Node));
    JToken? Structure(Session s, string uuid) => Visible(s).FirstOrDefault(x => S(x["uuid"]) == uuid);
    JToken Group(JToken a) => Find("groups", S(a["group"]))!;
    JToken StructOf(JToken a) => Find("structures", S(Group(a)["structure"]))!;
    string[] Values(JToken a) => a["v"]!.Select(S).Prepend(S(Group(a)["value"])).ToArray();
    static DateTime At(JToken a) => DateTime.Today.AddDays((int?)a["day"] ?? 0) + TimeSpan.Parse(S(a["time"]), CultureInfo.InvariantCulture);
    decimal Amount(JToken a) { var i = StructOf(a)["columns"]!.ToList().FindIndex(c => S(c[3]) == "monto.png"); return i < 0 ? 0 : decimal.Parse(Values(a)[i], CultureInfo.InvariantCulture); }
    static string Money(decimal v) => "$" + v.ToString("N2", CultureInfo.InvariantCulture);
    static string Initials(string name) => string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));
    static object DP(DateTime d) => new { day = d.Day, month = d.Month, year = d.Year, hour = d.Hour, minute = d.Minute, second = d.Second };
    static DateTime? Dt(JToken? t) { try { return t is JObject o ? new DateTime((int)o["year"]!, (int)o["month"]!, (int)o["day"]!, (int?)o["hour"] ?? 0, (int?)o["minute"] ?? 0, (int?)o["second"] ?? 0) : null; } catch { return null; } }
    static object Gen(JToken x) => new { uuid = S(x["uuid"]), name = S(x["name"]), description = S(x["description"] ?? x["name"]) };
    bool Blocked(Session s, string group) => locks.TryGetValue(group, out var l) && l != s.User;
    string Key(JToken st, string hash, string value) => $"{S(st["uuid"])}|{hash}|{value}";
    IEnumerable<JToken> Conditions(JToken a) => StructOf(a)["conditions"]!.Where(c => Has(a["rules"], S(c[0])));
    string Message(JToken a) => $"Operación {S(a["tx"])} por {Money(Amount(a))} en {Values(a).Last()}: {string.Join(", ", Conditions(a).Select(c => S(c[1])))}";

    /// <summary>The one place that reads a password the app encrypted (Base64 of RSA over UTF-8). Switch the padding here.</summary>
    static string? Decrypt(RSA key, string base64)
    {
        try { return Encoding.UTF8.GetString(key.Decrypt(Convert.FromBase64String(base64), RSAEncryptionPadding.OaepSHA256)); }
        catch (Exception e) when (e is FormatException or CryptographicException) { return null; }
    }
    RSA RsaOf(string bridge) { if (!keys.TryGetValue(bridge, out var k)) keys[bridge] = k = RSA.Create(2048); return k; }
    string PublicKey(string bridge) => Convert.ToBase64String(RsaOf(bridge).ExportSubjectPublicKeyInfo());

    /// <summary>Lists the user's and queue filters: "queue" = that queue, anything else = every queue the user is in.</summary>
    IEnumerable<JToken> Alerts(Session s, JToken st, JObject b, string filter, string value) => Data["alerts"]!.Where(a =>
        S(Group(a)["structure"]) == S(st["uuid"]) && Has(b["uuidEvents"], S(a["event"])) && Has(Find("queues", S(a["queue"]))?["users"], s.Login)
        && (filter != "queue" || S(a["queue"]) == value));

    static (DateTime From, DateTime To)? Range(JToken? d)
    {
        if (d is not JObject p || (bool?)p["all"] == true) return null;
        DateTime end = DateTime.Today.AddDays(1).AddTicks(-1), next = DateTime.Today.AddDays(1);
        var n = Math.Max(1, (int?)p["intervalValue"] ?? 1);
        return S(p["intervalName"]) switch
        {
            "dayOptionSearchDataType" => (next.AddDays(-n), end),
            "monthOptionSearchDataType" => (next.AddMonths(-n), end),
            "yearOptionSearchDataType" => (next.AddYears(-n), end),
            _ => (Dt(p["startDate"]) ?? DateTime.MinValue, Dt(p["endDate"]) ?? DateTime.MaxValue),
        };
    }

    object Parent(Session s, JToken g, List<JToken> kids)
    {
        var st = Find("structures", S(g["structure"]))!; var last = kids.Max(At); var id = S(g["uuid"]);
        return new
        {
            alertId = id, grouperColumnHash = S(st["columns"]![0]![0]), uuidColumnGrouper = S(st["columns"]![0]![1]), grouperColumnValue = S(g["value"]),
            identifierColumn = S(g["value"]), descriptorColumn = S(g["descriptor"]), mainScoreColumn = (double)g["score"]!, iconAlert = S(g["value"]),
            transactionAmountColumn = Money(kids.Sum(Amount)), dateColumn = last.ToString("dd/MM/yyyy"), hourColumn = last.ToString("HH:mm:ss"),
            numberOfAlerts = kids.Count.ToString(), blocked = Blocked(s, id),
        };
    }

    object Child(Session s, JToken a)
    {
        var g = Group(a); var st = StructOf(a); var at = At(a); var v = Values(a); quals.TryGetValue(S(a["uuid"]), out var q);
        return new
        {
            alertId = S(a["uuid"]), hashColumn = S(st["columns"]![0]![0]), grouperColumnValue = v[0], transactionID = S(a["tx"]),
            identifierColumn = v[0], identifierDetailColumn = S(a["tx"]), descriptorColumn = S(g["descriptor"]), descriptorDetailColumn = v.Last(),
            mainScoreColumn = (double)g["score"]!, iconAlert = v[0], transactionAmountColumn = Money(Amount(a)),
            dateColumn = at.ToString("dd/MM/yyyy"), hourColumn = at.ToString("HH:mm:ss"),
            numberOfAlerts = 1, qualificationIcon = q == null ? "" : S(q["icon"]), blocked = Blocked(s, S(g["uuid"])),
            detailTransaction = st["columns"]!.Select((c, i) => new { columnName = S(c[2]), columnValue = v[i], dataIndexHash = "COL-" + S(c[0]) }),
        };
    }

    object Visor(JToken t)
    {
        IEnumerable<JToken> L(string k) => t[k] ?? new JArray();
        return new
        {
            uuid = S(t["uuid"]), name = S(t["name"]), qualificationName = S(t["name"]),
            resultType = L("results").Select(r => new { uuid = S(r[0]), resultTypeName = S(r[1]) }),
            actionTaken = L("actions").Select(r => new { uuid = S(r[0]), actionTakenName = S(r[1]) }),
            indicators = L("indicators").Select(r => new { uuidIndicator = S(r[0]), uuid = S(r[0]), name = S(r[1]), nameIndicator = S(r[2]), value = 0.0, editable = true, visible = true }),
            pendingType = L("pending").Select(p => new { uuid = S(p["uuid"]), name = S(p["name"]), pendingTypeName = S(p["name"]), description = S(p["name"]), minutes = (int)p["minutes"]!, remember = (bool)p["remember"]!, specificDate = (bool)p["specificDate"]!, times = (bool)p["times"]! }),
        };
    }

    /// <summary>A user name is login@domain, the domain being one of the user's nodes that the environment holds.</summary>
    (JToken? User, JToken? Node) Named(string username, JToken env)
    {
        var parts = username.Trim().ToLowerInvariant().Split('@');
        var user = Data["users"]!.FirstOrDefault(u => S(u["login"]) == parts[0]);
        return (user, parts.Length != 2 || user == null ? null
            : Data["nodes"]!.FirstOrDefault(x => S(x["domain"]) == parts[1] && Has(user["nodes"], S(x["uuid"])) && Has(env["nodes"], S(x["uuid"]))));
    }

    Session NewSession(JToken user, string bridge, string node, string module, string? role)
    {
        var s = new Session { Bridge = bridge, User = S(user["uuid"]), Login = S(user["login"]), Node = node, Module = module, Role = role };
        sessions[s.Token] = s;
        return s;
    }

    // ---- routes --------------------------------------------------------------------------------------
    internal void Map(WebApplication app)
    {
        app.Use(async (c, next) => { await next(); lock (gate) { calls.Add($"{c.Request.Method} {c.Request.Path} {c.Response.StatusCode}"); if (calls.Count > 500) calls.RemoveAt(0); } });
        void P(string path, Func<JObject, HttpContext, IResult> h) => app.MapPost(path, async (HttpContext c) =>
        {
            JObject b;
            try { b = JObject.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()); } catch (JsonException) { return Fail("El cuerpo de la solicitud no es JSON", 400); }
            try { lock (gate) return h(b, c); } catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or NullReferenceException) { return Fail("Solicitud inválida: " + e.Message, 400); }
        });
        string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}";

        // Environment: login config and public key on the Server URL, keyed by app token and bridge.
        P("/userInteraction.svc/get/mobile/login/config", (b, c) =>
        {
            var env = Data["environments"]!.FirstOrDefault(e => S(e["appToken"]) == S(b["uuidToken"]));
            if (env == null) return Fail("El código de la aplicación no es válido");
            var srv = Base(c); var m = Find("modules", S(env["module"]))!; var n = Find("nodes", S(env["node"]))!;
            var name = S(Named(S(env["username"]), env).User?["fullName"]);
            return Ok(new
            {
                avatar = Initials(name), userFullName = name, username = S(env["username"]), uuidBridge = S(env["bridge"]), publicKey = PublicKey(S(env["bridge"])),
                uuidLanguage = S(env["language"]), nameLanguage = S(Find("languages", S(env["language"]))?["initials"]),
                uuidModule = S(m["uuid"]), nameModule = S(m["name"]), nickNameModule = S(m["nickName"]), uuidNode = S(n["uuid"]), nameNode = S(n["text"]), nickNameNode = S(n["nickName"]),
                uuidRole = S(env["role"]), nameRole = S(Find("roles", S(env["role"]))?["name"]),
                connectionEndpoint = new[] { ("Server", ""), ("Security", "/security"), ("Alert", "/alert"), ("Config", "/config"), ("Reports", "/reports"), ("Dashboard", "/dashboard") }
                    .Select(e => new { name = e.Item1, value = srv + e.Item2 }),
            });
        });
        // The app sends the literal uuidToken "YOUR_UUID_TOKEN" here, so the call is keyed by its bridge.
        P("/userInteraction.svc/login/getPublicKey", (b, c) =>
            Data["environments"]!.Any(e => S(e["bridge"]) == S(b["bridge"])) ? Ok(new { uuidPublicKey = PublicKey(S(b["bridge"])) }) : Fail("Ambiente desconocido"));

        // Security
        P("/security/userInteraction.svc/login", (b, c) =>
        {
            var env = Data["environments"]!.FirstOrDefault(e => S(e["bridge"]) == S(b["bridge"]));
            if (env == null) return Fail("Ambiente desconocido");
            var password = Decrypt(RsaOf(S(env["bridge"])), S(b["password"]));
            if (password == null) return Fail("No se pudo leer la contraseña cifrada");
            var (user, node) = Named(S(b["user"]), env);
            if (node == null || S(user!["password"]) != password)
                return Fail("Usuario o contraseña incorrectos");
            var s = NewSession(user, S(env["bridge"]), S(node["uuid"]), S(env["module"]), null);
            return Ok(new
            {
                token = s.Token,
                organizationNode = new
                {
                    name = S(node["text"]), uuid = new[] { S(node["uuid"]) },
                    moduleList = ((JObject)user["modules"]!).Properties().OrderBy(p => p.Name == S(env["module"]) ? 0 : 1).Select(p =>
                    {
                        return new
                        {
                            uuid = p.Name, mobile = (bool)Find("modules", p.Name)!["mobile"]!,
                            roleList = p.Value.Select(r => Find("roles", S(r))!).Select(r => new { uuid = S(r["uuid"]), name = S(r["name"]), description = S(r["description"]) }),
                        };
                    }),
                },
            });
        });
        P("/security/userInteraction.svc/login/tree/mobile", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s); var roles = user["modules"]?[S(b["module"])];
            if (S(b["bridge"]) != s.Bridge) return Fail("El ambiente no corresponde a la sesión");
            if (!Has(user["nodes"], S(b["organizationNode"]))) return Fail("El usuario no pertenece a ese nodo");
            if (!Has(roles, S(b["role"]))) return Fail("El usuario no tiene ese rol en el módulo");
            (s.Node, s.Module, s.Role) = (S(b["organizationNode"]), S(b["module"]), S(b["role"]));
            return Ok(new { uuidUser = S(user["uuid"]) });
        });
        P("/security/token.svc/tokens/renewalNode", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s); var node = S(b["uuidNode"]) is { Length: > 0 } n ? n : s.Node; var module = S(b["uuidModule"]) is { Length: > 0 } m ? m : s.Module;
            if (!Has(user["nodes"], node)) return Fail("El usuario no pertenece a ese nodo");
            if (user["modules"]?[module] is not { } roles) return Fail("El usuario no tiene acceso a ese módulo");
            sessions.Remove(s.Token);
            return Ok(new { token = NewSession(user, s.Bridge, node, module, Has(roles, s.Role ?? "") ? s.Role : null).Token });
        });
        P("/security/node.svc/nodes/userAndModule", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s);
            if (user["modules"]?[S(b["uuidModule"])] == null) return Fail("El usuario no tiene acceso a ese módulo");
            var env = Data["environments"]!.First(e => S(e["bridge"]) == s.Bridge);
            return Ok(new { OrganizationNodeList = user["nodes"]!.Where(n => Has(env["nodes"], S(n))).Select(n => Find("nodes", S(n))!)
                .Select(n => new { uuid = S(n["uuid"]), text = S(n["text"]), domain = S(n["domain"]) }) });
        });

        // Viewer configuration and its catalogues
        P("/alert/investigationCases.svc/viewerAlert/config", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            var v = User(s)["viewer"]; var st = v == null ? null : Structure(s, S(v["structure"]));
            if (st == null) return J(new { success = true, code = "2", message = "El usuario no tiene un visor de alertas configurado" });
            var q = S(v!["keyFilter"]) == "queue" ? Find("queues", S(v["queue"])) : null;
            return Ok(new { viewerAlertConfig = new
            {
                uuidStructureViewerAlert = S(st["uuid"]), nameStructureViewerAlert = S(st["name"]), recordList = v["events"],
                nameEvent = S(st["events"]!.FirstOrDefault(e => S(e["uuid"]) == S(v["events"]![0]))?["name"]),
                keyFilter = S(v["keyFilter"]), keyFilterValue = q == null ? null : S(q["uuid"]), keyFilterName = q == null ? null : S(q["name"]),
                dateParams = new { all = false, intervalName = S(v["interval"]), intervalValue = (int?)v["intervalValue"] ?? 1, startDate = DP(DateTime.Today), endDate = DP(DateTime.Today.AddDays(1).AddSeconds(-1)) },
            } });
        });
        P("/config/catalogs.svc/visor/getAllStructureViewerAlert", (b, c) => Auth(b) is not { } s ? Fail(NoSession)
            : Ok(new { structureViewerAlert = Visible(s).Select(Gen) }));
        P("/config/catalogs.svc/visor/getEventsByStructureViewerAlert", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { events = st["events"]!.Select(Gen) }));
        P("/config/catalogs.svc/configuration/monitor/queue", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { list = Data["queues"]!.Where(q => S(q["structure"]) == S(st["uuid"]) && Has(q["users"], s.Login) && (S(b["uuidEvent"]) == "" || Has(q["events"], S(b["uuidEvent"]))))
                .Select(Gen) }));

        // Alerts
        P("/alert/investigationCases.svc/dataParent/mobileViewer", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada");
            var r = Range(b["dateParams"]);
            var rows = Alerts(s, st, b, S(b["filter"]), S(b["filterValue"])).Where(a => r == null || (At(a) >= r.Value.From && At(a) <= r.Value.To))
                .GroupBy(a => S(a["group"])).OrderByDescending(g => g.Max(At)).Skip((int?)b["firstRow"] ?? 0).Take((int?)b["rowNumber"] ?? 50)
                .Select(g => Parent(s, Find("groups", g.Key)!, g.ToList())).ToList();
            return rows.Count == 0 ? Fail("No hay alertas para la configuración del visor") : Ok(new { dtParent = rows });
        });
        P("/alert/investigationCases.svc/dataChild/mobileViewer", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada");
            if (S(b["grouperColumnHash"]) != S(st["columns"]![0]![0]) || S(b["uuidGrouperColumn"]) is { Length: > 0 } u && u != S(st["columns"]![0]![1]))
                return Fail("La columna agrupadora no corresponde a la estructura");
            var rows = Alerts(s, st, b, S(b["keyFilter"]), S(b["keyFilterValue"])).Where(a => S(Group(a)["value"]) == S(b["grouperColumnValue"]))
                .OrderByDescending(At).Skip((int?)b["offset"] ?? 0).Take((int?)b["fetch"] ?? 50).Select(a => Child(s, a)).ToList();
            return rows.Count == 0 ? Fail("No hay alertas en el grupo") : Ok(new { dtChilds = rows });
        });
        // The caller reads only the HTTP status of block and qualified, so their refusals are 4xx.
        P("/alert/investigationCases.svc/alert/block", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession, 401);
            var g = Find("groups", S(b["alertId"]));
            if (g == null || Structure(s, S(g["structure"])) == null || S(g["structure"]) != S(b["uuidStructureViewerAlert"]) || S(g["value"]) != S(b["grouperValue"]))
                return Fail("Alerta no encontrada", 404);
            var id = S(g["uuid"]);
            if (Blocked(s, id)) return Fail("La alerta está bloqueada por otro usuario", 409);
            var block = (bool?)b["blocked"] == true;
            if (block) locks[id] = s.User; else locks.Remove(id);
            return J(Ok(block ? "Alerta bloqueada" : "Alerta desbloqueada"));
        });
        JToken? AlertFor(Session s, string id) => Find("alerts", id) is { } a && Structure(s, S(Group(a)["structure"])) != null ? a : null;
        P("/alert/investigationCases/alert/message", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : AlertFor(s, S(b["alertID"])) is not { } a ? Fail("Alerta no encontrada")
            : Ok(new { alertMessage = Message(a) }));
        P("/alert/investigationCases.svc/get/alertConditions", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : AlertFor(s, S(b["uuidAlert"])) is not { } a ? Fail("Alerta no encontrada")
            : S(a["event"]) != S(b["uuidEvent"]) ? Fail("La alerta no pertenece al evento")
            : Ok(new { alertConditions = Conditions(a).Select(x => new { code = (int)x[0]!, name = S(x[1]), description = S(x[2]) }) }));

        // Attachments and comments, keyed by structure, column hash and column value.
        P("/alert/investigationCases/vieweralert/attachment/columns", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { attachments = st["attachmentColumns"]!.Select(h => new { hashColumn = S(h), nameColumn = S(st["columns"]!.First(x => S(x[0]) == S(h))[2]) }) }));
        IResult? BadColumn(Session s, string structure, string hash, string value, out JToken? st)
        {
            st = Structure(s, structure);
            if (st == null) return Fail("Estructura de visor no encontrada");
            if (!Has(st["attachmentColumns"], hash)) return Fail("La columna no admite adjuntos");
            var i = st["columns"]!.ToList().FindIndex(x => S(x[0]) == hash); var sid = S(st["uuid"]);
            return Data["alerts"]!.Any(a => S(Group(a)["structure"]) == sid && Values(a)[i] == value) ? null : Fail("No hay alertas con ese valor");
        }
        P("/alert/comments.svc/comment/read", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (BadColumn(s, S(b["uuidStructureViewerAlert"]), S(b["dataIndexHashColumn"]), S(b["keyValueComment"]), out var st) is { } bad) return bad;
            return Ok(new { valid = comments.GetValueOrDefault(Key(st!, S(b["dataIndexHashColumn"]), S(b["keyValueComment"]))) ?? new List<JObject>() });
        });
        P("/alert/comments.svc/comment", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (BadColumn(s, S(b["uuid"]), S(b["attachmentUuid"]), S(b["relationUuid"]), out var st) is { } bad) return bad;
            if (b["detail"]?["new"] is not JObject n || S(n["text"]).Trim() == "") return Fail("El comentario no tiene texto");
            var name = S(User(s)["fullName"]);
            var rec = new JObject
            {
                ["uuid"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["text"] = S(n["text"]), ["ownerName"] = name, ["origin"] = S(n["origin"]),
                ["latitude"] = (double?)n["latitude"] ?? 0, ["longitude"] = (double?)n["longitude"] ?? 0, ["validityStart"] = JObject.FromObject(DP(DateTime.Now)),
                ["attachments"] = new JArray((n["attachments"] ?? new JArray()).Select(x => new JObject
                    { ["uuid"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["name"] = S(x["name"]), ["fileName"] = S(x["fileName"]), ["file64"] = S(x["file64"]), ["extension"] = S(x["extension"]) })),
            };
            var key = Key(st!, S(b["attachmentUuid"]), S(b["relationUuid"]));
            if (!comments.TryGetValue(key, out var list)) comments[key] = list = new();
            list.Insert(0, rec);
            return J(Ok("Comentario guardado"));
        });

        // Qualification catalogue and qualifying.
        P("/config/visor.svc/getVisor", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, S(b["uuid"])) is not { } st || !st["events"]!.Any(e => S(e["uuid"]) == S(b["uuidEvent"]))
            ? Fail("Estructura o evento no encontrado") : Ok(new { qualificationType = Data["qualificationTypes"]!.Select(Visor) }));
        P("/alert/investigationCases.svc/alert/qualified", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession, 401);
            if (Structure(s, S(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada", 404);
            if (b["qualification"] is not JObject q) return Fail("Falta la calificación", 400);
            if (Find("qualificationTypes", S(q["uuidQualificationType"])) is not { } t) return Fail("Tipo de calificación desconocido", 400);
            var pending = S(t["uuid"]) == PendingType;
            if (pending && !Has(t["pending"]?.Select(p => p["uuid"]), S(q["uuidPendingType"]))) return Fail("Tipo de pendiente desconocido", 400);
            if (!pending && t["results"] is JArray { Count: > 0 } rs && !Has(rs.Select(r => r[0]), S(q["uuidResultType"]))) return Fail("Tipo de resultado desconocido", 400);
            if (!pending && S(q["uuidAction"]) != "" && !Has(t["actions"]?.Select(r => r[0]), S(q["uuidAction"]))) return Fail("Acción tomada desconocida", 400);
            var targets = (q["qualifyAlerts"] ?? new JArray()).Select(x => Find("alerts", S(x["alertID"]))).ToList();
            if (targets.Count == 0 || targets.Any(a => a == null || S(Group(a)["structure"]) != S(st["uuid"]))) return Fail("Alerta no encontrada", 404);
            if (targets.Any(a => Blocked(s, S(a!["group"])))) return Fail("La alerta está bloqueada por otro usuario", 409);
            foreach (var a in targets)
            {
                var rec = (JObject)q.DeepClone(); rec.Remove("qualifyAlerts");
                rec["alertId"] = S(a!["uuid"]); rec["typeName"] = S(t["name"]); rec["icon"] = S(t["icon"]); rec["pending"] = pending; rec["user"] = s.User; rec["at"] = DateTime.Now;
                quals[S(a["uuid"])] = rec;
            }
            return J(Ok($"Alertas calificadas: {targets.Count}"));
        });

        // Reports: list by the session's role, and the viewer page the app's WebView opens.
        IEnumerable<JToken> ReportsOf(Session s)
        {
            var roles = s.Role != null ? new[] { s.Role } : (User(s)["modules"]?[s.Module] ?? new JArray()).Select(S).ToArray();
            return Data["reports"]!.Where(r => r["roles"]!.Any(x => roles.Contains(S(x))));
        }
        P("/dashboard/Store.svc/allowedReport/get/all", (b, c) => Auth(b, "userKey") is not { } s ? Fail(NoSession)
            : Ok(new { list = ReportsOf(s).Select(r => new { uuid = S(r["uuid"]), name = S(r["name"]), description = S(r["description"]) }) }));
        app.MapGet("/reports/Home/Viewer/{token}/{report}/{device}", (string token, string report, string device) =>
        {
            lock (gate)
            {
                static IResult Page(string title, string body, int status = 200) => Results.Content(
                    $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>",
                    "text/html; charset=utf-8", Encoding.UTF8, status);
                if (!sessions.TryGetValue(token, out var s)) return Page("Sesión no válida", "<p>" + NoSession + "</p>", 401);
                if (ReportsOf(s).FirstOrDefault(r => S(r["uuid"]) == report) is not { } rep) return Page("Reporte no disponible", "<p>El reporte no existe o su rol no puede verlo.</p>", 403);
                return Page(S(rep["name"]), $"<p>{WebUtility.HtmlEncode(S(rep["description"]))} · {device}</p>");
            }
        });

        // The monitor API (the app's fixed host): version check, user reports, API log.
        P("/monitorapi/appversion/get", (b, c) =>
        {
            var a = Data["app"]!;
            return Ok(new { latestVersion = S(a["latestVersion"]), url = Base(c) + S(a["url"]) });
        });
        P("/monitorapi/user", (b, c) => { if (S(b["uuid"]) == "") return Fail("Falta uuid", 400); userReports.Add(b); return J(new { code = 200, isSuccess = true, message = "Usuario registrado" }); });
        P("/monitorapi/logapi", (b, c) => { if (S(b["api"]) == "") return Fail("Falta api", 400); apiLog.Add(b); return J(new { code = 200, isSuccess = true, message = "Registro guardado" }); });

        app.MapGet("/debug/state", () => J(Snapshot()));
    }

    /// <summary>A copy of what the app has sent and changed, for tests and for GET /debug/state.</summary>
    public JObject Snapshot()
    {
        lock (gate) return JObject.FromObject(new
        {
            sessions = sessions.Values.Select(s => new { s.Token, s.Bridge, s.User, s.Login, s.Node, s.Module, s.Role }),
            locks = locks.Select(l => new { group = l.Key, User = l.Value }),
            qualifications = quals.Values, comments = comments.Select(c => new { key = c.Key, list = c.Value }),
            userReports, apiLog, calls,
        });
    }

    /// <summary>Writes a QR code of the text as a PNG; returns its full path.</summary>
    public static string WriteQr(string path, string text)
    {
        var px = new ZXing.BarcodeWriterPixelData
        {
            Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.QrCode.QrCodeEncodingOptions { Width = 360, Height = 360, Margin = 2 },
        }.Write(text);
        using var bmp = new SKBitmap(new SKImageInfo(px.Width, px.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        Marshal.Copy(px.Pixels, 0, bmp.GetPixels(), px.Pixels.Length);
        using var png = bmp.Encode(SKEncodedImageFormat.Png, 100);
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllBytes(path, png.ToArray());
        return Path.GetFullPath(path);
    }
}
