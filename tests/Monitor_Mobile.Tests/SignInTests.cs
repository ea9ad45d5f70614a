/*
 * Tests setting up the environment by scanned QR and the sign-in flows against the in-process back
 * end. Each test drives the phone through Run and checks its effect in three places. These are the
 * screen text, the app's local tables and Preferences read on the UI thread through OnUi, and the
 * back end's Snapshot of sessions, calls, logs and user reports. Tag turns a translation key into
 * the text the app shows. State reads one part of the snapshot. DialogSays waits for the scan's
 * closing dialog before it reads that dialog.
 */
using AndroidHost;
using Microsoft.Maui.Storage;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Models;
using Monitor_Mobile.MVVM.Views;
using MonitorServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Monitor_Mobile.Tests;

/// <summary>Environment by QR code and sign-in, against the back end in-process.</summary>
public class SignInTests
{
    /// <summary>
    /// Upper limit for WaitFor, since the dialog appears only after the scan completes
    /// asynchronously.
    /// </summary>
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    static string Tag(string name) => getTranslation.getTag(name);
    static JArray State(Phone phone, string part) => (JArray)phone.Backend.Snapshot()[part];
    /// <summary>Waits for the dialog that ends a scan; its language is known only once it shows.</summary>
    static void DialogSays(Phone phone, string tag) { Assert.True(phone.Device.WaitFor("[Ok]", Wait), phone.Device.Screen()); Assert.Contains(Tag(tag), phone.Device.Screen()); }
    /// <summary>
    /// Sessions whose Role is JSON null are skipped, so a sign-in still waiting for a role is not
    /// counted. For example, luis with Role null and luis with Role "ROL-ANA" give 1.
    /// </summary>
    static int SignedIn(Phone phone, string login) => State(phone, "sessions").Count(s => (string)s["Login"] == login && s["Role"].Type != JTokenType.Null);

    [Fact]
    public async Task QrScanStoresTheEnvironment()
    {
        using var phone = new Phone();
        // Four swipes reach the last onboarding page, whose BTNnext leads to the login page, where
        // QR opens the scanner.
        await phone.Run("swipe 4", "tap BTNnext", "tap QR", "tap BTNscan");
        DialogSays(phone, "T_AmbienteConfigurado");
        // The profile is found by the UUID stored under UserActive, so a public key proves the
        // scan both saved and activated it.
        var (saved, key, security) = phone.OnUi(() => (Preferences.Get("isSavedConfiguration", false),
            new configTableUserDB().getByUuid(Preferences.Get("UserActive", "")).publicKey, new configTableServerDB().get("Security")));
        Assert.True(saved);
        Assert.NotEmpty(key);
        Assert.Equal(phone.Backend.Url + "/security", security);

        // The QR of a profile already saved: the saved one stays active and the scan finishes.
        await phone.Run("answer Ok", "tap QR", "tap BTNscan");
        DialogSays(phone, "T_AmbienteConfigurado");
        // A second scan of the same QR must not add a second profile.
        Assert.Single(phone.OnUi(() => new configTableUserDB().getAll()));
    }

    [Fact]
    public async Task QrOfOtherTextGivesTheScanError()
    {
        // The setup callback points the camera at a file in the phone's data directory. That file
        // is written on the next line, before any scan runs.
        using var phone = new Phone(setup: o => o.CameraImage = Path.Combine(o.DataDir, "other.png"));
        Backend.WriteQr(Path.Combine(phone.DataDir, "other.png"), "no es un ambiente");
        await phone.Run("swipe 4", "tap BTNnext", "tap QR", "tap BTNscan");
        DialogSays(phone, "T_EscaneoQR");
        // The default is true, so a missing preference fails the test; only an explicit false
        // passes.
        Assert.False(phone.OnUi(() => Preferences.Get("isSavedConfiguration", true)));
    }

    [Fact]
    public async Task SignInWithOneOrSeveralRoles()
    {
        using var phone = new Phone();
        await phone.ScanQr();
        string screen = await phone.Run("type Usuario ana@norte", "type Contraseña ana-2024", "tap Iniciar sesión");
        Assert.Contains("1. Analista", screen);
        Assert.Contains("2. Supervisor", screen);
        Assert.Contains("(alertsView)", await phone.Run("row 2"));

        // No new scan follows the restart: the stored environment still lets luis sign in from the
        // login page.
        phone.Restart();
        screen = await phone.Run("type Usuario luis@norte", "type Contraseña luis-2024", "tap Iniciar sesión");
        // Luis has one role, so the role picker never shows.
        Assert.DoesNotContain("(RoleUserView)", screen);
        var sessions = State(phone, "sessions").Select(s => $"{s["Login"]} {s["Role"]}");
        // Only sessions with a role are compared, sorted by text. Ana's holds the role picked with
        // row 2, and luis's holds his single role.
        Assert.Equal(new[] { "ana ROL-SUP", "luis ROL-ANA" }, sessions.Where(s => s.Contains("ROL")).Order());
        // One config call for each of the two completed sign-ins.
        Assert.Equal(2, State(phone, "calls").Count(c => ((string)c).Contains("viewerAlert/config")));
        Assert.Equal(2, State(phone, "userReports").Count);
    }

