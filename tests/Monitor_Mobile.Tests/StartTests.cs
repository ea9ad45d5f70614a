/*
 * Tests of what the app does at start with no server running. This covers the first screen and its
 * language, the onboarding pages, and moving the old SQLite stores into the new tables. State is
 * seeded through OnUi and Preferences, or written straight into the old database files with
 * SQLiteConnection while the device is stopped. Restart then runs the start-up logic again. Each
 * test checks the rendered screen together with what the new and old tables hold afterwards.
 */
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Monitor_Mobile.DBLocal;
using Monitor_Mobile.DBLocal.Table;
using Monitor_Mobile.Entities;
using Monitor_Mobile.MVVM.Views;
using SQLite;

namespace Monitor_Mobile.Tests;

public class StartTests
{
    [Fact]
    public async Task StartShowsTheFirstScreenInTheDeviceLanguage()
    {
        // DefaultThreadCurrentCulture applies to the whole process, so it is saved here and
        // restored in finally.
        CultureInfo before = CultureInfo.DefaultThreadCurrentCulture;
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-GT");
        try
        {
            using var phone = new Phone(withServer: false);
            string screen = await phone.Run("screen");
            Assert.Contains("(onboardingMain)", screen);
            Assert.Contains("Bienvenido", screen);
            // The root page must be mainShell, and the nested route must resolve to a
            // qualificationMain page.
            Assert.True(phone.OnUi(() => Application.Current.Windows[0].Page is mainShell
                && Routing.GetOrCreateContent("alertsDetailView/alertsDetailPluginsView/qualificationMain", null) is qualificationMain));

            // Without a saved configuration a start clears the stored profiles.
            phone.OnUi(() => new configTableUserDB().post(new eDatosGetLoginConfig { username = "ana@norte" }, "U1", "http://127.0.0.1:1"));
            // isSavedConfiguration was never set, so this start wipes the profile that was just
            // stored.
            phone.Restart();
            Assert.Empty(phone.OnUi(() => new configTableUserDB().getAll()));
        }
        finally { CultureInfo.DefaultThreadCurrentCulture = before; }
    }

    [Fact]
    public async Task OnboardingEndsInLoginAndIsSkippedNextStart()
    {
        using var phone = new Phone(withServer: false);
        phone.OnUi(() =>
        {
            // A stored credential and the saved flag are seeded so the test can show that
            // finishing onboarding clears both.
            new configTableUserCredentialDB().post(new userCredentialTable_V2 { uuid = "U1", name = "ana@norte" });
            Preferences.Set("isSavedConfiguration", true);
            return 0;
        });
        string screen = await phone.Run("swipe 2");
        // After two swipes the first two bars are full, and BTNnext stays hidden until the last
        // page.
        Assert.Contains("[progress PB1: 100% White]\n[progress PB2: 100% Gray]", screen);
        Assert.DoesNotContain("BTNnext", screen);
        // Further swipes reach the last page, where PB3 fills and BTNnext appears.
        screen = await phone.Run("swipe 4");
        Assert.Contains("[progress PB3: 100% White]", screen);

        Assert.Contains("(loginView)", await phone.Run("tap BTNnext"));
        Assert.Null(phone.OnUi(() => new configTableUserCredentialDB().get()));
        Assert.False(phone.OnUi(() => Preferences.Get("isSavedConfiguration", true)));

        // Onboarding is skipped on the next start, which goes straight to the login page.
        phone.Restart();
        Assert.Contains("(loginView)", await phone.Run("screen"));
    }

    [Fact]
    public async Task StartMovesTheOldStoreToTheNewTables()
    {
        using var phone = new Phone(withServer: false);
        phone.OnUi(() =>
        {
            Preferences.Set("isSavedConfiguration", true);
            // Both flags are set so the restart skips onboarding and keeps profiles. A start
            // without the saved flag clears them, as the next test shows.
            Preferences.Set("isOnboardingView", true);
            return 0;
        });
        // The device is stopped before the old tables are written straight into the app's database
        // files. Restart then runs the move.
        phone.Device.Stop();
        using (var users = new SQLiteConnection(credencialesUserDB.DatabasePath))
        {
            users.CreateTable<userCredentialTable>();
            users.Insert(new userCredentialTable { name = "ana@norte", password = "ana-2024", accesBiometric = true });
            users.Insert(new dGetLoginConfig { uuidUser = "OLD", username = "ana@norte", nameLanguage = "ES" });
        }
        using (var servers = new SQLiteConnection(credencialesServerDB.DatabasePath))
        {
            servers.CreateTable<dConnectionEndpoint>();
            servers.InsertAll(new[]
            {
                new dConnectionEndpoint { name = "Server", value = "http://127.0.0.1:1" },
                new dConnectionEndpoint { name = "Security", value = "http://127.0.0.1:1/security" },
            });
        }
        phone.Restart();
        string screen = await phone.Run("screen");
        Assert.Contains("[entry \"ana@norte\"]", screen);
        Assert.Contains("[imagebutton imgBiometric]", screen);
        Assert.Contains("Iniciar sesión", screen);
        var (uuid, profile, credential, security) = phone.OnUi(() => (Preferences.Get("UserActive", ""),
            new configTableUserDB().getAll().Single(), new configTableUserCredentialDB().get(), new configTableServerDB().get("Security")));
        // The moved profile gets a new UUID instead of "OLD", and that UUID becomes the active
        // one.
        Assert.NotEqual("OLD", uuid);
        Assert.Equal((uuid, "http://127.0.0.1:1"), (profile.uuidUser, profile.ValueServer));
        // The credential takes the new UUID but keeps the old name, password and biometric flag.
        Assert.Equal((uuid, "ana@norte", "ana-2024", true), (credential.uuid, credential.name, credential.password, credential.accesBiometric));
        Assert.Equal("http://127.0.0.1:1/security", security);
        // Once the move succeeds, both old stores are emptied.
        Assert.Null(phone.OnUi(() => new GetDataFromOldTableUser().get()));
        Assert.Empty(phone.OnUi(() => new GetDataFromOldTableConnectionEndPoint().get()));
    }

