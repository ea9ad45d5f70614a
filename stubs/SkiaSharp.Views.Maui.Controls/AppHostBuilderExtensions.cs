// Stands in for the SkiaSharp.Views.Maui.Controls package (its MAUI hosting extension), which has no
// plain net10.0 build. Nothing draws here, so there are no SkiaSharp handlers to register.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}
