/*
 * A startup page that sends the shell to the login route, without animation, as soon as it is
 * constructed.
 */
namespace Monitor_Mobile.MVVM.Views;

public partial class initialView : ContentPage
{
    public initialView()
    {
        InitializeComponent();
        cambiarMain();
    }
    private async void cambiarMain()
    {
        string navigationRoute = "//loginView";
        await Shell.Current.GoToAsync(navigationRoute, false);
    }
}