    [Fact]
    public async Task SignInRefusals()
    {
        using var phone = new Phone();
        await phone.ScanQr();
        // With an empty password the app refuses locally. The single apiLog entry checked below
        // shows that neither of the first two attempts reached the server.
        Assert.Contains(Tag("t15"), await phone.Run("type Usuario ana@norte", "tap Iniciar sesión"));
        // "type Usuario" with no text clears the user field, which gives the t14 refusal.
        Assert.Contains(Tag("t14"), await phone.Run("answer Ok", "type Usuario", "type Contraseña ana-2023", "tap Iniciar sesión"));
        // Only this attempt, with both fields filled, reaches the login service, and it fails on
        // the wrong password.
        Assert.Contains("Usuario o contraseña incorrectos", await phone.Run("answer Ok", "type Usuario ana@norte", "tap Iniciar sesión"));
        Assert.EndsWith("/security/userInteraction.svc/login", (string)Assert.Single(State(phone, "apiLog"))["api"]);
        Assert.Empty(State(phone, "sessions"));
    }

    [Fact]
    public async Task DemoSignInWithoutEnvironment()
    {
        using var phone = new Phone();
        await phone.Run("swipe 4", "tap BTNnext");
        string user = Tag("t3"), password = Tag("t4"), signIn = Tag("t5");
        string screen = await phone.Run($"type {user} ana@norte", $"type {password} ana-2024", $"tap {signIn}");
        Assert.Contains(Tag("T_AmbienteNoConfigurado"), screen);
        // With no environment, a regular account is refused, while the demo account signs in and
        // opens exactly one session.
        screen = await phone.Run("answer Ok", $"type {user} demouser@88", $"type {password} <DEMO_PASSWORD>", $"tap {signIn}");
        Assert.Contains("(alertsView)", screen);
        Assert.Equal(1, SignedIn(phone, "demouser"));
    }

    [Fact]
    public async Task BiometricSignInWithTheStoredPassword()
    {
        DeviceOptions options = null;
        // The setup lambda keeps the options object, so the fingerprint answer can be changed
        // between restarts.
        using var phone = new Phone(setup: o => (options = o).Fingerprint = "deny");
        await phone.SignIn("luis@norte", "luis-2024");
        // The stored credential is updated with put(true), after which the restarted login page is
        // used through imgBiometric.
        phone.OnUi(() => { new configTableUserCredentialDB().put(true); return 0; });

        phone.Restart();
        Assert.Contains(Tag("T_AccessDenied"), await phone.Run("tap imgBiometric"));
        // A denied fingerprint opens no session, so only the one from SignIn remains.
        Assert.Equal(1, SignedIn(phone, "luis"));

        options.Fingerprint = "accept";
        phone.Restart();
        await phone.Run("tap imgBiometric");
        // Accepted, the fingerprint signs in with the stored password, which makes a second
        // session.
        Assert.Equal(2, SignedIn(phone, "luis"));

        // An automatic sign-in (a tap in the login page's user popup) keeps the stored password.
        phone.Restart();
        var login = (loginView)phone.Device.CurrentPage;
        // The popup is opened by setting the view model flag directly, and row 1 then picks the
        // stored user.
        phone.OnUi(() => login.ViewModel.IsVisiblePopUp = true);
        await phone.Run("row 1");
        Assert.Equal(3, SignedIn(phone, "luis"));
        // The automatic sign-in must leave the stored password as it was.
        Assert.Equal("luis-2024", phone.OnUi(() => new configTableUserCredentialDB().get().password));
    }

    [Fact]
    public async Task SwitchToAnotherSavedUser()
    {
        using var phone = new Phone();
        await phone.SignIn("ana@norte", "ana-2024");
        phone.OnUi(() =>
        {
            var ana = new configTableUserDB().getAll()[0];
            // A JSON round trip copies ana's profile into a separate object, so editing the copy
            // leaves ana's record unchanged.
            var luis = JsonConvert.DeserializeObject<eDatosGetLoginConfig>(JsonConvert.SerializeObject(ana));
            (luis.username, luis.userFullName) = ("luis@norte", "Luis Méndez");
            new configTableUserDB().post(luis, "LUIS-UUID", ana.ValueServer);
            new configTableUserCredentialDB().post(new userCredentialTable_V2 { uuid = "LUIS-UUID", name = "luis@norte", password = "" });
            return 0;
        });
        phone.Restart();
        string screen = await phone.Run("tap icon_Change_user");
        Assert.Contains(Tag("T_ListadoDeUsuarios"), screen);
        Assert.Contains("1. ana@norte", screen);
        Assert.Contains("2. Luis Méndez | luis@norte", screen);
        // Picking row 2 fills the user entry and makes LUIS-UUID the active profile.
        Assert.Contains("[entry \"luis@norte\"]", await phone.Run("row 2"));
        Assert.Equal("LUIS-UUID", phone.OnUi(() => Preferences.Get("UserActive", "")));
    }

    [Fact]
    public async Task AppOlderThanTheLatestIsAskedToUpdate()
    {
        using var phone = new Phone();
        // Raising the back end's latest version to 1.1, above the 1.0 the login page shows, makes
        // sign-in stop at the update prompt.
        phone.Backend.Data["app"]["latestVersion"] = "1.1";
        string screen = await phone.Run("swipe 4", "tap BTNnext", $"tap {Tag("t5")}");
        Assert.Contains(Tag("T_UpdateVersion"), screen);
        Assert.EndsWith("[loading] done", screen); // the version check's spinner is not left up behind its prompt
        // The T_Reintentar answer opens the back end's download address in the browser.
        Assert.Contains($"[browser] {phone.Backend.Url}/monitorapi/download", await phone.Run($"answer {Tag("T_Reintentar")}"));
    }
}
