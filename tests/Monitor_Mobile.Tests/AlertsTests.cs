using System.Text;
using System.Text.RegularExpressions;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.MVVM.Models.encryptModel;
using Monitor_Mobile.MVVM.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.Tests;

public class AlertsTests
{
    /// <summary>
    /// Both a stopped server and a reply without the expected list show this text, so these tests
    /// cannot tell the two apart by it.
    /// </summary>
    const string NoServer = "No se pudo conectar con el servidor";

    /// <summary>
    /// Gives an empty string when no counter is on screen, so comparing with "0" fails instead of
    /// passing on a missing counter.
    /// </summary>
    static string Total(string screen) => Regex.Match(screen, @"Total de alertas\s+(\d+)").Groups[1].Value;

    /// <summary>Changes one column of the stored viewer configuration, as the configuration pages would.</summary>
    static void Config(Phone phone, string column, Func<viewerAlertConfig_table, string> value) => phone.OnUi(() =>
    {
        // The row is read and written inside OnUi, on the UI thread; OnUi takes a function with a
        // result, hence the 0.
        var table = new configTableViewerAlertConfig();
        // The callback gets the stored row so a caller can edit part of a value, as with Replace,
        // instead of rewriting it.
        table.put(column, value(table.get()));
        return 0;
    });

