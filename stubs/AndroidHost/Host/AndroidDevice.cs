// Stands in for the Android device and MAUI's Android platform: starts the app as Android does
// (MainApplication, then MainActivity) on the device's one UI thread, gives its window what the platform
// gives it (a MAUI context, the dialogs, the page of the current ShellContent), and is the public API that
// the program's command line and the tests drive, one device per process at a time.
using System.Diagnostics;
using System.Globalization;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;

namespace AndroidHost;

/// <summary>The device's settings; each one unset here is read from its environment variable.</summary>
public sealed class DeviceOptions
{
    internal static readonly (string Option, string Env, string Help)[] Table =
    [
        ("--data", "MONITOR_DATA_DIR", "<folder>  the device's data folder (preferences, app files); default under the user's local app data"),
        ("--camera", "MONITOR_CAMERA_IMAGE", "<image>  the picture the camera sees (a QR code to scan)"),
        ("--photos", "MONITOR_PHOTO_DIR", "<folder>  the photo folder: camera and gallery give its first image; default <data>/DCIM"),
        ("--location", "MONITOR_LOCATION", "<lat,lon>|off  the device's location, or location turned off; none by default"),
        ("--fingerprint", "MONITOR_FINGERPRINT", "accept|deny|none|ask  the fingerprint reader's answer; ask (a dialog) by default"),
        ("--api", "MONITOR_API_URL", "<url>  the monitor API; default https://monitor-api.example"),
        ("--demo-server", "MONITOR_DEMO_SERVER", "<url>  the demo server; default https://monitor-server.example:60000"),
    ];

    readonly Dictionary<string, string?> _set = new();

    string? this[string env]
    {
        get => _set.TryGetValue(env, out var v) ? v : Environment.GetEnvironmentVariable(env);
        set => _set[env] = value;
    }

    public string DataDir
    {
        get => Path.GetFullPath(this["MONITOR_DATA_DIR"] ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "Monitor_Mobile", "device"));
        set => this["MONITOR_DATA_DIR"] = value;
    }
    public string? CameraImage { get => this["MONITOR_CAMERA_IMAGE"]; set => this["MONITOR_CAMERA_IMAGE"] = value; }
    public string PhotoDir { get => this["MONITOR_PHOTO_DIR"] ?? Path.Combine(DataDir, "DCIM"); set => this["MONITOR_PHOTO_DIR"] = value; }
    public string? Location { get => this["MONITOR_LOCATION"]; set => this["MONITOR_LOCATION"] = value; }
    public string? Fingerprint { get => this["MONITOR_FINGERPRINT"]; set => this["MONITOR_FINGERPRINT"] = value; }
    public string? ApiUrl { get => this["MONITOR_API_URL"]; set => this["MONITOR_API_URL"] = value; }
    public string? DemoServer { get => this["MONITOR_DEMO_SERVER"]; set => this["MONITOR_DEMO_SERVER"] = value; }

    internal Location? GeoLocation => Location?.Split(',') is [var lat, var lon]
        ? new Location(double.Parse(lat, CultureInfo.InvariantCulture), double.Parse(lon, CultureInfo.InvariantCulture))
        : null;

    /// <summary>Reads the command line's options; throws ArgumentException on an unknown one.</summary>
    public static DeviceOptions Parse(IReadOnlyList<string> args)
    {
        var o = new DeviceOptions();
        for (var i = 0; i < args.Count; i++)
        {
            var setting = Table.FirstOrDefault(t => t.Option == args[i]);
            if (setting.Env == null || i + 1 >= args.Count) throw new ArgumentException($"unknown option or missing value: {args[i]}");
            o[setting.Env] = args[++i];
        }
        return o;
    }

    /// <summary>Sets the environment variables, which the stubs and the app read.</summary>
    internal void Export()
    {
        foreach (var env in new[] { "MONITOR_CAMERA_IMAGE", "MONITOR_FINGERPRINT", "MONITOR_API_URL", "MONITOR_DEMO_SERVER" })
            Environment.SetEnvironmentVariable(env, this[env]);
    }
}

public sealed class AndroidDevice
{
    internal static AndroidDevice? Current { get; private set; }

    internal readonly UiThread Ui = new();
    internal readonly List<string> Lines = [];          // what the stubs printed since the last command
    internal readonly List<Dialog> Dialogs = [];        // open dialogs, the first one on top (lock it)
    internal Window? Window;
    internal bool Stopped;
    readonly StreamWriter _logcat;
    bool _loading;
    object? _failedContent;
    ShellItem? _shownItem;

    AndroidDevice(DeviceOptions o)
    {
        Directory.CreateDirectory(o.DataDir);
        _logcat = new StreamWriter(Path.Combine(o.DataDir, "logcat.txt"), append: true) { AutoFlush = true };
    }

