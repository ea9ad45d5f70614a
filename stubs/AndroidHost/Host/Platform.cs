// Stands in for the Android device under MAUI's Android platform: the platform services that MAUI leaves
// unimplemented on plain net10.0 (preferences, files, device and app facts, browser, launcher, maps, photos,
// location), put in place through MAUI's internal static setters, as the Android platform does.
using System.Globalization;
using System.Reflection;
using System.Reflection.Emit;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace AndroidHost;

static class Platform
{
    public static void Install(DeviceOptions o)
    {
        var files = new DeviceFiles(o.DataDir);
        Set(typeof(Preferences), "SetDefault", new DevicePreferences(Path.Combine(o.DataDir, "shared_prefs")));
        Set(typeof(FileSystem), "SetCurrent", files);
        Set(typeof(DeviceInfo), "SetCurrent", new PhoneInfo());
        Set(typeof(AppInfo), "SetCurrent", new InstalledApp());
        Set(typeof(DeviceDisplay), "SetCurrent", new PhoneDisplay());
        Set(typeof(Browser), "SetDefault", new Opener());
        Set(typeof(Launcher), "SetDefault", new Opener());
        Set(typeof(Map), "SetDefault", new Opener());
        Set(typeof(MediaPicker), "SetDefault", new Photos(o.PhotoDir));
        Set(typeof(Geolocation), "SetDefault", new Gps(o));
    }

    static void Set(Type api, string setter, object implementation) =>
        api.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);
}

/// <summary>Android's SharedPreferences: one JSON file per container, written on every change.</summary>
sealed class DevicePreferences(string folder) : IPreferences
{
    readonly Lock _gate = new();

    string FileOf(string? shared) => Path.Combine(folder, (string.IsNullOrEmpty(shared) ? "default" : shared) + ".json");

    Dictionary<string, string> Load(string? shared) => File.Exists(FileOf(shared))
        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileOf(shared)))!
        : new Dictionary<string, string>();

    void Save(string? shared, Dictionary<string, string> values)
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(FileOf(shared), JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
    }

    void Change(string? shared, Action<Dictionary<string, string>> change)
    {
        lock (_gate) { var values = Load(shared); change(values); Save(shared, values); }
    }

    public bool ContainsKey(string key, string? sharedName = null) { lock (_gate) return Load(sharedName).ContainsKey(key); }
    public void Remove(string key, string? sharedName = null) => Change(sharedName, v => v.Remove(key));
    public void Clear(string? sharedName = null) => Change(sharedName, v => v.Clear());

    // As on Android, a null value removes the key.
    public void Set<T>(string key, T value, string? sharedName = null) => Change(sharedName, v =>
    {
        if (value is null) v.Remove(key);
        else v[key] = Convert.ToString(value, CultureInfo.InvariantCulture)!;
    });

    public T Get<T>(string key, T defaultValue, string? sharedName = null)
    {
        string? text;
        lock (_gate) if (!Load(sharedName).TryGetValue(key, out text)) return defaultValue;
        try { return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
        catch (FormatException) { return defaultValue; }
    }
}

sealed class DeviceFiles : IFileSystem
{
    public DeviceFiles(string data)
    {
        AppDataDirectory = Directory.CreateDirectory(Path.Combine(data, "files")).FullName;
        CacheDirectory = Directory.CreateDirectory(Path.Combine(data, "cache")).FullName;
    }

    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }
    /// <summary>
    /// In this stub, opening or checking a packaged file throws, unlike MAUI on Android, which
    /// reads the file from the app package.
    /// </summary>
    public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new NotSupportedException();
    public Task<bool> AppPackageFileExistsAsync(string filename) => throw new NotSupportedException();
}

sealed class PhoneInfo : IDeviceInfo
{
    /// <summary>
    /// These are fixed answers in this stub, unlike MAUI, which reads the model, maker and OS
    /// version from the device.
    /// </summary>
    public string Model => "AndroidHost Phone";
    public string Manufacturer => "Generic";
    public string Name => "AndroidHost Phone";
    public string VersionString => "14";
    public Version Version => new(14, 0);
    public DevicePlatform Platform => DevicePlatform.Android;
    public DeviceIdiom Idiom => DeviceIdiom.Phone;
    public DeviceType DeviceType => DeviceType.Physical;
}

/// <summary>The installed app: the version of src/Monitor_Mobile.csproj (ApplicationDisplayVersion 1.0, build 1).</summary>
sealed class InstalledApp : IAppInfo
{
    public string PackageName => "com.companyname.monitor_mobile";
    public string Name => "Monitor_Mobile";
    public string VersionString => "1.0";
    public Version Version => new(1, 0);
    public string BuildString => "1";
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    /// <summary>
    /// Prints a line instead of opening the app's system settings page, as MAUI does on Android.
    /// </summary>
    public void ShowSettingsUI() => Console.WriteLine("[settings] app settings");
}