    /// <summary>A second user signs in to the back end and locks a group through its API.</summary>
    static async Task LockAs(Phone phone, string user, string password, string group)
    {
        using var http = new HttpClient { BaseAddress = new Uri(phone.Backend.Url) };
        async Task<JObject> Post(string path, object body) => JObject.Parse(await (await http.PostAsync(path,
            new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))).Content.ReadAsStringAsync());
        // The key request and the login must name the same bridge; both take it from the first
        // environment.
        string bridge = (string)phone.Backend.Data["environments"][0]["bridge"];
        // The key has to be fetched first: the password in the login is encrypted with it.
        string key = (string)(await Post("/userInteraction.svc/login/getPublicKey", new { bridge }))["uuidPublicKey"];
        var login = await Post("/security/userInteraction.svc/login", new { bridge, user, password = EncryptPlus.EncryptText(password, key) });
        var g = phone.Backend.Data["groups"].First(x => (string)x["uuid"] == group);
        // The lock names the group's structure and grouping value and carries the second user's
        // token, so the back end records that user as its holder.
        var locked = await Post("/alert/investigationCases.svc/alert/block",
            new { alertId = group, uuidStructureViewerAlert = g["structure"], grouperValue = g["value"], uuidToken = login["token"], blocked = true });
        Assert.True((bool)locked["success"], locked.ToString());
    }

    [Fact]
    public async Task ListShowsTheConfiguredGroupsReloadsAndFilters()
    {
        using var phone = new Phone();
        string screen = await phone.SignIn("ana@norte", "ana-2024");
        Assert.Contains("1. 4111 1111 1111 1111 | Ana Pérez | 92 | $2,230.50", screen);
        Assert.Contains("2. 5500 0000 0000 0004 | Carlos Ruiz", screen);
        Assert.DoesNotContain("3. ", screen);
        Assert.Equal("2", Total(screen));

        // Widening the range from a day to a year brings in a third, older card, and saving
        // reloads the list.
        Config(phone, "dateParams", c => c.dateParams.Replace("Por día", "Por año"));
        screen = await phone.Run("tap itemGuardar");
        Assert.Contains("3. 3400 000000 00009 | Lucía Gómez", screen);
        Assert.Equal("3", Total(screen));

        // Narrowing it again and refreshing drops that card, so a refresh reads the stored range
        // again.
        Config(phone, "dateParams", c => c.dateParams.Replace("Por año", "Por día"));
        screen = await phone.Run("refresh");
        Assert.DoesNotContain("3400", screen);

        screen = await phone.Run("type txtSearch 55");
        Assert.Contains("1. 5500 0000 0000 0004", screen);
        Assert.DoesNotContain("4111", screen);
    }

    [Fact]
    public async Task ListSaysWhatIsWrongWithTheConfiguration()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");

        // An empty event is reported as an incomplete configuration.
        Config(phone, "uuidEvent", _ => "");
        Assert.Contains("La configuración de alertas está incompleta", await phone.Run("refresh"));

        Config(phone, "uuidEvent", _ => "EVT-CNP");
        Config(phone, "keyFilterValue", _ => "Q-LOW");
        // The earlier dialog has to be dismissed before the refresh; this queue has no alerts, and
        // the count still shows 0.
        string screen = await phone.Run("answer Ok", "refresh");
        Assert.Contains("No hay alertas para mostrar.", screen);
        Assert.Contains("list alertList: (empty)", screen);
        Assert.Equal("0", Total(screen));
    }

    [Fact]
    public async Task OpeningAGroupLocksItUntilTheUserLeaves()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        string screen = await phone.Run("row 1");
        Assert.Contains("== 4111 1111 1111 1111 (alertsDetailView) ==", screen);
        Assert.Contains("1. TX-5002 | Viajes Sol", screen);
        Assert.Contains("2. TX-5001 | Tienda Web", screen);
        Assert.Equal("2", Total(screen));
        // Opening the group takes a lock held by the signed-in user; leaving releases it.
        Assert.Equal("G-1 USR-ANA", string.Join(" ", phone.Backend.Snapshot()["locks"].Select(l => $"{l["group"]} {l["User"]}")));

        screen = await phone.Run("type txtSearch TX-5001");
        Assert.Contains("1. TX-5001", screen);
        Assert.DoesNotContain("TX-5002", screen);

        screen = await phone.Run("back");
        Assert.Contains("(alertsView)", screen);
        Assert.Empty(phone.Backend.Snapshot()["locks"]);
    }

    [Fact]
    public async Task AGroupWhoseAlertsDoNotComeIsToldAndLeavesNoSpinner()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        // The Alert entry leads to a call that answers success with no alerts list in it.
        phone.PointAtAnEmptyReply("Alert");
        string screen = await phone.Run("row 1");
        Assert.Contains("(alertsDetailView)", screen);
        Assert.Contains(NoServer, screen);
        Assert.EndsWith("[loading] done", screen);
    }

    [Fact]
    public async Task AGroupLockedByAnotherUserStaysShut()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        // The lock is taken after the list loaded, so that list still shows the group as free.
        await LockAs(phone, "luis@norte", "luis-2024", "G-1");

        // The list still shows the group as free: the back end refuses the lock.
        string screen = await phone.Run("row 1");
        Assert.Contains(NoServer, screen);
        Assert.Contains("(alertsView)", screen);

        // After a refresh the list knows of the lock and only shows a toast; the other user's lock
        // is untouched.
        screen = await phone.Run("answer Ok", "refresh", "row 1");
        Assert.Contains("[toast] alerta bloqueada", screen);
        Assert.Contains("(alertsView)", screen);
        Assert.Equal("USR-LUIS", (string)phone.Backend.Snapshot()["locks"].Single()["User"]);
    }

    [Fact]
    public async Task AlertDetailShowsMessageColumnsAndConditions()
    {
        // The field is static and keeps its value from earlier tests; clearing it makes sure the
        // value checked below comes from this run.
        alertsDetailPluginsView.eGetVisorResponses = null;
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        string screen = await phone.Run("row 1", "row 2");
        Assert.Contains("(alertsDetailPluginsView)", screen);
        Assert.Contains("Operación TX-5001 por $1,250.00 en Tienda Web: Monto alto, Comercio nuevo", screen);
        Assert.Equal(["Fraude", "Legítima", "Pendiente"], alertsDetailPluginsView.eGetVisorResponses.qualificationType.Select(t => t.name));

        screen = await phone.Run("tap Ver más");
        Assert.Contains("list BTMcvVerMas:\n    1. Tarjeta | 4111 1111 1111 1111\n    2. Monto | 1250.00\n    3. Comercio | Tienda Web", screen);

        screen = await phone.Run("tap X", "tap Condiciones");
        Assert.DoesNotContain("sheet BTMverMas", screen);
        Assert.Contains("1. Monto alto | Monto mayor a 900\n    2. Comercio nuevo | Primer uso en el comercio", screen);

        Assert.DoesNotContain("sheet", await phone.Run("tap X"));
    }

    [Fact]
    public async Task AlertDetailReportsRefusalsAndALostServer()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        await phone.Run("row 1", "row 1");

        // The configuration now names another event: the back end refuses the conditions and says why.
        Config(phone, "uuidEvent", _ => "EVT-ATM");
        Assert.Contains("La alerta no pertenece al evento", await phone.Run("tap Condiciones"));

        Config(phone, "uuidEvent", _ => "EVT-CNP");
        // From here every call fails, and each error dialog has to be answered before the next
        // step.
        await phone.Server.StopAsync();
        Assert.Contains(NoServer, await phone.Run("answer Ok", "tap Condiciones"));
        // Back on the alerts of the group, their reload fails; leaving them, the unlock and the list's reload fail.
        Assert.Contains(NoServer, await phone.Run("answer Ok", "back"));
        string screen = await phone.Run("answer Ok", "back", "answer Ok");
        Assert.Contains(NoServer, screen);
        // The failed reload leaves the list empty.
        Assert.Equal("0", Total(screen));
    }
}
