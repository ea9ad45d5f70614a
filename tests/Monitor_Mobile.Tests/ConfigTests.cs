using Monitor_Mobile.Entities;

namespace Monitor_Mobile.Tests;

/// <summary>The viewer configuration after sign-in, and configView to edit it.</summary>
public class ConfigTests
{
    static string Until(Phone phone, string text)
    {
        // Waits up to 10 seconds for navigation that goes on after a command has returned; on
        // failure the whole screen is the message.
        Assert.True(phone.Device.WaitFor(text, TimeSpan.FromSeconds(10)), phone.Device.Screen());
        return phone.Device.Screen();
    }

    [Fact]
    public async Task ViewerConfigIsStoredAndOpensAlerts_AFailureGoesBackToLogin()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        Until(phone, "(alertsView)");
        string screen = await phone.Run("tap Configuración");
        Assert.Contains("Tarjetas", screen);
        Assert.Contains("Compras no presenciales", screen);
        Assert.Contains("Riesgo alto", screen);
        Assert.Contains("Por día: 1", screen);

        // The session has expired on the server: the configuration call is refused.
        await phone.OnUi(() => { eUserInformation.uuidToken = "EXPIRED"; return Shell.Current.GoToAsync("//validateConfigUserView"); });
        Until(phone, "(loginView)");
        Assert.Contains("La sesión no es válida o expiró", Until(phone, "[Ok]"));
    }

    [Fact]
    public async Task ABadStoredRangeARefusedRecordListAndAnUnsavableViewerAreHandled()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        Until(phone, "(alertsView)");
        // Writes the raw value into the local table, with no check or reload.
        void Store(string column, string value) => phone.OnUi(() => { new DBLocal.configTableViewerAlertConfig().put(column, value); return 0; });

        // The stored range does not read: the date page still takes its spinner down.
        Store("dateParams", "");
        Assert.EndsWith("[loading] done", await phone.Run("tap Configuración", "tap brFecha"));

        // The back end refuses the record list: the API log gets the call without the session token.
        Store("uuidStructureViewerAlert", "NONE");
        Assert.Contains("Estructura de visor no encontrada", await phone.Run("back", "tap brRegistro"));
        // The last logged call must be the record list, and its log entry must not contain the
        // session token.
        var logged = phone.Backend.Snapshot()["apiLog"]!.Last();
        Assert.EndsWith("getEventsByStructureViewerAlert", (string)logged["api"]);
        Assert.DoesNotContain(eUserInformation.uuidToken, logged.ToString());

        // The Alert entry leads to a call that answers success with no configuration in it: nothing is saved.
        await phone.Run("answer Ok");
        phone.PointAtAnEmptyReply("Alert");
        await phone.OnUi(() =>
        {
            // With the flag false the configuration is fetched again; it has to stay false because
            // nothing was saved.
            Preferences.Set("isConfigSave", false);
            return Shell.Current.GoToAsync("//validateConfigUserView");
        });
        Assert.Contains("ViewerAlertConfig: ", Until(phone, "[Ok]"));
        Assert.Contains("(validateConfigUserView)", phone.Device.Screen());
        Assert.False(phone.OnUi(() => Preferences.Get("isConfigSave", false)));
    }

    [Fact]
    public async Task NoViewerOpensConfigView_EachPickerStoresItsChoice()
    {
        using var phone = new Phone();
        await phone.SignIn("luis@norte", "luis-2024");
        // This user has no viewer, so sign-in ends on configView.
        Assert.Contains("Intervalo: 1", Until(phone, "(configView)"));

        string screen = await phone.Run("tap brBuzon");
        Assert.Contains("2. Transferencias", screen);
        screen = await phone.Run("row 2", "tap brRegistro");
        Assert.Contains("1. Transferencias salientes", screen);
        screen = await phone.Run("row 1", "tap brCola");
        Assert.Contains("1. Transferencias", screen);
        // The queues offered follow the record picked, so another record's queue is not listed.
        Assert.DoesNotContain("Riesgo bajo", screen);
        screen = await phone.Run("row 1");
        Assert.Contains("(configView)", screen);
        Assert.Contains("Transferencias salientes", screen);
        // The queue picked is stored in the local table.
        Assert.Equal("Q-TRF", phone.OnUi(() => new DBLocal.configTableViewerAlertConfig().get().keyFilterValue));
    }

    [Fact]
    public async Task DateRangePerMonthReachesTheAlertList_ACountOfZeroIsRefused()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        Until(phone, "(alertsView)");
        await phone.Run("tap Configuración", "tap brFecha", "tap lbDate", "answer \"Por mes\"", "type txtInterval 0");
        // An interval of zero is refused when saving.
        Assert.Contains("El valor del intervalo debe ser mayor que cero.", await phone.Run("tap itemGuardar"));

        string screen = await phone.Run("answer Ok", "type txtInterval 2", "tap itemGuardar");
        Assert.Contains("Por mes: 2", screen);
        // 40 days back: inside two months, outside the day a custom range would give.
        Assert.Contains("Lucía Gómez", await phone.Run("tap Alertas"));
    }

    [Fact]
    public async Task PickingAnAccountEntersAsThatAccount()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        Until(phone, "(alertsView)");
        // The restart keeps the stored accounts, so the second sign-in can list the first user.
        phone.Restart();
        await phone.SignIn("luis@norte", "luis-2024");
        Until(phone, "(configView)");

        string screen = await phone.Run("tap btnUsuarios");
        Assert.Contains("1. ana@norte", screen);
        await phone.Run("row cvUsuarios 1");
        Assert.Contains("Ana Pérez", Until(phone, "(alertsView)"));
    }

    [Fact]
    public async Task PickingANodeSignsInOnItsDomain()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        Until(phone, "(alertsView)");
        string screen = await phone.Run("tap Configuración", "tap btnNodos");
        Assert.Contains("2. Banco Sur | sur", screen);

        await phone.Run("row 2", "row 1");
        Until(phone, "(configView)");
        Assert.Contains(phone.Backend.Snapshot()["sessions"]!, s => (string)s["Login"] == "ana" && (string)s["Node"] == "NOD-S");
        screen = await phone.Run("tap brBuzon");
        Assert.Contains("1. Transferencias", screen);
        Assert.DoesNotContain("Tarjetas", screen);
    }

    [Fact]
    public async Task RolesComeFromTheUsersModule_BackFromTheRolesKeepsTheName()
    {
        using var phone = new Phone();
        await phone.ScanQr();
        // The server's reply lists the user's other module (Administración, one role) first.
        phone.Backend.Data["environments"][0]["module"] = "MOD-ADM";
        Assert.Contains("2. Supervisor", await phone.Run("type Usuario ana@norte", "type Contraseña ana-2024", "tap Iniciar sesión"));
        await phone.Run("row 1");
        Until(phone, "(alertsView)");
        Assert.Contains("2. Supervisor", await phone.Run("tap Configuración", "tap btnNodos", "row 2"));

        // Back without a role: the stored credential goes back to the node signed in.
        await phone.Run("back");
        Assert.Equal("ana@norte", phone.OnUi(() => new DBLocal.configTableUserCredentialDB().get().name));
        // and so does the session: the alerts are the signed-in node's.
        Assert.Contains("4111 1111 1111 1111", await phone.Run("tap Alertas"));
    }
}