sealed class PhoneDisplay : IDeviceDisplay
{
    public bool KeepScreenOn { get; set; }
    public DisplayInfo MainDisplayInfo => new(1080, 2340, 2.75, DisplayOrientation.Portrait, DisplayRotation.Rotation0);
    /// <summary>
    /// Handlers are dropped, so this event never fires, unlike MAUI, which raises it when the
    /// display's size or rotation changes.
    /// </summary>
    public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
}

/// <summary>The browser, the file viewer and the maps app: they print what they would open.</summary>
sealed class Opener : IBrowser, ILauncher, IMap
{
    static Task<bool> Show(string what)
    {
        Console.WriteLine(what);
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Show($"[browser] {uri}");
    /// <summary>
    /// Always true in this stub, unlike MAUI's launcher, which asks the system whether an app can
    /// handle the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
    public Task<bool> OpenAsync(Uri uri) => Show($"[launcher] {uri}");
    public Task<bool> OpenAsync(OpenFileRequest request) => Show($"[launcher] {request.File?.FullPath}");
    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
        TryOpenAsync(latitude, longitude, options);
    /// <summary>
    /// A placemark throws in this stub, unlike MAUI, which opens the maps app at that address.
    /// </summary>
    public Task OpenAsync(Placemark placemark, MapLaunchOptions options) => throw new NotSupportedException();
    public Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options) =>
        Show(FormattableString.Invariant($"[map] {latitude},{longitude} {options?.Name}"));
    public Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options) => throw new NotSupportedException();
}

/// <summary>The camera and the gallery both give the first image of the device's photo folder, or nothing.</summary>
sealed class Photos(string folder) : IMediaPicker
{
    static readonly string[] Images = [".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp"];

    Task<FileResult?> First(string what)
    {
        var file = Directory.Exists(folder)
            ? Directory.GetFiles(folder).Where(f => Images.Contains(Path.GetExtension(f).ToLowerInvariant())).Order().FirstOrDefault()
            : null;
        Console.WriteLine($"[{what}] {file ?? "no photo in " + folder}");
        return Task.FromResult(file == null ? null : Readable(file));
    }

    /// <summary>MAUI's Android FileResult reads its file; the net10.0 one throws. So the photo is a FileResult
    /// subclass made at run time that overrides MAUI's internal reader with File.OpenRead, as Android's does.</summary>
    static readonly Func<string, FileResult> Readable = MakeReadable();

    static Func<string, FileResult> MakeReadable()
    {
        var assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("DevicePhotos"), AssemblyBuilderAccess.Run);
        assembly.SetCustomAttribute(new CustomAttributeBuilder(
            typeof(System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute).GetConstructor([typeof(string)])!, ["Microsoft.Maui.Essentials"]));
        var type = assembly.DefineDynamicModule("DevicePhotos").DefineType("PhotoFile", TypeAttributes.Sealed, typeof(FileResult));
        var il = type.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, [typeof(string)]).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Call, typeof(FileResult).GetConstructor([typeof(string)])!);
        il.Emit(OpCodes.Ret);
        var read = typeof(FileBase).GetMethod("PlatformOpenReadAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;
        il = type.DefineMethod(read.Name, MethodAttributes.Assembly | MethodAttributes.Virtual | MethodAttributes.HideBySig, read.ReturnType, []).GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Call, typeof(FileBase).GetProperty(nameof(FileBase.FullPath))!.GetMethod!);
        il.Emit(OpCodes.Call, typeof(File).GetMethod(nameof(File.OpenRead), [typeof(string)])!);
        il.Emit(OpCodes.Call, typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(typeof(Stream)));
        il.Emit(OpCodes.Ret);
        var made = type.CreateType();
        return path => (FileResult)Activator.CreateInstance(made, path)!;
    }

    public bool IsCaptureSupported => true;
    public Task<FileResult?> PickPhotoAsync(MediaPickerOptions? options = null) => First("gallery");
    public async Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions? options = null) =>
        await First("gallery") is { } f ? [f] : [];
    public Task<FileResult?> CapturePhotoAsync(MediaPickerOptions? options = null) => First("camera");
    /// <summary>
    /// Video picks and captures give nothing at once in this stub, unlike MAUI, which opens the
    /// gallery or the camera.
    /// </summary>
    public Task<FileResult?> PickVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions? options = null) => Task.FromResult(new List<FileResult>());
    public Task<FileResult?> CaptureVideoAsync(MediaPickerOptions? options = null) => Task.FromResult<FileResult?>(null);
}

/// <summary>The location service: the device's set location, read at each request, or none when it has none;
/// with location turned off ("off") a request throws, as Android's does.</summary>
sealed class Gps(DeviceOptions o) : IGeolocation
{
    Location? location => o.Location == "off" ? throw new FeatureNotEnabledException("Location services are not enabled on device.") : o.GeoLocation;
    public bool IsListeningForeground => false;
    public bool IsEnabled => o.GeoLocation != null;
    public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
    public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }
    public Task<Location?> GetLastKnownLocationAsync() => Task.FromResult(location);
    public Task<Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(location);
    /// <summary>
    /// Listening never starts and LocationChanged never fires in this stub, unlike MAUI, which
    /// delivers location updates.
    /// </summary>
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
}
