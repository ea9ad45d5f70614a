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
    public string QrText => JsonConvert.SerializeObject(new { uuidToken = Str(Data["environments"]![0]!["appToken"]), srv = Url });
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
    static string Str(JToken? t) => t == null || t.Type == JTokenType.Null ? "" : (string)t!;
    static bool Has(IEnumerable<JToken?>? list, string v) => list?.Any(x => Str(x) == v) == true;
    static IResult JsonReply(object o, int status = 200) => Results.Text(JsonConvert.SerializeObject(o), "application/json", Encoding.UTF8, status);
    static IResult Fail(string message, int status = 200) => JsonReply(new { success = false, code = "0", message }, status);
    static object Ok(string message = "") => new { success = true, code = "1", message };
    static IResult Ok(object extra, string message = "") { var o = JObject.FromObject(Ok(message)); o.Merge(JObject.FromObject(extra)); return JsonReply(o); }
    JToken? Find(string list, string? uuid) => Data[list]!.FirstOrDefault(x => Str(x["uuid"]) == uuid);
    JToken User(Session s) => Find("users", s.User)!;
    Session? Auth(JObject b, string field = "uuidToken") => sessions.GetValueOrDefault(Str(b[field]));
    IEnumerable<JToken> Visible(Session s) => Data["structures"]!.Where(x => Has(x["nodes"], s.Node));
    JToken? Structure(Session s, string uuid) => Visible(s).FirstOrDefault(x => Str(x["uuid"]) == uuid);
    JToken Group(JToken a) => Find("groups", Str(a["group"]))!;
    JToken StructOf(JToken a) => Find("structures", Str(Group(a)["structure"]))!;
    string[] Values(JToken a) => a["v"]!.Select(Str).Prepend(Str(Group(a)["value"])).ToArray();
    static DateTime At(JToken a) => DateTime.Today.AddDays((int?)a["day"] ?? 0) + TimeSpan.Parse(Str(a["time"]), CultureInfo.InvariantCulture);
    decimal Amount(JToken a) { var i = StructOf(a)["columns"]!.ToList().FindIndex(c => Str(c[3]) == "monto.png"); return i < 0 ? 0 : decimal.Parse(Values(a)[i], CultureInfo.InvariantCulture); }
    static string Money(decimal v) => "$" + v.ToString("N2", CultureInfo.InvariantCulture);
    static string Initials(string name) => string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpperInvariant(w[0])));
    static object DateParts(DateTime d) => new { day = d.Day, month = d.Month, year = d.Year, hour = d.Hour, minute = d.Minute, second = d.Second };
    static DateTime? ReadDate(JToken? t) { try { return t is JObject o ? new DateTime((int)o["year"]!, (int)o["month"]!, (int)o["day"]!, (int?)o["hour"] ?? 0, (int?)o["minute"] ?? 0, (int?)o["second"] ?? 0) : null; } catch { return null; } }
    static object Gen(JToken x) => new { uuid = Str(x["uuid"]), name = Str(x["name"]), description = Str(x["description"] ?? x["name"]) };
    bool Blocked(Session s, string group) => locks.TryGetValue(group, out var l) && l != s.User;
    string Key(JToken st, string hash, string value) => $"{Str(st["uuid"])}|{hash}|{value}";
    IEnumerable<JToken> Conditions(JToken a) => StructOf(a)["conditions"]!.Where(c => Has(a["rules"], Str(c[0])));
    string Message(JToken a) => $"Operación {Str(a["tx"])} por {Money(Amount(a))} en {Values(a).Last()}: {string.Join(", ", Conditions(a).Select(c => Str(c[1])))}";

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
        Str(Group(a)["structure"]) == Str(st["uuid"]) && Has(b["uuidEvents"], Str(a["event"])) && Has(Find("queues", Str(a["queue"]))?["users"], s.Login)
        && (filter != "queue" || Str(a["queue"]) == value));

    static (DateTime From, DateTime To)? Range(JToken? d)
    {
        if (d is not JObject p || (bool?)p["all"] == true) return null;
        DateTime end = DateTime.Today.AddDays(1).AddTicks(-1), next = DateTime.Today.AddDays(1);
        var n = Math.Max(1, (int?)p["intervalValue"] ?? 1);
        return Str(p["intervalName"]) switch
        {
            "dayOptionSearchDataType" => (next.AddDays(-n), end),
            "monthOptionSearchDataType" => (next.AddMonths(-n), end),
            "yearOptionSearchDataType" => (next.AddYears(-n), end),
            _ => (ReadDate(p["startDate"]) ?? DateTime.MinValue, ReadDate(p["endDate"]) ?? DateTime.MaxValue),
        };
    }

    object Parent(Session s, JToken g, List<JToken> kids)
    {
        var st = Find("structures", Str(g["structure"]))!; var last = kids.Max(At); var id = Str(g["uuid"]);
        return new
        {
            alertId = id, grouperColumnHash = Str(st["columns"]![0]![0]), uuidColumnGrouper = Str(st["columns"]![0]![1]), grouperColumnValue = Str(g["value"]),
            identifierColumn = Str(g["value"]), descriptorColumn = Str(g["descriptor"]), mainScoreColumn = (double)g["score"]!, iconAlert = Str(g["value"]),
            transactionAmountColumn = Money(kids.Sum(Amount)), dateColumn = last.ToString("dd/MM/yyyy"), hourColumn = last.ToString("HH:mm:ss"),
            numberOfAlerts = kids.Count.ToString(), blocked = Blocked(s, id),
        };
    }

    object Child(Session s, JToken a)
    {
        var g = Group(a); var st = StructOf(a); var at = At(a); var v = Values(a); quals.TryGetValue(Str(a["uuid"]), out var q);
        return new
        {
            alertId = Str(a["uuid"]), hashColumn = Str(st["columns"]![0]![0]), grouperColumnValue = v[0], transactionID = Str(a["tx"]),
            identifierColumn = v[0], identifierDetailColumn = Str(a["tx"]), descriptorColumn = Str(g["descriptor"]), descriptorDetailColumn = v.Last(),
            mainScoreColumn = (double)g["score"]!, iconAlert = v[0], transactionAmountColumn = Money(Amount(a)),
            dateColumn = at.ToString("dd/MM/yyyy"), hourColumn = at.ToString("HH:mm:ss"),
            numberOfAlerts = 1, qualificationIcon = q == null ? "" : Str(q["icon"]), blocked = Blocked(s, Str(g["uuid"])),
            detailTransaction = st["columns"]!.Select((c, i) => new { columnName = Str(c[2]), columnValue = v[i], dataIndexHash = "COL-" + Str(c[0]) }),
        };
    }

    object Visor(JToken t)
    {
        IEnumerable<JToken> L(string k) => t[k] ?? new JArray();
        return new
        {
            uuid = Str(t["uuid"]), name = Str(t["name"]), qualificationName = Str(t["name"]),
            resultType = L("results").Select(r => new { uuid = Str(r[0]), resultTypeName = Str(r[1]) }),
            actionTaken = L("actions").Select(r => new { uuid = Str(r[0]), actionTakenName = Str(r[1]) }),
            indicators = L("indicators").Select(r => new { uuidIndicator = Str(r[0]), uuid = Str(r[0]), name = Str(r[1]), nameIndicator = Str(r[2]), value = 0.0, editable = true, visible = true }),
            pendingType = L("pending").Select(p => new { uuid = Str(p["uuid"]), name = Str(p["name"]), pendingTypeName = Str(p["name"]), description = Str(p["name"]), minutes = (int)p["minutes"]!, remember = (bool)p["remember"]!, specificDate = (bool)p["specificDate"]!, times = (bool)p["times"]! }),
        };
    }

    /// <summary>A user name is login@domain, the domain being one of the user's nodes that the environment holds.</summary>
    (JToken? User, JToken? Node) Named(string username, JToken env)
    {
        var parts = username.Trim().ToLowerInvariant().Split('@');
        var user = Data["users"]!.FirstOrDefault(u => Str(u["login"]) == parts[0]);
        return (user, parts.Length != 2 || user == null ? null
            : Data["nodes"]!.FirstOrDefault(x => Str(x["domain"]) == parts[1] && Has(user["nodes"], Str(x["uuid"])) && Has(env["nodes"], Str(x["uuid"]))));
    }

    Session NewSession(JToken user, string bridge, string node, string module, string? role)
    {
        var s = new Session { Bridge = bridge, User = Str(user["uuid"]), Login = Str(user["login"]), Node = node, Module = module, Role = role };
        sessions[s.Token] = s;
        return s;
    }

    // ---- routes --------------------------------------------------------------------------------------
    internal void Map(WebApplication app)
    {
        app.Use(async (c, next) => { await next(); lock (gate) { calls.Add($"{c.Request.Method} {c.Request.Path} {c.Response.StatusCode}"); if (calls.Count > 500) calls.RemoveAt(0); } });
        void Post(string path, Func<JObject, HttpContext, IResult> h) => app.MapPost(path, async (HttpContext c) =>
        {
            JObject b;
            try { b = JObject.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync()); } catch (JsonException) { return Fail("El cuerpo de la solicitud no es JSON", 400); }
            try { lock (gate) return h(b, c); } catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or NullReferenceException) { return Fail("Solicitud inválida: " + e.Message, 400); }
        });
        string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}";

        // Environment: login config and public key on the Server URL, keyed by app token and bridge.
        Post("/userInteraction.svc/get/mobile/login/config", (b, c) =>
        {
            var env = Data["environments"]!.FirstOrDefault(e => Str(e["appToken"]) == Str(b["uuidToken"]));
            if (env == null) return Fail("El código de la aplicación no es válido");
            var srv = Base(c); var m = Find("modules", Str(env["module"]))!; var n = Find("nodes", Str(env["node"]))!;
            var name = Str(Named(Str(env["username"]), env).User?["fullName"]);
            return Ok(new
            {
                avatar = Initials(name), userFullName = name, username = Str(env["username"]), uuidBridge = Str(env["bridge"]), publicKey = PublicKey(Str(env["bridge"])),
                uuidLanguage = Str(env["language"]), nameLanguage = Str(Find("languages", Str(env["language"]))?["initials"]),
                uuidModule = Str(m["uuid"]), nameModule = Str(m["name"]), nickNameModule = Str(m["nickName"]), uuidNode = Str(n["uuid"]), nameNode = Str(n["text"]), nickNameNode = Str(n["nickName"]),
                uuidRole = Str(env["role"]), nameRole = Str(Find("roles", Str(env["role"]))?["name"]),
                connectionEndpoint = new[] { ("Server", ""), ("Security", "/security"), ("Alert", "/alert"), ("Config", "/config"), ("Reports", "/reports"), ("Dashboard", "/dashboard") }
                    .Select(e => new { name = e.Item1, value = srv + e.Item2 }),
            });
        });
        // The app sends the literal uuidToken "YOUR_UUID_TOKEN" here, so the call is keyed by its bridge.
        Post("/userInteraction.svc/login/getPublicKey", (b, c) =>
            Data["environments"]!.Any(e => Str(e["bridge"]) == Str(b["bridge"])) ? Ok(new { uuidPublicKey = PublicKey(Str(b["bridge"])) }) : Fail("Ambiente desconocido"));

        // Security
        Post("/security/userInteraction.svc/login", (b, c) =>
        {
            var env = Data["environments"]!.FirstOrDefault(e => Str(e["bridge"]) == Str(b["bridge"]));
            if (env == null) return Fail("Ambiente desconocido");
            var password = Decrypt(RsaOf(Str(env["bridge"])), Str(b["password"]));
            if (password == null) return Fail("No se pudo leer la contraseña cifrada");
            var (user, node) = Named(Str(b["user"]), env);
            if (node == null || Str(user!["password"]) != password)
                return Fail("Usuario o contraseña incorrectos");
            var s = NewSession(user, Str(env["bridge"]), Str(node["uuid"]), Str(env["module"]), null);
            return Ok(new
            {
                token = s.Token,
                organizationNode = new
                {
                    name = Str(node["text"]), uuid = new[] { Str(node["uuid"]) },
                    moduleList = ((JObject)user["modules"]!).Properties().OrderBy(p => p.Name == Str(env["module"]) ? 0 : 1).Select(p =>
                    {
                        return new
                        {
                            uuid = p.Name, mobile = (bool)Find("modules", p.Name)!["mobile"]!,
                            roleList = p.Value.Select(r => Find("roles", Str(r))!).Select(r => new { uuid = Str(r["uuid"]), name = Str(r["name"]), description = Str(r["description"]) }),
                        };
                    }),
                },
            });
        });
        Post("/security/userInteraction.svc/login/tree/mobile", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s); var roles = user["modules"]?[Str(b["module"])];
            if (Str(b["bridge"]) != s.Bridge) return Fail("El ambiente no corresponde a la sesión");
            if (!Has(user["nodes"], Str(b["organizationNode"]))) return Fail("El usuario no pertenece a ese nodo");
            if (!Has(roles, Str(b["role"]))) return Fail("El usuario no tiene ese rol en el módulo");
            (s.Node, s.Module, s.Role) = (Str(b["organizationNode"]), Str(b["module"]), Str(b["role"]));
            return Ok(new { uuidUser = Str(user["uuid"]) });
        });
        Post("/security/token.svc/tokens/renewalNode", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s); var node = Str(b["uuidNode"]) is { Length: > 0 } n ? n : s.Node; var module = Str(b["uuidModule"]) is { Length: > 0 } m ? m : s.Module;
            if (!Has(user["nodes"], node)) return Fail("El usuario no pertenece a ese nodo");
            if (user["modules"]?[module] is not { } roles) return Fail("El usuario no tiene acceso a ese módulo");
            sessions.Remove(s.Token);
            return Ok(new { token = NewSession(user, s.Bridge, node, module, Has(roles, s.Role ?? "") ? s.Role : null).Token });
        });
        Post("/security/node.svc/nodes/userAndModule", (b, c) =>
        {
            if (Auth(b, "token") is not { } s) return Fail(NoSession);
            var user = User(s);
            if (user["modules"]?[Str(b["uuidModule"])] == null) return Fail("El usuario no tiene acceso a ese módulo");
            var env = Data["environments"]!.First(e => Str(e["bridge"]) == s.Bridge);
            return Ok(new { OrganizationNodeList = user["nodes"]!.Where(n => Has(env["nodes"], Str(n))).Select(n => Find("nodes", Str(n))!)
                .Select(n => new { uuid = Str(n["uuid"]), text = Str(n["text"]), domain = Str(n["domain"]) }) });
        });

        // Viewer configuration and its catalogues
        Post("/alert/investigationCases.svc/viewerAlert/config", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            var v = User(s)["viewer"]; var st = v == null ? null : Structure(s, Str(v["structure"]));
            if (st == null) return JsonReply(new { success = true, code = "2", message = "El usuario no tiene un visor de alertas configurado" });
            var q = Str(v!["keyFilter"]) == "queue" ? Find("queues", Str(v["queue"])) : null;
            return Ok(new { viewerAlertConfig = new
            {
                uuidStructureViewerAlert = Str(st["uuid"]), nameStructureViewerAlert = Str(st["name"]), recordList = v["events"],
                nameEvent = Str(st["events"]!.FirstOrDefault(e => Str(e["uuid"]) == Str(v["events"]![0]))?["name"]),
                keyFilter = Str(v["keyFilter"]), keyFilterValue = q == null ? null : Str(q["uuid"]), keyFilterName = q == null ? null : Str(q["name"]),
                dateParams = new { all = false, intervalName = Str(v["interval"]), intervalValue = (int?)v["intervalValue"] ?? 1, startDate = DateParts(DateTime.Today), endDate = DateParts(DateTime.Today.AddDays(1).AddSeconds(-1)) },
            } });
        });
        Post("/config/catalogs.svc/visor/getAllStructureViewerAlert", (b, c) => Auth(b) is not { } s ? Fail(NoSession)
            : Ok(new { structureViewerAlert = Visible(s).Select(Gen) }));
        Post("/config/catalogs.svc/visor/getEventsByStructureViewerAlert", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { events = st["events"]!.Select(Gen) }));
        Post("/config/catalogs.svc/configuration/monitor/queue", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { list = Data["queues"]!.Where(q => Str(q["structure"]) == Str(st["uuid"]) && Has(q["users"], s.Login) && (Str(b["uuidEvent"]) == "" || Has(q["events"], Str(b["uuidEvent"]))))
                .Select(Gen) }));

        // Alerts
        Post("/alert/investigationCases.svc/dataParent/mobileViewer", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada");
            var r = Range(b["dateParams"]);
            var rows = Alerts(s, st, b, Str(b["filter"]), Str(b["filterValue"])).Where(a => r == null || (At(a) >= r.Value.From && At(a) <= r.Value.To))
                .GroupBy(a => Str(a["group"])).OrderByDescending(g => g.Max(At)).Skip((int?)b["firstRow"] ?? 0).Take((int?)b["rowNumber"] ?? 50)
                .Select(g => Parent(s, Find("groups", g.Key)!, g.ToList())).ToList();
            return rows.Count == 0 ? Fail("No hay alertas para la configuración del visor") : Ok(new { dtParent = rows });
        });
        Post("/alert/investigationCases.svc/dataChild/mobileViewer", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada");
            if (Str(b["grouperColumnHash"]) != Str(st["columns"]![0]![0]) || Str(b["uuidGrouperColumn"]) is { Length: > 0 } u && u != Str(st["columns"]![0]![1]))
                return Fail("La columna agrupadora no corresponde a la estructura");
            var rows = Alerts(s, st, b, Str(b["keyFilter"]), Str(b["keyFilterValue"])).Where(a => Str(Group(a)["value"]) == Str(b["grouperColumnValue"]))
                .OrderByDescending(At).Skip((int?)b["offset"] ?? 0).Take((int?)b["fetch"] ?? 50).Select(a => Child(s, a)).ToList();
            return rows.Count == 0 ? Fail("No hay alertas en el grupo") : Ok(new { dtChilds = rows });
        });
        // The caller reads only the HTTP status of block and qualified, so their refusals are 4xx.
        Post("/alert/investigationCases.svc/alert/block", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession, 401);
            var g = Find("groups", Str(b["alertId"]));
            if (g == null || Structure(s, Str(g["structure"])) == null || Str(g["structure"]) != Str(b["uuidStructureViewerAlert"]) || Str(g["value"]) != Str(b["grouperValue"]))
                return Fail("Alerta no encontrada", 404);
            var id = Str(g["uuid"]);
            if (Blocked(s, id)) return Fail("La alerta está bloqueada por otro usuario", 409);
            var block = (bool?)b["blocked"] == true;
            if (block) locks[id] = s.User; else locks.Remove(id);
            return JsonReply(Ok(block ? "Alerta bloqueada" : "Alerta desbloqueada"));
        });
        JToken? AlertFor(Session s, string id) => Find("alerts", id) is { } a && Structure(s, Str(Group(a)["structure"])) != null ? a : null;
        Post("/alert/investigationCases/alert/message", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : AlertFor(s, Str(b["alertID"])) is not { } a ? Fail("Alerta no encontrada")
            : Ok(new { alertMessage = Message(a) }));
        Post("/alert/investigationCases.svc/get/alertConditions", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : AlertFor(s, Str(b["uuidAlert"])) is not { } a ? Fail("Alerta no encontrada")
            : Str(a["event"]) != Str(b["uuidEvent"]) ? Fail("La alerta no pertenece al evento")
            : Ok(new { alertConditions = Conditions(a).Select(x => new { code = (int)x[0]!, name = Str(x[1]), description = Str(x[2]) }) }));

        // Attachments and comments, keyed by structure, column hash and column value.
        Post("/alert/investigationCases/vieweralert/attachment/columns", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st ? Fail("Estructura de visor no encontrada")
            : Ok(new { attachments = st["attachmentColumns"]!.Select(h => new { hashColumn = Str(h), nameColumn = Str(st["columns"]!.First(x => Str(x[0]) == Str(h))[2]) }) }));
        IResult? BadColumn(Session s, string structure, string hash, string value, out JToken? st)
        {
            st = Structure(s, structure);
            if (st == null) return Fail("Estructura de visor no encontrada");
            if (!Has(st["attachmentColumns"], hash)) return Fail("La columna no admite adjuntos");
            var i = st["columns"]!.ToList().FindIndex(x => Str(x[0]) == hash); var sid = Str(st["uuid"]);
            return Data["alerts"]!.Any(a => Str(Group(a)["structure"]) == sid && Values(a)[i] == value) ? null : Fail("No hay alertas con ese valor");
        }
        Post("/alert/comments.svc/comment/read", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (BadColumn(s, Str(b["uuidStructureViewerAlert"]), Str(b["dataIndexHashColumn"]), Str(b["keyValueComment"]), out var st) is { } bad) return bad;
            return Ok(new { valid = comments.GetValueOrDefault(Key(st!, Str(b["dataIndexHashColumn"]), Str(b["keyValueComment"]))) ?? new List<JObject>() });
        });
        Post("/alert/comments.svc/comment", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession);
            if (BadColumn(s, Str(b["uuid"]), Str(b["attachmentUuid"]), Str(b["relationUuid"]), out var st) is { } bad) return bad;
            if (b["detail"]?["new"] is not JObject n || Str(n["text"]).Trim() == "") return Fail("El comentario no tiene texto");
            var name = Str(User(s)["fullName"]);
            var rec = new JObject
            {
                ["uuid"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["text"] = Str(n["text"]), ["ownerName"] = name, ["origin"] = Str(n["origin"]),
                ["latitude"] = (double?)n["latitude"] ?? 0, ["longitude"] = (double?)n["longitude"] ?? 0, ["validityStart"] = JObject.FromObject(DateParts(DateTime.Now)),
                ["attachments"] = new JArray((n["attachments"] ?? new JArray()).Select(x => new JObject
                    { ["uuid"] = Guid.NewGuid().ToString().ToUpperInvariant(), ["name"] = Str(x["name"]), ["fileName"] = Str(x["fileName"]), ["file64"] = Str(x["file64"]), ["extension"] = Str(x["extension"]) })),
            };
            var key = Key(st!, Str(b["attachmentUuid"]), Str(b["relationUuid"]));
            if (!comments.TryGetValue(key, out var list)) comments[key] = list = new();
            list.Insert(0, rec);
            return JsonReply(Ok("Comentario guardado"));
        });

        // Qualification catalogue and qualifying.
        Post("/config/visor.svc/getVisor", (b, c) =>
            Auth(b) is not { } s ? Fail(NoSession) : Structure(s, Str(b["uuid"])) is not { } st || !st["events"]!.Any(e => Str(e["uuid"]) == Str(b["uuidEvent"]))
            ? Fail("Estructura o evento no encontrado") : Ok(new { qualificationType = Data["qualificationTypes"]!.Select(Visor) }));
        Post("/alert/investigationCases.svc/alert/qualified", (b, c) =>
        {
            if (Auth(b) is not { } s) return Fail(NoSession, 401);
            if (Structure(s, Str(b["uuidStructureViewerAlert"])) is not { } st) return Fail("Estructura de visor no encontrada", 404);
            if (b["qualification"] is not JObject q) return Fail("Falta la calificación", 400);
            if (Find("qualificationTypes", Str(q["uuidQualificationType"])) is not { } t) return Fail("Tipo de calificación desconocido", 400);
            var pending = Str(t["uuid"]) == PendingType;
            if (pending && !Has(t["pending"]?.Select(p => p["uuid"]), Str(q["uuidPendingType"]))) return Fail("Tipo de pendiente desconocido", 400);
            if (!pending && t["results"] is JArray { Count: > 0 } rs && !Has(rs.Select(r => r[0]), Str(q["uuidResultType"]))) return Fail("Tipo de resultado desconocido", 400);
            if (!pending && Str(q["uuidAction"]) != "" && !Has(t["actions"]?.Select(r => r[0]), Str(q["uuidAction"]))) return Fail("Acción tomada desconocida", 400);
            var targets = (q["qualifyAlerts"] ?? new JArray()).Select(x => Find("alerts", Str(x["alertID"]))).ToList();
            if (targets.Count == 0 || targets.Any(a => a == null || Str(Group(a)["structure"]) != Str(st["uuid"]))) return Fail("Alerta no encontrada", 404);
            if (targets.Any(a => Blocked(s, Str(a!["group"])))) return Fail("La alerta está bloqueada por otro usuario", 409);
            foreach (var a in targets)
            {
                var rec = (JObject)q.DeepClone(); rec.Remove("qualifyAlerts");
                rec["alertId"] = Str(a!["uuid"]); rec["typeName"] = Str(t["name"]); rec["icon"] = Str(t["icon"]); rec["pending"] = pending; rec["user"] = s.User; rec["at"] = DateTime.Now;
                quals[Str(a["uuid"])] = rec;
            }
            return JsonReply(Ok($"Alertas calificadas: {targets.Count}"));
        });

        // Reports: list by the session's role, and the viewer page the app's WebView opens.
        IEnumerable<JToken> ReportsOf(Session s)
        {
            var roles = s.Role != null ? new[] { s.Role } : (User(s)["modules"]?[s.Module] ?? new JArray()).Select(Str).ToArray();
            return Data["reports"]!.Where(r => r["roles"]!.Any(x => roles.Contains(Str(x))));
        }
        Post("/dashboard/Store.svc/allowedReport/get/all", (b, c) => Auth(b, "userKey") is not { } s ? Fail(NoSession)
            : Ok(new { list = ReportsOf(s).Select(r => new { uuid = Str(r["uuid"]), name = Str(r["name"]), description = Str(r["description"]) }) }));
        app.MapGet("/reports/Home/Viewer/{token}/{report}/{device}", (string token, string report, string device) =>
        {
            lock (gate)
            {
                static IResult Page(string title, string body, int status = 200) => Results.Content(
                    $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\"><title>{WebUtility.HtmlEncode(title)}</title></head><body><h1>{WebUtility.HtmlEncode(title)}</h1>{body}</body></html>",
                    "text/html; charset=utf-8", Encoding.UTF8, status);
                if (!sessions.TryGetValue(token, out var s)) return Page("Sesión no válida", "<p>" + NoSession + "</p>", 401);
                if (ReportsOf(s).FirstOrDefault(r => Str(r["uuid"]) == report) is not { } rep) return Page("Reporte no disponible", "<p>El reporte no existe o su rol no puede verlo.</p>", 403);
                return Page(Str(rep["name"]), $"<p>{WebUtility.HtmlEncode(Str(rep["description"]))} · {device}</p>");
            }
        });

        // The monitor API (the app's fixed host): version check, user reports, API log.
        Post("/monitorapi/appversion/get", (b, c) =>
        {
            var a = Data["app"]!;
            return Ok(new { latestVersion = Str(a["latestVersion"]), url = Base(c) + Str(a["url"]) });
        });
        Post("/monitorapi/user", (b, c) => { if (Str(b["uuid"]) == "") return Fail("Falta uuid", 400); userReports.Add(b); return JsonReply(new { code = 200, isSuccess = true, message = "Usuario registrado" }); });
        Post("/monitorapi/logapi", (b, c) => { if (Str(b["api"]) == "") return Fail("Falta api", 400); apiLog.Add(b); return JsonReply(new { code = 200, isSuccess = true, message = "Registro guardado" }); });

        app.MapGet("/debug/state", () => JsonReply(Snapshot()));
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