    static readonly System.Reflection.FieldInfo UserDb = typeof(Monitor_Mobile.DBLocal.configTableUserDB)
        .GetField("connection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!;

    /// <summary>Turns the device on and opens the app as Android's launcher does. Stops the previous device.</summary>
    public static AndroidDevice Start(DeviceOptions? options = null)
    {
        Current?.Stop();
        options ??= new DeviceOptions();
        options.Export();
        var device = Current = new AndroidDevice(options);
        ConsoleCapture.Install();
        HttpWatch.Install();
        device.Ui.Crashed = device.Crash;
        device.Ui.MakeCurrent();
        Platform.Install(options);
        // What MAUI keeps per process and a new process would not have.
        Application.Current = null;
        typeof(Routing).GetMethod("Clear", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, null);
        // And the app's: no translations loaded yet, and the profiles table that picks the language, whose
        // constructor runs again so that it opens this device's file.
        Monitor_Mobile.MVVM.Models.dTags.objTags = null;
        typeof(Monitor_Mobile.DBLocal.configTableUserDB).GetConstructor(Type.EmptyTypes)!.Invoke(Monitor_Mobile.MVVM.Models.changeIdiom._userDb, null);
        device.Ui.Invoke(() =>
        {
            var app = new Monitor_Mobile.MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            app.OnCreate();
            device.Attach(app.Services);
            new Monitor_Mobile.MainActivity().Create(null);
            return 0;
        }).GetAwaiter().GetResult();
        device.Settle();
        return device;
    }

    /// <summary>Gives the window its platform part: a handler with a MAUI context whose services answer the dialogs.</summary>
    void Attach(IServiceProvider services)
    {
        var app = Application.Current ?? throw new InvalidOperationException("The app set no Application.");
        Window = app.Windows.FirstOrDefault() ?? throw new InvalidOperationException("The app created no window.");
        var keyed = new Dictionary<string, object>
        {
            ["Microsoft.Maui.Controls.DisplayAlert"] = new Func<Page, AlertArguments, Task<bool>>(Alert),
            ["Microsoft.Maui.Controls.DisplayActionSheet"] = new Func<Page, ActionSheetArguments, Task<string>>(ActionSheet),
        };
        Window.Handler = new WindowHandler(new MauiContext(new PlatformServices(services, keyed)));
        // The platform does this when the window's page gets its handler: it subscribes the dialogs.
        typeof(Window).GetMethod("OnPageHandlerChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(Window, [Window, EventArgs.Empty]);
        if (Window.Page is { } root) root.IsPlatformEnabled = true;
        app.DescendantAdded += (_, e) => { if (e.Element is Page p) p.IsPlatformEnabled = true; };
        Ui.Pass = BuildCurrentPage;
        BuildCurrentPage();
    }

    /// <summary>As the platform's Shell renderer: build the page of the ShellContent that navigation made current.</summary>
    void BuildCurrentPage()
    {
        // A page's constructor may navigate again (a start page that redirects), hence the loop.
        for (var i = 0; i < 5 && Window?.Page is Shell shell; i++)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is not IShellContentController content
                || content.Page != null || content == _failedContent) break;
            _failedContent = content;
            content.GetOrCreateContent();
            _failedContent = null;
        }
        // As the platform replaces the previous ShellItem's fragment: its pages are unloaded, and a page shown
        // again is loaded again.
        if (Window?.Page is Shell { CurrentItem: var item } s && item != _shownItem)
        {
            foreach (var content in _shownItem?.Items.SelectMany(x => x.Items) ?? [])
                if (((IShellContentController)content).Page is { } old) LoadedState(old, "SendUnloaded");
            _shownItem = item;
            if (s.CurrentPage is { } shown) LoadedState(shown, "SendLoaded");
        }
    }

    static void LoadedState(VisualElement e, string send) => typeof(VisualElement)
        .GetMethod(send, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, [typeof(bool)])!.Invoke(e, [false]);

    internal Page? CurrentPageOnUi
    {
        get
        {
            if (Window?.Navigation.ModalStack.LastOrDefault() is { } modal) return modal;
            return Window?.Page is Shell shell ? shell.CurrentPage : Window?.Page;
        }
    }

    Task<bool> Alert(Page page, AlertArguments a)
    {
        var done = new TaskCompletionSource<bool>();
        string[] buttons = a.Accept == null && a.Cancel == null ? ["OK"] : [.. new[] { a.Accept, a.Cancel }.OfType<string>()];
        lock (Dialogs) Dialogs.Add(new Dialog(a.Title, a.Message, buttons, b => done.TrySetResult(a.Accept != null && b == a.Accept)));
        return done.Task;
    }

    Task<string> ActionSheet(Page page, ActionSheetArguments a)
    {
        var done = new TaskCompletionSource<string>();
        string[] buttons = [.. (a.Buttons ?? []).Append(a.Destruction).Append(a.Cancel).OfType<string>()];
        lock (Dialogs) Dialogs.Add(new Dialog(a.Title, null, buttons, b => done.TrySetResult(b)));
        return done.Task;
    }

