// Stand-in for the hosting extensions of the DevExpress.Maui packages (not available here). The real ones
// register the controls' platform handlers; the stand-in controls are plain MAUI views that need none, so
// each call only hands the builder back.
using Microsoft.Maui.Hosting;

namespace DevExpress.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseDevExpress(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressCharts(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressCollectionView(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressControls(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressEditors(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressScheduler(this MauiAppBuilder builder) => builder;
    public static MauiAppBuilder UseDevExpressDataGrid(this MauiAppBuilder builder) => builder;
}