    [Fact]
    public async Task StartKeepsAnOldStoreItCannotMove_AndMovesOneWithoutAProfile()
    {
        using var phone = new Phone(withServer: false);
        phone.OnUi(() => { Preferences.Set("isSavedConfiguration", true); Preferences.Set("isOnboardingView", true); return 0; });
        phone.Device.Stop();
        using (var users = new SQLiteConnection(credencialesUserDB.DatabasePath))
        {
            users.CreateTable<userCredentialTable>();
            users.Insert(new userCredentialTable { name = "ana@norte", password = "ana-2024" });
            users.Insert(new dGetLoginConfig { uuidUser = "OLD", username = "ana@norte" });
        }
        using (var servers = new SQLiteConnection(credencialesServerDB.DatabasePath))
        {
            servers.CreateTable<dConnectionEndpoint>();
            // Two names on one URL, which the new table (keyed by URL) refuses.
            servers.InsertAll(new[] { new dConnectionEndpoint { name = "Server", value = "http://127.0.0.1:1" }, new dConnectionEndpoint { name = "Config", value = "http://127.0.0.1:1" } });
        }
        phone.Restart();
        // The refused endpoints block the move, so the old user row and both old endpoints stay as
        // they were.
        Assert.Equal("ana@norte", phone.OnUi(() => new GetDataFromOldTableUser().get()?.name));
        Assert.Equal(2, phone.OnUi(() => new GetDataFromOldTableConnectionEndPoint().get()).Count);

        // Without a saved configuration the start clears the profile; the endpoints and the credential still move.
        phone.OnUi(() => { Preferences.Set("isSavedConfiguration", false); return 0; });
        phone.Device.Stop();
        // sqlite-net deletes by primary key here, removing the "Config" row. That leaves one name
        // per URL, so the move can go through.
        using (var servers = new SQLiteConnection(credencialesServerDB.DatabasePath)) servers.Delete<dConnectionEndpoint>("Config");
        phone.Restart();
        // The credential has moved, so the login page is filled with the old user name.
        Assert.Contains("[entry \"ana@norte\"]", await phone.Run("screen"));
        var (uuid, credential, endpoints) = phone.OnUi(() => (Preferences.Get("UserActive", ""), new configTableUserCredentialDB().get(), new configTableServerDB().getAllEndPoint()));
        Assert.Equal((uuid, "ana@norte", "ana-2024"), (credential.uuid, credential.name, credential.password));
        // Only the remaining "Server" endpoint is in the new table.
        Assert.Equal("http://127.0.0.1:1", Assert.Single(endpoints).value);
        // The old user table is emptied after this move.
        Assert.Null(phone.OnUi(() => new GetDataFromOldTableUser().get()));
    }

    [Fact]
    public async Task LoginShowsItsTextsAndTheChangeUserIconForTwoUsers()
    {
        using var phone = new Phone();
        string screen = await phone.ScanQr();
        Assert.Contains("[entry (Usuario)]\n[entry (Contraseña)]\n[button Iniciar sesión]\n[button QR]", screen);
        // The app version, 1.0, is shown under the login controls.
        Assert.Contains("\n1.0", screen);
        // With one stored profile there is no user to switch to, so the change-user icon is
        // absent.
        Assert.DoesNotContain("icon_Change_user", screen);

        phone.OnUi(() => new configTableUserDB().post(
            new eDatosGetLoginConfig { username = "luis@norte", userFullName = "Luis", nameLanguage = "ES" }, "U2", phone.Backend.Url));
        // Going to QR and back rebuilds the login page, which now finds the second profile and
        // shows the icon.
        screen = await phone.Run("tap QR", "back");
        Assert.Contains("[imagebutton icon_Change_user]", screen);
        Assert.Contains("(NodeAndUsersView)", await phone.Run("tap icon_Change_user"));
    }
}
