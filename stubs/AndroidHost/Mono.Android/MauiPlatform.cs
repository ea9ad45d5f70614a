// Stands in for MAUI's Android platform: the application and activity base classes that start a MAUI
// app on Android. As there, the application builds the MauiApp, keeps its services, resolves the
// App and creates its Window; the activity then takes the window through its first lifecycle steps.
// The platform services (Preferences, FileSystem, Dispatcher...) are the host's, set before this runs.
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) { }

        public IServiceProvider Services { get; private set; } = null!;

        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Android calls this once when the process starts.</summary>
        public virtual void OnCreate()
        {
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            Application.CreateWindow(new ActivationState(new MauiContext(Services)));
        }
    }

    public abstract class MauiAppCompatActivity
    {
        /// <summary>Runs the activity as Android does when it opens it: create, then resume.</summary>
        public void Create(Bundle? savedInstanceState)
        {
            OnCreate(savedInstanceState);
            var window = Window;
            window?.Resumed();
            window?.Activated();
        }

        protected virtual void OnCreate(Bundle? savedInstanceState) => Window?.Created();

        static IWindow? Window => IPlatformApplication.Current?.Application?.Windows.FirstOrDefault();
    }
}