    internal void OnConsoleLine(string line)
    {
        lock (_logcat) _logcat.WriteLine(line);
        if (line.Length < 3 || line[0] != '[' || line.IndexOf(']') is < 2 or > 20) return;
        lock (Lines) Lines.Add(line);
        if (line.StartsWith("[loading]")) _loading = line != "[loading] done";
    }

    void Crash(Exception e)
    {
        Console.WriteLine($"[crash] {e.GetType().Name}: {e.Message}");
        lock (_logcat) _logcat.WriteLine(e);
    }

    /// <summary>Waits until the app is idle: no UI work for a moment, no HTTP request in flight and no loading
    /// shown (a loading left open counts only for 1.5 s), or an open dialog waits for its answer; at most 10 s.</summary>
    internal void Settle()
    {
        var end = Stopwatch.StartNew();
        while (end.Elapsed < TimeSpan.FromSeconds(10) && !Stopped)
        {
            bool dialog;
            lock (Dialogs) dialog = Dialogs.Count > 0;
            if (Ui.IsQuiet(250) && (dialog || (HttpWatch.InFlight == 0 && (!_loading || Ui.IsQuiet(1500))))) return;
            Thread.Sleep(25);
        }
    }

    // ---- The API for the tests and the command line ----

    /// <summary>The screen as text.</summary>
    public string Screen() => OnUi(() => AndroidHost.Screen.Render(this));

    /// <summary>Runs one of the screen's commands (see `help`) as the user, waits until the app is idle and returns
    /// what the command said, if anything, and the new screen.</summary>
    public async Task<string> Run(string command)
    {
        lock (Lines) Lines.Clear();
        var said = await Ui.Invoke(() =>
        {
            try { return AndroidHost.Screen.Execute(this, command); }
            catch (Exception e) { Crash(e is System.Reflection.TargetInvocationException { InnerException: { } inner } ? inner : e); return null; }
        });
        if (Stopped) return said ?? "";
        await Task.Run(Settle);
        var screen = await Ui.Invoke(() => AndroidHost.Screen.Render(this));
        return said == null ? screen : said + "\n" + screen;
    }

    /// <summary>True once the screen shows the text, false when the time runs out first.</summary>
    public bool WaitFor(string text, TimeSpan timeout)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            if (Screen().Contains(text, StringComparison.Ordinal)) return true;
            if (clock.Elapsed > timeout) return false;
            Thread.Sleep(50);
        }
    }

    public Page? CurrentPage => OnUi(() => CurrentPageOnUi);

    public T OnUi<T>(Func<T> f) => Ui.Invoke(f).GetAwaiter().GetResult();

    /// <summary>Turns the device off: its UI thread ends and later work for it is dropped.</summary>
    public void Stop()
    {
        if (Stopped) return;
        Stopped = true;
        Ui.Stop();
        (UserDb.GetValue(Monitor_Mobile.MVVM.Models.changeIdiom._userDb) as IDisposable)?.Dispose();
        if (Current == this) Current = null;
        lock (_logcat) _logcat.Dispose();
    }
}

sealed record Dialog(string? Title, string? Message, string[] Buttons, Action<string> Answer);

/// <summary>The window's platform handler: nothing to draw, only the MAUI context that the window's content finds.</summary>
sealed class WindowHandler(IMauiContext context) : IElementHandler
{
    public IMauiContext? MauiContext { get; private set; } = context;
    public object? PlatformView => null;
    public IElement? VirtualView { get; private set; }
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    public void UpdateValue(string property) { }
    public void Invoke(string command, object? args = null) { }
    public void DisconnectHandler() => VirtualView = null;
}

/// <summary>The app's services, plus the platform's keyed dialog services.</summary>
sealed class PlatformServices(IServiceProvider app, Dictionary<string, object> keyed) : IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => app.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        serviceKey is string k && keyed.TryGetValue(k, out var s) && serviceType.IsInstanceOfType(s) ? s
            : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}.");
}

/// <summary>Console is the device's log (logcat.txt in the data folder); lines that stubs mark "[tag] ..." show on the screen.</summary>
sealed class ConsoleCapture : TextWriter
{
    internal static TextWriter Original = Console.Out;
    static bool s_installed;
    readonly System.Text.StringBuilder _line = new();

    public static void Install()
    {
        if (s_installed) return;
        s_installed = true;
        Original = Console.Out;
        Console.SetOut(new ConsoleCapture());
    }

    public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

    public override void Write(char value)
    {
        string? line = null;
        lock (_line)
        {
            if (value == '\n') { line = _line.ToString(); _line.Clear(); }
            else if (value != '\r') _line.Append(value);
        }
        if (line == null) return;
        if (AndroidDevice.Current is { } device) device.OnConsoleLine(line);
        else Original.WriteLine(line);
    }
}

/// <summary>Counts the app's HTTP requests in flight, through HttpClient's diagnostic events.</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
{
    static int s_inFlight;
    static IDisposable? s_subscription;
    public static int InFlight => Volatile.Read(ref s_inFlight);

    public static void Install() => s_subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> e)
    {
        if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref s_inFlight);
        else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref s_inFlight);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}
