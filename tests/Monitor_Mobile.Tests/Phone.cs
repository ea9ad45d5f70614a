using AndroidHost;
using Microsoft.AspNetCore.Builder;
using MonitorServer;

namespace Monitor_Mobile.Tests;

/// <summary>
/// A phone with a fresh data folder, started through the host's own start code (MainApplication, MainActivity),
/// and, when asked, the back end in-process on 127.0.0.1 with the two settings pointed at it.
/// </summary>
public sealed class Phone : IDisposable
{
    public AndroidDevice Device { get; private set; }
    public WebApplication Server { get; }
    public Backend Backend => Server?.Backend();
    public string DataDir { get; }
    readonly DeviceOptions _options;

    public Phone(bool withServer = true, Action<DeviceOptions> setup = null)
    {
        DataDir = Directory.CreateTempSubdirectory("phone").FullName;
        // Set, not left to the environment, which the previous phone's start filled in.
        _options = new DeviceOptions { DataDir = DataDir, Fingerprint = "none", PhotoDir = Path.Combine(DataDir, "DCIM"), Location = null, CameraImage = null };
        if (withServer)
        {
            Server = MonitorBackend.Start(qrImagePath: Path.Combine(DataDir, "qr.png"));
            _options.ApiUrl = Backend.Url + "/monitorapi";
            _options.DemoServer = Backend.Url;
            _options.CameraImage = Backend.QrImagePath;
        }
        setup?.Invoke(_options);
        Device = AndroidDevice.Start(_options);
    }

    /// <summary>Runs the commands one after another, as typed on the host's screen; returns the last screen.</summary>
    public async Task<string> Run(params string[] commands)
    {
        string screen = Device.Screen();
        foreach (string command in commands) screen = await Device.Run(command);
        return screen;
    }

    public T OnUi<T>(Func<T> f) => Device.OnUi(f);

    /// <summary>Points a stored server entry at a back-end call that answers success and nothing more.</summary>
    public void PointAtAnEmptyReply(string endpoint) => OnUi(() =>
    {
        using var db = new SQLite.SQLiteConnection(Monitor_Mobile.DBLocal.credencialesServerDB.DatabasePath);
        return db.Execute("UPDATE dConnectionEndpoint_V2 SET value = ? WHERE name = ?", Backend.Url + "/monitorapi/appversion/get?", endpoint);
    });

    /// <summary>Turns the phone off and on again with the same data folder.</summary>
    public void Restart()
    {
        Device.Stop();
        Device = AndroidDevice.Start(_options);
    }

    /// <summary>Past onboarding, the QR environment set up by scanning the back end's QR image.</summary>
    public async Task<string> ScanQr()
    {
        await Run("swipe 4", "tap BTNnext", "tap QR", "tap BTNscan");
        Assert.True(Device.WaitFor("[Ok]", TimeSpan.FromSeconds(10)), Device.Screen());
        return await Run("answer Ok");
    }

    /// <summary>Scans the QR and signs in; a user with several roles picks the first.</summary>
    public async Task<string> SignIn(string user, string password)
    {
        await ScanQr();
        string screen = await Run($"type Usuario {user}", $"type Contraseña {password}", "tap Iniciar sesión");
        return screen.Contains("(RoleUserView)") ? await Run("row 1") : screen;
    }

    public void Dispose()
    {
        Device.Stop();
        Server?.StopAsync().GetAwaiter().GetResult();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
