/*
 * Builds the MAUI app: sets the DevExpress theme, then registers App, the DevExpress controls, the
 * camera, SkiaSharp, the toolkit, local notifications and two font aliases.
 */
using Camera.MAUI;
using CommunityToolkit.Maui;
using DevExpress.Maui;
using DevExpress.Maui.Core;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Monitor_Mobile.Services;
using Plugin.Fingerprint;
using Plugin.LocalNotification;
using SkiaSharp.Views.Maui.Controls.Hosting;
using Color = Microsoft.Maui.Graphics.Color;
using Monitor_Mobile.Entities;
using Newtonsoft.Json;
using Microsoft.Maui.Storage;
using SQLite;

namespace Monitor_Mobile;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        // The theme is set before the builder is created and is seeded from one accent color
        // instead of the Android system palette.
        ThemeManager.UseAndroidSystemColor  = false;
        ThemeManager.Theme                 = new Theme(Color.FromHex("#0086ef"));
        var builder                         = MauiApp.CreateBuilder(useDefaults: true);

        builder
            .UseMauiApp<App>()
            .UseDevExpress()
            .UseDevExpressCharts()
            .UseDevExpressCollectionView()
            .UseDevExpressControls()
            .UseDevExpressEditors()
            .UseDevExpressScheduler()
            .UseDevExpressDataGrid()
            .UseMauiCameraView()
            .UseSkiaSharp()

            .UseMauiCommunityToolkit()
            .UseLocalNotification()
            .ConfigureFonts(fonts =>
            {
                // The second argument is the alias used to reference the font instead of its file
                // name.
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        // Returns the configured app that MainApplication hands to Android.
        return builder.Build();
    }
}
