namespace Monitor_Mobile;

/// <summary>
/// The app's Shell: the start page (onboardingMain), the login and configuration pages, and the
/// tabs. App.registerRoutes registers the pushed pages.
/// </summary>
public partial class mainShell : Shell
{
    public mainShell()
    {
        InitializeComponent();
    }
}
