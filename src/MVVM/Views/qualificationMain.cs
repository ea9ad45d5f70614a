namespace Monitor_Mobile.MVVM.Views;

/// <summary>
/// The page behind the route "alertsDetailView/alertsDetailPluginsView/qualificationMain" that
/// App.registerRoutes registers; nothing navigates to it.
/// </summary>
public partial class qualificationMain : ContentPage
{
}
